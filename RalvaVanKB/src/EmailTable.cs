/*
 * Loads e-mail rows for a caller-supplied list of local IDs into a DataTable. It does this by
 * handing the EmailObject configuration's table name, column names and type code to the base
 * class's FillTable overload. The constructor that takes a list fills the table at once, and Table
 * returns the result. For an object built with the parameterless constructor, Table stays null
 * until FillTable is called.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
    [Serializable]
    public class EmailTable : ContentObjectTable
    {
        private String localIDs_;
        private DataTable table_;

        /// <summary>
        /// The connection must exist before FillTable runs, because FillTable is called here.
        /// </summary>
        public EmailTable(String sLocalIDs)
        {
            DBConnection_ = new SqlConnection(this.DBConnectionString);

            localIDs_ = sLocalIDs;

            FillTable();
        }

        public EmailTable()
        {
        }

        public override void FillTable()
        {
            // The base overload builds and runs the query. All of these values are read from
            // configuration again on each call.
            table_ = FillTable(localIDs_, Type, TableName, LocalIDField, DescriptionField, LocationField, AuthorField,
                CreationDateField, LastModifiedDateField, LastAccessedDateField, CommentField);
        }


        public override DataTable Table
        {
            get { return (table_); }
        }


        /// <summary>
        /// These use the same EmailObject keys as Email, so both classes address the same table and
        /// type code.
        /// </summary>
        public static String Type
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "Type")); }
        }

        public static String TableName
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "TableName")); }
        }

        public static String LocalIDField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LocalIDField")); }
        }

        public static String DescriptionField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "DescriptionField")); }
        }

        public static String LocationField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LocationField")); }
        }

        public static String AuthorField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "AuthorField")); }
        }

        public static String CreationDateField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "CreationDateField")); }
        }

        public static String LastModifiedDateField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LastModifiedDateField")); }
        }

        public static String LastAccessedDateField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LastAccessedDateField")); }
        }

        public static String CommentField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "CommentField")); }
        }

    }
}
