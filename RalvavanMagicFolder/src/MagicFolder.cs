/*
 * Stores a "magic folder" in a SQL Server database: a set of topics, each an ordered list of
 * space- or tab-separated keywords, plus file and web URIs linked to it. Callers add topics with
 * addTopic and URIs with AddUri, then call Save. Save saves every keyword and topic in one
 * transaction, looks for a folder linked to exactly these topics and creates one if none is found.
 * SaveUriToDatabase then links each queued URI to the folder id that Save set. Keyword and Topic
 * reach the shared SqlCommand and Logger through their parent chain back to MagicFolder. Rows of
 * every kind are tied together through GlobalID rows whose Type column holds a DBType or URI type
 * code, with Network rows linking one GlobalID to another.
 */
using Ralvavan.MagicFolder;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Data;

namespace Ralvavan.MagicFolder
{

	/// <summary>
	/// Holds one path waiting to be saved, with a title and a type code chosen by whether
	/// System.Uri sees the path as a file URI.
	/// </summary>
	public class MagicFolderUri
	{
		#region Constants
		/// <summary>
		/// These codes are written to GlobalID.Type for saved URIs; MagicFolder.FileType must hold
		/// the same value, because SaveUriToDatabase compares against that copy to choose FileTable
		/// or WebPage.
		/// </summary>
		public const string FileType = "6";
		public const string WebType = "7";
		#endregion


		#region Members
		private string path_;
		private string title_;
		private string type_;
		#endregion

		#region Properties
		public string Path
		{
			get { return path_; }
		}

		public string Title
		{
			get { return title_; }
		}
		
