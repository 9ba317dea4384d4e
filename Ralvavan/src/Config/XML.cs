using System;


using System.Xml;

using Ralvavan.Config;






namespace Ralvavan.Config

{
    public class XML

    {

        /// <summary>
        /// Reads the inner XML of the first childNodeName element after parentNodeName in
        /// RalvaVanConfig.xml. The file path is ClientLocation with the file name appended directly,
        /// so the location must end with a separator. Returns "" when nothing is found or on any
        /// error.
        /// </summary>
        public static string GetValue(string parentNodeName, string childNodeName)
        {
            XmlTextReader rdr = null;
            string szValue = "";

            try
            {
                string fileLocation = Registry.GetValue("Software\\Ralvavan\\PCSecretary", "ClientLocation");
                                                        
                string configFilePath = fileLocation + "RalvaVanConfig.xml";
                rdr = new XmlTextReader(configFilePath);
                // A null resolver stops external DTDs and entities from being fetched.
                rdr.XmlResolver = null;
                rdr.MoveToContent();

                while (!(rdr.Name.Equals(parentNodeName)) && !rdr.EOF)
                {
                    rdr.Read();
                }
                // The search stops at the parent's end tag, so a same-named element outside the
                // parent is not returned.
                while (!rdr.Name.Equals(childNodeName) &&
                    !(rdr.Name.Equals(parentNodeName) && rdr.NodeType.Equals(XmlNodeType.EndElement)) && !rdr.EOF)
                {
                    rdr.Read();
                }

                if (rdr.Name.Equals(childNodeName))
                {
                    szValue = rdr.ReadInnerXml();
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
            }
            finally
            {
                if (rdr != null)
                    rdr.Close();
            }

            return szValue;
        }

    }

}
