// Stand-in for the SQLiteDB plug-in's DBSchema (small working replacement on Microsoft.Data.Sqlite; see README).
using System.Collections.Generic;

namespace SQLiteDatabase
{
    /// <summary>A table description for SQLiteDB.CreateTable: its name and its columns.</summary>
    public class DBSchema
    {
        internal readonly List<Column> columns = new List<Column>();

        public DBSchema(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public void AddField(string fieldName, SQLiteDB.DB_DataType dataType, bool isNotNull, bool isPrimaryKey, bool isUnique)
        {
            columns.Add(new Column
            {
                Name = fieldName,
                DataType = dataType,
                IsNotNull = isNotNull,
                IsPrimaryKey = isPrimaryKey,
                IsUnique = isUnique
            });
        }

        internal class Column
        {
            public string Name;
            public SQLiteDB.DB_DataType DataType;
            public bool IsNotNull;
            public bool IsPrimaryKey;
            public bool IsUnique;
        }
    }
}
