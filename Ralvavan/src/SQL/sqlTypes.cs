namespace Ralvavan.SQL

{
    /// <summary>
    /// none is the default value, 0. The other parts name the same engines None, MSSQL2000 and
    /// BuiltIn (SQL 2000), MSSQL2005 and Local (SQL 2005), VistaDB. ToString of a value with
    /// several names gives the one the sorted-name lookup finds; the aliases sit where that lookup
    /// lands on none, sql2000, sql2005 and vistaDB, the text that stringToSqlTypes and
    /// LocalRalvavanAccounts read back.
    /// </summary>
    public enum sqlTypes 

    {

        none,

        None = none,

        sql2000,

        MSSQL2000 = sql2000,

        MSSQL2005 = sql2005,

        BuiltIn = sql2000,

        sql2005,

        VistaDB = vistaDB,

        Local = sql2005,

        vistaDB,

        ORACLE,

        MSSQL,

        MYSQL
    }



     /// <summary>
     /// Text forms of the types. Names.stringToSqlTypes has no case for "vistadb".
     /// </summary>
     public struct sqlTypesList

    {

        public const string sql2000 = "sql2000";

        public const string sql2005 = "sql2005";

        public const string vistadb = "vistadb";

        public const string none = "none";

    }

}
