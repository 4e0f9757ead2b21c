/*
 * Opens one SQLite database through the shared SQLiteDB.Instance and exposes its table and query
 * operations. The lazily created singleton connects in its constructor: it uses the assets folder
 * in the editor outside play mode and the persistent data folder otherwise. Each public method
 * forwards to SQLiteDB.Instance. Dispose closes the connection and clears the singleton, so the
 * next access reconnects.
 */
using System.Collections.Generic;
using System.IO;
using SQLiteDatabase;

public class DatabaseManager
{
    public static readonly string DatabaseEditorFolderPath = UnityEngine.Application.dataPath;
    public static readonly string DatabaseFolderPath = UnityEngine.Application.persistentDataPath;
    public static readonly string DatabaseName = "RIBook.db";

    #region Singleton
    private static DatabaseManager _instance = null;
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static DatabaseManager instance
    {
        get
        {
            // Because the constructor connects, the first caller to reach this property opens the
            // database.
            return _instance ?? (_instance = new DatabaseManager());
        }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseManager"/> class.
    /// </summary>
    public DatabaseManager()
    {
        SQLiteDatabase.SQLiteEventListener.onError += OnError;

        // Editor play mode counts as a player here, so it uses the persistent folder.
        var isEditor = UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying;

        SQLiteDB.Instance.DBLocation = !isEditor ? // for editor mode, we directly use DB file within assets folders.
            DatabaseFolderPath :            // InPlayer mode, should reference stand alone player path.
            DatabaseEditorFolderPath;

        // IDEFileUtil.FileExists returns true on the web player and false for any path containing
        // /StreamingAssets/, whatever is on disk.
        bool doesDBExists = IDEFileUtil.FileExists(Path.Combine(SQLiteDB.Instance.DBLocation, DatabaseName));
        if (doesDBExists)
        {
            SQLiteDB.Instance.ConnectToDefaultDatabase(DatabaseName, false);                                   
        }
        else if (UnityEngine.Application.isEditor)
        {
            // Reached only in editor play mode, where DBLocation is the persistent folder. It
            // copies the assets-folder database into the path just found missing.
            System.IO.File.Copy(Path.Combine(DatabaseEditorFolderPath, DatabaseName), Path.Combine(DatabaseFolderPath, DatabaseName));
            SQLiteDB.Instance.ConnectToDefaultDatabase(DatabaseName, false);    
        }
        else
        {
            // Outside the editor the conditional yields true, so true is passed only when no
            // database file was found.
            SQLiteDB.Instance.ConnectToDefaultDatabase(DatabaseName, UnityEngine.Application.isEditor? false : true);                                 
        }
    }

    ~DatabaseManager()
    {
        // Disposes the SQLiteDB.Instance that every DatabaseManager shares.
        SQLiteDB.Instance.Dispose();
        SQLiteDatabase.SQLiteEventListener.onError -= OnError;
    }
    #endregion

    #region data handling methods
    private void OnError(string errorMessage)
    {
    }
    #endregion

    #region public methods
    public bool CreateTable(DBSchema schema) { return SQLiteDB.Instance.CreateTable(schema); }        
    public bool DeleteTable(string tableName) { return SQLiteDB.Instance.DeleteTable(tableName); } 
    public int ClearTable(string tableName) { return SQLiteDB.Instance.ClearTable(tableName); } 
    
    public bool IsTableExists(string tableName)
    {
        return SQLiteDB.Instance.IsTableExists(tableName); 
    }   

    public int Insert(string tableName, List<SQLiteDB.DB_DataPair> dataList) { return SQLiteDB.Instance.Insert(tableName, dataList); }
    public int Insert(string query) { return SQLiteDB.Instance.Insert(query); }
    public int Update(string tableName, List<SQLiteDB.DB_DataPair> dataList, SQLiteDB.DB_ConditionPair condition) { return SQLiteDB.Instance.Update(tableName, dataList, condition); }
    public int Update(string query) { return SQLiteDB.Instance.Update(query); }        
    public int DeleteRow(string tableName, SQLiteDB.DB_ConditionPair condition) { return SQLiteDB.Instance.DeleteRow(tableName, condition); }      
    public DBReader Select(string tableName, List<string> fields, SQLiteDB.DB_ConditionPair condition) { return SQLiteDB.Instance.Select(tableName, fields, condition); }
    public DBReader Select(string query) { return SQLiteDB.Instance.Select(query); }
    public DBReader GetAllData(string tableName) { return SQLiteDB.Instance.GetAllData(tableName); } 
    public object ExecuteScalar(string query) { return SQLiteDB.Instance.ExecuteScalar(query); } 
    public int ExecuteNonQuery(string query) { return SQLiteDB.Instance.ExecuteNonQuery(query); } 
    public DBReader ExecuteReader(string query) { return SQLiteDB.Instance.ExecuteReader(query); } 

    public void Dispose()
    {
        SQLiteDB.Instance.Dispose();
        // With the field cleared, the next instance access builds a new manager and connects
        // again.
        _instance = null;
    }
    #endregion
}
