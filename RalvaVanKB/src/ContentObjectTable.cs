using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
	/// <summary>
	/// Summary description for ContentObjectTable.
	/// </summary>
	[Serializable]
	public abstract class ContentObjectTable : DatabaseClient
	{
        protected string mTableName;
        protected System.Data.DataTable dataTable;

        /// <summary>
        /// Derived classes supply Table and FillTable and set mTableName and dataTable themselves.
        /// </summary>
        public ContentObjectTable()
        {
        }

        public abstract System.Data.DataTable Table { get;}

        public abstract void FillTable();

        /// <summary>
        /// Reads the rows of the local IDs in sLocalIDs ("(1,2)") from a content table, each with
        /// its GlobalID and type: the local ID column and those of the fields that are configured
        /// (an empty name is left out).
        /// </summary>
        protected DataTable FillTable(String sLocalIDs, String type, String tableName, String localIDField, params String[] fields)
        {
            DataSet data = null;
            String columns = tableName + "." + localIDField;

            foreach (String field in fields)
                if (!field.Equals("")) columns = columns + ", " + tableName + "." + field;

            Boolean alreadyConnected = IsConnected();
            if (!alreadyConnected) OpenConnection();

            DBCommand_ = new SqlCommand();
            DBCommand_.Connection = DBConnection_;
            DBCommandString_ =
                "  SELECT GlobalID.GlobalID, GlobalID.[Type], " + columns +
                "  FROM " + tableName +
                "\tINNER JOIN GlobalID On GlobalID.LocalID=" + tableName + "." + localIDField +
                "\tAND GlobalID.[Type]=@pType" +
                "\tWHERE " + tableName + "." + localIDField + " IN " + AddInListParameters(DBCommand_, "lid", new StringList(sLocalIDs), SqlDbType.BigInt);
            DBCommand_.CommandText = DBCommandString_;
            DBCommand_.Parameters.Add("@pType", SqlDbType.SmallInt).Value = type;
            DBAdapter_ = new SqlDataAdapter(DBCommand_);

            data = new DataSet();
            DBAdapter_.Fill(data, tableName);

            if (!alreadyConnected) CloseConnection();

            return data.Tables[tableName];
        }
    }
}
