using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace RalvaVan
{
	/// <summary>
	/// an capacitated queue containing string objects;
	/// </summary>
	[Serializable]
	public class StringQueue
    {
        /// <summary>
        /// Bounded history queue. Once it is full, adding a string drops the oldest entry.
        /// </summary>
        private Queue sQueue_;
        private int capacity_;
	
        //configured delimiters
        static string delimStr_;
        static char[] delimiter_;

		//temporary pointer to a string
        private string[] item_;

		//constructors
        public StringQueue(int capacity, string str)
        {			
            // The capacity also serves as the initial size of the underlying Queue.
            sQueue_=new Queue(capacity);
            capacity_=capacity;
            
			//tokenize the string and fill the queue
            item_=	str.Split(delimiter_);
            for(int i=0;i<item_.Length;i++)
            {
                string s=item_[i];
                // Empty tokens are skipped, so adjacent delimiters add nothing.
                if(!s.Equals(""))
                {Add(s);}
            }
        }
        public StringQueue(int capacity)
        {
            sQueue_=new Queue(capacity);
            capacity_=capacity;
        }

		//Add a string to the queue
        public void Add(string str)
        {
            // Only a non-null, non-blank string is enqueued, evicting the oldest when Count has
            // reached capacity; a null or blank string adds nothing. For example, with capacity 3
            // holding a,b,c, Add("d") leaves b,c,d.
            if(str!=null)
				{if(!str.Trim().Equals(""))
				{
					 if(sQueue_.Count>=capacity_)
					 {sQueue_.Dequeue();}
					 sQueue_.Enqueue(str);
				}}
        }
        public int Count
        {get{return sQueue_.Count;}}
	}

	/// <summary>
	/// This class stores information about multiple objects of type WebPage
	/// </summary>
	[Serializable]
	public class WebPageTable:ContentObjectTable
	{
		private String localIDs_;
		private DataTable table_;

		//constructor
		public WebPageTable(String sLocalIDs)
		{
			// Same pattern as NoteTable, but it reads the "WebPageObject" configuration section.
			DBConnection_=new SqlConnection(DBConnectionString);
			localIDs_=sLocalIDs;
			FillTable();
		}		

		public WebPageTable()
		{
		}

		public override void FillTable()
		{
			table_ = FillTable(localIDs_, Type, TableName, LocalIDField, DescriptionField, LocationField, AuthorField,
				CreationDateField, LastModifiedDateField, LastAccessedDateField, CommentField);
		}

		//return the table
		public override DataTable Table
		{
			get
			{
				return table_;
			}
		}

		public static string Type
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","Type");
			}
		}

		public static string TableName
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","TableName");
			}
		}
		public static string LocalIDField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","LocalIDField");
			}
		}

		public static string DescriptionField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","DescriptionField");
			}
		}

		public static string LocationField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","LocationField");
			}
		}
	
		public static string AuthorField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","AuthorField");
			}
		}

		public static string CreationDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","CreationDateField");
			}
		}

		public static string LastModifiedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","LastModifiedDateField");
			}
		}

		public static string LastAccessedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","LastAccessedDateField");
			}
		}

		public static string CommentField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("WebPageObject","CommentField");
			}
		}
	}

	//Delegates	
	public delegate void DeleteEventHandler(object sender,RalvaVanObjectEventArgs e);
	public delegate void RenameEventHandler(object sender,RalvaVanObjectEventArgs e);
	public delegate string NewEventHandler(object sender, RalvaVanEventArgs e);
	public delegate void NewKeyStringEventHandler(object sender,RalvaVanObjectEventArgs e);
	public delegate void NewObjectEventHandler(object sender, RalvaVanObjectEventArgs e);
	public delegate DataSet PocketRefreshEventHandler(object sender, System.EventArgs e);
	public delegate void PasteEventHandler(object sender, System.EventArgs e);
	public delegate DataTable ChangeEventHandler(object sender, RalvaVanEventArgs e);
	public delegate DataTable MostRecentEventHandler(object sender, RalvaVanEventArgs e);

	[Serializable]
	//define an enumerator for inquiry filter
	public enum InquiryTableFilter
	{
		All,
		Selected,
		Unselected,
		Content
	}

	//define an enumerator for collection filter
	[Serializable]
	public enum CollectionTableFilter
	{
		All,
		Selected,
		AllContent,
		SelectedContent
	}

	/// <summary>
	/// Identifiers are kept as strings, matching the ToString values that Note reads back.
	/// </summary>
	[Serializable] public class ObjectInfo:DatabaseClient
	{
		public String GlobalID;
		public String LocalID;
		public String Type;
		public String Description;

		/// <summary>
		/// Reads the object of a GlobalID: its local ID and type from the GlobalID table, and as
		/// its description a key string's words or a content object's description. An unknown
		/// ID leaves them empty.
		/// </summary>
		public ObjectInfo(String sGlobalID)
		{
			SqlDataReader reader = null;
			ContentObject cObject = null;

			GlobalID = sGlobalID;
			LocalID = "";
			Type = "";
			Description = "";

			OpenConnection();
			DBCommandString_ = "\tSELECT LocalID, [Type], dbo.udf_GetKeyStringByID(GlobalID)\t" +
				"\tFROM GlobalID WHERE GlobalID=@pGlobalID";
			DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);
			DBCommandParameter_ = DBCommand_.Parameters.Add("@pGlobalID", SqlDbType.BigInt);
			DBCommandParameter_.Value = sGlobalID;
			reader = DBCommand_.ExecuteReader();
			if(reader.Read())
			{
				LocalID = reader[0].ToString();
				Type = reader[1].ToString();
				Description = reader[2].ToString();
			}
			reader.Close();
			CloseConnection();

			cObject = GetContentObject();
			if(cObject != null)
				Description = cObject.Description;
		}

		/// <summary>
		/// The content object of this type and local ID, or null for a key string or another
		/// type.
		/// </summary>
		internal ContentObject GetContentObject()
		{
			if(Type.Equals(""))
				return null;
			if(Type.Equals(WebPage.Type))
				return new WebPage(LocalID);
			if(Type.Equals(File.Type))
				return new File(LocalID);
			if(Type.Equals(Folder.Type))
				return new Folder(LocalID);
			if(Type.Equals(Email.Type))
				return new Email(LocalID);
			if(Type.Equals(Note.Type))
				return new Note(LocalID);
			return null;
		}
	}
}
