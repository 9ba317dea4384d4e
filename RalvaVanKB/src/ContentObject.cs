using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace RalvaVan
{
	/// <summary>
	/// Summary description for ContentObject.
	/// It defines the attributes and methods for RalvaVan
	/// ContentObjecs
	/// </summary>
	[Serializable()]
	public abstract class ContentObject : DatabaseClient
	{
		protected string globalID_;
		protected string localID_;
		protected string description_;		
		protected string author_;
		protected string location_;
		protected DateTime creationDate_;
		protected DateTime lastModifiedDate_;
		protected DateTime lastAccessedDate_;
		protected string comment_;
		protected string thumbnailLocation_;
		
		/// <summary>
		/// GlobalID, LocalID and Location have no setters, so subclasses must set the protected
		/// fields directly.
		/// </summary>
		virtual public string GlobalID
		{
			get
			{
				return globalID_;
			}
		}
		virtual public string LocalID
		{
			get
			{
				return localID_;
			}
		}
		virtual public string Description
		{
			get
			{
				return description_;
			}
			set
			{
				description_ = value;
			}
		}
		virtual public string Author
		{
			get
			{
				return author_;
			}
			set
			{
				author_ = value;
			}
		}
		virtual public string Location
		{
			get
			{
				return location_;
			}
		}
		virtual public DateTime CreationDate
		{
			get
			{
				return creationDate_;
			}
			set
			{
				creationDate_ = value;
			}
		}
		virtual public DateTime LastModifiedDate
		{
			get
			{
				return lastModifiedDate_;
			}
			set
			{
				lastModifiedDate_ = value;
			}
		}
		virtual public DateTime LastAccessedDate
		{
			get
			{
				return lastAccessedDate_;
			}
			set
			{
				lastAccessedDate_ = value;
			}
		}
		virtual public string Comment
		{
			get
			{
				return comment_;
			}
			set
			{
				comment_ = value;
			}
		}
		virtual public string ThumbnailLocation
		{
			get
			{
				return thumbnailLocation_;
			}
			set
			{
				thumbnailLocation_ = value;
			}
		}
		public abstract void open();
		/// <summary>
		/// The new keyword hides Object.GetType. A call through a ContentObject reference returns
		/// this string, which Inquiry stores as ObjectType, while a call through an object
		/// reference still returns System.Type.
		/// </summary>
		public new abstract string GetType();
		public abstract string GetTableName();
		public abstract void Rename(string newName);		

		protected ContentObject()
		{
		}

		/// <summary>
		/// An object known by its local ID only; the subclass loads the rest.
		/// </summary>
		protected ContentObject(string sLocID)
		{
			localID_ = sLocID;
		}

		/// <summary>
		/// Loads the row of localID_ with the subclass's select command: its GlobalID, and each
		/// field that the object's section of RalvaVanConfig.xml names. Without a row, and for a
		/// field that is not configured or NULL, the value stays as it is.
		/// </summary>
		protected void GetPropertiesFromDB(string selectCommand, string section)
		{
			DataTable table = new DataTable();
			bool bConn = IsConnected();
			if (!bConn) OpenConnection();

			DBCommand_ = new SqlCommand(selectCommand, DBConnection_);
			DBCommandParameter_ = DBCommand_.Parameters.Add("@pType", SqlDbType.SmallInt);
			DBCommandParameter_.Value = GetType();
			// Text, so that an empty ID finds no row.
			DBCommandParameter_ = DBCommand_.Parameters.Add("@locID", SqlDbType.NVarChar, 50);
			DBCommandParameter_.Value = localID_;
			DBAdapter_ = new SqlDataAdapter(DBCommand_);
			DBAdapter_.Fill(table);

			if (!bConn) CloseConnection();

			if (table.Rows.Count > 0)
			{
				DataRow row = table.Rows[0];
				globalID_ = row["GlobalID"].ToString();
				description_ = Convert.ToString(FieldValue(row, section, "DescriptionField", description_));
				location_ = Convert.ToString(FieldValue(row, section, "LocationField", location_));
				author_ = Convert.ToString(FieldValue(row, section, "AuthorField", author_));
				comment_ = Convert.ToString(FieldValue(row, section, "CommentField", comment_));
				thumbnailLocation_ = Convert.ToString(FieldValue(row, section, "ThumbnailLocationField", thumbnailLocation_));
				creationDate_ = Convert.ToDateTime(FieldValue(row, section, "CreationDateField", creationDate_));
				lastModifiedDate_ = Convert.ToDateTime(FieldValue(row, section, "LastModifiedDateField", lastModifiedDate_));
				lastAccessedDate_ = Convert.ToDateTime(FieldValue(row, section, "LastAccessedDateField", lastAccessedDate_));
			}
		}

		private static object FieldValue(DataRow row, string section, string key, object current)
		{
			string field = getConfigValue(section, key);
			if (field.Equals("") || row[field] == DBNull.Value)
				return current;
			return row[field];
		}

		/// <summary>
		/// Writes the properties back with the subclass's update command, which holds only the
		/// configured columns; so only the parameters it names are given.
		/// </summary>
		protected void Update(string updateCommand)
		{
			bool bConn = IsConnected();
			if (!bConn) OpenConnection();

			DBCommand_ = new SqlCommand(updateCommand, DBConnection_);
			AddUpdateParameter("@pDescription", SqlDbType.NVarChar, description_);
			AddUpdateParameter("@pAuthor", SqlDbType.NVarChar, author_);
			AddUpdateParameter("@pCreationDate", SqlDbType.DateTime, creationDate_);
			AddUpdateParameter("@pLastModifiedDate", SqlDbType.DateTime, lastModifiedDate_);
			AddUpdateParameter("@pLastAccessedDate", SqlDbType.DateTime, lastAccessedDate_);
			AddUpdateParameter("@pComment", SqlDbType.NVarChar, comment_);
			AddUpdateParameter("@pThumb", SqlDbType.NVarChar, thumbnailLocation_);
			AddUpdateParameter("@pLocalID", SqlDbType.NVarChar, localID_);
			DBCommand_.ExecuteNonQuery();

			if (!bConn) CloseConnection();
		}

		private void AddUpdateParameter(string name, SqlDbType type, object value)
		{
			if (DBCommand_.CommandText.IndexOf(name) != -1)
			{
				DBCommandParameter_ = DBCommand_.Parameters.Add(name, type);
				DBCommandParameter_.Value = (value == null) ? DBNull.Value : value;
			}
		}
	}
}
