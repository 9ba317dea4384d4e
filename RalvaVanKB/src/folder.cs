/*
 * Represents one folder as a database row. A constructor either registers a path, finding or
 * inserting the folder row and its GlobalID row, or takes an existing local ID, and then loads the
 * inherited fields from the database. The static constructor builds the insert, select and update
 * SQL once from the configured table and column names. Opening the folder launches an external
 * browser on its location and writes the access time back to the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using RalvaVanUtil;

namespace RalvaVan
{
	[Serializable]
	public class Folder : ContentObject
	{
		/// <summary>
		/// Both path constructors run in this order: Init resets the fields, Insert sets localID_
		/// and globalID_, the select loads the stored row, and Update writes the access time set
		/// just before it.
		/// </summary>
		public Folder(System.IO.DirectoryInfo fInfo)
		{
			Init();
			Insert(fInfo.FullName, fInfo.Name);
			GetPropertiesFromDB();
			lastAccessedDate_ = System.DateTime.Now;	
			Update();
		}

		public Folder(String location, String description)
		{
			Init();
			Insert(location, description);
			GetPropertiesFromDB();
			lastAccessedDate_ = System.DateTime.Now;	
			Update();
		}

		/// <summary>
		/// Loads an existing row without inserting or updating anything.
		/// </summary>
		public Folder(String sLocID)
		{
			Init();
			localID_=sLocID;
			GetPropertiesFromDB();
		}

		public Folder()
		{
			Init();
		}	

		/// <summary>
		/// Creates the connection that Insert, the select and Update need, and resets every string
		/// field to an empty string.
		/// </summary>
		private void Init()
		{
			DBConnection_ = new SqlConnection(DBConnectionString);
			globalID_="";
			localID_="";
			description_="";
			author_="";
			location_="";
			creationDate_=System.DateTime.Now;
			lastModifiedDate_=System.DateTime.Now;
			lastAccessedDate_=System.DateTime.Now;
			comment_="";
		}

		private void Insert(String location, String description)
		{		
			try
			{
				OpenConnection();
			
			
				DBCommandString_=insertCommand_;

				DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);
		
				DBCommandParameter_=DBCommand_.Parameters.Add("@pPath", SqlDbType.NVarChar, 1000);
				DBCommandParameter_.Direction=ParameterDirection.Input;
				DBCommandParameter_.Value=location;		

				DBCommandParameter_=DBCommand_.Parameters.Add("@pDescription", SqlDbType.NVarChar, 1000);
				DBCommandParameter_.Direction=ParameterDirection.Input;
				DBCommandParameter_.Value=description;		

				DBCommandParameter_=DBCommand_.Parameters.Add("@pTrackID", SqlDbType.SmallInt);
				DBCommandParameter_.Direction=ParameterDirection.Input;
				// These values are strings sent to SmallInt parameters, and the provider converts
				// them when the command runs.
				DBCommandParameter_.Value="1";	
				
				DBCommandParameter_=DBCommand_.Parameters.Add("@pType", SqlDbType.SmallInt);
				DBCommandParameter_.Direction=ParameterDirection.Input;
				DBCommandParameter_.Value=Folder.Type;	

				DBCommandParameter_=DBCommand_.Parameters.Add("@locID", SqlDbType.BigInt);
				DBCommandParameter_.Direction=ParameterDirection.Output;

				DBCommandParameter_=DBCommand_.Parameters.Add("@glbID", SqlDbType.BigInt);
				DBCommandParameter_.Direction=ParameterDirection.Output;
		
				DBCommand_.ExecuteNonQuery();
			
				localID_=DBCommand_.Parameters["@locID"].Value.ToString();			
				globalID_=DBCommand_.Parameters["@glbID"].Value.ToString();

			}
			catch(Exception)
			{ throw; }
			finally
			{
				// This runs whether the command succeeds or throws, so the connection is closed in
				// both cases.
				CloseConnection();
			}

		}



		static Folder()
		{

			// Rows are matched on the exact path. A second Folder for the same path reuses the
			// first row's local ID instead of inserting, and it reuses the GlobalID row for that
			// local ID and type in the same way.
			insertCommand_=
						"	IF EXISTS(	SELECT * FROM " + TableName + 
						"				WHERE " + TableName + "." + LocationField + "=@pPath)	" +
						"	BEGIN															" +
						"		SELECT TOP 1 @locID=" + TableName + "." + LocalIDField +
						"		FROM " + TableName + "	" +
						"		WHERE " + TableName + "." + LocationField + "=@pPath		" +
						"	END 															" +
						"	ELSE															" +
						"	BEGIN															" +
						"		INSERT INTO " + TableName + "(" + LocationField + ", " + DescriptionField +
						"			) Values(@pPath, @pDescription)							" +
						"		SELECT @locID=SCOPE_IDENTITY()								" +
						"	END																" +
						"	IF EXISTS(	SELECT * FROM GlobalID WHERE  LocalID=@locID AND [Type]=@pType )" +
						"	BEGIN															" +
						"		SELECT TOP 1 @glbID=GlobalID.GlobalID From GlobalID			" +
						"		WHERE GlobalID.LocalID=@locID AND GlobalID.[Type]=@pType	" +
						"	END																" +
						"	ELSE															" +
						"	BEGIN															" +
						"		INSERT INTO GlobalID(TrackID, [Type], LocalID)				" +
						"		VALUES(@pTrackID, @pType, @locID)							" +
						"		SELECT @glbID=SCOPE_IDENTITY()								" +
						"	END																";


			// The join on GlobalID with the folder type returns GlobalID.GlobalID alongside the
			// folder columns. TOP 1 keeps a single row if several match.
			selectCommand_=
						"	SELECT TOP 1 " + TableName + ".*, GlobalID.GlobalID	" +
						"	FROM GlobalID INNER JOIN " + TableName +
						"	ON GlobalID.LocalID=" + TableName + "." + LocalIDField +
						"	AND GlobalID.[Type]=@pType							"+
						"	WHERE " + TableName	+ "." + LocalIDField + "=@locID	"	;



			String AuthorUpdate;	
			String CreationDateUpdate;
			String LastModifiedDateUpdate;
			String LastAccessedDateUpdate;
			String CommentUpdate;

			// Each optional column adds ", Column=@param" only when its configured name is
			// non-empty. For example, with description column D, comment column Notes and the
			// others empty, the clause is "SET D=@pDescription , Notes=@pComment".
			if(CommentField.Equals(""))
				CommentUpdate="";
			else
				CommentUpdate=", " + CommentField + "=@pComment";
			if(LastAccessedDateField.Equals(""))
				LastAccessedDateUpdate="";
			else
				LastAccessedDateUpdate=", " + LastAccessedDateField + "=@pLastAccessedDate";
			if(LastModifiedDateField.Equals(""))
				LastModifiedDateUpdate="";
			else
				LastModifiedDateUpdate=", " + LastModifiedDateField + "=@pLastModifiedDate";
			if(CreationDateField.Equals(""))
				CreationDateUpdate="";
			else
				CreationDateUpdate=", " + CreationDateField + "=@pCreationDate";
			if(AuthorField.Equals(""))
				AuthorUpdate="";
			else
				AuthorUpdate=", " + AuthorField + "=@pAuthor";

			// The description is always updated, and the row is chosen by @pLocalID.
			updateCommand_=
					"	UPDATE " + TableName +
					"	SET " + DescriptionField + "=@pDescription " + AuthorUpdate + CreationDateUpdate +
					LastModifiedDateUpdate + LastAccessedDateUpdate + CommentUpdate +
					"	WHERE " + LocalIDField + "=@pLocalID";
		}

		public static String Type
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","Type");
			}
		}
		public static String TableName
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","TableName");
			}
		}
		public static String LocalIDField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","LocalIDField");
			}
		}
		public static String DescriptionField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","DescriptionField");
			}
		}
		public static String LocationField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","LocationField");
			}
		}
		public static String AuthorField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","AuthorField");
			}
		}
		public static String CreationDateField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","CreationDateField");
			}
		}
		public static String LastModifiedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","LastModifiedDateField");
			}
		}
		public static String LastAccessedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","LastAccessedDateField");
			}
		}
		public static String CommentField
		{
			get
			{
				return DatabaseClient.getConfigValue("FolderObject","CommentField");
			}
		}

		private static String insertCommand_;

		private static String selectCommand_;
	
		private static String updateCommand_;

		/// <summary>
		/// Removes double quotes because the launch commands below wrap the location in quotes. A
		/// null location stays null.
		/// </summary>
		private String SafeLocation
		{
			get
			{
				String loc = Location;
				return loc == null ? null : loc.Replace("\"", "");
			}
		}

		public override void open()
		{
			String program;
			
			// Starts RalvavanBrowser.exe from Program Files with "Explorer" and the quoted
			// location, then saves the new access time.
			program=Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + 
				"\\Ralvavan\\PC Secretary\\RalvavanBrowser.exe";
			Launcher.Launch(program + " " + "\"Explorer\" " + "\"" + SafeLocation + "\"");				
		
			LastAccessedDate=System.DateTime.Now;
			Update();
		}

		public void OpenContainingFolder()
		{
			Launcher.Launch("Explorer.exe /SELECT,/N," + "\"" + SafeLocation + "\"");				
		}

		public override String GetType()
		{
			return Type;
		}

		public override String GetTableName()
		{
			return TableName;
		}

		private void GetPropertiesFromDB()
		{
			GetPropertiesFromDB(selectCommand_, "FolderObject");
		}

		private void Update()
		{
			Update(updateCommand_);
		}
		/// <summary>
		/// Changes only the description. The location, which insertCommand_ matches on, stays the
		/// same.
		/// </summary>
		public override void Rename(string newName)
		{
			description_ = newName;
			Update();
		}
	}
}
