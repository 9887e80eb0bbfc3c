/*
 * Records a site's mount state in a SQLite database file: one VolumeStatus row per site with mount
 * status and timestamps, TransferInfo rows for file transfers and short-lived error messages, and
 * JobStatus rows keyed by job id. The constructor opens the connection and creates the tables;
 * Volume then updates these rows as mount, transfer and error events arrive, and calls Dismount to
 * delete the site's rows and close the connection. Writes share one connection and are serialized
 * by a lock because some run on background tasks. Times are stored as Windows file time values
 * taken from UTC.
 */
using WelvoNor.Connectors;
using Microsoft.Data.Sqlite;

using System.Data.Common;
using Newtonsoft.Json;

namespace WelvoNor
{ 


/// <summary>
/// Serialized to indented JSON into the Metadata column of TransferInfo; transfer rows fill the
/// progress fields, error rows only the message fields.
/// </summary>
public class FileTransferMetadata
{
    public int PercentComplete { get; set; }
    public long FileLength { get; set; }
    public long BytesTransferred { get; set; }
    public int TransferSpeed { get; set; }
    public bool Uploading { get; set; }
    public bool TransferSucceeded { get; set; }
    public bool TransferInProgress { get; set; }

    public string MessageType { get; set; }
    public string MessageTitle { get; set; }
    public string MessageText { get; set; }
}

/// <summary>
/// The column values of one TransferInfo row, with Metadata written as JSON text.
/// </summary>
public class FileTransferInfo
{
    public string SiteId { get; set; }
    public string SiteName { get; set; }
    public string FileName { get; set; }
    public string FolderName { get; set; }

    public FileTransferMetadata Metadata { get; set; } = new();
}


public class VolumeStatus
{
    /// <summary>
    /// Values for the MountStatus column; IsMounted compares against MountStatusMounted.
    /// </summary>
    public const string MountStatusMounting = "mounting";
    public const string MountStatusMounted = "mounted";
    public const string MountStatusDismounting = "dismounting";
    public const string MountStatusDismounted = "dismounted";

    /// <summary>
    /// Stored as MessageType inside the metadata, so a reader can tell error rows from transfer
    /// rows.
    /// </summary>
    public const string MessageTypeError = "error";
    public const string MessageTypeTransfer = "transfer";

    private string SiteId;
    private string SiteName;
    /// <summary>
    /// Mount time as a Windows file time value, fixed in the constructor and rewritten unchanged by
    /// each UpdateStatus.
    /// </summary>
    private long MountTime;

    public string MountPath;
    public string MountStatus { get; set; }

    SqliteConnection _connection;
    /// <summary>
    /// Serializes the writers on the shared connection and on _fileTransferInfo, since some calls
    /// come from background tasks.
    /// </summary>
    private object myLock = new object();
    /// <summary>
    /// One object reused by every FileTransferUpdate call, overwritten field by field under the
    /// lock.
    /// </summary>
    private FileTransferInfo _fileTransferInfo = new();
    private LoggerInstance Log;

    /// <summary>
    /// Opens the database at dbFileSpec immediately and keeps it open until Dismount. A null id
    /// skips the TransferInfo table, and a null siteName skips writing the initial "mounting" row.
    /// </summary>
    public VolumeStatus(string dbFileSpec, string id, string siteName, string mountPath, Logger logger = null)
    {
        Log = new(logger, Logger.SubSystem.Volume);

        SiteId = id;
        SiteName = siteName;
        MountPath = mountPath;

        DateTime now = DateTime.UtcNow;
        MountTime = now.ToFileTime();
        MountStatus = MountStatusMounting;

        // Create a database connection and the table if needed
        _connection = new($@"Filename={dbFileSpec}");
        _connection.Open();

        Initialize();

        if (siteName != null) // it can be null for unit testing
        {
            this.UpdateStatus();
        }
    }

