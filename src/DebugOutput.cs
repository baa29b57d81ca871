/*
 * Writes a 3D lookup table and a grid derived from it to binary files beside the executable, then
 * tells a viewer window where each file is. DebugOutputLUT builds gamma tables and partial-colour
 * arrays and has the native library produce a LUT. It passes that LUT to OutputLUT, asks the
 * library for a LUCKY grid from the same LUT, and passes the grid to OutputLucky before releasing
 * the native memory. Each output method writes nothing unless FindWindow finds the viewer by its
 * title. Each writes a short header and the samples, then sends the file path with WM_COPYDATA.
 */
using System;
using System.Runtime.InteropServices;

namespace PSE
{
    class DebugOutput
    {
        // LUT種類
        public const int LUT_33G		=	0;
        public const int LUCKY_17G		=	1;
        /// <summary>
        /// These codes go into dwData of WM_COPYDATA and choose the file name in each output
        /// method's switch.
        /// </summary>
        public const int LUCKY_10G		=	2;

        public const int WM_COPYDATA = 0x004a;		// Message 

        // COPYDATASTRUCT構造体を書いて、構造体を持つようにする。
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// The fields follow the Win32 COPYDATASTRUCT order (dwData, cbData, lpData); lpData is
            /// marshalled from the managed string when the struct is passed by reference to
            /// SendMessage.
            /// </summary>
            public Int32 dwData;
            public Int32 cbData;
            public string lpData;
        }

