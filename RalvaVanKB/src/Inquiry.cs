using System;
using System.Windows.Forms;
using System.Data;

namespace RalvaVan
{
	/// <summary>
	/// Summary description for Inquiry.
	/// Inquiry is a class to be used by explorer classes
	/// on client side. Inquiry has only one DataTable as
	/// a repository for explorers. This table is kept on a 
	/// server side and it works as a message exchange repository
	/// between cilent explorer and server inquiry instance.
	/// When changes need to be sent from client explorer, it has
	/// to write DataSet and call insert or update or delete methods of
	/// DataAdapter. Server side receives events that RalvaVan objects 
	/// (db or dbt) has changed data. In this case, server side inquiry 
	/// instance has to send events to tell clients that data
	/// has changed. Inquiry instance on the client receives the event and
	/// invokes appropreate event to its client object. 
	/// </summary>
	[Serializable()]
	public partial class Inquiry
	{
		private DataTable table_;

		/// <summary>
		/// Only rows with Selected true are copied. OnChange is raised once after all rows are
		/// added, and not at all when no row is selected.
		/// </summary>
		public void add(DataTable inqTable)
		{
			DataView dv = null;
			int rows = 0;

			dv = new DataView(inqTable, 
				"Selected=true", "",
				DataViewRowState.CurrentRows);
			rows = dv.Count;
			if(rows > 0)
			{
				for(int i=0; i<rows; i++)
					put(dv[i]["GlobalID"].ToString(), 
						dv[i]["LocalID"].ToString(),
						dv[i]["ObjectType"].ToString(),
						dv[i]["Value"].ToString());
				RaiseChange();
			}
		}
		public void add(ContentObject cObject)
		{
			add(cObject.GlobalID,
				cObject.LocalID,
				cObject.GetType(),
				cObject.Description);			
		}
		/// <summary>
		/// OnChange is raised only for selected entries, so unselected entries are added without
		/// notifying views.
		/// </summary>
		public void add(string gID, string lID, 
			string objType, string value, bool selected)
		{			
			put(gID, lID, objType, value, selected);
			if(selected)
				RaiseChange();
		}
		public void add(string gID, string lID,
			string objType, string value)
		{
			put(gID, lID, objType, value);
			RaiseChange();
		}
		/// <summary>
		/// Each entry is parsed by ObjectInfo. Only one OnChange is raised, after the whole list
		/// has been added.
		/// </summary>
		public void add(StringList gIDList, bool selected)
		{
			ObjectInfo oi = null;			
			for(int i=0; i<gIDList.Count; i++)
			{
				oi = new ObjectInfo(gIDList[i]);
				put(oi.GlobalID,
					oi.LocalID,
					oi.Type, oi.Description,
					selected);
			}
			if(selected)
				RaiseChange();
		}

		public void add(KeyString ksToAdd, bool selected)
		{			
			put(ksToAdd.GlobalID,
				ksToAdd.LocalID,
				KeyString.Type, ksToAdd.Value,
				selected);
			if(selected)
				RaiseChange();			
		}
		public void add(KeyString ksToAdd)
		{
			add(ksToAdd, true);
		}
		public void Refresh()
		{
			RaiseChange();
		}
		public void remove(StringList sl)
		{
			DataView dv = null;
			dv = table_.DefaultView;			
			// The filter text comes from StringList.ToString, so a list of a and b gives "GlobalID
			// IN (a,b)" and an empty list gives "GlobalID IN (NULL)".
			dv.RowFilter = "GlobalID IN " + sl.ToString();
			int rows = dv.Count;
			if(rows > 0)
			{
				// this remove the return rows form inquiry table.
				for(int i=rows-1; i>=0; i--)
					dv.Delete(i);
				RaiseChange();
			}												
			// Clears the filter so the shared DefaultView shows every row again.
			dv.RowFilter = "";
		}
		public void remove(string gID)
		{			
			DataView dv = null;
			dv = table_.DefaultView;
			dv.RowFilter = "GlobalID=" + gID;
			int rows = dv.Count;
			if(rows > 0)
			{
				// this remove the return rows form inquiry table.
				dv.Delete(0);
				RaiseChange();
			}				
			dv.RowFilter = "";
		}

		public void remove(KeyString ksToRemove)
		{
			DataView dv = null;
			dv = table_.DefaultView;
			dv.RowFilter = "GlobalID=" + ksToRemove.GlobalID;
			int rows = dv.Count;
			if(rows > 0)
			{
				// this remove the return rows form inquiry table.
				dv.Delete(0);
				RaiseChange();
			}						
			dv.RowFilter = "";
		}

