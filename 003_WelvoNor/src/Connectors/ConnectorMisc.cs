using System;
using System.IO;
using Microsoft.Data.Sqlite;
using NLog;
using Microsoft.Win32;
using WelvoNor.Localize;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using WelvoNor.Callback_Classes;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// An instance of this is passed to Transfer events.
    /// </summary>
    public class TransferEventArgs : EventArgs
    {
        /// <summary>
        /// The file being transferred.
        /// </summary>
        public string FileSpec { get; set; }

        /// <summary> 
        /// When true, a file is being uploaded, otherwise downloaded.
        /// </summary>
        public bool Uploading { get; set; }

        /// <summary>
        /// The number of bytes transferred.
        /// </summary>
        public long BytesTransferred { get; set; }

        /// <summary>
        /// Length of the file being transferred.
        /// </summary>
        public long FileLength { get; set; }

        /// <summary>
        /// Total bytes set since the beginning of the transfer.
        /// </summary>
        public long TotalBytes { get; set; }
        
        /// <summary>
        /// The percentage of the transfer that is complete.
        /// </summary>
        public int PercentDone { get; set; }

        /// <summary>
        /// The last calculated transfer speed.
        /// </summary>
        public int TransferSpeed { get; set; }

        /// <summary>
        /// The time the transfer began.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The time the TransferSpeed and TotalBytes were last updated.
        /// </summary>
        public DateTime TimeLastUpdated { get; set; }

        /// <summary>
        /// True during Transferring and False when finished or aborted.
        /// </summary>
        public bool TransferInProgress { get; set; }

        /// <summary>
        /// True if the transfer was successful.
        /// </summary>
        public bool TransferSucceeded { get; set; }

        /// <summary>
        /// This is here for future implementation when some Operations may be able to be canceled
        /// </summary>
        public bool ProceedWithTransfer { get; set; }

        /// <summary>
        /// Shallow copy, which is enough because every member is a value type or a string.
        /// </summary>
        public TransferEventArgs Clone()
        {
            return (TransferEventArgs)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Contains file information.
    /// </summary>
    public class ConnectorFileInfo
    {
        /// <summary>
        /// The file's name.
        /// </summary>
        public string FileSpec;

        /// <summary>
        /// The file's attributes.
        /// </summary>
        public FileAttributes FileAttributes { get; set; }


        /// <summary>
        /// True if the file is a directory.
        /// </summary>
        public bool IsDirectory { get { return (this.FileAttributes & FileAttributes.Directory) != 0; } }

        /// <summary>
        /// Sets or clears the directory attribute.
        /// </summary>
        /// <param name="isDirectory"></param>
        public void SetDirectory(bool isDirectory)
        {
            // Changes only the Directory bit and leaves the other attributes as they are.
            if (isDirectory)
            {
                this.FileAttributes |= FileAttributes.Directory;
            }
            else
            {
                this.FileAttributes &= ~FileAttributes.Directory;
            }
        }

        /// <summary>
        /// The length of the file.
        /// </summary>
        public long FileLength { get; set; }

        /// <summary>
        /// The last modified time.
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// The last modified time in the local timezone.
        /// </summary>
        public DateTime LastModifiedTimeLocal { get { return this.LastModifiedTime.ToLocalTime(); } }

        /// <summary>
        /// The last access time.
        /// </summary>
        public DateTime LastAccessTime { get; set; }

        /// <summary>
        /// The last access time in the local time zone.
        /// </summary>
        public DateTime LastAccessTimeLocal { get { return this.LastAccessTime.ToLocalTime(); } }

        /// <summary>
        /// The time the file was created.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// The time the file was created in the local time zone.
        /// </summary>
        public DateTime CreationTimeLocal { get { return this.CreationTime.ToLocalTime(); } }

        /// <summary>
        /// This is a unique identifier that changes whenever the file is modified.
        /// </summary>
        public string ETag { get; set; }



        /// <summary>
        /// Metadata for the file.
        /// </summary>
        public FileMetadata Metadata { get; set; } = new FileMetadata();

        /// <summary>
        /// For connectors that support files referenced by ID like Dropbox, this is that ID.
        /// </summary>
        public string ServerFileId { get; set; }

        /// <summary>
        /// For connectors that support files referenced by ID like Dropbox, this is the file's
        /// parent unique identifier.
        /// </summary>
        public string ServerParentFileId { get; set; }

        /// <summary>
        /// Flags that modify how the file is used.
        /// </summary>
        public ConnectorFileFlags Flags { get; set; }

        /// <summary>
        /// True if the file is a Google Drive file that is shared with me but is not in My Drive.
        /// </summary>
        public bool IsSharedWithMe { get { return (this.Flags & ConnectorFileFlags.IsSharedWithMe) != 0; } }

        /// <summary>
        /// True if this is a shared drive.
        /// </summary>
        public bool IsSharedDrive { get { return (this.Flags & ConnectorFileFlags.IsSharedDrive) != 0; } }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A copy of an instance.</returns>
        public ConnectorFileInfo Clone()
        {
            // Metadata is copied separately so the clone does not share it; after Initialize,
            // Metadata is null and is left null.
            var clone = (ConnectorFileInfo)this.MemberwiseClone();
            if (this.Metadata != null)
            {
                clone.Metadata = Metadata.Clone();
            }
            return clone;
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public void Initialize()
        {
            // Resets every field to its empty state; note that Metadata ends up null, not empty,
            // so readers must check it.
            this.FileSpec = string.Empty;
            this.FileAttributes = FileAttributes.None;
            this.FileLength = 0;
            this.LastModifiedTime = DateTime.MinValue;
            this.LastAccessTime = DateTime.MinValue;
            this.CreationTime = DateTime.MinValue;
            this.ETag = string.Empty;
            this.ServerFileId = null;
            this.ServerParentFileId = null;
            this.Flags = 0;
            this.Metadata = null;
        }
    }

    /// <summary>
    /// Contains data for a DirList event.
    /// </summary>
    public class DirListEventArgs : EventArgs
    {
        /// <summary>
        /// The file's index.
        /// </summary>
        public int FileIndex { get; set; }

        /// <summary>
        /// The file information.
        /// </summary>
        public ConnectorFileInfo FileInfo;

        /// <summary>
        /// This optional user object wil be preserved across calls to DirListBufStart.
        /// </summary>
        public Object UserObject;

        /// <summary>
        /// This optional value is passed to DirListBufStart and available to subsequent calls.
        /// </summary>
        public Object UserParam;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DirListEventArgs()
        {
            // Gives each event a ready ConnectorFileInfo, so Clone can call FileInfo.Clone without
            // a null check.
            this.FileInfo = new ConnectorFileInfo();
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns>A copy of the instance.</returns>
        public DirListEventArgs Clone()
        {
            // UserObject and UserParam stay shared references in the clone; only FileInfo is
            // copied in depth.
            var clone = (DirListEventArgs)this.MemberwiseClone();
            clone.FileInfo = FileInfo.Clone();
            return clone;
        }
    }

    /// <summary>
    /// Contains the changes that have happened since the last poll for settings for a connector.
    /// </summary>
    public class ConnectorChange
    {
        /// <summary>
        /// True if this is a change to a folder.
        /// </summary>
        public bool IsFolder { get; set; }

        /// <summary>
        /// The unique identifier of the file.
        /// </summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// The unique identifier of the file's parent.
        /// </summary>
        public string ParentId { get; set; } = string.Empty;

        /// <summary>
        /// For Sharepoint sites, this is the unique identifier of the document library that contains the file.
        /// </summary>
        public string ParentDriveId { get; set; } = string.Empty;

        /// <summary>
        /// The name of the file relative to the root of the drive.
        /// </summary>
        public string FileSpec { get; set; } = string.Empty;

        /// <summary>
        /// The length of the file.  If this is not specified or -1, it will be assumed that it is the same as the file
        /// in the cache.
        /// </summary>
        public long FileLength { get; set; } = -1;

        /// <summary>
        /// True if the file was deleted.
        /// </summary>
        public bool Removed { get; set; }

        /// <summary>
        /// The time the change was detected.
        /// </summary>
        public DateTime TimeOfChange { get; set; }
    }
}