        /// <summary>
        /// FindWindow returns 0 when no top-level window matches, and both output methods test for
        /// that.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern Int32 FindWindow(
            String lpClassName,         // クラス名
            String lpWindowName);       // ウィンドウ名

        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(
            Int32 hWnd,                 // 受信先ウィンドウのハンドル
            Int32 Msg,                  // メッセージ識別子
            Int32 wParam,               // 補助情報 1
            ref COPYDATASTRUCT lParam); // 補助情報 2

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern Int32 SendMessage(
              Int32 hWnd,				// 受信先ウィンドウのハンドル
              Int32 Msg,				// メッセージ識別子
              Int32 wParam,				// 補助情報１
              Int32 lParam				// 補助情報２
		);


        /// <summary>
        /// DebugOutputを出力
        /// </summary>

        public static void DebugOutputLUT(MLibComunicator mlib, Utility util,
            PartialDataModel partialDataModel, ImageDataModel imageDataModel,
            int[] Table3_20, uint colorSpace)
        {
            // Gamma作成
            MLibComunicator.PSE_GAMMA_LUT tableMRGB = util.MakeGammaTable(GammaType.MAKER_RGB_GAMMA);
            // Three gamma tables feed LUT creation; the linear table is used only later, when the
            // LUCKY grid is derived from the finished LUT.
            MLibComunicator.PSE_GAMMA_LUT tableUserRGB = util.MakeGammaTable(GammaType.USER_RGB_GAMMA);
            MLibComunicator.PSE_GAMMA_LUT tableLab = util.MakeGammaTable(GammaType.LAB_GAMMA);
            MLibComunicator.PSE_GAMMA_LUT tableLinear = util.MakeLinearGammaTable();


            // pfPartialData作成
            int[] partialForDefinedColor = partialDataModel.MakeDefinedColorPartialInfoForPF3(colorSpace);
            // Each int takes 4 bytes, so the unmanaged buffer is 4 × element count; it stays
            // allocated through both native calls and is freed at the end.
            IntPtr definedColorPartial = Marshal.AllocHGlobal(4 * partialForDefinedColor.Length);
            Marshal.Copy(partialForDefinedColor, 0, definedColorPartial, partialForDefinedColor.Length);

            int[] partialForSpecificColor = partialDataModel.MakeSpecificColorPartialInfoForPF3(colorSpace);
            IntPtr specificColorPartial = Marshal.AllocHGlobal(4 * partialForSpecificColor.Length);
            Marshal.Copy(partialForSpecificColor, 0, specificColorPartial, partialForSpecificColor.Length);

            // 送る
            IntPtr hlut = IntPtr.Zero;			// 結果受け取り用
            // Returns a pointer to native LUT memory: it is copied into a managed struct below,
            // read again by MLIBcalcLuckyFromLUT, and only then released.
            hlut = MLibComunicator.MLIBcreateRGBLUTforDotNet(
                ref tableMRGB,					// mrgb
                ref tableUserRGB,				// grgb
                ref tableLab,					// gab
                Table3_20,						// matrix
                (Int32)colorSpace,				// color_space
                partialDataModel.BasePartialDataNum,			// part_num
                definedColorPartial,			// part_definedcolor
                specificColorPartial			// part_specificcolor
            );

            // 投げて
            MLibComunicator.PSE_LUT_3D pseLUT_3D = (MLibComunicator.PSE_LUT_3D)
                            Marshal.PtrToStructure(hlut, typeof(MLibComunicator.PSE_LUT_3D));

            OutputLUT(pseLUT_3D, colorSpace, LUT_33G);

            // The caller fills dim, generation_id and point_num before the native call; with
            // point_num 10 each plane OutputLucky reads holds 10 × 10 × 10 = 1000 cells.
            MLibComunicator.PSE_LUCKY_3D_2 pseLUCKY_3D_2 = new MLibComunicator.PSE_LUCKY_3D_2();
            pseLUCKY_3D_2.dim = 3;
            pseLUCKY_3D_2.generation_id = 1;
            pseLUCKY_3D_2.point_num = 10; // WORD
            MLibComunicator.MLIBcalcLuckyFromLUT(hlut, ref tableLinear, (Int32)colorSpace, ref pseLUCKY_3D_2);

            OutputLucky(pseLUCKY_3D_2, colorSpace, LUCKY_10G);


            // 最後に
            MLibComunicator.MLIBreleaseLUT(hlut);
            // The partial-colour buffers are freed last, after the native calls that were given
            // their addresses.
            Marshal.FreeHGlobal(definedColorPartial);
            Marshal.FreeHGlobal(specificColorPartial);
        }

        /// <summary>
        /// LUTデータ出力
        /// </summary>
        /// <param name="data"></param>
        public static void OutputLUT(MLibComunicator.PSE_LUT_3D data, uint colorSpace, Int32 process)
        {
            // ウインドウ ハンドルを探す
            Int32 hWnd = FindWindow(null, "3DLUTView -Sync PSE-");

            if (hWnd != 0)
            {
                // かけているはず
                string fileName = System.Windows.Forms.Application.ExecutablePath;

                // Cuts the executable path at its last directory separator, so the file is written
                // next to the program.
                int pathLength = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                fileName = fileName.Substring(0, pathLength);
                fileName += System.IO.Path.DirectorySeparatorChar;

                switch (process)
                {
                    case LUT_33G:
                        fileName += "3DLUT33G.dat";
                        break;
                }

                // The sample count is grid³ × channels; for grid_num 33 and dim 3 that is 35937 ×
                // 3 = 107811 values.
                int lutDataArrayLength = (int)(data.grid_num * data.grid_num * data.grid_num * data.dim);


                // ファイルにかく
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.OpenWrite(fileName));

                // ヘッダー
                bw.Write('3');
                bw.Write('D');
                bw.Write('L');
                bw.Write('U');
                bw.Write('T');
                bw.Write('\0');
                // BinaryWriter encodes chars as UTF-8 by default, so the tag letters and NUL take
                // one byte each; the next byte is 'A' when colorSpace is 2 and 'S' for any other
                // value.
                if (colorSpace == 2)
                {
                    bw.Write('A');
                }
                else
                {
                    bw.Write('S');
                }

                // grid
                bw.Write((Char)data.grid_num);

                // データ
                for (int i = 0; i < lutDataArrayLength; i++)
                {
                    // Samples are multiplied by 65535 and truncated toward zero, so 0.5 becomes
                    // 32767 (from 32767.5); each is written as a 4-byte little-endian int.
                    int lp = (int)(data.point[i] * 65535);		//  Double型から変換

                    bw.Write(lp);
                }
                // Closing flushes the file before its path is sent, so the file is complete when
                // the viewer reads it.
                bw.Close();

                // FileNameをbyte配列に変換する。
                byte[] lpBytes = System.Text.Encoding.Default.GetBytes(fileName);
                // cbData is the path's byte count in the system default code page, plus one for
                // the terminating NUL of the marshalled string.
                int length = lpBytes.Length;
                // データを構造体に格納する。
                COPYDATASTRUCT gd = new COPYDATASTRUCT();
                gd.dwData = process;
                gd.lpData = fileName;
                gd.cbData = length + 1;

                // SendMessage blocks until the viewer has handled WM_COPYDATA, so the marshalled
                // copy of gd lasts for the whole exchange.
                SendMessage(hWnd, WM_COPYDATA, 0, ref gd);
            }
        }


        /// <summary>
        /// LUCKYデータ出力
        /// </summary>
        /// <param name="data"></param>
        public static void OutputLucky(MLibComunicator.PSE_LUCKY_3D_2 data, uint colorSpace, Int32 process)
        {
            // ウインドウ ハンドルを探す
            Int32 hWnd = FindWindow(null, "3DLUTView -Sync PSE-");

            if (hWnd != 0)
            {
                // かけているはず
                string fileName = System.Windows.Forms.Application.ExecutablePath;

                int pathLength = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                fileName = fileName.Substring(0, pathLength);
                fileName += System.IO.Path.DirectorySeparatorChar;

                // LUCKY_10G selects LUCKY10G.dat. The header matches the LUT file's, apart from
                // the LUCKY tag and the grid count taken from point_num.
                switch (process)
                {
                    case LUCKY_10G:
                        fileName += "LUCKY10G.dat";
                        break;
                }


                // ファイルにかく
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(System.IO.File.OpenWrite(fileName));

                // ヘッダー
                bw.Write('L');
                bw.Write('U');
                bw.Write('C');
                bw.Write('K');
                bw.Write('Y');
                bw.Write('\0');
                if (colorSpace == 2)
                {
                    bw.Write('A');
                }
                else
                {
                    bw.Write('S');
                }

                // grid
                bw.Write((Char)data.point_num);

                // データ

                for (int r = 0; r < data.point_num; r++)
                {
                    // point holds three consecutive planes of n³ ints, each indexed (r×n+g)×n+b,
                    // and every cell writes one value from each plane in turn; with n = 10, cell
                    // r=1, g=2, b=3 reads indices 123, 1123 and 2123.
                    for (int g = 0; g < data.point_num; g++)
                    {
                        for (int b = 0; b < data.point_num; b++)
                        {
                            // > 横軸 B,N 
                            int lp = data.point[(r * data.point_num + g) * data.point_num + b];
                            bw.Write(lp);

                            // > 横軸 F P
                            lp = data.point[
                               data.point_num
                             * data.point_num
                             * data.point_num +
                               (
                                     (r * data.point_num + g)
                                  * data.point_num
                                  + b
                               )];
                            bw.Write(lp);

                            // > 横軸 W A
                            lp = data.point[
                               2
                             * data.point_num
                             * data.point_num
                             * data.point_num +
                               (
                                     (r * data.point_num + g)
                                  * data.point_num
                                  + b
                               )];
                            bw.Write(lp);
                        }
                    }
                }
                bw.Close();

                // FileNameをbyte配列に変換する。
                byte[] lpBytes = System.Text.Encoding.Default.GetBytes(fileName);
                int length = lpBytes.Length;
                // データを構造体に格納する。
                COPYDATASTRUCT gd = new COPYDATASTRUCT();
                gd.dwData = process;
                gd.lpData = fileName;
                gd.cbData = length + 1;

                SendMessage(hWnd, WM_COPYDATA, 0, ref gd);
            }
        }

    }
}
