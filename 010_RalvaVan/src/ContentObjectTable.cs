using System;
using System.Data;

namespace RalvaVan
{
	/// <summary>
	/// Summary description for ContentObjectTable.
	/// </summary>
	[Serializable]
	public abstract class ContentObjectTable : DatabaseClient
	{
        protected string mTableName;
        protected System.Data.DataTable dataTable;

        /// <summary>
        /// Derived classes supply Table and FillTable and set mTableName and dataTable themselves.
        /// </summary>
        public ContentObjectTable()
        {
        }

        public abstract System.Data.DataTable Table { get;}

        public abstract void FillTable();
    }
}
