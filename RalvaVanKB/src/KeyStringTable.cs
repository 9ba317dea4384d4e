/*
 * Holds key-string tables for a search keyword but fetches no data itself. Each fill raises
 * OnChange with an argument that names the kind of lookup, and the table returned by the
 * subscribed handler is stored in the field for that kind. In this class only the keyword lookup
 * is raised, from the keyword constructor, so the string and ID tables and their search fields are
 * never set here.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace RalvaVan
{
	[Serializable]
	public class KeyStringTable : DatabaseClient
	{
		private String searchString_;
		private String searchKeyStringIDs_;
		private Keyword searchKeyword_;
		private DataTable tableByString_;
		private DataTable tableByKeyword_;
		private DataTable tableByKeyStringIDs_;

		public KeyStringTable(Keyword kWord) 
		{ 
			searchKeyword_=kWord;
			FillTable();
		}

		public KeyStringTable()
		{ }


		public String SearchString
		{
			get{return searchString_;}
		}
		public Keyword SearchKeyword
		{
			get{return searchKeyword_;}
		}
		public String SearchKeyStringIDs
		{
			get{return searchKeyStringIDs_;}
		}	
		/// <summary>
		/// The argument must match one of the three names exactly, including case. Any other
		/// argument leaves every table unchanged.
		/// </summary>
		private void RaiseChange(RalvaVanEventArgs e)
		{
			if(e.RalvaVanArgument.Equals("ByString"))
				tableByString_ = raise_OnChange(this,e);
			else if(e.RalvaVanArgument.Equals("ByKeyword"))
				tableByKeyword_ = raise_OnChange(this,e);
			else if(e.RalvaVanArgument.Equals("ByKeyStringIDs"))
				tableByKeyStringIDs_ = raise_OnChange(this,e);
		}
		/// <summary>
		/// The key strings of the search keyword come from the owner, through OnChange.
		/// </summary>
		private void FillTable()
		{
			RaiseChange(new RalvaVanEventArgs("ByKeyword"));
		}
		public static String Type
		{
			get{return type_;}
		}

		public event ChangeEventHandler OnChange;
		// Wrapper method for raising the event
		protected DataTable raise_OnChange(object sender, RalvaVanEventArgs e)
		{
			// When no handler is attached the result is null, and RaiseChange stores that null
			// over the previous table.
			if (OnChange != null) 
				return OnChange(sender, e);
			else
				return null;
		}



		/// <summary>
		/// Copied from KeyString.Type once, when the type is initialized, and not read again
		/// afterwards.
		/// </summary>
		private static String type_ = KeyString.Type;

	}

		


}
