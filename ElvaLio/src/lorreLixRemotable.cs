/*
 * Lets another process on the same machine raise events in this one through .NET remoting over
 * TCP. Server_Register runs in the serving process: it opens the port through the shared
 * RemotingClass and registers this class as a singleton under seven URIs. Each Client_ method
 * reads the same port back and returns a proxy for one URI, or null when no port is stored. A call
 * on a proxy runs the matching interface method in the serving process, which fires a static
 * event, so the work is done by the handlers that process has subscribed.
 */
using System;
using System.Collections.Generic;

namespace ElvaLio
{
    /// <summary>
    /// Deriving from MarshalByRefObject makes a remote caller hold a proxy, so every interface
    /// method runs in the process that called Server_Register, never in the caller's.
    /// </summary>
    public class lorreLixRemotable : MarshalByRefObject, lorreLixInterface
    {
        //String account, the text of the data path for where the user has seleted the place as its Account Context
        public delegate void AccountsSelectedDelegate(string account);
        /// <summary>
        /// The events are static because remoting creates the instances itself, so code in the
        /// serving process can only subscribe on the class; one subscription serves every URI.
        /// </summary>
        public static event AccountsSelectedDelegate accountSelected;//reference this at the AccountListForm.cs

        public delegate void LaunchNoteBook();
        public static event LaunchNoteBook launchNoteBook;//reference this at the Form4.cs

        public delegate void LoadNoteDelegate(string url);
        public static event LoadNoteDelegate loadNote;//reference this at the Form4.cs for loading new url

        public delegate void NoteExitDelegate();
        public static event NoteExitDelegate killNote;

        public delegate void DepositFilesDelegate(string [] urls);
        public static event DepositFilesDelegate depositFilesEvent;
        
        public delegate void BrowserPopUpDelegate(bool refresh);
        public static event BrowserPopUpDelegate browserPopUp;

        public delegate void BrowserInquiryDelegate(string url);
        public static event BrowserInquiryDelegate inquiryEvent;

        public delegate void importReminderFromFileDelegate(string path);
        public static event importReminderFromFileDelegate importReminderFromFileEvent;//reference at importReminderFromFile

        public lorreLixRemotable()
        {

        }

        //setup server side
        private static RemotingClass rmt = new RemotingClass();
        /// <summary>
        /// Must run in the serving process before any client calls through a proxy. When the port
        /// cannot be registered, it shows a message box and returns without registering any URI, so
        /// later client calls find no service.
        /// </summary>
        public static void Server_Register()//Pump out the lorrelix TCP Port and register service for remoting under a number of URIs for functions
        {
            //open port and service
            if (rmt.reg_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) == false)
            {
                System.Windows.Forms.MessageBox.Show("RALVAVAN issue: Failed to register .NET remoting for Account List. #0903241913");
                return;
            }

            //Register for different parts
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "userPickAccount", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            // Each registration is its own well-known singleton of the same class, so a proxy from
            // any URI can call every interface method; the URI only names which one a client means
            // to use.
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "loadNotePage", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "noteExit", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "browserShow", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "browserInquiry", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "browserDepositFiles", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(lorreLixRemotable),
             "ImportReminderFromFile", System.Runtime.Remoting.WellKnownObjectMode.Singleton);

        }//end of func

        //setup client side
        public static ElvaLio.lorreLixInterface Client_userPickAccount()
        {
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            // Activator.GetObject only builds the proxy and does not contact the server, so a
            // server that is not running shows up as a remoting exception at the first call, not
            // here.
            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/userPickAccount");

            return instance;
        }

        public static ElvaLio.lorreLixInterface Client_loadNotePage()//load 
        {
            // Same steps as Client_userPickAccount; calling loadNotePage through this proxy makes
            // the serving process open the notebook and then load the URL.
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/loadNotePage");

            return instance;
        }

        public static ElvaLio.lorreLixInterface Client_noteExit()
        {
            // Proxy for noteExit, which fires killNote in the serving process.
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/noteExit");

            return instance;
        }

        public static ElvaLio.lorreLixInterface Client_browserDepositFiles()
        {
            // Proxy for browserDepositFiles; its bool result comes back across the channel, so
            // false tells the caller that no handler was subscribed.
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/browserDepositFiles");

            return instance;
        }

        public static ElvaLio.lorreLixInterface Client_browserShow()
        {
            // Proxy for browserShow; the refresh flag reaches browserPopUp handlers unchanged.
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/browserShow");

            return instance;
        }

        public static ElvaLio.lorreLixInterface Client_browserInquiry()
        {
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/browserInquiry");

            return instance;
        }


        public static ElvaLio.lorreLixInterface Client_ImportReminderFromFile()
        {
            // Proxy for ImportReminderFromFile; the handler runs in the serving process, so the
            // path is resolved there.
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.lorreLixInterface instance =
            (ElvaLio.lorreLixInterface)Activator.GetObject(
            typeof(ElvaLio.lorreLixInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.lorreLixRemotingPort) + "/ImportReminderFromFile");

            return instance;
        }

        //Implement Interface
        public void userPickAccount(string account)
        {
            // Runs on a remoting channel thread in the serving process, not on its UI thread, so a
            // handler that touches a form has to marshal the call, for example with
            // Control.Invoke.
            accountSelected(account);//fire delegate event
        }

        public bool loadNotePage(string url)
        {
            // launchNoteBook fires before loadNote so the notebook exists before it is given the
            // URL; the method returns true whatever the handlers did.
            launchNoteBook();
            loadNote(url);
            return true;
        }

        public void noteExit()
        {
            killNote();//fire
        }

        public bool browserDepositFiles(string [] urls)
        {
            // The only method that checks for subscribers. With none, it shows the message box in
            // the serving process, not the caller's, and returns false to the caller.
            if (depositFilesEvent != null)
            {
                depositFilesEvent(urls);//fire
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Failed to load your file/web links becasue the delegate is null. Error#BrowserRemotable: 08002061125");
                return false;
            }
            return true;
        }

        public void browserShow(bool refresh)
        {
            browserPopUp(refresh);//activate browser
        }

        public void browserInquiry(string url)
        {
            inquiryEvent(url);//activate inquiry
        }

        public void ImportReminderFromFile(string path)
        {
            importReminderFromFileEvent(path);//activate Import Event
        }
    }//end of class
}//end of namespace
