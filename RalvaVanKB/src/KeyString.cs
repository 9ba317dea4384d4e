using System;

namespace RalvaVan
{
	/// <summary>
	/// A key string: a GlobalID row of type 3 whose words are KeyString rows (KeywordID, Seq). Its
	/// local ID is its global ID, as in the KeyString table.
	/// </summary>
	[Serializable]
	public class KeyString : DatabaseClient
	{
		public const string Type = "3";

		private string globalID_;
		private string value_;

		public KeyString()
		{
			globalID_ = "";
			value_ = "";
		}

		/// <summary>
		/// A key string that is not stored: it has no ID.
		/// </summary>
		public KeyString(string str) : this()
		{
			value_ = str;
		}

		public KeyString(string gID, string str)
		{
			globalID_ = gID;
			value_ = str;
		}

		public void SetConnectionString(string connectionString)
		{
			DBConnectionString_ = connectionString;
		}

		public string GlobalID
		{
			get { return globalID_; }
		}

		public string LocalID
		{
			get { return globalID_; }
		}

		public string Value
		{
			get { return value_; }
			set { value_ = value; }
		}
	}

	/// <summary>
	/// One word of the Keyword table.
	/// </summary>
	[Serializable]
	public class Keyword
	{
		private string id_;
		private string value_;

		public Keyword(string id, string str)
		{
			id_ = id;
			value_ = str;
		}

		public string ID
		{
			get { return id_; }
		}

		public string Value
		{
			get { return value_; }
		}
	}
}
