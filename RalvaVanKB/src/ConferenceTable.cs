/*
 * Loads conference rows whose local IDs appear in a caller-supplied list into a DataTable, pairing
 * each row with its GlobalID entry. The constructor stores the list and runs FillTable at once,
 * and Table then hands back the result. The table name, column names and type code all come from
 * the ConferenceObject configuration section and are read again on every property access, so each
 * FillTable call sees the current configuration.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
    [Serializable]
    public class ConferenceTable : ContentObjectTable
    {
        private String localIDs_;
        private DataTable table_;

        /// <summary>
        /// sLocalIDs is appended directly after IN, so it must be a parenthesised list such as
        /// (3,7,12).
        /// </summary>
        public ConferenceTable(String sLocalIDs)
        {
            DBConnection_ = new SqlConnection(this.DBConnectionString);

            localIDs_ = sLocalIDs;

            FillTable();
        }

        public ConferenceTable()
        {
        }


        public override void FillTable()
        {
            DataSet data = null;

            // A list of two characters or fewer, such as (), can hold no ID, so the query is
            // skipped and table_ keeps its previous value, null on a new object. localIDs_ must be
            // non-null here because its Length is read.
            if (localIDs_.Length > 2)
            {
                // Only a connection opened by this method is closed at the end, so a caller that
                // already holds the connection open keeps it open.
                Boolean alreadyConnected = IsConnected();
                if (!alreadyConnected) OpenConnection();

                // Joining on both LocalID and Type keeps only rows with a GlobalID entry of the
                // conference type. Type is spliced in unquoted, so its configured value must be a
                // valid SQL literal there, such as a number.
                DBCommandString_ =
                    "  SELECT GlobalID.GlobalID, GlobalID.[Type], " + LocalIDField + ", " + DescriptionField + " ," + PropertyField1 + ", " + PropertyField2 + " " +
                    "  FROM " + TableName +
                    "\tINNER JOIN GlobalID On GlobalID.LocalID=" + TableName + "." + LocalIDField +
                    "\tAND GlobalID.[Type] =" + Type +
                    "\tWHERE " + TableName + "." + LocalIDField + " IN " + localIDs_;

                DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);
                DBAdapter_ = new SqlDataAdapter(DBCommand_);

                data = new DataSet();
                DBAdapter_.Fill(data, TableName);

                table_ = data.Tables[TableName];

                if (!alreadyConnected) CloseConnection();
            }
        }

        public override DataTable Table
        {
            get { return (table_); }
        }


        public string Type
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "Type")); }
        }

        public String DBConnectionString
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "ConnectionString")); }
        }

        public String TableName
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "TableName")); }
        }

        public String LocalIDField
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "LocalIDField")); }
        }

        public String DescriptionField
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "DescriptionField")); }
        }

        public String PropertyField1
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField1")); }
        }

        public String PropertyField2
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField2")); }
        }

        public String PropertyField1Title
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField1Title")); }
        }

        public String PropertyField2Title
        {
            get { return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField2Title")); }
        }
    }
}
