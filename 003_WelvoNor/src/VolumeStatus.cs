/*
 * Records one mounted site's state in a SQLite database: a VolumeStatus row with mount state and
 * times, TransferInfo rows for file transfers and error messages, and JobStatus rows keyed by job
 * id. The constructor opens a single connection, creates the tables, clears this site's old
 * transfer rows and, when given a site name, writes a "mounting" row. Dismount deletes the site's
 * rows and closes that connection. Writes to the shared connection are serialized by one lock,
 * since transfer updates and timed error removals arrive from background tasks. TransferInfo keys
 * are unique, so inserting an existing key replaces the earlier row.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using WelvoNor;
using WelvoNor.Connectors;

namespace WelvoNor
{
    /// <summary>
    /// Stored as JSON in the Metadata column of TransferInfo; transfer rows fill the progress
    /// fields and error rows only the message fields.
    /// </summary>
    public class FileTransferMetadata
    {
        public int PercentComplete { get; set; }
        public long FileLength { get; set; }
        public long BytesTransferred { get; set; }
        public int TransferSpeed { get; set; }

        // is upload
        public bool Uploading { get; set; }

        // did transfer succeed
        public bool TransferSucceeded { get; set; }

        // Is the transfer in progress
        public bool TransferInProgress  { get; set; }

        // message are bceing sent over connector
        // to give user feedback
        public string MessageType { get; set; }

        // title of message
        public string MessageTitle { get; set; }

        // message contents
        public string MessageText { get; set; }
    }

    /// <summary>
    /// Only Metadata is written as JSON; FileName and FolderName go into their own columns.
    /// </summary>
    public class FileTransferInfo
    {
        public string SiteId { get; set; }
        public string SiteName { get; set; }
        public string FileName { get; set; }
        public string FolderName { get; set; }
        public FileTransferMetadata Metadata { get; set; } = new FileTransferMetadata();
    }

    public class VolumeStatus
    {
        /// <summary>
        /// Holds one of the MountStatus constants below; UpdateStatus writes it and GetStatus
        /// overwrites it from the database.
        /// </summary>
        public string MountStatus { get; set; }

        public const string MountStatusMounting = "mounting";
        public const string MountStatusMounted = "mounted";
        public const string MountStatusDismounting = "dismounting";
        public const string MountStatusDismounted = "dismounted";

        /// <summary>
        /// Values for FileTransferMetadata.MessageType that separate error rows from transfer rows.
        /// </summary>
        public const string MessageTypeError = "error";
        public const string MessageTypeTransfer = "transfer";

        private string SiteId;
        private string SiteName;

        /// <summary>
        /// Taken once at construction, so each UpdateStatus writes the same mount time while
        /// LastUpdateTime moves on.
        /// </summary>
        private long MountTime;
        public string MountPath;

        private SqliteConnection _connection;

        LoggerInstance Log;

        /// <summary>
        /// Guards the shared connection and _fileTransferInfo against callers on background tasks.
        /// </summary>
        object myLock = new object();
        /// <summary>
        /// Reused by every FileTransferUpdate and touched only under myLock.
        /// </summary>
        FileTransferInfo _fileTransferInfo = new FileTransferInfo();

        public VolumeStatus(string dbFileSpec, string id, string siteName, string mountPath, Logger logger = null)
        {
            Log = new LoggerInstance(logger, Logger.SubSystem.Volume);

            SiteId = id;
            SiteName = siteName;
            MountPath = mountPath;

            // all times here are UTC
            var currentTime = DateTime.UtcNow;
            // Stored as a Windows file-time integer, as are all timestamps written by this class.
            MountTime = currentTime.ToFileTime();

            MountStatus = MountStatusMounting;

            // Opened once here and kept open until Dismount closes it.
            _connection = new SqliteConnection($"Filename={dbFileSpec}");
            _connection.Open();

            Initialize();

            // With a null site name no VolumeStatus row is written here.
            if (siteName != null)
            {
                UpdateStatus();
            }
        }

        public void Initialize()
        {
            using (var tableCommand = new SqliteCommand(
                        "CREATE TABLE IF NOT EXISTS VolumeStatus (Id TEXT, "
                        + "MountStatus TEXT, "
                        + "LastUpdateTime INTEGER, "
                        + "MountTime INTEGER, "
                        + "MountPath TEXT);", _connection))
            {
                tableCommand.ExecuteNonQuery();
            }

            using (var tableCommand = new SqliteCommand(
                       "CREATE TABLE IF NOT EXISTS JobStatus (JobId TEXT, "
                       + "JobName TEXT, "
                       + "JobState TEXT, "
                       + "JobSuccess INTEGER, "
                       + "JobError TEXT, "
                       + "LastUpdateTime INTEGER, "
                       + "Metadata TEXT);", _connection))
            {
                tableCommand.ExecuteNonQuery();
            }

            // Without a site id, the TransferInfo table and its clearing are skipped; the two
            // tables above are still created.
            if (SiteId == null)
            {
                return;
            }

            // Key is UNIQUE ON CONFLICT REPLACE, so inserting a row whose key already exists
            // replaces it, and repeated progress for one file leaves a single row.
            using (var tableCommand = new SqliteCommand(
                       "CREATE TABLE IF NOT EXISTS TransferInfo (SiteId TEXT, SiteName TEXT, FileName TEXT, FolderName TEXT,"
                       + "Metadata TEXT, TimeStamp INTEGER, Key TEXT UNIQUE ON CONFLICT REPLACE);", _connection))
            {
                tableCommand.ExecuteNonQuery();
            }

            // Removes rows left for this site by an earlier run.
            ClearTransfers();
        }

        /// <summary>
        /// Deletes every TransferInfo row for this site; failures are only logged.
        /// </summary>
        private void ClearTransfers()
        {
            try
            {
                using SqliteCommand deleteCommand =
                    new SqliteCommand("DELETE FROM TransferInfo WHERE SiteId=$SiteId;", _connection);
                deleteCommand.Parameters.AddWithValue("$SiteId", SiteId);
                deleteCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Log.Error("Error clearing volume file transfers", e);
            }
        }

        /// <summary>
        /// Transfers are cleared first. Close runs only if the status delete succeeds, because an
        /// exception jumps past it to the log.
        /// </summary>
        public void Dismount()
        {
            try
            {
                ClearTransfers();

                using SqliteCommand deleteCommand = _connection.CreateCommand();
                deleteCommand.CommandText = "DELETE FROM VolumeStatus WHERE Id=$Id;";
                deleteCommand.Parameters.AddWithValue("$Id", SiteId);

                deleteCommand.ExecuteNonQuery();
                _connection.Close();
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(Dismount)}()", e);
            }
        }


        /// <summary>
        /// Upserts this site's row: the UPDATE rewrites an existing row, and the INSERT runs only
        /// when changes() shows the UPDATE touched nothing. Returns true only when the command
        /// reports one affected row; errors are logged and give false.
        /// </summary>
        public bool UpdateStatus()
        {
            bool toReturn = false;

            DateTime currentTime = DateTime.UtcNow;

            try
            {
                lock (myLock)
                {
                    using SqliteCommand upsertCmd = _connection.CreateCommand();

                    upsertCmd.CommandText =
                        "UPDATE VolumeStatus SET MountStatus=$MountStatus,LastUpdateTime=$LastUpdateTime,MountTime=$MountTime,MountPath=$MountPath WHERE Id=$Id;"
                        + "INSERT INTO VolumeStatus (Id,MountStatus,LastUpdateTime,MountTime,MountPath) SELECT $Id,$MountStatus,$LastUpdateTime,$MountTime,$MountPath WHERE (Select Changes() = 0);";

                    upsertCmd.Parameters.AddWithValue("$Id", SiteId);
                    upsertCmd.Parameters.AddWithValue("$MountStatus", MountStatus);
                    // LastUpdateTime takes the current time on each call, which is what the
                    // periodic calls from WaitForUnMount advance.
                    upsertCmd.Parameters.AddWithValue("$LastUpdateTime", currentTime.ToFileTime());
                    upsertCmd.Parameters.AddWithValue("$MountTime", MountTime);
                    upsertCmd.Parameters.AddWithValue("$MountPath", MountPath);

                    toReturn = upsertCmd.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed updating volume status database.", e);
            }

            return toReturn;
        }

        /// <summary>
        /// Inserts an error message row with empty file and folder names and schedules its removal
        /// 30 seconds later.
        /// </summary>
        public bool ErrorReport(string errorTitle, string errorMessage)
        {
             bool toReturn = false;
             DateTime currentTime = DateTime.UtcNow;
             string key = string.Empty;

            try
            {
                lock (myLock)
                {
                    // set values we will be inserting into database
                    FileTransferInfo _fileTransferInfo = new FileTransferInfo();

                    using SqliteCommand upsertCmd = _connection.CreateCommand();

                    upsertCmd.CommandText =
                        "INSERT INTO TransferInfo(SiteId,SiteName,FileName,FolderName,Metadata,TimeStamp,Key) "
                        + "VALUES($SiteId,$SiteName,$FileName,$FolderName,$Metadata,$TimeStamp,$Key);";

                    _fileTransferInfo.Metadata.MessageType = MessageTypeError;
                    _fileTransferInfo.Metadata.MessageTitle = errorTitle;
                    _fileTransferInfo.Metadata.MessageText = errorMessage;

                    upsertCmd.Parameters.AddWithValue("$SiteId", SiteId);
                    upsertCmd.Parameters.AddWithValue("$SiteName", SiteName);
                    upsertCmd.Parameters.AddWithValue("$FileName", string.Empty);
                    upsertCmd.Parameters.AddWithValue("$FolderName", string.Empty);
                    string metaDataJson = JsonConvert.SerializeObject(_fileTransferInfo.Metadata, Formatting.Indented);
                    upsertCmd.Parameters.AddWithValue("$Metadata", metaDataJson);
                    upsertCmd.Parameters.AddWithValue("$TimeStamp", currentTime.ToFileTime());

                    // SiteId, a bar and a new GUID give each error its own key, so errors never
                    // replace one another or a transfer row.
                    key = SiteId + "|" + Utility.GuidCreate();
                    upsertCmd.Parameters.AddWithValue("$Key", key);

                    toReturn = upsertCmd.ExecuteNonQuery() == 1;
                }

                if (toReturn)
                {
                    // The timed removal is scheduled only after a successful insert and uses the
                    // key captured above.
                    _ = Task.Run(async () =>
                        {
                            await Task.Delay(30000);
                            ErrorRemove(key);
                        });
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to add error message to transfer database", e);
            }

            return toReturn;
        }

        /// <summary>
        /// Writes or replaces the row for one file's current progress; the file name and parent
        /// folder are split out of FileSpec.
        /// </summary>
        public bool FileTransferUpdate(TransferEventArgs transferInfo)
        {
            bool toReturn = false;

            DateTime currentTime = DateTime.UtcNow;
            try
            {
                lock (myLock)
                {
                    _fileTransferInfo.FileName = Utility.GetFileName(transferInfo.FileSpec);
                    _fileTransferInfo.FolderName = Utility.GetParentDirectory(transferInfo.FileSpec);

                    _fileTransferInfo.Metadata.BytesTransferred = transferInfo.BytesTransferred;
                    _fileTransferInfo.Metadata.FileLength = transferInfo.TotalBytes;
                    _fileTransferInfo.Metadata.PercentComplete = transferInfo.PercentDone;
                    _fileTransferInfo.Metadata.Uploading = transferInfo.Uploading;
                    _fileTransferInfo.Metadata.TransferSpeed = transferInfo.TransferSpeed;
                    _fileTransferInfo.Metadata.TransferSucceeded = transferInfo.TransferSucceeded;
                    _fileTransferInfo.Metadata.TransferInProgress = transferInfo.TransferInProgress;
                    _fileTransferInfo.Metadata.MessageType = MessageTypeTransfer;

                    using SqliteCommand upsertCmd = _connection.CreateCommand();

                    upsertCmd.CommandText =
                        "INSERT INTO TransferInfo(SiteId,SiteName,FileName,FolderName,Metadata,TimeStamp,Key) "
                        + "VALUES($SiteId,$SiteName,$FileName,$FolderName,$Metadata,$TimeStamp,$Key);";

                    upsertCmd.Parameters.AddWithValue("$SiteId", SiteId);
                    upsertCmd.Parameters.AddWithValue("$SiteName", SiteName);
                    upsertCmd.Parameters.AddWithValue("$FileName", _fileTransferInfo.FileName);
                    upsertCmd.Parameters.AddWithValue("$FolderName", _fileTransferInfo.FolderName);
                    string metaDataJson = JsonConvert.SerializeObject(_fileTransferInfo.Metadata, Formatting.Indented);
                    upsertCmd.Parameters.AddWithValue("$Metadata", metaDataJson);
                    upsertCmd.Parameters.AddWithValue("$TimeStamp", currentTime.ToFileTime());

                    // With site "s1" and file spec "/docs/a.txt" the key is "s1|/docs/a.txt";
                    // FileTransferRemove builds the same key to delete the row.
                    string key = SiteId + "|" + transferInfo.FileSpec;
                    upsertCmd.Parameters.AddWithValue("$Key", key);

                    toReturn = upsertCmd.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to update file transfer database", e);
            }

            return toReturn;
        }

        /// <summary>
        /// Deletes the row with this key; a key that is already gone deletes nothing.
        /// </summary>
        public void ErrorRemove(string key)
        {


            try
            {
                lock (myLock)
                {
                    using SqliteCommand deleteCommand = _connection.CreateCommand();
                    deleteCommand.CommandText = "DELETE FROM TransferInfo WHERE Key=$Key;";
                    deleteCommand.Parameters.AddWithValue("$Key", key);
                    deleteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(ErrorRemove)}",e);
            }
        }

        public void FileTransferRemove(TransferEventArgs info)
        {
            try
            {
                lock (myLock)
                {
                    using SqliteCommand deleteCommand = _connection.CreateCommand();
                    deleteCommand.CommandText = "DELETE FROM TransferInfo WHERE Key=$Key;";
                    string key = SiteId + "|" + info.FileSpec;
                    deleteCommand.Parameters.AddWithValue("$Key", key);
                    deleteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(FileTransferRemove)}",e);
            }
        }

        /// <summary>
        /// Reads the site's row without taking myLock. Columns 1 and 4 are MountStatus and
        /// MountPath in table order (Id, MountStatus, LastUpdateTime, MountTime, MountPath).
        /// Returns false when no row exists; on success it overwrites this object's MountStatus and
        /// MountPath. Exceptions are not caught here.
        /// </summary>
        public bool GetStatus(string siteId)
        {
            bool toReturn = false;

            using (SqliteCommand selectCmd = _connection.CreateCommand())
            {
                selectCmd.CommandText = "SELECT * FROM VolumeStatus WHERE Id=$SiteId;";
                selectCmd.Parameters.AddWithValue("$SiteId", siteId);

                using (SqliteDataReader rdr = selectCmd.ExecuteReader())
                {
                    if (rdr == null)
                    {
                        return false;
                    }

                    if (!rdr.Read())
                    {
                        return false;
                    }

                    MountStatus = rdr.GetString(1);
                    MountPath = rdr.GetString(4);

                    toReturn = true;
                }
                return toReturn;
            }
        }

        // For pipe 
        public bool IsMounted(string siteId)
        {
            // True only when a row exists and its status is "mounted"; a missing row or any other
            // state gives false.
            bool toReturn = false;
            if (GetStatus(siteId))
            {
                toReturn = MountStatus == MountStatusMounted;
            }

            return toReturn;
        }

        /// <summary>
        /// Uses the same UPDATE-then-INSERT pattern as UpdateStatus, keyed by JobId; JobProgress is
        /// stored as indented JSON in Metadata, and errors are logged and give false.
        /// </summary>
        public bool UpdateJobStatus(JobStatus jobStatus)
        {
            bool toReturn = false;

            var currentTime = DateTime.UtcNow;
            var currentTimeFs = currentTime.ToFileTime();

            try
            {
                lock (myLock)
                {
                    using var upsertCmd = _connection.CreateCommand();

                    upsertCmd.CommandText =
                        "UPDATE JobStatus SET JobId=$JobId,JobName=$JobName,JobState=$JobState,"
                        + "JobSuccess=$JobSuccess,JobError=$JobError,LastUpdateTime=$LastUpdateTime,"
                        + "Metadata=$Metadata WHERE JobId=$JobId;"
                        + "INSERT INTO JobStatus (JobId,JobName,JobState,JobSuccess,JobError,LastUpdateTime,Metadata) "
                        +
                        "SELECT $JobId,$JobName,$JobState,$JobSuccess,$JobError,$LastUpdateTime,$Metadata WHERE (Select Changes() = 0);";

                    upsertCmd.Parameters.AddWithValue("$JobId", jobStatus.JobId);
                    upsertCmd.Parameters.AddWithValue("$JobName", jobStatus.JobName);
                    upsertCmd.Parameters.AddWithValue("$JobState", jobStatus.JobState);
                    upsertCmd.Parameters.AddWithValue("$JobSuccess", jobStatus.JobSuccess);
                    upsertCmd.Parameters.AddWithValue("$JobError", jobStatus.JobError);
                    upsertCmd.Parameters.AddWithValue("$LastUpdateTime", currentTimeFs);

                    string metaDataJson = JsonConvert.SerializeObject(jobStatus.JobProgress, Formatting.Indented);
                    upsertCmd.Parameters.AddWithValue("$Metadata", metaDataJson);
                    toReturn = upsertCmd.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed updating job status database.", e);
            }

            return toReturn;
        }
    }
}
