using System;
using System.Windows.Forms;
using System.Diagnostics;
using Ralvavan.SQL;


namespace LocalRalvavanAccounts
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string [] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            const string appguid = "f29db482-ff70-4982-917c-95984ac81416";
           
   
         
            bool createdNew;
            
            string databaseType = "none";
            int i;
            System.Diagnostics.Process curProcess;
            if (args != null)
            {
                // "quit" kills the other running LocalRalvavanAccounts processes and exits without
                // opening the form. The process list is fetched once.
                if (args.Length >0 && args[0].ToLower() == "quit")
                {
                    System.Diagnostics.Process[] running = System.Diagnostics.Process.GetProcessesByName("LocalRalvavanAccounts");
                    for (i = 0; i < running.Length; i++)
                    {
                        curProcess = running[i];
                        if (curProcess.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                            curProcess.Kill();
                    }

                    return;
                }

                // The first argument is matched case-insensitively. Anything unknown, or no
                // argument, gives "none", which makes Form2 read the type from the registry.
                if (args.Length > 0)
                {
                    if (args[0].ToLower() == "none".ToLower())
                    {
                        databaseType = "none";
                    }
                    else if (args[0].ToLower() == "sql2000".ToLower())
                    {
                        databaseType = "sql2000";
                    }
                    else if (args[0].ToLower() == "sql2005".ToLower())
                    {
                        databaseType = "sql2005";
                    }
                    else if (args[0].ToLower() == "vistadb".ToLower())
                    {
                        databaseType = "vistadb";
                    }
                    else
                    {
                        databaseType = "none";
                    }
                }
            }
            else
            {
                databaseType = "none";
            }


            // A named mutex keyed by appguid is shared across processes and taken at creation if
            // it is free.
            System.Threading.Mutex mutex = new System.Threading.Mutex(true, appguid, out createdNew);

            // Any exception escaping Run is swallowed, so the process ends with no message.
            try
            {
                // A mutex owned from creation passes at once. If another copy keeps it for over a
                // second, the other processes with this name are killed and the form is shown
                // anyway.
                if (mutex.WaitOne(1000, false))
                {
                    Application.Run(new Form2(Names.stringToSqlTypes(databaseType)));
                }
                else
                {
                    System.Diagnostics.Process[] running = System.Diagnostics.Process.GetProcessesByName("LocalRalvavanAccounts");
                    for (int j = 0; j < running.Length; j++)
                    {
                        curProcess = running[j];
                        if (curProcess.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                            curProcess.Kill();
                    }
                    Application.Run(new Form2(Names.stringToSqlTypes(databaseType)));
                }
            }
            catch { }
            // Keeps the mutex, and so the single-instance claim, alive until the form has closed.
            GC.KeepAlive(mutex);
        }
    }
}
