/*
 * Renders a web page into a thumbnail image file in a folder under the user's documents folder,
 * caching results by a hash of the lower-cased address. Run tells the manager the request has
 * started. It returns a cached file when that file is young enough. Otherwise it navigates an 800
 * by 800 WebBrowser and pumps Windows messages until the page loads, a stop is signalled or five
 * seconds pass. The DocumentCompleted handler captures the control, scales it down, saves or
 * replaces the file and reports the end through the manager's requestEnd delegate. The folder,
 * cache age and image format are static, so every instance shares them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace WebThumbnailLib
{
    /// <summary>
    /// Pairs a worker thread with the time it was started; the manager stores these by value in its
    /// table, and its cleanup pass aborts threads older than five minutes.
    /// </summary>
    public struct Thread_TimeLog
    {
        public Thread thread;
        public DateTime startTime;
    }

    /// <summary>
    /// Signature of the manager hook that Run calls when it begins a request.
    /// </summary>
    public delegate void RequestStartHandler(WebThumbnailItem item);

    /// <summary>
    /// Signature of the manager hook that receives the result when a request ends.
    /// </summary>
    public delegate void RequestEndHandler(WebThumbnailEventArgs args);

    public class WebThumbnailItem
    {
        #region Properties
        /// <summary>
        /// Shared by every instance; the manager's Thumbnail_CacheDays property writes cachedDays
        /// directly.
        /// </summary>
        static string destination = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ralvavan Saved Files\\webThumbnails";
        public static int cachedDays = 30;
        static ImageFormat fileFormat = ImageFormat.Jpeg;
        
        private string title;
        private int thumbnailWidth;
        private int thumbnailHeight;
        private int browserWidth;
        private int browserHeight;

        private WebBrowser webBrowser;
        private string webAddress;
        private string thumbnailPath;
        /// <summary>
        /// Auto-reset, so one Set releases only one wait in Run; the completion handler sets it for
        /// frameless pages or on stop.
        /// </summary>
        private EventWaitHandle webpageLoaded = new AutoResetEvent(false);
        /// <summary>
        /// The stop events are owned by the manager, which resets them in Add; this class only
        /// waits on eventStop and sets eventStopped.
        /// </summary>
        private EventWaitHandle eventStop;
        private EventWaitHandle eventStopped;
        private WebThumbnailManager manager;
        /// <summary>
        /// Written by the timeout timer's thread and polled by the Run loop.
        /// </summary>
        private bool timeUp;

	
	    #endregion

        #region Constructor
        /// <summary>
        /// Creates the thumbnail folder if needed, ignoring any failure, and sets up an 800 by 800
        /// browser whose captures are later scaled to 400 by 400. The browser size is fixed here,
        /// so changing BrowserWidth or BrowserHeight afterwards does not resize the control.
        /// </summary>
        public WebThumbnailItem(ManualResetEvent eventStop, ManualResetEvent eventStopped, WebThumbnailManager manager)
        {
            this.eventStop = eventStop;
            this.eventStopped = eventStopped;
            this.manager = manager;
            try
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }
            }
            catch { }

            thumbnailWidth = 400;
            thumbnailHeight = 400;
            
            browserWidth = 800;
            browserHeight = 800;
            
            webBrowser = new WebBrowser();
            webBrowser.Size = new Size(browserWidth, browserHeight);
            webBrowser.ScrollBarsEnabled = false;
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.AllowNavigation = true;
            webBrowser.Visible = true;            
            webBrowser.Left = 0;
            webBrowser.Width = browserWidth;
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
            webBrowser.ScriptErrorsSuppressed = true;
        }
        #endregion

        /// <summary>
        /// Leaves webpageLoaded unset when the page has frames, so in that case Run ends only on
        /// its five-second timer or a stop.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            int count = 0;
            Bitmap bmp = null;
            try
            {
                if (webBrowser.Document.Window.Frames != null)
                {
                    count = webBrowser.Document.Window.Frames.Count;
                }
                // Besides honouring a stop, this wait delays the capture by 300 ms when no stop is
                // pending. On stop it signals both the manager and Run's wait, then returns
                // without saving or reporting an end.
                if (eventStop.WaitOne(300, true))
                {
                    eventStopped.Set();
                    webpageLoaded.Set();
                    return;
                }
            }
            catch { }

            try
            {
                // Cleared first so that a failed or rejected capture reports an empty path.
                thumbnailPath = "";
                bmp = GetBitmap();
                
                title = webBrowser.DocumentTitle.ToLower();

                // Error pages are recognised by their lower-cased title and are not saved.
                if (title.IndexOf("navigation canceled")<0
                    && title.IndexOf("internet explorer cannot display") < 0
                    )
                {
                
                    thumbnailPath = GetOutputFilePath(webBrowser.Url.ToString());

                    // An older file exists, so the new capture is written to a temporary name
                    // beside it and only one of the two is kept.
                    if (File.Exists(ThumbnailPath))
                    {
                        String temppath = thumbnailPath + System.DateTime.Now.ToShortDateString().GetHashCode() + ".tmp";
                        try
                        {
                            bmp.Save(temppath, fileFormat);
                            bmp.Dispose();                        
                            if (File.Exists(temppath))
                            {
                                FileInfo tmpPathFile = new FileInfo(temppath);
                                FileInfo thumPathFile = new FileInfo(thumbnailPath);
                                // When both files were written within 180 seconds of each other,
                                // the larger file wins. For example, an existing 20 000-byte file
                                // written 60 s earlier stays and an 18 000-byte capture is
                                // deleted. When they are further apart, the new capture replaces
                                // the old.
                                if ((tmpPathFile.LastWriteTime - thumPathFile.LastWriteTime).Duration().TotalSeconds < 180)
                                {                                    
                                    if (tmpPathFile.Length >= thumPathFile.Length)
                                    {                                        
                                        File.Delete(thumbnailPath);
                                        File.Move(temppath, thumbnailPath);
                                    }
                                    else
                                    {
                                        File.Delete(temppath);
                                    }
                                }
                                else
                                {                                    
                                    File.Delete(thumbnailPath);
                                    File.Move(temppath, thumbnailPath);                                    
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        if (bmp != null)
                        {
                            bmp.Save(thumbnailPath, fileFormat);
                            bmp.Dispose();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (bmp != null)
                {
                    bmp.Dispose();
                }
                if (count < 1)
                {
                    webpageLoaded.Set();
                }

                // Reached even after an exception in the capture, so the manager frees the
                // request's table slot. The title passed here is the browser's own, not the
                // lower-cased copy.
                manager.requestEnd(new WebThumbnailEventArgs(webBrowser.Url.ToString(), thumbnailPath, webBrowser.DocumentTitle));
                webBrowser.Stop();
            }            
            
        }

        #region Properties

        public string WebAddress
        {
            get { return webAddress; }
            set { webAddress = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Reads and writes the static value, so it changes the cache age for every instance.
        /// </summary>
        public int CachedDays
        {
            get { return cachedDays; }
            set { cachedDays = value; }
        }

        public int ImageWidth
        {
            get { return thumbnailWidth; }
            set { thumbnailWidth = value; }
        }

        public int ImageHeight
        {
            get { return thumbnailHeight; }
            set { thumbnailHeight = value; }
        }

        public int BrowserWidth
        {
            get { return browserWidth; }
            set { browserWidth = value; }
        }

        public int BrowserHeight
        {
            get { return browserHeight; }
            set { browserHeight = value; }
        }


        /// <summary>
        /// Also static: it changes both the encoder and the extension used by every path lookup, so
        /// thumbnails saved in another format are no longer found as cached.
        /// </summary>
        public ImageFormat FileFormat
        {
            get { return fileFormat; }
            set { fileFormat = value; }
        }

        public string ThumbnailPath
        {
            get { return thumbnailPath; }
        }
	
	    #endregion

        /// <summary>
        /// Blocks the calling thread until the request finishes, pumping messages with DoEvents, so
        /// it needs an STA thread. Empty or null addresses are ignored without any start or end
        /// notice.
        /// </summary>
        public void Run(string url)
        {
            if ((url == "") || (url == null))
            {
                return;
            }

            webAddress = url;

            manager.requestStart(this);
            
            // The cached case reports the end at once, with an empty title and no navigation.
            if (!IsThumbnailExist())
            {
                try
                {                    
                    webBrowser.Navigate(webAddress, false); 
                    // One-shot five-second timer. Each loop pass waits up to 200 ms for the load
                    // and up to 200 ms for a stop, then pumps messages so the browser can progress
                    // and raise DocumentCompleted.
                    System.Timers.Timer timeoutTimer = new System.Timers.Timer();
                    timeoutTimer.AutoReset = false;
                    timeoutTimer.Interval = 5000;
                    timeoutTimer.Start();
                    timeoutTimer.Elapsed += new ElapsedEventHandler(timeoutTimer_Elapsed);
                    timeUp = false;
                    // If the timer fires first, the loop ends without an end report from here; the
                    // end is then reported only when DocumentCompleted runs.
                    while (!timeUp)
                    {
                        if (webpageLoaded.WaitOne(200, true))
                        {
                            break;
                        }
                        if (eventStop.WaitOne(200, true))
                        {
                            eventStopped.Set();
                            return;
                        }
                        Application.DoEvents();
                    }
                }
                catch { }
            }
            else
            {
                title = "";
                thumbnailPath = GetOutputFilePath(webAddress);
                manager.requestEnd(new WebThumbnailEventArgs(webAddress, thumbnailPath, ""));
            }
      }

        void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            timeUp = true;
        }

        /// <summary>
        /// Draws the whole browser area into a full-size bitmap, then returns a thumbnail of
        /// ImageWidth by ImageHeight, e.g. 800x800 reduced to 400x400. The caller owns and must
        /// dispose the result.
        /// </summary>
        protected Bitmap GetBitmap()
        {            
            Bitmap bitmap;
            Rectangle rectangle = webBrowser.Bounds;
            
            bitmap = new Bitmap(rectangle.Width, webBrowser.Bounds.Height);
            webBrowser.DrawToBitmap(bitmap, webBrowser.Bounds);
            Bitmap page = bitmap;
            bitmap = (Bitmap)bitmap.GetThumbnailImage(thumbnailWidth, thumbnailHeight, null, IntPtr.Zero);
            page.Dispose();
            
            return bitmap;
        }


        public static string GetOutputFilePath(string url)
        {
            return String.Format("{0}\\{1}.{2}", destination, url.ToLower().GetHashCode(), GetThumbnailExtension());
        }

        /// <summary>
        /// Maps the static format to an extension; any format not listed yields an empty extension.
        /// </summary>
        protected static string GetThumbnailExtension()
        {

            if (fileFormat.Equals(ImageFormat.Bmp))
            {
                return "bmp";
            }
            if (fileFormat.Equals(ImageFormat.Emf))
            {
                return "emf";
            }
            if (fileFormat.Equals(ImageFormat.Exif))
            {
                return "exif";
            }
            if (fileFormat.Equals(ImageFormat.Gif))
            {
                return "gif";
            }
            if (fileFormat.Equals(ImageFormat.Jpeg))
            {
                return "jpg";
            }
            if (fileFormat.Equals(ImageFormat.Png))
            {
                return "png";
            }
            if (fileFormat.Equals(ImageFormat.Tiff))
            {
                return "tiff";
            }
            if (fileFormat.Equals(ImageFormat.Wmf))
            {
                return "png";
            }
            return String.Empty;
        }

        /// <summary>
        /// A file counts as cached while its creation age in whole days is below cachedDays. With
        /// 30, a file 29 days 23 hours old is reused and one 30 days old is not.
        /// </summary>
        protected bool IsThumbnailExist()
        {
            string thumbnail = GetOutputFilePath(webAddress);
            if (File.Exists(thumbnail))
            {
                TimeSpan elapsed = DateTime.Now.Subtract(File.GetCreationTime(thumbnail));
                return (elapsed.Days < cachedDays);
            }

            return false;
        }
    }
}
