using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace Ralvavan.WebServices
{
    /// <summary>
    /// Client of the RALVAVAN listing service on this computer ("RALVAVAN lorreLix Web Services
    /// Listing", port 10123, virtual directory enumDb, Service.asmx). Constructing it reads the
    /// engines the service lists into info; when the service cannot be reached, info is empty.
    /// </summary>
    public class RalvavanTypes
    {
        public static string serviceURL = "http://localhost:10123/enumDb/Service.asmx/info";

        public webList[] info = new webList[0];

        public class webList
        {
            public string engine;
            public string prefix;
            public string connection;
        }

        public RalvavanTypes()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(webList[]), new XmlRootAttribute("ArrayOfWebList"));
                    info = (webList[])serializer.Deserialize(new StringReader(client.DownloadString(serviceURL)));
                }
            }
            catch
            {
            }
        }
    }
}
