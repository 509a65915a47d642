// Stands in for SqlCeConnection and SqlCeEngine of Microsoft SQL Server Compact (System.Data.SqlServerCe):
// the data file is an SQLite database, opened through Microsoft.Data.Sqlite.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection
    {
        internal readonly SqliteConnection sqlite;

        public SqlCeConnection(string connectionString)
        {
            // unpooled, so that the data file is let go when the connection closes
            sqlite = new SqliteConnection(connectionString + ";Pooling=False");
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

        // opening a connection creates the data file
        public void CreateDatabase()
        {
            using (SqliteConnection c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString()))
            {
                c.Open();
            }
        }
    }
}
