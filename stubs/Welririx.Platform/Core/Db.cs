// Stand-in for the Welririx platform: the database layer (one SQLite file through Mono.Data.Sqlite). Not the real product.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    public static class Db
    {
        private static readonly object CreateLock = new object();
        private static readonly HashSet<string> Checked = new HashSet<string>();
        private static string connectionString;
        private static string[] scripts;

        public static string ConnectionString
        {
            get
            {
                string value = connectionString;
                if (value == null)
                {
                    value = ConfigurationManager.AppSettings["WelririxDb"];
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = "~/App_Data/welririx.db";
                    }
                }
                return ServerApplication.MapAppPath(value);
            }
            set
            {
                connectionString = value;
            }
        }

        public static string[] Scripts
        {
            get
            {
                if (scripts != null)
                {
                    return scripts;
                }
                string folder = ServerApplication.MapAppPath("~/App_Data/schema");
                return Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).ToArray()
                    : new string[0];
            }
            set
            {
                scripts = value;
            }
        }

        public static SqliteConnection Open()
        {
            string file = ConnectionString;
            lock (CreateLock)
            {
                if (!Checked.Contains(file) || !File.Exists(file))
                {
                    if (!File.Exists(file))
                    {
                        Create(file);
                    }
                    Checked.Add(file);
                }
            }
            return Connect(file);
        }

        public static DataTable Query(string sql, params object[] args)
        {
            using (SqliteConnection connection = Open())
            {
                return Query(connection, null, sql, args);
            }
        }

        public static int Execute(string sql, params object[] args)
        {
            using (SqliteConnection connection = Open())
            {
                return Execute(connection, null, sql, args);
            }
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (SqliteConnection connection = Open())
            {
                return Scalar(connection, null, sql, args);
            }
        }

        public static DataTable Query(SqliteConnection c, SqliteTransaction t, string sql, params object[] args)
        {
            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            using (SqliteCommand command = Command(c, t, sql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                int count = reader.FieldCount;
                Type[] types = new Type[count];
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] values = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = ReadValue(reader, i);
                        Type type = values[i] is DBNull ? null : values[i].GetType();
                        if (type != null)
                        {
                            types[i] = types[i] == null || types[i] == type ? type : typeof(object);
                        }
                    }
                    rows.Add(values);
                }
                for (int i = 0; i < count; i++)
                {
                    string name = reader.GetName(i);
                    string unique = name;
                    for (int n = 2; table.Columns.Contains(unique); n++)
                    {
                        unique = name + n;
                    }
                    table.Columns.Add(unique, types[i] ?? FieldType(reader, i));
                }
                table.BeginLoadData();
                foreach (object[] values in rows)
                {
                    table.Rows.Add(values);
                }
                table.EndLoadData();
                table.AcceptChanges();
            }
            return table;
        }

        public static int Execute(SqliteConnection c, SqliteTransaction t, string sql, params object[] args)
        {
            using (SqliteCommand command = Command(c, t, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(SqliteConnection c, SqliteTransaction t, string sql, params object[] args)
        {
            using (SqliteCommand command = Command(c, t, sql, args))
            {
                return command.ExecuteScalar();
            }
        }

        public static long LastId(SqliteConnection c)
        {
            using (SqliteCommand command = Command(c, null, "SELECT last_insert_rowid()", null))
            {
                return Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        public static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is char)
            {
                return value.ToString();
            }
            return value;
        }

        private static SqliteCommand Command(SqliteConnection c, SqliteTransaction t, string sql, object[] args)
        {
            SqliteCommand command = c.CreateCommand();
            command.CommandText = sql;
            if (t != null)
            {
                command.Transaction = t;
            }
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    command.Parameters.Add(new SqliteParameter("@p" + i.ToString(CultureInfo.InvariantCulture), ToDbValue(args[i])));
                }
            }
            return command;
        }

        private static object ReadValue(SqliteDataReader reader, int i)
        {
            if (reader.IsDBNull(i))
            {
                return DBNull.Value;
            }
            try
            {
                return reader.GetValue(i);
            }
            catch (FormatException)
            {
                // the declared type (e.g. TIMESTAMP) does not fit the stored text
                return reader.GetString(i);
            }
            catch (InvalidCastException)
            {
                return reader.GetString(i);
            }
        }

        private static Type FieldType(SqliteDataReader reader, int i)
        {
            try
            {
                return reader.GetFieldType(i) ?? typeof(object);
            }
            catch (System.Exception)
            {
                return typeof(object);
            }
        }

        private static SqliteConnection Connect(string file)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30");
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 30000;";
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private static void Create(string file)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            string[] sources = Scripts;
            if (sources.Length == 0)
            {
                throw new InvalidOperationException("No database scripts to create " + file + " (Db.Scripts, App_Data/schema/*.sql).");
            }
            string temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (SqliteConnection connection = Connect(temp))
                {
                    foreach (string script in sources)
                    {
                        string sql = File.ReadAllText(script);
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            Execute(connection, transaction, sql);
                            transaction.Commit();
                        }
                    }
                }
                SqliteConnection.ClearAllPools();
                File.Move(temp, file);
            }
            finally
            {
                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }
            }
        }
    }
}
