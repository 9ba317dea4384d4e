/*
 * Stores web pages as database-backed content objects, with table and column names all taken from
 * configuration. The static constructor builds the insert, select and update SQL once from those
 * names, and instances run them through the base class's GetPropertiesFromDB and Update helpers.
 * Creating a page by location runs Insert, which reuses a row with the same path or adds one, and
 * finds or adds a matching GlobalID row. The page row is then reloaded and the access date written
 * back. Opening or renaming a page changes a field and saves it with the same update text.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;


//Assumtions:
//Global ID number will always be Type|localID

namespace RalvaVan
{
	/// <summary>
	/// Summary description for WebPage.
	/// </summary>
	[Serializable()]
	public class WebPage : ContentObject
	{
        // Commands
        static private System.String insertCommand_;
        /// <summary>
        /// Shared by every instance and built once in the static constructor, so column-name
        /// changes made to configuration after first use of the type are not seen by these
        /// commands.
        /// </summary>
        static private System.String selectCommand_;
        static private System.String updateCommand_;
		
		//CnstructorS

        /// <summary>
        /// This constructor adds the entry to the database.
        /// </summary>
        public WebPage(System.String location, System.String description)
        {
            // Order matters: Init creates the connection Insert needs, and Insert sets localID_,
            // which the select uses. The access time is set after the load, so Update writes the
            // current time rather than whatever the load left.
            Init();
            Insert(location, description);
            GetPropertiesFromDB();
            lastAccessedDate_ = System.DateTime.Now;
            Update();
        }
		
		/// <summary>
		/// Loads an existing page by its local ID; no row is created here.
		/// </summary>
		public WebPage(System.String sLocID)
        {
            Init();
			localID_ = sLocID;
			GetPropertiesFromDB();
		}
		/// <summary>
		/// Leaves every field at Init's defaults, with nothing read from or written to the
		/// database.
		/// </summary>
		public WebPage()
        {
            Init();
		}

		///<summary>
        /// This method opens the url in the program's own browser, hosting Internet Explorer.
		///</summary> 
        public override void open()
        {
            string file = null;
			// The helper program is found under the machine's Program Files folder. Its arguments
			// are a browser path and the page location, each quoted so paths with spaces stay
			// single arguments.
			file = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +"\\Ralvavan\\PC Secretary\\RalvavanBrowser.exe";
            RalvaVanUtil.Launcher.Launch(file + " " + "\"C:\\Program Files\\Internet Explorer\\iexplore.exe\" " + "\"" + Location + "\"" );
            // The access time is stored only after the launch call returns, then saved with the
            // update command.
            LastAccessedDate = System.DateTime.Now;
            Update();
        }
		
		#region Properties

        #region Database Properties Functions

        public override string GetType()
        {
            return Type;
        }


        public override string GetTableName()
        {
            return TableName;
        }

        private void GetPropertiesFromDB()
        {
            // Passes the shared select text and the configuration section name, so the base class
            // can read the row for localID_.
            GetPropertiesFromDB(selectCommand_, "WebPageObject");
        }

        private void Update()
        {
            Update(updateCommand_);
        }

        #endregion

        public override void Rename(string newName)
        {
            // Only the description changes; the location, which Insert uses to detect duplicates,
            // is untouched.
            description_ = newName;
            this.Update();
        }

        #endregion


        // This function returns the type as defined in the configuration file

        public static string Type
		{
			get
			{
				// Each read looks the value up in configuration again, while the static
				// constructor reads it once to build the SQL.
				return DatabaseClient.getConfigValue("WebPageObject","Type");
			}

		}

		// This function returns the table name as defined in the configuration file
		
		public static System.String TableName
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","TableName");
			}
			
		}
		
		// This Function returns the LocID Column Name
		
		public static System.String LocalIDField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","LocalIDField");
			}
			
		}
		
		// This function return the description column
		
		public static System.String DescriptionField
		{
			get
			{
                return DatabaseClient.getConfigValue("WebPageObject", "DescriptionField");
			}
			
		}
		
		// This function returns the path column
		
		static public  System.String LocationField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","LocationField");
			}
			
		}
		
		// This function returns the author column
		
		static public System.String AuthorField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","AuthorField");
			}
			
		}
		
		// This function returns the creation Date column
		
		static public System.String CreationDateField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject", "CreationDateField");
			}
			
		}
		
		// This function returns the LastModified Date Column
		
		static public System.String LastModifiedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","LastModifiedDateField");
			}

		}
		
		// This function returns the Last Accessed Date Column

		static public System.String LastAccessedDateField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject", "LastAccessedDateField");
			}

		}

		// This function returns the comment column
		
		static public System.String CommentField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","CommentField");
			}

		}
		
		// This function returns the ThumbnailLocation Column
		
		static public System.String ThumbnailLocationField
		{
			get
			{
				return DatabaseClient.getConfigValue("WebPageObject","ThumbnailLocationField");
			}

		}
		
		//Internal Functions
		
		
		private void Init()
		{
            // Each instance gets its own connection; Insert opens it and closes it in its finally
            // block.
            DBConnection_ = new SqlConnection(DBConnectionString);
			// IDs start empty and are filled only by Insert or by the constructor that takes a
			// local ID.
			globalID_="";
			localID_="";
			description_= "";
			author_ ="";
			location_="";
			// All three dates start at construction time until the database row is loaded.
			creationDate_=System.DateTime.Now;
		    lastModifiedDate_=System.DateTime.Now;
			lastAccessedDate_=System.DateTime.Now;
			comment_ = "";
			thumbnailLocation_ ="";
		}


		private void Insert(System.String location, System.String description)
		{
			// Any failure reaches the caller, so no page is made with empty IDs.
			try
			{
				//Open Connection
				OpenConnection();

				//Define Command
				DBCommandString_ = insertCommand_;
				DBCommand_ = new SqlCommand(DBCommandString_,DBConnection_);
				// The parameter sizes cap the path at 4000 and the description at 1000 characters.
				DBCommandParameter_ = DBCommand_.Parameters.Add("@pPath",System.Data.SqlDbType.NVarChar,4000);
				DBCommandParameter_.Direction = System.Data.ParameterDirection.Input;
				DBCommandParameter_.Value = location;
			
				DBCommandParameter_ = DBCommand_.Parameters.Add("@pDescription",System.Data.SqlDbType.NVarChar,1000);
				DBCommandParameter_.Direction = System.Data.ParameterDirection.Input;
				DBCommandParameter_.Value = description;
			
			
				DBCommandParameter_ = DBCommand_.Parameters.Add("@pTrackID",System.Data.SqlDbType.SmallInt);
				DBCommandParameter_.Direction = System.Data.ParameterDirection.Input;
				// The track ID is always 1 for pages inserted here; the string is converted to the
				// SmallInt parameter type when the command runs.
				DBCommandParameter_.Value = "1";
			
			
				DBCommandParameter_ = DBCommand_.Parameters.Add("@pType",System.Data.SqlDbType.SmallInt);
				DBCommandParameter_.Direction = System.Data.ParameterDirection.Input;
				// Type comes from configuration as a string and must convert to SmallInt, or the
				// command fails when executed.
				DBCommandParameter_.Value = WebPage.Type;
			
				// Both IDs are output-only, and the SQL assigns each of them in both its reuse and
				// insert branches.
				DBCommandParameter_ = DBCommand_.Parameters.Add("@locID",System.Data.SqlDbType.BigInt);
				DBCommandParameter_.Direction = System.Data.ParameterDirection.Output;			
			
				DBCommandParameter_ = DBCommand_.Parameters.Add("@glbID",System.Data.SqlDbType.BigInt);
				DBCommandParameter_.Direction = System.Data.ParameterDirection.Output;	
			

			
				//Execute Command
				DBCommand_.ExecuteNonQuery();
				// Identities come back as BigInt and are kept as strings, e.g. a new identity 42
				// becomes "42" in localID_.
				localID_ = DBCommand_.Parameters["@locID"].Value.ToString();
				globalID_ = DBCommand_.Parameters["@glbID"].Value.ToString();
			
			}
			catch (System.Exception)
			{				
				throw;
			}
			finally
			{
				//Close Connection
				CloseConnection();
				
			}


		}
        static WebPage()
        {
            // This is an upsert on path. If a row with the same location exists, its local ID is
            // reused and the new description is ignored; otherwise a row is inserted and
            // SCOPE_IDENTITY gives its ID. The GlobalID row for that local ID and type is then
            // reused or created the same way, so two constructions with one location yield the
            // same IDs.
            insertCommand_ =
                "	IF EXISTS(	SELECT 1 FROM " + TableName +
                "				WHERE " + TableName + "." + LocationField + "=@pPath)	" +
                "	BEGIN																" +
                "		SELECT TOP 1 @locID=" + TableName + "." + LocalIDField + "		" +
                "		FROM " + TableName + "											" +
                "			WHERE " + TableName + "." + LocationField + "=@pPath		" +
                "	END 																" +
                "	ELSE																" +
                "	BEGIN																" +
                "		INSERT INTO " + TableName + "(" + LocationField + ", " + DescriptionField +
                "			) Values(@pPath, @pDescription)							" +
                "		SELECT @locID=SCOPE_IDENTITY()								" +
                "	END																	" +
                "	IF EXISTS(	SELECT 1 FROM GlobalID WHERE  LocalID=@locID AND [Type]=@pType )" +
                "	BEGIN																" +
                "		SELECT TOP 1 @glbID=GlobalID.GlobalID From GlobalID			" +
                "		WHERE GlobalID.LocalID=@locID AND GlobalID.[Type]=@pType	" +
                "	END																	" +
                "	ELSE																" +
                "	BEGIN																" +
                "		INSERT INTO GlobalID(TrackID, [Type], LocalID)				" +
                "		VALUES(@pTrackID, @pType, @locID)							" +
                "		SELECT @glbID=SCOPE_IDENTITY()								" +
                "	END																	";

            // Select based on local ID
            selectCommand_ =
                "	SELECT TOP 1 " + TableName + ".*, GlobalID.GlobalID	" +
                "	FROM GlobalID INNER JOIN " + TableName +
                "	ON GlobalID.LocalID=" + TableName + "." + LocalIDField +
                "	AND GlobalID.[Type]=@pType								" +
                "	WHERE " + TableName + "." + LocalIDField + "=@locID	";

            // Update command based on the localID not the global one.

            string authString, creationString, lastModString, lastAccString, commentString, thumbString;
            // Each optional column is added to the SET list only when its configured name is
            // non-empty. For example, with comment and thumbnail names blank, the list ends after
            // the last-accessed assignment.
            if (ThumbnailLocationField.Equals(""))
            {
                thumbString = "";
            }
            else
            {
                thumbString = ", " + ThumbnailLocationField + "=@pThumb";
            }
            if (CommentField.Equals(""))
            {
                commentString = "";
            }
            else
            {
                commentString = ", " + CommentField + "=@pComment";
            }
            if (LastAccessedDateField.Equals(""))
            {
                lastAccString = "";
            }
            else
            {
                lastAccString = ", " + LastAccessedDateField + "=@pLastAccessedDate";
            }
            if (LastModifiedDateField.Equals(""))
            {
                lastModString = "";
            }
            else
            {
                lastModString = ", " + LastModifiedDateField + "=@pLastModifiedDate";
            }
            if (CreationDateField.Equals(""))
            {
                creationString = "";
            }
            else
            {
                creationString = ", " + CreationDateField + "=@pCreationDate";
            }
            if (AuthorField.Equals(""))
            {
                authString = "";
            }
            else
            {
                authString = ", " + AuthorField + "=@pAuthor";
            }
            // Description always comes first, so the leading ", " on each optional piece keeps the
            // list valid in any combination. Rows are matched by local ID only, so @pLocalID must
            // be supplied when the command runs.
            updateCommand_ =
                "	UPDATE " + TableName + "	" +
                "	SET " +
                DescriptionField+"=@pDescription "+authString + creationString + lastModString
                +lastAccString + commentString + thumbString +
                "	WHERE " + LocalIDField + "=@pLocalID";

        }
    }

}
