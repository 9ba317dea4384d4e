using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
	/// <summary>
	/// Base of every RalvaVan class that talks to the user's database: the ADO.NET connection,
	/// command, parameter, adapter and transaction that the classes fill in, and the settings in
	/// RalvaVanConfig.xml (006's Ralvavan.Config.XML, found through the ClientLocation value).
	/// </summary>
	[Serializable]
	public class DatabaseClient
	{
		[NonSerialized] protected SqlConnection DBConnection_;
		[NonSerialized] protected SqlCommand DBCommand_;
		[NonSerialized] protected SqlParameter DBCommandParameter_;
		[NonSerialized] protected SqlDataAdapter DBAdapter_;
		[NonSerialized] protected SqlTransaction DBTransaction_;
		protected string DBCommandString_;
		protected string DBConnectionString_;

		/// <summary>
		/// The connection string of the user's database, from the DatabaseClient section.
		/// </summary>
		public string DBConnectionString
		{
			get
			{
				return getConfigValue("DatabaseClient", "ConnectionString");
			}
		}

		/// <summary>
		/// The inner XML of the key element in the section element of RalvaVanConfig.xml, or ""
		/// when the file, the section or the key is missing.
		/// </summary>
		public static string getConfigValue(string section, string key)
		{
			return Ralvavan.Config.XML.GetValue(section, key);
		}

		public bool IsConnected()
		{
			return (DBConnection_ != null && DBConnection_.State == ConnectionState.Open);
		}

		/// <summary>
		/// A class that was given no connection gets one on DBConnectionString here.
		/// </summary>
		public void OpenConnection()
		{
			if (DBConnection_ == null)
				DBConnection_ = new SqlConnection(DBConnectionString);
			if (!IsConnected())
				DBConnection_.Open();
		}

		public void CloseConnection()
		{
			if (DBConnection_ != null)
				DBConnection_.Close();
		}

		/// <summary>
		/// Adds one parameter for each value and returns their IN list, "(@prefix0,@prefix1)".
		/// </summary>
		protected static string AddInListParameters(SqlCommand command, string prefix, StringList values, SqlDbType dbType)
		{
			// An empty list yields "IN (NULL)", which matches no rows, so callers get an empty
			// result rather than an SQL syntax error from "IN ()".
			if (values.Count == 0) return "(NULL)";

			string[] names = new string[values.Count];
			for (int i = 0; i < values.Count; i++)
			{
				names[i] = "@" + prefix + i.ToString();
				command.Parameters.Add(names[i], dbType).Value = values[i];
			}
			return "(" + string.Join(",", names) + ")";
		}
	}
}
