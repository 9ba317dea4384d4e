/*
 * Finds or creates a folder node in the Network table that links to a given set of topic
 * GlobalIDs, and links a user to that folder. The list constructor does database work only when
 * the list is non-empty. GetID searches for an existing folder; a hit gets the user link through
 * InsertUser, and a miss runs Save, whose single batch creates the GlobalID and all of its links.
 * ListTopicglobalID feeds both queries by writing the all-digit topic ids straight into the SQL
 * text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections;
using System.Text.RegularExpressions;
using System.Configuration;



namespace CyraRix {
    public class MagicFolder {

        /// <summary>
        /// The new folder's GlobalID type. Because it differs from the Type 3 targets GetID counts,
        /// a folder's link to itself does not change that count.
        /// </summary>
        public const string Type="4";

        /// <summary>
        /// Entries are read through ToString(), and only all-digit ones take part in queries.
        /// </summary>
        protected ArrayList topicGlobalIDs_;
        protected string globalID_;
        protected string userID_;
        protected string dbConnectionString_;

        public string GlobalID {
            get {
                return globalID_;
            }
        }

        protected string tmpConnectionString_ = "Persist Security Info=False;Integrated Security=SSPI;database=%userdb%;server=(local);Connect Timeout=30";

        /// <summary>
        /// Constructor
        /// </summary>
        public MagicFolder() {
            topicGlobalIDs_ = new ArrayList();
            dbConnectionString_ = GetConnectionString();
            // Default construction touches no database, and GlobalID stays empty.
            globalID_ = "";
            userID_ = "";
        }

        public MagicFolder(ArrayList tpGlobalIDs, string usrGlobalID) {

            topicGlobalIDs_ = tpGlobalIDs;

            dbConnectionString_ = GetConnectionString();
            globalID_ = "";
            userID_ = usrGlobalID;

            // A null or empty list skips all database work and leaves GlobalID empty.
            if(topicGlobalIDs_ != null && topicGlobalIDs_.Count > 0) {
                string tmpGlobalID = GetID();
                if(0 < tmpGlobalID.Length) {
                    globalID_ = tmpGlobalID;
                    InsertUser();
                } else
                    Save();
            }
        }


        /// <summary>
        /// True when the whole string is one or more digits; an empty string fails.
        /// </summary>
        public static bool IsNumeric(string inputData) {
            Match m = _isNumber.Match(inputData);
            return (m.Success);
        }

        /// <summary>
        /// Returns an empty string if no entry found.
        /// Returns global ID if entry found.
        /// </summary>
        protected String GetID() {
            string tmpGlobalID = "";
            // The inner query finds nodes with exactly @pCount links into the topic list. The
            // outer query keeps those whose links to Type 3 nodes also number @pCount, so a folder
            // also linked to other Type 3 nodes is not returned. Example: topics 12 and 15 give IN
            // (12,15,NULL) and @pCount 2.
            string sqlCommand = @"
	SELECT FromGlobalID  from Network INNER JOIN GlobalID
		ON Network.ToGlobalID=GlobalID.Globalid WHERE GlobalID.Type=3 AND FromGlobalID IN
		(
			SELECT FromGlobalID  FROM Network
			WHERE ToGlobalID IN " + ListTopicglobalID(topicGlobalIDs_) +
		@"GROUP BY FromGlobalID HAVING Count(FromGlobalID) =@pCount
		)
		GROUP BY FromGlobalID having count(FromGlobalID) = @pCount";

            SqlConnection myConnection = new SqlConnection(dbConnectionString_);
            myConnection.Open();

            Exception error = null;
            try {
                SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
                SqlParameter myParameter;

                myParameter = myCommand.Parameters.Add("@pCount", System.Data.SqlDbType.TinyInt);
                myParameter.Direction = System.Data.ParameterDirection.Input;
                // @pCount is TinyInt, so a list of more than 255 topics cannot be sent. Only the
                // distinct all-digit entries get a link, so only they are counted.
                ArrayList counted = new ArrayList();
                foreach(object tpID in topicGlobalIDs_)
                    if(IsNumeric(tpID.ToString()) && !counted.Contains(tpID.ToString()))
                        counted.Add(tpID.ToString());
                myParameter.Value = counted.Count.ToString();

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

        protected void InsertUser() {
            // Does nothing unless both the user id and the folder id are set.
            if(userID_ != "" && globalID_ != "") {
                // The NOT EXISTS guard stops repeated lookups of the same folder from adding a
                // second folder-to-user link.
                string sqlCommand = @"
	IF NOT EXISTS(SELECT 1 FROM Network WHERE FromGlobalID=@mfID AND ToGlobalID=@uid)
		BEGIN
			INSERT INTO Network(FromGlobalID, ToGlobalID) Values(@mfID, @uid)
		END
	";

                SqlConnection myConnection = new SqlConnection(dbConnectionString_);
                myConnection.Open();

                Exception error = null;
                try {

                    SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
                    SqlParameter myParameter;

                    myParameter = myCommand.Parameters.Add("@uid", System.Data.SqlDbType.NVarChar, 255);
                    myParameter.Direction = System.Data.ParameterDirection.Input;
                    myParameter.Value = userID_;

                    myParameter = myCommand.Parameters.Add("@mfID", System.Data.SqlDbType.BigInt);
                    myParameter.Direction = System.Data.ParameterDirection.InputOutput;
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
        }


        protected String CreateMagicFolderEntries() {
            string tmpGlobalID = "";
            // One batch creates the folder GlobalID, links it to itself, links it to the user
            // unless that link exists, and then links it to each listed id present in GlobalID.
            // Ids with no GlobalID row get no link. @mfID carries the new identity through the
            // batch and back out.
            string sqlCommand = @"
	INSERT INTO GlobalID(type, LastAccess) values (@pType, GETDATE()) SET @mfID = SCOPE_IDENTITY()
		INSERT INTO Network(FromGlobalID, ToGlobalID) Values(@mfID, @mfID)
		IF NOT EXISTS(SELECT 1 FROM Network WHERE FromGlobalID=@mfID AND ToGlobalID=@uid)
		BEGIN
			INSERT INTO Network(FromGlobalID, ToGlobalID) Values(@mfID, @uid)
		END
		INSERT INTO Network(FromGlobalID, ToGlobalID)
			SELECT @mfID, GlobalID FROM GlobalID WHERE GlobalID IN " + ListTopicglobalID(topicGlobalIDs_);

            SqlConnection myConnection = new SqlConnection(dbConnectionString_);
            myConnection.Open();

            Exception error = null;
            try {

                SqlCommand myCommand = new SqlCommand(sqlCommand, myConnection);
                SqlParameter myParameter;

                myParameter = myCommand.Parameters.Add("@pType", System.Data.SqlDbType.NVarChar, 255);
                myParameter.Direction = System.Data.ParameterDirection.Input;
                myParameter.Value = Type;

                myParameter = myCommand.Parameters.Add("@uid", System.Data.SqlDbType.NVarChar, 255);
                myParameter.Direction = System.Data.ParameterDirection.Input;
                myParameter.Value = userID_;

                myParameter = myCommand.Parameters.Add("@mfID", System.Data.SqlDbType.BigInt);
                myParameter.Direction = System.Data.ParameterDirection.InputOutput;
                myParameter.Value = "0";

                myCommand.ExecuteNonQuery();

                // Read after execution, once the output value of @mfID has been filled in.
                tmpGlobalID = myCommand.Parameters["@mfID"].Value.ToString();
            } catch(Exception ex) {
                error = ex;
            } finally {
                myConnection.Close();
                if(null != error)
                    throw error;
            }

            return tmpGlobalID;
        }

        protected void Save() {
            // If the batch throws, the assignment never happens and globalID_ keeps its empty
            // value.
            globalID_ = CreateMagicFolderEntries();
        }

        protected string GetConnectionString() {
            string prefix = ConfigurationSettings.AppSettings["DBPrefix"];
            return tmpConnectionString_.Replace("%userdb%", prefix + "0");
        }

        /// <summary>
        /// Skips entries that are not all digits and ends with NULL, so the list is never empty.
        /// Example: ["12", "x", "15"] gives "(12,15,NULL)". A list with no valid entries gives
        /// "(NULL)", which matches nothing.
        /// </summary>
        public string ListTopicglobalID(ArrayList al) {
            StringBuilder sb = new StringBuilder("(");
            for(int i=1; i<=al.Count; i++) {
                string tpID = al[i-1].ToString();
                if(IsNumeric(tpID)) {
                    sb.Append(tpID);
                    sb.Append(",");
                }
            }
            sb.Append("NULL)");

            return sb.ToString();
        }
        /// <summary>
        /// Shared by all instances and created once. The anchors make it reject partial matches
        /// such as "12a".
        /// </summary>
        private static Regex _isNumber = new Regex(@"^\d+$");
    }
}
