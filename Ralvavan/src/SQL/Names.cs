/*
 * Maps database engine types to and from text, and looks up per-engine entries in the info array
 * of a RalvavanTypes object: installed engines, a database prefix and a connection string. Each
 * lookup compares engine text case-insensitively against Names.sqlTypesToString, so only sql2000
 * and sql2005 can match a non-empty engine name. ConnectionString.getString can also replace the
 * database name inside the string it finds. Ralvavan_SqlConnectionString instead returns fixed
 * strings chosen by type alone.
 */
using System;

using System.Collections.Generic;




namespace Ralvavan.SQL

{
    public class Names

    {

        public Names()

        {

        }





        /// <summary>
        /// Matching ignores case. Any other text, including "vistadb" and "none", gives none, and a
        /// null argument throws.
        /// </summary>
        public static sqlTypes stringToSqlTypes(string type)

        {



            switch (type.ToLower())

            {

                case "sql2000":

                    return sqlTypes.sql2000;

                case "sql2005":

                    return sqlTypes.sql2005;

                default :

                    return sqlTypes.none;

            }

        }



        /// <summary>
        /// Every value except sql2000 and sql2005 gives "", so a round trip through
        /// stringToSqlTypes turns vistaDB and the rest into none.
        /// </summary>
        public static string sqlTypesToString(sqlTypes type)

        {



            switch (type)

            {

                case sqlTypes.sql2000:

                    return "sql2000";

                case sqlTypes.sql2005:

                    return "sql2005";

                default :

                    return "";

            }

        }



      

     

        /// <summary>
        /// Builds a new list on each get and adds each engine type at most once. Engines with
        /// unrecognised names all collapse into a single none.
        /// </summary>
        public static List<sqlTypes> InstalledList

        {

            get

            {

                List<sqlTypes> list = new List<sqlTypes>();

                
                try
                {
                    for (int i = 0; i < 2; i++)
                    {
                        Ralvavan.WebServices.RalvavanTypes mato = new Ralvavan.WebServices.RalvavanTypes();

                        // When there are no entries, the flash message is shown and the list is
                        // returned as it stands, which may be empty.
                        if (mato == null || mato.info.Length < 1)
                        {
                            RALVAVAN.Message.lorreLixMessages.showFlashMessage(RALVAVAN.Message.lorreLixMessages.n21, 3000, 100);
                            return list;
                        }

                        foreach (Ralvavan.WebServices.RalvavanTypes.webList entry in mato.info)
                        {
                            sqlTypes stype = stringToSqlTypes(entry.engine);
                            if (!list.Contains(stype))
                                list.Add(stype);
                            else
                                continue;

                        }
                    }
                }catch{}



                // Any exception while building or reading the entries is swallowed, so the caller
                // gets a partial or empty list instead of an error.
                return list;
            }

           

        }


        /// <summary>
        /// Returns the prefix of the first entry whose engine matches the type, ignoring case, and
        /// "" on no match, no entries or any exception. For none the target text is "", so only an
        /// entry with an empty engine name can match.
        /// </summary>
        public static string getDatabasePrefix(sqlTypes type_)
        {
            try
            {
                Ralvavan.WebServices.RalvavanTypes mato = new Ralvavan.WebServices.RalvavanTypes();
              

                if (mato!=null)
                    if (mato.info.Length > 0)
                {
                    foreach (Ralvavan.WebServices.RalvavanTypes.webList entry in mato.info)
                    {
                        if (entry.engine.ToLower() == sqlTypesToString(type_).ToLower())
                        {
                            return entry.prefix;
                        }
                    }

                }
                return "";
            }
            catch 
            {
                return "";
            }
        }
    }


    public class ConnectionString
    {

        static string sql2000_Cstring = "";
        static string sql2005_Cstring = "";

        public ConnectionString()
        {
        
          


            if (mato.info.Length < 1)
                return;

            foreach (Ralvavan.WebServices.RalvavanTypes.webList entry in mato.info)
            {
                switch (entry.engine.ToLower())
                {
                    case "sql2000":
                        sql2000_Cstring = entry.connection;
                        break;
                    case "sql2005":
                        sql2005_Cstring = entry.connection;
                        break;
                }
              
            }


         

        }

