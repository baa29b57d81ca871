/*
 * Holds an image's width, height and bitmap, and turns all three together by a quarter turn. The
 * Bmp setter owns the bitmap: assigning a new one disposes the one it replaces.
 */
using System.Drawing;
using System.Drawing.Imaging;


namespace PSE
{
    public class MyImage
    {
        private uint width;
        private uint height;
        private Bitmap bmp;

        // 横幅
        // 高さ
        // 画像
        public uint Width
        {
            set { width = value; }
            get { return width; }
        }

        public uint Height
        {
            set { height = value; }
            get { return height; }
        }

        public Bitmap Bmp
        {
            set
            {
                // The field is pointed at the new bitmap first, then the previous one is disposed;
                // a null previous value is skipped.
                Bitmap tmp = this.bmp;

                this.bmp = value;
                if (tmp != null)
                {
                    tmp.Dispose();
                }

            }
            get { return bmp; }
        }


        public MyImage(uint width, uint height)
        {
            this.width = width;
            this.height = height;
        }

        // 90度反時計回りに回転させたかどうか         TRUE->回転させた    FALSE->回転させていない
        public void Orientation(bool fLeft)
        {
            // Width and height are swapped even with no bitmap or when RotateFlip throws; fLeft
            // turns a quarter counterclockwise (Rotate270), otherwise a quarter clockwise
            // (Rotate90).
            uint tmp = width;
            width = height;
            height = tmp;

            try
            {
                if (null != bmp)
                {
                    if (fLeft)
                    {
                        bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    }
                    else
                    {
                        bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    }
                }
            }
            catch
            {
                // 回転失敗
            }
        }

    }
}
