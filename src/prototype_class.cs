/*
 * Declares HSL and Lab as triples of 32-bit integers; because they are structs, assignment copies
 * the fields, so two variables never share contents.
 */
using System;


namespace PSE
{
    /// <summary>
    /// 3次元値の実装クラス（オブジェクトの内容物同士が別オブジェクトで共有化わるのを防ぐ為に用いる）
    /// </summary>
    public struct HSL
    {
        public Int32 Hue;
        public Int32 Saturation;
        public Int32 Luminance;
    }
    /// <summary>
    /// 3次元値の実装クラス（オブジェクトの内容物同士が別オブジェクトで共有化わるのを防ぐ為に用いる）
    /// </summary>
    public struct Lab
    {
        public Int32 L;
        public Int32 a;
        public Int32 b;
    }
}
