// Stands in for SqlCeCommand, SqlCeParameter, SqlCeParameterCollection and ResultSetOptions of
// Microsoft SQL Server Compact (System.Data.SqlServerCe): the command runs on SQLite through
// Microsoft.Data.Sqlite, after turning what SQLite does not take of SQL Server Compact's dialect into SQLite's.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        Scrollable = 0x10
    }

    public sealed class SqlCeParameter
    {
        public object Value { get; set; }

        // the i-th '?' marker, named @p{i} by Translate, takes the i-th parameter
        internal SqliteParameter ToSqlite(int i)
        {
            // A DateTime is bound as its Ticks, an integer, whereas SQL Server Compact keeps a
            // datetime column type of its own.
            return new SqliteParameter("@p" + i, Value is DateTime ? ((DateTime)Value).Ticks : Value);
        }
    }

    public sealed class SqlCeParameterCollection
    {
        internal readonly List<SqlCeParameter> list = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter value)
        {
            list.Add(value);
            return value;
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        readonly SqliteCommand sqlite;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            sqlite = new SqliteCommand(Translate(commandText), connection.sqlite);
        }

        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        public int ExecuteNonQuery()
        {
            Bind();
            try
            {
                return sqlite.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        /// <summary>
        /// options is ignored here, whereas in SQL Server Compact it chooses such things as whether
        /// the result set can scroll or update rows.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            Bind();
            try
            {
                using (SqliteDataReader reader = sqlite.ExecuteReader())
                {
                    return new SqlCeResultSet(reader);
                }
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }

        void Bind()
        {
            sqlite.Parameters.Clear();
            for (int i = 0; i < Parameters.list.Count; i++)
            {
                sqlite.Parameters.Add(Parameters.list[i].ToSqlite(i));
            }
        }

        static readonly Regex quotedOrMarker = new Regex(@"'(?:[^']|'')*'|\?");

        static readonly Regex createTable = new Regex(@"^(\s*create\s+table\s+(?:\[(?:[^\]]|\]\])*\]|[^\s(]+)\s*\()(.*)\)(\s*;?\s*)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        static string Translate(string sql)
        {
            // SQL Server Compact's catalogue view of the tables
            sql = sql.Replace("INFORMATION_SCHEMA.TABLES", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')");

            // Microsoft.Data.Sqlite binds by name only: the '?' markers outside 'quoted' text become @p0, @p1, ...
            int marker = 0;
            sql = quotedOrMarker.Replace(sql, q => q.Value == "?" ? "@p" + marker++ : q.Value);

            // SQL Server Compact takes a table constraint between column definitions, SQLite only after them
            Match m = createTable.Match(sql);
            if (!m.Success)
                return sql;
            List<string> items = SplitList(m.Groups[2].Value);
            Func<string, bool> isConstraint = i => i.TrimStart().StartsWith("CONSTRAINT", StringComparison.OrdinalIgnoreCase);
            // For example, CREATE TABLE t (a INT, CONSTRAINT pk PRIMARY KEY (a), b INT) becomes
            // CREATE TABLE t (a INT, b INT, CONSTRAINT pk PRIMARY KEY (a)). SQL Server Compact
            // itself runs the text unchanged.
            return m.Groups[1].Value + string.Join(",", items.Where(i => !isConstraint(i)).Concat(items.Where(isConstraint))) + ")" + m.Groups[3].Value;
        }

        // splits at the commas outside parentheses and [bracketed] names
        static List<string> SplitList(string body)
        {
            List<string> items = new List<string>();
            int depth = 0, start = 0;
            bool bracket = false;
            for (int i = 0; i < body.Length; i++)
            {
                char c = body[i];
                if (bracket)
                {
                    if (c == ']' && i + 1 < body.Length && body[i + 1] == ']')
                        i++;
                    else if (c == ']')
                        bracket = false;
                }
                else if (c == '[')
                    bracket = true;
                else if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                else if (c == ',' && depth == 0)
                {
                    items.Add(body.Substring(start, i - start));
                    start = i + 1;
                }
            }
            items.Add(body.Substring(start));
            return items;
        }
    }
}
