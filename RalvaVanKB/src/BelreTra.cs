/*
 * Note stores a note as a content object whose table and column names come from the "NoteObject"
 * configuration section. The two static SQL strings are built from those names in field
 * initializers, and the static constructor then builds the UPDATE from whichever optional columns
 * are configured. Creating a note with a location runs Insert, loads the row, stamps the
 * last-accessed date and writes the row back; other constructors only reset fields or load by
 * local ID. NoteTable uses the same configuration names to have the base FillTable load several
 * notes into a DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
	[Serializable]
	public class Note:ContentObject
	{
		//craete the sql command
		static string insertCommand_=
			"	IF EXISTS(	SELECT * FROM "+TableName+
				@"				WHERE "+TableName+@"."+LocationField+"=@pPath)"+
			@"	BEGIN										"+
			@"		SELECT TOP 1 @locID="+TableName+@"."+LocalIDField+@"		FROM "+TableName+
			@"			WHERE "+TableName+@"."+LocationField+@"=@pPath		"+
			@"	END 										"+
			@"	IF EXISTS(	SELECT * FROM GlobalID WHERE  LocalID=@locID AND [Type]=@pType )"+
			@"	BEGIN										"+
			@"		SELECT TOP 1 @glbID=GlobalID.GlobalID From GlobalID			"+
			@"		WHERE GlobalID.LocalID=@locID AND GlobalID.[Type]=@pType	"+
			@"	END											"+
			@"	ELSE										"+
			@"	BEGIN										"+
			@"		INSERT INTO GlobalID(TrackID, [Type], LocalID)				"+
			@"		VALUES(@pTrackID, @pType, @locID)							"+
			@"		SELECT @glbID=SCOPE_IDENTITY()								"+
			@"	END											";

		//create the sql command
		static string selectCommand_=
			@"	SELECT TOP 1 "+TableName+@".*, GlobalID.GlobalID	"+
			@"	FROM GlobalID INNER JOIN "+TableName+@"	"+
			@"	ON GlobalID.LocalID="+TableName+"."+LocalIDField+@"	"+
			@"	AND GlobalID.[Type]=@pType								"+
			@"	WHERE "+TableName+"."+LocalIDField+@"=@locID	";

		/// <summary>
		/// Set only in the static constructor. Static field initializers run before its body, so
		/// insertCommand_, selectCommand_ and this string all exist before any instance is built.
		/// </summary>
		static string updateCommand_;
	
		public Note(String sLocID, String description)
		{
			Init();
			//update the database
			Insert(sLocID,description);
			//intialize the private members
			GetPropertiesFromDB();
			//set the last accessed date
			lastAccessedDate_=DateTime.Now;
			//update the database
			Update();
		}

		public Note(String sLocID)
		{
			Init();
			// This is set after Init because Init resets localID_ to an empty string.
			localID_=sLocID;
			//intialize the private members from the database
			GetPropertiesFromDB();
		}

		public Note()
		{
			Init();
		}

		public override void open()
		{
			String program=null;
			program=System.Environment.GetFolderPath
				(System.Environment.SpecialFolder.ProgramFiles)
				+@"\Ralvavan\PC Secretary\BelreTra.exe";
			// The command line is the program path followed by a quoted URL that carries Location
			// as NoteId. For example, Location "42" gives "...notes.html?NoteId=42". The access is
			// then recorded and saved.
			RalvaVanUtil.Launcher.Launch(program+" "+"\"http://localhost/RalvavanBookMark/notes.html?NoteId="+Location+@"""");
			LastAccessedDate=DateTime.Now;
			Update();
		}

		//return the type property
		public override string GetType()
		{
			return Type;
		}

		//return the table name property
		public override string GetTableName()
		{
			return TableName;
		}

		private void GetPropertiesFromDB()
		{
			// "NoteObject" is the configuration section the base method is given along with the
			// select, which binds @pType and @locID.
			GetPropertiesFromDB(selectCommand_, "NoteObject");
		}

		private void Update()
		{
			Update(updateCommand_);
		}

		public override void Rename(string newName)
		{
			// Only the description changes here, but Update rewrites every configured column from
			// the current fields.
			description_=newName;
			Update();
		}
	
		public static string Type
		{
			get
			{
				// Each read asks DatabaseClient.getConfigValue again. Insert passes this string as
				// the smallint @pType.
				return DatabaseClient.getConfigValue
					("NoteObject","Type");
			}
		}

		public static string TableName
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","TableName");
			}
		}
		public static string LocalIDField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LocalIDField");
			}
		}

		public static string DescriptionField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","DescriptionField");
			}
		}

		public static string LocationField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LocationField");
			}
		}
	
		public static string AuthorField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","AuthorField");
			}
		}

		public static string CreationDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","CreationDateField");
			}
		}

		public static string LastModifiedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LastModifiedDateField");
			}
		}

		public static string LastAccessedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LastAccessedDateField");
			}
		}

		public static string CommentField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","CommentField");
			}
		}
		//initialize the private members
		private void Init()
		{
			// Each instance gets its own connection object. Every text field starts empty and
			// every date starts at the current time, so unloaded values are never null.
			DBConnection_=new SqlConnection(DBConnectionString);
			globalID_="";
			localID_="";
			description_="";
			author_="";
			location_="";
			creationDate_=DateTime.Now;
			lastModifiedDate_=DateTime.Now;
			lastAccessedDate_=DateTime.Now;
			comment_="";
		}

		//insert a new record into the database
		private void Insert(string location, string description)
		{
			try
			{
				OpenConnection();
				//set the command string
				DBCommandString_=insertCommand_;
				//create the command
				DBCommand_=new SqlCommand(DBCommandString_,DBConnection_);
			
				//set the command parameters
				DBCommandParameter_= DBCommand_.Parameters.Add("@pPath",SqlDbType.NVarChar,1000);
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value =location;
				DBCommandParameter_= DBCommand_.Parameters.Add("@pDescription",SqlDbType.NVarChar,1000);
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value =description;

				//set the track id
				DBCommandParameter_= DBCommand_.Parameters.Add("@pTrackID",SqlDbType.SmallInt);
				DBCommandParameter_.Direction = ParameterDirection.Input;
				// Given as the string "1" and converted to smallint by SqlClient when the command
				// runs.
				DBCommandParameter_.Value ="1";

				//set the type
				DBCommandParameter_= DBCommand_.Parameters.Add("@pType",SqlDbType.SmallInt);
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value =Type;

				//set return variables
				DBCommandParameter_= DBCommand_.Parameters.Add("@locID",SqlDbType.BigInt);
				// Filled by the batch's SELECT assignments. If no row has the location, @locID is
				// never assigned, its value comes back as DBNull, and localID_ ends up as an empty
				// string.
				DBCommandParameter_.Direction = ParameterDirection.Output;
				DBCommandParameter_= DBCommand_.Parameters.Add("@glbID",SqlDbType.BigInt);
				DBCommandParameter_.Direction = ParameterDirection.Output;

				//execute the query
				DBCommand_.ExecuteNonQuery();

				//update properties
				localID_=DBCommand_.Parameters["@locID"].Value.ToString();
				// This is either the existing GlobalID for this local ID and type or the
				// SCOPE_IDENTITY of the row just inserted.
				globalID_=DBCommand_.Parameters["@glbID"].Value.ToString();
		
			}catch(Exception)
			{
				// The error is rethrown, so the caller gets no note without IDs.
				throw;
			}
			finally
			{
				// Runs whether ExecuteNonQuery succeeds or throws, so the connection is not left
				// open by a failed insert.
				CloseConnection();
			}
		}
	
		//static constructor to initialize the sql command strings
		static Note()
		{
			// Each optional column is appended as ", Column=@pParam" only when its configured name
			// is not empty, while the description is always set. For example, with description
			// field Title and only comment field Memo configured, the SET becomes
			// "Title=@pDescription , Memo=@pComment", followed by the WHERE on the local ID field.
			string commentOfUpdate="";
			if(!CommentField.Equals(""))
			{
				commentOfUpdate=", "+CommentField+"=@pComment";
			}

			string lastAccessedDateOfUpdate="";
			if(!LastAccessedDateField.Equals(""))
			{
				lastAccessedDateOfUpdate=", "+LastAccessedDateField+"=@pLastAccessedDate";
			}

			string lastModifiedDateOfUpdate="";
			if(!LastModifiedDateField.Equals(""))
			{
				lastModifiedDateOfUpdate=", "+LastModifiedDateField+"=@pLastModifiedDate";
			}

			string creationDateOfUpdate="";
			if(!CreationDateField.Equals(""))
			{
				creationDateOfUpdate=", "+CreationDateField+"=@pCreationDate";
		
			}
			
			string authorOfUpdate="";
			if(!AuthorField.Equals(""))
			{
				authorOfUpdate=", "+AuthorField+"=@pAuthor";
			}

			//Update command
			updateCommand_=
				@"	UPDATE "+TableName					+
				@"	SET "+DescriptionField+"=@pDescription "+authorOfUpdate+creationDateOfUpdate+lastModifiedDateOfUpdate+lastAccessedDateOfUpdate+commentOfUpdate+
				@"	WHERE "+LocalIDField+"=@pLocalID";

		}
	}

	/// <summary>
	/// This class stores information about multiple objects of type Note
	/// </summary>
	[Serializable]
	public class NoteTable:ContentObjectTable
	{
		/// <summary>
		/// This is handed unchanged to the base FillTable, which decides how the string selects
		/// rows.
		/// </summary>
		private String localIDs_;
		private DataTable table_;

		public NoteTable(String sLocalIDs)
		{
			// The table is filled at once, so Table is ready after this constructor. The
			// parameterless constructor sets neither the connection nor the table, so Table stays
			// null until FillTable runs.
			DBConnection_=new SqlConnection(DBConnectionString);
			localIDs_=sLocalIDs;
			FillTable();
		}		

		public NoteTable()
		{
		}

		public override void FillTable()
		{
			// All names are read from the "NoteObject" section, so a NoteTable lists the same
			// table and columns a Note reads and updates.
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

		/// <summary>
		/// These repeat Note's lookups under the same section, so both classes follow any change to
		/// the configuration.
		/// </summary>
		public static string Type
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","Type");
			}
		}

		public static string TableName
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","TableName");
			}
		}
		public static string LocalIDField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LocalIDField");
			}
		}

		public static string DescriptionField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","DescriptionField");
			}
		}

		public static string LocationField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LocationField");
			}
		}
	
		public static string AuthorField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","AuthorField");
			}
		}

		public static string CreationDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","CreationDateField");
			}
		}

		public static string LastModifiedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LastModifiedDateField");
			}
		}

		public static string LastAccessedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","LastAccessedDateField");
			}
		}

		public static string CommentField
		{
			get
			{
				return DatabaseClient.getConfigValue
					("NoteObject","CommentField");
			}
		}
	}
}
