using System;
using System.Threading;
using System.Windows.Forms;

namespace RALVAVAN.lorreLix
{
    static class Program
    {
        /// <summary>
        /// Runs one copy: the named mutex, held while it runs, is the one BelreTra.exe looks for.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool onlyInstance;
            using (Mutex mutex = new Mutex(true, Form_Main.mutexName, out onlyInstance))
            {
                if (onlyInstance)
                {
                    Application.Run(new Form_Main());
                }
            }
        }
    }
}
