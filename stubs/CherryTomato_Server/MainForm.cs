// Stand-in for the licence form CherryTomato_Server.MainForm that lorreLix (013) and RalvaVanDB
// (010) check their licence with. It always refuses: no licence is valid, the evaluation is
// over, nothing is granted, and validLicenseEvent never reports a grant. checkLicense ends the
// program, as it does for a product that is not licensed.
using System;
using System.Windows.Forms;

namespace CherryTomato_Server
{
    public enum lorreLixProductPackage
    {
        Exchange,
        Dam4FireAlarms
    }

    public class MainForm : Form
    {
        public delegate void ValidLicenseEventHandler(bool granted);
        public event ValidLicenseEventHandler validLicenseEvent;

        public Timer timer = new Timer();

        private lorreLixProductPackage package_;

        public MainForm(lorreLixProductPackage package)
        {
            package_ = package;
            Text = "RALVAVAN licence";
        }

        public void setFormTitle(string title)
        {
            Text = title;
        }

        public bool isValidLicense()
        {
            return false;
        }

        public int evaluationDaysLeft()
        {
            return -1;
        }

        public string grantedTo()
        {
            return "";
        }

        /// <summary>
        /// Ends the program: the product is not licensed.
        /// </summary>
        public void checkLicense()
        {
            if (!isValidLicense() && evaluationDaysLeft() < 0)
            {
                Console.Error.WriteLine("RALVAVAN " + package_ + ": no valid licence and the evaluation is over. The program ends.");
                Environment.Exit(1);
            }
        }
    }
}