		/// <summary>
		/// Only raises OnDelete with the stored type. The row stays in the table, and DefaultView
		/// keeps this GlobalID filter afterwards.
		/// </summary>
		public void DeleteObject(string gID)
		{
			DataView dv = null;
			string objType = null;
			dv = table_.DefaultView;
			dv.RowFilter = "GlobalID=" + gID;
			int rows = dv.Count;
			if(rows > 0)
			{
				objType = dv[0]["ObjectType"].ToString();
				RaiseDelete(gID, objType);				
			}				
		}
		public void RenameObject(string gID, string newString)
		{
			DataView dv = null;
			int index;
			string objType = null;
			
			dv = table_.DefaultView;
			// DataView.Find searches on the sort key, so the sort must be on GlobalID. The sort
			// stays set on DefaultView after this method returns.
			dv.Sort = "GlobalID";
			index = dv.Find(gID);
			if(index != -1)
			{
				objType = dv[index]["ObjectType"].ToString();
				// The row is deleted before OnRename fires, so rename handlers see the table
				// without it.
				dv.Delete(index);
				RaiseRename(gID, objType, newString);
			}
			
		}
		public void NewKeyString(string gID, string newString)
		{
			RaiseNewKeyString(gID, newString);
		}
		public void NewKeyString(string newString)
		{
			RaiseNewKeyString(newString);
		}
		public void NewObject(string gID, string lID,
			string objType, string objValue)
		{
			RaiseNewObject(gID, lID, objType, objValue);
		}
		public void Paste()
		{
			RaisePaste();
		}
		public void queryAgain()
		{
			RaiseChange();
		}
		public DataTable Table
		{
			get
			{
				return table_;
			}
		}
		
		private void put(string gID, string lID,
			string objType, string value)
		{			
			put(gID, lID, objType, value, true);
		}
		private void RaiseChange()
		{
			raise_OnChange(this, null);
		}
		private void RaiseDelete(string gID, string objType)
		{			
			raise_OnDelete(this,
				new RalvaVanObjectEventArgs(gID, objType));
		}
		private void RaiseRename(string gID, string objType, 
			string newString)
		{
			raise_OnRename(this,
				new RalvaVanObjectEventArgs(gID, objType, newString));
		}
		private void RaiseNewKeyString(string gID, string newString)
		{


			// gID is passed as both the global and the local ID.
			raise_OnNewKeyString(this,
				new RalvaVanObjectEventArgs(
				gID, gID, newString));
		}
		private void RaiseNewKeyString(string newString)
		{
			raise_OnNewKeyString(this,
				new RalvaVanObjectEventArgs("", "", newString));
		}
		private void RaiseNewObject(string gID, 
			string lID, string objType, string objValue)
		{
		
			raise_OnNewObject(this,
				new RalvaVanObjectEventArgs(gID, lID, objType, objValue));
		}
		private void RaisePaste()
		{
			// Paste carries no data, so handlers get null event args.
			raise_OnPaste(this, null);
		}		
		#region event implementations
		public event ChangeEventHandler OnChange;
		/// <summary>
		/// With several subscribers, the delegate returns the last handler's table. Returns null
		/// when there are no subscribers.
		/// </summary>
		protected DataTable raise_OnChange(object sender, RalvaVanEventArgs eInfo)
		{
			if(OnChange != null)
				return OnChange(sender, eInfo);
			else
				return null;
		}
		public event DeleteEventHandler OnDelete;
		protected void raise_OnDelete(object sender, RalvaVanObjectEventArgs eInfo)
		{
			if(OnDelete != null)
				OnDelete(sender, eInfo);
		}
		public event RenameEventHandler OnRename;
		protected void raise_OnRename(object sender, RalvaVanObjectEventArgs eInfo)
		{
			if(OnRename != null)
				OnRename(sender, eInfo);
		}
		public event NewKeyStringEventHandler OnNewKeyString;
		protected void raise_OnNewKeyString(object sender, RalvaVanObjectEventArgs eInfo)
		{
			if(OnNewKeyString != null)
				OnNewKeyString(sender, eInfo);
		}
		public event NewObjectEventHandler OnNewObject;
		protected void raise_OnNewObject(object sender, RalvaVanObjectEventArgs eInfo)
		{
			if(OnNewObject != null)
				OnNewObject(sender, eInfo);
		}
		public event PasteEventHandler OnPaste;
		protected void raise_OnPaste(object sender, EventArgs eInfo)
		{
			if(OnPaste != null)
				OnPaste(sender, eInfo);
		}
		#endregion
		
	}
}
