/*
 * Keeps the metadata of a local file cache in a SQLite database. The Files table holds one row per
 * cached file or folder, linked into a tree by ParentId. Beside it are a key/value SettingsTable,
 * a table of offline file specs and a table of checked-out files. Initialize must run first,
 * because it builds the connection pool and the schema, and it drops the Files table when it finds
 * an older version. Most file operations come as a pair: one opens its own context from the pool,
 * and the other takes a caller's CacheDatabaseContext so several steps share one connection. Rows
 * become CacheInfo objects through ReaderToCacheInfo, which reads columns by position, and every
 * time value is stored as DateTime.ToBinary.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using BRADETO.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Data.Common;
using WelvoNor.Connectors;
namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// Does no database work until Initialize is called, and the pool it uses is assigned only
    /// there.
    /// </summary>
    public class CacheDatabase
    {
        /// <summary>
        /// Holds a Microsoft.Data.Sqlite connection string, not a bare path: the constructor wraps
        /// the file path in the "Filename=" keyword.
        /// </summary>
        private string _dbFileSpec { get; set; }
        /// <summary>
        /// Assigned only in Initialize, with ConnectionFactory as the way it creates connections;
        /// every context handed out by GetDatabaseContext draws on it.
        /// </summary>
        private ObjectPool<SqliteConnection> pool;
        /// <summary>
        /// Logger scoped to the Database subsystem; later methods log lookups, deletes and
        /// exceptions through it.
        /// </summary>
        private LoggerInstance Log;
        private CancellationToken CancelToken;

        /// <summary>
        /// Only stores its arguments and builds the connection string, so no file is opened here
        /// and a bad path shows up only when a connection is first used.
        /// </summary>
        public CacheDatabase(string dbFileSpec, Logger logger, CancellationToken theCancelToken)
        {
            CancelToken = theCancelToken;
            Log = new LoggerInstance(logger, Logger.SubSystem.Database);
            // For example, a path of cache.db gives the connection string "Filename=cache.db".
            _dbFileSpec = string.Format("Filename={0}", dbFileSpec);
        }

        /// <summary>
        /// Returns a new connection object for the configured file on each call. Whether and when
        /// it is opened is left to the pool and the context that receive it.
        /// </summary>
        public SqliteConnection ConnectionFactory()
        {
            return new SqliteConnection(_dbFileSpec);
        }

        /// <summary>
        /// Each call wraps the shared pool in a new context, so callers dispose it with using to
        /// end their use of the connection.
        /// </summary>
        public CacheDatabaseContext GetDatabaseContext()
        {
            return new CacheDatabaseContext(pool);
        }

        /// <summary>
        /// Builds the schema in a fixed order. The settings tables come first, so the stored
        /// Version can be read before Files is touched. A version of "1" or "2" drops Files and its
        /// parent index. Files and its indexes are then created in the current layout, and
        /// databaseUpgraded reports whether the drop happened. The method returns true on every
        /// path; any failure surfaces as an exception.
        /// </summary>
        public bool Initialize(out bool databaseUpgraded)
        {
            // Must come before GetDatabaseContext below, since the context is built on this pool.
            pool = new ObjectPool<SqliteConnection>(() => ConnectionFactory());
            databaseUpgraded = false;

            using (var context = GetDatabaseContext())
            {
                // The column order here fixes the ordinals that ReaderToCacheInfo reads after
                // SELECT *. Id is 0, ServerFileId is 12, SynchNeeded is 14, Metadata is 16,
                // LastUsedTime is 18 and ETag is 19. Id INTEGER PRIMARY KEY makes Id the SQLite
                // ROWID, which the paging in OnListCacheItems relies on.
                var createFilesTableCmd = "CREATE TABLE IF NOT EXISTS " + 
                    "Files (" +
                    "Id INTEGER PRIMARY KEY, " +
                    "ParentId INTEGER, " +
                    "FileName TEXT, " +
                    "FileAttributes INTEGER, " +
                    "FileLength INTEGER, " +
                    "State INTEGER, " +
                    "Flags INTEGER, " +
                    "CreationDate INTEGER, " +
                    "ModifiedDate INTEGER, " +
                    "LastAccessDate INTEGER, " +
                    "ServerModTime INTEGER, " +
                    "LastValidateTime INTEGER, " +
                    "ServerFileId TEXT, " +
                    "ServerParentId TEXT, " +
                    "SynchNeeded INTEGER, " +
                    "SynchTime INTEGER, " +
                    "Metadata TEXT, " +
                    "DownloadedTime INTEGER, " +
                    "LastUsedTime INTEGER, " +
                    "ETag TEXT, " +
                    "FileNameUpperCase TEXT " +
                    ");";

                // Setting is UNIQUE, which lets the INSERT OR IGNORE rows below and the ON
                // CONFLICT upsert in SetSetting work.
                var createTableCacheVersion = new SqliteCommand("CREATE TABLE IF NOT EXISTS " + "SettingsTable (Setting TEXT UNIQUE, Value TEXT);", context.Connection);
                createTableCacheVersion.ExecuteNonQuery();
                context.Connection.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IdxSettings ON SettingsTable (Setting);", 30);
                // OR IGNORE leaves an existing Version row alone. A new database therefore reads
                // back "3", while an old one keeps its own value for the check below.
                context.Connection.ExecuteNonQuery("INSERT OR IGNORE INTO SettingsTable (Setting, Value) VALUES('Version', '3');", 30);
                // Starts the change info as an empty string; LoadFileChangeInfo turns that into a
                // default FileChangeInfo.
                context.Connection.ExecuteNonQuery("INSERT OR IGNORE INTO SettingsTable (Setting, Value) VALUES('FileChangeInfo', '');", 30);

                context.Connection.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS OfflineFiles(FileSpec TEXT UNIQUE, IsDir INTEGER, IncludeSubdir INTEGER, Flags INTEGER, Metadata TEXT)", 30);
                context.Connection.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IdxOfflineFiles ON OfflineFiles(FileSpec);", 30);

                // FileSpec is UNIQUE, which lets CheckedOutAdd upsert on it.
                context.Connection.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS CheckedOutFiles(FileSpec TEXT UNIQUE, ServerFileId TEXT, LockToken TEXT, CheckInAttempts INTEGER)", 30);

                // GetSetting opens its own context, so this read runs on a second pooled
                // connection while the outer context is still held.
                var existingDBVersion = GetSetting("Version");

                Log.Debug($"Existing DB Version='{existingDBVersion}'");
                // Only these two values trigger the drop. An empty or unknown version falls
                // through, and Files is created only if it does not already exist.
                if (existingDBVersion=="1" || existingDBVersion=="2")
                {
                    Log.Info("Upgrading cache database to V3");
                    // Cached file rows are discarded rather than migrated; the caller learns of
                    // this through databaseUpgraded.
                    context.Connection.ExecuteNonQuery("DROP TABLE IF EXISTS Files;" + "DROP INDEX IF EXISTS IdxParentId;");
                    databaseUpgraded = true;
                }
                // Written on every start, so the stored version is "3" after any successful
                // Initialize.
                this.SetSetting("Version", "3");

                // Must run after the drop above, so an upgraded database gets the current column
                // layout.
                var createTableFiles = new SqliteCommand(createFilesTableCmd, context.Connection);
                createTableFiles.ExecuteNonQuery();

                // Matches the lookups by name, which filter on ParentId and FileNameUpperCase
                // together.
                context.Connection.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IdxParentId ON Files(ParentId,FileNameUpperCase);");
                context.Connection.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IdxLastUsedTime ON Files (LastUsedTime);");
                context.Connection.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IdxServerFileId ON Files (ServerFileId);");
            }
            return true;
        }

        /// <summary>
        /// Upserts one key. Success means SQLite reported exactly one changed row, which is the
        /// case for both a fresh insert and an update of an existing key.
        /// </summary>
        public bool SetSetting(string setting, string value)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                using (var command = context.Connection.CreateCommand())
                {
                    {
                        // $Value appears twice in the SQL but is bound once, because a named
                        // parameter can be reused within a statement.
                        command.CommandText = "INSERT INTO SettingsTable(Setting,Value) VALUES ($Setting,$Value) ON CONFLICT(Setting) DO UPDATE SET Value=$Value;";
                        CommandAddParameter(command, "$Value", value);
                        CommandAddParameter(command, "$Setting", setting);

                        if (command.ExecuteNonQuery() != 1)
                        {
                            return success;
                        }
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the stored string, or an empty string when the key is missing, so callers cannot
        /// tell a missing key from one stored as ''.
        /// </summary>
        public string GetSetting(string setting)
        {
            string result = string.Empty;

            using (var context = GetDatabaseContext())
            {
                using (var command = context.Connection.CreateCommand())
                {
                    command.CommandText = "SELECT Value FROM SettingsTable WHERE Setting=$Setting;";
                    CommandAddParameter(command, "$Setting", setting);
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        if (reader==null)
                        {
                            return result;
                        }
                        // Setting is UNIQUE, so there is at most one row to read.
                        if (reader.Read())
                        {
                            result = reader.GetString(0);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the whole object as JSON text under the FileChangeInfo key, replacing the
        /// previous value.
        /// </summary>
        public void SaveFileChangeInfo(FileChangeInfo info)
        {
            var infoStr = JsonConvert.SerializeObject(info);
            SetSetting("FileChangeInfo", infoStr);
        }

        /// <summary>
        /// Never returns null. The empty string written by Initialize, malformed JSON or a null
        /// result all end in a new default FileChangeInfo.
        /// </summary>
        public FileChangeInfo LoadFileChangeInfo()
        {
            FileChangeInfo? info = null;

            try
            {
                // Any exception from parsing is swallowed, and the null check below supplies the
                // fallback.
                info = JsonConvert.DeserializeObject<FileChangeInfo>(GetSetting("FileChangeInfo"));
            }
            catch (Exception)
            {
            }

            if (info==null)
            {
                info = new FileChangeInfo();
            }

            return info;
        }

        /// <summary>
        /// Opens its own context for the insert and returns true, since the inner FileCreate
        /// returns true or throws.
        /// </summary>
        public bool FileCreate(CacheInfo info)
        {
            using (var context = GetDatabaseContext())
            {
                FileCreate(info, context);
            }
            return true;
        }

        #region DBAccess

        /// <summary>
        /// Converts a C# null into DBNull.Value, so the column is written as SQL NULL instead of
        /// the parameter being left without a value.
        /// </summary>
        private void CommandAddParameter(SqliteCommand command, string paramName, object? value)
        {
            if (value != null)
            {
                command.Parameters.AddWithValue(paramName, value);
            }
            else
            {
                command.Parameters.AddWithValue(paramName, DBNull.Value);
            }
        }

        /// <summary>
        /// Inserts a new row from info and then writes the generated Id back into info.FileId. On
        /// return, LoadedFromDatabase is set so that later code can treat the object as stored.
        /// </summary>
        public bool FileCreate(CacheInfo info, CacheDatabaseContext context)
        {
            using (var command = context.Connection.CreateCommand())
            {
                // Serializes the whole CacheInfo as indented JSON for the debug message, which
                // happens on every insert.
                Log.Debug($"Creating DB file '{info.FileInfo.FileName}' data {JsonConvert.SerializeObject(info, Formatting.Indented)}");

                command.CommandText =
                    "INSERT INTO Files " +
                    "(ParentId,FileName,FileNameUpperCase,FileAttributes,FileLength,State,Flags,CreationDate,ModifiedDate,LastAccessDate,ServerModTime,LastValidateTime,ServerFileId,ServerParentId,SynchNeeded,SynchTime,Metadata,DownloadedTime,LastUsedTime,ETag) " +
                    "VALUES" +
                    "($ParentId,$FileName,$FileNameUpperCase,$FileAttributes,$FileLength,$State,$Flags,$CreationDate,$ModifiedDate,$LastAccessDate,$ServerModTime,$LastValidateTime,$ServerFileId,$ServerParentId,$SynchNeeded,$SynchTime,$Metadata,$DownloadedTime,$LastUsedTime,$ETag);";

                // FileId is not bound; SQLite assigns the Id, which is read back below.
                CommandAddParameter(command, "$ParentId", info.ParentFileId); 
                CommandAddParameter(command, "$FileName", info.FileInfo.FileName);
                // Stores the name again through Utility.UpperCaseFileSpec, and lookups by name
                // pass their input through the same call. Names therefore match whenever that call
                // maps them to the same text.
                CommandAddParameter(command, "$FileNameUpperCase", Utility.UpperCaseFileSpec(info.FileInfo.FileName));
                CommandAddParameter(command, "$FileAttributes", (int)info.FileInfo.FileAttributes);
                CommandAddParameter(command, "$FileLength", info.FileInfo.FileLength);
                CommandAddParameter(command, "$State", info.State);
                CommandAddParameter(command, "$Flags", (int)info.FileInfo.Flags);
                // ToBinary keeps the DateTime Kind with the ticks, so DateTime.FromBinary in
                // ReaderToCacheInfo restores the same value.
                CommandAddParameter(command, "$CreationDate", info.FileInfo.CreationTime.ToBinary());
                CommandAddParameter(command, "$ModifiedDate", info.FileInfo.LastModifiedTime.ToBinary());
                CommandAddParameter(command, "$LastAccessDate", info.FileInfo.LastAccessTime.ToBinary());
                CommandAddParameter(command, "$ServerModTime", info.ServerModTimeWhenCached.ToBinary());
                CommandAddParameter(command, "$LastValidateTime", info.LastValidateTime.ToBinary());
                CommandAddParameter(command, "$ServerFileId", info.FileInfo.ServerFileId);
                CommandAddParameter(command, "$ServerParentId", info.FileInfo.ServerParentFileId);
                CommandAddParameter(command, "$SynchNeeded", info.SyncNeeded ? 1 : 0);
                // SynchTime is always written as NULL here and in FileUpdate, and
                // ReaderToCacheInfo skips column 15.
                CommandAddParameter(command, "$SynchTime",  null);

                // When there is no metadata the column is written as NULL, which ReaderToCacheInfo
                // reads back as an empty FileMetadata.
                string? metadataJSON = null;

                if (info.FileInfo.Metadata != null)
                {
                    metadataJSON = JsonConvert.SerializeObject(info.FileInfo.Metadata);
                }

                CommandAddParameter(command, "$Metadata", metadataJSON);
                CommandAddParameter(command, "$DownloadedTime", info.DownloadedTime.ToBinary());
                CommandAddParameter(command, "$LastUsedTime", info.LastUsedTime.ToBinary());
                CommandAddParameter(command, "$ETag", info.FileInfo.ETag);

                // The row count is not checked; a failing insert throws instead.
                command.ExecuteNonQuery();

                // Reuses the same command and so the same connection, which matters because
                // last_insert_rowid reports the last insert made on that connection.
                command.CommandText = "select last_insert_rowid()";

                // Microsoft.Data.Sqlite returns integer results as a boxed long, so the cast
                // matches the type.
                long id = (long)command.ExecuteScalar();

                info.FileId = id;
                info.LoadedFromDatabase = true;

                return true;
            }
        }

        /// <summary>
        /// Wraps the context overload in its own context and passes its result through.
        /// </summary>
        public bool FileUpdate(CacheInfo info)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                success = FileUpdate(info, context);
            }

            return success;
        }

        /// <summary>
        /// Rewrites every column of the row whose Id is info.FileId from the current state of info.
        /// It returns false when no row has that Id, for example when FileId is still unset.
        /// </summary>
        public bool FileUpdate(CacheInfo info, CacheDatabaseContext context)
        {
            Log.Debug("Updating DB for file " + info.FileInfo.FileName);

            using (var command = context.Connection.CreateCommand())
            {
                command.CommandText =
                    "UPDATE Files " +
                    "SET ParentId=$ParentId,FileName=$FileName,FileNameUpperCase=$FileNameUpperCase,FileAttributes=$FileAttributes,FileLength=$FileLength,State=$State,Flags=$Flags,CreationDate=$CreationDate,ModifiedDate=$ModifiedDate,LastAccessDate=$LastAccessDate,ServerModTime=$ServerModTime,LastValidateTime=$LastValidateTime,ServerFileId=$ServerFileId,ServerParentId=$ServerParentId,SynchNeeded=$SynchNeeded,SynchTime=$SynchTime,Metadata=$Metadata,DownloadedTime=$DownloadedTime,LastUsedTime=$LastUsedTime,ETag=$ETag " +
                    "WHERE Id=$Id;";

                // Id is the only key, so a row keeps its Id when it is renamed or moved to another
                // parent.
                CommandAddParameter(command, "$Id", info.FileId);
                CommandAddParameter(command, "$ParentId", info.ParentFileId);
                CommandAddParameter(command, "$FileName", info.FileInfo.FileName);
                CommandAddParameter(command, "$FileNameUpperCase", Utility.UpperCaseFileSpec(info.FileInfo.FileName));
                CommandAddParameter(command, "$FileAttributes", (int)info.FileInfo.FileAttributes);
                CommandAddParameter(command, "$FileLength", info.FileInfo.FileLength);
                CommandAddParameter(command, "$State", info.State);
                CommandAddParameter(command, "$Flags", (int)info.FileInfo.Flags);
                CommandAddParameter(command, "$CreationDate", info.FileInfo.CreationTime.ToBinary());
                CommandAddParameter(command, "$ModifiedDate", info.FileInfo.LastModifiedTime.ToBinary());
                CommandAddParameter(command, "$LastAccessDate", info.FileInfo.LastAccessTime.ToBinary());
                CommandAddParameter(command, "$ServerModTime", info.ServerModTimeWhenCached.ToBinary());
                CommandAddParameter(command, "$LastValidateTime", info.LastValidateTime.ToBinary());
                CommandAddParameter(command, "$ServerFileId", info.FileInfo.ServerFileId);
                CommandAddParameter(command, "$ServerParentId", info.FileInfo.ServerParentFileId);
                CommandAddParameter(command, "$SynchNeeded", info.SyncNeeded ? 1 : 0);
                CommandAddParameter(command, "$SynchTime", null);
                string? metadataJSON = null;

                if (info.FileInfo.Metadata != null)
                {
                    metadataJSON = JsonConvert.SerializeObject(info.FileInfo.Metadata);
                }

                CommandAddParameter(command, "$Metadata", metadataJSON);

                CommandAddParameter(command, "$DownloadedTime", info.DownloadedTime.ToBinary());
                CommandAddParameter(command, "$LastUsedTime", info.LastUsedTime.ToBinary());
                CommandAddParameter(command, "$ETag", info.FileInfo.ETag);
                // Id is the primary key, so one changed row means the row existed.
                return command.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// Searches only under info.ParentFileId, so the caller must set the parent first. The same
        /// name under another folder is a different row.
        /// </summary>
        public bool FileFind(string fileName, ref CacheInfo info)
        {
            bool found = false;

            using (var context = GetDatabaseContext())
            {
                found = FileFindByName(fileName, ref info, context);
            }

            return found;
        }

        /// <summary>
        /// Uses its own context.
        /// </summary>
        public bool FileFindByServerId(string serverFileId, ref CacheInfo info)
        {
            bool found = false;

            using (var context = GetDatabaseContext())
            {
                found = FileFindByServerId(serverFileId, ref info, context);
            }

            return found;
        }

        /// <summary>
        /// Uses its own context.
        /// </summary>
        public bool FileFindById(long cacheFileId, ref CacheInfo info)
        {
            bool found = false;

            using (var context = GetDatabaseContext())
            {
                found = FileFindById(cacheFileId, ref info, context);
            }

            return found;
        }

        /// <summary>
        /// Forwards to FileDeleteById with a context of its own; only cacheInfo.FileId and
        /// IsDirectory are used.
        /// </summary>
        public bool FileDelete(CacheInfo cacheInfo)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                success = FileDeleteById(cacheInfo, context);
            }

            return success;
        }

        /// <summary>
        /// Returns true only when exactly one row was deleted. A folder that still has child rows
        /// is kept.
        /// </summary>
        public bool FileDeleteById(CacheInfo cacheInfo, CacheDatabaseContext context)
        {
            using (var command = context.Connection.CreateCommand())
            {
                // Which SQL runs is decided by the IsDirectory value in memory, not by anything
                // stored in the row.
                if (cacheInfo.IsDirectory)
                {
                    // For example, deleting folder Id 7 while some row has ParentId 7 deletes 0
                    // rows and returns false.
                    command.CommandText =
                        "DELETE FROM Files " +
                        "WHERE Id=$Id AND NOT EXISTS (SELECT DISTINCT Id FROM Files WHERE ParentId = $Id);";

                    CommandAddParameter(command, "$Id", cacheInfo.FileId);
                }
                else
                {
                        command.CommandText =
                        "DELETE FROM Files " +
                        "WHERE Id=$Id;";

                    CommandAddParameter(command, "$Id", cacheInfo.FileId);
                    }
                // Also 0 when the Id is not present, which gives false as well.
                int result = command.ExecuteNonQuery();
                bool success = result == 1;
                // Logs the SQL text with its parameter names, not the Id values.
                Log.Info($"Delete: {command.CommandText} Returned: {result}");

                return success;
            }
        }

        /// <summary>
        /// Searches under info.ParentFileId and inserts a row built from info when no match is
        /// found. created is written only on that path, so the caller should set it to false
        /// beforehand.
        /// </summary>
        public bool FileFindOrCreate(string fileName, ref CacheInfo info, ref bool created)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                success = FileFindByName(fileName, ref info, context);
                // A miss leaves info as the caller filled it, apart from LoadedFromDatabase, so
                // the insert uses the caller's fields.
                if (!success)
                {
                    // The single-argument FileCreate opens a second context, so the insert runs on
                    // a different pooled connection from the lookup.
                    success = FileCreate(info);
                    created = success;
                }
            }

            return success;
        }

        /// <summary>
        /// Maps one Files row read with SELECT * into info by column ordinal, following the CREATE
        /// TABLE order in Initialize. Column 15 (SynchTime) and column 20 (FileNameUpperCase) are
        /// not read.
        /// </summary>
        public void ReaderToCacheInfo(DbDataReader reader, ref CacheInfo info)
        {
            info.LoadedFromDatabase = true;
            // Id is also the ROWID; OnListCacheItems reads this same ordinal as its paging key.
            info.FileId = reader.GetInt64(0);
            info.ParentFileId = reader.GetInt64(1);
            info.FileInfo.FileName = reader.GetString(2);
            info.FileInfo.FileAttributes = (FileAttributes)reader.GetInt32(3);
            info.FileInfo.FileLength = reader.GetInt64(4);
            // State goes through SetState rather than a direct assignment.
            info.SetState(reader.GetInt32(5));
            info.FileInfo.Flags = (ConnectorFileFlags)(reader.GetInt32(6));
            info.FileInfo.CreationTime = DateTime.FromBinary(reader.GetInt64(7));
            info.FileInfo.LastModifiedTime = DateTime.FromBinary(reader.GetInt64(8));
            info.FileInfo.LastAccessTime = DateTime.FromBinary(reader.GetInt64(9));
            info.ServerModTimeWhenCached = DateTime.FromBinary(reader.GetInt64(10));
            info.LastValidateTime = DateTime.FromBinary(reader.GetInt64(11));
            if (!reader.IsDBNull(12))
            {
                info.FileInfo.ServerFileId = reader.GetString(12);
            }
            else
            {
                info.FileInfo.ServerFileId = string.Empty;
            }

            if (!reader.IsDBNull(13))
            {
                info.FileInfo.ServerParentFileId = reader.GetString(13);
            }
            else
            {
                info.FileInfo.ServerParentFileId = string.Empty;
            }
            // Any nonzero value counts as true; FileCreate and FileUpdate write only 0 or 1.
            info.SyncNeeded = reader.GetInt64(14) == 0 ? false : true;
            // After this step Metadata is never null: a NULL column gives a new empty
            // FileMetadata.
            if (!reader.IsDBNull(16))
            {
                var metadataJSON = reader.GetString(16);
                info.FileInfo.Metadata = JsonConvert.DeserializeObject<FileMetadata>(metadataJSON);
            }
            else
            {
                info.FileInfo.Metadata = new FileMetadata();
            }
            info.DownloadedTime = DateTime.FromBinary(reader.GetInt64(17));
            info.LastUsedTime = DateTime.FromBinary(reader.GetInt64(18));

            if (!reader.IsDBNull(19))
            {
                info.FileInfo.ETag = reader.GetString(19);
            }
            else
            {
                info.FileInfo.ETag = string.Empty;
            }
        }

        /// <summary>
        /// Sets LoadedFromDatabase to false first, so a miss leaves it false while a hit sets it to
        /// true again through ReaderToCacheInfo. If names ever match more than one row under a
        /// parent, only the first row returned is used.
        /// </summary>
        public bool FileFindByName(string fileName, ref CacheInfo info, CacheDatabaseContext context)
        {
            using (var command = context.Connection.CreateCommand())
            {
                command.CommandText =
                                "SELECT * FROM Files " +
                                "WHERE FileNameUpperCase=$FileNameUpperCase AND ParentId=$ParentId;";

                // The caller's name goes through the same transform that FileCreate applied to
                // FileNameUpperCase when it stored the row.
                CommandAddParameter(command, "$FileNameUpperCase", Utility.UpperCaseFileSpec(fileName));                
                CommandAddParameter(command, "$ParentId", info.ParentFileId);

                info.LoadedFromDatabase = false;

                using (var reader = command.ExecuteReader())
                {
                    if (reader == null)
                    {
                        return false;
                    }
                    if (!reader.Read())
                    {
                        return false;
                    }
                    ReaderToCacheInfo(reader, ref info);
                }
            }

            return true;
        }

        /// <summary>
        /// Id is the primary key, so at most one row matches. On a miss, only LoadedFromDatabase is
        /// changed in info.
        /// </summary>
        public bool FileFindById(long fileId, ref CacheInfo info, CacheDatabaseContext context)
        {
            using (var command = context.Connection.CreateCommand())
            {
                command.CommandText =
                                "SELECT * FROM Files " +
                                "WHERE Id=$Id;";
                CommandAddParameter(command, "$Id", fileId);

                info.LoadedFromDatabase = false;

                using (var reader = command.ExecuteReader())
                {
                    if (reader == null)
                    {
                        return false;
                    }
                    if (!reader.Read())
                    {
                        return false;
                    }
                    ReaderToCacheInfo(reader, ref info);
                }

                return true;
            }
        }

        /// <summary>
        /// ServerFileId is indexed but not unique. When several rows share it, the first row the
        /// query returns is used.
        /// </summary>
        public bool FileFindByServerId(string serverFileId, ref CacheInfo info, CacheDatabaseContext context)
        {
            using (var command = context.Connection.CreateCommand())
            {
                command.CommandText =
                                "SELECT * FROM Files " +
                                "WHERE ServerFileId=$ServerFileId;";
                CommandAddParameter(command, "$ServerFileId", serverFileId);

                info.LoadedFromDatabase = false;

                using (var reader = command.ExecuteReader())
                {
                    if (reader == null)
                    {
                        return false;
                    }
                    if (!reader.Read())
                    {
                        return false;
                    }
                    ReaderToCacheInfo(reader, ref info);
                }

                return true;
            }
        }

        /// <summary>
        /// Two lookups: the server id gives a row, and the row's FileId is then turned into a path
        /// by walking up its parents. On failure fileSpec stays empty.
        /// </summary>
        public bool FileGetPathByServerId(string serverFileId, out string fileSpec)
        {
            CacheInfo info = new();
            fileSpec = string.Empty;

            if (!FileFindByServerId(serverFileId, ref info))
            {
                return false;
            }

            return FileGetPathByFileId(info.FileId, out fileSpec);
        }

        /// <summary>
        /// Builds a path by prefixing parent names until it reaches ParentFileId 0. For example, Id
        /// 9 "b.txt" with parent 5, and row 5 "docs" with parent 0, gives Utility.Combine("docs",
        /// "b.txt").
        /// </summary>
        public bool FileGetPathByFileId(long fileId, out string fileSpec)
        {
            CacheInfo info = new();

            fileSpec = string.Empty;

            if (!FileFindById(fileId, ref info))
            {
                return false;
            }

            // The item's own name is the starting point; the loop below only prepends parents.
            fileSpec = info.FileInfo.FileName;

            using (var context = GetDatabaseContext())
            {
                // Recurse back to the root directory to build the filespec
                long parentFileId = info.ParentFileId;
                // A ParentFileId of 0 marks a top-level item and ends the walk. The info variable
                // is overwritten with each ancestor in turn.
                while (parentFileId != 0)
                {
                    if (!FileFindById(parentFileId, ref info, context))
                    {
                        // Returns false while fileSpec already holds the part of the path built so
                        // far.
                        Log.Info($"Unable to build entire file path for file '{fileSpec}' lookupFileId='{parentFileId}'");
                        return false;
                    }
                    // Each ancestor's name is placed in front of the text accumulated so far.
                    fileSpec = Utility.Combine(info.FileInfo.FileName, fileSpec);
                    parentFileId = info.ParentFileId;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves a path one component at a time, starting from CacheManager.RootFolderFileId as
        /// the first parent. On success info holds the deepest row. On a miss info holds the last
        /// matched ancestor.
        /// </summary>
        public bool FileFindByPath(string fileSpec, ref CacheInfo info, CacheDatabaseContext context)
        {
            var separators = new char[] { '\\', '/' };
            // Accepts either separator and drops empty parts, so "\docs\b.txt" and "docs//b.txt"
            // both give ["docs", "b.txt"]. An empty path gives no parts and returns true, with
            // only FileId set to the root id.
            var filesToFind = fileSpec.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            // LoadedFromDatabase is not reset here, unlike in the other lookups.
            info.FileId = CacheManager.RootFolderFileId;

            foreach (var file in filesToFind)
            {
                using (var command = context.Connection.CreateCommand())
                {
                    command.CommandText =
                                    "SELECT * FROM Files " +
                                    "WHERE FileNameUpperCase=$FileNameUpperCase AND ParentId=$ParentId;";

                    CommandAddParameter(command, "$FileNameUpperCase", Utility.UpperCaseFileSpec(file));
                    // The FileId that ReaderToCacheInfo wrote for the previous component becomes
                    // the parent for this one.
                    CommandAddParameter(command, "$ParentId", info.FileId);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader == null)
                        {
                            return false;
                        }
                        if (!reader.Read())
                        {
                            return false;
                        }
                        // Overwrites info, including FileId, which chains this lookup into the
                        // next iteration.
                        ReaderToCacheInfo(reader, ref info);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the filter and order OnListCacheItems uses; a null options object behaves like
        /// ListAll.
        /// </summary>
        public enum EnumerationType
        {
            ListAll = 0,
            ListByLRU = 1,
            ListFilesInFolder = 2
        }

        /// <summary>
        /// ParentId is read only for ListFilesInFolder.
        /// </summary>
        public class DatabaseEnumerationOptions
        {
            public DatabaseEnumerationOptions(EnumerationType type)
            {
                EnumerationType = type;
            }
            public EnumerationType EnumerationType { get; set; }
            public long ParentId {  get; set; }
        }

        /// <summary>
        /// The options may be left null, which OnListCacheItems handles as ListAll.
        /// </summary>
        public CacheDatabaseEnumeration OpenEnumeration(DatabaseEnumerationOptions enumOptions=null)
        {
            return new CacheDatabaseEnumeration(this, Log, enumOptions);
        }

        /// <summary>
        /// Returns one page of at most maxItemsToCache rows, using lastRowId and lastUsedTime as a
        /// key that continues after the previous page. Both refs advance to the last row returned.
        /// An empty page leaves them unchanged, returns true with items empty, and marks the end of
        /// the listing.
        /// </summary>
        public bool OnListCacheItems(List<CacheInfo> items, ref long lastRowId, ref long lastUsedTime, int maxItemsToCache, DatabaseEnumerationOptions enumOptions)
        {
            // Earlier contents are always discarded, so items holds only the current page.
            items.Clear();
            Log.Info($"Listing cache items lastRowId={lastRowId} lastUsedTime={lastUsedTime}");

            using (var context = GetDatabaseContext())
            {
                string sqlCmd;
                              
                // AND binds tighter than OR, so the filter means "same time and later row, or
                // later time". For example, a page ending at LastUsedTime 500 and ROWID 12
                // continues with rows at time 500 and ROWID above 12, then rows with times above
                // 500.
                if (enumOptions!=null && enumOptions.EnumerationType==EnumerationType.ListByLRU)
                {
                    // This will return items sorted by LastUsedTime(Oldest to newest), with ties sorted by Id number
                    sqlCmd = $"SELECT * FROM Files WHERE (LastUsedTime = {lastUsedTime} AND ROWID > {lastRowId} OR LastUsedTime > {lastUsedTime}) ORDER BY LastUsedTime ASC,ROWID ASC LIMIT {maxItemsToCache};";
                }
                else if (enumOptions != null && enumOptions.EnumerationType == EnumerationType.ListFilesInFolder)
                {
                    // Pages by ROWID only; the lastUsedTime ref is still updated below but plays
                    // no part in this filter.
                    sqlCmd = $"SELECT * FROM Files WHERE ParentId={enumOptions.ParentId} AND ROWID > {lastRowId} ORDER BY ROWID LIMIT {maxItemsToCache};";
                }
                else
                {
                    // List all items
                    sqlCmd = $"SELECT * FROM Files WHERE ROWID > {lastRowId} ORDER BY ROWID LIMIT {maxItemsToCache};";
                }

                using (var reader = context.Connection.ExecuteReader(sqlCmd))
                {
                    if (reader == null)
                    {
                        return false;
                    }
                    while (reader.Read())
                    {
                        var info = new CacheInfo();
                        ReaderToCacheInfo(reader, ref info);
                        items.Add(info);
                        // Column 0 is Id, which equals the ROWID the queries order by.
                        lastRowId = reader.GetInt64(0);
                        // Column 18 is LastUsedTime, which the LRU filter compares against on the
                        // next call.
                        lastUsedTime = reader.GetInt64(18);
                    }
                    reader.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts or replaces the row keyed by checkOutInfo.FileSpec; the fileSpec argument is
        /// used only in the log message. Any exception is logged and gives false.
        /// </summary>
        public bool CheckedOutAdd(string fileSpec, ref CheckInEventArgs checkOutInfo)
        {
            bool success = false;
            try
            {
                using (var context = GetDatabaseContext())
                {
                    using (var command = context.Connection.CreateCommand())
                    {
                        // The upsert makes a repeated add overwrite the server id, lock token and
                        // attempt count rather than fail on the UNIQUE FileSpec.
                        command.CommandText =
                            "INSERT INTO CheckedOutFiles (FileSpec,ServerFileId,LockToken,CheckInAttempts) VALUES($FileSpec,$ServerFileId,$LockToken,$CheckInAttempts) ON CONFLICT(FileSpec) DO UPDATE SET FileSpec=$FileSpec,ServerFileId=$ServerFileId,LockToken=$LockToken,CheckInAttempts=$CheckInAttempts";

                        CommandAddParameter(command, "$FileSpec", checkOutInfo.FileSpec);
                        CommandAddParameter(command, "$ServerFileId", checkOutInfo.ServerFileId);
                        CommandAddParameter(command, "$LockToken", checkOutInfo.LockToken);
                        CommandAddParameter(command, "$CheckInAttempts", checkOutInfo.CheckInAttempts);
                        command.ExecuteNonQuery();
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is caught and logged here, so callers see only the false result.
                Log.Error($"Exception adding checked out file '{fileSpec}' to db", ex);
            }
            return success;
        }

        /// <summary>
        /// Deletes by checkOutInfo.FileSpec and returns true only when exactly one row went.
        /// Exceptions are logged and give false.
        /// </summary>
        public bool CheckedOutRemove(string fileSpec, ref CheckInEventArgs checkOutInfo)
        {
            bool success = false;
            try
            {
                using (var context = GetDatabaseContext())
                {
                    using (var command = context.Connection.CreateCommand())
                    {
                        command.CommandText =
                            $"DELETE FROM CheckedOutFiles " +
                            $"WHERE FileSpec=$FileSpec;";

                        command.Parameters.AddWithValue("$FileSpec", checkOutInfo.FileSpec);
                        // A spec that is not stored deletes 0 rows and gives false.
                        success = command.ExecuteNonQuery() == 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception removing checked out file '{fileSpec}' from db", ex);
            }
            return success;
        }

        /// <summary>
        /// Reads every checked-out row into a new list. An exception while reading, such as a NULL
        /// column, returns false together with the entries added before it.
        /// </summary>
        public bool CheckedOutListFiles(out List<CheckInEventArgs> list)
        {
            list = new List<CheckInEventArgs>();
            try
            {
                using (var context = GetDatabaseContext())
                {
                    using (var command = context.Connection.CreateCommand())
                    {
                        command.CommandText =
                            "SELECT * FROM CheckedOutFiles;";

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader == null)
                            {
                                // Treated as an empty, successful listing.
                                return true;
                            }
                            while (reader.Read())
                            {
                                var checkIn = new CheckInEventArgs();
                                // Ordinals 0 to 3 follow the CheckedOutFiles CREATE TABLE order:
                                // FileSpec, ServerFileId, LockToken, CheckInAttempts.
                                checkIn.FileSpec = reader.GetString(0);
                                checkIn.ServerFileId = reader.GetString(1);
                                checkIn.LockToken = reader.GetString(2);
                                checkIn.CheckInAttempts = reader.GetInt32(3);
                                list.Add(checkIn);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The exception object is not passed to the log.
                Log.Error($"Exception listing checked out files from db");
                return false;
            }
            return true;
        }

        #region OfflineFiles

        /// <summary>
        /// Builds a new dictionary keyed by FileSpec on every call. Unlike the checked-out methods,
        /// exceptions are not caught here.
        /// </summary>
        public ConcurrentDictionary<string, OfflineFileInfo> OfflineFilesLoad()
        {
            var newDict = new ConcurrentDictionary<string, OfflineFileInfo>();

            using (var context = GetDatabaseContext())
            {
                using (var command = context.Connection.CreateCommand())
                {
                    command.CommandText =
                        "SELECT * FROM OfflineFiles;";

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader == null)
                        {
                            return newDict;
                        }
                        while (reader.Read())
                        {
                            var entry = new OfflineFileInfo();
                            ReaderToOfflineFileInfo(reader, ref entry);
                            // FileSpec is UNIQUE in the table, so TryAdd never finds a key already
                            // present.
                            newDict.TryAdd(entry.FileSpec, entry);
                        }
                    }
                }
            }
            return newDict;
        }

        /// <summary>
        /// Exact match on FileSpec using SQLite's default text comparison, so letter case must
        /// match. On a miss offlineInfo is left unchanged.
        /// </summary>
        public bool OfflineFindFile(string fileSpec, ref OfflineFileInfo offlineInfo)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                using (var command = context.Connection.CreateCommand())
                {
                    // Unlike Files, this table has no upper-cased column, so no case folding
                    // happens.
                    command.CommandText =
                                    "SELECT * FROM OfflineFiles " +
                                    "WHERE FileSpec=$FileSpec;";

                    CommandAddParameter(command, "$FileSpec", fileSpec);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader == null)
                        {
                            return false;
                        }

                        if (!reader.Read())
                        {
                            return false;
                        }

                        ReaderToOfflineFileInfo(reader, ref offlineInfo);
                        success = true;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Plain INSERT of offlineInfo's values, with no ON CONFLICT clause. A FileSpec already
        /// stored violates UNIQUE and the resulting exception reaches the caller. The fileSpec
        /// argument is not used.
        /// </summary>
        public bool OfflineFileAdd(string fileSpec, ref OfflineFileInfo offlineInfo)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                using (var command = context.Connection.CreateCommand())
                {
                    // The row is keyed by offlineInfo.FileSpec.
                    command.CommandText =
                                "INSERT INTO OfflineFiles " +
                                "(FileSpec,IsDir,IncludeSubdir,Flags,Metadata) " +
                                "VALUES" +
                                "($FileSpec,$IsDir,$IncludeSubdir,$Flags,$Metadata);";

                    CommandAddParameter(command, "$FileSpec", offlineInfo.FileSpec);
                    // Anything other than true is stored as 0.
                    CommandAddParameter(command, "$IsDir", offlineInfo.IsDirectory==true ? 1 : 0);
                    CommandAddParameter(command, "$IncludeSubdir", offlineInfo.IncludeSubdirectories == true ? 1 : 0);
                    // Flags always start at 0 and Metadata at NULL.
                    CommandAddParameter(command, "$Flags", 0);
                    CommandAddParameter(command, "$Metadata", null);
                    command.ExecuteNonQuery();
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Returns true only when exactly one row with that spec was removed.
        /// </summary>
        public bool OfflineFileDelete(string fileSpec)
        {
            bool success = false;

            using (var context = GetDatabaseContext())
            {
                using (var command = context.Connection.CreateCommand())
                {
                    command.CommandText =
                            $"DELETE FROM OfflineFiles " +
                            $"WHERE FileSpec=$FileSpec;";

                    command.Parameters.AddWithValue("$FileSpec", fileSpec);
                    success = command.ExecuteNonQuery() == 1;
                }
            }
            return success;
        }

        /// <summary>
        /// Reads FileSpec, IsDir, IncludeSubdir and Flags by ordinals 0 to 3, matching the
        /// OfflineFiles CREATE TABLE order. The Metadata column at ordinal 4 is not read.
        /// </summary>
        public void ReaderToOfflineFileInfo(DbDataReader reader, ref OfflineFileInfo info)
        {
            info.FileSpec = reader.GetString(0);
            info.IsDirectory = reader.GetInt32(1) != 0 ? true : false;
            info.IncludeSubdirectories = reader.GetInt32(2) != 0 ? true : false;
            // Copied as a plain integer, unlike the Files table, where Flags is cast to
            // ConnectorFileFlags.
            info.Flags = reader.GetInt32(3);
        }

        #endregion
        #endregion
    }
}
