/*
 * Bundles the inputs and outputs for rendering one region of an EdsImage: a source rectangle, a
 * destination size, an orientation value and an EDSDK image source, plus two Bitmap slots for
 * results. The constructor sets only the image, rectangle, size and orientation, and every other
 * member is left for callers to fill through its property. Three subclasses separate request
 * kinds: one fixes the image source, one adds a magnification and a display Point, and one adds
 * nothing but its type.
 */
using EDSDKLib;

namespace PSE
{
    public class GenzoParam
    {
        /// <summary>
        /// The constructor sets neither Parameter slot, so both keep their default until a caller
        /// assigns them.
        /// </summary>
        Parameter genzo_parameter_b;
        Parameter genzo_parameter_a;
        EdsImage edsimage;
        System.Drawing.Rectangle srcRect;
        System.Drawing.Size destSize;
        /// <summary>
        /// The base constructor leaves this at the enum's default value; only EnlargementGenzoParam
        /// assigns it at construction.
        /// </summary>
        EDSDK.EdsImageSource imageSource;
        uint orientation;
        /// <summary>
        /// Both Bitmap fields are null until assigned through Bmp or PartialBmp.
        /// </summary>
        System.Drawing.Bitmap bmp;
        System.Drawing.Bitmap partialBmp;

        public Parameter Genzo_parameter_b
        {
            get { return genzo_parameter_b; }
            set { genzo_parameter_b = value; }
        }
        public Parameter Genzo_parameter_a
        {
            get { return genzo_parameter_a; }
            set { genzo_parameter_a = value; }
        }
        public EdsImage edsImage
        {
            get { return edsimage; }
            set { edsimage = value; }
        }

        public System.Drawing.Rectangle SrcRect
        {
            get { return srcRect; }
            set { srcRect = value; }
        }
        public System.Drawing.Size DestSize
        {
            get { return destSize; }
            set { destSize = value; }
        }
        public EDSDK.EdsImageSource ImageSource
        {
            get { return imageSource; }
            set { imageSource = value; }
        }
        public uint Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }
        public System.Drawing.Bitmap Bmp
        {
            get { return bmp; }
            set { bmp = value; }
        }
        public System.Drawing.Bitmap PartialBmp
        {
            get { return partialBmp; }
            set { partialBmp = value; }
        }


        /// <summary>
        /// Rectangle and Size are structs, so later changes to the caller's src or dest values do
        /// not reach this object.
        /// </summary>
        public GenzoParam(EdsImage img, System.Drawing.Rectangle src, System.Drawing.Size dest, uint orientation)
        {
            edsimage = img;
            srcRect = src;
            destSize = dest;
            this.orientation = orientation;
        }
    }



    class EnlargementGenzoParam : GenzoParam
    {
        /// <summary>
        /// Starts at 0.0 until Magnification is set, so readers must not rely on a default scale.
        /// </summary>
        double magnification;

        public double Magnification
        {
            get { return magnification; }
            set { magnification = value; }
        }


        public EnlargementGenzoParam(EdsImage img, System.Drawing.Rectangle src, System.Drawing.Size dest, uint orientation)
            : base(img, src, dest, orientation)
        {
            // Fixed to RawFullView here, whereas the other subclasses leave ImageSource at its
            // default.
            ImageSource = EDSDK.EdsImageSource.RawFullView;
        }
    }



    /// <summary>
    /// 表示領域の現像（src を dest の大きさで、表示位置 Point と倍率付き）
    /// </summary>
    class ImageGenzoParam : GenzoParam
    {
        double magnification;
        /// <summary>
        /// Defaults to (0, 0) until assigned.
        /// </summary>
        System.Drawing.Point point;

        public double Magnification
        {
            get { return magnification; }
            set { magnification = value; }
        }
        public System.Drawing.Point Point
        {
            get { return point; }
            set { point = value; }
        }


        public ImageGenzoParam(EdsImage img, System.Drawing.Rectangle src, System.Drawing.Size dest, uint orientation)
            : base(img, src, dest, orientation)
        {
        }
    }



    /// <summary>
    /// ナビゲータ用のサムネイルの現像
    /// </summary>
    class ThumbnailGenzoParam : GenzoParam
    {
        /// <summary>
        /// Adds no members; only the type separates this request from the others.
        /// </summary>
        public ThumbnailGenzoParam(EdsImage img, System.Drawing.Rectangle src, System.Drawing.Size dest, uint orientation)
            : base(img, src, dest, orientation)
        {
        }
    }
}
