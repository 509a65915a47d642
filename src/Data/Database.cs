/*
 * Holds one shared SQL Server Compact connection to a database file in the application folder,
 * used through static methods. StartUp builds the file path and connection string, then creates
 * the file or opens the existing one. Shutdown closes and clears the connection, and
 * DeleteDatabase shuts down before it removes the file. Open and every command take the one sync
 * lock and use the shared connection, so a command run before StartUp, or after Shutdown, has no
 * connection to work on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.IO;
using ChartSellaVik.Helper;


namespace ChartSellaVik.Data
{
    public static class Database
    {
        #region Definitions
        // the earliest date a SQL Server Compact datetime holds: "never" for a date that is stored
        public static readonly DateTime MinDateTime = SqlDateTime.MinValue.Value;

        /// <summary>
        /// Guards the connection field. Open, Shutdown and each command take this lock, so no
        /// command runs while another thread replaces or closes the connection.
        /// </summary>
        static readonly object sync = new object();
        static SqlCeConnection connection;
        static string connectionString;
        static string fileName;
        #endregion

        /// <summary>
        /// False before StartUp and after Shutdown. Also false when Open failed, because connection
        /// is then set but not open.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                return connection != null && connection.State == ConnectionState.Open;
            }
        }

        public static void StartUp()
        {
            fileName = Path.Combine(Program.AppFilePath, "prices.sdf");
            connectionString = "Data Source=" + fileName;
            // A failure to create or open the database is only logged, so the program goes on with
            // IsConnected false.
            try
            {
                // A missing file is created empty, and CreateDatabase then opens it. An existing
                // file is only opened.
                if (!File.Exists(fileName))
                {
                    CreateDatabase();
                }
                else
                {
                    Open();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Could not open the database " + fileName + ": " + e.Message);
            }
        }

        public static void Shutdown()
        {
            lock (sync)
            {
                if (connection != null)
                {
                    connection.Close();
                    // Cleared so that IsConnected turns false and a later Open builds a new
                    // connection.
                    connection = null;
                }
            }
        }

        static void Open()
        {
            lock (sync)
            {
                connection = new SqlCeConnection(connectionString);
                connection.Open();
            }
        }

        public static void DeleteDatabase()
        {
            // Closes the connection first, so no open connection is left on the file being
            // deleted.
            Shutdown();
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public static void CreateDatabase()
        {
            // Makes an empty database file from connectionString, then opens the shared connection
            // to it.
            new SqlCeEngine(connectionString).CreateDatabase();
            Open();
        }

        public static bool TableExists(string table)
        {
            // Looks the table up in the schema views. Each single quote in the name is doubled so
            // it stays inside the string literal: a'b becomes a''b.
            SqlCeResultSet result = GetResult(string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}'", table.Replace("'", "''")));
            bool exists = result.HasRows;
            // Only HasRows is needed, so the result set is closed at once.
            result.Close();
            return exists;
        }

        /// <summary>
        /// Shortcut for running a statement that has no parameters.
        /// </summary>
        public static void ExecuteNonQuery(string sql)
        {
            Query q = new Query();
            q.SQL = sql;
            q.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns a scrollable result set that the caller must close, as TableExists does.
        /// </summary>
        public static SqlCeResultSet GetResult(string sql)
        {
            lock (sync)
            {
                using (SqlCeCommand command = new SqlCeCommand(sql, connection))
                {
                    return command.ExecuteResultSet(ResultSetOptions.Scrollable);
                }
            }
        }

        /// <summary>
        /// A SQL statement plus the parameters that fill its '?' markers, run under the shared lock
        /// on the shared connection.
        /// </summary>
        public class Query
        {
            public string SQL;
            List<SqlCeParameter> parameters = new List<SqlCeParameter>();

            // the SQL's '?' markers take the parameters in the order they are added
            public void AddTimeParam(string name, DateTime value)
            {
                SqlCeParameter p = new SqlCeParameter();
                p.Value = value;
                parameters.Add(p);
            }

            public void ExecuteNonQuery()
            {
                lock (sync)
                {
                    using (SqlCeCommand command = new SqlCeCommand(SQL, connection))
                    {
                        foreach (SqlCeParameter p in parameters)
                        {
                            command.Parameters.Add(p);
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// Shows the statement text when the query is printed or inspected.
            /// </summary>
            public override string ToString()
            {
                return SQL;
            }
        }
    }
}
