/*
 * Parses an XML string into a form that lists, for each Item child of the root, its Type, LocalID
 * and Description texts joined by spaces, above an OK button that closes a modal showing with
 * DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace BelreTra
{
    /// <summary>
    /// Shows the items of a RalvavanMessage (Type, LocalID, Description) with an OK button.
    /// </summary>
    public class DialogBox : Form
    {
        public DialogBox(string xml)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xml);

            ListBox listBox_items = new ListBox();
            listBox_items.Dock = DockStyle.Fill;
            foreach (XmlNode item in xDoc.DocumentElement.SelectNodes("Item"))
            {
                listBox_items.Items.Add(item["Type"].InnerText + " " + item["LocalID"].InnerText + " " + item["Description"].InnerText);
            }

            Button button_ok = new Button();
            button_ok.Text = "OK";
            button_ok.Dock = DockStyle.Bottom;
            button_ok.DialogResult = DialogResult.OK;

            this.Text = "RALVAVAN";
            this.AcceptButton = button_ok;
            // The Fill list is added before the Bottom button because WinForms docks the last
            // added control first, so the button takes its strip and the list fills what is left.
            this.Controls.Add(listBox_items);
            this.Controls.Add(button_ok);
        }
    }
}
