/*
 * Accepts web addresses and local Office document paths, runs each request on its own low-priority
 * STA thread, and reports when each request ends and when all have ended. Requests are keyed in
 * threadTable by the hash of the lower-cased address, and requests beyond the thread limit wait in
 * a backlog. A one-shot 60-second timer runs a cleanup pass that drops finished, suspended or
 * overlong threads, then refills from the backlog. Web requests share one WebThumbnailItem and
 * Office files share one DocumentToImage, each serialized by locking that object. Both report back
 * into OnRequestEnded, which frees the slot and raises the public events.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Timers;
using DocumentPreview;

namespace WebThumbnailLib 
{
    public class WebThumbnailManager
    {
        public delegate void WebThumbnailHandler(object sender, WebThumbnailEventArgs item);
        /// <summary>
        /// The accessors are synchronized on the instance, so subscriptions and removals on one
        /// manager are serialized.
        /// </summary>
        public event WebThumbnailHandler RequestStarted {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            { 
                requestStarted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            { 
            	requestStarted -= value;
            }

        }
        public event WebThumbnailHandler RequestEnded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                requestEnded += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                requestEnded -= value;
            }
        }

        public event EventHandler RequestsCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                requestsCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                requestsCompleted -= value;
            }
        }

  

        #region Properties
        /// <summary>
        /// Add admits a new thread while the table holds at most this many entries, so up to 11 can
        /// be live.
        /// </summary>
        private int MaxNumberOfThreads = 10;
        /// <summary>
        /// The backlog refill stops once the table holds more than this many entries.
        /// </summary>
        private int RefillThreadsThreshold = 5;
        private int finishedRequests;
        private string outputPath;
        private ManualResetEvent stopThread;
        private ManualResetEvent threadStopped;
        /// <summary>
        /// Keys are lower-cased address hashes and values are boxed Thread_TimeLog entries. Access
        /// is guarded by locking this table, and the backlog below is likewise touched only under
        /// that lock.
        /// </summary>
        private Hashtable threadTable = new Hashtable();
        private System.Timers.Timer thread_cleanupTimer = new System.Timers.Timer();
        private List<string> urlbackLogTable = new List<string>();
        #endregion

        /// <summary>
        /// Public delegates that the shared WebThumbnailItem calls directly; they point at
        /// OnRequestStarted and OnRequestEnded.
        /// </summary>
        public RequestStartHandler requestStart;
        public RequestEndHandler requestEnd;
        private WebThumbnailHandler requestStarted;
        private WebThumbnailHandler requestEnded;
        private EventHandler requestsCompleted;
        DocumentToImage officeToImage;
        WebThumbnailItem webToImage;

        #region Constructors
        /// <summary>
        /// Subscribes to the static DocumentToImage end event, clears the table whenever all
        /// requests complete, and starts the cleanup timer. The shared web item is created last,
        /// after the stop events it needs.
        /// </summary>
        public WebThumbnailManager()
        {
            finishedRequests = 0;
            outputPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ralvavan Saved Files\\webThumbnails";
            requestStart = new RequestStartHandler(OnRequestStarted);
            requestEnd = new RequestEndHandler(OnRequestEnded);
            stopThread = new ManualResetEvent(false);
            threadStopped = new ManualResetEvent(false);
            DocumentToImage.requestEnd += new DocumentToImage.RequestEndHandler(DocumentToImage_requestEnd);
            this.RequestsCompleted += new EventHandler(WebThumbnailManager_RequestsCompleted);
            // One-shot: each start schedules a single cleanup pass 60 s later, and Add and the
            // refill restart it.
            thread_cleanupTimer.Interval = 60000;
            thread_cleanupTimer.AutoReset = false;
            thread_cleanupTimer.Start();
            thread_cleanupTimer.Elapsed += new System.Timers.ElapsedEventHandler(thread_cleanupTimer_Elapsed);
         
            officeToImage = new DocumentToImage();
            webToImage = new WebThumbnailItem(stopThread, threadStopped, this);
        }

        private void thread_cleanupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            renewThreadTable();
        }

        /// <summary>
        /// Runs inside OnRequestEnded while the table lock is held.
        /// </summary>
        void WebThumbnailManager_RequestsCompleted(object sender, EventArgs e)
        {
            threadTable.Clear();
        }
        #endregion

        /// <summary>
        /// Office conversions finish through this static event; a request of this manager ends
        /// like a web one, freeing its slot and raising RequestEnded.
        /// </summary>
        void DocumentToImage_requestEnd(string fileName, string thumbNailName)
        {
            // Ends for files not in this table, such as another manager's requests, are ignored.
            // requestEnd takes the same lock again; Monitor locks are re-entrant, so the nested
            // lock succeeds on this thread.
            int hashName = fileName.ToLower().GetHashCode();
            lock (threadTable)
            {
                if (threadTable.Contains(hashName))
                {
                    
                    requestEnd(new WebThumbnailEventArgs(fileName, thumbNailName, ""));
                    
                }
            }
        }
               
        #region Public Interface

        public string OutputDir
        {
            get
            {
                return outputPath;
            }
            set
            {

                // The folder is created only for a drive-rooted path such as C:\thumbs; other
                // values are stored as given.
                if (!Directory.Exists(value) && !string.IsNullOrEmpty(value) && (value.IndexOf(":\\") > -1) && Path.IsPathRooted(value))
                {
                    Directory.CreateDirectory(value);
                }
                outputPath = value;
            }
        }

        public int FinishedRequests
        {
            get
            {
                return finishedRequests;
            }
        }

        public int Thumbnail_CacheDays
        {
            get
            {
                // Reads the static value shared by every WebThumbnailItem.
                return WebThumbnailItem.cachedDays;
            }
            set
            {
                // Zero or negative values fall back to the 30-day default.
                if (value > 0)
                {
                    WebThumbnailItem.cachedDays = value;
                }
                else
                {
                    WebThumbnailItem.cachedDays = 30;
                }
            }
        }

        /// <summary>
        /// Drive-rooted paths are treated as Office files and anything else as a web address. A
        /// null path falls to the web branch, whose ToLower call throws.
        /// </summary>
        public static string GetOutputFilePath(string path)
        {
            string retValue = "";
            if ((path != null) && (path.IndexOf(":\\") > -1) && Path.IsPathRooted(path))
            {
                retValue = DocumentPreview.DocumentToImage.GetOutputFilePath(path);
            }
            else
            {
                retValue = WebThumbnailItem.GetOutputFilePath(path);
            }
            if (retValue != "")
            {
                return retValue;
            }
            else
            {
                return "";
            }
        }

        public static string GetFutureOutputFilePath(string path)
        {
            return DocumentPreview.DocumentToImage.GetFutureOutputFilePath(path);
        }
        /// <summary>
        /// Returns silently in every rejection case and swallows exceptions, so callers learn of
        /// outcomes only through the events.
        /// </summary>
        public void Add(string url)
        {
            Thread thread;
            try
            {
                if ((url == null) || (url == ""))
                {
                    return;
                }
                string fileExt;

                // Drive-rooted paths must carry one of the six Office extensions. Other strings
                // not starting with "http" pass through, though WorkerJob does nothing for them.
                if (!url.ToLower().StartsWith("http"))
                {
                    if ((url.IndexOf(":\\") > -1)  && Path.IsPathRooted(url))
                    {
                        fileExt = System.IO.Path.GetExtension(url).ToLower();
                        if (fileExt == null)
                            fileExt = "";

                        if (fileExt != ".doc"
                            && fileExt != ".docx"
                            && fileExt != ".xls"
                            && fileExt != ".xlsx"
                            && fileExt != ".ppt"
                            && fileExt != ".pptx")
                        {
                            return;
                        }

                    }
                }


                // This lock ensures only one thread uses the threadTable object at a time
                lock (threadTable)
                {
                    // A repeat of a live request is dropped. A repeat whose thread has ended only
                    // frees the slot, and a further Add starts it again.
                    if (threadTable.Contains(url.ToLower().GetHashCode()))
                    {
                        thread = ((Thread_TimeLog)threadTable[url.ToLower().GetHashCode()]).thread;
                        if (thread.IsAlive)
                        {
                            return;
                        }
                        else
                        {
                            threadTable.Remove(url.ToLower().GetHashCode());
                            return;
                        }

                    }

                    // Example: with 11 entries the URL goes to the backlog, and the timer is
                    // restarted so that a cleanup pass will refill it.
                    if (threadTable.Count > MaxNumberOfThreads)
                    {
                        urlbackLogTable.Add(url);
                        thread_cleanupTimer.Start();
                        return;
                    }

                    if ((OutputDir == null) || (OutputDir == ""))
                        return;

                    // The stop events are shared by every worker, so starting a new request
                    // cancels an earlier StopThread signal.
                    stopThread.Reset();
                    threadStopped.Reset();
                   

                    thread = new Thread(new ParameterizedThreadStart(WorkerJob));
                    thread.Name = "RALVAVAN thumbnail workers";
                    // STA is needed because the web path drives a WebBrowser control and pumps its
                    // messages.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Priority = ThreadPriority.Lowest;
                    Thread_TimeLog entry = new Thread_TimeLog();
                    entry.thread = thread;
                    entry.startTime = DateTime.Now;
                    // The entry is added while the lock is held and before Start, so an end
                    // reported quickly by the thread waits for the lock and then finds the entry
                    // to remove.
                    threadTable.Add(url.ToLower().GetHashCode(), entry);
                    thread.Start(url);
                    if (!thread_cleanupTimer.Enabled)
                    {
                        thread_cleanupTimer.Start();
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Signals stop, then polls every 100 ms while pumping messages until the shared stopped
        /// event is set or no tracked thread is alive. It finally empties the table without raising
        /// any end events.
        /// </summary>
        public void StopThread()
        {
            if (IsThreadAlive())
            {
                stopThread.Set();

                while (IsThreadAlive())
                {
                    ManualResetEvent[] allStopped = new ManualResetEvent[] {threadStopped};
                    if (WaitHandle.WaitAll(allStopped, 100, true))
                    {
                        break;
                    }
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            lock (threadTable)
            {
                threadTable.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Thread body. A drive path is converted only if the file exists. Locking the shared
        /// converters means requests of one kind run one at a time, even though each has its own
        /// thread.
        /// </summary>
        private void WorkerJob(object address)
        {
            if (!address.ToString().ToLower().StartsWith("http"))
            {
                if ((address.ToString().IndexOf(":\\") > -1) && Path.IsPathRooted(address.ToString()))
                {
                    try
                    {
                        if (File.Exists(address.ToString()))
                        {
                            lock (officeToImage)
                            {
                                officeToImage.Convert(address.ToString());
                            }
                        }
                    }
                    catch { }
                }
            }
            else
            {
                try
                {
                    lock (webToImage)
                    {
                        webToImage.Run(address.ToString());
                    }
                }
                catch { }
            }
        }

        
        #region RequestHandler
        /// <summary>
        /// Start events carry only the address; the path and title are empty.
        /// </summary>
        private void OnRequestStarted(WebThumbnailItem item)
        {    
            if (requestStarted != null)
            {
                requestStarted(this, new WebThumbnailEventArgs(item.WebAddress, String.Empty, String.Empty));
            }

        }
        /// <summary>
        /// Runs on the thread that raised the request end, under the threadTable lock that Add and
        /// the cleanup pass take.
        /// </summary>
        private void OnRequestEnded(WebThumbnailEventArgs args)
        {
            lock (threadTable)
            {
                // Removal is skipped when the key is absent, but the counter still rises.
                int hashName = args.Url.ToLower().GetHashCode();
                if (threadTable.Contains(hashName))
                    threadTable.Remove(hashName);
                finishedRequests++;

                if (requestEnded != null)
                {
                    requestEnded(this, args);
                }

                // requestsCompleted is set by the constructor's own subscription, whose handler
                // clears the table.
                if (threadTable.Count < 1)
                {
                    requestsCompleted(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        /// <summary>
        /// Cleanup pass, run by the timer on a pool thread. Keys are gathered first and removed
        /// after the loop, because a Hashtable cannot change while it is being enumerated.
        /// </summary>
        private void renewThreadTable()
        {
            List<int> hashKeys = new List<int>();
            bool errorExistInThreadTable = false;
            lock (threadTable)
            {
                if (threadTable != null)
                {
                    errorExistInThreadTable = false;
                    foreach (DictionaryEntry thr in threadTable)
                    {
                        try
                        {
                            Thread_TimeLog thrItem = (Thread_TimeLog)thr.Value;
                            Thread thread = thrItem.thread;
                            // Suspended threads are aborted and dropped.
                            if (thread.ThreadState == ThreadState.Suspended)
                            {
                                hashKeys.Add((int)thr.Key);
                                try
                                {
                                    if (thread.ThreadState != ThreadState.Aborted)
                                    {
                                        thread.Abort();
                                    }
                                    continue;
                                }
                                catch { continue; }
                            }
                            else if (!thread.IsAlive && thread.ThreadState != ThreadState.Unstarted)
                            {
                                // Threads that have ended are dropped.
                                try { thread.Abort(); }
                                catch { }
                                hashKeys.Add((int)thr.Key);
                            }
                            else if ((DateTime.Now - thrItem.startTime).Duration().TotalMilliseconds > 300000)
                            {
                                // Threads running more than 300000 ms (five minutes) since Add are
                                // aborted and dropped.
                                hashKeys.Add((int)thr.Key);
                                try { thread.Abort(); }
                                catch { }
                            }
                        }
                        catch 
                        {
                            errorExistInThreadTable = true;
                        }
                    }
                    foreach (int key in hashKeys)
                    {
                        try
                        {
                            threadTable.Remove(key);
                        }
                        catch { errorExistInThreadTable = true; }
                    }
                    // Any failure while scanning or removing discards the whole table rather than
                    // leaving it partly checked.
                    if (errorExistInThreadTable)
                        threadTable.Clear();
                }
            }

            // The refill takes the threadTable lock itself, as Add does.
            refillThreadsFromBackLog();
        }

        /// <summary>
        /// Drains the backlog from its end, through Add, until the table holds more than
        /// RefillThreadsThreshold entries.
        /// </summary>
        private void refillThreadsFromBackLog()
        {
            // Add is called while this lock is held; the lock is re-entrant, so Add's own lock on
            // the table succeeds on the same thread.
            lock (threadTable)
            {
                if(urlbackLogTable.Count<1)
                     return;
                    try
                    {
                        while (urlbackLogTable.Count > 0)
                        {
                            // Example: once a sixth entry is running, the loop stops and the timer
                            // is restarted to try again in 60 s.
                            if (threadTable.Count > RefillThreadsThreshold)
                            {
                                thread_cleanupTimer.Start();
                                break;
                            }
                            Add(urlbackLogTable[urlbackLogTable.Count - 1]);
                            // The item is removed whether Add started it, dropped it as a
                            // duplicate or rejected it.
                            urlbackLogTable.Remove(urlbackLogTable[urlbackLogTable.Count - 1]);
                        }
                    }
                    catch{ }
            }
        }

        /// <summary>
        /// True when any tracked thread is alive; an empty table gives false.
        /// </summary>
        private bool IsThreadAlive()
        {
            bool result = false;
            lock (threadTable)
            {
                IDictionaryEnumerator enumerator = threadTable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    Thread_TimeLog entry = (Thread_TimeLog)enumerator.Value;
                    result = result || entry.thread.IsAlive;
                }
            }
            return result;
        }
	
	}
}
