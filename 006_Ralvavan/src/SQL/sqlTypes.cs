namespace Ralvavan.SQL

{
    /// <summary>
    /// none is the default value, 0.
    /// </summary>
    public enum sqlTypes 

    {

        none,

        sql2000,

        sql2005,

        vistaDB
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
