// Stand-in for the SQLiteDB plug-in's DBReader (small working replacement on Microsoft.Data.Sqlite; see README).
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SQLiteDatabase
{
    /// <summary>
    /// Rows of a query, read forward: call Read() until it returns false and take the values of
    /// the current row by column name. Dispose when done.
    /// </summary>
    public class DBReader : IDisposable
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader reader;

        internal DBReader(SqliteCommand command)
        {
            this.command = command;
            reader = command.ExecuteReader();
        }

        public bool Read()
        {
            return reader.Read();
        }

        /// <summary>The value as text, or null for NULL.</summary>
        public string GetStringValue(string fieldName)
        {
            object value = reader.GetValue(reader.GetOrdinal(fieldName));
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value as an integer (0 for NULL).</summary>
        public int GetIntValue(string fieldName)
        {
            int ordinal = reader.GetOrdinal(fieldName);
            return reader.IsDBNull(ordinal) ? 0 : Convert.ToInt32(reader.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }
    }
}
