// Stand-in for VistaDB's ADO.NET provider (VistaDB.Provider), the embedded database engine that
// LocalRalvavanAccounts (018) reads its accounts from. VistaDB cannot be had here, so each call
// hands on to SQLite through Mono's Mono.Data.Sqlite: the database that "Data Source" names is a
// SQLite file. Like VistaDB, opening a database that is not there fails. Only the members the
// project calls.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace VistaDB.Provider
{
    public class VistaDBConnection : IDisposable
    {
        SqliteConnection connection;

        public VistaDBConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder();
            given.ConnectionString = connectionString;
            object file;
            given.TryGetValue("Data Source", out file);
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = file as string;
            sqlite.FailIfMissing = true;
            connection = new SqliteConnection(sqlite.ConnectionString);
        }

        public ConnectionState State
        {
            get { return connection.State; }
        }

        public VistaDBCommand CreateCommand()
        {
            return new VistaDBCommand(connection.CreateCommand());
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public class VistaDBCommand
    {
        SqliteCommand command;

        internal VistaDBCommand(SqliteCommand command)
        {
            this.command = command;
        }

        public string CommandText
        {
            get { return command.CommandText; }
            set { command.CommandText = value; }
        }

        public VistaDBDataReader ExecuteReader()
        {
            return new VistaDBDataReader(command.ExecuteReader());
        }
    }

    public class VistaDBDataReader : IDisposable
    {
        SqliteDataReader reader;

        internal VistaDBDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
