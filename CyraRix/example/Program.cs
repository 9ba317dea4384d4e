using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;

namespace CyraRix
{
    /// <summary>
    /// Example: files a phrase, a user and the folder of that phrase for that user with CyraRix and
    /// prints their IDs. CyraRix works in the database DBPrefix + "0" on (local), DBPrefix from this
    /// program's settings (CyraRixExample.exe.config). FenneTro (009) names the databases it makes
    /// picture + UserID, from 1 up, so when the server has no such database yet, it is made here
    /// from FenneTro's user database script, as FenneTro makes a user's.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: CyraRixExample.exe \"words of a phrase\" user");
                return 1;
            }
            string database = ConfigurationManager.AppSettings["DBPrefix"] + "0";
            MakeDatabase(database);

            Keystring phrase = new Keystring(args[0]);
            User user = new User(args[1]);
            ArrayList topics = new ArrayList();
            topics.Add(phrase.GlobalID);
            MagicFolder folder = new MagicFolder(topics, user.GlobalID);
            Console.WriteLine("database " + database);
            Console.WriteLine("phrase \"" + phrase.Value + "\": " + phrase.GlobalID);
            Console.WriteLine("user " + args[1] + ": " + user.GlobalID);
            Console.WriteLine("folder: " + folder.GlobalID);
            return 0;
        }

        /// <summary>
        /// Makes the database unless the server lists it: CREATE DATABASE, then the batches of
        /// SQLEngine's script (a private member of FenneTro's engine) split at its GO lines, as
        /// SQLEngine.CreateUser sends them.
        /// </summary>
        static void MakeDatabase(string name)
        {
            using (SqlConnection conn = new SqlConnection("Persist Security Info=False;Integrated Security=SSPI;database=master;server=(local);Connect Timeout=30"))
            {
                conn.Open();
                using (SqlDataReader dr = new SqlCommand("exec sp_databases", conn).ExecuteReader())
                    while (dr.Read())
                        if (dr.GetString(0).ToLower() == name.ToLower())
                            return;
                new SqlCommand("CREATE DATABASE " + name, conn).ExecuteNonQuery();
                new SqlCommand("USE " + name, conn).ExecuteNonQuery();
                Type engine = typeof(FenneTro.IDbEngine).Assembly.GetType("FenneTro.SQLEngine");
                string[] script = (string[])engine.GetField("sCreateDatabase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Activator.CreateInstance(engine));
                string batch = "";
                foreach (string line in script)
                {
                    if (line.Trim().ToLower() != "go")
                    {
                        batch += line.Replace("%%COMPUTERNAME%%", Environment.MachineName) + "\n";
                        continue;
                    }
                    new SqlCommand(batch, conn).ExecuteNonQuery();
                    batch = "";
                }
            }
            Console.WriteLine("made database " + name + " from FenneTro's user database script");
        }
    }
}
