/*
 * Maps a user id to a GlobalID by storing the id as a WebPage URL. If a WebPage row with that URL
 * exists, the GlobalID sharing its LocalID is returned. Otherwise a WebPage row (titled with the
 * id) and a Type 7 GlobalID row are inserted. The constructor runs this lookup-or-insert once and
 * keeps the result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace CyraRix
{
	public class User {

		public const string Type = "7";

		protected string dbConnectionString_;
		protected string globalID_;

		public string GlobalID {
			get {
				return globalID_;
			}
		}

        protected string tmpConnectionString_ = "Persist Security Info=False;Integrated Security=SSPI;database=%userdb%;server=(local);Connect Timeout=30";

				
		public User(string uid) {
			dbConnectionString_ = GetConnectionString();
			// GlobalID becomes empty if the batch returns no row, as when the WebPage exists but
			// no GlobalID row shares its LocalID.
			globalID_ = CreateEntryInGlobalID(uid);
		}

		protected string CreateEntryInGlobalID(string uid) {
			string tmpGlobalID = "";
			string sqlCommand = @"
	IF EXISTS(SELECT 1 FROM WebPage WHERE URL=@pURL)
		BEGIN
			SELECT GlobalID FROM WebPage INNER JOIN GlobalID ON
			WebPage.LocalID=GlobalID.LocalID WHERE URL=@pURL
		END
		
		ELSE
		BEGIN
			INSERT INTO WebPage(URL,Title,LastAccess) Values (@pURL, @pURL,GETDATE())	
		SET @locID = SCOPE_IDENTITY()
			INSERT INTO GlobalID(LocalID, Type, LastAccess) VALUES(@locID, @pType, GETDATE()) SELECT SCOPE_IDENTITY()
		END
		";

			SqlConnection myConnection = new SqlConnection(dbConnectionString_);
			myConnection.Open();
			
			Exception error = null;
			try {

				SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
				SqlParameter myParameter;

				myParameter = myCommand.Parameters.Add("@pURL", System.Data.SqlDbType.VarChar, 4000);
				myParameter.Direction = System.Data.ParameterDirection.Input;
				myParameter.Value = uid;

				myParameter = myCommand.Parameters.Add("@pType", System.Data.SqlDbType.BigInt);
				myParameter.Direction = System.Data.ParameterDirection.Input;
				myParameter.Value = Type;

				myParameter = myCommand.Parameters.Add("@locID", System.Data.SqlDbType.BigInt);
				myParameter.Direction = System.Data.ParameterDirection.InputOutput;
				myParameter.Value = "0";

				// Either branch yields a single result set: the joined SELECT, or the trailing
				// SELECT SCOPE_IDENTITY() after the two inserts. @locID carries the WebPage
				// identity into the GlobalID insert.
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

        protected string GetConnectionString() {
            string prefix = ConfigurationSettings.AppSettings["DBPrefix"];
            return tmpConnectionString_.Replace("%userdb%", prefix + "0");
        }
	}
}
