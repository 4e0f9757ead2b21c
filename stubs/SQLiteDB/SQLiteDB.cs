// Stand-in for the SQLiteDB plug-in (small working replacement on Microsoft.Data.Sqlite; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;

namespace SQLiteDatabase
{
    /// <summary>
    /// One SQLite database file, shared through Instance. The file lives in DBLocation
    /// (Application.persistentDataPath unless set). Every operation catches its errors, reports
    /// them through SQLiteEventListener.onError and returns false, -1 or null. SQL built here takes
    /// the values as parameters; table and column names are quoted into the text. Query strings
    /// given by the caller are run as they are.
    /// </summary>
    public class SQLiteDB : IDisposable
    {
        public enum DB_DataType
        {
            DB_INT,
            DB_REAL,
            DB_TEXT,
            DB_BLOB
        }

        public enum DB_Condition
        {
            EQUAL_TO,
            NOT_EQUAL_TO,
            GREATER_THAN,
            LESS_THAN
        }

        /// <summary>A column and the value to write into it.</summary>
        public struct DB_DataPair
        {
            public string fieldName;
            public object value;

            public DB_DataPair(string fieldName, object value)
            {
                this.fieldName = fieldName;
                this.value = value;
            }
        }

        /// <summary>A WHERE test: column, comparison, value. A pair without a field name matches every row.</summary>
        public struct DB_ConditionPair
        {
            public string fieldName;
            public object value;
            public DB_Condition condition;

            public DB_ConditionPair(string fieldName, object value, DB_Condition condition)
            {
                this.fieldName = fieldName;
                this.value = value;
                this.condition = condition;
            }
        }

        private static SQLiteDB instance;
        private static readonly object sync = new object();

        private string dbLocation;
        private SqliteConnection connection;

        public static SQLiteDB Instance
        {
            get
            {
                lock (sync)
                {
                    if (instance == null)
                    {
                        instance = new SQLiteDB();
                    }
                    return instance;
                }
            }
        }

        /// <summary>The folder of the database file; Application.persistentDataPath by default.</summary>
        public string DBLocation
        {
            get { return dbLocation ?? Application.persistentDataPath; }
            set { dbLocation = value; }
        }

        /// <summary>
        /// Opens (creating if needed) DBLocation/dbName. With loadFresh, a file of that name in
        /// Application.streamingAssetsPath is first copied over it.
        /// </summary>
        public bool ConnectToDefaultDatabase(string dbName, bool loadFresh)
        {
            lock (sync)
            {
                try
                {
                    CloseConnection();
                    string folder = DBLocation;
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    string path = Path.Combine(folder ?? string.Empty, dbName);
                    if (loadFresh && !string.IsNullOrEmpty(Application.streamingAssetsPath))
                    {
                        string source = Path.Combine(Application.streamingAssetsPath, dbName);
                        if (File.Exists(source) && !string.Equals(Path.GetFullPath(source), Path.GetFullPath(path), StringComparison.Ordinal))
                        {
                            File.Copy(source, path, true);
                        }
                    }
                    SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
                    builder.DataSource = path;
                    builder.Mode = SqliteOpenMode.ReadWriteCreate;
                    builder.Pooling = false;
                    connection = new SqliteConnection(builder.ToString());
                    connection.Open();
                    return true;
                }
                catch (Exception e)
                {
                    CloseConnection();
                    SQLiteEventListener.RaiseError(e.Message);
                    return false;
                }
            }
        }

        public bool CreateTable(DBSchema schema)
        {
            if (schema == null || schema.columns.Count == 0)
            {
                SQLiteEventListener.RaiseError("CreateTable: the schema has no columns.");
                return false;
            }
            StringBuilder sql = new StringBuilder();
            sql.Append("CREATE TABLE ").Append(QuoteName(schema.TableName)).Append(" (");
            for (int i = 0; i < schema.columns.Count; i++)
            {
                DBSchema.Column column = schema.columns[i];
                if (i > 0)
                {
                    sql.Append(", ");
                }
                sql.Append(QuoteName(column.Name)).Append(' ').Append(SqlType(column.DataType));
                if (column.IsPrimaryKey)
                {
                    sql.Append(" PRIMARY KEY");
                }
                if (column.IsNotNull)
                {
                    sql.Append(" NOT NULL");
                }
                if (column.IsUnique)
                {
                    sql.Append(" UNIQUE");
                }
            }
            sql.Append(')');
            return Run(sql.ToString(), null, -1) >= 0;
        }

        public bool DeleteTable(string tableName)
        {
            return Run("DROP TABLE " + QuoteName(tableName), null, -1) >= 0;
        }

        /// <summary>Deletes every row; returns the number deleted, -1 on error.</summary>
        public int ClearTable(string tableName)
        {
            return Run("DELETE FROM " + QuoteName(tableName), null, -1);
        }

        public bool IsTableExists(string tableName)
        {
            List<object> values = new List<object> { tableName };
            object count = Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $p0", values);
            return count != null && Convert.ToInt64(count) > 0;
        }