    /// <summary>
    /// Repeatable for the tables because of IF NOT EXISTS; each call with a site id also deletes
    /// that site's TransferInfo rows, so the site starts with no transfer rows.
    /// </summary>
    public void Initialize()
    {
        // Create the tables we need
        using (var cmd = new SqliteCommand("CREATE TABLE IF NOT EXISTS VolumeStatus (Id TEXT, MountStatus TEXT, LastUpdateTime INTEGER, MountTime INTEGER, MountPath TEXT);", _connection))
        {
            cmd.ExecuteNonQuery();
        }

        using (var cmd = new SqliteCommand("CREATE TABLE IF NOT EXISTS JobStatus (JobId TEXT, JobName TEXT, JobState TEXT, JobSuccess INTEGER, JobError TEXT, LastUpdateTime INTEGER, Metadata TEXT);", _connection))
        {
            cmd.ExecuteNonQuery();
        }

        if (this.SiteId == null) // this can be null for unit testing
        {
            return;
        }

        // Now create the transfer table
        using (var cmd = new SqliteCommand("CREATE TABLE IF NOT EXISTS TransferInfo (SiteId TEXT, SiteName TEXT, FileName TEXT, FolderName TEXT,Metadata TEXT, TimeStamp INTEGER, Key TEXT UNIQUE ON CONFLICT REPLACE);", _connection))
        {
            // Key is UNIQUE ON CONFLICT REPLACE, so inserting a row whose key already exists
            // replaces the old row; FileTransferUpdate uses this to keep one row per file.
            cmd.ExecuteNonQuery();
        }

        ClearTransfers();
    }

