/*
 * Keeps a SQL Server catalog of users and a per-user database for each of them, and stores an
 * admin password hash and hint in the same catalog. Almost every method opens its own
 * SqlConnection and runs sUsingCmd first, so table names resolve in the catalog database.
 * EnumDatabases and GetDbPath are the exceptions: the first lists databases and switches between
 * them, and the second reads master directly. CreateUser inserts a UserTable row and then builds a
 * database named sPicture plus the new id, filling it from sCreateDatabase. DropUser removes that
 * database and the row. sConnection and sPicture must be set before the user methods run, because
 * the connection string and the database names come from them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace FenneTro
{
    /// <summary>
    /// Errors are passed to FormMain.ErrorMessage and turned into -1, false or an empty string;
    /// methods do not rethrow them.
    /// </summary>
    internal class SQLEngine : FenneTro.IDbEngine
    {
        public event EventHandler ScriptEvent;

        /// <summary>
        /// Free text stored and returned through the interface; no query reads it.
        /// </summary>
        private string sDescription;
        private static bool bCancel;
        /// <summary>
        /// Left null until SetSite is called, since the constructor does not set it.
        /// </summary>
        private string sSite;
        /// <summary>
        /// Connection string used by every method; it must be set through SetConnection before any
        /// other call.
        /// </summary>
        private string sConnection;
        /// <summary>
        /// Prefix for per-user database names and for matching their file names; for example
        /// picture "psu" and user 42 give database "psu42" and file "psu42.mdf".
        /// </summary>
        private string sPicture;
        private string sPwdHash;

        #region create database script
        /// <summary>
        /// Run by CreateUser inside the new database: lines are collected until a line that trims
        /// to "go" in any case, then sent as one batch. %%COMPUTERNAME%% becomes
        /// Environment.MachineName. A failing batch is logged as a warning and skipped, so a grant
        /// to a missing local account does not stop the tables from being created. The array ends
        /// with "GO", so its last batch is sent too.
        /// </summary>
        private string[] sCreateDatabase = 
			{
				"EXEC sp_grantlogin 'NT AUTHORITY\\NETWORK SERVICE'",
                "GO",
                "exec sp_grantlogin '%%COMPUTERNAME%%\\IIS_WPG'",
                "go",
                "EXEC sp_grantlogin '%%COMPUTERNAME%%\\ASPNET'",
				"go",
                "EXEC sp_grantlogin '%%COMPUTERNAME%%\\IUSR_%%COMPUTERNAME%%'",
                "go",
                "EXEC sp_grantlogin '%%COMPUTERNAME%%\\IWAM_%%COMPUTERNAME%%'",
                "go",
                "exec sp_grantdbaccess 'NT AUTHORITY\\NETWORK SERVICE'",
                "GO",
                "exec sp_grantdbaccess '%%COMPUTERNAME%%\\IIS_WPG'",
                "go",
                "exec sp_grantdbaccess '%%COMPUTERNAME%%\\ASPNET'",
				"go",
                "EXEC sp_grantdbaccess '%%COMPUTERNAME%%\\IUSR_%%COMPUTERNAME%%'",
                "go",
                "EXEC sp_grantdbaccess '%%COMPUTERNAME%%\\IWAM_%%COMPUTERNAME%%'",
                "go",
				"CREATE TABLE [dbo].[WebPage] (",
				"	[LocalID] [bigint] IDENTITY (1, 1) NOT NULL ", 
			    "			PRIMARY KEY CLUSTERED,",
				"	[URL] [nvarchar] (2000)  NOT NULL ,",
				"	[Title] [nvarchar] (500)  NOT NULL ,",
				"	[LastAccess] [datetime] NULL ,",
				"	[Thumbnail] [varchar] (2000)  NULL ", 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [WebPage] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[Conference] (",
				"	[GlobalID] [bigint] NULL ,",
				"	[PresentationID] [bigint] IDENTITY (1, 1) NOT NULL",
				"		PRIMARY KEY CLUSTERED ,",
				"	[ConferenceTitle] [varchar] (255)  NULL ,",
				"	[SessionTitle] [varchar] (255)  NULL ,",
				"	[PresentationCode] [varchar] (20)  NULL ,",
				"	[PresentationTitle] [varchar] (1000)  NULL ,",
				"	[Abstract] [text]  NULL ,",
				"	[Date_Time] [datetime] NULL ,",
				"	[Place] [varchar] (500)  NULL ,",
				"	[Authors] [varchar] (500)  NULL ,",
				"	[Presenters] [varchar] (500)  NULL ,",
				"	[RalvaVan] AS (convert(bit,isnull([GlobalID],0))) ,",
				"	[Complete] AS (convert(bit,isnull((datalength([ConferenceTitle]) * convert(bit,datalength([SessionTitle])) * convert(bit,datalength([PresentationCode])) * convert(bit,datalength([PresentationTitle])) * convert(bit,datalength([Date_Time])) * convert(bit,datalength([Place])) * convert(bit,datalength([authors])) * convert(bit,datalength([Presenters])) * convert(bit,datalength([Abstract]))),0))) ", 
				") ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [Conference] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[EmailTable] (",
				"	[LocalID] [bigint] IDENTITY (1, 1) NOT NULL ", 
				"		PRIMARY KEY CLUSTERED,",
				"	[EntryID] [varchar] (50)  NOT NULL ,",
				"	[Subject] [nvarchar] (2000)  NULL ,",
				"	[Sender] [nvarchar] (500)  NULL,",
				"	[LastAccess] [DateTime] NULL",
				") ON [PRIMARY]",
				"GO",
				"CREATE NONCLUSTERED INDEX EmailTable_Sender",
				"	ON EmailTable(Sender)",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [EmailTable] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[FileTable] (",
				"	[LocalId] [bigint] IDENTITY (1, 1) NOT NULL ", 
				"		PRIMARY KEY CLUSTERED,",
				"	[Description] [nvarchar] (1000)  NOT NULL ,",
				"	[Path] [nvarchar] (1000)  NOT NULL ,",
				"	[LastAccess] [datetime] NULL ", 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [FileTable] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[FolderTable] (",
				"	[LocalId] [bigint] IDENTITY (1, 1) NOT NULL ", 
				"		PRIMARY KEY CLUSTERED,",
				"	[Description] [nvarchar] (1000)  NOT NULL ,",
				"	[Path] [nvarchar] (1000)  NOT NULL ,",
				"	[LastAccess] [datetime] NULL ", 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [FolderTable] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[GlobalID] (",
				"	[GlobalID] [bigint] IDENTITY (1, 1) NOT NULL ", 
				"		PRIMARY KEY CLUSTERED,",
				"	[TrackID] [smallint] NULL ,",
				"	[Type] [tinyint] NULL ,",
				"	[BaseScore] [smallint] NULL ,",
				"	[AddOnScore] [smallint] NULL ,",
				"	[LocalID] [varchar] (50)  NULL, ",
				"	[LastAccess] [datetime] NULL ", 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [GlobalID] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[KeyString] (",
				"	[GlobalID] [bigint] NOT NULL,",
				"	[KeywordID] [int] NOT NULL,",
				"	[Seq] [int] NULL ,",
				"	[LocalID] AS ([GlobalID]) ", 
				") ON [PRIMARY]            ",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [KeyString] TO public",
				"GO",
				"CREATE NONCLUSTERED INDEX KeyString_GlobalID",
				"   ON KeyString(KeywordID)",
				"GO",
				"CREATE NONCLUSTERED INDEX KeyString_KeywordID",
				"   ON KeyString(KeywordID)",
				"GO",
				"",
				"CREATE TABLE [dbo].[Keyword] (",
				"	[Keyword] [Nvarchar] (255)  NOT NULL ,",
				"	[KeywordID] [int] IDENTITY (1, 1) NOT NULL",
				"		PRIMARY KEY CLUSTERED,",
				"	[Score] [int] NULL ,",
				"	[Letters] AS (len([Keyword])) ", 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [Keyword] TO public",
				"GO",
				"CREATE UNIQUE NONCLUSTERED INDEX Keyword_Keyword",
				"   ON Keyword(Keyword)",
				"GO",
				"",
				"CREATE TABLE [dbo].[Network] (",
				"	[NetworkID] [int] IDENTITY (1, 1) NOT NULL, ",
				"	[Type] [tinyint] NULL ,",
				"	[BaseScore] [smallint] NULL ,",
				"	[AddOnScore] [char] (10)  NULL ,",
				"	[FromGlobalID] [bigint] NOT NULL ,",
				"	[ToGlobalID] [bigint] NOT NULL,",
				"	PRIMARY KEY (ToGlobalID, FromGlobalID)",
				") ON [PRIMARY]",
				"GO",
				"CREATE NONCLUSTERED INDEX Network_FromGlobalID",
				"   ON Network (FromGlobalID)",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [Network] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[NetworkType] (",
				"	[Type] [tinyint] NOT NULL",
				"		PRIMARY KEY CLUSTERED ,",
				"	[Name] [varchar] (255)  NULL ", 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT ON [NetworkType] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[NodeType] (",
				"	[Type] [smallint] NOT NULL " ,
				"		PRIMARY KEY CLUSTERED,",
				"	[TypeName] [varchar] (255)  NOT NULL ,",
				"	[MemberShip] [smallint] NULL ,",
				"	[cssClass] [varchar] (255)  NULL " , 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT ON [NodeType] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[Note] (",
				"	[NoteId] [bigint] IDENTITY (1, 1) NOT NULL ", 
				"		PRIMARY KEY CLUSTERED,",
				"	[EntryID] AS ([NoteID]) ,",
				"	[Description] [nvarchar] (1000)  NULL ,",
				"	[Who] [nvarchar] (500)  NULL ,",
				"	[NoteDate] [datetime] NULL ,",
				"	[NotePath] [nvarchar] (1000)  NULL ,",
				"	[FollowUpOf] [bigint] NULL ,",
				"	[ToDo] [bit] NOT NULL DEFAULT 0,",
				"	[LastAccess] [datetime] NULL " , 
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [Note] TO public",
				"GO",
				"",
				"CREATE TABLE [dbo].[PasteBuffer] (",
				"	[GlobalID] [bigint] NOT NULL ,",
				"	[LocalID] [varchar] (50)  NOT NULL ,",
				"	[ObjectType] [int] NOT NULL ,",
				"	[Value] [nvarchar] (3400)  NOT NULL ,",
				"	[RalvaVanInstance] [bigint] NULL ,",
				"	[UserName] [nvarchar] (255)  NOT NULL,",
				"	[Selected] [bit] NOT NULL DEFAULT 1,",
				"	PRIMARY KEY (LocalID, ObjectType, UserName)",
				") ON [PRIMARY]",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [PasteBuffer] TO public",
				"GO",
				"SET QUOTED_IDENTIFIER OFF ",
				"GO",
				"SET ANSI_NULLS OFF ",
				"GO",
				"",
				"CREATE FUNCTION dbo.udf_GetKeyStringByID(@GlobalIDToFind as int)  ",
				"RETURNS nvarchar(2048)",
				"AS",
				"BEGIN",
				"	declare @iseq as int",
				"	declare @retval as nvarchar(2048)",
				"	declare @kw as nvarchar(1000)",
				"	set @iseq=1",
				"	set @retval = ''",
				"		while(exists(Select Keyword FROM Keyword INNER JOIN KeyString ON Keyword.KeywordID = KeyString.KeywordID WHERE GlobalID = @GlobalIDToFind and seq=@iseq))",
				"		BEGIN",
				"			Select @kw=Keyword FROM Keyword INNER JOIN KeyString ",
				"				ON Keyword.KeywordID = KeyString.KeywordID WHERE GlobalID = @GlobalIDToFind and seq=@iseq",
				"			If(@iseq > 1)",
				"				set @retval=@retval+' '	",
				"			set @retval=@retval+@kw",
				"			set @iseq=@iseq+1",
				"		END",
				"	return  @retval",
				"END",
				"GO",
				"GRANT EXECUTE ON [udf_GetKeyStringByID] TO public",
				"GO",
				"",
				"SET QUOTED_IDENTIFIER OFF ",
				"GO",
				"SET ANSI_NULLS ON ",
				"GO",
				"",
				"CREATE VIEW dbo.CollectionView",
				"AS",
				"SELECT     N1.FromGlobalID, N1.ToGlobalID, dbo.GlobalID.LocalID, dbo.GlobalID.Type, GlobalID_1.LastAccess",
				"FROM         dbo.Network N1 INNER JOIN",
				"                      dbo.GlobalID ON N1.ToGlobalID = dbo.GlobalID.GlobalID INNER JOIN",
				"                      dbo.GlobalID GlobalID_1 ON N1.FromGlobalID = GlobalID_1.GlobalID",
				"",
				"GO",
				"GRANT SELECT On [CollectionView] To Public",
				"GO",
				"",
				"CREATE VIEW dbo.KeyStringView",
				"AS",
				"SELECT DISTINCT GlobalID, dbo.udf_GetKeyStringByID(GlobalID) AS [Value], LocalID",
				"FROM         dbo.KeyString",
				"GO",
				"GRANT SELECT On [KeyStringView] To Public",
				"GO",
				"SET QUOTED_IDENTIFIER OFF ",
				"GO",
				"SET ANSI_NULLS OFF ",
				"GO",
				"",
				"CREATE PROCEDURE [dbo].[sp_EmailSenderTopics] @pSender NVarchar(510) AS ",
				"Select * From KeystringView Where GlobalID IN ",
				"(",
				"	Select ToGlobalID As GlobalID From Network WHERE FromGlobalID IN ",
				"	(",
				"		Select FromGlobalID from Network where ToGlobalID IN ",
				"		(",
				"			SELECT     dbo.GlobalID.GlobalID As ToGlobalID",
				"			FROM         dbo.GlobalID INNER JOIN",
                "                      	dbo.EmailTable ON dbo.GlobalID.LocalID = dbo.EmailTable.LocalID AND dbo.GlobalID.Type = 11",
				"			WHERE     (dbo.EmailTable.Sender = @pSender)",
				"		)",
				"	)",
				")",
				"GO",
				"",
				"SET QUOTED_IDENTIFIER OFF ",
				"GO",
				"SET ANSI_NULLS OFF ",
				"GO",
			 };
        #endregion

        /// <summary>
        /// Starts the strings empty so the Get methods and the prefix matching in EnumDatabases see
        /// "" rather than null; sSite is not set here.
        /// </summary>
        public SQLEngine()
        {
            sDescription = "";
            sConnection = string.Empty;
            sPicture = string.Empty;
            sPwdHash = string.Empty;
        }


        #region IDbEngine Members

        void FenneTro.IDbEngine.SetDescription(string description)
        {
            this.sDescription = description;
        }

        string FenneTro.IDbEngine.GetDescription()
        {
            return sDescription;
        }

        void FenneTro.IDbEngine.SetSite(string site)
        {
            this.sSite = site;
        }

        string FenneTro.IDbEngine.GetSite()
        {
            return sSite;
        }

        void FenneTro.IDbEngine.SetDbPicture(string picture)
        {
            this.sPicture = picture;
        }

        string FenneTro.IDbEngine.GetDbPicture()
        {
            return sPicture;
        }


        /// <summary>
        /// The string is stored before the test, so GetConnection returns it even when the test
        /// fails. The method returns true only if the connection opens and the catalog database can
        /// be entered with USE.
        /// </summary>
        bool FenneTro.IDbEngine.SetConnection(string connection)
        {
            this.sConnection = connection;
            using(SqlConnection conn =  new SqlConnection())
            {
                conn.ConnectionString = sConnection;
                try
                {
                    conn.Open();
                    using(SqlCommand cmd = new SqlCommand(sUsingCmd, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
					FormMain.ErrorMessage("MSSQLEngine.SetConnection", ex.Message);
					return false;
				}
            }
			return true;
		}
		
        string FenneTro.IDbEngine.GetConnection()
        {
            return sConnection;
        }

        /// <summary>
        /// Returns the new UserID, -2 when a row with this email already exists, or -1 after any
        /// error. Status is written as 2147483647 (int.MaxValue), and both tokens are 20-character
        /// values from Utils.GenerateToken.
        /// </summary>
        long FenneTro.IDbEngine.CreateUser(string email, string firstname, string lastname, string hashedpwd)
        {
			long ret = -1;
			long result = -1;
			string sCmd = "	INSERT INTO UserTable(FirstName, LastName, Email, Password, Status, TOKEN, SecretToken) " +
				"\tVALUES(@pFirstName, @pLastName, @pEmail, @pPassword, 2147483647, @PToken, @pSecretToken) SELECT SCOPE_IDENTITY()";

			using(SqlConnection conn = new SqlConnection())
			{
				conn.ConnectionString = sConnection;
				try
				{
					conn.Open();
					using (SqlCommand cmd1 = new SqlCommand(sUsingCmd, conn))
					{
						cmd1.ExecuteNonQuery();
					}
					// The duplicate check is parameterized, and a null email is sent as DBNull.
					// Only an exact Email match counts.
					using (SqlCommand cmdDup = new SqlCommand("SELECT COUNT(*) FROM UserTable WHERE Email = @pEmail", conn))
					{
						cmdDup.Parameters.Add("@pEmail", SqlDbType.NVarChar, 100).Value = (object)email ?? DBNull.Value;
						string sCount = cmdDup.ExecuteScalar().ToString();
						ret = Convert.ToInt64(sCount);
					}
					// Returning here leaves both using blocks, so the connection is disposed and
					// no row is inserted.
					if (ret > 0)
					{
						ret = -2;
						return ret;
					}
					using (SqlCommand cmd = new SqlCommand(sCmd, conn))
					{
						SqlParameter pm;
						pm = cmd.Parameters.Add("@pFirstName", SqlDbType.NVarChar, 100);
						pm.Direction = ParameterDirection.Input;
						pm.Value = firstname;
						pm = cmd.Parameters.Add("@pLastName", SqlDbType.NVarChar, 100);
						pm.Direction = ParameterDirection.Input;
						pm.Value = lastname;
						pm = cmd.Parameters.Add("@pEmail", SqlDbType.NVarChar, 100);
						pm.Direction = ParameterDirection.Input;
						pm.Value = email;
						pm = cmd.Parameters.Add("@pPassword", SqlDbType.NVarChar, 50);
						pm.Direction = ParameterDirection.Input;
						pm.Value = hashedpwd;
						pm = cmd.Parameters.Add("@pToken", SqlDbType.NVarChar, 50);
						pm.Direction = ParameterDirection.Input;
						pm.Value = Utils.GenerateToken(20);
						pm = cmd.Parameters.Add("@pSecretToken", SqlDbType.NVarChar, 50);
						pm.Direction = ParameterDirection.Input;
						pm.Value = Utils.GenerateToken(20);

						// SCOPE_IDENTITY in the insert's own batch gives the identity of this
						// insert only, whatever other sessions insert meanwhile.
						result = Convert.ToInt64(cmd.ExecuteScalar().ToString());
						// The database name is the picture followed by the new id, for example
						// "psu" and 42 give "psu42".
						string sDbName = sPicture + result.ToString();
						ArrayList dList = new ArrayList();
						// EnumDatabases opens its own connection. If a database with this name
						// already exists (compared without regard to case), the id is returned at
						// once and the script is not run again.
						if (EnumDatabases(ref dList) > 0)
						{
							int iPos = 0, iFound = -1;
							foreach (DBase db in dList)
							{
								if (db.Database.ToLower() == sDbName.ToLower())
								{
									iFound = iPos;
									break;
								}
								iPos++;
							}
							if (iFound != -1)
								return result;
						}
						// This is the folder that holds master.mdf, with a trailing backslash
						// added when one is missing. An empty result leaves just "\\".
						string sDbPath = GetDbPath();
						if (!sDbPath.EndsWith("\\"))
							sDbPath = sDbPath + "\\";
						string[] endings= {".mdf", "_log.ldf"};
						// Deletes files left in that folder under the new name, for example
						// psu42.mdf and psu42_log.ldf, so that CREATE DATABASE does not meet files
						// that already exist there.
						foreach (string f in endings)
						{
							//delete old file if any exist	
							string fname = sDbPath + sDbName + f;
							if (File.Exists(fname))
							{
								File.Delete(fname);
								Logger.Instance.Write(LogEventType.Information, "MSSQLEngine.CreateUser: Detached file deleted '" + fname + "'"); 
							}
						}
						using(SqlCommand cmdCreateDb = new SqlCommand("	CREATE DATABASE " + sDbName, conn))
						{
							cmdCreateDb.ExecuteNonQuery();
						}
						// The connection moves from the catalog into the new database, so the
						// script's tables, views and grants are created there.
						using(SqlCommand cmdUseDb = new SqlCommand("	USE " + sDbName, conn))
						{
							cmdUseDb.ExecuteNonQuery();
						}
						string tmpcmd ="";
						foreach (string s in sCreateDatabase)
						{
							// Non-GO lines are added to tmpcmd with a newline. Blank lines are
							// kept, which has no effect on the batch.
							if( s.ToLower().Trim() != "go")
							{
								tmpcmd += s.Replace("%%COMPUTERNAME%%", Environment.MachineName) + "\n";
							}
							else
							{
								try
								{
									using(SqlCommand cmdBatch = new SqlCommand(tmpcmd, conn))
									{
										cmdBatch.ExecuteNonQuery();
									}
								}
								catch (Exception ex)
								{
									Logger.Instance.Write(LogEventType.Warning, "MSSQLEngine.CreateUser: " + ex.Message);
								}
								tmpcmd = "";
							}
						}
						// Reached only after every batch has been tried; batch failures were
						// logged above and do not change the result.
						ret = result;
					}
				}
				catch (Exception ex)
				{
					FormMain.ErrorMessage("MSSQLEngine.CreateUser", ex.Message);
					ret = -1;
				}
				finally
				{
					conn.Close();
				}
			}
			return ret;
		}

		/// <summary>
		/// Counts UserTable rows that have this email and a UserID other than uid, or returns -1
		/// after an error. Single quotes are doubled before the email is placed in the text.
		/// </summary>
		private long CheckUser(string email, long uid)
		{
			long result = 0;
			string sCmd = "	SELECT COUNT(*) FROM UserTable with (nolock) WHERE Email = '" + email.Replace("'", "''") + 
				"' AND UserID != " + uid.ToString();
			using(SqlConnection conn = new SqlConnection())
			{
				
				conn.ConnectionString = sConnection;
				try
				{
					conn.Open();
					using (SqlCommand cmd1 = new SqlCommand(sUsingCmd, conn))
					{
						cmd1.ExecuteNonQuery();
					}
					using (SqlCommand cmd = new SqlCommand(sCmd, conn))
					{
						// COUNT(*) comes back as a boxed int, so it is unboxed as Int32 and then
						// widened. Unboxing straight to long would throw.
						result = (Int32) cmd.ExecuteScalar();
					}
				}
				catch (Exception ex)
				{
					FormMain.ErrorMessage("MSSQLEngine.CheckUser", ex.Message);
					return -1;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}

		long FenneTro.IDbEngine.CheckUser(string email, long uid)
		{
			return CheckUser(email, uid);
		}

		/// <summary>
		/// Passes -1 as the id to exclude, so the count covers every row whose UserID is not -1.
		/// </summary>
		long FenneTro.IDbEngine.CheckUser(string email)
		{
			return CheckUser(email, -1);
		}

		/// <summary>
		/// An empty hashedpwd leaves Password unchanged, and any other value replaces it. The
		/// method returns uid whether or not a row matched, and -1 only after an error.
		/// </summary>
		long FenneTro.IDbEngine.UpdateUser(long uid, string email, string firstname, string lastname, string hashedpwd)
		{
			long ret = uid;
			// Unlike most methods this connection is not in a using block; the finally block
			// closes it.
			SqlConnection conn = new SqlConnection();
			string sCmd;
			if (hashedpwd != string.Empty)
				sCmd = "	UPDATE UserTable SET FirstName = '"+ firstname.Replace("'", "''") + 
				"',LastName = '" + lastname.Replace("'", "''") + 
				"',Email = '" + email.Replace("'", "''") + 
				"',Password = '" + hashedpwd.Replace("'", "''") + 
				"' WHERE UserID = " + uid.ToString();
			else
				sCmd = "	UPDATE UserTable SET FirstName = '"+ firstname.Replace("'", "''") + 
					"',LastName = '" + lastname.Replace("'", "''") + 
					"',Email = '" + email.Replace("'", "''") + 
					"' WHERE UserID = " + uid.ToString();
			conn.ConnectionString = sConnection;

			try
			{
				conn.Open();
				using (SqlCommand cmd1 = new SqlCommand(sUsingCmd, conn))
				{
					cmd1.ExecuteNonQuery();
				}
				using (SqlCommand cmd = new SqlCommand(sCmd, conn))
				{
					cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				FormMain.ErrorMessage("MSSQLEngine.UpdateUser", ex.Message);
				return -1;
			}
			finally
			{
				conn.Close();
			}
			return ret;
		}

		/// <summary>
		/// The database is dropped before the UserTable row is deleted. If EnumDatabases finds no
		/// matching database, or fails and returns -1, no DROP is sent but the row is still
		/// deleted. Returns uid on success and -1 after an error.
		/// </summary>
		long FenneTro.IDbEngine.DropUser(long uid)
		{
			long ret = uid;
			long result = -1;
			ArrayList dList = new ArrayList();
			string sDbName = sPicture + ret.ToString();
			string sDrop = "";
			// The lookup runs before this method opens its connection; EnumDatabases leaves its
			// own connection closed.
			if (EnumDatabases(ref dList) > 0)
			{
				int iPos = 0, iFound = -1;
				foreach (DBase db in dList)
				{
					if (db.Database.ToLower() == sDbName.ToLower())
					{
						iFound = iPos;
						break;
					}
					iPos++;
				}
				if (iFound != -1)
					sDrop = "		DROP DATABASE " + sDbName;
			}
			string sCmd = "	DELETE FROM UserTable WHERE UserID = " + ret.ToString();
			SqlConnection conn = new SqlConnection();
			conn.ConnectionString = sConnection;
			try
			{
				// The DROP runs while this connection sits in the catalog database, not in the one
				// being dropped.
				conn.Open();
				using (SqlCommand cmd0 = new SqlCommand(sUsingCmd, conn))
				{
					cmd0.ExecuteNonQuery();
				}
				if (sDrop != "")
				{
					using (SqlCommand cmd2 = new SqlCommand(sDrop, conn))
					{
						cmd2.ExecuteNonQuery();
					}
				}
				using (SqlCommand cmd = new SqlCommand(sCmd, conn))
				{
					cmd.ExecuteNonQuery();
				}
				result = uid;
			}
			catch (Exception ex)
			{
				FormMain.ErrorMessage("MSSQLEngine.DropUser", ex.Message);
				result = -1;
			}
			finally
			{
				conn.Close();
			}
			return result;
		}

		/// <summary>
		/// Lists the databases that have a file whose name, without its folder, starts with the
		/// picture. For example, picture "psu" matches "D:\Data\psu42.mdf". The file name must be
		/// longer than the picture. Each database is entered with USE and read with sp_helpfile, so
		/// this connection ends up in the last database listed; one this login cannot enter is
		/// left out. Returns the number of matches, or -1 after an error, which callers testing
		/// &gt; 0 treat as none found.
		/// </summary>
		private int EnumDatabases(ref ArrayList RalvavanDb)
		{
			SqlConnection conn = new SqlConnection();
			
			// sp_databases returns one row per database, with the name in column 0. The names are
			// gathered first because the reader must be closed before other commands can run on
			// this connection.
			string s = "exec sp_databases";
			conn.ConnectionString = sConnection;
			ArrayList allDbs = new ArrayList();
			int iPicLength = sPicture.Length;
			RalvavanDb.Clear();
			try
			{
				conn.Open();
				using (SqlCommand cmd = new SqlCommand(s, conn))
				{
					SqlDataReader dr = cmd.ExecuteReader();
					while(dr.Read())
					{
						DBase db = new DBase();
						db.Database = dr.GetString(0);
						allDbs.Add(db);
					}
					dr.Close();
				}
				foreach (DBase db in allDbs)
				{
					// A closing bracket in a name is doubled so that the name stays inside the
					// brackets.
					using (SqlCommand cmd = new SqlCommand("use [" + db.Database.Replace("]", "]]") + "]", conn))
					{
						try
						{
							cmd.ExecuteNonQuery();
						}
						catch (SqlException)
						{
							// A database this login cannot enter holds no user's files here.
							continue;
						}
					}
					using(SqlCommand cmd3 = new SqlCommand("exec sp_helpfile", conn))
					{
						SqlDataReader dr2 = null;
						bool bIsUser = false;
						DBase userDb = null;
						dr2 = cmd3.ExecuteReader();
						while(dr2.Read())
						{
							// sp_helpfile columns by index: 2 is the physical file name, 4 the
							// size text, and 7 the usage ("data only" or "log only").
							string sFilename = dr2.GetString(2);
							string sDatasize = dr2.GetString(4);
							string sDataFileType = dr2.GetString(7);
							sFilename = sFilename.Trim();
							sDataFileType = sDataFileType.Trim();
							string sName = System.IO.Path.GetFileName(sFilename);
							// Only the file name without its folder is compared, and it is
							// compared with the case kept.
							if (sName.Length > iPicLength)
							{
								string sPrefix	= sName.Substring(0, iPicLength);
								if (sPrefix == sPicture)
								{
									// A DBase entry is created at the first matching file and
									// receives any further matching files of the same database.
									if (!bIsUser)
									{
										userDb = new DBase();
										userDb.Database = db.Database;
										bIsUser = true;
									}
									DBFile file = new DBFile();
									// Anything other than "data only" is recorded as a log file.
									file.IsLogfile = (sDataFileType == "data only")?false:true;
									file.FileName = sFilename;
									file.FileSize = 0;
									string delimStr = " ,.:";
									char [] delimiter = delimStr.ToCharArray();
									// The size text is split at space, comma, period or colon and
									// the first piece is parsed. "2048 KB" gives 2048, "1,024 KB"
									// gives 1, and text that cannot be parsed leaves 0.
									string [] splits = sDatasize.Split(delimiter);
									if (splits.Length > 0)
									{
										try
										{
											file.FileSize = Convert.ToInt64(splits[0]);
										}
										catch (Exception) 
										{
											file.FileSize = 0;
										}
									}
									userDb.Files.Add(file);
								}
							}
						}
						dr2.Close();
						// Databases with no matching file are left out of the result.
						if (bIsUser)
							RalvavanDb.Add(userDb);
					}
				}
				allDbs.Clear();
			}
			catch (Exception ex)
			{
				FormMain.ErrorMessage("MSSQLEngine.EnumDatabases", ex.Message);
				return -1;
			}
			finally
			{
				conn.Close();
			}
			return RalvavanDb.Count;
		}

		/// <summary>
		/// Fills Users with one DBUser per row, ordered by UserID; Email and the names stay unset
		/// when NULL. After an error the rows read so far stay in the list, and the return value
		/// counts them.
		/// </summary>
		int FenneTro.IDbEngine.EnumUsers(ref ArrayList Users)
		{
			SqlConnection conn = new SqlConnection();
			int iRet = 0;
			string sCmd = "SELECT UserID, Email, FirstName, LastName FROM UserTable with (nolock) order by UserID";
			conn.ConnectionString = sConnection;
			Users.Clear();
			try
			{
				conn.Open();
				using (SqlCommand cmd0 = new SqlCommand(sUsingCmd, conn))
				{
					cmd0.ExecuteNonQuery();
				}
				using (SqlCommand cmd = new SqlCommand(sCmd, conn))
				{
					SqlDataReader dr = cmd.ExecuteReader();
					while(dr.Read())
					{
						DBUser user = new DBUser();
						// GetInt64 requires UserID to be read as bigint; any other type throws,
						// and the error ends the loop.
						user.UserId = dr.GetInt64(0);
						if (!dr.IsDBNull(1))
							user.Email = dr.GetString(1);
						if (!dr.IsDBNull(2))
							user.FirstName = dr.GetString(2);
						if (!dr.IsDBNull(3))
							user.LastName = dr.GetString(3);
						Users.Add(user);
						iRet++;
					}
					dr.Close();
				}
			}
			catch (Exception ex)
			{
				FormMain.ErrorMessage("MSSQLEngine.EnumUsers", ex.Message);
			}
			finally
			{
				conn.Close();
			}
			return Users.Count;
		}

		/// <summary>
		/// Creates the Parameters table first when it is missing. Returns true only when a row
		/// named Hash exists; an error gives false.
		/// </summary>
		public bool isAdminPasswordSet()
		{
			TableParametersCheck();

			using(SqlConnection conn = new SqlConnection())
			{
				conn.ConnectionString = sConnection;
                try
                {
                    conn.Open();
                    using (SqlCommand cmd0 = new SqlCommand(sUsingCmd, conn))
                    {
                        cmd0.ExecuteNonQuery();
                    }
                    using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM Parameters WHERE [Name] = 'Hash'", conn))
                    {
                        string s = cmd.ExecuteScalar().ToString();
                        long cnt = Convert.ToInt64(s);
                        if (cnt > 0)
                            return true;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    FormMain.ErrorMessage("MSSQLEngine.isAdminPasswordSet", ex.Message);
                    return false;
                }
			}			
		}
		/// <summary>
		/// Inserts or updates two rows, Hash and Hint, each checked and written on its own with
		/// quotes doubled. The two writes share no transaction, so an error after the first leaves
		/// Hash written and Hint unchanged. Returns false after any error.
		/// </summary>
		private bool SetPassword(string hash, string hint)
		{
			TableParametersCheck();
			using(SqlConnection conn =  new SqlConnection())
			{
				conn.ConnectionString = sConnection;
				try
				{
					conn.Open();
					using (SqlCommand cmd0 = new SqlCommand(sUsingCmd, conn))
					{
						cmd0.ExecuteNonQuery();
					}
					using(SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM Parameters WHERE [Name] = 'Hash'", conn))
					{
						string s = cmd.ExecuteScalar().ToString();
						long cnt = Convert.ToInt64(s);
						string sCmd;
						if (cnt ==0)
							sCmd = "INSERT INTO Parameters ([Name], [Value]) VALUES('Hash', '" + hash.Replace("'", "''") + "')";
						else
							sCmd = "UPDATE Parameters SET [Value] = '" + hash.Replace("'", "''") + "' WHERE [Name] = 'Hash'";
						using(SqlCommand cmd1 = new SqlCommand(sCmd, conn))
						{
							cmd1.ExecuteNonQuery();
						}
					}
					using(SqlCommand cmd2 = new SqlCommand("SELECT COUNT(*) FROM Parameters WHERE [Name] = 'Hint'", conn))
					{
						string s = cmd2.ExecuteScalar().ToString();
						long cnt = Convert.ToInt64(s);
						string sCmd;
						if (cnt ==0)
							sCmd = "INSERT INTO Parameters ([Name], [Value]) VALUES('Hint', '" + hint.Replace("'", "''") + "')";
						else
							sCmd = "UPDATE Parameters SET [Value] = '" + hint.Replace("'", "''") + "' WHERE [Name] = 'Hint'";
						using (SqlCommand cmd3 = new SqlCommand(sCmd, conn))
						{
							cmd3.ExecuteNonQuery();
						}
					}
				}
				catch (Exception ex)
				{
					FormMain.ErrorMessage("MSSQLEngine.SetPassword", ex.Message);
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Returns the Value of the Parameters row with this name, "" when there is no row, when it
		/// is NULL, or after an error. It is called here only with the constants Hint and Hash, and
		/// the unique index on Name allows at most one row.
		/// </summary>
		private string GetPasswordPhrase(string what)
		{
			string sValue = "";
			TableParametersCheck();
			using(SqlConnection conn = new SqlConnection())
			{
				conn.ConnectionString = sConnection;
				try
				{
					conn.Open();
					using (SqlCommand cmd0 = new SqlCommand(sUsingCmd, conn))
					{
						cmd0.ExecuteNonQuery();
					}
					using (SqlCommand cmd = new SqlCommand("SELECT [Value] FROM Parameters WHERE [Name] = '" + what + "'", conn))
					{
						SqlDataReader dr = cmd.ExecuteReader();
						while(dr.Read())
						{
							if (!dr.IsDBNull(0)) 
								sValue = dr.GetString(0);
						}
						dr.Close();
					}
				}
				catch (Exception ex)
				{
					FormMain.ErrorMessage("MSSQLEngine.GetPasswordPhrase", ex.Message);
					sValue = "";
				}
			}
			return sValue;
		}

		string FenneTro.IDbEngine.GetPasswordHint()
		{
			return GetPasswordPhrase("Hint");
		}

		string FenneTro.IDbEngine.GetPassword()
		{
			return GetPasswordPhrase("Hash");
		}

		bool FenneTro.IDbEngine.SetPassword(string hash, string hint)
		{
			return SetPassword(hash, hint);
		}

		#endregion

		#region create parametes table

        /// <summary>
        /// Run by TableParametersCheck in batches split at GO lines. "GO\r\n" trims to "go", so the
        /// USE statement is sent as a batch of its own before CREATE TABLE. The unique index on
        /// Name keeps at most one row per parameter name, which GetPasswordPhrase and SetPassword
        /// rely on.
        /// </summary>
        public static string[] sCreationParameters = 
			{
				"USE [PCSecretary]", "GO\r\n",
				"CREATE TABLE Parameters",
				"(",
				"idParam int IDENTITY(1,1) NOT NULL,",
				"[Name] varchar(50) NOT NULL,",
				"[Value] varchar(50),",
				"CONSTRAINT PK_Parameters PRIMARY KEY CLUSTERED ",
				"(",
				"	 idParam ASC",
				" )",
				")",
				"GO",
				"CREATE UNIQUE NONCLUSTERED INDEX IX_Parameters1 ON Parameters",
				"(",
				"[Name] ASC",
				")",
				"GO",
				"GRANT SELECT, INSERT, UPDATE, DELETE ON [Parameters] TO public",
				"GO"
			};
		#endregion

		#region TableParametersCheck
		
		/// <summary>
		/// Looks for a user table named dbo.Parameters in sysobjects and runs sCreationParameters
		/// only when none is found. Returns true when the table was found or created, and false
		/// after any error. Unlike the script in CreateUser, a failing batch here ends the whole
		/// method.
		/// </summary>
		private  bool TableParametersCheck()
		{
			bool bRet = false;
			using(SqlConnection conn = new SqlConnection())
			{
				conn.ConnectionString = sConnection;
				try
				{
					conn.Open();
					using (SqlCommand cmd0 = new SqlCommand(sUsingCmd, conn))
					{
						cmd0.ExecuteNonQuery();
					}
					using (SqlCommand cmd = new SqlCommand("select count(*) from dbo.sysobjects where id = object_id(N'[dbo].[Parameters]') and OBJECTPROPERTY(id, N'IsUserTable') = 1", conn))
					{
						string s = cmd.ExecuteScalar().ToString();
						long cnt = Convert.ToInt64(s);
						if (cnt == 0)
						{
							string tmpcmd ="";
							foreach (string str in sCreationParameters)
							{
								if (str.ToLower().Trim() != "go")
								{
									tmpcmd += str + "\n";
								}
								else
								{
									using(SqlCommand cmd1 = new SqlCommand(tmpcmd, conn))
									{
										cmd1.ExecuteNonQuery();
									}
									tmpcmd = "";
								}
							}
						}
					}
					bRet = true;
				}
				catch (Exception ex)
				{
					FormMain.ErrorMessage("MSSQLEngine.TableParametersExists", ex.Message);
					bRet = false;
				}
			}
			return bRet;
		}

		#endregion

		#region GetDbPath
		/// <summary>
		/// Returns the folder of master's data file, taken from the physical file name up to
		/// "master.mdf". For example "C:\Data\master.mdf" gives "C:\Data\". No USE is run, since
		/// master is named in full.
		/// </summary>
		private string GetDbPath()
		{
			string sPath = "";
			string sCmd = " SELECT [fileid] "+
				",[groupid] "+
				",[size] "+
				",[maxsize] "+
				",[growth] "+
				",[status] "+
				",[perf] "+
				",[name] "+
				",[filename] "+
				",SUBSTRING([filename], 1, CHARINDEX(N'master.mdf', LOWER([filename])) - 1) path " +
				" FROM [master].[dbo].[sysfiles] WHERE lower(name)='master'";
			using(SqlConnection conn = new SqlConnection())
			{
				conn.ConnectionString = sConnection;
				try
				{
					conn.Open();
					using (SqlCommand cmd = new SqlCommand(sCmd, conn))
					{
						SqlDataReader dr = cmd.ExecuteReader();
						while(dr.Read())
						{
							// Column 9 is the computed path; only the first row is read.
							sPath = dr.GetString(9);
							break;
						}
						dr.Close();
					}
				}
				catch (Exception ex)
				{
					FormMain.ErrorMessage("MSSQLEngine.GetDbPath", ex.Message);
					sPath = "";
				}
				finally
				{
					conn.Close();
				}
			}
			return sPath;
		}
		#endregion
		/// <summary>
		/// Run first on most connections so that UserTable and Parameters resolve in the catalog
		/// database. In CreateUser it also decides where the new database's script runs, until the
		/// later USE moves the connection.
		/// </summary>
		static string sUsingCmd = "	USE PCSECRETARY	";
    }
}
