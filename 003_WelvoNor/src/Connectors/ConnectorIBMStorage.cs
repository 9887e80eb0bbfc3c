using System;
using System.Collections.Generic;
using System.IO;
using nsoftware.ZenleRix;
using WelvoNor.Properties;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// IBM Cloud Object Storage connector. The service speaks the S3 protocol, so this follows the
    /// Amazon S3 connector on the Ibmstorage component: buckets at the top level (or one bucket as
    /// the root), folders as key prefixes, renames as copy and delete.
    /// </summary>
    public class ConnectorIBMStorage : ConnectorS3Base
    {
        Ibmstorage Client;
        bool dirListStopped;

        protected override string ClientBucket
        {
            get { return Client.Bucket; }
            set { Client.Bucket = value; }
        }

        protected override string ClientRegion
        {
            get { return Client.Region; }
            set { Client.Region = value; }
        }

        public ConnectorIBMStorage(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : base(siteParameters, userParameters, logger, id)
        {
        }

        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();
            SupportsTransferCallback = false;
            Client = new Ibmstorage();
            Client.RuntimeLicense = IPWorksRuntimeLicense;
            if (IsMainConnection)
            {
                Log.Info("ipWorks: " + Client.Config("BuildInfo"));
            }
            Client.Config(GetIpworksLoggingLevel(false));

            Client.Overwrite = true;
            Client.OnLog += OnIPWorksLogHandler;
            Client.OnError += Client_OnError;
            Client.OnProgress += OnProgress;
            Client.AccessKey = siteParams.AccessKey;
            Client.SecretKey = siteParams.SecretKey;
            Client.Bucket = siteParams.BucketName;
            if (ProxyServerCloud != null)
            {
                Client.Firewall = ProxyServerCloud;
            }
            if (!string.IsNullOrEmpty(siteParams.ServerUrl))
            {
                Client.Config(@"URL=" + siteParams.ServerUrl);
            }
            Client.FollowRedirects = IbmstorageFollowRedirects.frAlways;
            if (siteParams.SupportLegacyBucketNames)
            {
                Client.UseVirtualHosting = false;
            }
            Client.Config("KeepAlive=true");
            Client.Config("EncodeSlashInObjectName=false");
            Client.Config(UserAgent);

            GetRootFolder(ref rootDir);
            return true;
        }

        protected override string ClientGetBucketLocation()
        {
            string bucketLocation = string.Empty;
            if (!IssueCommand("GetBucketLocation", () =>
            {
                bucketLocation = Client.GetBucketLocation();
                return true;
            }))
            {
                bucketLocation = "us";
                Log.Info("Unable to determine bucket location for '" + Client.Bucket + "' defaulting to: " + bucketLocation);
            }
            return bucketLocation;
        }

        protected override void ClientInterrupt()
        {
            Client.Interrupt();
        }

        private void Client_OnError(object sender, IbmstorageErrorEventArgs e)
        {
            Log.Info($"    {e.ErrorCode} - {e.Description}");
        }

        public void OnIPWorksLogHandler(object sender, IbmstorageLogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        public void OnProgress(object sender, IbmstorageProgressEventArgs e)
        {
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            transferEventArgs.TotalBytes = e.TotalBytes;
            base.OnTransferHandler(transferEventArgs);
        }

        protected void OnPrefixList(object sender, IbmstoragePrefixListEventArgs e)
        {
            base.OnPrefixList(sender, e.Prefix);
        }

        private void ProcessObject(S3Object item)
        {
            dirListEventArgs.FileInfo.FileSpec = Utility.GetFileName(item.Name.TrimEnd('/'));
            dirListEventArgs.FileInfo.FileAttributes = FileAttributes.None;
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(item.LastModified, false);
            dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.ServerFileId = Client.Region;
            dirListEventArgs.FileInfo.FileLength = item.Size;
            dirListEventArgs.FileInfo.ETag = item.ETag;
            if (OnDirListHandler(dirListEventArgs) == false)
            {
                Client.Interrupt();
                dirListStopped = true;
                Client.ObjectMarker = string.Empty;
            }
        }

        public override void OnCloneConnector(Connector cloneObject)
        {
            ConnectorIBMStorage _cloneObject = (ConnectorIBMStorage)cloneObject;
            base.OnCloneConnector(cloneObject);
            this.bucketListMode = _cloneObject.bucketListMode;
            this.Buckets = _cloneObject.Buckets;
            this.Client.Bucket = _cloneObject.Client.Bucket;
            this.Client.Region = _cloneObject.Client.Region;
            ConnectionValid = true;
        }

        public override bool Connect()
        {
            if (!Initialize())
                return false;
            bool success = false;
            try
            {
                bucketListMode = BucketListMode.AllBuckets;
                if ((siteParams.BucketList != null) && siteParams.BucketList.Count > 0 && !siteParams.ManualBucketMode)
                {
                    if (siteParams.BucketList.Count == 1)
                    {
                        bucketListMode = BucketListMode.SingleBucket;
                        Client.Bucket = siteParams.BucketList[0];
                        Client.Region = null;
                    }
                    else
                        bucketListMode = BucketListMode.SpecificBucketList;
                }
                else if (!string.IsNullOrEmpty(siteParams.BucketName))
                {
                    bucketListMode = BucketListMode.SingleBucket;
                    Client.Bucket = siteParams.BucketName;
                    Client.Region = siteParams.Region;
                }

                if (bucketListMode == BucketListMode.SingleBucket)
                {
                    if (string.IsNullOrEmpty(Client.Region))
                        Client.Region = Client.GetBucketLocation();
                    Log.Info(string.Format("Drive rooted on bucket '{0}' Region: {1}", Client.Bucket, Client.Region));
                }
                else if (bucketListMode == BucketListMode.SpecificBucketList)
                {
                    Buckets = new List<BucketInfo>();
                    foreach (var name in siteParams.BucketList)
                    {
                        var bucketInfo = new BucketInfo();
                        bucketInfo.Name = name;
                        IssueCommand("GetBucketLocation", () =>
                        {
                            Client.Bucket = name;
                            Client.Region = Client.GetBucketLocation();
                            bucketInfo.Region = Client.Region;
                            return true;
                        });
                        Buckets.Add(bucketInfo);
                    }
                    Log.Info("Drive will be rooted on the following buckets: " + string.Join(", ", siteParams.BucketList));
                }
                else
                {
                    Log.Info("Drive will be rooted on All Buckets this user has access to");
                    if (!string.IsNullOrEmpty(siteParams.Region))
                        Client.Region = siteParams.Region;
                    Client.ListBuckets();
                    ListBuckets();
                }
                success = true;
            }
            catch (ZenleRixIbmstorageException ex)
            {
                SetError(string.Format("Error connecting to IBM Cloud Object Storage Error: {0}", ex.Message), ex);
            }
            ConnectionValid = success;
            return success;
        }

        /// <summary>
        /// Fills Buckets from the component's last bucket listing, with the location of each bucket.
        /// </summary>
        public bool ListBuckets()
        {
            bool success = false;
            try
            {
                Log.Info("Listing buckets ...");
                Buckets = new List<BucketInfo>();
                foreach (S3Bucket bucket in Client.Buckets)
                {
                    var bucketInfo = new BucketInfo();
                    bucketInfo.Name = bucket.Name;
                    IssueCommand("GetBucketLocation", () =>
                    {
                        Client.Bucket = bucket.Name;
                        Client.Region = Client.GetBucketLocation();
                        bucketInfo.Region = Client.Region;
                        return true;
                    });
                    Buckets.Add(bucketInfo);
                }
                success = true;
            }
            catch (ZenleRixIbmstorageException ex)
            {
                SetError(string.Format("Unable to list buckets: {0}", ex.Message), ex);
            }
            return success;
        }

        private bool ListRootFolder()
        {
            bool success = false;
            try
            {
                Client.Bucket = null;
                if (bucketListMode == BucketListMode.SpecificBucketList)
                {
                    foreach (var bucketInfo in Buckets)
                        HandleBucketDirListEvent(bucketInfo.Name, null, null);
                }
                else
                {
                    if (!IssueCommand("ListRootFolder", () => { Client.ListBuckets(); return true; }))
                        return false;
                    foreach (S3Bucket bucket in Client.Buckets)
                        HandleBucketDirListEvent(bucket.Name, null, bucket.CreationDate);
                }
                success = true;
            }
            finally
            {
                Client.Bucket = null;
            }
            return success;
        }

        public override bool OnDirectoryList()
        {
            _enableListDirectoryEvent = true;
            dirListStopped = false;
            ClearTransferParms();
            if (bucketListMode != BucketListMode.SingleBucket && IsRootFolder() && !siteParams.RootFolderEnable)
                return ListRootFolder();

            Client.OnPrefixList += OnPrefixList;
            try
            {
                Client.ObjectDelimiter = "/";
                string prefixpath = GetPrefixForPath(GetRemoteFileSpec());
                Client.ObjectPrefix = prefixpath;
                do
                {
                    Log.Info(string.Format("Listing directory '{0}' Prefix='{1}' Bucket='{2}' Region='{3}' Marker='{4}'", RemoteFileInfo.FileSpec, prefixpath, Client.Bucket, Client.Region, Client.ObjectMarker));
                    if (!IssueCommand("DirectoryList", () => { Client.ListObjects(); return true; }))
                        return false;
                    foreach (S3Object item in Client.Objects)
                    {
                        if (item.Name != prefixpath)
                            ProcessObject(item);
                        if (dirListStopped)
                            break;
                    }
                } while (!string.IsNullOrEmpty(Client.ObjectMarker));
                return true;
            }
            finally
            {
                Client.OnPrefixList -= OnPrefixList;
                Client.ObjectPrefix = null;
            }
        }

        public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
        {
            ClearTransferParms();
            string remoteFileSpec = GetRemoteFileSpec();
            var success = IssueCommand("FileDownload", () =>
            {
                using (FileStream stream = OpenFileStream(LocalFile))
                {
                    Client.SetDownloadStream(stream);
                    Client.GetObject(remoteFileSpec);
                }
                return true;
            });
            ClearTransferParms();
            return success;
        }

        public override bool OnFileUpload(string localFileSpec)
        {
            ClearTransferParms();
            Client.StartByte = 0;
            RemoteFileInfo.ETag = string.Empty;
            string remoteFileSpec = GetRemoteFileSpec();
            var success = IssueCommand("FileUpload", () =>
            {
                using (FileStream stream = OpenFileStream(localFileSpec))
                {
                    Client.SetUploadStream(stream);
                    Client.CreateObject(remoteFileSpec);
                }
                return true;
            });
            ClearTransferParms();
            if (success)
            {
                FileGetInfo();
            }
            return success;
        }

        public override bool OnFileGetInfo()
        {
            _enableListDirectoryEvent = false;
            string remoteFileSpec = GetRemoteFileSpec(RemoteFileInfo.IsDirectory);
            ClearTransferParms();
            bool success = IssueCommand("FileGetInfo", () =>
            {
                Client.ObjectPrefix = null;
                Client.GetObjectInfo(remoteFileSpec);
                var item = Client.Objects[0];
                RemoteFileInfo.FileLength = item.Size;
                RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(item.LastModified, false);
                RemoteFileInfo.ETag = item.ETag;
                return true;
            });
            ClearTransferParms();
            return success;
        }

        // object storage keeps no settable times or attributes
        public override bool OnFileSetInfo()
        {
            return true;
        }

        private bool RenameFolder(string sourceFolder, string destFolder, string destBucket)
        {
            bool success = false;
            try
            {
                ClearTransferParms();
                bool allMoved = true;
                string prefix = GetPrefixForPath(sourceFolder).TrimEnd('/');
                Client.ObjectPrefix = prefix;
                Client.ObjectDelimiter = null;
                do
                {
                    if (!IssueCommand("RenameFolder List Objects", () => { Client.ListObjects(); return true; }))
                        return false;
                    foreach (S3Object item in Client.Objects)
                    {
                        if (!item.Name.StartsWith(prefix + "/", StringComparison.Ordinal))
                            continue;
                        string destFileSpec = item.Name.Replace(sourceFolder, destFolder);
                        success = IssueCommand("Renaming Folder", () =>
                        {
                            Client.CopyObject(item.Name, destBucket, destFileSpec);
                            Client.DeleteObject(item.Name);
                            return true;
                        });
                        if (!success)
                        {
                            allMoved = false;
                            Log.Error(string.Format("Unable to rename '{0}' to '{1}'", item.Name, destFileSpec));
                        }
                    }
                } while (!string.IsNullOrEmpty(Client.ObjectMarker));
                success = success && allMoved;
            }
            finally
            {
                Client.ObjectPrefix = null;
                ClearTransferParms();
            }
            return success;
        }

        public override bool OnFileRename()
        {
            bool isDirectory = RemoteFileInfo.IsDirectory;
            string sourceFileSpec = GetRemoteFileSpec(isDirectory);
            string destBucket, destRegion;
            string destFileSpec = ParseRemoteFileSpec(DestinationFileSpec, isDirectory, out destBucket, out destRegion);
            if (string.IsNullOrEmpty(destBucket))
                destBucket = Client.Bucket;
            ClearTransferParms();

            Log.Info(string.Format("Renaming file '{0}' to '{1}' destination bucket '{2}'", sourceFileSpec, destFileSpec, destBucket));
            if (bucketListMode != BucketListMode.SingleBucket && Client.Region != destRegion && !string.IsNullOrEmpty(destRegion))
            {
                string message = string.Format(Resources.RenameAcrossRegionsNotAllowed, Client.Region, destRegion, RemoteFileInfo.FileSpec, DestinationFileSpec);
                OnErrorHandler(Resources.RenameNotAllowed, message);
                return false;
            }
            if (isDirectory)
                return RenameFolder(sourceFileSpec, destFileSpec, destBucket);
            return IssueCommand("FileRename", () =>
            {
                Client.CopyObject(sourceFileSpec, destBucket, destFileSpec);
                Client.DeleteObject(sourceFileSpec);
                return true;
            });
        }

        private bool HandleDelete(bool isDirectory)
        {
            string remoteFileSpec = GetRemoteFileSpec(isDirectory);
            ClearTransferParms();
            return IssueCommand("DeleteFile", () =>
            {
                Client.DeleteObject(remoteFileSpec);
                return true;
            });
        }

        public override bool OnFileDelete()
        {
            return HandleDelete(false);
        }

        public override bool OnDirectoryDelete()
        {
            return HandleDelete(true);
        }

        private void ClearTransferParms()
        {
            Client.ResetHeaders();
            Client.LocalFile = null;
            Client.SetDownloadStream(null);
            Client.SetUploadStream(null);
            Client.ObjectData = string.Empty;
            Client.Metadata.Clear();
        }

        public override bool OnDirectoryCreate()
        {
            ClearTransferParms();
            string remoteFileSpec = GetRemoteFileSpec(true);
            bool success = IssueCommand("DirectoryCreate", () =>
            {
                using (MemoryStream sourceStream = new MemoryStream())
                {
                    Client.SetUploadStream(sourceStream);
                    Client.ContentType = "application/x-directory";
                    Client.CreateObject(remoteFileSpec);
                    Client.ContentType = string.Empty;
                }
                return true;
            });
            ClearTransferParms();
            return success;
        }

        public override void OnSetConfig(string command)
        {
            Client.Config(command);
        }
    }
}
