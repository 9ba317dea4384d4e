/*
 * Serves as the data layer of a keyword knowledge base on SQL Server. Words are stored as keywords
 * and ordered word lists as key strings. Every stored object has a GlobalID row, and Network rows
 * link a collection to the objects it holds. Public methods mostly forward to collectionTable_ and
 * its inquiry, the set of objects being asked about; Initialize wires those tables' events to
 * private handlers here, which run the SQL and either return DataTables or change the inquiry.
 * Every command goes through connection, command, adapter and transaction fields of the base
 * class, so each method builds DBCommand_ and runs it before another method replaces it; methods
 * open the connection only when it is closed and close only what they opened, so they can call one
 * another inside an outer open connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Security.Principal;

using CherryTomato_Server;

namespace RalvaVan
{
    /// <summary>
    /// Holds one user's session: the user ID and token, the license form, and the keyword, key
    /// string and collection tables whose events are answered by the handlers in this class.
    /// </summary>
    [Serializable]
    public class RalvaVanDB : DatabaseClient
    {
        /// <summary>
        /// Built in the constructor for one product package; CherryTomato and EvaluationDaysLeft
        /// read the license state through it.
        /// </summary>
        public MainForm licenseForm;

        private static int penality = 5000;

        /// <summary>
        /// Set once by Initialize and exposed read-only through UserID, as token_ is through Token.
        /// </summary>
        private string userID_;
        private string token_; // Authentication token

        private string description_;

        private string serverName_;
        private string databaseName_;
        private string userName_;

        /// <summary>
        /// Each of these three tables raises events that Initialize routes to handlers below, which
        /// fill them from the database or change the inquiry.
        /// </summary>
        private KeywordTable keywordTable_;
        private KeyStringTable keyStringTable_;
        private CollectionTable collectionTable_;

        private KeyString keyString_;
        private Keyword keyword_;

        private string ralvavanFolder_;

        /// <summary>
        /// IN-list text of the key string IDs last gathered by retrieveCollectionKeyStringTable; it
        /// stays null until that method first runs.
        /// </summary>
        private string keyStringGlobalID_list_;

        public RalvaVanDB(string uid, string token)
        {
            // Initialize runs before the license form is made, so the connection and tables are
            // ready whichever way the check goes.
            this.Initialize(uid, token);
            licenseForm = new MainForm(lorreLixProductPackage.Dam4FireAlarms);

            licenseForm.checkLicense(); // Verifies the license and exits if the product is not licensed
        }

        public DataTable GetKeywordTable(string str)
        {
            // The keyword table gets its rows from KeywordTable_Change, which prefix-matches this
            // string after trimming it, so "ca" yields every keyword starting with "ca".
            this.keywordTable_.SearchString = str;
            return this.keywordTable_.Table;
        }

        public bool CherryTomato()
        {
            // The result is true exactly when the license form reports a valid license, and false
            // otherwise.
            bool bLicensed;
            if (!licenseForm.isValidLicense())
            {
                bLicensed = false;
            }

            else // licensed
            {
                bLicensed = true;
            }
            return bLicensed;

        }

        public int EvaluationDaysLeft()
        {
            // The value passes straight through from the license form; this class adds no rule of
            // its own to it.
            int iDays = licenseForm.evaluationDaysLeft();


            return iDays;
        }

        public void AddToInquiry(DataTable inqTable)
        {
            this.collectionTable_.inquiry.add(inqTable);

            return;
        }

        public void AddToInquiry(ContentObject cObject)
        {
            this.collectionTable_.inquiry.add(cObject);

            return;
        }

        public void AddToInquiry(string gID, string locID, string objType, string value, bool selected)
        {
            this.collectionTable_.inquiry.add(gID, locID, objType, value, selected);

            return;
        }

        // For AddingWebPage from contentList
        public void AddToInquiry(string gID, string objType, string value)
        {
            // gID fills both the global ID and the local ID slot of the new inquiry row.
            this.collectionTable_.inquiry.add(gID, gID, objType, value);
            return;
        }

        // When we need to enable a KeyString object, we just call add, with a constructor
        // of KeyString and selected = true.

        public void AddToInquiry(string kStringID, string kStr, bool selected)
        {
            KeyString keyString = null;

            // The KeyString is built from the given ID and text only; no database row is looked up
            // or written here.
            keyString = new KeyString(kStringID, kStr);
            this.collectionTable_.inquiry.add(keyString, selected);

            return;
        }

        public void AddToInquiry(StringList gIDList, bool selected)
        {
            this.collectionTable_.inquiry.add(gIDList, selected);

            return;
        }

        public void AddToInquiry(string kStringID, string kStr)
        {
            KeyString keyString = null;

            keyString = new KeyString(kStringID, kStr);
            this.collectionTable_.inquiry.add(keyString);

            return;
        }

        public void EnableInquiryItem(string gID, string enabled)
        {

            // enabled is handed over as text rather than a bool, and how it is read is left to the
            // inquiry.
            this.collectionTable_.inquiry.EnableItem(gID, enabled);
            return;
        }

        public void GetMostRecentCollectionTable()
        {
            // The whole inquiry is emptied first, so the most-recent view starts from an empty
            // inquiry; the rows are loaded by CollectionTable_MostRecent, the handler Initialize
            // wired to OnMostRecent.
            this.ClearInquiry(InquiryTableFilter.All);
            this.collectionTable_.RaiseMostRecent();

            return;
        }

        public void Refresh()
        {
            collectionTable_.inquiry.Refresh();
        }


        public void ClearInquiry(InquiryTableFilter itFilter)
        {
            this.collectionTable_.Clear(itFilter);

            return;
        }

        public int CountCollections(CollectionTableFilter ctFilter)
        {
            return this.collectionTable_.CountCollections(ctFilter);
        }

        /// <summary>
        /// Stores a new key string in one transaction: a GlobalID row of key string type, then one
        /// KeyString row per keyword, with its 1-based position as Seq. The keywords must already
        /// be stored, since only their IDs are written. The result is null when the GlobalID insert
        /// yields no identity, and also when any step throws, in which case the transaction is
        /// rolled back.
        /// </summary>
        private KeyString CreateKeyString(ArrayList keywordList)
        {
            int i;
            KeyString keyString = null;
            Keyword keyword = null;
            string globalID = null;
            object objGlobalID = null;

            // bConn records whether the connection was already open; finally closes it only when
            // it was opened here, so an outer caller's connection stays open.
            bool bConn = this.IsConnected();
            if (bConn == false) { this.OpenConnection(); } // ensure connectivity

            this.DBTransaction_ = this.DBConnection_.BeginTransaction();
            try
            {
                // The batch ends with select @@Identity, so ExecuteScalar returns the ID given to
                // the new GlobalID row.
                this.DBCommandString_ = "INSERT INTO GlobalID(TrackID,[Type]) VALUES (@vTrackID,@vType) select @@Identity";
                this.DBCommand_ = new SqlCommand(this.DBCommandString_, this.DBConnection_);
                // SqlClient requires each command on a connection with a pending local transaction
                // to carry that transaction, so every command in this method sets it.
                this.DBCommand_.Transaction = this.DBTransaction_;

                this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@vTrackID", SqlDbType.SmallInt);
                this.DBCommandParameter_.Direction = ParameterDirection.Input;
                this.DBCommandParameter_.Value = "1";

                this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@vType", SqlDbType.SmallInt);
                this.DBCommandParameter_.Direction = ParameterDirection.Input;
                this.DBCommandParameter_.Value = KeyString.Type;

                objGlobalID = this.DBCommand_.ExecuteScalar();
                if (objGlobalID != null)
                {
                    globalID = objGlobalID.ToString();
                }
                else
                {
                    return keyString;
                }

                // The key string text is its words joined by single spaces, e.g. the keywords red
                // and car give "red car".
                keyString = new KeyString(globalID, this.CombineIntoString(keywordList));

                for (i = 0; i < keywordList.Count; i++)
                {
                    keyword = (Keyword)keywordList[i];
                    if (keyword != null)
                    {
                        this.DBCommandString_ = "INSERT INTO KeyString(GlobalID,KeywordID, Seq) VALUES (@vGlobalID,@vKeywordID, @vSeq)";
                        this.DBCommand_ = new SqlCommand(this.DBCommandString_, this.DBConnection_);
                        this.DBCommand_.Transaction = this.DBTransaction_;

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@vGlobalID", SqlDbType.BigInt, 8);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = globalID;

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@vKeywordID", SqlDbType.Int, 4);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = keyword.ID;

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@vSeq", SqlDbType.Int, 4);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        // Seq is the 1-based position, so red, car give the rows (id, red's ID, 1)
                        // and (id, car's ID, 2); GetKeyStringID later matches on these positions.
                        this.DBCommandParameter_.Value = Convert.ToString(i + 1);

                        this.DBCommand_.ExecuteNonQuery();
                    }
                }
                this.DBTransaction_.Commit();
            }
            catch (Exception)
            {
                // Rolling back removes the GlobalID row and any KeyString rows written so far;
                // keywords that GetKeywordList stored earlier are outside this transaction and
                // remain.
                this.DBTransaction_.Rollback();
                keyString = null;
            }
            finally
            {
                if (bConn == false) this.CloseConnection();
            }

            return (keyString);
        }

        /// <summary>
        /// Returns a KeyString built from str alone; this overload runs no SQL and does not look
        /// the words up.
        /// </summary>
        public KeyString CreateKeyString(string str)
        {
            KeyString keyString = null;
            keyString = new KeyString();
            keyString.SetConnectionString(this.DBConnectionString_);
            keyString.Value = str;

            return new KeyString(str);
        }

        public void DeleteObjectFromInquiry(string gID)
        {
            this.collectionTable_.inquiry.DeleteObject(gID);

            return;
        }

        public DataTable GetCollectionKeyStringTable()
        {
            return this.collectionTable_["KeyString"];
        }

        public string GetCollectionGlobalIDs(CollectionTableFilter ctFilter)
        {
            return this.collectionTable_.getCollectionIDs(ctFilter);
        }

        public string GetCollectionObjectLocalIDs(string sObjType, CollectionTableFilter ctFilter)
        {
            return this.collectionTable_.getObjectLocalIDs(sObjType, ctFilter);
        }

        public string GetCollectionObjectGlobalIDs(string sObjType, CollectionTableFilter ctFilter)
        {
            return this.collectionTable_.getObjectGlobalIDs(sObjType, ctFilter);
        }

        public DataTable GetCollectionTable()
        {
            return this.collectionTable_["Collection"];
        }


        public DataTable GetInquiryTable()
        {
            return this.collectionTable_.inquiry.Table;
        }


        public DataView GetInquiryView(InquiryTableFilter itFilter)
        {
            return this.collectionTable_.inquiry[itFilter];
        }


        public void NewKeyString(string gID, string newString)
        {
            this.collectionTable_.inquiry.NewKeyString(gID, newString);
            return;
        }

        public void NewKeyString(string newString)
        {
            // CollectionTable_NewKeyString is the handler Initialize wired to the collection
            // table's OnNewKeyString event; it looks up or stores the key string for the words.
            this.collectionTable_.inquiry.NewKeyString(newString);
            return;
        }

        public void NewObject(string gID, string lID, string objType, string objValue)
        {
            this.collectionTable_.inquiry.NewObject(gID, lID, objType, objValue);
            return;
        }

        /// <summary>
        /// Links every selected collection to every object in gIDs, after stamping LastAccess on
        /// the selected collections and on the selected inquiry objects, then reloads the
        /// collection table. With 2 selected collections and 3 gIDs, six link commands run.
        /// </summary>
        public void NewObjects(StringList gIDs)
        {
            int iNewObject;
            int iCollection;
            StringList collectionList = null;
            bool pConn = false;
            string clist = null;

            pConn = this.IsConnected();
            if (pConn == false) { this.OpenConnection(); } // ensure connectivity

            //  ** Update LastAccess timestamp if this is called as the are going for 
            //  ** response by "relating" an object to other objects. (Blending)
            clist = collectionTable_.getCollectionIDs(CollectionTableFilter.Selected);
            DBCommand_ = new SqlCommand();
            DBCommand_.Connection = DBConnection_;
            // Both UPDATE statements go in one batch. AddInListParameters adds the IDs to
            // DBCommand_ under the given prefix and returns the text that follows IN, and the
            // distinct prefixes cid and iid keep the two lists apart.
            DBCommandString_ =
                "	UPDATE GlobalID SET LastAccess=GETDATE() "
                + "  WHERE GlobalID IN " + AddInListParameters(DBCommand_, "cid", new StringList(clist), SqlDbType.BigInt)
                + "	UPDATE GlobalID SET LastAccess=GETDATE() "
                + "  WHERE GlobalID IN " + AddInListParameters(DBCommand_, "iid", new StringList(collectionTable_.inquiry.ToString(InquiryTableFilter.Selected)), SqlDbType.BigInt);
            DBCommand_.CommandText = DBCommandString_;
            DBCommand_.ExecuteNonQuery();

            // The selected collection IDs are read again, this time as a list for the loop.
            collectionList = new StringList(this.collectionTable_.getCollectionIDs(CollectionTableFilter.Selected));
            for (iCollection = 0; iCollection < collectionList.Count; iCollection++)
            {

                for (iNewObject = 0; iNewObject < gIDs.Count; iNewObject++)
                {
                    // A SqlException on one pair is swallowed, and the loop moves on to the next
                    // pair.
                    try
                    {
                        // IF NOT EXISTS turns an already linked pair into a no-op, so repeated
                        // calls add no duplicate Network row; retrieveCollectionTable's count
                        // relies on that.
                        this.DBCommandString_ =
                            "	IF NOT EXISTS("
                            + "		SELECT NetworkID FROM Network"
                            + "		WHERE FromGlobalID=@collectionID AND"
                            + "		ToGlobalID=@newObjID"
                            + "	)"
                            + "	BEGIN"
                            + "		INSERT INTO Network(FromGlobalID, ToGlobalID)"
                            + "		VALUES (@collectionID, @newObjID)"
                            + "	END";
                        this.DBCommand_ = new SqlCommand(this.DBCommandString_, this.DBConnection_);

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@collectionID", SqlDbType.BigInt, 8);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = collectionList[iCollection];

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@newObjID", SqlDbType.BigInt, 8);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = gIDs[iNewObject];

                        this.DBCommand_.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                    }
                }
            }

            // The reload sees the new links and runs while the connection opened above is still
            // open.
            this.RefreshCollectionTable();

            if (pConn == false)
            {
                this.CloseConnection();
            }

            return;
        }

        /// <summary>
        /// Operate on "new" keyStrings
        /// i.e. Inquiry Table, or keyStringTable
        /// </summary>
        public void PasteIntoInquiry()
        {
            // CollectionTable_Paste is the handler wired to the collection table's OnPaste event;
            // it reads the PasteBuffer rows of the current Windows user.
            this.collectionTable_.inquiry.Paste();

            return;
        }

        public void RenameObjectInInquiry(string gID, string newString)
        {
            this.collectionTable_.inquiry.RenameObject(gID, newString);
            return;
        }

        public void SubstractFromInquiry(string gID)
        {
            this.collectionTable_.inquiry.remove(gID);
            return;
        }

        public void SubstractFromInquiry(string kStrID, string kStr)
        {
            KeyString keyString = null;

            keyString = new KeyString(kStrID, kStr);
            this.collectionTable_.inquiry.remove(keyString);

            return;
        }


        public void RefreshCollectionTable()
        {
            this.collectionTable_.Refresh();

            return;
        }

        /// <summary>
        /// Counts the current inquiry rows whose ObjectType equals objType, and returns 0 when the
        /// inquiry has no table.
        /// </summary>
        public int CountInquiryObject(string objType)
        {
            int iCount;
            DataView dv = null;

            iCount = 0;

            if (this.collectionTable_.inquiry.Table != null)
            {
                // objType goes into the RowFilter expression as it stands, so it has to be a valid
                // literal there, such as a numeric type code.
                dv = new DataView(this.collectionTable_.inquiry.Table, "ObjectType=" + objType, "", DataViewRowState.CurrentRows);
                iCount = dv.Count;
            }

            return iCount;
        }

        /// <summary>
        /// Returns the inquiry table's selected objects
        /// </summary>
        /// <returns></returns>
        public string GetInquiryIDs()
        {
            return this.collectionTable_.inquiry.ToString(InquiryTableFilter.Selected);
        }

        /// <summary>
        /// Builds XML for the selected collections: one CONTEXT element per collection, holding a
        /// TOPIC element for each linked key string and a CONTENT element for each linked web page.
        /// Linked rows of any other type add nothing. The root Contexts element carries FROM and
        /// DATE attributes.
        /// </summary>
        public string GetContextXML(string userName)
        {

            XmlDocument xmlDocument;
            XmlElement xmlRoot = null;
            XmlElement xmlNode;
            XmlElement xmlObject;
            WebPage wPage;

            XmlAttribute attribute;

            int i;

            string lastID;
            string currentGID, currentType, currentLocalID, currentValue;

            DataView dv = null;
            DataTable dt = null;

            DataSet ds = null;
            bool bConn = false;

            XmlNode contextNode;
            string cIDs = null;

            cIDs = this.GetCollectionGlobalIDs(CollectionTableFilter.Selected);

            bConn = this.IsConnected();

            if (bConn == false) this.OpenConnection();

            DBCommand_ = new SqlCommand();
            DBCommand_.Connection = DBConnection_;
            // Rows come sorted by FromGlobalID, so all links of one collection are adjacent; the
            // grouping loop below depends on that order.
            DBCommandString_ =
                " SELECT FromGlobalID, ToGlobalID, GlobalID.Type,GlobalID.LocalID,"
                + " dbo.udf_GetKeyStringById(ToGlobalID) AS Value"
                + " FROM Network INNER JOIN GlobalID ON Network.ToGlobalID = GlobalID.GlobalID"
                + " WHERE FromGlobalID IN " + AddInListParameters(DBCommand_, "cid", new StringList(cIDs), SqlDbType.BigInt)
                + " ORDER BY FromGlobalID";

            DBCommand_.CommandText = DBCommandString_;
            DBAdapter_ = new SqlDataAdapter(DBCommand_);

            ds = new DataSet();
            DBAdapter_.Fill(ds, "Collections");
            dt = ds.Tables["Collections"];

            // The connection is closed once the rows are held in dt, and the elements are built
            // from dt.
            if (bConn == false) this.CloseConnection();
            dv = new DataView(dt, "", "FromGlobalID", DataViewRowState.CurrentRows);
            xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<Contexts></Contexts>");

            attribute = xmlDocument.CreateAttribute("FROM");
            attribute.Value = "FROM " + userName; // "FROM User"

            xmlDocument.DocumentElement.SetAttributeNode(attribute);

            attribute = xmlDocument.CreateAttribute("DATE");
            // The "d" format uses the current culture's short date pattern, so the text differs
            // between machines.
            attribute.Value = System.DateTime.Now.ToString("d");
            xmlDocument.DocumentElement.SetAttributeNode(attribute);

            contextNode = xmlDocument.DocumentElement;

            lastID = "";
            for (i = 0; i < dv.Count; i++) // loop for each KeyString
            {
                // Collect relations
                currentGID = dv[i]["FromGlobalID"].ToString();
                currentType = dv[i]["Type"].ToString();
                currentLocalID = dv[i]["LocalID"].ToString();
                currentValue = dv[i]["Value"].ToString();

                // A new CONTEXT element starts each time FromGlobalID changes; rows for 10, 10, 12
                // give two CONTEXT elements, the first with up to two children.
                if (lastID.Equals(currentGID) == false)
                {
                    lastID = dv[i]["FromGlobalID"].ToString();

                    xmlRoot = xmlDocument.CreateElement("CONTEXT");
                    contextNode.AppendChild(xmlRoot);
                }

                if (currentType.Equals(KeyString.Type))
                {
                    xmlObject = xmlDocument.CreateElement("TOPIC");
                    xmlObject.InnerText = currentValue;

                    xmlRoot.AppendChild(xmlObject);
                }
                else if (currentType.Equals(WebPage.Type))
                {
                    // The page's location, description and thumbnail come from a WebPage built
                    // from the row's LocalID.
                    wPage = new WebPage(currentLocalID);

                    xmlObject = xmlDocument.CreateElement("CONTENT");

                    xmlNode = xmlDocument.CreateElement("TYPE");
                    xmlNode.InnerText = WebPage.Type;
                    xmlObject.AppendChild(xmlNode);

                    xmlNode = xmlDocument.CreateElement("LOCATION");
                    xmlNode.InnerText = wPage.Location;
                    xmlObject.AppendChild(xmlNode);

                    xmlNode = xmlDocument.CreateElement("DESCRIPTION");
                    xmlNode.InnerText = wPage.Description;
                    xmlObject.AppendChild(xmlNode);

                    xmlNode = xmlDocument.CreateElement("THUMBNAIL");
                    xmlNode.InnerText = wPage.ThumbnailLocation;
                    xmlObject.AppendChild(xmlNode);

                    xmlRoot.AppendChild(xmlObject);
                }

            }

            return xmlDocument.OuterXml;
        }

        public void queryAgain()
        {
            this.collectionTable_.inquiry.queryAgain();
        }

        /// <summary>
        /// Finds the stored key string for the words of str, or stores a new one. Each word is
        /// first looked up or stored as a keyword, then GetKeyStringID looks for a key string with
        /// exactly these words in this order, with "" meaning none. A blank str gives an empty
        /// keyword list, so no lookup runs and a key string with no words is created.
        /// </summary>
        public KeyString GetKeyString(string str)
        {
            ArrayList keywordList = null;
            KeyString keyString = null;

            string keyStringID = null;

            keywordList = GetKeywordList(str);
            keyStringID = GetKeyStringID(keywordList);

            if (keyStringID.Equals(""))
            {
                // This yields null if the insert fails, which CollectionTable_NewKeyString checks
                // for.
                keyString = CreateKeyString(keywordList);
            }
            else
            {

                // The stored ID is reused and the text rebuilt from the words, so " red   car "
                // comes back as "red car".
                keyString = new KeyString(keyStringID, CombineIntoString(keywordList));
            }

            return keyString;
        }

        /// <summary>
        /// Returns up to rank key strings, most recent LastAccess first; rows never accessed are
        /// left out. For a rank of 0 or less it returns an empty DataTable without columns and does
        /// not touch the database.
        /// </summary>
        public DataTable GetMostRecentKeyStrings(int rank)
        {
            DataSet ds;
            DataTable dt = null;

            dt = new DataTable();
            if (rank > 0)
            {
                bool bConn = IsConnected();
                if (bConn == false) this.OpenConnection();

                DBCommandString_ =
                    "	SELECT	TOP " + rank.ToString() + " GlobalID.GlobalID, dbo.udf_GetKeyStringByID(GlobalID.GlobalID) AS [Value], GlobalID.LastAccess, 'normal' AS Font"
                    + "	FROM	GlobalID"
                    + "	WHERE	GlobalID.Type = " + KeyString.Type + " AND (GlobalID.LastAccess IS NOT NULL)"
                    + "	ORDER BY GlobalID.LastAccess DESC";

                DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);
                DBAdapter_ = new SqlDataAdapter(DBCommand_);

                ds = new DataSet();
                DBAdapter_.Fill(ds, "KeyString");
                dt = ds.Tables["KeyString"];

                if (bConn == false) this.CloseConnection();
            }
            return dt;
        }


        /// <summary>
        /// Retrieves the Collection Keystrings and GlobalIDS from a FULL collection list.
        /// </summary>
        public string getCollectionKeyString_GlobalIDFullList()
        {
            return this.keyStringGlobalID_list_;
        }

        #region Public Properties

        public string UserID
        {
            get { return (userID_); }
        }

        public string Token
        {
            get { return (token_); }
        }

        /// <summary>
        /// IndexerName makes this indexer appear to other .NET languages as the property
        /// InquiryCount; it counts the inquiry's rows under the given filter.
        /// </summary>
        [IndexerName("InquiryCount")]
        public int this[InquiryTableFilter itFilter]
        {
            get
            {
                return this.collectionTable_.inquiry.get_Count(itFilter);
            }
        }

        public string Description
        {
            get { return (this.description_); }
        }

        public string InquiryIDs
        {
            get
            {
                // The same text that GetInquiryIDs returns.
                return this.collectionTable_.inquiry.ToString(InquiryTableFilter.Selected);
            }
        }

        public string SelectedCollectionIDs
        {
            get
            {
                return this.collectionTable_.SelectedCollectionIDs;
            }
            set
            {
                this.collectionTable_.SelectedCollectionIDs = value;
            }
        }

        #endregion


        // Private Methods
        private void Initialize(string uid, string token)
        {
            // The connection string comes from the base class's DBConnectionString, and the new
            // SqlConnection starts closed; methods open it when they need it.
            this.userID_ = uid;
            this.token_ = token;

            /// For Ado.Net
            this.DBConnectionString_ = DBConnectionString;
            this.DBConnection_ = new SqlConnection(this.DBConnectionString_);

            this.keywordTable_ = new KeywordTable();
            // Each OnChange handler returns a DataTable, so these tables get their rows by calling
            // back into this class.
            this.keywordTable_.OnChange += new ChangeEventHandler(this.KeywordTable_Change);

            this.keyStringTable_ = new KeyStringTable();
            this.keyStringTable_.OnChange += new ChangeEventHandler(this.KeyStringTable_Change);

            this.collectionTable_ = new CollectionTable();
            // The collection table's seven events are wired here. The change and most-recent
            // handlers return rows, while the delete, rename, new-object, new-key-string and paste
            // handlers write to the database or the inquiry.
            this.collectionTable_.OnDelete += new DeleteEventHandler(this.CollectionTable_Delete);
            this.collectionTable_.OnChange += new ChangeEventHandler(this.CollectionTable_Change);
            this.collectionTable_.OnMostRecent += new MostRecentEventHandler(this.CollectionTable_MostRecent);

            this.collectionTable_.OnRename += new RenameEventHandler(this.CollectionTable_Rename);
            this.collectionTable_.OnNewKeyString += new NewKeyStringEventHandler(this.CollectionTable_NewKeyString);
            this.collectionTable_.OnNewObject += new NewObjectEventHandler(this.CollectionTable_NewObject);
            this.collectionTable_.OnPaste += new PasteEventHandler(this.CollectionTable_Paste);
        }

        /// <summary>
        /// Chooses the query by the event argument: ByString, ByKeyword or ByKeyStringIDs. Any
        /// other argument returns null.
        /// </summary>
        private DataTable KeyStringTable_Change(object sender, RalvaVanEventArgs e)
        {
            DataTable table = null;

            if (e.RalvaVanArgument.Equals("ByString"))
            {
                table = this.GetKeyStringTableByString(sender, e);
            }
            if (e.RalvaVanArgument.Equals("ByKeyword"))
            {
                table = this.GetKeyStringTableByKeyword(sender, e);
            }
            else if (e.RalvaVanArgument.Equals("ByKeyStringIDs"))
            {
                table = this.GetKeyStringTableByKeyStringIDs(sender, e);
            }

            return table;
        }

        /// <summary>
        /// Chooses between the collection rows and their key strings by the event argument; any
        /// other argument gives an empty DataTable with no columns.
        /// </summary>
        private DataTable CollectionTable_Change(object sender, RalvaVanEventArgs e)
        {
            DataTable table = null;
            table = new DataTable();

            if (e.RalvaVanArgument.Equals("Collection"))
            {
                table = this.retrieveCollectionTable(sender, e);
            }
            else if (e.RalvaVanArgument.Equals("KeyString"))
            {
                table = this.retrieveCollectionKeyStringTable(sender, e);
            }

            return table;
        }

        /// <summary>
        /// Makes the same choice for the most-recent view. Its key string branch runs the normal
        /// query, which reads whatever collection IDs the sender now holds.
        /// </summary>
        private DataTable CollectionTable_MostRecent(object sender, RalvaVanEventArgs e)
        {
            DataTable table = null;
            table = new DataTable();

            if (e.RalvaVanArgument.Equals("Collection"))
            {
                table = this.retrieveRecentCollectionTable(sender, e);
            }
            else if (e.RalvaVanArgument.Equals("KeyString"))
            {
                table = this.retrieveRecentCollectionKeyStringTable(sender, e);
            }

            return table;
        }



        /// <summary>
        /// When the new value is non-empty, links the object in e to every selected collection
        /// together with its type, stamps each collection's LastAccess, and adds the object once to
        /// the inquiry. A null or empty value changes nothing, not even the inquiry.
        /// </summary>
        private void CollectionTable_NewObject(object sender, RalvaVanObjectEventArgs e)
        {
            int i;
            string clID;
            StringList collectionIDs;
            CollectionTable ct = null;
            string value = null;

            value = e.NewValue;
            ct = (CollectionTable)sender;
            collectionIDs = new StringList(ct.getCollectionIDs(CollectionTableFilter.Selected));


            if ((value != null) && (!value.Equals("")))
            {
                bool bConn = this.IsConnected();
                if (bConn == false) this.OpenConnection();

                for (i = 0; i < collectionIDs.Count; i++)
                {
                    clID = collectionIDs[i];

                    // A SqlException on one collection is swallowed, and that collection's
                    // timestamp below is still updated.
                    try
                    {
                        this.DBCommandString_ =
                            "	IF NOT EXISTS("
                            + "		SELECT NetworkID FROM Network"
                            + "		WHERE FromGlobalID=@collectionID AND"
                            + "		ToGlobalID=@newObjID"
                            + "	)"
                            + "		INSERT INTO Network(FromGlobalID, ToGlobalID, [Type])"
                            + "		VALUES (@collectionID, @newObjID, @objType)";

                        this.DBCommand_ = new SqlCommand(this.DBCommandString_, this.DBConnection_);

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@collectionID", SqlDbType.BigInt, 8);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = clID;

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@newObjID", SqlDbType.BigInt, 8);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = e.GlobalID;

                        this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@objType", SqlDbType.SmallInt, 4);
                        this.DBCommandParameter_.Direction = ParameterDirection.Input;
                        this.DBCommandParameter_.Value = e.ObjectType;

                        this.DBCommand_.ExecuteNonQuery();
                    }
                    catch (SqlException)
                    {
                    }

                    UpdateInquiryTimeStamp(clID);
                }

                ct.inquiry.add(e.GlobalID, e.LocalID, e.ObjectType, e.NewValue);

                if (bConn == false) this.CloseConnection();
            }
        }

        /// <summary>
        /// Loads every link of the up to 20 collections with the latest LastAccess. Each row
        /// carries ObjectCount, the collection's total number of links, so a recent collection 10
        /// that links to 3 objects gives 3 rows, each with ObjectCount 3.
        /// </summary>
        private DataTable retrieveRecentCollectionTable(object sender, RalvaVanEventArgs e)
        {
            CollectionTable ct = null;

            DataSet ds;
            DataTable dt;
            bool bConn;

            ct = (CollectionTable)sender;
            dt = new DataTable();
            bConn = this.IsConnected();

            if (bConn == false) this.OpenConnection();

            // T1 counts the links of each collection over the whole Network table and T2 picks the
            // recent collections; the outer query adds each linked object's local ID, type and key
            // string text.
            DBCommandString_ =
                "	SELECT T1.FromGlobalID, ToGlobalID, GlobalID.LocalID, ObjectCount, GlobalID.[Type], dbo.udf_GetKeyStringByID(ToGlobalID) AS [Value], GlobalID.LastAccess FROM"
                + "	("
                + "		SELECT Count(Network.FROMGlobalID) AS ObjectCount, Network.FROMGlobalID"
                + "		FROM Network"
                + "		Group By Network.FROMGlobalID"
                + "	) T1 INNER JOIN Network ON T1.FromGlobalID=Network.FromGlobalID INNER JOIN GlobalID On GlobalID.GlobalID=Network.ToGlobalID"
                + "	WHERE Network.FromGlobalID IN"
                + "	("
                + "		SELECT FromGlobalID from"
                + "		("
                + "			SELECT DISTINCT TOP 20 Network.FromGlobalID, LastAccess "
                + "			FROM Network inner join GlobalID On Network.FromGlobalID=GlobalID.GlobalID"
                + "			WHERE LastAccess IS NOT NULL"
                + "			ORDER BY LastAccess DESC"
                + "		) T2"
                + "	)";

            DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);
            DBAdapter_ = new SqlDataAdapter(DBCommand_);

            ds = new DataSet();
            DBAdapter_.Fill(ds, "Collections");

            if (bConn == false) this.CloseConnection();

            dt = ds.Tables["Collections"];
            return dt;
        }

        /// <summary>
        /// Looks the word up and stores it when it is missing, so every returned Keyword has a
        /// database ID; the value is trimmed either way.
        /// </summary>
        private Keyword GetKeyword(string str)
        {
            Keyword keyword;
            string keywordID;

            keywordID = GetKeywordID(str);

            if (keywordID.Equals(""))
            {
                keyword = CreateKeyword(str);
            }
            else
            {
                keyword = new Keyword(keywordID, str.Trim());
            }

            return keyword;
        }

        /// <summary>
        /// Returns the GlobalID of the key string made of exactly these keywords in this order, or
        /// "" when there is none or the list is empty.
        /// </summary>
        private string GetKeyStringID(ArrayList keywordList)
        {
            StringList localKeywordList = null;
            string result = null;

            bool bConn = this.IsConnected();

            if (bConn == false) this.OpenConnection(); // ensure connectivity

            localKeywordList = new StringList(this.GetKeywordInSequence(keywordList));

            result = "";

            if (localKeywordList.Count > 0)
            {
                this.DBCommand_ = new SqlCommand();
                this.DBCommand_.Connection = this.DBConnection_;
                // Table1 keeps the key strings that hold every word at its position, comparing
                // word plus Seq text with the list, e.g. red1 and car2. Table2 keeps the key
                // strings with the same number of words. Their join leaves only exact matches:
                // "red car" matches neither "car red" (red2, car1) nor "red car wash" (three
                // words).
                this.DBCommandString_ =
                    "	SELECT	@ksID=Table1.GlobalID"
                    + "	FROM	(	SELECT	dbo.KeyString.GlobalID, COUNT(dbo.KeyString.GlobalID) AS KwCount"
                    + "				FROM	dbo.Keyword INNER JOIN"
                    + "				dbo.KeyString ON dbo.Keyword.KeywordID = dbo.KeyString.KeywordID"
                    + "				WHERE		dbo.Keyword.Keyword + ltrim(str(seq)) IN "
                    + AddInListParameters(this.DBCommand_, "kw", localKeywordList, SqlDbType.NVarChar)
                    + "				GROUP BY	dbo.KeyString.GlobalID"
                    + "				HAVING      COUNT(dbo.KeyString.GlobalID) = "
                    + Convert.ToString(localKeywordList.Count)
                    + ") Table1 INNER JOIN		"
                    + "				(SELECT	dbo.KeyString.GlobalID, COUNT(dbo.KeyString.GlobalID) AS KwCount"
                    + "				FROM	dbo.Keyword INNER JOIN"
                    + "				dbo.KeyString ON dbo.Keyword.KeywordID = dbo.KeyString.KeywordID"
                    + "				GROUP BY dbo.KeyString.GlobalID"
                    + "				HAVING	COUNT(dbo.KeyString.GlobalID) = "
                    + Convert.ToString(localKeywordList.Count)
                    + ") Table2"
                    + "				ON Table1.GlobalID = Table2.GlobalID";

                this.DBCommand_.CommandText = this.DBCommandString_;

                // The SELECT assigns into @ksID, so the result comes back as an output parameter
                // rather than a row. With no match the parameter stays DBNull, whose ToString is
                // "", the value GetKeyString tests for.
                this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@ksID", SqlDbType.BigInt, 8);
                this.DBCommandParameter_.Direction = ParameterDirection.Output;

                this.DBCommand_.ExecuteNonQuery();

                result = this.DBCommand_.Parameters["@ksID"].Value.ToString();
            }

            if (bConn == false) this.CloseConnection();

            return result;
        }

        /// <summary>
        /// Joins the keyword values with one space between them and none at either end; an empty
        /// list gives "".
        /// </summary>
        private string CombineIntoString(ArrayList keywordList)
        {
            string result = null;

            result = "";

            for (int i = 0; i < keywordList.Count; ++i)
            {
                if (i > 0)
                {
                    result = result + " ";
                }
                result = result + ((Keyword)keywordList[i]).Value;
            }

            return result;
        }

        // Is there existing data on Collection Table? if so, return string representing
        // these objects, as well as inquiry objects.
        private string GetCollectionKeyStringIDs(string collectionID)
        {
            int i;

            DataView dv = null;

            StringList keyStringIDs;
            // This collection's key string links come from the already loaded Collection table;
            // collectionID is placed into the filter text as it stands.
            dv = new DataView(this.collectionTable_["Collection"], "FromGlobalID=" + collectionID + " AND [Type] = " + KeyString.Type, "FromGlobalID", DataViewRowState.CurrentRows);
            keyStringIDs = new StringList();

            for (i = 0; i < dv.Count; i++)
            {
                keyStringIDs.Add(dv[i]["ToGlobalID"].ToString());
            }

            // Every key string row of the inquiry is added, selected or not, so each collection's
            // list ends with the same inquiry IDs.
            dv = new DataView(this.collectionTable_.inquiry.Table, "ObjectType = " + KeyString.Type, "", DataViewRowState.CurrentRows);
            for (i = 0; i < dv.Count; i++)
            {
                keyStringIDs.Add(dv[i]["GlobalID"].ToString());
            }

            return keyStringIDs.ToString();
        }


        /// <summary>
        /// Loads the ID, text and local ID of the key strings whose IDs the sender holds in
        /// SearchKeyStringIDs; DISTINCT is needed because KeyString has one row per word.
        /// </summary>
        private DataTable GetKeyStringTableByKeyStringIDs(object sender, RalvaVanEventArgs e)
        {
            DataSet ds;
            DataTable dt;
            bool bConn;

            KeyStringTable kst = null;

            kst = (KeyStringTable)sender;
            dt = new DataTable();

            bConn = this.IsConnected();

            if (bConn == false) this.OpenConnection(); // ensure connectivity

            DBCommand_ = new SqlCommand();
            DBCommand_.Connection = DBConnection_;
            DBCommandString_ = "	SELECT DISTINCT GlobalID, dbo.udf_GetKeyStringByID(GlobalID) AS [Value], LocalID " +
                "	FROM  KeyString" +
                "	WHERE GlobalID IN " + AddInListParameters(DBCommand_, "ks", new StringList(kst.SearchKeyStringIDs), SqlDbType.BigInt);

            DBCommand_.CommandText = DBCommandString_;
            DBAdapter_ = new SqlDataAdapter(DBCommand_);

            ds = new DataSet();
            DBAdapter_.Fill(ds, "KeyString");

            if (bConn == false) this.CloseConnection();

            dt = ds.Tables["KeyString"];
            return dt;

        }

        /// <summary>
        /// The keywords that begin with the keyword table's search string, in order.
        /// </summary>
        private DataTable KeywordTable_Change(object sender, RalvaVanEventArgs e)
        {
            KeywordTable kt = (KeywordTable)sender;

            // The command gets its connection later, from FillTable. The trailing % makes a prefix
            // match, so "ca" finds car and cat; a % or _ inside the search string also acts as a
            // LIKE wildcard.
            DBCommand_ = new SqlCommand("	SELECT KeywordID, Keyword, Score FROM Keyword WHERE Keyword LIKE @pKeyword ORDER BY Keyword");
            DBCommandParameter_ = DBCommand_.Parameters.Add("@pKeyword", SqlDbType.NVarChar, 255);
            DBCommandParameter_.Value = kt.SearchString.Trim() + "%";

            return this.FillTable("Keyword");
        }

        private DataTable GetKeyStringTableByString(object sender, RalvaVanEventArgs e)
        {
            KeyStringTable kst = (KeyStringTable)sender;

            // Matches the search text anywhere in the key string text; unlike the keyword search,
            // the search string is not trimmed.
            DBCommand_ = new SqlCommand("	SELECT GlobalID, [Value], LocalID FROM KeyStringView WHERE [Value] LIKE @pString");
            DBCommandParameter_ = DBCommand_.Parameters.Add("@pString", SqlDbType.NVarChar, 2048);
            DBCommandParameter_.Value = "%" + kst.SearchString + "%";

            return this.FillTable("KeyString");
        }

        private DataTable GetKeyStringTableByKeyword(object sender, RalvaVanEventArgs e)
        {
            KeyStringTable kst = (KeyStringTable)sender;

            // A key string that holds the keyword at two positions has two KeyString rows, and
            // DISTINCT returns it once.
            DBCommand_ = new SqlCommand("	SELECT DISTINCT GlobalID, dbo.udf_GetKeyStringByID(GlobalID) AS [Value], LocalID FROM KeyString WHERE KeywordID=@pKeywordID");
            DBCommandParameter_ = DBCommand_.Parameters.Add("@pKeywordID", SqlDbType.Int);
            DBCommandParameter_.Value = kst.SearchKeyword.ID;

            return this.FillTable("KeyString");
        }

        /// <summary>
        /// The collections of the selected inquiry objects: every object that links to all of
        /// them, a row for each of its links except those to the inquiry's own key strings.
        /// </summary>
        private DataTable retrieveCollectionTable(object sender, RalvaVanEventArgs e)
        {
            CollectionTable ct = (CollectionTable)sender;
            StringList inquiryIDs = new StringList(ct.inquiry.ToString(InquiryTableFilter.Selected));
            StringList keyStringIDs = new StringList(ct.inquiry.getKeyStringIDs(InquiryTableFilter.Selected));

            DBCommand_ = new SqlCommand();
            DBCommandString_ =
                "	SELECT	CollectionView.FromGlobalID, CollectionView.ToGlobalID, "
                + "			CollectionView.LocalID, CollectionView.[Type], KeyStringView.[Value] "
                + "	FROM	(	SELECT		N1.FromGlobalID "
                + "				FROM		Network N1 "
                + "				WHERE		N1.ToGlobalID IN " + AddInListParameters(DBCommand_, "iid", inquiryIDs, SqlDbType.BigInt)
                + "				GROUP BY	N1.FromGlobalID "
                + "				HAVING		COUNT(N1.ToGlobalID) = @pCount "
                + "			) T1 INNER JOIN "
                + "			CollectionView ON T1.FromGlobalID = CollectionView.FromGlobalID LEFT OUTER JOIN "
                + "			KeyStringView ON CollectionView.ToGlobalID = KeyStringView.GlobalID ";
            // NOT IN (NULL) would match no row at all, so without key strings there is no WHERE.
            if (keyStringIDs.Count > 0)
            {
                DBCommandString_ += "	WHERE	CollectionView.ToGlobalID NOT IN " + AddInListParameters(DBCommand_, "ksid", keyStringIDs, SqlDbType.BigInt);
            }
            DBCommand_.CommandText = DBCommandString_;
            // @pCount is the number of inquiry IDs, so a collection passes only when it links to
            // all of them. With inquiry 5 and 7, a collection linking to 5, 7 and 9 counts 2 and
            // passes, while one linking to 5 and 9 counts 1 and is dropped.
            DBCommandParameter_ = DBCommand_.Parameters.Add("@pCount", SqlDbType.Int);
            DBCommandParameter_.Value = inquiryIDs.Count;

            return this.FillTable("Collections");
        }

        /// <summary>
        /// The key strings of the collections just read, with those of the inquiry. Their IDs are
        /// kept for getCollectionKeyString_GlobalIDFullList.
        /// </summary>
        private DataTable retrieveCollectionKeyStringTable(object sender, RalvaVanEventArgs e)
        {
            CollectionTable ct = (CollectionTable)sender;
            StringList collectionIDs = new StringList(ct.getCollectionIDs(CollectionTableFilter.All));
            StringList keyStringIDs = new StringList();

            for (int i = 0; i < collectionIDs.Count; i++)
            {
                // The inquiry's key strings come in once for each collection, so the list can
                // repeat them; IN ignores the repeats.
                keyStringIDs.Add(new StringList(this.GetCollectionKeyStringIDs(collectionIDs[i])));
            }
            // Stored before the query runs, so getCollectionKeyString_GlobalIDFullList returns the
            // list just built.
            this.keyStringGlobalID_list_ = keyStringIDs.ToString();

            DBCommand_ = new SqlCommand();
            DBCommand_.CommandText = "	SELECT GlobalID, [Value], LocalID FROM KeyStringView WHERE GlobalID IN "
                + AddInListParameters(DBCommand_, "ks", keyStringIDs, SqlDbType.BigInt);

            return this.FillTable("KeyString");
        }

        private DataTable retrieveRecentCollectionKeyStringTable(object sender, RalvaVanEventArgs e)
        {
            return this.retrieveCollectionKeyStringTable(sender, e);
        }

        /// <summary>
        /// Deletes the object from the database, with its links and its key string words, and
        /// takes it out of the inquiry.
        /// </summary>
        private void CollectionTable_Delete(object sender, RalvaVanObjectEventArgs e)
        {
            CollectionTable ct = (CollectionTable)sender;

            bool bConn = this.IsConnected();
            if (bConn == false) this.OpenConnection();

            // Links in both directions are deleted first, then the key string's word rows, then
            // the GlobalID row they all refer to.
            this.DBCommandString_ =
                "	DELETE FROM Network WHERE FromGlobalID=@pGlobalID OR ToGlobalID=@pGlobalID"
                + "	DELETE FROM KeyString WHERE GlobalID=@pGlobalID"
                + "	DELETE FROM GlobalID WHERE GlobalID=@pGlobalID";
            this.DBCommand_ = new SqlCommand(this.DBCommandString_, this.DBConnection_);
            this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@pGlobalID", SqlDbType.BigInt, 8);
            this.DBCommandParameter_.Value = e.GlobalID;
            this.DBCommand_.ExecuteNonQuery();

            if (bConn == false) this.CloseConnection();

            // The inquiry row is removed only after the database delete has run; if
            // ExecuteNonQuery throws, the inquiry keeps the row.
            ct.inquiry.remove(e.GlobalID);
        }

        /// <summary>
        /// A content object takes the new name and comes back into the inquiry with it. A key
        /// string is its words, so the key string of the new words takes its place.
        /// </summary>
        private void CollectionTable_Rename(object sender, RalvaVanObjectEventArgs e)
        {
            CollectionTable ct = (CollectionTable)sender;
            ObjectInfo oi = new ObjectInfo(e.GlobalID);
            ContentObject cObject = oi.GetContentObject();

            // When GetContentObject gives null, the type decides whether the rename is handled as
            // a new key string; other types are left unchanged.
            if (cObject != null)
            {
                cObject.Rename(e.NewValue);
                ct.inquiry.add(cObject);
            }
            else if (oi.Type.Equals(KeyString.Type))
            {
                // A key string is not renamed in place: the new words are looked up or stored as a
                // key string of their own, and the stored words of the old one are left unchanged.
                this.CollectionTable_NewKeyString(sender, new RalvaVanObjectEventArgs("", "", e.NewValue));
            }
        }

        /// <summary>
        /// Puts the key string of the new words into the inquiry, in place of the object gID when
        /// one is given. Nothing changes when the key string cannot be made.
        /// </summary>
        private void CollectionTable_NewKeyString(object sender, RalvaVanObjectEventArgs e)
        {
            CollectionTable ct = (CollectionTable)sender;
            // An existing key string with exactly these words is reused, so renaming to words that
            // are already stored yields that key string's ID.
            KeyString keyString = this.GetKeyString(e.NewValue);

            if (keyString != null)
            {
                // The old object leaves the inquiry only after the new key string exists, so a
                // failed creation leaves the inquiry as it was.
                if (!e.GlobalID.Equals("")) ct.inquiry.remove(e.GlobalID);
                ct.inquiry.add(keyString);
            }
        }

        /// <summary>
        /// Adds the current user's paste buffer to the inquiry: its selected rows, selected.
        /// </summary>
        private void CollectionTable_Paste(object sender, EventArgs e)
        {
            CollectionTable ct = (CollectionTable)sender;

            DBCommand_ = new SqlCommand("	SELECT GlobalID, LocalID, ObjectType, [Value], Selected FROM PasteBuffer WHERE UserName=@pUserName");
            DBCommandParameter_ = DBCommand_.Parameters.Add("@pUserName", SqlDbType.NVarChar, 255);
            // The name of the Windows identity this process runs under selects the rows, so each
            // account sees only its own paste buffer.
            DBCommandParameter_.Value = WindowsIdentity.GetCurrent().Name;

            ct.inquiry.add(this.FillTable("PasteBuffer"));
        }

        /// <summary>
        /// The stored keywords of the words of str, in order; a new word is stored first. Words
        /// are parted by white space.
        /// </summary>
        private ArrayList GetKeywordList(string str)
        {
            ArrayList keywordList = new ArrayList();
            // A null separator array splits on any white space, and RemoveEmptyEntries drops the
            // gaps, so "  red  car " gives red and car. Each word costs a lookup and may be stored
            // as a new keyword before any key string exists.
            string[] words = str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < words.Length; i++)
            {
                keywordList.Add(this.GetKeyword(words[i]));
            }
            return keywordList;
        }

        /// <summary>
        /// The KeywordID of the trimmed word, or "" when it is not stored.
        /// </summary>
        private string GetKeywordID(string str)
        {
            object keywordID = this.KeywordScalar("	SELECT KeywordID FROM Keyword WHERE Keyword=@pKeyword", str);

            // ExecuteScalar gives null when no row matches; the resulting "" tells GetKeyword to
            // create the word.
            return (keywordID == null) ? "" : keywordID.ToString();
        }

        private Keyword CreateKeyword(string str)
        {
            // SELECT SCOPE_IDENTITY() in the same batch returns the ID of the row just inserted;
            // this insert runs on its own, outside any key string transaction.
            object keywordID = this.KeywordScalar("	INSERT INTO Keyword(Keyword) VALUES (@pKeyword) SELECT SCOPE_IDENTITY()", str);

            return new Keyword(keywordID.ToString(), str.Trim());
        }

        /// <summary>
        /// Runs a command on the trimmed word as @pKeyword and returns its first value.
        /// </summary>
        private object KeywordScalar(string commandString, string str)
        {
            // The lookup and the insert both go through here, so they trim the same way and the
            // stored word equals the one looked up.
            object result = null;

            bool bConn = this.IsConnected();
            if (bConn == false) this.OpenConnection();

            this.DBCommand_ = new SqlCommand(commandString, this.DBConnection_);
            this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@pKeyword", SqlDbType.NVarChar, 255);
            this.DBCommandParameter_.Value = str.Trim();
            result = this.DBCommand_.ExecuteScalar();

            if (bConn == false) this.CloseConnection();

            return result;
        }

        /// <summary>
        /// Each keyword with its 1-based position appended, as an IN list: "(red1,car2)".
        /// </summary>
        private string GetKeywordInSequence(ArrayList keywordList)
        {
            StringList sl = new StringList();

            for (int i = 0; i < keywordList.Count; i++)
            {
                // Positions start at 1 to line up with the Seq values that CreateKeyString writes.
                sl.Add(((Keyword)keywordList[i]).Value + Convert.ToString(i + 1));
            }
            return sl.ToString();
        }

        /// <summary>
        /// Sets LastAccess to the server's current time; retrieveRecentCollectionTable and
        /// GetMostRecentKeyStrings sort on this column.
        /// </summary>
        private void UpdateInquiryTimeStamp(string gID)
        {
            bool bConn = this.IsConnected();
            if (bConn == false) this.OpenConnection();

            this.DBCommand_ = new SqlCommand("	UPDATE GlobalID SET LastAccess=GETDATE() WHERE GlobalID=@pGlobalID", this.DBConnection_);
            this.DBCommandParameter_ = this.DBCommand_.Parameters.Add("@pGlobalID", SqlDbType.BigInt, 8);
            this.DBCommandParameter_.Value = gID;
            this.DBCommand_.ExecuteNonQuery();

            if (bConn == false) this.CloseConnection();
        }

        /// <summary>
        /// Runs DBCommand_ on this session's connection and returns its rows as a table of that
        /// name.
        /// </summary>
        private DataTable FillTable(string tableName)
        {
            // Callers build DBCommand_ without a connection just before calling, and this method
            // attaches the session connection, so nothing may replace DBCommand_ in between.
            DataSet ds = new DataSet();

            bool bConn = this.IsConnected();
            if (bConn == false) this.OpenConnection();

            DBCommand_.Connection = DBConnection_;
            DBAdapter_ = new SqlDataAdapter(DBCommand_);
            DBAdapter_.Fill(ds, tableName);

            if (bConn == false) this.CloseConnection();

            return ds.Tables[tableName];
        }
    }
}
