using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
	/// <summary>
	/// Represents a collection table.
	/// 
	/// A collections table contains the collection objects that
	/// are returned by a traversal process from a set of inquiry objects.
	/// 
	/// A collection table is like an inquiry with timbits.  Its purpose
	/// is the same as all other list objects - to treat a group of
	/// objects in the same way.  However, it cannot change nor have
	/// something added.  
	/// 
	/// The collection abstract data type is used to provide a way
	/// to perform operations on a maximal connected subgraph.  These
	/// types of collections could be useful for applying object operations
	/// to a group of related objects (e.g. connected research deliverables).
	/// 
	/// </summary>
	/// 
	[Serializable]
	public class CollectionTable : DatabaseClient
	{
		// Define event handlers
		public event ChangeEventHandler OnChange;
		/// <summary>
		/// With several listeners attached, a delegate call returns only the last listener's
		/// result. With no listener it returns null.
		/// </summary>
		protected DataTable raise_OnChange(
			object sender,
			RalvaVanEventArgs e)
		{
			DataTable dt;
			if (OnChange != null)
			{
				dt = OnChange(sender, e);
			}
			else
			{
				dt = null;
			}
			return dt;
		}

		public event DeleteEventHandler OnDelete;
		protected void raise_OnDelete (
			object sender,
			RalvaVanObjectEventArgs e)
		{
			if (OnDelete != null)
				OnDelete(sender, e);
		}

		public event RenameEventHandler OnRename;
		protected void raise_OnRename (
			object sender,
			RalvaVanObjectEventArgs e)
		{
			if (OnRename != null)
				OnRename(sender, e);
		}

		public event NewKeyStringEventHandler OnNewKeyString;
		protected void raise_OnNewKeyString (
			object sender,
			RalvaVanObjectEventArgs e)
		{
			if (OnNewKeyString != null)
				OnNewKeyString(sender, e);
		}

		public event NewObjectEventHandler OnNewObject;
		protected void raise_OnNewObject (
			object sender,
			RalvaVanObjectEventArgs e)
		{
			if (OnNewObject != null)
				OnNewObject(sender, e);
		}
		
		public event PasteEventHandler OnPaste;
		protected void raise_OnPaste (
			object sender,
			EventArgs e)
		{
			if (OnPaste != null)
				OnPaste(sender, e);
		}

		public event MostRecentEventHandler OnMostRecent;
		protected DataTable raise_OnMostRecent (
			object sender,
			RalvaVanEventArgs e)
		{
			DataTable dt;
			if (OnMostRecent != null)
			{
				dt = OnMostRecent(sender, e);
			}
			else
			{
				dt = null;
			}
			return dt;
		}
        // Inquiries associated with the collections
		public Inquiry inquiry;
        private string inquiryGlobalIDs_;

        private System.Data.DataTable collectionTable_;
        private System.Data.DataTable keyStringTable_;

        // A list of key strings that are existing collections
        private StringList selectedCollectionList_;

        /// <summary>
        /// Object constructor
        /// </summary>
        public CollectionTable()
		{
            // Instantiate the event handlers
            OnChange += null;
            OnDelete += null;
            OnRename += null;
            OnNewKeyString += null;
            OnNewObject += null;
            OnPaste += null;
            OnMostRecent += null;

            // Setup the table of inquiry objects
            inquiry = new Inquiry();
            inquiry.OnChange += new ChangeEventHandler(this.inquiry_Change);
            inquiry.OnDelete += new DeleteEventHandler(this.inquiry_Delete);
            inquiry.OnRename += new RenameEventHandler(this.inquiry_Rename);
            inquiry.OnNewKeyString += new
                NewKeyStringEventHandler(this.inquiry_NewKeyString);
            inquiry.OnNewObject += new NewObjectEventHandler(this.inquiry_NewObject);
            inquiry.OnPaste += new PasteEventHandler(this.inquiry_Paste);

            // Setup the list of selected collections
            selectedCollectionList_ = new StringList();
		}

		/// <summary>
		/// Builds an IN list from the GlobalIDs stored in
		/// the collection table
		/// </summary>
		public string getCollectionIDs(CollectionTableFilter cFilter)
		{
            StringList collectionGlobalIDList = null;
            DataView tableView = null;
            string filter = null;

			if (collectionTable_ == null)
			{
				// "(NULL)" is a valid SQL IN list that matches nothing, so callers can still build
				// queries from it.
				return ("(NULL)");
			}
			else
			{
				filter = "";
				if (cFilter == CollectionTableFilter.Selected ||
					cFilter == CollectionTableFilter.SelectedContent)
				{
					// The selection is itself an IN list, so the view keeps only rows of selected
					// collections.
					filter = "FromGlobalID IN " + selectedCollectionList_.ToString();
				}
				tableView = new DataView(
					collectionTable_,
					filter,
					"FromGlobalID, [Type]",
					DataViewRowState.CurrentRows);
				collectionGlobalIDList = new StringList();
				int j = tableView.Count;
				for (int i = 0; i<j; i++)
				{
					collectionGlobalIDList.Add(
						tableView[i]["FromGlobalID"].ToString());
				}
				return collectionGlobalIDList.ToString();
			}
		}

		/// <summary>
		/// Return the number of collections
		/// </summary>
		/// <returns></returns>
		public int CountCollections(CollectionTableFilter ctFilter)
		{
			StringList collections = null;
			
			collections = new StringList(
				this.getCollectionIDs(ctFilter));

			// Count the collections
			return (collections.Count);
		}

		/// <summary>
		/// The local IDs of the collections' objects of one type, as an IN list; with the
		/// Selected filters only those of the selected collections.
		/// </summary>
		public string getObjectLocalIDs(string sType, CollectionTableFilter cFilter)
		{
			return getObjectIDs("LocalID", sType, cFilter);
		}

		public string getObjectGlobalIDs(string sType, CollectionTableFilter cFilter)
		{
			return getObjectIDs("ToGlobalID", sType, cFilter);
		}

		private string getObjectIDs(string column, string sType, CollectionTableFilter cFilter)
		{
			StringList ids = new StringList();
			DataView tableView = null;
			string filter = null;

			if (collectionTable_ != null)
			{
				filter = "[Type]='" + (sType == null ? "" : sType.Replace("'", "''")) + "'";
				if (cFilter == CollectionTableFilter.Selected ||
					cFilter == CollectionTableFilter.SelectedContent)
				{
					filter = filter + " AND FromGlobalID IN " + selectedCollectionList_.ToString();
				}
				tableView = new DataView(collectionTable_, filter, column, DataViewRowState.CurrentRows);
				for (int i = 0; i < tableView.Count; i++)
				{
					ids.Add(tableView[i][column].ToString());
				}
			}
			return ids.ToString();
		}

		public int countObjects(string sType)
		{
			System.Data.DataView dv = null;
			// Find the number of collections with sType objects (in this table).
			dv = new System.Data.DataView(collectionTable_, "[Type]='" + (sType == null ? "" : sType.Replace("'", "''")) + "'", "Type", System.Data.DataViewRowState.CurrentRows);
			return dv.Count;
		}

        /// <summary>
        /// Both tables are fetched before UpdateSelection, so the selection is trimmed against the
        /// new collection table. With no listener, both tables become null.
        /// </summary>
        public void RaiseChange()
        {
            // Update the collections table - the old one - for compatibility
            collectionTable_ = this.raise_OnChange(this,
                new RalvaVanEventArgs("Collection"));

            // Update the key string table
            keyStringTable_ = this.raise_OnChange(this,
                new RalvaVanEventArgs("KeyString"));

            // Update the selection
            this.UpdateSelection();
        }

		public void RaiseMostRecent()
		{
            // Update the collections table - the old one - for compatibility
            collectionTable_ = this.raise_OnMostRecent(this,
                new RalvaVanEventArgs("Collection"));

            // Update the key string table
            keyStringTable_ = this.raise_OnMostRecent(this,
                new RalvaVanEventArgs("KeyString"));

            // Update the selection
            this.UpdateSelection();
        }

		public void Clear(InquiryTableFilter itFilter)
		{
			this.inquiry.Clear(itFilter);
		}

		public void Refresh()
		{
			// Counts every inquiry object, not just the selected ones.
			if (this.inquiry.Count(InquiryTableFilter.All) > 0)
			{
				// There are objects still in some inquiry so re-run
				// the collection with the current set of inquiries.
                this.RaiseChange();
			}
			else
			{
				// There are no objects left in any inquiry so show
				// the most recently created objects.
                this.RaiseMostRecent();
			}
		}

		/// <summary>
		/// Adds to the current selection; the SelectedCollectionIDs setter replaces it. IDs not in
		/// the table remain until the next UpdateSelection.
		/// </summary>
		public void SelectCollections(string IDlist)
		{
			StringList newList = null;

			newList = new StringList(IDlist);
			selectedCollectionList_.Add(newList);
		}
        #region "Indexers"
        /// <summary>
        /// Return a table using an index on the name of the table
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Table")]
        public System.Data.DataTable this[string strTableName]
        {
            get
            {
                System.Data.DataTable dtReturn = null;
                // The names must match exactly. Any other name returns null, and a null name
                // throws.
                if (strTableName.Equals("Collection"))
                {
                    dtReturn = this.collectionTable_;
                }
                else if (strTableName.Equals("KeyString"))
                {
                    dtReturn = this.keyStringTable_;
                }
                return dtReturn;
            }
        }
        #endregion
        #region "Properties"

        /// <summary>
		/// Public property for the selectedCollectionList
		/// </summary>
		public string SelectedCollectionIDs
		{
			get
			{
				return (selectedCollectionList_.ToString());
			}
			set
			{
				selectedCollectionList_ = new StringList(value);
			}
		}
        #endregion
        #region "Internal event handlers"

        /// <summary>
		/// Deal with the delete event from the inquiry
		/// </summary>
		private void RaiseDelete(RalvaVanObjectEventArgs e)
		{
            // Listeners run before the selection is trimmed, so they still see the old selection.
            this.raise_OnDelete(this, e);
            this.UpdateSelection();
        }

		/// <summary>
		/// Deal with the rename event from the inquiry
		/// </summary>
		private void RaiseRename(RalvaVanObjectEventArgs e)
		{
            this.raise_OnRename(this, e);
            this.UpdateSelection();
        }

		private void RaiseNewKeyString(RalvaVanObjectEventArgs e)
		{
            this.raise_OnNewKeyString(this, e);
            this.UpdateSelection();
        }

		private void RaiseNewObject(RalvaVanObjectEventArgs e)
		{
            this.raise_OnNewObject(this, e);
            this.UpdateSelection();
        }

		private void RaisePaste(System.EventArgs e)
		{
            this.raise_OnPaste(this, e);
            this.UpdateSelection();
        }

		#endregion
        #region "Inquiry event handlers"

        /// <summary>
        /// The refreshed tables stay in this object; the inquiry always gets null back from this
        /// handler.
        /// </summary>
        private DataTable inquiry_Change(object sender, RalvaVanEventArgs e)
		{
            this.RaiseChange();
            return null;
        }

		private void inquiry_Delete(object sender, RalvaVanObjectEventArgs e)
		{
            RaiseDelete(e);
		}
		
		private void inquiry_Rename(object sender, RalvaVanObjectEventArgs e)
		{
			RaiseRename(e);
		}

		private void inquiry_NewKeyString(object sender, RalvaVanObjectEventArgs e)
		{
			RaiseNewKeyString(e);
		}

		private void inquiry_NewObject(object sender, RalvaVanObjectEventArgs e)
		{
			this.RaiseNewObject(e);
		}

		private void inquiry_Paste(object sender, System.EventArgs e)
		{
			RaisePaste(e);
		}
        #endregion
        #region "Table functions"

		private void FillTable()
		{
			System.Data.DataSet dataSet = null;
			bool wasConnected;
			// Check to see if there is an inquiry - otherwise error
			if (inquiry.Count(InquiryTableFilter.Selected) > 0)
			{
				// Check to see if there is an open connection
				// and open one if not
				wasConnected = this.IsConnected();
				// A connection opened here is closed below; a caller's open connection is left
				// open.
				if (!wasConnected)
				{
					this.OpenConnection();
				}
				// Provide an SQL command
				DBCommandString_ =
					"	SELECT	CollectionView.FromGlobalID, CollectionView.ToGlobalID, " +
					"			CollectionView.LocalID, CollectionView.Type, KeyStringView.[Value] "+
					"	FROM	(	SELECT		N1.FromGlobalID, COUNT(N1.ToGlobalID) AS ObjectCount " +
					"				FROM		Network N1 " +
					"				WHERE		N1.ToGlobalID IN " + inquiry.ToString(InquiryTableFilter.Selected) +
					"				GROUP BY	N1.FromGlobalID " +
					"				HAVING		COUNT(N1.ToGlobalID) = "+
					System.Convert.ToString(this.inquiry.Count(InquiryTableFilter.Selected)) +
					"			) T1 INNER JOIN " +
					"			CollectionView ON T1.FromGlobalID = CollectionView.FromGlobalID LEFT OUTER JOIN " +
					"			KeyStringView ON CollectionView.ToGlobalID = KeyStringView.GlobalID " +
					"	WHERE	CollectionView.ToGlobalID NOT IN " +
					this.inquiry.getKeyStringIDs(InquiryTableFilter.Selected);

				DBCommand_ = new SqlCommand(DBCommandString_, this.DBConnection_);
				DBAdapter_ = new SqlDataAdapter(DBCommand_);
				dataSet = new DataSet();
				DBAdapter_.Fill(dataSet, "Collections");
				// Only the collection table is replaced; keyStringTable_ is left unchanged.
				collectionTable_ = dataSet.Tables["Collections"];
				// Check if this operation causes a connection and
				// close if so
				if (!wasConnected)
				{
					this.CloseConnection();
				}
			}
		}
        #endregion
        #region "Private functions"

        private void UpdateSelection()
        {
            StringList allCollectionsList=null;

            // Get all collections
            allCollectionsList = new StringList(this.getCollectionIDs(CollectionTableFilter.All));
            // Remove any collection IDs from the selectedCollectionList_ that are not in the
            // table - e.g. if collections were removed.
            this.selectedCollectionList_ = StringList.Intersection(selectedCollectionList_, allCollectionsList);
        }
        #endregion
    }
}
