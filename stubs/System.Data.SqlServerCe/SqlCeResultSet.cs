// Stands in for SqlCeResultSet of Microsoft SQL Server Compact (System.Data.SqlServerCe): a scrollable
// result, its rows read from SQLite (Microsoft.Data.Sqlite) when the command runs.
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Only forward reading and ReadFirst are offered here, whereas SQL Server Compact's result set
    /// can also move back or to any row and change rows through the cursor.
    /// </summary>
    public sealed class SqlCeResultSet
    {
        readonly string[] names;
        readonly List<object[]> rows = new List<object[]>();
        int row = -1;

        internal SqlCeResultSet(SqliteDataReader reader)
        {
            names = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = reader.GetName(i);
            }
            while (reader.Read())
            {
                object[] values = new object[names.Length];
                reader.GetValues(values);
                rows.Add(values);
            }
        }

        public bool HasRows
        {
            get { return rows.Count > 0; }
        }

        public bool Read()
        {
            if (row < rows.Count)
                row++;
            return row < rows.Count;
        }

        public bool ReadFirst()
        {
            row = 0;
            return HasRows;
        }

        public void Close()
        {
            rows.Clear();
            row = -1;
        }

        public int GetOrdinal(string name)
        {
            int i = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new IndexOutOfRangeException(name);
            return i;
        }

        object Value(int i)
        {
            if (row < 0 || row >= rows.Count)
                throw new InvalidOperationException("No data exists for the row/column.");
            return rows[row][i];
        }

        public string GetString(int i)
        {
            return (string)Value(i);
        }

        // a datetime is stored as its ticks (SqlCeParameter)
        public DateTime GetDateTime(int i)
        {
            return new DateTime(Convert.ToInt64(Value(i), CultureInfo.InvariantCulture));
        }

        public double GetDouble(int i)
        {
            return Convert.ToDouble(Value(i), CultureInfo.InvariantCulture);
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(Value(i), CultureInfo.InvariantCulture);
        }

        public long GetInt64(int i)
        {
            return Convert.ToInt64(Value(i), CultureInfo.InvariantCulture);
        }
    }
}