		public string Type
		{
			get { return type_; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// new Uri throws on a relative or malformed path, so the object is never built for such
		/// input. For C:\docs\a.txt, IsFile is true, so the title becomes a.txt and the type
		/// FileType.
		/// </summary>
		public MagicFolderUri(string path)
		{
			path_ = path;
			Uri uri = new Uri(path);

			FileInfo info = ((uri.IsFile)? new FileInfo(path) : null);
			
			// FileInfo is built only for file URIs, whose title is its Name. Web URIs always get
			// the title "[Untitled]".
			title_ = ((uri.IsFile)? info.Name : "[Untitled]" );

			type_ = ((uri.IsFile)? FileType : WebType);
			// (File(6) or Web) (7)



		}
		/// <summary>
		/// Keeps the caller's title as given; the Uri is built only to pick the type code, and it
		/// throws on bad input like the other constructor.
		/// </summary>
		public MagicFolderUri(string path, string title) : base()
		{
			path_ = path;
			title_ = title;

			Uri uri = new Uri(path);

			// (File(6) or Web) (7)
			type_ = ((uri.IsFile)? FileType : WebType);

		}
		#endregion

	}
	
	/// <summary>
	/// One word of a topic; its ID is set only by a successful Save and is the KeywordID later
	/// written to KeyString rows.
	/// </summary>
	class Keyword
	{
	
		#region Members
		string value_;
		string id_;
		Topic parentTopic_;
		#endregion

		#region Properties
		public string Value
		{
			get { return value_; }
		}
		public string ID
		{
			get { return id_; }
		}

		/// <summary>
		/// The logger and command both come from the parent topic, which gets them from its
		/// MagicFolder; with no parent both are null.
		/// </summary>
		Logger Logger
		{
			get
			{
				if (parentTopic_ != null)
					return parentTopic_.Logger;
				return null;
			}
		}

		SqlCommand DBCommand
		{
			get 
			{
				if (parentTopic_ != null)
					return parentTopic_.DBCommand;
				return null;
			}
		}

		#endregion
		#region Constructors
		public Keyword(string strValue) : this(strValue, null) {}
		public Keyword(string strValue, Topic parentTopic)
		{
			parentTopic_ = parentTopic;

			value_ = strValue;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Returns the existing KeywordID for this word or inserts it and returns the new identity,
		/// so each distinct word has one row. Does nothing when no command is reachable, and runs
		/// on the shared command, so it joins whatever transaction that command carries.
		/// </summary>
		public void Save()
		{
			if(DBCommand == null)
				return;
			StringBuilder sbSql = new StringBuilder();
			sbSql.Append("	IF EXISTS(SELECT 1 FROM Keyword WHERE Keyword.Keyword=@pKeyword)");
			sbSql.Append("	BEGIN	");
			sbSql.Append("		Select Top 1 Keyword.KeywordID FROM Keyword	WHERE Keyword.Keyword=@pKeyword");
			sbSql.Append("	END");
			sbSql.Append("	ELSE");
			sbSql.Append("	BEGIN");
			sbSql.Append("		INSERT INTO Keyword(Keyword) VALUES (@pKeyword) select SCOPE_IDENTITY()");
			sbSql.Append("	END");

			try
			{
				DBCommand.CommandText = sbSql.ToString();
				SqlParameter sPram1 = DBCommand.Parameters.Add("@pKeyword", SqlDbType.NVarChar, 255);
				sPram1.Direction = ParameterDirection.Input;
				sPram1.Value = value_;

				// ExecuteScalar returns the single value selected by whichever branch ran, and
				// ToString turns it into the text form that KeywordCollection.ToString embeds.
				id_ = DBCommand.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				// A failed save leaves ID null, logs the message and rethrows to Topic.Save.
				id_ = null;
				if(Logger != null)
					Logger.Write("Keyword.Save():" + "\t" + ex.Message);
				throw ex;
			}
			finally
			{
				// The same SqlCommand is reused by the next keyword and the topic query, so its
				// parameters are cleared even on failure and the next step starts with an empty
				// list.
				DBCommand.Parameters.Clear();
			}
		}
		#endregion

	}

	/// <summary>
	/// Ordered keyword list; order matters because position i+1 is stored as Seq for each keyword.
	/// </summary>
	class KeywordCollection : CollectionBase
	{
		#region Properties
		public Keyword this[int index]
		{
			get { return ((Keyword) List[index]); }
		}
		#endregion
		#region Methods
		public int Add(Keyword value)
		{
			// Null entries are not stored and are reported with -1 instead of a list index.
			return ((value != null)? List.Add(value) : -1); 
		}

		/// <summary>
		/// Builds an SQL IN list of 'KeywordID-position' strings matching the KeyString expression
		/// in Topic.Save. For IDs 12 and 40 it gives ('12-1','40-2'); an empty list gives (NULL).
		/// Each keyword must already be saved so its ID is set.
		/// </summary>
		public override string ToString()
		{
			string strList = "(NULL)";
			if(Count > 0)
			{
				int i;
				StringBuilder sbList = new StringBuilder("(");
				for(i = 0; i < Count; i++)
					sbList.AppendFormat( (i == 0)? "'{0}-{1}'" : ",'{0}-{1}'", 
											((Keyword)List[i]).ID, 
											(i + 1).ToString());
				sbList.Append(")");
				strList = sbList.ToString();
			}

			return strList; 
		}
		#endregion

	}

	/// <summary>
	/// A phrase stored as an ordered set of keywords, identified in the database by a GlobalID row
	/// of type DBType plus one KeyString row per word and position.
	/// </summary>
	class Topic
	{
		#region Constants
		public const string DBType = "3";
		#endregion
		#region Members
		KeywordCollection keywords_; //We use a set an array of keywords to uniquely identify and match a Topic from the database
		string id_;
		MagicFolder parentMagicFoler_;
		#endregion

		#region Properties
		public KeywordCollection Keywords
		{
			get 
			{
				return keywords_; 
			}
		}

		/// <summary>
		/// Rejoins the words with single spaces, so "red  car" and "red\tcar" both give "red car";
		/// MagicFolder uses this as the dictionary key, so such inputs collapse into one topic.
		/// </summary>
		public string Value
		{
			get
			{
				StringBuilder sbValue = new StringBuilder();
				for(int i = 0; i < keywords_.Count; i++)
					sbValue.AppendFormat((i == 0)? "{0}" : " {0}", keywords_[i].Value);
				return sbValue.ToString(); 
			}
		}

		/// <summary>
		/// The hash follows the normalized text, the same value topics are keyed by.
		/// </summary>
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public string ID
		{
			get
			{
				return id_; 
			}
		}

		public SqlCommand DBCommand
		{
			get 
			{
				if (parentMagicFoler_ != null)
					return parentMagicFoler_.DBCommand;
				return null;
			}
		}

		public Logger Logger
		{
			get
			{
				if (parentMagicFoler_ != null)
					return parentMagicFoler_.Logger;
				return null;
			}
		}
		#endregion
		#region Constructors
		public Topic(string strTopic) : this(strTopic, null) {}
		/// <summary>
		/// Splits on spaces and tabs only; Split leaves empty strings between repeated separators,
		/// and the loop skips them.
		/// </summary>
		public Topic(string strTopic, MagicFolder parent) 
		{
			parentMagicFoler_ = parent;

			// If the topic text is null or empty, keywords_ stays null, and Value, Save and
			// ToString then throw on it; addTopic adds no such topic.
			if(strTopic != null && strTopic != "")
			{
				string strSeperators = " \t";
				char[] cSeperators = strSeperators.ToCharArray();
				string[] words = strTopic.Split(cSeperators);
				keywords_ = new KeywordCollection();
				for(int i = 0; i < words.Length; i++)
				{
					string word = words[i];
					if(word != null && word != "")
						keywords_.Add(new Keyword(word, this));
				}
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Saves every keyword first, because the lookup needs their IDs, then finds a topic whose
		/// KeyString rows match exactly these keyword-position pairs or creates a new GlobalID, and
		/// finally adds any KeyString rows not yet present.
		/// </summary>
		public void Save()
		{
			if(DBCommand == null)
				return;
			try
			{
				foreach(Keyword kw in keywords_)
					kw.Save();

				StringBuilder sbSql = new StringBuilder();
				// The inner query keeps GlobalIDs that have a row for every pair; the outer query
				// then keeps only those whose total KeyString row count equals the word count. So
				// for "red car" (count 2) a stored "red car big" with 3 rows is not matched.
				sbSql.Append("	SELECT	@existingTopicID=GlobalID");
				sbSql.Append("	FROM	dbo.KeyString");
				sbSql.Append("	WHERE GlobalID IN");
				sbSql.Append("	(");
				sbSql.Append("		SELECT	GlobalID");
				sbSql.Append("		FROM	dbo.Keystring");
				sbSql.AppendFormat("			WHERE	(CAST(KeywordID AS NVARCHAR(25)) + '-' + CAST(seq AS NVARCHAR(25))) IN {0}", keywords_.ToString());
				sbSql.AppendFormat("			GROUP BY GlobalID having count(GlobalID) ={0}", keywords_.Count);
				sbSql.Append("	)");
				sbSql.AppendFormat("	GROUP BY GlobalID having count(GlobalID)={0}", keywords_.Count);
				// If nothing matched, @existingTopicID stays NULL and a new GlobalID of DBType is
				// inserted; either branch returns the one scalar that becomes ID.
				sbSql.Append("	IF(@existingTopicID IS NULL)");
				sbSql.Append("	BEGIN");
				sbSql.Append("		INSERT INTO GlobalID(Type, LastAccess) VALUES(@pType, GETDATE()) SELECT SCOPE_IDENTITY()");
				sbSql.Append("	END");
				sbSql.Append("	ELSE");
				sbSql.Append("	BEGIN");
				sbSql.Append("		SELECT @existingTopicID");
				sbSql.Append("	END");

				DBCommand.CommandText = sbSql.ToString();
				SqlParameter sPram1;

				// Declared Output so the batch has a variable to assign; the result is read
				// through ExecuteScalar, not from this parameter.
				sPram1 = DBCommand.Parameters.Add("@existingTopicID", SqlDbType.BigInt);
				sPram1.Direction = ParameterDirection.Output;

				sPram1 = DBCommand.Parameters.Add("@pType", SqlDbType.TinyInt);
				sPram1.Direction = ParameterDirection.Input;
				sPram1.Value = DBType;

				id_ = DBCommand.ExecuteScalar().ToString();
				// The IF NOT EXISTS guard makes re-saving a matched topic insert nothing, while a
				// new topic gets one row per word.
				DBCommand.CommandText = 	"	IF NOT EXISTS(SELECT 1 FROM KeyString WHERE GlobalID=@pGlobalID AND " + 
					" KeywordID=@pKeywordID AND Seq=@pSeq)" +
					"		INSERT INTO Keystring(GlobalID, KeywordID, Seq) VALUES (@pGlobalID, @pKeywordID, @pSeq)";


				sPram1 = DBCommand.Parameters.Add("@pGlobalID", SqlDbType.BigInt);
				sPram1.Direction = ParameterDirection.Input;

				sPram1 = DBCommand.Parameters.Add("@pKeywordID", SqlDbType.BigInt);
				sPram1.Direction = ParameterDirection.Input;

				sPram1 = DBCommand.Parameters.Add("@pSeq", SqlDbType.BigInt);
				sPram1.Direction = ParameterDirection.Input;

				int i;
				for(i = 0; i < keywords_.Count; i++)
				{
					DBCommand.Parameters["@pGlobalID"].Value = id_;
					DBCommand.Parameters["@pKeywordID"].Value = keywords_[i].ID;
					// Seq is the 1-based position, the same number KeywordCollection.ToString
					// places after the dash.
					DBCommand.Parameters["@pSeq"].Value = (i + 1).ToString();
					DBCommand.ExecuteNonQuery();

				}


			}
			catch(Exception ex)
			{
				// On failure ID becomes null and the exception reaches MagicFolder.Save, which
				// rolls the transaction back.
				id_ = null;
				if(Logger != null)
					Logger.Write("Topic.Save():" + "\t" + ex.Message);
				throw ex;
			}
			finally
			{
				DBCommand.Parameters.Clear();
			}
		}
		#endregion

	}


	/// <summary>
	/// A folder defined by its set of topics; Save resolves or creates its GlobalID, and
	/// SaveUriToDatabase links the queued URIs to that id.
	/// </summary>
	public class MagicFolder // must inherit from SubDirectory
	{
		#region Constants
		/// <summary>
		/// DBType is the GlobalID.Type of folder rows; FileType must equal MagicFolderUri.FileType.
		/// </summary>
		public const string DBType = "4";
		public const string FileType = "6";
		#endregion
		#region Members
		TopicDictionary topics_;
		string id_;
		ArrayList uris_; // of type MagicFolderUri. This array list is not connected to the database, it is used when new uri's are added. 
		
		string dbConnectionString_;
		Logger log_;
		SqlCommand dbCommand_; //temporary object that lasts from Save to SaveUriToDatabase.
		#endregion

		#region Properties
		public string ID
		{
			get { return id_; }
		}

		public SqlCommand DBCommand
		{
			get { return dbCommand_; }
		}

		public Logger Logger
		{
			get { return log_; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Nothing is opened here; each save opens its own connection from the stored string.
		/// </summary>
		public MagicFolder(string connectionString, Logger logger) : base() 
		{
			dbConnectionString_ = connectionString;
			log_ = logger;
		}
		#endregion

		#region Methods
		public void addTopic(string strTopic)
		{
			// A topic without words (null, "" or only blanks) has nothing to be matched on, so it
			// is not added.
			if(strTopic == null || strTopic.Trim(' ', '\t') == "")
				return;
			// The dictionary is created on first use, and Save reads topics_.Keys, so at least one
			// topic must be added before Save.
			if(topics_ == null)
				topics_ = new TopicDictionary();
			Topic topic = new Topic(strTopic, this);
			// Keyed by the normalized Value, and TopicDictionary.Add ignores a key it already
			// holds, so adding "a b" twice keeps the first Topic object.
			topics_.Add(topic.Value, topic);
		}

		#region SaveToDB
		/// <summary>
		/// Inserts a GlobalID row of type DBType for the folder, then a Network row from the folder
		/// to each topic and one to itself, skipping rows already present. Needs Save to have set
		/// the command and saved every topic so each topic ID is set.
		/// </summary>
		private void CreateMagicFolderInDatabase()
		{
			try
			{
				// insert magic folder reference in GlobalID
				DBCommand.CommandText = "INSERT INTO GlobalID(Type, LastAccess) VALUES(@pType, GETDATE()) SELECT SCOPE_IDENTITY()";
				SqlParameter sPram = DBCommand.Parameters.Add("@pType", SqlDbType.TinyInt);
				sPram.Direction = ParameterDirection.Input;
				sPram.Value = DBType;
				id_ = DBCommand.ExecuteScalar().ToString();

				// insert the Network list for each topic
				DBCommand.CommandText = 
					"	IF NOT EXISTS(SELECT 1 FROM Network WHERE FromGlobalID=@pFromglobalID AND ToGlobalID=@pToGlobalID)" +
					"	BEGIN" +
					"		INSERT INTO Network(FromGlobalID, ToGlobalID) VALUES (@pFromGlobalID, @pToglobalID)" +
					"	END";

				sPram = DBCommand.Parameters.Add("@pFromGlobalID", SqlDbType.BigInt);
				sPram.Direction = ParameterDirection.Input;


				sPram = DBCommand.Parameters.Add("@pToGlobalID", SqlDbType.BigInt);
				sPram.Direction = ParameterDirection.Input;

				foreach(string strKey in topics_.Keys)
				{
					DBCommand.Parameters["@pFromGlobalID"].Value = id_;
					DBCommand.Parameters["@pToGlobalID"].Value = topics_[strKey].ID;
					DBCommand.ExecuteNonQuery();
				}
					// connect the Magic Folder back to itself
				DBCommand.Parameters["@pFromGlobalID"].Value = id_;
				DBCommand.Parameters["@pToGlobalID"].Value = id_;
				DBCommand.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				if(Logger != null)
					Logger.Write("MagicFolder.CreateMagicFolderInDatabase():" + "\t" + ex.Message);
				throw ex;
			}
			finally
			{
				DBCommand.Parameters.Clear();
			}
		}

		/// <summary>
		/// Saves all topics and the folder lookup in one transaction on the shared command, then
		/// commits. On any error it sets ID to null, logs and rolls back without rethrowing, so
		/// callers see failure only as a null ID.
		/// </summary>
		public void Save()
		{
			// Placeholder text; each step replaces CommandText before it runs.
			string strSQL = "SELECT 1";

			object resultFolder = null;
			// Open the sql connection now since only data is logged if an error occurs.
			SqlConnection connection = new SqlConnection(dbConnectionString_);
			connection.Open();
			dbCommand_ = new SqlCommand(strSQL, connection);

			SqlTransaction tran = connection.BeginTransaction();
			DBCommand.Transaction = tran;
			try
			{
				foreach(string strKey in topics_.Keys)
				{
					Topic curTopic = topics_[strKey];
					curTopic.Save();
				}

				StringBuilder sbSql = new StringBuilder();

				// The inner query finds folders linked to every one of these topics, counting only
				// links to topic-type GlobalIDs; the outer query keeps those whose total topic
				// links equal the topic count. With topics 10 and 11, a folder linked to 10, 11
				// and 12 has three topic links and is skipped. The self link points to a
				// folder-type row, so it is not counted.
				sbSql.Append("	SELECT	FromGlobalID");
				sbSql.Append("	FROM	dbo.Network INNER JOIN dbo.GlobalID ON Network.ToGlobalID=GlobalID.GlobalID");
				sbSql.Append("	WHERE FromGlobalID IN");
				sbSql.Append("	(");
				sbSql.Append("		SELECT	FromGlobalID");
				sbSql.Append("		FROM	dbo.Network INNER JOIN dbo.GlobalID ON Network.ToGlobalID=GlobalID.GlobalID");
				sbSql.AppendFormat("		WHERE	ToGlobalID IN {0} AND GlobalID.Type={1}", topics_.ToString(), Topic.DBType);
				sbSql.AppendFormat("		GROUP BY FromGlobalID having count(FromGlobalID)={0}", topics_.Count);
				sbSql.Append("	)");
				sbSql.AppendFormat("	AND GlobalID.TYPE={0}", Topic.DBType);
				sbSql.AppendFormat("	GROUP BY FromGlobalID having count(FromGlobalID) ={0}", topics_.Count);

				DBCommand.CommandText = sbSql.ToString();
				resultFolder = DBCommand.ExecuteScalar();

				if(resultFolder == null)
				{
					// No folder has exactly these topics, so a new folder is created inside the
					// same transaction. Errors inside CreateMagicFolderInDatabase are logged and
					// rethrown, so the partial write is rolled back below instead of committed.
					CreateMagicFolderInDatabase();
				}
				else
				{
					// ExecuteScalar gives the first matching folder's id, which is reused instead
					// of creating a new folder.
					id_ = resultFolder.ToString();
				}
				tran.Commit();
			}
			catch(Exception ex)
			{
				id_ = null;
				if(Logger != null)
					Logger.Write("MagicFolder.Save()\t:" + ex.Message);
				try
				{
					tran.Rollback();
				}
				catch (SqlException excp)
				{
					if(Logger != null)
					{
						Logger.Write("MagicFolder.Save()\t: RollBack operation failed");
						Logger.Write("MagicFolder.Save()\t:" + excp.Message);
					}
				}

			}
			finally
			{
				// Runs on every path, so the connection is closed whether the transaction
				// committed or rolled back.
				if(connection != null && connection.State != ConnectionState.Closed)
					connection.Close();
				if(id_ == null && Logger != null)
					Logger.Write("Magic Folder " + id_ + " Failed.");
				
			}
		}
		#endregion

		/// <summary>
		/// For each queued URI, finds or inserts its row in FileTable or WebPage, finds or inserts
		/// a GlobalID for that local id and type, and adds a Network link from this folder's ID.
		/// Each URI has its own transaction, so one failure is logged and rolled back while the
		/// rest still save. The queue is not cleared, so another call runs the same URIs again and
		/// the find-or-insert steps reuse their rows.
		/// </summary>
		public void SaveUriToDatabase()
		{
			if(uris_ == null)
				return;

			// prepare the various sql queries
			StringBuilder sbAddFileSql = new StringBuilder();
			sbAddFileSql.Append("	IF EXISTS(SELECT 1 FROM FileTable WHERE Path=@pPath)");
			sbAddFileSql.Append("	BEGIN	");
			sbAddFileSql.Append("		Select Top 1 LocalID FROM FileTable	WHERE Path=@pPath");
			sbAddFileSql.Append("	END");
			sbAddFileSql.Append("	ELSE");
			sbAddFileSql.Append("	BEGIN");
			sbAddFileSql.Append("		INSERT INTO FileTable(Path, Description, LastAccess) VALUES (@pPath, @pdescription, GETDATE()) select SCOPE_IDENTITY()");
			sbAddFileSql.Append("	END");


			StringBuilder sbAddWebSql = new StringBuilder();
			sbAddWebSql.Append("	IF EXISTS(SELECT 1 FROM WebPage WHERE URL=@pPath)");
			sbAddWebSql.Append("	BEGIN	");
			sbAddWebSql.Append("		Select Top 1 LocalID FROM WebPage	WHERE URL=@pPath");
			sbAddWebSql.Append("	END");
			sbAddWebSql.Append("	ELSE");
			sbAddWebSql.Append("	BEGIN");
			sbAddWebSql.Append("		INSERT INTO WebPage(URL, TITLE, LastAccess) VALUES (@pPath, @pdescription, GETDATE()) select SCOPE_IDENTITY()");
			sbAddWebSql.Append("	END");

			StringBuilder sbAddGlobalIdSql = new StringBuilder();
			sbAddGlobalIdSql.Append("	IF EXISTS(SELECT 1 FROM GlobalID WHERE LocalID=@pLocalID AND Type=@pType)");
			sbAddGlobalIdSql.Append("	BEGIN	");
			sbAddGlobalIdSql.Append("		Select Top 1 GlobalID FROM GlobalID WHERE LocalID=@pLocalID AND Type=@pType");
			sbAddGlobalIdSql.Append("	END");
			sbAddGlobalIdSql.Append("	ELSE");
			sbAddGlobalIdSql.Append("	BEGIN");
			sbAddGlobalIdSql.Append("		INSERT INTO GlobalID(LocalID, Type, LastAccess) VALUES (@pLocalID, @pType, GETDATE()) select SCOPE_IDENTITY()");
			sbAddGlobalIdSql.Append("	END");

			StringBuilder sbAddNetworkSql = new StringBuilder();
			sbAddNetworkSql.Append("	IF NOT EXISTS(SELECT 1 FROM Network WHERE FromGlobalID=@pFromGlobalID AND  ToGlobalID=@pToglobalID)");
			sbAddNetworkSql.Append("	BEGIN");
			sbAddNetworkSql.Append("		INSERT INTO Network(FromGlobalID, ToGlobalID) VALUES (@pFromGlobalID, @pToglobalID)");
			sbAddNetworkSql.Append("	END");

			string strLocalID;
			string strGlobalID;

			SqlConnection connection = new SqlConnection(dbConnectionString_);
			connection.Open();

			dbCommand_ = connection.CreateCommand();
			DBCommand.Connection = connection;


			//prepare common SqlParameters
			SqlParameter sqlParam;
			// All six parameters are added once and kept for all three batches; each step resets
			// every value so nothing from the previous step or URI carries over.
			sqlParam = dbCommand_.Parameters.Add("@pPath", SqlDbType.NVarChar, 1000);
			sqlParam.Direction = ParameterDirection.Input;
			
			sqlParam = DBCommand.Parameters.Add("@pDescription", SqlDbType.NVarChar, 1000);
			sqlParam.Direction = ParameterDirection.Input;

			sqlParam = DBCommand.Parameters.Add("@pType", SqlDbType.TinyInt);
			sqlParam.Direction = ParameterDirection.Input;

			sqlParam = DBCommand.Parameters.Add("@pLocalID", SqlDbType.BigInt);
			sqlParam.Direction = ParameterDirection.Input;

			sqlParam = DBCommand.Parameters.Add("@pFromGlobalID", SqlDbType.BigInt);
			sqlParam.Direction = ParameterDirection.Input;

			sqlParam = DBCommand.Parameters.Add("@pToGlobalID", SqlDbType.BigInt);
			sqlParam.Direction = ParameterDirection.InputOutput;

			// Save each uri 
			foreach(MagicFolderUri curUri in uris_)
			{
				SqlTransaction tran = connection.BeginTransaction();
				DBCommand.Transaction = tran;
				try
				{
					// Add the uri to the appropriate table	
					DBCommand.CommandText = (curUri.Type == FileType)? sbAddFileSql.ToString() : sbAddWebSql.ToString();
					DBCommand.Parameters["@pPath"].Value = curUri.Path;
					DBCommand.Parameters["@pDescription"].Value = curUri.Title;
					DBCommand.Parameters["@pType"].Value = curUri.Type;
					DBCommand.Parameters["@pLocalID"].Value = "0";
					DBCommand.Parameters["@pFromGlobalID"].Value = "0";
					DBCommand.Parameters["@pToGlobalID"].Value = "0";

					// The LocalID comes from whichever table was chosen, so GlobalID rows are
					// matched on LocalID and Type together.
					strLocalID = DBCommand.ExecuteScalar().ToString();

					// Add an entry in the globalID table
					DBCommand.CommandText = sbAddGlobalIdSql.ToString();
					DBCommand.Parameters["@pLocalID"].Value = strLocalID;
					DBCommand.Parameters["@pType"].Value = curUri.Type;
					DBCommand.Parameters["@pPath"].Value = curUri.Path;
					DBCommand.Parameters["@pDescription"].Value = curUri.Title;
					DBCommand.Parameters["@pFromGlobalID"].Value = "0";
					DBCommand.Parameters["@pToGlobalID"].Value = "0";

					strGlobalID = DBCommand.ExecuteScalar().ToString();

					// Connect the uri to the magic folder in the netork table.
					// This assumes the Magic Folder Topic has already been saved.
					DBCommand.CommandText = sbAddNetworkSql.ToString();
					// id_ is the folder id left by Save, which must have run before this method.
					DBCommand.Parameters["@pFromGlobalID"].Value = id_;
					DBCommand.Parameters["@pToGlobalID"].Value = strGlobalID;
					DBCommand.Parameters["@pPath"].Value = curUri.Path;
					DBCommand.Parameters["@pDescription"].Value = curUri.Title;
					DBCommand.Parameters["@pType"].Value = curUri.Type;
					DBCommand.Parameters["@pLocalID"].Value = "0";

					DBCommand.ExecuteNonQuery();

					tran.Commit();
				}
				catch(Exception ex)
				{
					if(Logger != null)
					{
						Logger.Write("MagicFolder.SaveUriToDatabase():" + "\t" + ex.Message);
						Logger.Write("Failed To Save URI: " + curUri.Path);
					}
					try
					{
						tran.Rollback();
					}
					catch(SqlException excp)
					{
						if(Logger != null)
						{
							Logger.Write("MagicFolder.SaveUriToDatabase():" + "\t" + excp.Message);
							Logger.Write("Failed To roll back database changes.");
						}

					}

				}
			}

			// Errors for each URI are caught inside the loop, so this is reached once every URI
			// has been tried.
			connection.Close();
		
		}
		
		/// <summary>
		/// Only queues the URI; nothing is written until SaveUriToDatabase. If the MagicFolderUri
		/// constructor throws, nothing is queued.
		/// </summary>
		public void AddUri(string path)
		{
			if(uris_ == null)
				uris_ = new ArrayList();
			uris_.Add(new MagicFolderUri(path));
		}

		public void AddUri(string path, string title)
		{
			if(uris_ == null)
				uris_ = new ArrayList();
			uris_.Add(new MagicFolderUri(path,title));
		}

		#endregion

	}


	/// <summary>
	/// Writes lines to a file opened at construction; StreamWriter buffers them, so they may not
	/// reach the file until Close.
	/// </summary>
	public class Logger
	{
		#region Members
		System.IO.StreamWriter log_;
		#endregion
		#region Constructors
		public Logger(string filePath)
		{
			log_ = new System.IO.StreamWriter(filePath);
		}
		#endregion
		#region Methods
		public void Write(string logMessage)
		{
			log_.WriteLine(logMessage);
		}
		
		public void Close()
		{
			log_.Close();
		}
		#endregion

	}





	/// <summary>
	/// String-keyed map of topics; the On* overrides reject keys that are not strings and values
	/// whose type is not exactly Topic, so a subclass of Topic is refused too.
	/// </summary>
	class TopicDictionary : DictionaryBase
	{
		public Topic this[string key]
		{
			get { return ( (Topic)Dictionary[key] );	}
			set { Dictionary[key] = value;	}
		}

		public ICollection Keys
		{
			get { return (Dictionary.Keys); }
		}

		public ICollection Values
		{
			get { return (Dictionary.Values); }
		}

		public void Add(string key, Topic value)
		{
			if(!Contains(key)) // dictionary will do this but topic wont change to next call will fail so check first.
				Dictionary.Add(key, value);
		}

		public bool Contains(string key)
		{
			return (Dictionary.Contains(key));
		}

		public void Remove(string key)
		{
			Dictionary.Remove(key);
		}

		protected override void OnInsert(object key, object value)
		{
			if(key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.","key");
			if(value.GetType() != System.Type.GetType("Ralvavan.MagicFolder.Topic"))
				throw new ArgumentException("value must be of type Topic.","value");
		}

		protected override void OnRemove(object key, object value)
		{
			if(key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.","key");

		}

		protected override void OnSet(object key, object oldValue, object newValue)
		{
			if(key.GetType() != System.Type.GetType("System.String"))
				throw new ArgumentException("key must be of type String.","key");
			if(newValue.GetType() != typeof(Topic))
				throw new ArgumentException("newValue must be of type Topic.","newValue");
		}

		protected override void OnValidate(object key, object value)
		{
			if(key.GetType() != typeof(string))
				throw new ArgumentException("key must be of type String.","key");
			if(value.GetType() != typeof(Topic))
				throw new ArgumentException("value must be of type Topic.","value");
		}

		/// <summary>
		/// Builds a numeric IN list of topic GlobalIDs for MagicFolder.Save, such as (10,11), so
		/// every topic must already be saved. Order follows Keys, which does not matter inside IN;
		/// an empty dictionary gives (NULL).
		/// </summary>
		public override string ToString()
		{
			string strList = "(NULL)";
			if(Count > 0)
			{
				int i = 0;
				StringBuilder sbList = new StringBuilder("(");
				foreach(string key in Keys)
				{
					sbList.AppendFormat((i == 0)? "{0}" : ",{0}", 
											((Topic)Dictionary[key]).ID);
					i++;
				}
				sbList.Append(")");
				strList = sbList.ToString();

			}

			return strList; 
		}

	} //End TopicDictionary Class
} //End MagicFolder Name Space
