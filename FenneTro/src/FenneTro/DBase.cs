using System;
using System.Collections;

namespace FenneTro
{
	/// <summary>
	/// A database on the server with its files (DBFile), as SQLEngine.EnumDatabases lists them.
	/// </summary>
	public class DBase
	{
		public string Database = "";
		public ArrayList Files = new ArrayList();
	}

	/// <summary>
	/// One file of a database: data or log, its path and its size in KB.
	/// </summary>
	public class DBFile
	{
		public bool IsLogfile;
		public string FileName = "";
		public long FileSize;
	}

	/// <summary>
	/// One row of PCSECRETARY's UserTable, as the user list shows it.
	/// </summary>
	public class DBUser
	{
		public long UserId;
		public string Email = "";
		public string FirstName = "";
		public string LastName = "";
	}
}
