using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
namespace PSE
{
	// Color Management for color profile
	internal class ColorManagement
	{
		// For color profile ////////////////////////////////////////////////////
		string SProfileName = "\\sRGB Color Space Profile.icm";	// for sRGB profile
		string AdobeProfileName = "\\AdobeRGB.icc";				// for AdobeRGB profile
		
		// Color space set 1 = sRGB 2 = AdobeRGB etc...
		// Default settings of input profile : sRGB
		// Default settings of output(monitor) profile : ICC profile in use
		public ColorManagement()
		{
			SetInputProfile(1);		// sRGB
			SetDisplayProfile();	// Display Profile
		}
		// Choose input profile
		public ColorManagement(uint colorSpace)
		{
			SetInputProfile(colorSpace);
			SetDisplayProfile();			// Display Profile
		}

		// Choose input profile
		public ColorManagement(uint inColorSpace, uint outColorSpace)
		{
			SetInputProfile(inColorSpace);
			SetOutputProfile(outColorSpace);
		}

		// Input Profile , output monitor profile
		public ColorManagement(uint inColorSpace, string monitorProfile)
		{
			SetInputProfile(inColorSpace);
			// Taken as a file path as it stands; the display profile is not asked for.
			this.outputProfileName = monitorProfile;
		}
		
		//========== Output Color Space ==========
		public void SetOutputColorSpace(uint colorSpace)
		{
			SetOutputProfile(colorSpace);
		}

