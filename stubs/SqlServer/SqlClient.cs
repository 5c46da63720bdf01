// Stand-in for the System.Data.SqlClient client and the SQL Server behind it (not the real package):
// only the members SyncDhis2ElmisOrders calls, handing the work to SQLite (Microsoft.Data.Sqlite)
// after TSql.Rewrite. SQLite's errors come out as SqlException.
namespace System.Data.SqlClient
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using Microsoft.Data.Sqlite;

    public sealed class SqlException : DbException
    {
        internal SqlException(Exception inner) : base(inner.Message, inner) { }

        internal static T Wrap<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (SqliteException e)
            {
                throw new SqlException(e);
            }
        }
    }

    public sealed class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection sqlite;

        public SqlConnection(string connectionString)
        {
            sqlite = new SqliteConnection(connectionString);
            sqlite.CreateCollation("TSQL", (x, y) => string.Compare(x.TrimEnd(' '), y.TrimEnd(' '), StringComparison.OrdinalIgnoreCase));
        }

        public void Open() => SqlException.Wrap(() => { sqlite.Open(); return 0; });

        public void Close() => sqlite.Close();

        public void Dispose() => sqlite.Dispose();
    }

    public sealed class SqlParameter
    {
        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class SqlParameterCollection : List<SqlParameter>
    {
        public SqlParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    public sealed class SqlCommand
    {
        public SqlCommand() { }

        public SqlCommand(string commandText, SqlConnection connection = null)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        /// <summary>
        /// CommandType is never read here, so StoredProcedure still runs CommandText as SQL text,
        /// unlike SqlClient, which calls the named procedure.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlConnection Connection { get; set; }
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public int ExecuteNonQuery() => SqlException.Wrap(() => Sqlite().ExecuteNonQuery());

        internal SqliteCommand Sqlite()
        {
            SqliteCommand command = Connection.sqlite.CreateCommand();
            command.CommandText = TSql.Rewrite(CommandText);
            foreach (SqlParameter parameter in Parameters)
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            return command;
        }
    }

    public sealed class SqlDataAdapter : IDisposable
    {
        public SqlCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable) => Fill(reader => Load(reader, dataTable));

        // Each result set of the command becomes a table: Table, Table1, ...
        public int Fill(DataSet dataSet) => Fill(reader =>
        {
            int rows = 0;
            do
            {
                var table = new DataTable(dataSet.Tables.Count == 0 ? "Table" : "Table" + dataSet.Tables.Count);
                rows += Load(reader, table);
                dataSet.Tables.Add(table);
            } while (reader.NextResult());
            return rows;
        });

        // As SqlDataAdapter does, opens a closed connection for the fill and closes it again.
        int Fill(Func<SqliteDataReader, int> load) => SqlException.Wrap(() =>
        {
            SqliteConnection connection = SelectCommand.Connection.sqlite;
            bool opened = connection.State != ConnectionState.Open;
            if (opened)
                connection.Open();
            try
            {
                using (SqliteDataReader reader = SelectCommand.Sqlite().ExecuteReader())
                    return load(reader);
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        });

        static int Load(SqliteDataReader reader, DataTable table)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                table.Columns.Add(reader.GetName(i), ColumnType(reader.GetDataTypeName(i).ToUpperInvariant()));
            int rows = 0;
            for (; reader.Read(); rows++)
                table.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
            return rows;
        }

        // SQL Server's column types as .NET reads them: whole numbers, decimals, and text for the rest.
        static Type ColumnType(string declared)
        {
            // Any declared type containing INT gives long, and DATE or DATETIME gives string,
            // whereas SqlClient gives int for INT and DateTime for dates.
            if (declared.Contains("INT"))
                return typeof(long);
            if (declared.Contains("DEC") || declared.Contains("NUM") || declared.Contains("MONEY"))
                return typeof(decimal);
            if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB"))
                return typeof(double);
            return typeof(string);
        }

        public void Dispose() { }
    }

    // Copies a DataTable's rows into a table, column by column in position, as SqlBulkCopy maps them.
    public sealed class SqlBulkCopy : IDisposable
    {
        readonly SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection)
        {
            this.connection = connection;
        }

        public string DestinationTableName { get; set; }
        /// <summary>
        /// BatchSize is never read, and every row is inserted by its own command, whereas
        /// SqlBulkCopy sends rows in batches of that size.
        /// </summary>
        public int BatchSize { get; set; }

        public void WriteToServer(DataTable table)
        {
            var names = Enumerable.Range(0, table.Columns.Count).Select(i => "@p" + i).ToArray();
            foreach (DataRow row in table.Rows)
            {
                var insert = new SqlCommand("INSERT INTO " + DestinationTableName + " VALUES (" + string.Join(",", names) + ")", connection);
                for (int i = 0; i < names.Length; i++)
                    insert.Parameters.AddWithValue(names[i], row[i]);
                insert.ExecuteNonQuery();
            }
        }

        public void Dispose() { }
    }
}
