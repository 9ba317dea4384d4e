/*
 * Opens the local TCP remoting channel for a module and records which port it got, so that other
 * processes can find it. Each module has a base port, ten apart from the next, derived from
 * startingPort. reg_RemotingPort tries that base port and the ones after it until a channel
 * registers. It keeps the channel in a static field and writes the port number, or an empty string
 * on failure, to a registry value named after the module. read_RemotingPort returns that stored
 * string for the client side.
 */
using System;

namespace ElvaLio
{
    public class RemotingClass
    {
        //Multiple ports for different window communications
        public static int startingPort = 7009;
        public static int lorreLixRemotingPort = RemotingClass.startingPort;//Allow multi instances starting with if the startingPort is occupied
        /// <summary>
        /// With the default start, FileSync is 7019, Note 7029 and Browser 7039. These are only
        /// first tries; the port actually used is the one stored in the registry.
        /// </summary>
        public static int FileSyncRemotingPort = RemotingClass.startingPort + 10;
        public static int NoteRemotingPort = RemotingClass.startingPort + 20;
        public static int BrowserRemotingPort = RemotingClass.startingPort + 30;
        /// <summary>
        /// Hold the registered channel for each module, or null when registration failed; only
        /// reg_RemotingPort sets them.
        /// </summary>
        public static System.Runtime.Remoting.Channels.Tcp.TcpChannel TCP_lorreLixRemoting = null;
        public static System.Runtime.Remoting.Channels.Tcp.TcpChannel TCP_FileSyncRemoting = null;
        public static System.Runtime.Remoting.Channels.Tcp.TcpChannel TCP_NoteRemoting = null;
        public static System.Runtime.Remoting.Channels.Tcp.TcpChannel TCP_BrowserRemoting = null;

        /// <summary>
        /// Key under which each module's port is kept as a string value named after the module.
        /// </summary>
        private static string RegKey = @"Software\Ralvavan\PCSecretary\RemotingPorts";
        public static bool RegeneratePort = false;//you can choose to not re-generate the port everytime we hit a busted port
        
        public RemotingClass()
	    {
            
	    }

        /// <summary>
        /// Returns true only when a channel was registered. Note and Browser requests return false
        /// before any port is tried. The chosen port goes only to the registry and is never written
        /// back to the static port fields.
        /// </summary>
        public bool reg_RemotingPort(lorreLixRemoting index)
        {
            bool result = false;
            int portNum = -1;
            string portLocationKeyName = "";
            switch (index)
            {
                case lorreLixRemoting.lorreLixRemotingPort:
                    portNum = RemotingClass.lorreLixRemotingPort;
                    portLocationKeyName="lorreLixRemotingPort";
                    break;
                case lorreLixRemoting.FileSyncRemotingPort:
                    portNum = RemotingClass.FileSyncRemotingPort;
                    portLocationKeyName = "FileSyncRemotingPort";
                    break;
                case lorreLixRemoting.NoteRemotingPort:
                    portNum = RemotingClass.NoteRemotingPort;
                    portLocationKeyName = "NoteRemotingPort";
                    return false; //we are not going to support note registering as this is not a remoting module and we don't need the port it self share state or command with other modules
                case lorreLixRemoting.BrowserRemotingPort:
                    portNum = RemotingClass.BrowserRemotingPort;
                    portLocationKeyName = "BrowserRemotingPort";
                    return false; //we are not going to support browser registering as this is not a remoting module and we don't need the port it self share state or command with other modules
                default:
                    return false;
            }

            //Register Port
            System.Runtime.Remoting.Channels.Tcp.TcpChannel channelTemp = null;
            // Tries up to 200 consecutive ports, starting at the base, and breaks out at the first
            // success. For example, for FileSync with 7019 and 7020 in use, the third pass
            // registers 7021, and that number is stored. If every try fails, channelTemp stays
            // null.
            for (int i = 0; i < 200; i++) //try to seach open port for 200 go arounds
            {
                try
                {
                    System.Collections.Hashtable channelProperties = new System.Collections.Hashtable();
                    channelProperties["port"] = portNum;
                    channelProperties["rejectRemoteRequests"] = true;//modules talk to each other on the same machine only
                    // Null sink providers make the channel use its default formatter chain.
                    channelTemp = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(channelProperties, null, null);//new or random one
                    // Any failure here or in the constructor, such as the port being in use, lands
                    // in the catch.
                    System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channelTemp, false);
                    result = true;//success
                }
                catch (Exception ex)
                {
                    channelTemp = null;//a channel that failed to register is not kept
                    portNum = portNum+1;//one way to deal with it if the port is busted and I did have some experience
                    continue;//try again
                }
                break;
            }//end of FOR

            // Records the outcome. On success, the port number is written to the registry and the
            // channel is kept. On failure, the value is set to an empty string, so clients see no
            // port rather than one left over from an earlier run.
            switch (index)//Assign TCP value
            {
                case lorreLixRemoting.lorreLixRemotingPort:
                    if(channelTemp!=null)
                    {
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, portNum.ToString());
                        TCP_lorreLixRemoting = channelTemp;
                    }
                    else
                    {
                        TCP_lorreLixRemoting = null;
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, "");
                    }
                    break;
                case lorreLixRemoting.FileSyncRemotingPort:
                    if(channelTemp!=null)
                    {
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, portNum.ToString());
                        TCP_FileSyncRemoting = channelTemp;
                    }
                    else
                    {
                        TCP_FileSyncRemoting = null;
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, "");
                    }
                    break;
                case lorreLixRemoting.NoteRemotingPort:
                    if(channelTemp!=null)
                    {
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, portNum.ToString());
                        TCP_NoteRemoting = channelTemp;
                    }
                    else
                    {
                        TCP_NoteRemoting = null;
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, "");
                    }
                    break;
                case lorreLixRemoting.BrowserRemotingPort:
                    if(channelTemp!=null)
                    {
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, portNum.ToString());
                        TCP_BrowserRemoting = channelTemp;
                    }
                    else
                    {
                        TCP_BrowserRemoting = null;
                        Ralvavan.Config.Registry2.SetValue(RegKey, portLocationKeyName, "");
                    }
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads the port stored for the module. It returns an empty string for an unknown enum
        /// value, and callers such as FileSyncRemotable treat an empty result as meaning no server.
        /// </summary>
        public string read_RemotingPort(lorreLixRemoting index)
        {
            string portLocationKeyName = "";
            switch (index)
            {
                case lorreLixRemoting.lorreLixRemotingPort:
                    portLocationKeyName = "lorreLixRemotingPort";
                    break;
                case lorreLixRemoting.FileSyncRemotingPort:
                    portLocationKeyName = "FileSyncRemotingPort";
                    break;
                case lorreLixRemoting.NoteRemotingPort:
                    portLocationKeyName = "NoteRemotingPort";
                    break;
                case lorreLixRemoting.BrowserRemotingPort:
                    portLocationKeyName = "BrowserRemotingPort";
                    break;
                default:
                    return "";
            }
            
            //Retrive portnumber within a given key 
            return Ralvavan.Config.Registry2.GetValue(RegKey, portLocationKeyName);

        }

    }//end of class

    /// <summary>
    /// Selects the module whose port field and registry value name both methods use.
    /// </summary>
    public enum lorreLixRemoting
    {
        lorreLixRemotingPort=0,
        FileSyncRemotingPort=1,
        NoteRemotingPort=2,
        BrowserRemotingPort=3
    }

}//end of namespace
