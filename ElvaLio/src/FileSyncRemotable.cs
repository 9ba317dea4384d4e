/*
 * Exposes the file sync actions to other processes on the same machine over .NET Remoting.
 * Server_Register opens a TCP channel through RemotingClass, which stores the chosen port in the
 * registry, and then publishes this class under the URIs showUI and quit. The Client_ methods read
 * that stored port back and build proxies to those URIs. A call made on a proxy runs in the
 * hosting process and is passed on to static events that the host subscribes to.
 */
using System;
using System.Collections.Generic;

namespace ElvaLio
{
    public class FileSyncRemotable : MarshalByRefObject, FileSyncInterface
    {
        public delegate void ShowUIDelegate(bool yes);
        public static event ShowUIDelegate showUIEvent;

        public delegate void QuitDelegate();
        public static event QuitDelegate quitEvent;

        public FileSyncRemotable()
        {

        }

        //setup server side
        private static RemotingClass rmt = new RemotingClass();
        /// <summary>
        /// Must run in the hosting process before any client asks for a proxy, because clients find
        /// the port only in the registry value that registration writes. If registration fails, it
        /// shows a message and publishes nothing.
        /// </summary>
        public static void Server_Register()//Pump out the file sync TCP Port and register service for remoting under a number of URIs for functions
        {
            //open port and service
            if (rmt.reg_RemotingPort(ElvaLio.lorreLixRemoting.FileSyncRemotingPort) == false)
            {
                System.Windows.Forms.MessageBox.Show("RALVAVAN issue: Failed to register .NET remoting for Account List. #0903241913");
                return;
            }

            //Register for different parts
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(FileSyncRemotable),
             "showUI", System.Runtime.Remoting.WellKnownObjectMode.Singleton);
            System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(FileSyncRemotable),
             "quit", System.Runtime.Remoting.WellKnownObjectMode.Singleton);

        }//end of func

        //setup client side
        public static ElvaLio.FileSyncInterface Client_showUI()
        {
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.FileSyncRemotingPort);
            // An empty value means no channel is registered, or the last attempt failed and
            // cleared it, so there is no port to connect to.
            if (string.IsNullOrEmpty(portString)) return null;

            // Activator.GetObject only builds a proxy; nothing is contacted until a method is
            // called on it.
            ElvaLio.FileSyncInterface instance =
            (ElvaLio.FileSyncInterface)Activator.GetObject(
            typeof(ElvaLio.FileSyncInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.FileSyncRemotingPort) + "/showUI");

            return instance;
        }

        public static ElvaLio.FileSyncInterface Client_quit()
        {
            string portString = rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.FileSyncRemotingPort);
            if (string.IsNullOrEmpty(portString)) return null;

            ElvaLio.FileSyncInterface instance =
            (ElvaLio.FileSyncInterface)Activator.GetObject(
            typeof(ElvaLio.FileSyncInterface),
            "tcp://localhost:" + rmt.read_RemotingPort(ElvaLio.lorreLixRemoting.FileSyncRemotingPort) + "/quit");

            return instance;
        }

        //Implemetn Methods
        public void showUI(bool yes)
        {
            // The events are static, so every instance the remoting runtime creates raises the
            // same handlers. A handler must be attached before a client calls.
            showUIEvent(yes);//fire delegate event
        }

        public void quit()
        {
            quitEvent();//fire delegate event
        }

    }//end of class
}//end of namespace
