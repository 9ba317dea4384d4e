/*
 * Turns a space- or tab-separated string into an ordered keyword list and maps that exact sequence
 * to one GlobalID in the database. The string constructor must split first, because GetID builds
 * its query from keywords_. It then either reuses a matching GlobalID and stamps its LastAccess,
 * or calls Save, which inserts a new GlobalID row plus one KeyString row per keyword. Each query
 * opens its own connection, closes it in finally and rethrows any exception it caught.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Configuration;

namespace CyraRix
{
	public class Keystring
	{

		public const string Type="3";

		/// <summary>
		/// Keywords in input order. Position i (1-based) becomes Seq in KeyString and the "-i"
		/// suffix in GetID, so order is part of a keystring's identity.
		/// </summary>
		protected ArrayList keywords_;
		protected string value_;
		protected string globalID_;
		protected string dbConnectionString_;

		public string GlobalID {
			get {
				return globalID_;
			}
		}

        public string Value {
            get {
                return value_;
            }
        }

        protected string tmpConnectionString_ = "Persist Security Info=False;Integrated Security=SSPI;database=%userdb%;server=(local);Connect Timeout=30";

		/// <summary>
		/// Constructor
		/// </summary>
		public Keystring() {
			// Sets only the connection string, so keywords_, value_ and globalID_ stay null.
			dbConnectionString_ = GetConnectionString();	
		}

		public Keystring(string str) {
			SplitString(str);
			
			dbConnectionString_ = GetConnectionString();
			string tmpGlobalID = GetID();
			if(0 < tmpGlobalID.Length) {
				globalID_ = tmpGlobalID;
				UpdateAccessTime();
			} else 
				Save();
		}

		protected String GetConnectionString() {
            string prefix = ConfigurationSettings.AppSettings["DBPrefix"];
            // With DBPrefix "Cy" the database becomes Cy0. If the setting is absent, null + "0"
            // gives "0".
            return tmpConnectionString_.Replace("%userdb%", prefix + "0");
		}

		protected void UpdateAccessTime() {
			string sqlCommand = @"
	UPDATE GlobalID Set LastAccess=GETDATE() WHERE GlobalID=@pGlobalID
	";
			SqlConnection myConnection = new SqlConnection(dbConnectionString_);
			myConnection.Open();
			Exception error = null;
			try {
				SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
				SqlParameter myParameter;
						
				myParameter = myCommand.Parameters.Add("@pGlobalID", System.Data.SqlDbType.BigInt);
				myParameter.Direction = System.Data.ParameterDirection.Input;
				myParameter.Value = globalID_;

				myCommand.ExecuteNonQuery();

			} catch(Exception ex) {
				error = ex;
			} finally {
				myConnection.Close();
				if(null != error)
					throw error;
			}

		}

		protected string CreateEntryInGlobalID() {

			string tmpGlobalID = "";
			string sqlCommand = @"
	INSERT INTO GlobalID(Type, LastAccess) VALUES(@pType, GETDATE()) SELECT SCOPE_IDENTITY()
	";

			SqlConnection myConnection = new SqlConnection(dbConnectionString_);
			myConnection.Open();
			
			Exception error = null;
			try {

				SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
				SqlParameter myParameter;

				myParameter = myCommand.Parameters.Add("@pType", System.Data.SqlDbType.SmallInt);
				myParameter.Direction = System.Data.ParameterDirection.Input;
				myParameter.Value = Type;

				// The trailing SELECT SCOPE_IDENTITY() supplies the scalar. A null result leaves
				// the empty string, which makes Save skip writing keywords.
				object result = myCommand.ExecuteScalar();
				if(null != result) {
					tmpGlobalID = result.ToString();
				}
			} catch(Exception ex) {
				error = ex;
			} finally {
				myConnection.Close();
				if(null != error)
					throw error;
			}

			return tmpGlobalID;
		}
        
		protected void CreateKeystringEntries() {
			
			// Seq runs from 1 to Count, matching the suffixes GetID builds, so a keystring saved
			// here is found again from the same input. Each keyword gets its own connection and
			// batch with no transaction, so an exception on keyword k leaves the rows for keywords
			// 1 to k-1 in place.
			for(int i = 1; i <= keywords_.Count; i++) {
				// The batch reuses an existing Keyword row or inserts one, then links it to
				// globalID_ at position @pSeq. @kwID carries the keyword id between the two steps.
				string sqlCommand = @"
	IF EXISTS(SELECT 1 FROM Keyword WHERE Keyword=@pKeyword)
		BEGIN
			SELECT @kwID = KeywordID FROM Keyword WHERE Keyword=@pKeyword
		END
		ELSE
		BEGIN
			INSERT INTO Keyword(Keyword) VALUES(@pKeyword) SET @kwID = SCOPE_IDENTITY()
		END
		INSERT INTO KeyString(GlobalID, KeywordID, Seq) Values(@pGlobalID, @kwID, @pSeq)";

				SqlConnection myConnection = new SqlConnection(dbConnectionString_);
				myConnection.Open();
				Exception error = null;
				try {
					SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
					SqlParameter myParameter;

					myParameter = myCommand.Parameters.Add("@pKeyword", System.Data.SqlDbType.NVarChar, 255);
					myParameter.Direction = System.Data.ParameterDirection.Input;
					myParameter.Value = keywords_[i-1].ToString();	
					
					myParameter = myCommand.Parameters.Add("@kwID", System.Data.SqlDbType.BigInt);
					myParameter.Direction = System.Data.ParameterDirection.InputOutput;
					myParameter.Value = "0";
					
					myParameter = myCommand.Parameters.Add("@pGlobalID", System.Data.SqlDbType.BigInt);
					myParameter.Direction = System.Data.ParameterDirection.Input;
					myParameter.Value = globalID_;

					myParameter = myCommand.Parameters.Add("@pSeq", System.Data.SqlDbType.BigInt);
					myParameter.Direction = System.Data.ParameterDirection.Input;
					myParameter.Value = Convert.ToString(i); 

					myCommand.ExecuteNonQuery();

				} catch(Exception ex) {
					error = ex;
				} finally {
					myConnection.Close();
					if(null != error)
						throw error;
				}
			}
		}


		protected void Save() {
			string tmpGlobalID = CreateEntryInGlobalID();
			// If no identity came back, globalID_ stays unset and no KeyString rows are written.
			if(0 < tmpGlobalID.Length) {
				globalID_ = tmpGlobalID;
				CreateKeystringEntries();		
			}
		}

		/// <summary>
		/// Returns an empty string if no entry found.
		/// Returns global ID if entry found.
		/// </summary>
		protected String GetID() {
			string tmpGlobalID = "";
			// The inner query keeps GlobalIDs whose rows match all @pCount keyword-position pairs.
			// The outer query also requires the GlobalID's total KeyString rows to equal @pCount.
			// Example: input "red tea" sends 'red-1' and 'tea-2'. A stored "red tea cup" matches
			// both pairs but has 3 rows, so it is dropped.
			string sqlCommand = @"
	SELECT GlobalID from KeyString WHERE GlobalID IN
		(
			SELECT GlobalID  FROM Keystring INNER JOIN Keyword ON Keystring.KeywordID=Keyword.KeywordID
			WHERE Keyword+'-'+CAST(Seq AS NVARCHAR(25)) IN " + GetKeywordsInSequence(keywords_) +
		@"GROUP BY GlobalID HAVING Count(GlobalID) =@pCount
		)
		GROUP BY GlobalID having count(globalID) = @pCount";

			SqlConnection myConnection = new SqlConnection(dbConnectionString_);
			myConnection.Open();
			
			Exception error = null;
			try {
				SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
				SqlParameter myParameter;
						
				myParameter = myCommand.Parameters.Add("@pCount", System.Data.SqlDbType.TinyInt);
				myParameter.Direction = System.Data.ParameterDirection.Input;
				myParameter.Value = Convert.ToString(keywords_.Count);

				for(int i = 1; i <= keywords_.Count; i++) {
					// The names @pKw1 to @pKwN match the placeholders GetKeywordsInSequence writes
					// into the query text, one per keyword.
					myParameter = myCommand.Parameters.Add("@pKw" + Convert.ToString(i), System.Data.SqlDbType.NVarChar, 4000);
					myParameter.Direction = System.Data.ParameterDirection.Input;
					myParameter.Value = keywords_[i-1].ToString() + "-" + Convert.ToString(i);
				}

				 object result = myCommand.ExecuteScalar();
				if(null != result) {
					tmpGlobalID = result.ToString();
				}
			} catch(Exception ex) {
				error = ex;
			} finally {
				myConnection.Close();
				if(null != error)
					throw error;
			}

			return tmpGlobalID;
		}

		protected void SplitString(string str) {
			/// split and populate keywords_ and value_

			char[] delimiter = new Char[2] {' ', '\t'};
			string[] strArr = null;
			StringBuilder outStr = new StringBuilder();

			strArr = str.Split(delimiter);
			keywords_ = new ArrayList();

			foreach (string tmpStr in strArr) {
				// Consecutive delimiters yield empty entries, and these are skipped along with
				// whitespace-only tokens. Example: "  red\t tea " gives keywords red and tea, and
				// value "red tea".
				if((null != tmpStr) && (tmpStr.Trim() != "")) {
					keywords_.Add(tmpStr);
					outStr.Append(tmpStr.Trim() + " ");
				}
			}

			value_ = outStr.ToString().Trim();
		}

		protected string GetKeywordsInSequence(ArrayList al) {
			StringBuilder sb = new StringBuilder("(");
			for(int i=1; i<=al.Count; i++) {
				sb.Append("@pKw");
				sb.Append(Convert.ToString(i));
				sb.Append(",");
			}
			// The trailing NULL keeps the list valid when there are no keywords. "(NULL)" matches
			// nothing, so GetID returns empty and the constructor saves a GlobalID with no
			// KeyString rows.
			sb.Append("NULL)");

			return sb.ToString();
		}
	}
}
