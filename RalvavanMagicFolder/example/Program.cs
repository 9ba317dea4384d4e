using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using FenneTro;

namespace Ralvavan.MagicFolder
{
    /// <summary>
    /// Example: files two topics and a URI as a magic folder into a user's database and prints the
    /// folder's ID and the IDs it links to. The user is FenneTro's (009) user with the e-mail given,
    /// added first if there is none, and the database is the one FenneTro made for it, on the server
    /// of FenneTro.exe.config. Failures go to MagicFolderExample.log in the temp folder.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: MagicFolderExample.exe e-mail \"first topic\" \"second topic\" file-or-web-address [title]");
                return 1;
            }
            string connection = UserConnection(args[0]);
            string logPath = Path.Combine(Path.GetTempPath(), "MagicFolderExample.log");
            Logger log = new Logger(logPath);
            MagicFolder folder = new MagicFolder(connection, log);
            folder.addTopic(args[1]);
            folder.addTopic(args[2]);
            folder.Save();
            if (args.Length > 4)
                folder.AddUri(args[3], args[4]);
            else
                folder.AddUri(args[3]);
            folder.SaveUriToDatabase();
            log.Close();
            if (folder.ID == null)
            {
                Console.WriteLine("Saving failed, see " + logPath);
                return 1;
            }

            Console.WriteLine("folder " + folder.ID + " links to (GlobalID, Type):");
            using (SqlConnection conn = new SqlConnection(connection))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("SELECT ToGlobalID, Type FROM CollectionView WHERE FromGlobalID = @pFolder ORDER BY Type, ToGlobalID", conn);
                cmd.Parameters.AddWithValue("@pFolder", Convert.ToInt64(folder.ID));
                using (SqlDataReader dr = cmd.ExecuteReader())
                    while (dr.Read())
                        Console.WriteLine("  " + dr[0] + ", " + dr[1]);
            }
            return 0;
        }

        /// <summary>
        /// The connection to the user's database, through FenneTro's SQLEngine set up as its window
        /// sets it up (SQLEngine is internal to FenneTro.exe).
        /// </summary>
        static string UserConnection(string email)
        {
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(typeof(IDbEngine).Assembly.Location).AppSettings.Settings;
            IDbEngine engine = (IDbEngine)Activator.CreateInstance(typeof(IDbEngine).Assembly.GetType("FenneTro.SQLEngine"));
            engine.SetDbPicture(settings["DbPicture"].Value);
            engine.SetConnection(settings["Connection"].Value);
            long uid = -1;
            ArrayList users = new ArrayList();
            engine.EnumUsers(ref users);
            foreach (DBUser user in users)
                if (user.Email == email)
                    uid = user.UserId;
            if (uid == -1)
                uid = engine.CreateUser(email, "", "", "");
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(engine.GetConnection());
            builder.InitialCatalog = engine.GetDbPicture() + uid;
            Console.WriteLine("user " + uid + ", database " + builder.InitialCatalog);
            return builder.ConnectionString;
        }
    }
}
