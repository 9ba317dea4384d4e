using System;
using System.Collections;

namespace FenneTro
{
	/// <summary>
	/// The jobs FormMain asks of a database engine: the server connection, the user accounts with
	/// their databases, and the admin password with its hint. SQLEngine is the SQL Server one.
	/// </summary>
	public interface IDbEngine
	{
		event EventHandler ScriptEvent;

		void SetDescription(string description);
		string GetDescription();
		void SetSite(string site);
		string GetSite();
		void SetDbPicture(string picture);
		string GetDbPicture();
		bool SetConnection(string connection);
		string GetConnection();

		int EnumUsers(ref ArrayList Users);
		long CreateUser(string email, string firstname, string lastname, string hashedpwd);
		long UpdateUser(long uid, string email, string firstname, string lastname, string hashedpwd);
		long CheckUser(string email);
		long CheckUser(string email, long uid);
		long DropUser(long uid);

		bool isAdminPasswordSet();
		bool SetPassword(string hash, string hint);
		string GetPassword();
		string GetPasswordHint();
	}
}
