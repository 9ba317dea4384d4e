using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using FenneTro;

namespace RalvaVan
{
    /// <summary>
    /// Example: makes a user with a database on this machine's SQL Server, adds a web page, a
    /// file and a note to it, finds them again and prints their IDs and a table of them.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;

            // 009's SQLEngine makes a user and the user's database from the per-user script, as
            // FenneTro's "Manage Users" does, with FenneTro.exe.config's settings. FenneTro keeps
            // the class internal, so it is made by name and used through its IDbEngine.
            Configuration settings = ConfigurationManager.OpenExeConfiguration(Path.Combine(bin, "FenneTro.exe"));
            IDbEngine engine = (IDbEngine)Activator.CreateInstance(typeof(IDbEngine).Assembly.GetType("FenneTro.SQLEngine"), true);
            engine.SetDbPicture(settings.AppSettings.Settings["DbPicture"].Value);
            if (!engine.SetConnection(settings.AppSettings.Settings["Connection"].Value))
                return 1;
            long uid = engine.CreateUser(Guid.NewGuid().ToString("N") + "@example.com", "Example", "User", "");
            if (uid < 0)
                return 1;
            string database = engine.GetDbPicture() + uid;
            Console.WriteLine("User " + uid + ", database " + database);

            // RalvaVan reads RalvaVanConfig.xml in the ClientLocation folder: here the shipped
            // one, on this user's database.
            string folder = Path.Combine(Path.GetTempPath(), "RalvaVanExample-" + database) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(folder + "RalvaVanConfig.xml",
                System.IO.File.ReadAllText(Path.Combine(bin, "RalvaVanConfig.xml")).Replace("database=pcsec1", "database=" + database));
            Ralvavan.Config.Registry.clientLocation = folder;

            WebPage page = new WebPage("http://www.example.com/", "Example Domain");
            System.IO.File.WriteAllText(folder + "minutes.txt", "Minutes");
            File file = new File(new FileInfo(folder + "minutes.txt"));
            Note note = new Note(WriteNote("Call the printer"), "Call the printer");
            foreach (ContentObject cObject in new ContentObject[] { page, file, note })
            {
                Console.WriteLine("{0,-9} GlobalID {1}, LocalID {2}: {3} ({4})", cObject.GetTableName(),
                    cObject.GlobalID, cObject.LocalID, cObject.Location, cObject.Description);
            }

            // Added again by location each is found, not doubled; by local ID each loads again.
            ContentObject[] again = { new WebPage(page.Location, "again"), new File(file.Location, "again"), new Note(note.Location, "again") };
            ContentObject[] loaded = { new WebPage(page.LocalID), new File(file.LocalID), new Note(note.LocalID) };
            for (int i = 0; i < again.Length; i++)
            {
                Console.WriteLine("Found again: GlobalID {0}, loaded by LocalID {1}: {2}", again[i].GlobalID, loaded[i].LocalID, loaded[i].Description);
            }

            // A RalvaVanDB session puts them in its inquiry. Its constructor ends the program at
            // the licence check (here the licence always refuses), so the session is an
            // uninitialized RalvaVanDB with its own Initialize run.
            RalvaVanDB db = (RalvaVanDB)FormatterServices.GetUninitializedObject(typeof(RalvaVanDB));
            typeof(RalvaVanDB).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(db, new object[] { uid.ToString(), "" });
            db.AddToInquiry(page);
            db.AddToInquiry(file);
            db.AddToInquiry(note);
            Console.WriteLine();
            Console.WriteLine("GlobalID  LocalID  ObjectType  Value");
            foreach (DataRow row in db.GetInquiryTable().Rows)
            {
                Console.WriteLine("{0,-9} {1,-8} {2,-11} {3}", row["GlobalID"], row["LocalID"], row["ObjectType"], row["Value"]);
            }
            return 0;
        }

        /// <summary>
        /// Notes are written by the notebook (015); here one Note row is written as it would be.
        /// Returns its NoteId.
        /// </summary>
        static string WriteNote(string description)
        {
            using (SqlConnection conn = new SqlConnection(new DatabaseClient().DBConnectionString))
            {
                conn.Open();
                SqlCommand command = new SqlCommand("INSERT INTO Note(Description, NoteDate) VALUES (@pDescription, GETDATE()) SELECT SCOPE_IDENTITY()", conn);
                command.Parameters.Add("@pDescription", SqlDbType.NVarChar, 1000).Value = description;
                return command.ExecuteScalar().ToString();
            }
        }
    }
}
