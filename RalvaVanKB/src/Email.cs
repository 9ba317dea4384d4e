/*
 * Represents one e-mail item that is stored in a configured table and registered in GlobalID, and
 * opens it through an external browser with an outlook: address. The static constructor builds
 * three SQL texts once from the EmailObject configuration section. Insert runs the find-or-create
 * text, and the base class's GetPropertiesFromDB and Update run the select and update texts.
 * Creating an item from a location and description therefore inserts or reuses rows, reloads every
 * property, stamps the last-accessed time and writes the row back, in that order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;


namespace RalvaVan
{
    [Serializable]
    public class Email : ContentObject
    {

        /// <summary>
        /// These SQL texts are shared by all instances and are fixed on the first use of the class,
        /// so later configuration changes do not reach them.
        /// </summary>
        private static string insertCommand_;
        private static string selectCommand_;
        private static string updateCommand_;

        /// <summary>
        /// If the location is already stored, the existing row's IDs are returned, and its
        /// description is not replaced by the argument.
        /// </summary>
        public Email(string location, string description)
        {
            DBConnection_ = new SqlConnection(this.DBConnectionString);

            // Insert must run before GetPropertiesFromDB, because the select looks the row up by
            // the local ID that Insert sets.
            Insert(location, description);
            GetPropertiesFromDB();

            lastAccessedDate_ = DateTime.Now;
            Update();
        }

        /// <summary>
        /// Loads an existing item by its local ID. Init first sets defaults and a connection, and
        /// then the select fills the fields from the stored row.
        /// </summary>
        public Email(String sLocID)
        {
            Init();

            localID_ = sLocID;
            GetPropertiesFromDB();
        }

        public Email()
        {
            Init();
        }

        /// <summary>
        /// The browser executable receives two arguments: Internet Explorer's path, quoted, and the
        /// quoted outlook: address. After launching, the access time is written back to the
        /// database.
        /// </summary>
        public override void open()
        {
            String openEmailCmdPath;
            openEmailCmdPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Ralvavan\\PC Secretary\\RalvavanBrowser.exe";

            RalvaVanUtil.Launcher.Launch(openEmailCmdPath + " " + "\"" + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Internet Explorer\\iexplore.exe\" " + QuoteArgument("outlook:" + Location));

            LastAccessedDate = DateTime.Now;
            Update();
        }

        /// <summary>
        /// Quotes one command-line argument so that Windows argument splitting yields it unchanged.
        /// Backslashes before a quote are doubled, and one more is added to escape the quote. Other
        /// backslashes stay as they are. Trailing backslashes are doubled so they do not escape the
        /// closing quote. For example, a\"b becomes "a\\\"b", C:\dir\ becomes "C:\dir\\", and null
        /// becomes an empty quoted pair.
        /// </summary>
        private static String QuoteArgument(String value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? String.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    quoted.Append('\\', backslashes * 2 + 1);
                else
                    quoted.Append('\\', backslashes);
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Returns the configured type code string used in GlobalID, not a System.Type.
        /// </summary>
        public override String GetType()
        {
            return (Type);
        }

        public override String GetTableName()
        {
            return (TableName);
        }

        private void GetPropertiesFromDB()
        {
            GetPropertiesFromDB(selectCommand_, "EmailObject");
        }

        private void Update()
        {
            Update(updateCommand_);
        }

        /// <summary>
        /// The new name is written to the database immediately.
        /// </summary>
        public override void Rename(String newName)
        {
            description_ = newName;
            Update();
        }


        /// <summary>
        /// Each of these properties reads the EmailObject configuration section on every access.
        /// </summary>
        public static String Type
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "Type")); }
        }

        public static String TableName
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "TableName")); }
        }

        public static String LocalIDField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LocalIDField")); }
        }

        public static String DescriptionField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "DescriptionField")); }
        }

        public static String LocationField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LocationField")); }
        }

        public static String AuthorField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "AuthorField")); }
        }

        public static String CreationDateField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "CreationDateField")); }
        }

        public static String LastModifiedDateField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LastModifiedDateField")); }
        }

        public static String LastAccessedDateField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "LastAccessedDateField")); }
        }

        public static String CommentField
        {
            get { return (DatabaseClient.getConfigValue("EmailObject", "CommentField")); }
        }


        /// <summary>
        /// Resets every property to an empty string or the current time, and creates a new
        /// connection from the configured string.
        /// </summary>
        private void Init()
        {
            DBConnection_ = new SqlConnection(this.DBConnectionString);

            globalID_ = "";
            localID_ = "";
            description_ = "";
            author_ = "";
            location_ = "";
            creationDate_ = System.DateTime.Now;
            lastModifiedDate_ = System.DateTime.Now;
            lastAccessedDate_ = System.DateTime.Now;
            comment_ = "";
        }

        /// <summary>
        /// Runs the find-or-create text and stores the returned IDs. description_ and location_ are
        /// left to the GetPropertiesFromDB call that follows.
        /// </summary>
        private void Insert(string location, string description)
        {
            try
            {
                // The finally block closes this connection whether the command succeeds or throws.
                OpenConnection();

                DBCommandString_ =
                    insertCommand_;

                DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);

                DBCommandParameter_ = DBCommand_.Parameters.Add("@pPath", SqlDbType.NVarChar, 1000);
                DBCommandParameter_.Direction = ParameterDirection.Input;
                DBCommandParameter_.Value = location;

                DBCommandParameter_ = DBCommand_.Parameters.Add("@pDescription", SqlDbType.NVarChar, 1000);
                DBCommandParameter_.Direction = ParameterDirection.Input;
                DBCommandParameter_.Value = description;

                DBCommandParameter_ = DBCommand_.Parameters.Add("@pTrackID", SqlDbType.SmallInt);
                DBCommandParameter_.Direction = ParameterDirection.Input;
                // The string "1" is converted to the SmallInt TrackID by the provider when the
                // command executes.
                DBCommandParameter_.Value = "1";

                DBCommandParameter_ = DBCommand_.Parameters.Add("@pType", SqlDbType.SmallInt);
                DBCommandParameter_.Direction = ParameterDirection.Input;
                // Type is the configured code string, and it must convert to SmallInt or execution
                // fails.
                DBCommandParameter_.Value = Type;

                DBCommandParameter_ = DBCommand_.Parameters.Add("@locID", SqlDbType.BigInt);
                DBCommandParameter_.Direction = ParameterDirection.Output;

                DBCommandParameter_ = DBCommand_.Parameters.Add("@glbID", SqlDbType.BigInt);
                DBCommandParameter_.Direction = ParameterDirection.Output;

                DBCommand_.ExecuteNonQuery();

                // The SQL text sets both outputs on every path, either to an existing row's ID or
                // to the new identity.
                localID_ = DBCommand_.Parameters["@locID"].Value.ToString();
                globalID_ = DBCommand_.Parameters["@glbID"].Value.ToString();
            }
            catch (Exception)
            {
                // The bare throw keeps the original stack trace.
                throw;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Runs once, before Email is first used, and builds all three SQL texts from
        /// configuration.
        /// </summary>
        static Email()
        {
            // Tabs separate the SQL tokens; without them, words such as END and IF would run
            // together. A row matching @pPath supplies @locID; otherwise a new row is inserted and
            // SCOPE_IDENTITY supplies it. The same find-or-create then runs for GlobalID on
            // (@locID, @pType), so inserting a path a second time returns the same pair of IDs.
            insertCommand_ =
               "\tIF EXISTS(\tSELECT * FROM " + TableName +
               "\t\t\t\tWHERE " + TableName + "." + LocationField + "=@pPath)\t" +
               "\tBEGIN\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\t\tSELECT TOP 1 @locID=" + TableName + "." + LocalIDField +
               "\t\tFROM " + TableName +
               "\t\t\tWHERE " + TableName + "." + LocationField + "=@pPath\t\t" +
               "\tEND \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\tELSE\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\tBEGIN\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\t\tINSERT INTO " + TableName + "(" + LocationField + ", " + DescriptionField + "\t\t\t" +
               ") Values(@pPath, @pDescription)\t\t\t\t\t\t\t" +
               "\t\tSELECT @locID=SCOPE_IDENTITY()\t\t\t\t\t\t\t\t" +
               "\tEND\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tIF EXISTS(\tSELECT * FROM GlobalID WHERE  LocalID=@locID AND [Type]=@pType )" +
               "\tBEGIN\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\t\tSELECT TOP 1 @glbID=GlobalID.GlobalID From GlobalID\t\t\t" +
               "\t\tWHERE GlobalID.LocalID=@locID AND GlobalID.[Type]=@pType\t" +
               "\tEND\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\tELSE\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\tBEGIN\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t" +
               "\t\tINSERT INTO GlobalID(TrackID, [Type], LocalID)\t\t\t\t" +
               "\t\tVALUES(@pTrackID, @pType, @locID)\t\t\t\t\t\t\t" +
               "\t\tSELECT @glbID=SCOPE_IDENTITY()\t\t\t\t\t\t\t\t" +
               "\tEND\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t";


            // TOP 1, together with the join on both LocalID and Type, returns at most one row, and
            // returns none if the item has no GlobalID entry of this type.
            selectCommand_ =
                "\tSELECT TOP 1 " + TableName + ".*, GlobalID.GlobalID\t" +
                "\tFROM GlobalID INNER JOIN " + TableName +
                "\tON GlobalID.LocalID=" + TableName + "." + LocalIDField +
                "\tAND GlobalID.[Type]=@pType\t\t\t\t\t\t\t\t" +
                "WHERE " + TableName + "." + LocalIDField + "=@locID\t";

            // Each optional column joins the SET list only when its configured field name is
            // non-empty.
            String commentUpdate;
            if (CommentField.Equals("")) commentUpdate = "";
            else commentUpdate = ", " + CommentField + "=@pComment";

            String lastAccessedDateUpdate;
            if (LastAccessedDateField.Equals("")) lastAccessedDateUpdate = "";
            else lastAccessedDateUpdate = ", " + LastAccessedDateField + "=@pLastAccessedDate";

            String lastModifiedDateUpdate;
            if (LastModifiedDateField.Equals("")) lastModifiedDateUpdate = "";
            else lastModifiedDateUpdate = ", " + LastModifiedDateField + "=@pLastModifiedDate";

            String creationDateUpdate;
            if (CreationDateField.Equals("")) creationDateUpdate = "";
            else creationDateUpdate = ", " + CreationDateField + "=@pCreationDate";

            String authorUpdate;
            if (AuthorField.Equals("")) authorUpdate = "";
            else authorUpdate = ", " + AuthorField + "=@pAuthor";

            // For example, with AuthorField and CommentField empty, the text reads UPDATE T SET
            // D=@pDescription , C=@pCreationDate, M=@pLastModifiedDate, A=@pLastAccessedDate WHERE
            // L=@pLocalID, where the letters stand for the configured names.
            updateCommand_ =
                "\tUPDATE " + TableName + "\tSET " + DescriptionField + "=@pDescription " +
                authorUpdate + creationDateUpdate + lastModifiedDateUpdate +
                lastAccessedDateUpdate + commentUpdate +
                "\tWHERE " + LocalIDField + "=@pLocalID";
        }

    }
}
