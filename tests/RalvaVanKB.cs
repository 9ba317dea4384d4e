using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using FenneTro;
using RalvaVan;

/// <summary>
/// Test helper for 010: one user database for the run, made by 009's SQLEngine as FenneTro's
/// "Manage Users" makes it, and the shipped RalvaVanConfig.xml pointed at it in ClientLocation.
/// RalvaVanDB's constructor ends the program at the licence check (DESIGN.md, "Licence"), so a
/// session is an uninitialized RalvaVanDB with its own Initialize run.
/// </summary>
public static class KB
{
    static string folder_;
    public static string Database;

    public static void Setup()
    {
        if (folder_ == null)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(SQLEngine).Assembly.Location);
            IDbEngine engine = new SQLEngine();
            engine.SetDbPicture(config.AppSettings.Settings["DbPicture"].Value);
            engine.SetConnection(config.AppSettings.Settings["Connection"].Value);
            Database = engine.GetDbPicture() + engine.CreateUser(Guid.NewGuid().ToString("N") + "@example.com", "Kay", "Bee", "hash");
            folder_ = TestPaths.NewFolder() + Path.DirectorySeparatorChar;
            WriteConfig(folder_, Database);
        }
        // Other tests point ClientLocation elsewhere, and the objects read it on every use.
        Ralvavan.Config.Registry.clientLocation = folder_;
    }

    /// <summary>
    /// The shipped RalvaVanConfig.xml in the folder, its connection strings on the database.
    /// </summary>
    public static void WriteConfig(string folder, string database)
    {
        string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalvaVanConfig.xml");
        System.IO.File.WriteAllText(folder + "RalvaVanConfig.xml", System.IO.File.ReadAllText(shipped).Replace("database=pcsec1", "database=" + database));
    }

    public static RalvaVanDB Session()
    {
        RalvaVanDB db = (RalvaVanDB)FormatterServices.GetUninitializedObject(typeof(RalvaVanDB));
        typeof(RalvaVanDB).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(db, new object[] { "1", "token" });
        return db;
    }

    public static object Scalar(string sql)
    {
        using (SqlConnection conn = new SqlConnection(new DatabaseClient().DBConnectionString))
        {
            conn.Open();
            return new SqlCommand(sql, conn).ExecuteScalar();
        }
    }

    /// <summary>
    /// A collection as 017's MagicFolder files one: a GlobalID row of type 4 that links to
    /// itself and to each object. Returns its GlobalID.
    /// </summary>
    public static string Collection(params string[] globalIDs)
    {
        string id = Scalar("INSERT INTO GlobalID([Type], LastAccess) VALUES (4, GETDATE()) SELECT SCOPE_IDENTITY()").ToString();
        Scalar("INSERT INTO Network(FromGlobalID, ToGlobalID) VALUES (" + id + ", " + id + ")");
        foreach (string gID in globalIDs)
            Scalar("INSERT INTO Network(FromGlobalID, ToGlobalID) VALUES (" + id + ", " + gID + ")");
        return id;
    }

    public static string Unique(string text)
    {
        return text + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