		/// <summary>
		/// Open the input and output profiles from file and create the color matching transform
		/// </summary>
		public void ICCProfileOpen()
		{
			try
			{
				UCS.ucsInitInfo initInfo;
				initInfo.reqVersion = 0;
				initInfo.reserved = new int[128];
		
				UCS.ucsProfileDescriptor srcProfileDes;
				UCS.ucsProfileDescriptor destProfileDes;
				srcProfileDes = new UCS.ucsProfileDescriptor();
				destProfileDes = new UCS.ucsProfileDescriptor();

				srcProfileDes.filename = inputProfileName;
				srcProfileDes.version = UCS.PROFILE_DESCRIPTOR_VERSION;
				srcProfileDes.type = UCS.UCS_ONDISK;
				srcProfileDes.byteOrder = UCS.UCS_BIG_ENDIAN;
				srcProfileDes.reqVersion = UCS.UCCMS_ENGINE_VERSION;
				srcProfileDes.reserved = new int[19];	
				srcProfileDes.openMode = UCS.UCS_READ;

				destProfileDes.filename = outputProfileName;
				destProfileDes.version = UCS.PROFILE_DESCRIPTOR_VERSION;
				destProfileDes.type = UCS.UCS_ONDISK;
				destProfileDes.byteOrder = UCS.UCS_BIG_ENDIAN;
				destProfileDes.reqVersion = UCS.UCCMS_ENGINE_VERSION;
				destProfileDes.reserved = new int[19];	
				destProfileDes.openMode = UCS.UCS_READ;

				// OpenProfile 
				UCS.UCSOpenProfile (ref srcProfileDes, ref this.profSrcHdl, UCS.UCS_READ);

				// OpenProfile 
				UCS.UCSOpenProfile (ref destProfileDes, ref this.profDestHdl, UCS.UCS_READ);

				initInfo.reqVersion = UCS.UCCMS_ENGINE_VERSION;
				// The engine is started only after both profiles are opened; ApplyWithProfile
				// keeps the same order.
				UCS.UCSInitialize(ref initInfo);

				// The return codes are not checked here; on failure hXform stays 0 and later calls
				// to Apply pass that handle on.
				UCS.UCSCreateColorMatchingXform(ref srcProfileDes, ref destProfileDes, IntPtr.Zero, ref this.hXform, 0, 0, 50, 2);
				UCS.UCSEnableCache(this.hXform, UCS.UCS_DEFAULT_CACHE);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Apply color management with opened profile,
		/// color managment for one color
		/// </summary>
		/// <param name="inColor"></param>
		/// <returns></returns>
		public Color ApplyColorManagementWithOpenProfile(Color inColor)
		{
			bool bSucceeded;	// Color management result

			// The engine reads bytes in B, G, R order through the bitmap path, the same as a 24bpp
			// bitmap row.
			byte[] buffer = new byte[3];
			buffer[0] = inColor.B;
			buffer[1] = inColor.G;
			buffer[2] = inColor.R;
			
			IntPtr pSrc = Marshal.AllocHGlobal (3);
			Marshal.Copy(buffer, 0, pSrc, 3);


			IntPtr pDst = Marshal.AllocHGlobal (3);
			
			// Width and height are 1 with bBmp true, so the row stride is (24 + 31) / 32 * 4 = 4
			// bytes; only 3 are read or written from the buffers.
			bSucceeded = ApplyWithProfile (1 ,1, pSrc, pDst, true);

			if (bSucceeded)
			{
				byte[] modifybuffer = new byte[3];
				Marshal.Copy(pDst, modifybuffer, 0, 3);
			
				Marshal.FreeHGlobal (pSrc);
				Marshal.FreeHGlobal (pDst);

				// The engine writes B, G, R, so index 2 is red and index 0 is blue.
				return Color.FromArgb (modifybuffer[2] ,modifybuffer[1] ,modifybuffer[0]);
			}
			else
			{
				Marshal.FreeHGlobal (pSrc);
				Marshal.FreeHGlobal (pDst);
                // A failed match returns an empty Color, so callers cannot tell it apart from a
                // default value.
                return new Color();
			}		

		}

		/// <summary>
		/// Apply color management
		/// </summary>
		/// <param name="inColor"></param>
		/// <returns></returns>
		public Color ApplyColorManagement(Color inColor)
		{
			Bitmap bmpSrc = new Bitmap(1,1);
			Bitmap bmpDest = null;

			bmpSrc.SetPixel(0, 0, inColor);
			bmpDest = ApplyColorManagement(bmpSrc);

			if (bmpSrc!=null)
				bmpSrc.Dispose(); 

			if (bmpDest!=null)
			{
				Color c = bmpDest.GetPixel(0,0);
				bmpDest.Dispose(); 
				return c;
			}
            // Returned only when the bitmap path gives null; a failed match gives back an
            // unmatched copy instead.
            return Color.FromArgb(0, 0, 0);
		}
				
		// Color managment for bitmap
		/// <summary>
		/// Apply color management
		/// </summary>
		/// <param name="inBmp"></param>
		/// <returns></returns>
		public Bitmap ApplyColorManagement(Bitmap inBmp)
		{
			Bitmap dstBmp = null;

			try
			{
				dstBmp = new Bitmap(inBmp.Width, inBmp.Height);
			}
			catch
			{
				// If the destination cannot be allocated, the input bitmap itself is returned, so
				// the caller must not dispose it twice.
				return inBmp;
			}

			// Lock bits		
			bool bSucceeded;
			// LockBits converts to 24bpp if needed; any alpha channel in the input is dropped in
			// the result.
			BitmapData srcBmpData = inBmp.LockBits(new Rectangle(0, 0, inBmp.Width, inBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			BitmapData dstBmpData = dstBmp.LockBits(new Rectangle(0, 0, dstBmp.Width, dstBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

			// Both bitmaps are locked as Format24bppRgb with the same size, so source and
			// destination share the same padded stride that Apply works out.
			bSucceeded = Apply((uint)srcBmpData.Width, (uint)srcBmpData.Height, srcBmpData.Scan0, dstBmpData.Scan0, true);

			// Unlocking happens before the result is checked, so both bitmaps are unlocked whether
			// or not the match succeeded.
			inBmp.UnlockBits(srcBmpData);
			dstBmp.UnlockBits(dstBmpData);
			
			if (bSucceeded)
				return dstBmp ;
			else
			{
				dstBmp.Dispose ();
				if (inBmp!=null)
					return new Bitmap(inBmp);
				else return null;
			}
		}

		/// <summary>
		/// Apply color management : unsafe code
		/// </summary>
		/// <param name="srcBD">source color data</param>
		/// <param name="dstBD">target color data</param>
		/// <returns></returns>
		public bool ApplyColorManagement(BitmapData srcBD, BitmapData dstBD)
		{
			try
			{
				return Apply((uint)srcBD.Width, (uint)srcBD.Height, srcBD.Scan0, dstBD.Scan0, true);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Apply
		/// </summary>
		/// <param name="dwWidth"></param>
		/// <param name="dwHeight"></param>
		/// <param name="pSrc"></param>
		/// <param name="pDst"></param>
		/// <param name="bBmp"></param>
		/// <returns></returns>
		unsafe bool ApplyWithProfile(uint dwWidth,uint dwHeight,IntPtr pSrc,IntPtr pDst,bool bBmp)
		{
			// color management in memory area
			uint i;
			uint w;
			uint fError=0;
			UCS.ucsInitInfo initInfo;
			initInfo.reqVersion = 0;
			initInfo.reserved = new int[128];
			UCS.ucsProfileDescriptorForMEM srcProfileMEM;
			uint uSrcProf = 0;
			UCS.ucsProfileDescriptor destProfileDes;
			uint uDstProf = 0;
			uint uUCSHandle = 0;
			
			srcProfileMEM = new UCS.ucsProfileDescriptorForMEM();
			destProfileDes = new UCS.ucsProfileDescriptor();

			// The source profile is read from the memory set through ICCData; it must point to a
			// complete profile before this call.
			srcProfileMEM.pPointer = iccData;
			srcProfileMEM.version = UCS.PROFILE_DESCRIPTOR_VERSION;
			srcProfileMEM.type = UCS.UCS_PTRMEM;
			srcProfileMEM.byteOrder = UCS.UCS_BIG_ENDIAN;
			srcProfileMEM.reqVersion = UCS.UCCMS_ENGINE_VERSION;
			srcProfileMEM.reserved = new int[19];	
			srcProfileMEM.openMode = UCS.UCS_READ;

			destProfileDes.filename=this.outputProfileName;
			destProfileDes.version = UCS.PROFILE_DESCRIPTOR_VERSION;
			destProfileDes.type = UCS.UCS_ONDISK;
			destProfileDes.byteOrder = UCS.UCS_BIG_ENDIAN;
			destProfileDes.reqVersion = UCS.UCCMS_ENGINE_VERSION;
			destProfileDes.reserved = new int[19];	
			destProfileDes.openMode = UCS.UCS_READ;

			
			// Each step runs only if the step before gave UCS_OK; fError holds the first error,
			// and that decides the result.
			fError = UCS.UCSOpenProfile (ref srcProfileMEM,ref uSrcProf,UCS.UCS_READ);
			
			if (fError == UCS.UCS_OK)
			{
				fError = UCS.UCSOpenProfile (ref destProfileDes,ref uDstProf,UCS.UCS_READ);
				if (fError == UCS.UCS_OK)
				{
					initInfo.reqVersion = UCS.UCCMS_ENGINE_VERSION;
					fError = UCS.UCSInitialize(ref initInfo);
					if (fError == UCS.UCS_OK)
					{
						// The trailing 50 and 2 are passed as they stand; ICCProfileOpen uses the
						// same values.
						fError = UCS.UCSCreateColorMatchingXform(ref srcProfileMEM, ref destProfileDes, IntPtr.Zero, ref uUCSHandle, 0,0, 50, 2);
						if (fError == UCS.UCS_OK)
						{
							fError = UCS.UCSEnableCache(uUCSHandle,UCS.UCS_DEFAULT_CACHE);
							if (fError == UCS.UCS_OK)
							{
								UCS.ucsPixmap srcPixmap;
								srcPixmap = new UCS.ucsPixmap();
								srcPixmap.bits = new ushort[4];
								srcPixmap.baseAddr = new IntPtr[4];
								srcPixmap.bitOffsets = new ushort[4];

								UCS.ucsPixmap dstPixmap;
								dstPixmap = new UCS.ucsPixmap();
								dstPixmap.bits = new ushort[4];
								dstPixmap.baseAddr = new IntPtr[4];
								dstPixmap.bitOffsets = new ushort[4];
			

								srcPixmap.version = UCS.UCS_PIXMAP_VERSION;
								srcPixmap.numComps = 3;
								srcPixmap.numPixels = dwWidth * dwHeight;

								srcPixmap.bits[0] = srcPixmap.bits[1] = srcPixmap.bits[2] = srcPixmap.bits[3] = 8;
								srcPixmap.pixelDist = 3;
								srcPixmap.rowBytes = dwWidth * 3;												

								srcPixmap.baseAddr[0] = pSrc;
								// The (long) cast keeps the whole pointer, so the addressing
								// holds wherever the buffers lie in a 64-bit address space.
								srcPixmap.baseAddr[1] =  new IntPtr( (long) pSrc + 1);
								srcPixmap.baseAddr[2] =  new IntPtr( (long) pSrc + 2);

								
						
								dstPixmap.version = UCS.UCS_PIXMAP_VERSION;
								dstPixmap.numComps = 3;
								dstPixmap.numPixels = dwWidth * dwHeight;

								dstPixmap.bits[0] = dstPixmap.bits[1] = dstPixmap.bits[2] = dstPixmap.bits[3] = 8;
								dstPixmap.pixelDist = 3;
								dstPixmap.rowBytes = dwWidth * 3;

								dstPixmap.baseAddr[0] = pDst;
								dstPixmap.baseAddr[1] =  new IntPtr( (long) pDst + 1);
								dstPixmap.baseAddr[2] =  new IntPtr( (long) pDst + 2);

								if(bBmp)
								{
									// One row per UCSMatchPixmap call; the per-row base addresses
									// below skip the padding bytes at the end of each row.
									srcPixmap.numPixels = dwWidth;
									dstPixmap.numPixels = dwWidth;
									// Same 4-byte row padding as in Apply. Example: dwWidth 10
									// gives (240 + 31) / 32 * 4 = 32 bytes per row, not 30.
									w = (24 * dwWidth + 31) / 32 * 4;

									for (i = 0; i < dwHeight; i++)
									{
										// reverse order : see bmp file format ( help )
										srcPixmap.baseAddr[0] =  new IntPtr((long) pSrc + (i*w) + 2);
										// Pixel bytes are B, G, R in memory, so the component
										// addresses are reversed to hand the engine R, G, B.
										srcPixmap.baseAddr[1] =  new IntPtr((long) pSrc + (i*w) + 1);
										srcPixmap.baseAddr[2] =  new IntPtr((long) pSrc + (i*w) + 0);

										dstPixmap.baseAddr[0] =  new IntPtr((long) pDst + (i*w) + 2);
										dstPixmap.baseAddr[1] =  new IntPtr((long) pDst + (i*w) + 1);
										dstPixmap.baseAddr[2] =  new IntPtr((long) pDst + (i*w) + 0);

										fError = UCS.UCSMatchPixmap(uUCSHandle, ref srcPixmap, ref dstPixmap, IntPtr.Zero, 0);
										if (fError != UCS.UCS_OK)break;
									}
								}
								else fError = UCS.UCSMatchPixmap(uUCSHandle, ref srcPixmap, ref dstPixmap, IntPtr.Zero, 0);
							}
						}
					}
				}
			}

			// Cleanup runs on every path; handles still at 0 were never opened and are skipped.
			if (uUCSHandle != 0)
			{
				UCS.UCSDisableCache(uUCSHandle);
				UCS.UCSDisposeXform(uUCSHandle);
			}

			if (uSrcProf != 0) 
				UCS.UCSCloseProfile(uSrcProf);	
			if (uDstProf != 0) 
				UCS.UCSCloseProfile(uDstProf);	
			// UCSTerminate follows UCSInitialize here, so each call to this method fully opens and
			// closes the engine.
			UCS.UCSTerminate(); 

			return (fError == UCS.UCS_OK);
		}
		/// <summary>
		/// Apply
		/// </summary>
		/// <param name="dwWidth"></param>
		/// <param name="dwHeight"></param>
		/// <param name="pSrc"></param>
		/// <param name="pDst"></param>
		/// <param name="bBmp"></param>
		/// <returns></returns>
		unsafe bool Apply(uint dwWidth,uint dwHeight,IntPtr pSrc,IntPtr pDst,bool bBmp)
		{
			// color management in memory area
			uint i;
			uint w;
			uint fError=0;
			UCS.ucsPixmap srcPixmap;
            srcPixmap = new UCS.ucsPixmap();
			srcPixmap.bits = new ushort[4];
			srcPixmap.baseAddr = new IntPtr[4];
			srcPixmap.bitOffsets = new ushort[4];
			
			UCS.ucsPixmap dstPixmap;
			dstPixmap = new UCS.ucsPixmap();
			dstPixmap.bits = new ushort[4];
			dstPixmap.baseAddr = new IntPtr[4];
			dstPixmap.bitOffsets = new ushort[4];
			

			srcPixmap.version = UCS.UCS_PIXMAP_VERSION;
			srcPixmap.numComps = 3;
			// Only used when bBmp is false; then the data must be tightly packed with rowBytes =
			// dwWidth * 3 and no row padding.
			srcPixmap.numPixels = dwWidth * dwHeight;

			srcPixmap.bits[0] = srcPixmap.bits[1] = srcPixmap.bits[2] = srcPixmap.bits[3] = 8;
			srcPixmap.pixelDist = 3;
			srcPixmap.rowBytes = dwWidth * 3;												

			srcPixmap.baseAddr[0] = pSrc;
			// Casting to long keeps all 64 bits of the pointer, so these addresses are right
			// wherever the buffer lies.
			srcPixmap.baseAddr[1] =  new IntPtr( (long) pSrc + 1);
			srcPixmap.baseAddr[2] =  new IntPtr( (long) pSrc + 2);

								
						
			dstPixmap.version = UCS.UCS_PIXMAP_VERSION;
			dstPixmap.numComps = 3;
			dstPixmap.numPixels = dwWidth * dwHeight;

			dstPixmap.bits[0] = dstPixmap.bits[1] = dstPixmap.bits[2] = dstPixmap.bits[3] = 8;
			dstPixmap.pixelDist = 3;
			dstPixmap.rowBytes = dwWidth * 3;

			dstPixmap.baseAddr[0] = pDst;
			dstPixmap.baseAddr[1] =  new IntPtr( (long) pDst + 1);
			dstPixmap.baseAddr[2] =  new IntPtr( (long) pDst + 2);

			if(bBmp)
			{
				// In bitmap mode each UCSMatchPixmap call covers a single row, so the pixel count
				// is one row wide and the row start is moved per iteration.
				srcPixmap.numPixels = dwWidth;
				dstPixmap.numPixels = dwWidth;
				// Rows of a 24bpp bitmap are padded to a 4-byte boundary, so the stride is not
				// dwWidth * 3. Example: dwWidth 5 gives (120 + 31) / 32 * 4 = 16 bytes per row,
				// not 15.
				w = (24 * dwWidth + 31) / 32 * 4;

				for (i = 0; i < dwHeight; i++)
				{
					// reverse order : see bmp file format ( help )
					srcPixmap.baseAddr[0] =  new IntPtr((long) pSrc + (i*w) + 2);
					// Format24bppRgb stores each pixel as B, G, R, so component 0 is taken from
					// offset 2 and component 2 from offset 0.
					srcPixmap.baseAddr[1] =  new IntPtr((long) pSrc + (i*w) + 1);
					srcPixmap.baseAddr[2] =  new IntPtr((long) pSrc + (i*w) + 0);

					dstPixmap.baseAddr[0] =  new IntPtr((long) pDst + (i*w) + 2);
					dstPixmap.baseAddr[1] =  new IntPtr((long) pDst + (i*w) + 1);
					dstPixmap.baseAddr[2] =  new IntPtr((long) pDst + (i*w) + 0);

					// Uses the transform created by ICCProfileOpen; if that method has not run or
					// failed, hXform is still 0.
					fError = UCS.UCSMatchPixmap(hXform, ref srcPixmap, ref dstPixmap, IntPtr.Zero, 0);
					if (fError != UCS.UCS_OK)break;
				}
			}
			else fError = UCS.UCSMatchPixmap(hXform, ref srcPixmap, ref dstPixmap, IntPtr.Zero, 0);

			return (fError == UCS.UCS_OK);
		}
		
		//File Close관련 FUNCTION
		readonly static object SyncObject = new Object();
		public void FileClose()
		{
			// A zero handle means no transform was made, so disable and dispose are skipped for
			// it.
			if(hXform != 0)
			{
				UCS.UCSDisableCache(this.hXform);
				UCS.UCSDisposeXform(this.hXform);
			}
			if (profSrcHdl  != 0) 
				UCS.UCSCloseProfile(this.profSrcHdl);	
			
			if (profDestHdl  != 0) 
				UCS.UCSCloseProfile(this.profDestHdl);	
			// Ends the engine session that ICCProfileOpen began; call it once per ICCProfileOpen.
			UCS.UCSTerminate();  			
		}

		///////////////////////////////////////////////////////////////////////
		// color profile

		/// <summary>
		/// Set input color profile
		/// </summary>
		/// <param name="ColorSpace"></param>
		private void SetInputProfile(uint ColorSpace)
		{
			Assembly myEntryAssembly = Assembly.GetEntryAssembly();
			// Profile files are looked up next to the entry assembly, not next to this library.
			string CurrentPath =  System.IO.Path.GetDirectoryName(myEntryAssembly.Location);

			// Values other than 1 and 2 leave inputProfileName as it was, which in a new instance
			// is null.
			if (ColorSpace == 1)			// sRGB
			{
				// SProfileName starts with a backslash, so it joins straight onto the directory
				// path.
				inputProfileName = CurrentPath + SProfileName;						
				
			}
			else if (ColorSpace == 2)	// AdobeRGB
			{				
				inputProfileName = CurrentPath + AdobeProfileName;			
				
			}
		}

		/// <summary>
		/// Set out color profile
		/// </summary>
		/// <param name="ColorSpace"></param>
		private void SetOutputProfile(uint ColorSpace)
		{
			Assembly myEntryAssembly = Assembly.GetEntryAssembly();
			string CurrentPath = System.IO.Path.GetDirectoryName(myEntryAssembly.Location);

			// Other values leave outputProfileName unchanged.
			if (ColorSpace == 1)			// sRGB
			{
				outputProfileName = CurrentPath + SProfileName;			
				
			}
			else if (ColorSpace == 2)	// AdobeRGB
			{
				outputProfileName = CurrentPath + AdobeProfileName;				 
				
			}
		}

		// Get monitor color profile 
		// Using native win32 API(gdi32.dll)
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

		[DllImport("gdi32", CharSet = CharSet.Auto)]
		public static extern int GetICMProfile(IntPtr hDC, ref int dw, [Out] System.Text.StringBuilder lpStr);

		const  int MAX_PATH = 512;
 
		private void SetDisplayProfile()
		{
			System.Text.StringBuilder MonitorProfileName = new System.Text.StringBuilder(MAX_PATH);
			// This is passed by ref, so on return it can hold the length the API needs.
			int dwProfileName = MAX_PATH;

			///// Get monitor color profile /////
			IntPtr hDC = GetDC(System.IntPtr.Zero);
			// A return of 0 means no profile was found; outputProfileName then keeps its old
			// value.
			int ret = GetICMProfile(hDC, ref dwProfileName, MonitorProfileName);
			// The screen DC is released right after the query so it is not held for the life of
			// the object.
			if (hDC != IntPtr.Zero)
				ReleaseDC(System.IntPtr.Zero, hDC);
			
			if (ret != 0)
				outputProfileName = MonitorProfileName.ToString();
		}
				
		//mscms에서 쓰임
		public string InputProfileName
		{
			get
			{
				return this.inputProfileName;
			}
			set
			{
				// profile name : ex) sRGB IEC61966-2.1
				this.inputProfileName = value;
			}
		}

		//mscms에서 쓰임
		public string OutputProfileName
		{
			get
			{
				return this.outputProfileName;
			}
			set
			{
				this.outputProfileName = value;
			}
		}
		private uint hXform;
		private uint profSrcHdl;
		private uint profDestHdl;

	
		private string inputProfileName;
		private string outputProfileName;
		private IntPtr	iccData;
		private IntPtr	mlData;

		public IntPtr ICCData
		{
			set
			{
				iccData = value;
			}
		}
		private bool	fFile = true;
		public bool FFile
		{
			set
			{
				fFile = value;
			}
		}
		public IntPtr MLData
		{
			get
			{
				return mlData;
			}
			set
			{
				mlData = value;
			}
		}
	}	
	//=========================================================================
	// UCS32P.H interoperability for color profile
	//=========================================================================

	//We are using byte alignment



	class UCS		// colorproflie SDK interface wrapper
	{
		
		// --------------ERROR CODE----------------------- //

		/* no error */
		public const int UCS_OK = 0;

		/* current engine version number  */
		public const int UCCMS_ENGINE_VERSION = 0x03000000;

		//data--------------------------------------------------//

		/* UCS_PTRMEM indicates that a memory data resource is being specified */
		public const int UCS_PTRMEM = 4;

		/* profile descriptor version */
		public const int PROFILE_DESCRIPTOR_VERSION = 0x02000000;

		/* Defines a big endian byte ordering */
		public const int UCS_BIG_ENDIAN = 0;	

		/* UCS_ONDISK indicates that a disk file is being specified */
		public const int UCS_ONDISK = 0;

		/* UCS_READ opens a profile for reading or performing transforms */
		public const int UCS_READ = 1;				/* used for reading or performing transforms */

		/* turns on caching */
		public const int UCS_DEFAULT_CACHE = 2;

		/* members will line up without packing directives */
		public const int UCS_PIXMAP_VERSION = 1;

		/* gives the dynamic range hint */
		public const int UCS_HINT_HIGH_QUALITY = 0x0010;	

		/* compose transform maps a-b+b-c */
		public const int UCS_HINT_COMPOSE_MAPS = 0x0002;

		/* hint to build finer grid for sequence profile */
		public const int UCS_HINT_FINE_GRID = 0x0020;
		

		//////////////////////////////////////////////////////////////////////////////
		// DLL interface functions 
		//////////////////////////////////////////////////////////////////////////////

		// Initialize the UCS engine for the appliation. 
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSInitialize([In, Out] ref ucsInitInfo myInitInfo);

		// Open color profile by UCS_ONDISK 
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSOpenProfile ([In, Out] ref ucsProfileDescriptor profile,[In, Out] ref uint profHdl, int access) ;
		
		// Open color profile by UCS_PTRMEM 
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSOpenProfile ([In, Out] ref ucsProfileDescriptorForMEM profile,[In, Out] ref uint profHdl, int access) ;


		// Open create Color matching xform
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSCreateColorMatchingXform([In, Out] ref ucsProfileDescriptor srcprofile, [In, Out] ref ucsProfileDescriptor destprofile, IntPtr a , [In, Out] ref uint hXform, int b, int c , int hints, int intent);

		// Open create Color matching xform
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSCreateColorMatchingXform([In, Out] ref ucsProfileDescriptorForMEM srcprofile, [In, Out] ref ucsProfileDescriptor destprofile, IntPtr a , [In, Out] ref uint hXform, int b, int c , int hints, int intent);


		// Enables a caching method used to improve the performance of color matching transforms. 
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSEnableCache(uint xform,uint cache);

		
		// Match pixmap
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSMatchPixmap(uint xform,[In, Out] ref ucsPixmap srcPixmap,[In, Out] ref ucsPixmap destPixmap, IntPtr a , uint b);

		// Disables a caching method used to improve the performance of color matching transforms.
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSDisableCache(uint xform);
		
		//Disposes of a color profile transform and frees the memory associated with its creation. 
        [DllImport("Ucs32P.dll")]
		public static extern uint UCSDisposeXform(uint xform);

		
		// Closes an existing color profile.  
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSCloseProfile(uint hHandle) ;

		
		// Terminates the use of UCCMS functions.
		[DllImport("Ucs32P.dll")]
		public static extern uint UCSTerminate() ;
		
		//Structures: For UCC DLL
		
		// init information structure
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct ucsInitInfo
		{
			public uint					reqVersion;		/* required version */
			/// <summary>
			/// The native struct expects exactly 128 reserved ints, so the array must be allocated
			/// to that size before the call.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=128)]
			public int[]				reserved;      /* reserved */
		};
		
		// Pixmap structure
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct ucsPixmap
		{
			public ushort				version;			/* version number */
			public ushort				numComps;			/* number of color components*/
            /// <summary>
            /// Fixed at four entries; only the first three are filled for RGB data.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public IntPtr[]				baseAddr;			/* base address of the map */
			public uint					numPixels;			/* number of pixels Addressable by pixmap*/
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public ushort[]				bits;				/* the number of significant bits*/
			public ushort				pixelDist;			/* byte distance between two SAME color pixels */
			public ushort				isBounded;			/* bound flag */
			public uint					rowBytes;			/* number of bytes in a row */
			/// <summary>
			/// Marshalled as four ints with Pack=1, the same layout as a System.Drawing.Rectangle.
			/// </summary>
			public Rectangle			boundsRect;			/* bounds info */
			public ushort				notByteAligned;		/* not  byte-aligned */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
            public ushort[]				bitOffsets;			/* initial bit offset */
			public uint					hasAlphaChannel;	/* has alpha channel */
		};

		// Describes the characteristics of a CMS profile. 
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi, Pack=1)]
		public struct ucsProfileDescriptor
		{
			public uint				version;				/* profile version format */
			public uint				type;					/* profile type */
			public uint				byteOrder;				/* byte order of profile */
			public uint				openMode;				/* open mode */
			/// <summary>
			/// The path is marshalled as a fixed 256-character ANSI buffer, so longer paths are cut
			/// off.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string				filename;
			public uint				reqVersion;				/* requires version */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            public int[] reserved;
		};


		// Describes the characteristics of a CMS profile. --> memory area
		// --> Profile
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct ucsProfileDescriptorForMEM
		{
			public uint				version;				/* profile version format */
			public uint				type;					/* profile type */
			public uint				byteOrder;				/* byte order of profile */
			public uint				openMode;				/* open mode */
			public IntPtr			pPointer;
			public uint				reqVersion;				/* requires version */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            public int[] reserved;
		};

	}
}
