/*
 * Loads file rows for a caller-supplied list of local IDs into a DataTable. It passes the
 * FileObject configuration's table name, column names and type code to the base class's FillTable
 * overload and keeps the DataTable it returns. Building the object with a list runs the query
 * immediately. With the parameterless constructor, Table stays null until FillTable is called.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
    [Serializable]
    public class FileTable : ContentObjectTable
    {
        private String localIDs_;
        private DataTable table_;

        public FileTable(String sLocalIDs)
        {
            // The connection must be created before FillTable, which this constructor calls.
            DBConnection_ = new SqlConnection(this.DBConnectionString);

            localIDs_ = sLocalIDs;

            FillTable();
        }

        public FileTable()
        {
        }

        public override void FillTable()
        {
            // The base overload builds and runs the query. Every name here is read from
            // configuration again on each call.
            table_ = FillTable(localIDs_, Type, TableName, LocalIDField, DescriptionField, LocationField, AuthorField,
                CreationDateField, LastModifiedDateField, LastAccessedDateField, CommentField);
        }


        public override DataTable Table
        {
            get { return (table_); }
        }


        /// <summary>
        /// These share the FileObject keys with File, so both classes address the same table and
        /// type code.
        /// </summary>
        public static String Type
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "Type")); }
        }

        public static String TableName
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "TableName")); }
        }

        public static String LocalIDField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "LocalIDField")); }
        }

        public static String DescriptionField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "DescriptionField")); }
        }

        public static String LocationField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "LocationField")); }
        }

        public static String AuthorField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "AuthorField")); }
        }

        public static String CreationDateField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "CreationDateField")); }
        }

        public static String LastModifiedDateField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "LastModifiedDateField")); }
        }

        public static String LastAccessedDateField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "LastAccessedDateField")); }
        }

        public static String CommentField
        {
            get { return (DatabaseClient.getConfigValue("FileObject", "CommentField")); }
        }

    }
}