    private void ClearTransfers()
    {
        try 
        { 
            // Removes both transfer and error rows for this site; a failure is logged and ignored.
            using (var cmd = new SqliteCommand("DELETE FROM TransferInfo WHERE SiteId=$SiteId;", _connection))
            {
                cmd.Parameters.AddWithValue("$SiteId", this.SiteId);
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error clearing volume file transfers", ex);
        }
    }

    /// <summary>
    /// After this the connection is closed, so later writes on this instance fail and are only
    /// logged.
    /// </summary>
    public void Dismount()
    {
        try
        {
            ClearTransfers();

            using (var cmd = _connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM VolumeStatus WHERE Id=$Id;";
                cmd.Parameters.AddWithValue("$Id", this.SiteId);
                cmd.ExecuteNonQuery();
                _connection.Close();
            }
        }
        catch (Exception ex)
        {
            Log.Error("Dismount()", ex);
        }
    }

    /// <summary>
    /// Writes this site's row as an upsert: the UPDATE changes any row with this Id, and the INSERT
    /// adds one only when changes() shows the UPDATE touched nothing, since Id has no unique
    /// constraint. Returns true when the command reports exactly one affected row; errors are
    /// logged and give false.
    /// </summary>
    public bool UpdateStatus()
    {
        bool rval = false;
        DateTime now = DateTime.UtcNow;

        try
        {
            lock (myLock)
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText =
                        "UPDATE VolumeStatus SET MountStatus=$MountStatus,LastUpdateTime=$LastUpdateTime,MountTime=$MountTime,MountPath=$MountPath WHERE Id=$Id;" +
                        "INSERT INTO VolumeStatus (Id,MountStatus,LastUpdateTime,MountTime,MountPath) SELECT $Id,$MountStatus,$LastUpdateTime,$MountTime,$MountPath WHERE (Select Changes() = 0);";
                    cmd.Parameters.AddWithValue("$Id", this.SiteId);
                    cmd.Parameters.AddWithValue("$MountStatus", this.MountStatus);
                    cmd.Parameters.AddWithValue("$LastUpdateTime", now.ToFileTime());
                    cmd.Parameters.AddWithValue("$MountTime", this.MountTime);
                    cmd.Parameters.AddWithValue("$MountPath", this.MountPath);
                    rval = cmd.ExecuteNonQuery() == 1;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed updating volume status database.", ex);
        }

        return rval;
    }

    /// <summary>
    /// Adds an error row that is deleted 30 seconds later. The key pairs the site id with a new
    /// GUID, so each error gets its own row instead of replacing another; the delayed removal is
    /// scheduled only when the insert reported one row.
    /// </summary>
    public bool ErrorReport( string errorTitle, string errorMessage )
    {
        bool rval = false;
        DateTime now = DateTime.UtcNow;

        FileTransferInfo transferInfo = new();
        string key;
        try
        {
            lock (myLock)
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText =
                        "INSERT INTO TransferInfo(SiteId,SiteName,FileName,FolderName,Metadata,TimeStamp,Key) VALUES($SiteId,$SiteName,$FileName,$FolderName,$Metadata,$TimeStamp,$Key);";
                  
                    transferInfo.Metadata.MessageType = MessageTypeError;
                    transferInfo.Metadata.MessageTitle = errorTitle;
                    transferInfo.Metadata.MessageText = errorMessage;

                    cmd.Parameters.AddWithValue("$SiteId", this.SiteId);
                    cmd.Parameters.AddWithValue("$SiteName", this.SiteName);
                    cmd.Parameters.AddWithValue("$FileName", string.Empty);
                    cmd.Parameters.AddWithValue("$FolderName", string.Empty);

                    string jsonMetadata = JsonConvert.SerializeObject(transferInfo.Metadata, Formatting.Indented);
                    cmd.Parameters.AddWithValue("$Metadata", jsonMetadata);

                    cmd.Parameters.AddWithValue("$TimeStamp", now.ToFileTime());
                    key = SiteId + "|" + Utility.GuidCreate();
                    cmd.Parameters.AddWithValue("$Key", key);
                    rval = cmd.ExecuteNonQuery() == 1;
                }
            }

            if (rval)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(30000);
                    ErrorRemove(key);
                });
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to add error message to transfer database", ex);
        }

        return rval;
    }

    /// <summary>
    /// Writes the row for one file keyed "SiteId|FileSpec", for example "S1|/docs/a.txt" for site
    /// S1; a repeat call for the same file hits the same key, so the UNIQUE ON CONFLICT REPLACE
    /// rule swaps in the newer row instead of adding one.
    /// </summary>
    public bool FileTransferUpdate(TransferEventArgs transferInfo)
    {
        bool rval = false;
        DateTime now = DateTime.UtcNow;
        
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

                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText =
                        "INSERT INTO TransferInfo(SiteId,SiteName,FileName,FolderName,Metadata,TimeStamp,Key) VALUES($SiteId,$SiteName,$FileName,$FolderName,$Metadata,$TimeStamp,$Key);";
                    cmd.Parameters.AddWithValue("$SiteId", this.SiteId);
                    cmd.Parameters.AddWithValue("$SiteName", this.SiteName);
                    cmd.Parameters.AddWithValue("$FileName", _fileTransferInfo.FileName);
                    cmd.Parameters.AddWithValue("$FolderName", _fileTransferInfo.FolderName);

                    string jsonMetadata = JsonConvert.SerializeObject(_fileTransferInfo.Metadata, Formatting.Indented);
                    cmd.Parameters.AddWithValue("$Metadata", jsonMetadata);

                    cmd.Parameters.AddWithValue("$TimeStamp", now.ToFileTime());
                    // FileTransferRemove builds the same key, so the two must stay in step.
                    string key = SiteId + "|" + transferInfo.FileSpec;
                    cmd.Parameters.AddWithValue("$Key", key);
                    rval = cmd.ExecuteNonQuery() == 1;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to update file transfer database", ex);
        }

        return rval;
    }

    /// <summary>
    /// Deletes the single row with this key; used by ErrorReport's delayed cleanup.
    /// </summary>
    public void ErrorRemove(string key)
    {
        try
        {
            lock (myLock)
            {
                using (var delcmd = _connection.CreateCommand())
                {
                    delcmd.CommandText =
                        "DELETE FROM TransferInfo WHERE Key=$Key;";
                    delcmd.Parameters.AddWithValue("$Key", key);
                    delcmd.ExecuteNonQuery();
                }
            }
            
        }
        catch (Exception ex)
        {
            Log.Error("ErrorRemove", ex);
        }
    }

    public void FileTransferRemove(TransferEventArgs info)
    {
        try
        {
            lock (myLock)
            {
                using (var delcmd = _connection.CreateCommand())
                {
                    delcmd.CommandText =
                        "DELETE FROM TransferInfo WHERE Key=$Key;";
                    // Must match the key built in FileTransferUpdate.
                    string key = SiteId + "|" + info.FileSpec;
                    delcmd.Parameters.AddWithValue("$Key", key);
                    delcmd.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("FileTransferRemove", ex);
        }
    }

    /// <summary>
    /// Loads MountStatus and MountPath from the first row for siteId into this instance, replacing
    /// its own values, and returns false when no row exists. Columns are read by position: 1 is
    /// MountStatus and 4 is MountPath in the table's column order. It has no lock or exception
    /// handling, so database errors reach the caller.
    /// </summary>
    public bool GetStatus(string siteId)
    {
        bool rval = false;

        using (var cmd = _connection.CreateCommand())
        {
            cmd.CommandText = "SELECT * FROM VolumeStatus WHERE Id=$SiteId;";
            cmd.Parameters.AddWithValue("$SiteId", siteId);

            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader == null)
                {
                    return false;
                }

                if (!reader.Read())
                {
                    return false;
                }

                this.MountStatus = reader.GetString(1);
                this.MountPath = reader.GetString(4);

                rval = true;
            }

            return rval;
        }
    }

    /// <summary>
    /// True only when a row exists and its status is exactly "mounted"; as a side effect this
    /// instance takes the stored MountStatus and MountPath.
    /// </summary>
    public bool IsMounted(string siteId )
    {
        bool rval = false;

        if (GetStatus(siteId))
        {
            rval = MountStatus == MountStatusMounted;
        }

        return rval;
    }

    /// <summary>
    /// Same UPDATE-then-conditional-INSERT upsert as UpdateStatus, keyed on JobId; JobProgress is
    /// stored as indented JSON in Metadata.
    /// </summary>
    public bool UpdateJobStatus(JobStatus jobStatus)
    {
        bool rval = false;
        DateTime now = DateTime.UtcNow;

        try
        {
            lock (myLock)
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText =
                        "UPDATE JobStatus SET JobId=$JobId,JobName=$JobName,JobState=$JobState,JobSuccess=$JobSuccess,JobError=$JobError,LastUpdateTime=$LastUpdateTime,Metadata=$Metadata WHERE JobId=$JobId;" +
                        "INSERT INTO JobStatus (JobId,JobName,JobState,JobSuccess,JobError,LastUpdateTime,Metadata) SELECT $JobId,$JobName,$JobState,$JobSuccess,$JobError,$LastUpdateTime,$Metadata WHERE (Select Changes() = 0);";
                    cmd.Parameters.AddWithValue("$JobId", jobStatus.JobId);
                    cmd.Parameters.AddWithValue("$JobName", jobStatus.JobName);
                    cmd.Parameters.AddWithValue("$JobState", jobStatus.JobState);
                    cmd.Parameters.AddWithValue("$JobSuccess", jobStatus.JobSuccess);
                    cmd.Parameters.AddWithValue("$JobError", jobStatus.JobError);
                    cmd.Parameters.AddWithValue("$LastUpdateTime", now.ToFileTime());
                    string jsonMetadata = JsonConvert.SerializeObject(jobStatus.JobProgress, Formatting.Indented);
                    cmd.Parameters.AddWithValue("$Metadata", jsonMetadata);
                    rval = cmd.ExecuteNonQuery() == 1;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed updating job status database.", ex);
        }

        return rval;
    }
}
}
