/*
 * Holds one file or folder entry that can be filled three ways: copied from a ConnectorFileInfo,
 * read from a database row by FromReader, or duplicated with Clone. RowId and FileLength go
 * through Interlocked so their 64-bit values are read and written whole. The three timestamps
 * share one lock, and each setter also stores a local-time copy, so the Local getters only read a
 * cached value. Metadata is given its own copy or a fresh instance rather than being shared with
 * the source.
 */
using System;
using System.Threading;
using System.Xml.XPath;
using System.IO;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using WelvoNor.Connectors;

namespace WelvoNor
{
    /**
     * \brief This class, defined to make inheritance/splitting easier, inherits from object.Since
     * methods are not being called accross app domains, it does not inherit from MarshalByRef.
     */
    public class WebDriveFileInfo
    {
        /// <summary>
        /// Guards all three timestamp fields and their cached local-time copies; one lock object
        /// serves every one of them.
        /// </summary>
        private object myLock = new object();

        /// <summary>
        /// Backing value for RowId; code that touches this field directly skips the Interlocked
        /// calls that RowId makes.
        /// </summary>
        public long _rowId;

        public string FileName { get; set; }

        public long RowId
        {
            get { return Interlocked.Read(ref _rowId); }
            set { Interlocked.Exchange(ref _rowId, value); }
        }

        public bool IsDirectory { get { return (this.FileAttributes & FileAttributes.Directory) != 0; } }
        public bool IsReadOnly { get { return (this.FileAttributes & FileAttributes.ReadOnly) != 0; } }
        /// <summary>
        /// Any entry without the Directory bit counts as a file, including one whose attributes are
        /// zero.
        /// </summary>
        public bool IsFile { get { return !IsDirectory; } }

        private DateTime _lastModifiedTime;
        private DateTime _lastModifiedTimeLocal;
        public DateTime LastModifiedTime
        {
            get 
            {
                lock (myLock)
                    return _lastModifiedTime;
            }
            set 
            {
                lock (myLock)
                    _lastModifiedTime = value;

                // Caches the local-time copy so LastModifiedTimeLocal needs no conversion;
                // ToLocalTime treats a value of Unspecified kind as UTC.
                _lastModifiedTimeLocal = _lastModifiedTime.ToLocalTime();
            }
        }

        public DateTime LastModifiedTimeLocal
        {
            get 
            {
                lock (myLock)
                    return _lastModifiedTimeLocal;
            }
        }

        private DateTime _lastAccessTime;
        private DateTime _lastAccessTimeLocal;
        public DateTime LastAccessTime
        {
            get 
            {
                lock (myLock)
                    return _lastAccessTime;
            }
            set 
            {
                lock (myLock)
                    _lastAccessTime = value;
                _lastAccessTimeLocal = _lastAccessTime.ToLocalTime();
            }
        }

        public DateTime LastAccessTimeLocal
        {
            get 
            {
                lock (myLock)
                    return _lastAccessTimeLocal;
            }
        }

        private DateTime _creationTime;
        private DateTime _creationTimeLocal;
        public DateTime CreationTime
        {
            get 
            {
                lock (myLock)
                    return _creationTime;
            }
            set 
            {
                lock (myLock)
                    _creationTime = value;
                
                _creationTimeLocal = _creationTime.ToLocalTime();
            }
        }

        public DateTime CreationTimeLocal
        {
            get 
            {
                lock (myLock)
                    return _creationTimeLocal;
            }
        }

        private long _fileLength;
        public long FileLength
        {
            // Interlocked keeps the 64-bit read whole even where a plain long read could be split
            // into two halves.
            get { return Interlocked.Read(ref _fileLength); }
            set { Interlocked.Exchange(ref _fileLength, value); }
        }

        public string ServerFileId { get; set; }

        public string ServerParentFileId { get; set; }

        public FileAttributes FileAttributes { get; set; }

        /// <summary>
        /// Starts non-null, and the constructor and FromReader keep it non-null, which Clone relies
        /// on when it calls Metadata.Clone.
        /// </summary>
        public FileMetadata Metadata { get; set; } = new FileMetadata();

        /// <summary>
        /// True if the file is a Google Drive file that is shared with me but not in My Drive.
        /// </summary>
        public bool IsSharedWithMe
        {
            get { return (this.Flags & ConnectorFileFlags.IsSharedWithMe) != 0; }
        }


        /// <summary>
        /// True if this is a Google doc instead of a regular doc.
        /// </summary>
        public bool IsGoogleDoc
        {
            get { return (this.Flags & ConnectorFileFlags.IsGoogleDoc) != 0; }
        }

        public ConnectorFileFlags Flags { get; set; }

        public string ETag { get; set; }

        public WebDriveFileInfo()
        {
        }

        /// <summary>
        /// Initializes an instance from a connector's file info.
        /// </summary>
        /// <param name="info">The file info.</param>
        public WebDriveFileInfo(ConnectorFileInfo info)
        {
            // Assigns through the properties, so the timestamp setters fill the local-time copies
            // and the length goes through Interlocked.
            this.FileName = info.FileSpec;
            this.FileLength = info.FileLength;
            this.FileAttributes = info.FileAttributes;
            this.LastModifiedTime = info.LastModifiedTime;
            this.LastAccessTime = info.LastAccessTime;
            this.CreationTime = info.CreationTime;
            this.ServerFileId = info.ServerFileId;
            this.ServerParentFileId = info.ServerParentFileId;
            // A null connector metadata leaves the default empty instance in place; otherwise a
            // copy is taken so later changes to either object stay separate.
            if (info.Metadata != null)
            {
                this.Metadata = info.Metadata.Clone();
            }
            this.ETag = info.ETag;
            this.Flags = info.Flags;
        }


        public WebDriveFileInfo Clone()
        {
            var clone = (WebDriveFileInfo)this.MemberwiseClone();
            // MemberwiseClone alone would leave both instances pointing at one FileMetadata; this
            // gives the copy its own.
            clone.Metadata = this.Metadata.Clone();
            return clone;
        }

        /// <summary>
        /// Reads columns by fixed position, so the query's column order must match: 0 row id, 1
        /// name, 3 to 5 creation, modified and access times, 6 attributes, 7 length, 8 server id, 9
        /// metadata JSON, 10 flags; index 2 is not read.
        /// </summary>
        public void FromReader(DbDataReader reader)
        {
            this.RowId = reader.GetInt64(0);
            this.FileName = reader.GetString(1);
            // FromBinary decodes the ToBinary format, which carries the DateTime kind along with
            // the ticks.
            this.CreationTime = DateTime.FromBinary(reader.GetInt64(3));
            this.LastModifiedTime = DateTime.FromBinary(reader.GetInt64(4));
            this.LastAccessTime = DateTime.FromBinary(reader.GetInt64(5));
            this.FileAttributes = (System.IO.FileAttributes)reader.GetInt32(6);
            this.FileLength = reader.GetInt64(7);
            this.ServerFileId = reader.SafeGetString(8);
            string metadata = reader.SafeGetString(9);
            // Null or empty text yields a fresh empty FileMetadata instead of null, so Metadata
            // stays usable by Clone.
            if (!string.IsNullOrEmpty(metadata))
            {
                this.Metadata = JsonConvert.DeserializeObject<FileMetadata>(metadata);
            }
            else
            {
                this.Metadata = new FileMetadata();
            }
            // The stored integer is cast straight to the flag set, so any combination of bits is
            // read back as it was stored.
            this.Flags = (ConnectorFileFlags)reader.SafeGetInt32(10);
        }
    }
}
