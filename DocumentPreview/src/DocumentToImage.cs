/*
 * Turns Word, Excel and PowerPoint files into preview files by automating the Office applications
 * through COM interop. Convert is the entry point: it derives a cache path from a hash of the
 * lowercased source path, reuses that file if it is newer than the source, and otherwise
 * dispatches on the extension to one converter. Word and Excel files become HTML pages and
 * PowerPoint files become a GIF of the first slide. Each converter starts its own Office instance
 * and shuts it down in a finally block. Every outcome of Convert except an unsupported extension
 * is reported through the static requestEnd event.
 */
namespace DocumentPreview
{
	using System;
	using System.IO;
	using System.Resources;
	using System.Drawing;
	using System.Drawing.Imaging;
	using Microsoft.Office.Core;
	using Microsoft.Office.Interop.Word;
	using Microsoft.Office.Interop.Excel;
	using Microsoft.Office.Interop.PowerPoint;
	using System.Drawing.Printing;
	using Microsoft.Win32;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Creates preview files for office documents.
	/// </summary>
	public class DocumentToImage
	{
		private const string IMAGE_WRITER_PRINTER = "Microsoft Office Document Image Writer";
		private const float MARGIN_INCH = 0.25f;
		private const int CF_ENHMETAFILE = 14;
		
		#region Events

        /// <summary>
		/// Delegate type for the event raised when a conversion request ends
		/// </summary>
		public delegate void RequestEndHandler(string fileName, string thumbNailName);
        
		/// <summary>
		/// Raised when a conversion request ends, with the preview file or an empty string
		/// </summary>
		public static event RequestEndHandler requestEnd;
		#endregion

		/// <summary>
		/// Bounding box for PowerPoint exports and the target width used by the resize helpers.
		/// </summary>
		private static Size ResizeSetting = new Size(400, 400);
		
		/// <summary>
		/// Cache folder under the user's Documents folder, shared by every instance because the
		/// path helpers are static.
		/// </summary>
		private static string destination =
			System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + 
			@"\Ralvavan Saved Files\webThumbnails";
		
		/// <summary>
		/// Static holder that saveClipboardData fills and restoreClipboardData writes back to the
		/// system clipboard.
		/// </summary>
		private static IDataObject ClipboardSync = new DataObject();
		private static PrinterSettings userPrinter = new PrinterSettings();
		private static string defaultPrinter = "";

		public string StartCell = "A1";
		public string EndCell = "E30";

		/// <summary>
		/// Initializes a new instance of the DocumentToImage class.
		/// </summary>
		public DocumentToImage()
		{
		}

		#region methods

		/// <summary>
		/// Returns the preview path, or "" when no preview could be made. Exceptions from the
		/// converters are swallowed, and a null or "" result from them is treated the same way. The
		/// event is raised with "" on failure, but is not raised at all for an unsupported
		/// extension.
		/// </summary>
		public string Convert(string fileName)
		{
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);

				string OutputFilePath = GetOutputFilePath(fileName);
				// The cached file is reused only when the source was last written before the
				// preview was created. Editing the source after that forces a new conversion.
				if (OutputFilePath != "" && File.GetLastWriteTime(fileName)<File.GetCreationTime(OutputFilePath))
				{
					// Each raise copies the event to a local first, so a handler removed between
					// the null check and the call cannot cause a null invocation.
					RequestEndHandler reused = requestEnd;
					if (reused != null)
						reused(fileName, OutputFilePath);
					return OutputFilePath;
				}

				string thumbNail = "";
				try
				{
					// The extension is compared in lower case, as the path helpers do.
					switch (fileInfo.Extension.ToLower())
					{
						case ".doc":
						case ".docx":
							thumbNail= ConvertWord(fileName, fileInfo.LastWriteTime);
							break;

						case ".xls":
						case ".xlsx":
							thumbNail= ConvertExcel (fileName, fileInfo.LastWriteTime);
							break;
						case ".ppt":
						case ".pptx":
							thumbNail= ConvertPowerPoint (fileName, fileInfo.LastWriteTime);
							break;
						default:
							return "";
					}
				}
				catch
				{
				}
				RequestEndHandler handler = requestEnd;
				if (thumbNail != "" && thumbNail !=null)
				{
					if (handler != null)
						handler(fileName, thumbNail);
					return thumbNail;
				}
				else 
			    {
                    if (handler != null)
                        handler(fileName, "");
				    return "";
				}
		}
		#region Search For output preview file
		/// <summary>
		/// Returns the cache path only if that file already exists, otherwise "". Convert relies on
		/// "" to mean there is no cached preview.
		/// </summary>
		public static string GetOutputFilePath(string path_)
		{
			string FuturePath = GetFutureOutputFilePath(path_);
			if (File.Exists (FuturePath))
			{
				return FuturePath;
			}
			else return "";
		}
		
