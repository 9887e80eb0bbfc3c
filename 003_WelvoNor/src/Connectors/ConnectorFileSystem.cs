/*
 * Carries out the Connector operations on a local directory tree rooted at mRootPath, which comes
 * from siteParams.ServerUrl, so remote paths are plain files on disk. Each operation maps
 * RemoteFileInfo.FileSpec (and DestinationFileSpec for renames) onto that root with
 * Utility.Combine, then calls System.IO directly. Listings go to OnDirListHandler one entry at a
 * time. Downloads either copy to LocalFile or pass chunks to a callback, and the info, delete,
 * rename and create methods turn exceptions into a console message and a false result.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NLog;

namespace WelvoNor.Connectors
{
    public class ConnectorFileSystem : Connector
    {
        #region Local file system specific state
        /// <summary>
        /// Root that every path is combined with. It stays empty when ServerUrl is empty on a
        /// platform other than Windows.
        /// </summary>
        private string mRootPath = string.Empty;
        #endregion

        public ConnectorFileSystem(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : 
            base(siteParameters, userParameters, logger, id)
        { 
            bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            mRootPath = siteParams.ServerUrl;

            // On premise support            
            if (isWindows && mRootPath == string.Empty)
            {
                mRootPath = "c:\\CBFSDir";
            }

        }

        #region Connector.cs overrides

        #region Core methods
        public override bool Connect()
        {
            return base.Connect();
        }


        /// <summary>
        /// Joins the root with the current RemoteFileInfo.FileSpec, so RemoteFileInfo has to be set
        /// before any operation runs.
        /// </summary>
        private string GetLocalFileSpec()
        {
            return Utility.Combine(mRootPath, RemoteFileInfo.FileSpec, false);

        }
        #endregion

        #region Directory Methods
        public override bool DirectoryList()
        {
            // One DirListEventArgs is reused for every entry, so handlers must copy any values
            // they keep.
            DirListEventArgs dirListEventArgs = new DirListEventArgs();

            DirectoryInfo localDir = new DirectoryInfo(GetLocalFileSpec());

            // A missing directory throws here, and this method has no catch, so the exception
            // reaches the caller.
            foreach (FileSystemInfo fsInfo in localDir.GetFileSystemInfos("*"))
            {
                dirListEventArgs.FileInfo.FileSpec = fsInfo.Name;
                dirListEventArgs.FileInfo.FileAttributes = fsInfo.Attributes;
                dirListEventArgs.FileInfo.LastModifiedTime = fsInfo.LastWriteTimeUtc;
                dirListEventArgs.FileInfo.CreationTime = fsInfo.CreationTimeUtc;
                dirListEventArgs.FileInfo.LastAccessTime = fsInfo.LastAccessTime;
                if ((fsInfo.Attributes & FileAttributes.Directory) != 0)
                {
                    dirListEventArgs.FileInfo.FileLength = 0;
                }
                else
                {
                    // Entries that are not directories are FileInfo objects, so this cast holds
                    // for them.
                    dirListEventArgs.FileInfo.FileLength = ((FileInfo)fsInfo).Length;
                }

                ///if the Event handler indicates user cancellation
                ///return false will break from loop
                if (!OnDirListHandler(dirListEventArgs))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region File Methods
        public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
        {
            using (Stream inStream = File.OpenRead(GetLocalFileSpec()))
            {
                // With no callback the data goes to LocalFile (or LocalFileStream).
                if (OnDownloadData == null)
                {
                    // LocalFile is opened through OpenFileStream, and the whole file is copied in
                    // one pass.
                    using (Stream outStream = OpenFileStream(LocalFile))
                        inStream.CopyTo(outStream);
                    return true;
                }

                // transferByteCount is the offset of each chunk. A 150,000-byte file gives calls
                // at 0, 65,536 and 131,072 with 65,536, 65,536 and 18,928 bytes.
                long transferByteCount = 0;
                byte[] buffer = new byte[65536];
                int bytesRead = 0;

                while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    OnDownloadData(transferByteCount, buffer, bytesRead);

                    transferByteCount += bytesRead;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the local source file to the mapped target path under the root; the source file
        /// remains in place.
        /// </summary>
        public override bool FileUpload(string localFileSpec)
        {
            string fileRemote = GetLocalFileSpec();
            
            // An existing target is replaced. Unlike the other file methods this has no catch,
            // so an exception reaches the caller.
            File.Copy(localFileSpec, fileRemote, true);

            return true;
        }

        public override bool FileGetInfo()
        {
            bool retval = false;
            try
            {
                Console.WriteLine("connector FileGetInfo " + GetLocalFileSpec() );
                FileInfo remFileInfo = new FileInfo(GetLocalFileSpec());
                RemoteFileInfo.FileAttributes = remFileInfo.Attributes;
                // Directories report length 0 because only files have a Length.
                RemoteFileInfo.FileLength = remFileInfo.Attributes.HasFlag(FileAttributes.Directory) ? 0 : remFileInfo.Length;
                RemoteFileInfo.LastModifiedTime = remFileInfo.LastWriteTime;
                RemoteFileInfo.CreationTime = remFileInfo.CreationTime;
                RemoteFileInfo.LastAccessTime = remFileInfo.LastAccessTime;
                retval = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("FileGetInfo exception " + e.ToString() );
            }
            return retval;
        }

        public override bool FileSetInfo()
        {
            bool retval = false;
            try
            {
                string localFileSpec = GetLocalFileSpec();

                // Set time fields if provided.
                if (RemoteFileInfo.CreationTime != DateTime.MinValue)
                {
                    File.SetCreationTime(localFileSpec, RemoteFileInfo.CreationTime);
                }

                if (RemoteFileInfo.LastModifiedTime != DateTime.MinValue)
                {
                    File.SetLastWriteTime(localFileSpec, RemoteFileInfo.LastModifiedTime);
                }

                if (RemoteFileInfo.LastAccessTime != DateTime.MinValue)
                {
                    File.SetLastAccessTime(localFileSpec, RemoteFileInfo.LastAccessTime);
                }
                retval = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in Connector.FileSetInfo " + e.ToString() );
                //nothing to do.
            }
            return retval;
        }

        public override bool FileDelete()
        {
            bool retval = false;
            try
            {
                File.Delete(GetLocalFileSpec());
                retval = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in Connector.FileDelete " + e.ToString() );
            }
            return retval;
        }

        public override bool FileRename()
        {
            bool retval = false;
            try
            {
                string destLocal = Utility.Combine(mRootPath, DestinationFileSpec, false);
                string sourceLocal = GetLocalFileSpec();
                
                // Due to a bug in ipWorks, we need to support ReplacingExisting here.
                if (ReplaceExisting &&
                    !String.Equals(sourceLocal, destLocal, StringComparison.OrdinalIgnoreCase) &&
                    File.Exists(destLocal))
                {
                    File.Delete(destLocal);
                }
                
                // File.Move throws if the target still exists, which happens when ReplaceExisting
                // is false; the catch turns that into false.
                File.Move(sourceLocal, destLocal);

                retval = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in Connector.FileRename " + e.ToString() );
            }
            return retval;
        }
        #endregion
        #region Directory Methods
        public override bool DirectoryDelete()
        {
            bool retval = false;
            try
            {
                // Without the recursive flag, deleting a directory that is not empty throws and
                // the method returns false.
                Directory.Delete(GetLocalFileSpec());
                retval = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in Connector.DirectoryDelete " + e.ToString() );
            }
            return retval;
        }

        public override bool DirectoryCreate()
        {
            bool retval = false;
            try
            {
                // Creates any missing parent directories and succeeds when the directory already
                // exists.
                Directory.CreateDirectory(GetLocalFileSpec());
                retval = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in Connector.DirectoryCreate " + e.ToString() );
            }
            return retval;
        }
        #endregion
        #endregion
    }

}
