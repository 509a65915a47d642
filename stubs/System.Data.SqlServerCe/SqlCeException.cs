// Stands in for SqlCeException of Microsoft SQL Server Compact (System.Data.SqlServerCe): an error of
// SQLite (Microsoft.Data.Sqlite), told in SQL Server Compact's words where its callers read them.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeException : DbException
    {
        internal SqlCeException(SqliteException e)
            : base(Describe(e), e)
        {
        }

        static string Describe(SqliteException e)
        {
            if (e.SqliteErrorCode == raw.SQLITE_CONSTRAINT && e.Message.Contains("UNIQUE"))
                return "A duplicate value cannot be inserted into a unique index. [ " + e.Message + " ]";
            return e.Message;
        }
    }
}
