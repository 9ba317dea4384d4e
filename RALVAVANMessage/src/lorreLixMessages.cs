/*
 * Holds the program's fixed user-facing message texts and small builders that splice a folder,
 * exception or name into an error line, plus two ways to surface them. A flash message is shown by
 * storing its arguments in shared static fields, then running a short background thread that reads
 * those fields and posts the display call to one shared FlashMessage instance. An error report is
 * sent by building a mailto URI and handing it to the shell.
 */
using RALVAVAN.FlashMessage;

namespace RALVAVAN.Message
{
    public class lorreLixMessages
    {
        /// <summary>
        /// The single instance that every flash call posts to, created once with the type.
        /// </summary>
        private static RALVAVAN.FlashMessage.FlashMessage flashmessage = new RALVAVAN.FlashMessage.FlashMessage();
        public static string n1 = "Issue: \nRALVAVAN lorreLix needs to register in Ultidev Cassini Server the first time. But the Cassini Server is not functioning properly. \n\nShould we restart the Cassini Server and try again? Reboot your computer if several attempts have failed. Error #0805310620" ;
        public static string n2 = "Error: RALVAVAN Web Services is not functioning properly. Error #0805310758."; 
        public static string n3 = "Error: A critical prerequisite Ultidev Cassini Server is missing. The program is not installed properly (for a new installation) or has been mistakenly removed. lorreLix has needs to exit. Please contact RALVAVAN at support@vendor-help.example.";
        public static string n4 = "Error: A critical prerequisite Ultidev Cassini Server is missing. The program is not installed properly (for a new installation) or has been mistakenly removed. A browser window (http://127.0.0.1:7756) has been launched. Please describe what you see and email it to RALVAVAN at support@vendor-help.example.";
        public static string n5 = "Issue: A critical prerequisite Ultidev Cassini Server is not responding to RALVAVAN lorreLix's request. A browser window (http://127.0.0.1:7756) has been launched. Please describe what you see and email it to RALVAVAN at support@vendor-help.example.";
        public static string n6 = "RALVAVAN lorreLix needs to exit due to a critical error. We apologize for the inconvenience.";
        /// <summary>
        /// The folder is joined to the file name with a backslash, so "C:\svc" gives
        /// "C:\svc\web.config"; a null folder concatenates as empty, giving "\web.config".
        /// </summary>
        public static string n7(string folder){ return "RALVAVAN lorreLix web service error: File " + folder + "\\web.config is missing. Please email this error to RALVAVAN. Error# 0907170447"; }
        public static string n8(string folder) { return "RALVAVAN lorreLix web service error: Folder " + folder + " is missing. Please email this error to RALVAVAN. Error# 0907170509"; }
        public static string n9 = "Error: A critical error occurs while RALVAVAN lorreLix is registering in Cassini Server. Please email this email to RALVAVAN at support@vendor-help.example.";
        public static string n10(string folder) { return "Error:" + folder + " folder is missing. Error #0907170618"; }
        public static string n11 = "A critical error occurs while RALVAVAN lorreLix trying to update RALVAVAN Web Services. The application needs to exit. We apologize for the inconvenience.";
        public static string n12 = "A critical prerequisite Ultidev Cassini Web Services is not Installed.";
        public static string n13 = "A critical prerequisite Ultidev Cassini Server Explorer is not Installed.";
        public static string n14 = "A critical error occurs when updating RALVAVAN lorreLix Web Services. The application needs to exit. Please email this error to RALVAVAN. Error #09172134";
        /// <summary>
        /// The exception text is inserted verbatim, with no quoting or trimming.
        /// </summary>
        public static string n15(string exception) { return "A critical error occurs when configuring RALVAVAN lorreLix Web Services. The application needs to exit. Error #0907201723. Exception: " + exception;  }
        /// <summary>
        /// Unlike n15, this wraps the exception text in literal double quotes before naming the
        /// application.
        /// </summary>
        public static string n16(string exception, string applicationName) { return "Critical Error: Exception \"" + exception + "\" occurred while trying to register RALVAVAN lorreLix application " + applicationName + " in the Cassini server."; }
        public static string n17(string exception) { return "Issue: Encounter an exception trying to read RALVAVAN Web Services. Exception: " + exception; }
        public static string n18 = "Issue: Encounter an exception trying to save RALVAVAN Web Server List. Please Email this error to support@vendor-help.example";
        public static string n19(string name) { return "Failed to register " +  name + " in Ultidev Cassini Server."; }
        public static string n20 = "Failed to restart Ultidev Cassini Server after trying Plan B";
        public static string n21 = "Did not find any RALVAVAN server on this computer.";
        /// <summary>
        /// The signature matches flashmessage.Show, so the delegate can wrap it for BeginInvoke.
        /// </summary>
        public delegate void ShowFlashMessageDelegate(string message, int time, double opacity);
        /// <summary>
        /// These three fields carry one call's arguments from showFlashMessage to the worker
        /// thread, so only one call may fill them at a time.
        /// </summary>
        private static string message_;
        private static int time_;
        private static double opacity_;
        
        public lorreLixMessages() { }
        
        /// <summary>
        /// On a static method this locks on the type, so concurrent callers run one after another
        /// and cannot overwrite each other's fields.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void showFlashMessage(string message_enter, int time_enter, double opacity_enter ) 
        {
            // We need to use a delegate to call the flash message.
            message_ = message_enter;
            time_ = time_enter;
            opacity_ = opacity_enter;
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(showFlashMessageThread));
            // As a background thread it does not keep the process alive on exit.
            t.IsBackground = true; t.Start();
            // The thread reads the shared fields before the next call (calls take turns) sets them.
            t.Join();
        }

        private static void showFlashMessageThread()
        {
            // Reads the shared static fields, which showFlashMessage keeps until this thread has
            // run. Empty text or a non-positive time shows nothing.
            if (string.IsNullOrEmpty(message_) || time_ <= 0) return;
            // Opacity is given in percent and scaled here, so 85 becomes 0.85. BeginInvoke only
            // queues Show and returns, so the Join in showFlashMessage waits for the queuing, not
            // for the message to finish showing.
            flashmessage.BeginInvoke(new ShowFlashMessageDelegate(flashmessage.Show), message_, time_, opacity_ / 100.0);  
        }

        public static void sendErrorEmailToRALVAVAN(string subject_, string body_)
        {
            
            string recipient_email = "support@vendor-help.example";
            // A null subject_ concatenates as empty, leaving only the prefix.
            string subject = "Report lorreLix Error:" + subject_;
            string body = body_ ?? string.Empty;
            // EscapeDataString percent-encodes both parts, so a space becomes %20 and an "&" in
            // the body becomes %26 instead of starting a new query field.
            string mailto = string.Format("mailto:{0}?subject={1}&body={2}", recipient_email, System.Uri.EscapeDataString(subject), 
                System.Uri.EscapeDataString(body));
            // The mailto string is opened by the default mail handler; Start may return null when
            // no new process is created, hence the check before Dispose.
            System.Diagnostics.Process p = System.Diagnostics.Process.Start(mailto);
            if (p != null) p.Dispose();
        }
    }
}
