using System;
using System.Data.SQLite;
using System.IO;

namespace EltaVex
{
    public static class DbHelper
    {
        // 本地数据库目录：%LocalAppData%\ETools\
        private static readonly string _localAppDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EltaVex"
        );

        private static string _dbPath;

        public static string GetDbPath()
        {
            if (_dbPath != null) return _dbPath;
            _dbPath = Path.Combine(_localAppDataDir, "EltaVexDB.db");
            return _dbPath;
        }

        public static void Shutdown()
        {
            try { SQLiteConnection.ClearAllPools(); } catch { }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static SQLiteConnection CreateConnection()
        {
            string connStr = $"Data Source={GetDbPath()};Version=3;Pooling=False;Foreign Keys=True;";
            SQLiteConnection conn = new SQLiteConnection(connStr);
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout=5000; PRAGMA synchronous=NORMAL;";
                cmd.ExecuteNonQuery();
            }
            return conn;
        }

        public static bool EnsureDbExists()
        {
            return File.Exists(GetDbPath());
        }
    }
}