		/// <summary>
		/// Lowercasing before hashing makes paths that differ only in case share one cache file.
		/// For example, if "c:\a.doc" hashes to 1234, the result is destination\1234.htm. Every
		/// extension other than the four listed, including .ppt and .pptx, gets a .gif name.
		/// </summary>
		public static string GetFutureOutputFilePath(string path_)
		{
			if (path_.ToLower().EndsWith(".doc") || path_.ToLower().EndsWith(".docx") || 
				path_.ToLower().EndsWith(".xls") || path_.ToLower().EndsWith(".xlsx"))
			return string.Format("{0}\\{1}.{2}", destination, path_.ToLower().GetHashCode(), "htm");
			else return string.Format("{0}\\{1}.{2}", destination, path_.ToLower().GetHashCode(), "gif");
		}

		#endregion
		#region Sync Processes
		private bool AbortCallBack()
		{
			return false;
		}
		
		/// <summary>
		/// Opens the document without confirming conversions, read-only and not added to recent
		/// files, then saves it as UTF-8 HTML at the cache path. It returns that path if the file
		/// exists, "" if it does not, and null on an exception.
		/// </summary>
		public string ConvertWord(string fileName, DateTime lastModified)
		{
			if (fileName == "" || fileName == null) return "";

			Microsoft.Office.Interop.Word.ApplicationClass winWord = null;
			Document doc = null;

			object oMissing = System.Type.Missing;
			object fileNameRef = fileName;
			object oFalse = false;
			object oTrue = true;

			string ResultFileName = GetFutureOutputFilePath(fileName);
			// The last four characters are replaced by ".htm". Since the cache path already ends
			// in ".htm" here, "…\1234.htm" is unchanged.
			object WordDestFileName = ResultFileName.Substring(0, ResultFileName.Length - 4) + ".htm";
			object saveFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatHTML; 
			object encoding = MsoEncoding.msoEncodingUTF8;


            try
            {
                winWord = new Microsoft.Office.Interop.Word.ApplicationClass();
                // Suppressing alerts keeps dialog prompts from blocking an instance that has no
                // visible window.
                winWord.DisplayAlerts = WdAlertLevel.wdAlertsNone;

                doc = winWord.Documents.OpenOld(ref fileNameRef, ref oFalse,
                                     ref oTrue, ref oFalse, ref oMissing,
                                     ref oMissing, ref oMissing, ref oMissing,
                                     ref oMissing, ref oMissing);

                doc.Activate();

                doc.SaveAs(ref WordDestFileName, ref saveFormat, ref oFalse,
                    ref oMissing, ref oTrue, ref oMissing, ref oFalse,
                    ref oTrue, ref oTrue, ref oMissing,
                    ref oTrue, ref encoding, ref oMissing,
                    ref oTrue, ref oMissing, ref oMissing);

				if (File.Exists ((string)WordDestFileName))
				{
					return (string)WordDestFileName;
				}
				else return "";
            }
            catch (Exception error)
            {

                return null;
            }
            finally
            {
                if (doc != null)
                {
                    // The document is closed and Word is quit without saving, so the source file
                    // is never modified.
                    doc.Close(ref oFalse, ref oMissing, ref oMissing);
                    doc = null;
                }

                if (winWord != null)
                {
                    winWord.Quit(ref oFalse, ref oMissing, ref oMissing);
                    winWord = null;
                }

                // Collecting twice, with a finalizer wait after each pass, lets the COM wrappers
                // be finalized and release their references, so the Office process can exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
		}
		
		public string ConvertPowerPoint(string fileName, DateTime lastModified)
		{
			Microsoft.Office.Interop.PowerPoint.ApplicationClass powerPoint = null;
			Presentation presentation = null; 

			try
			{
				powerPoint = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
				// The file is opened read-only, untitled and without a window.
				presentation = powerPoint.Presentations.Open (fileName, MsoTriState.msoTrue, MsoTriState.msoTrue, MsoTriState.msoFalse);
				string OutputPath = GetFutureOutputFilePath(fileName);
				// The default of 1 means a square 400x400 export if the slide size is zero or
				// unreadable.
				double widthDivHeight = 1;

				try
				{
					// The presentation's slide size supplies the aspect ratio, defaulting to square.
					if (presentation.PageSetup.SlideHeight > 0 
						&& presentation.PageSetup.SlideWidth > 0)
					widthDivHeight = System.Convert.ToDouble (presentation.PageSetup.SlideWidth) 
						/System.Convert.ToDouble(presentation.PageSetup.SlideHeight);
				}
				catch
				{
					// Returning from inside the try still runs the outer finally, so PowerPoint is
					// still closed and quit.
					return null;
				}

				int Width;
				int Height;
				// The longer side fills 400. A 720x540 slide gives a ratio of 1.333, so the export
				// is 400 wide and 300 high. A 540x720 slide gives 0.75, so it is 300 wide and 400
				// high. A ratio of exactly 1 takes the else branch and stays 400x400.
				if (widthDivHeight > 1)
				{
					Width = ResizeSetting.Width;
					Height = System.Convert.ToInt32 (ResizeSetting.Height / widthDivHeight);
				}
				else
				{
					Width = System.Convert.ToInt32 (ResizeSetting.Width * widthDivHeight);
					Height = ResizeSetting.Height;
				}
				
				// Slides are indexed from 1, so this exports the first slide as a GIF straight to
				// the cache path.
				presentation.Slides[1].Export (OutputPath, "gif", Width, Height);
				
				
				return OutputPath;
			}
			catch
			{
				return null;
			}
			finally
			{
				if (presentation != null)
					presentation.Close();
				presentation = null;
				if (powerPoint != null)
					powerPoint.Quit(); 
				powerPoint = null;

				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

        public string ConvertExcel(string fileName, DateTime lastModified)
        {
            Microsoft.Office.Interop.Excel.ApplicationClass excel = null;
            Workbook book = null;

            string OutputPath = GetFutureOutputFilePath(fileName);
            OutputPath = OutputPath.Substring(0, OutputPath.Length - 4) + ".htm";

            object oMissing = System.Type.Missing;

            // The browser is disposed when the method ends.
            WebBrowser browser = new WebBrowser();
            try
            {
                excel = new Microsoft.Office.Interop.Excel.ApplicationClass();

                excel.DisplayAlerts = false;

                // The workbook is opened read-only with alerts off, so it can be saved elsewhere
                // without prompts.
                book = excel.Workbooks.Open(fileName,
                                    0, true, 5, oMissing, oMissing, false,
                                     XlPlatform.xlWindows, oMissing, true,
                                      false, 0, true, false, false);

                // Saving as xlHtml writes the workbook as a web page at the .htm cache path.
                book.SaveAs(OutputPath, XlFileFormat.xlHtml,
                                       oMissing, oMissing, false, false, XlSaveAsAccessMode.xlNoChange,
                                     oMissing, oMissing, oMissing, oMissing, oMissing);

                if (File.Exists(OutputPath))
                {
                    return OutputPath;
                }
                else return "";
            }
            catch (Exception error)
            {

                return null;
            }
            finally
            {
                browser.Dispose();
                if (book != null)
                {
                    book.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }
                book = null;
                if (excel != null)
                {
                    excel.Quit();

                    int refCount = 0;
                    // ReleaseComObject returns the wrapper's remaining reference count, so the
                    // loop calls it until every reference is released and Excel can exit.
                    do
                    {
                        refCount = System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
                    } while (refCount > 0);
                }

                excel = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
		#endregion


		#endregion

		#region Private Functions

		/// <summary>
		/// Scales by the width ratio alone, and the height follows to keep the aspect ratio. An
		/// 800x600 image with a target width of 400 gets a factor of 0.5 and becomes 400x300. It
		/// returns null for a null image, a zero width or any failure, and disposes any partly
		/// built bitmap.
		/// </summary>
		private Bitmap ResizeImage(Image imgToResize, Size size)
		{
			Bitmap resizedImage = null;
			Graphics g = null;
			try
			{
				if (imgToResize == null)
				{
					return null;
				}
				int sourceWidth = imgToResize.Width;
				int sourceHeight = imgToResize.Height;

				float nPercent = 0;
				float nPercentW = 0;

				if (sourceWidth > 0)
				{
					nPercentW = ((float)size.Width / (float)sourceWidth);
				}
				else return null;

				nPercent = nPercentW;

				int destWidth = (int)(sourceWidth * nPercent);
				int destHeight = (int)(sourceHeight * nPercent);

				resizedImage = new Bitmap(destWidth, destHeight);
				g = Graphics.FromImage(resizedImage);

				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
				return resizedImage;
			}
			catch
			{
				if (resizedImage != null)
					resizedImage.Dispose();
				return null;
			}
			finally
			{
				if (g != null)
					g.Dispose();
			}
		}
		#region Threads
        /// <summary>
        /// Copies the current clipboard object into ClipboardSync so it can be put back later.
        /// </summary>
        private static void saveClipboardData()
		{
			if (Clipboard.GetDataObject() != null)
			{
				ClipboardSync.SetData(Clipboard.GetDataObject());
			}
		}

		private static void restoreClipboardData()
		{
			if (ClipboardSync != null)
			{
				// Passing true asks Windows to keep the data on the clipboard after this process
				// exits.
				Clipboard.SetDataObject(ClipboardSync, true);
			}
		}
		
		/// <summary>
		/// Loads the image, scales it to a width of 400 and writes a GIF with the same folder and
		/// base name. For example, a 1600x2000 "x\1234.tif" gets a factor of 0.25 and becomes a
		/// 400x500 "x\1234.gif". It returns "" for a missing file, a dimension that rounds below 1
		/// or any exception, but null for a zero source width.
		/// </summary>
		private string ConvertGif(string tiffPath)
		{
			Bitmap bitmap = null;
			Bitmap resizedImage = null;
			if (tiffPath == "" || tiffPath == null)
				return "";
			try
			{
				if (File.Exists (tiffPath))
				{
					bitmap = new Bitmap(tiffPath);
					// Only the stored DPI is changed to 36. The pixel size is unchanged, so the
					// scaling below is unaffected.
					bitmap.SetResolution(36, 36);
					int sourceWidth = bitmap.Width;
					int sourceHeight = bitmap.Height;

					float nPercent = 0;
					float nPercentW = 0;

					if (sourceWidth > 0)
					{
						nPercentW = ((float)ResizeSetting.Width / (float)sourceWidth);
					}
					else return null;

				
					nPercent = nPercentW;

					int destWidth = (int)(sourceWidth * nPercent);
					int destHeight = (int)(sourceHeight * nPercent);
					// A very wide image can truncate to a height of 0. For example, 4000x5 scaled
					// by 0.1 gives 400x0, which would make the Bitmap constructor throw, so it
					// returns "" instead.
					if (destWidth < 1 || destHeight < 1) return "";
					resizedImage = new Bitmap(destWidth, destHeight);
					Graphics g = Graphics.FromImage(resizedImage);

					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
					g.DrawImage(bitmap, 0, 0, destWidth, destHeight);
					g.Dispose();
					
					string filePath = string.Format("{0}\\{1}.gif", Path.GetDirectoryName(tiffPath), Path.GetFileNameWithoutExtension(tiffPath));
            		
					if (resizedImage != null)
					{
						resizedImage.Save(filePath, ImageFormat.Gif);
						return filePath;
					}
					else return "";
				}
				else return "";
			}
			catch
			{
				return "";
			}
			finally
			{
				if (bitmap != null)
					bitmap.Dispose();
				if (resizedImage != null)
					resizedImage.Dispose();
			}
		}
		
		private void Wait4PrintingComplete()
		{
			// Blocks the calling thread for a fixed four seconds. Nothing is checked to see
			// whether printing has actually finished.
			Thread.Sleep(4000);
		}

		#endregion

		#endregion
	}
}
