// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which runs only on Windows: the members
// the program calls, handing the work on to SQLite through Mono.Data.Sqlite. Values come back with
// the types that SQL Server Compact gives (INT as Int32, NUMERIC as Decimal with its scale, ...).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private string file;

        public SqlCeEngine(string connectionString) { file = FileOf(connectionString); }

        public void CreateDatabase()
        {
            // An existing file raises IOException in this stub, whereas SQL Server Compact raises
            // a SqlCeException.
            if (File.Exists(file)) throw new IOException("The database file already exists: " + file);
            SqliteConnection.CreateFile(file);
        }

        // The file of "Data Source='...'; LCID=...; Password='...';" (LCID and Password are not used).
        internal static string FileOf(string connectionString)
        {
            Match m = Regex.Match(connectionString, @"Data Source\s*=\s*'?([^';]*)", RegexOptions.IgnoreCase);
            return m.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal SqliteConnection inner;

        public SqlCeConnection(string connectionString)
        {
            inner = new SqliteConnection("Data Source=" + SqlCeEngine.FileOf(connectionString) + ";FailIfMissing=True");
        }

        public ConnectionState State { get { return inner.State; } }
        public void Open() { inner.Open(); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
        public SqlCeCommand CreateCommand() { return new SqlCeCommand(this); }
    }

    public class SqlCeParameter
    {
        internal string name;
        internal object value;

        public SqlCeParameter(string parameterName, object value) { name = parameterName; this.value = value; }
    }

    public class SqlCeCommand : IDisposable
    {
        private SqlCeConnection conn;
        public string CommandText;
        public CommandType CommandType = CommandType.Text;
        public readonly List<SqlCeParameter> Parameters = new List<SqlCeParameter>();

        internal SqlCeCommand(SqlCeConnection conn) { this.conn = conn; }

        private SqliteCommand create()
        {
            SqliteCommand cmd = conn.inner.CreateCommand();
            if (CommandType == CommandType.TableDirect) cmd.CommandText = "SELECT * FROM " + CommandText;
            // SQLite numbers a row by itself through an INTEGER primary key, where SQL Server
            // Compact has IDENTITY, and the catalogue of tables is sqlite_master.
            else cmd.CommandText = Regex.Replace(CommandText, @"\bINT\b([^,]*)\s+IDENTITY\b", "INTEGER$1", RegexOptions.IgnoreCase)
                .Replace("INFORMATION_SCHEMA.TABLES", "(SELECT name TABLE_NAME FROM sqlite_master WHERE type='table')");
            foreach (SqlCeParameter p in Parameters) cmd.Parameters.Add(new SqliteParameter(p.name, p.value));
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = create()) return cmd.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            SqlCeDataReader r = ExecuteReader();
            return r.Read() ? r[0] : null;
        }

        public SqlCeDataReader ExecuteReader()
        {
            using (SqliteCommand cmd = create())
            using (SqliteDataReader r = cmd.ExecuteReader())
                return new SqlCeDataReader(conn.inner, r);
        }

        /// <summary>
        /// This Dispose does nothing, because each Execute call makes and disposes its own SQLite
        /// command.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// Holds the rows of a query, read at once, so the connection is free for other statements
    /// while the program walks them.
    /// </summary>
    public class SqlCeDataReader
    {
        internal string[] names;
        internal string[] types;
        internal List<object[]> rows = new List<object[]>();
        private int current = -1;

        internal SqlCeDataReader(SqliteConnection conn, SqliteDataReader r)
        {
            names = new string[r.FieldCount];
            string[] decl = new string[r.FieldCount];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = r.GetName(i);
                decl[i] = r.GetDataTypeName(i);
            }
            while (r.Read())
            {
                object[] row = new object[names.Length];
                r.GetValues(row);
                rows.Add(row);
            }
            r.Close();
            types = new string[names.Length];
            Dictionary<string, string> columns = null;
            for (int i = 0; i < names.Length; i++)
            {
                // A computed column (SUM(IQUA) IQUA) has no declared type: it takes the type of
                // the table column of its name, else that of its values.
                if (decl[i] == string.Empty)
                {
                    if (columns == null) columns = declaredColumns(conn);
                    if (!columns.TryGetValue(names[i].ToUpper(), out decl[i])) decl[i] = valueType(i);
                }
                types[i] = decl[i].ToUpper();
                foreach (object[] row in rows) row[i] = convert(row[i], types[i]);
            }
        }

        private static Dictionary<string, string> declaredColumns(SqliteConnection conn)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            List<string> tables = new List<string>();
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                using (SqliteDataReader r = cmd.ExecuteReader()) while (r.Read()) tables.Add(r.GetString(0));
                foreach (string t in tables)
                {
                    cmd.CommandText = "PRAGMA table_info(\"" + t + "\")";
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read()) d[r.GetString(1).ToUpper()] = r.GetString(2);
                }
            }
            return d;
        }

        private string valueType(int i)
        {
            foreach (object[] row in rows)
            {
                if (row[i] is long) return "INT";
                if (row[i] is double) return "NUMERIC";
            }
            return "NVARCHAR";
        }

        private static object convert(object v, string type)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            switch (baseType(type))
            {
                case "INT": case "INTEGER": return Convert.ToInt32(v);
                case "SMALLINT": return Convert.ToInt16(v);
                case "TINYINT": return Convert.ToByte(v);
                case "DATETIME": return Convert.ToDateTime(v);
                case "NVARCHAR": return Convert.ToString(v);
                case "NUMERIC":
                    // NUMERIC(15,4) keeps four decimals, as 2.5 comes back 2.5000.
                    Match m = Regex.Match(type, @",\s*(\d+)");
                    decimal d = Convert.ToDecimal(v);
                    return m.Success ? decimal.Parse(d.ToString("F" + m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture) : d;
            }
            return v;
        }

        private static string baseType(string type)
        {
            int i = type.IndexOf('(');
            return (i < 0 ? type : type.Substring(0, i)).Trim();
        }

        internal int FieldCount { get { return names.Length; } }
        internal Type fieldType(int i)
        {
            foreach (object[] row in rows) if (!(row[i] is DBNull)) return row[i].GetType();
            return typeof(object);
        }

        public bool Read() { return ++current < rows.Count; }
        public object this[int i] { get { return rows[current][i]; } }
        public object this[string name] { get { return rows[current][GetOrdinal(name)]; } }

        public int GetOrdinal(string name)
        {
            for (int i = 0; i < names.Length; i++)
                if (string.Compare(names[i], name, StringComparison.OrdinalIgnoreCase) == 0) return i;
            throw new IndexOutOfRangeException(name);
        }

        // The base type name: "numeric", "datetime", "nvarchar", "int", ... without its length.
        public string GetDataTypeName(int i)
        {
            string t = baseType(types[i]).ToLower();
            return t == "integer" ? "int" : t;
        }

        /// <summary>
        /// Close does nothing in this stub, since the constructor has already read every row and
        /// closed the SQLite reader.
        /// </summary>
        public void Close() { }
    }

    public class SqlCeDataAdapter : IDisposable
    {
        private SqlCeCommand cmd;

        public SqlCeDataAdapter(SqlCeCommand selectCommand) { cmd = selectCommand; }

        public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
        {
            SqlCeDataReader r = cmd.ExecuteReader();
            DataTable dt = dataSet.Tables.Contains(srcTable) ? dataSet.Tables[srcTable] : dataSet.Tables.Add(srcTable);
            for (int i = 0; i < r.FieldCount; i++)
                if (!dt.Columns.Contains(r.names[i])) dt.Columns.Add(r.names[i], r.fieldType(i));
            int n = 0;
            // A maxRecords of 0 fills no rows in this stub, whereas ADO.NET's Fill takes 0 to mean
            // every row after startRecord.
            for (int k = startRecord; k < r.rows.Count && n < maxRecords; k++, n++) dt.Rows.Add(r.rows[k]);
            return n;
        }

        public void Dispose() { }
    }
}
