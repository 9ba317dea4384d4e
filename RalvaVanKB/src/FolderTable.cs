/*
 * Builds a DataTable of folder records for a string of local IDs. The table name, type and column
 * names come from the "FolderObject" configuration section and are passed to the inherited
 * FillTable overload, which produces the table that the Table property returns.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{

	[Serializable]
	public class FolderTable : ContentObjectTable
	{
		private String localIDs_;
		private DataTable table_;

		/// <summary>
		/// Sets the connection and the ID string before FillTable runs, because FillTable reads
		/// localIDs_.
		/// </summary>
		public FolderTable(String sLocalIDs)
		{
			DBConnection_ = new SqlConnection(DBConnectionString);
			localIDs_=sLocalIDs;
			FillTable();
		}

		/// <summary>
		/// Leaves the connection, IDs and table unset. Table returns null until FillTable is
		/// called, and FillTable would then pass a null ID string.
		/// </summary>
		public FolderTable()
		{ }	

		public override void FillTable()
		{
			table_ = FillTable(localIDs_, Type, TableName, LocalIDField, DescriptionField, PropertyField1, PropertyField2);
		}

		public override DataTable Table
		{
			get{return table_;}
		}

		/// <summary>
		/// Each of these properties reads the configuration again on every access, and no value is
		/// cached.
		/// </summary>
		public String Type
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","Type");
			}
		}

		public String TableName
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","TableName");
			}
		}
		public String LocalIDField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","LocalIDField");
			}
		}
		public String DescriptionField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","DescriptionField");
			}
		}
		public String PropertyField1
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","PropertyField1");
			}
		}
		public String PropertyField2
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","PropertyField2");
			}
		}
		/// <summary>
		/// FillTable does not use the two title properties.
		/// </summary>
		public String PropertyField1Title
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","PropertyField1Title");
			}
		}
		public String PropertyField2Title
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","PropertyField2Title");
			}
		}
	}
}
