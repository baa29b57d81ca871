/*
 * Declares value sets for base display colors, basic panel kinds, gamma table types and picture
 * style codes; nothing here has behavior.
 */
namespace PSE
{
    /// <summary>
    /// 色相自覚型/非等色相面配色パネルに表示する「基準色」を表します
    /// </summary>
    public enum EditColor
    {
        /// <summary>
        /// Unknown is -1, outside the 0-based range, so Red through Magenta count up implicitly
        /// from 0 to 5.
        /// </summary>
        Unknown = -1,
        Red = 0,
        Yellow,
        Green,
        Cyan,
        Blue,
        Magenta,
    }

    /// <summary>
    /// EUの最も基本的な設定を保存するパネルのタイプを表します
    /// </summary>
    public enum PanelType
    {
        Basic,

        Color,
        Color_Defined,
        Color_Specific,
    }

    /// <summary>
    /// ガンマ変換に使用するガンマテーブルの種類を表します
    /// </summary>
    internal enum GammaType
    {
        MAKER_RGB_GAMMA,        // メーカー製モニタ用の、RGB各3×256要素のガンマテーブル
        USER_RGB_GAMMA,         // ユーザガンマ用、RGB各256 or 1024要素のガンマテーブル
        LAB_GAMMA,              // UCSパネル用、UCS各3×6×256要素のガンマテーブル
    }

    /// <summary>
    /// ピクチャースタイルの種類
    /// </summary>
    public enum PICTURE_STYLE : uint
    {
        /// <summary>
        /// Codes are explicit, and each family shares a high nibble: USER1 to USER3 are 0x21 to
        /// 0x23, and User_Def1 to User_Def3 are 0x41 to 0x43.
        /// </summary>
        USER1 = 0x21,
        USER2 = 0x22,
        USER3 = 0x23,
        User_Def1 = 0x41,
        User_Def2 = 0x42,
        User_Def3 = 0x43,
        BASE = 0x81,            // スタンダード
        MONOCHROME = 0x86,
        AUTO = 0x87,
    }
}