        /// <summary>Inserts one row; returns the rows inserted (1), -1 on error.</summary>
        public int Insert(string tableName, List<DB_DataPair> dataList)
        {
            if (dataList == null || dataList.Count == 0)
            {
                SQLiteEventListener.RaiseError("Insert: no data given.");
                return -1;
            }
            List<object> values = new List<object>();
            StringBuilder names = new StringBuilder();
            StringBuilder marks = new StringBuilder();
            foreach (DB_DataPair pair in dataList)
            {
                if (values.Count > 0)
                {
                    names.Append(", ");
                    marks.Append(", ");
                }
                names.Append(QuoteName(pair.fieldName));
                marks.Append("$p").Append(values.Count);
                values.Add(pair.value);
            }
            return Run("INSERT INTO " + QuoteName(tableName) + " (" + names + ") VALUES (" + marks + ")", values, -1);
        }

        public int Insert(string query)
        {
            return Run(query, null, -1);
        }

        /// <summary>Updates the rows matching the condition; returns how many, -1 on error.</summary>
        public int Update(string tableName, List<DB_DataPair> dataList, DB_ConditionPair condition)
        {
            if (dataList == null || dataList.Count == 0)
            {
                SQLiteEventListener.RaiseError("Update: no data given.");
                return -1;
            }
            List<object> values = new List<object>();
            StringBuilder sets = new StringBuilder();
            foreach (DB_DataPair pair in dataList)
            {
                if (values.Count > 0)
                {
                    sets.Append(", ");
                }
                sets.Append(QuoteName(pair.fieldName)).Append(" = $p").Append(values.Count);
                values.Add(pair.value);
            }
            return Run("UPDATE " + QuoteName(tableName) + " SET " + sets + Where(condition, values), values, -1);
        }

        public int Update(string query)
        {
            return Run(query, null, -1);
        }

        /// <summary>Deletes the rows matching the condition; returns how many, -1 on error.</summary>
        public int DeleteRow(string tableName, DB_ConditionPair condition)
        {
            List<object> values = new List<object>();
            return Run("DELETE FROM " + QuoteName(tableName) + Where(condition, values), values, -1);
        }

        /// <summary>The given fields (all when the list is null or empty) of the rows matching the condition.</summary>
        public DBReader Select(string tableName, List<string> fields, DB_ConditionPair condition)
        {
            StringBuilder columns = new StringBuilder();
            if (fields == null || fields.Count == 0)
            {
                columns.Append('*');
            }
            else
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    if (i > 0)
                    {
                        columns.Append(", ");
                    }
                    columns.Append(QuoteName(fields[i]));
                }
            }
            List<object> values = new List<object>();
            return Reader("SELECT " + columns + " FROM " + QuoteName(tableName) + Where(condition, values), values);
        }

        public DBReader Select(string query)
        {
            return Reader(query, null);
        }

        public DBReader GetAllData(string tableName)
        {
            return Reader("SELECT * FROM " + QuoteName(tableName), null);
        }

        public object ExecuteScalar(string query)
        {
            return Scalar(query, null);
        }

        public int ExecuteNonQuery(string query)
        {
            return Run(query, null, -1);
        }

        public DBReader ExecuteReader(string query)
        {
            return Reader(query, null);
        }

        /// <summary>Closes the database; the next ConnectToDefaultDatabase opens it again.</summary>
        public void Dispose()
        {
            lock (sync)
            {
                CloseConnection();
            }
        }

        private void CloseConnection()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        private SqliteCommand Command(string sql, List<object> values)
        {
            if (connection == null)
            {
                throw new InvalidOperationException("no database is open (call ConnectToDefaultDatabase first).");
            }
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                }
            }
            return command;
        }

        private int Run(string sql, List<object> values, int failure)
        {
            lock (sync)
            {
                try
                {
                    using (SqliteCommand command = Command(sql, values))
                    {
                        int changed = command.ExecuteNonQuery();
                        return changed < 0 ? 0 : changed;
                    }
                }
                catch (Exception e)
                {
                    SQLiteEventListener.RaiseError(e.Message);
                    return failure;
                }
            }
        }

        private object Scalar(string sql, List<object> values)
        {
            lock (sync)
            {
                try
                {
                    using (SqliteCommand command = Command(sql, values))
                    {
                        object result = command.ExecuteScalar();
                        return result is DBNull ? null : result;
                    }
                }
                catch (Exception e)
                {
                    SQLiteEventListener.RaiseError(e.Message);
                    return null;
                }
            }
        }

        private DBReader Reader(string sql, List<object> values)
        {
            lock (sync)
            {
                SqliteCommand command = null;
                try
                {
                    command = Command(sql, values);
                    return new DBReader(command);
                }
                catch (Exception e)
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                    SQLiteEventListener.RaiseError(e.Message);
                    return null;
                }
            }
        }

        private static string Where(DB_ConditionPair condition, List<object> values)
        {
            if (string.IsNullOrEmpty(condition.fieldName))
            {
                return string.Empty;
            }
            string op;
            switch (condition.condition)
            {
                case DB_Condition.NOT_EQUAL_TO:
                    op = " <> ";
                    break;
                case DB_Condition.GREATER_THAN:
                    op = " > ";
                    break;
                case DB_Condition.LESS_THAN:
                    op = " < ";
                    break;
                default:
                    op = " = ";
                    break;
            }
            string mark = "$p" + values.Count;
            values.Add(condition.value);
            return " WHERE " + QuoteName(condition.fieldName) + op + mark;
        }

        private static string SqlType(DB_DataType type)
        {
            switch (type)
            {
                case DB_DataType.DB_INT:
                    return "INTEGER";
                case DB_DataType.DB_REAL:
                    return "REAL";
                case DB_DataType.DB_BLOB:
                    return "BLOB";
                default:
                    return "TEXT";
            }
        }

        private static string QuoteName(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
