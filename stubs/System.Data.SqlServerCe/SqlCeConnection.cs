// Stands in for SqlCeConnection and SqlCeEngine of Microsoft SQL Server Compact (System.Data.SqlServerCe):
// the data file is an SQLite database, opened through Mono.Data.Sqlite.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection
    {
        internal readonly SqliteConnection sqlite;

        public SqlCeConnection(string connectionString)
        {
            // datetime kept as ticks: exact, and it sorts and compares as a number
            sqlite = new SqliteConnection(connectionString + ";DateTimeFormat=Ticks");
        }

        public ConnectionState State
        {
            get { return sqlite.State; }
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            sqlite.Close();
        }
    }

    public sealed class SqlCeEngine
    {
        readonly string file;

        public SqlCeEngine(string connectionString)
        {
            file = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public void CreateDatabase()
        {
            SqliteConnection.CreateFile(file);
        }
    }
}