        /// <summary>
        /// Finds the engine's connection string and replaces its database setting with
        /// databaseName. For sql2000, in "server=x;database=Old;uid=u" the text "database=" starts
        /// at 9 and the next ";" is at 21, so "database=Old" becomes "database=New". For sql2005
        /// the key is "catalog=", so "Initial Catalog=Old" becomes "Initial catalog=New". With no
        /// later ";", the value runs to the end of the string, and a string without the key is
        /// returned unchanged.
        /// </summary>
        public static string getString(sqlTypes stype,string databaseName)
        {
            string cs = getString(stype);

            if (cs == null || cs == "")
                return "";

            int index = -1;
            int end = -1;

            switch (stype)
            {
                case sqlTypes.sql2000:
            
                    index = cs.ToLower().IndexOf("database=");

                    end = index > -1 ? cs.IndexOf(";", index) : -1;

                    if (end < 0)
                        end = cs.Length;

                    if (index > -1)
                        cs = cs.Replace(cs.Substring(index, end - index), "database=" + databaseName);

                    break;

                case sqlTypes.sql2005:
                    index = cs.ToLower().IndexOf("catalog=");
                    end = index > -1 ? cs.IndexOf(";", index) : -1;

                    if (end < 0)
                        end = cs.Length;
                
                    if (index > -1 && end > -1)
                        cs = cs.Replace(cs.Substring(index, end - index), "catalog=" + databaseName);
                    break;
                default:
                    cs = "";
                    break;

            }

            return cs;
        
        }

        /// <summary>
        /// Gives the "sqlTypes.xxx" form accepted by the Ralvavan_SqlConnectionString(string)
        /// constructor. This differs from Names.sqlTypesToString.
        /// </summary>
        public string sqlTypesToString(sqlTypes type)
        {

            switch (type)
            {
                case sqlTypes.sql2000:
                    return "sqlTypes.sql2000";
                case sqlTypes.sql2005:
                    return "sqlTypes.sql2005";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Created once, when the class is first used. The constructor and both getString overloads
        /// read from this one instance.
        /// </summary>
        public static Ralvavan.WebServices.RalvavanTypes mato = new Ralvavan.WebServices.RalvavanTypes();

        /// <summary>
        /// Returns the connection of the first entry whose engine matches the type's text, ignoring
        /// case, or "" when there is no match or the list is empty.
        /// </summary>
        public static string getString(sqlTypes type_)
        {

            if (mato.info.Length<1)
                return "";

            foreach (Ralvavan.WebServices.RalvavanTypes.webList entry in mato.info)
            {
                if (entry.engine.ToLower() == Names.sqlTypesToString(type_).ToLower())
                {
                    return entry.connection;
                }

            }


            return "";

        }


   


    }



/// <summary>
/// Gives a hard-coded connection string for an engine type. The type is sql2000 when no type is
/// passed or the text is not recognised.
/// </summary>
class Ralvavan_SqlConnectionString
    {
        
        sqlTypes type_ = sqlTypes.sql2000;


        public Ralvavan_SqlConnectionString(sqlTypes type)
        {
            type_ = type;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so only the text that sqlTypesToString below
        /// produces is recognised. "sqlTypes.SQL2005" or "" selects sql2000.
        /// </summary>
        public Ralvavan_SqlConnectionString(string type)
        {
            switch (type)
            {
                case "sqlTypes.sql2000":
                    type_ = sqlTypes.sql2000;
                    break;
                case "sqlTypes.sql2005":
                    type_ = sqlTypes.sql2005;
                    break;
                default:
                    type_ = sqlTypes.sql2000;
                    break;
            }
        }

        /// <summary>
        /// Passing this output to the string constructor gives back sql2000 and sql2005. For any
        /// other type it returns "", which the constructor turns into sql2000.
        /// </summary>
        public string sqlTypesToString(sqlTypes type)
        {

            switch (type)
            {
                case sqlTypes.sql2000:
                    return "sqlTypes.sql2000";
                case sqlTypes.sql2005:
                    return "sqlTypes.sql2005";
                default :
                    return "";
            }
        }

        public string getString()
        {
            string connectionString_ = null;

            switch (type_)
            {
                case sqlTypes.sql2000:
                    connectionString_ = "Persist Security Info=False;Integrated Security=SSPI;database=PCSecretary;server=(local);Connect Timeout=30; Connection LifeTime=60;";
                    break;
                case sqlTypes.sql2005:
                    break;
                // Only vistaDB gets a file-based data source. none and every type without its own
                // case use the same local string as sql2000.
                case sqlTypes.vistaDB:
                    connectionString_ = "Data Source =pcsecretary.vdb3; Open Mode = NonexclusiveReadWrite";
                    break;
                default :
                    connectionString_ = "Persist Security Info=False;Integrated Security=SSPI;database=PCSecretary;server=(local);Connect Timeout=30; Connection LifeTime=60;";
                    break;
            }

            return connectionString_;

        }




    }

}
