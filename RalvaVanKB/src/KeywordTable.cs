/*
 * Keeps a search string and a DataTable that an OnChange handler supplies. Setting a non-blank
 * SearchString raises OnChange with null event arguments, and the handler's result replaces the
 * table.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{

	[Serializable]
	public class KeywordTable : DatabaseClient
	{
		private DataTable table_;
		private String searchString_;

		public KeywordTable(String str)
		{
			searchString_=str;
			FillTable();
		}

		public KeywordTable()
		{
			searchString_="";
		}	
		public String SearchString
		{
			get{return searchString_;}
			// Null, empty or whitespace-only values are ignored, so the old string and the old
			// table stay.
			set
			{
				if(value != null)
					if(!value.Trim().Equals(""))
					{
						searchString_=value;	
						RaiseChange();
					}
			}
		}

		

		public DataTable Table
		{
			get{return table_;}
		}
		/// <summary>
		/// The table comes from the owner, through OnChange.
		/// </summary>
		private void FillTable()
		{
			RaiseChange();
		}
		private void RaiseChange()
		{
			table_ = raise_OnChange(this,null);
		}
		public event ChangeEventHandler OnChange;
		// Wrapper method for raising the event
		protected DataTable raise_OnChange(object sender, RalvaVanEventArgs e)
		{
			if (OnChange != null) 
				return OnChange(sender, e);
			else
				return null;
		}
	}
}
