/*
 * Entry point that runs the whole registration by constructing UltiDevWebServerProConfig, and
 * prints the message of any failure to the console instead of rethrowing it.
 */
using System;

namespace RegisterUltiDevWebServicePro
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                new UltiDevWebServerProConfig();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to register application on the Ultidev Server. Error 1110151649. Details: " + ex.Message);
            }

        }
    }
}
