// Stand-in for the SQLiteDB plug-in's SQLiteEventListener (small working replacement on Microsoft.Data.Sqlite; see README).
namespace SQLiteDatabase
{
    public delegate void OnSQLiteError(string errorMessage);

    /// <summary>Reports the errors of SQLiteDB's operations (they are caught, never thrown).</summary>
    public static class SQLiteEventListener
    {
        public static event OnSQLiteError onError;

        internal static void RaiseError(string errorMessage)
        {
            UnityEngine.Debug.LogWarning("SQLiteDB: " + errorMessage);
            OnSQLiteError handler = onError;
            if (handler != null)
            {
                handler(errorMessage);
            }
        }
    }
}
