/*
 * Locates the SQLite database under the local application data folder, opens connections with
 * fixed settings, and builds an empty database from an embedded SQL script when the file is
 * absent. CreateDbIfMissing must run before other code opens connections, because opening a
 * missing path leaves an empty file without tables.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace EltaVex
{
    public static class DbHelper
    {
        // 本地数据库目录：%LocalAppData%\EltaVex\
        private static readonly string _localAppDataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EltaVex"
        );

        private static string _dbPath;

        public static string GetDbPath()
        {
            // Computed once, then cached for later calls.
            if (_dbPath != null) return _dbPath;
            _dbPath = Path.Combine(_localAppDataDir, "EltaVexDB.db");
            return _dbPath;
        }

        public static void Shutdown()
        {
            // Failures here are ignored; the forced collection and finalizer wait let undisposed
            // connection objects be finalized before the caller continues.
            try { SQLiteConnection.ClearAllPools(); } catch { }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static SQLiteConnection CreateConnection()
        {
            // Pooling is off, so each call opens a new connection that the caller owns and must
            // dispose.
            string connStr = $"Data Source={GetDbPath()};Version=3;Pooling=False;Foreign Keys=True;";
            SQLiteConnection conn = new SQLiteConnection(connStr);
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                // 外键级联删除：System.Data.SQLite 只会按 Foreign Keys=False 关闭外键，不会打开；系统 SQLite 默认关闭外键，故显式打开
                cmd.CommandText = "PRAGMA busy_timeout=5000; PRAGMA synchronous=NORMAL; PRAGMA foreign_keys=ON;";
                cmd.ExecuteNonQuery();
            }
            return conn;
        }

        public static bool EnsureDbExists()
        {
            return File.Exists(GetDbPath());
        }

        /// <summary>数据库文件缺失时，按内置结构（EltaVexDB.sql）创建空库</summary>
        public static void CreateDbIfMissing()
        {
            if (EnsureDbExists()) return;
            // SQLite creates the database file on open but not its folder, so the folder is made
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(GetDbPath()));

            string sql;
            using (Stream st = typeof(DbHelper).Assembly.GetManifestResourceStream("EltaVex.Build.EltaVexDB.sql"))
            using (StreamReader sr = new StreamReader(st))
            {
                sql = sr.ReadToEnd();
            }

            using (var conn = CreateConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
