using System;
using System.Data;

namespace RalvaVan
{
	/// <summary>
	/// The inquiry's table, one row an object (GlobalID, LocalID, ObjectType, Value, Selected),
	/// and the views, counts and ID lists of it that the filters choose.
	/// </summary>
	public partial class Inquiry
	{
		public Inquiry()
		{
			table_ = new DataTable("Inquiry");
			table_.Columns.Add("GlobalID", typeof(long));
			table_.Columns.Add("LocalID", typeof(string));
			table_.Columns.Add("ObjectType", typeof(int));
			table_.Columns.Add("Value", typeof(string));
			table_.Columns.Add("Selected", typeof(bool));
		}

		/// <summary>
		/// An object that is in the inquiry already is updated, so none is listed twice.
		/// </summary>
		private void put(string gID, string lID,
			string objType, string value, bool selected)
		{
			DataRow row = null;
			DataRow[] rows = table_.Select("GlobalID=" + gID);

			if(rows.Length > 0)
				row = rows[0];
			else
				row = table_.NewRow();
			row["GlobalID"] = gID;
			row["LocalID"] = lID;
			row["ObjectType"] = objType;
			row["Value"] = value;
			row["Selected"] = selected;
			if(rows.Length == 0)
				table_.Rows.Add(row);
		}

		/// <summary>
		/// Takes the rows of the filter out without raising OnChange; the owner refreshes.
		/// </summary>
		public void Clear(InquiryTableFilter itFilter)
		{
			DataView dv = this[itFilter];
			for(int i=dv.Count-1; i>=0; i--)
				dv.Delete(i);
		}

		public int Count(InquiryTableFilter itFilter)
		{
			return this[itFilter].Count;
		}

		public int get_Count(InquiryTableFilter itFilter)
		{
			return Count(itFilter);
		}

		/// <summary>
		/// The GlobalIDs of the filter's rows as an IN list, "(1,2)", or "(NULL)".
		/// </summary>
		public string ToString(InquiryTableFilter itFilter)
		{
			return IDs(this[itFilter]);
		}

		public string getKeyStringIDs(InquiryTableFilter itFilter)
		{
			DataView dv = this[itFilter];
			dv.RowFilter = (dv.RowFilter.Equals("") ? "" : dv.RowFilter + " AND ") +
				"ObjectType=" + KeyString.Type;
			return IDs(dv);
		}

		/// <summary>
		/// Selects ("true") or unselects ("false") the object, which changes the collections.
		/// </summary>
		public void EnableItem(string gID, string enabled)
		{
			DataRow[] rows = table_.Select("GlobalID=" + gID);
			if(rows.Length > 0)
			{
				rows[0]["Selected"] = enabled;
				RaiseChange();
			}
		}

		public DataView this[InquiryTableFilter itFilter]
		{
			get
			{
				string filter = "";
				if(itFilter == InquiryTableFilter.Selected)
					filter = "Selected=true";
				else if(itFilter == InquiryTableFilter.Unselected)
					filter = "Selected=false";
				else if(itFilter == InquiryTableFilter.Content)
					filter = "ObjectType<>" + KeyString.Type;
				return new DataView(table_, filter, "", DataViewRowState.CurrentRows);
			}
		}

		private static string IDs(DataView dv)
		{
			StringList sl = new StringList();
			for(int i=0; i<dv.Count; i++)
				sl.Add(dv[i]["GlobalID"].ToString());
			return sl.ToString();
		}
	}
}
