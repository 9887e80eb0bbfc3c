/*
 * Connects a file-transfer connector to Amazon S3 through the IPWorks Amazons3 component, mapping
 * directory listing, download, upload, info, rename, delete and folder creation onto object
 * operations in one or more buckets. OnOneTimeInitialize must run first: it creates and configures
 * the single Client that all other members share, and Connect then picks a bucket mode (one
 * bucket, an explicit list, or all buckets) and resolves regions. Most operations run their client
 * calls inside IssueCommand and call ClearTransferParms around them, so headers, streams and query
 * parameters left by one request don't leak into the next. Directory listings page through results
 * with ObjectMarker and report entries through the shared dirListEventArgs or RemoteFileInfo
 * state. Renames are done as copy-then-delete, with optional ACL carry-over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using nsoftware.IPWorks;
using nsoftware.ZenleRix;
using ZalneTec;
using NLog;
using System.Xml.Serialization;
using WelvoNor.Properties;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// Overrides the base class's bucket, region, location and interrupt hooks so that the base
    /// class reads and writes them through this one client instance.
    /// </summary>
    public class ConnectorAmazonS3 : ConnectorS3Base
    {

        /// <summary>
        /// Created in OnOneTimeInitialize and dereferenced by nearly every member below, including
        /// the ClientBucket and ClientRegion properties, so none of them may be used before
        /// initialization.
        /// </summary>
        Amazons3 Client;
        /// <summary>
        /// Set by ProcessObject when the directory-list handler asks to stop. OnDirectoryList
        /// clears it at the start of each listing and checks it after every object so it can leave
        /// the page loop.
        /// </summary>
        bool dirListStopped;

        /// <summary>
        /// Pass-through to the client's current bucket. ListBuckets, Connect, SetACL and
        /// ListRootFolder all change Client.Bucket, so the value read here depends on the last
        /// operation that ran.
        /// </summary>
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

        public ConnectorAmazonS3(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : base(siteParameters, userParameters, logger, id)
        {
        }

        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();
            SupportsTransferCallback = false;
            Client = new Amazons3();
            Client.RuntimeLicense = IPWorksRuntimeLicense;
            
            // Build info is logged only by the main connection, so secondary connections don't
            // repeat the same line.
            if (IsMainConnection)
            {
                string buildInfo = Client.Config("BuildInfo");
                Log.Info("ipWorks: " + buildInfo);
            }
            Client.Config(GetIpworksLoggingLevel(false));
            
            // Lets the component replace an existing local file during a download instead of
            // failing.
            Client.Overwrite = true;
            Client.OnLog += OnIPWorksLogHandler;
            Client.OnHeader += OnHeaderHandler;
            Client.OnError += Client_OnError;
            Client.OnTransfer += OnTransferHandler;
            // OnProgress is the only transfer-related handler with a body; the header and transfer
            // handlers are empty.
            Client.OnProgress += OnProgress;
            // Credentials and the default bucket come from site parameters. Connect may later
            // replace the bucket and set the region.
            Client.AccessKey = siteParams.AccessKey;
            Client.SecretKey = siteParams.SecretKey;
            Client.Bucket = siteParams.BucketName;
            if(ProxyServerCloud != null)
            {
                Client.Firewall = ProxyServerCloud;
            }

            // if site parameters has server URL defined use that
            if (!string.IsNullOrEmpty(siteParams.ServerUrl))
            {
                // Points the component at the configured endpoint instead of its default service
                // host.
                Client.Config(@"URL=" + siteParams.ServerUrl);
            }
            
            Client.FollowRedirects = Amazons3FollowRedirects.frAlways;
            if(siteParams.SupportLegacyBucketNames)
            {
                // Switches to path-style requests (bucket in the path rather than the host name),
                // which bucket names that aren't valid DNS labels need.
                Client.UseVirtualHosting = false;
            }

            Client.Config("KeepAlive=true");
            // Keeps '/' in object keys unencoded, so folder-style keys appear as plain URL paths.
            Client.Config("EncodeSlashInObjectName=false");

            Client.OnSSLServerAuthentication += Client_OnSSLServerAuthentication;
            // Region auto-detection is turned off only when both a region and a custom server URL
            // are configured; with either one missing, detection stays on.
            if(!string.IsNullOrEmpty(siteParams.Region) && !string.IsNullOrEmpty(siteParams.ServerUrl))
            {
                Client.Config("AutoDetectSigningRegion=false");  // we set region so lets tell ip works to not try and detect it (for performance reason)
            }

            Client.Config(UserAgent);

            GetRootFolder(ref rootDir);
            return true;
        }

        /// <summary>
        /// Only logs the status and the Accept flag. It never changes e.Accept, so the component's
        /// own decision about the certificate stands.
        /// </summary>
        private void Client_OnSSLServerAuthentication(object sender, Amazons3SSLServerAuthenticationEventArgs e)
        {
            Log.Info($"On Server Authentication: {e.Status} Accept: {e.Accept}");
        }

        /// <summary>
        /// Looks up the region of the current Client.Bucket. If the command fails, the method falls
        /// back to "us-east-1" and logs that, so callers still get a region string.
        /// </summary>
        protected override string ClientGetBucketLocation()
        {
            string bucketLocation = string.Empty;
            if (!IssueCommand("ListRootFolder", () =>
            {
                bucketLocation = Client.GetBucketLocation();
                return true;
            }))
            {
                bucketLocation = "us-east-1";
                Log.Info("Unable to determine bucket location for '" + Client.Bucket + "' defaulting to: " + bucketLocation);
            }
            return bucketLocation;
        }

        /// <summary>
        /// Aborts the client's current request. ProcessObject uses the same call to stop a listing
        /// part-way.
        /// </summary>
        protected override void ClientInterrupt()
        {
            Client.Interrupt();
        }

        /// <summary>
        /// Component errors are only logged at Info level; no connector state is changed here.
        /// </summary>
        private void Client_OnError(object sender, Amazons3ErrorEventArgs e)
        {
            Log.Info($"    {e.ErrorCode} - {e.Description}");
        }

        public void OnIPWorksLogHandler(object sender, Amazons3LogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        public void OnHeaderHandler(object sender, Amazons3HeaderEventArgs e)
        {
        }


        public void OnTransferHandler(object sender, Amazons3TransferEventArgs e)
        {
        }

        /// <summary>
        /// Copies the component's percent done and byte counts into the shared transferEventArgs
        /// instance and forwards it to the base handler. The same instance is reused for every
        /// progress event.
        /// </summary>
        public void OnProgress(object sender, Amazons3ProgressEventArgs e)
        {
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            transferEventArgs.TotalBytes = e.TotalBytes;
            base.OnTransferHandler(transferEventArgs);
        }

        /// <summary>
        /// Attached only while OnDirectoryList runs. Each common prefix (a sub-folder under the "/"
        /// delimiter) is passed to the base handler as a folder entry.
        /// </summary>
        protected void OnPrefixList(object sender, Amazons3PrefixListEventArgs e)
        {
            base.OnPrefixList(sender, e.Prefix);
        }

        /// <summary>
        /// Turns one listed object into file info. A trailing '/' is removed before the name is
        /// taken, so a folder-marker key such as "a/b/" is passed on as "a/b".
        /// </summary>
        private void ProcessObject(S3Object item)
        {
            const FileAttributes fileAttributes = FileAttributes.None;
            string name = Utility.GetFileName(item.Name.TrimEnd('/'));

            dirListEventArgs.FileInfo.FileSpec = name;
            dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
            // S3 keeps a single modification timestamp, so the creation and access times copy the
            // parsed last-modified value.
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(item.LastModified, false);
            dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
            // ServerFileId holds the client's current region, not an identifier of the object.
            dirListEventArgs.FileInfo.ServerFileId = Client.Region;
            dirListEventArgs.FileInfo.FileLength = item.Size;
            dirListEventArgs.FileInfo.ETag = item.ETag;
            
            
            // True during OnDirectoryList and false during OnFileGetInfo. When it is true, each
            // object goes to the list handler. Otherwise the values land in RemoteFileInfo, where
            // the last object processed overwrites earlier ones.
            if (_enableListDirectoryEvent)
            {
                // A false return means the consumer wants no more entries. The request is
                // interrupted, the flag breaks the object loop, and clearing ObjectMarker ends the
                // outer paging loop in OnDirectoryList.
                if (OnDirListHandler(dirListEventArgs) == false)
                {
                    Client.Interrupt();
                    dirListStopped = true;
                    Client.ObjectMarker = string.Empty;
                    return;
                }
            }
            else
            {
                RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
                RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
                RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
                RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
                RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
                RemoteFileInfo.ServerFileId = Client.Region;
                RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
                RemoteFileInfo.ETag = dirListEventArgs.FileInfo.ETag;
            }
        }

        /// <summary>
        /// Copies bucket mode, bucket list and the current bucket and region from the source
        /// connector, so the clone can work on the same buckets without running Connect. The cast
        /// throws if the source is not this connector type, and this clone's Client must already
        /// exist. ConnectionValid is set without any server call.
        /// </summary>
        public override void OnCloneConnector(Connector cloneObject)
        {
            ConnectorAmazonS3 _cloneObject = (ConnectorAmazonS3)cloneObject;

            base.OnCloneConnector(cloneObject);

            this.bucketListMode = _cloneObject.bucketListMode;
            this.Buckets = _cloneObject.Buckets;

            this.Client.Bucket = _cloneObject.Client.Bucket;
            this.Client.Region = _cloneObject.Client.Region;

            ConnectionValid = true;
        }

        /// <summary>
        /// Chooses the bucket mode. With a non-manual BucketList of ["a"], the mode is SingleBucket
        /// on "a". With ["a","b"], it is SpecificBucketList. With an empty or manual list and
        /// BucketName "x", it is SingleBucket on "x" using siteParams.Region. With neither set, the
        /// mode stays AllBuckets.
        /// </summary>
        public override bool Connect()
        {
            // Connect stops before touching the client if Initialize reports failure.
            if (!Initialize())
                return false;
            bool success = false;
            string bucketName = null;
            string region = null;

            try
            {
                Log.Info($"Use virtual hosting: {Client.UseVirtualHosting} Support Old Bucketname formats: {siteParams.SupportLegacyBucketNames}");
                bucketListMode = BucketListMode.AllBuckets;
                if ((siteParams.BucketList != null ) && siteParams.BucketList.Count > 0 && !siteParams.ManualBucketMode)
                {
                    if (siteParams.BucketList.Count == 1)
                    {
                        bucketListMode = BucketListMode.SingleBucket;
                        // In this branch the region stays null, so the single-bucket step below
                        // always looks up the bucket's location.
                        bucketName = siteParams.BucketList[0];
                    }
                    else
                        bucketListMode = BucketListMode.SpecificBucketList;
                }
                else
                {
                    bucketName = siteParams.BucketName;
                    region = siteParams.Region;
                    if (!string.IsNullOrEmpty(bucketName))
                        bucketListMode = BucketListMode.SingleBucket;
                    //  else bucketListMode stays allbuckets
                }

                if (bucketListMode == BucketListMode.SingleBucket)
                {
                    Client.Bucket = bucketName;
                    Client.Region = region;
                    if (string.IsNullOrEmpty(region))
                        Client.Region = Client.GetBucketLocation();
                    Log.Info(string.Format("Drive rooted on bucket '{0}' Region: {1}", Client.Bucket, Client.Region));
                }
                else if (bucketListMode == BucketListMode.SpecificBucketList)
                {
                    string bucketList = string.Empty;
                    Buckets = new List<BucketInfo>();
                    foreach (var name in siteParams.BucketList)
                    {
                        var bucketInfo = new BucketInfo();
                        bucketInfo.Name = name;
                        if (string.IsNullOrEmpty(bucketList))
                            bucketList = name;
                        else
                            bucketList += (@", " + name);
                        // Each bucket's region is looked up separately. The bucket is added even
                        // when its lookup fails, leaving its Region unset. After the loop,
                        // Client.Bucket and Client.Region are left on the last bucket in the list.
                        success = IssueCommand("GetBucketLocation", () =>
                        {
                            Client.Bucket = name;
                            Client.Region = Client.GetBucketLocation();
                            bucketInfo.Region = Client.Region;
                            return true;
                        });
                        Buckets.Add(bucketInfo);
                    }
                    Log.Info("Drive will be rooted on the following buckets: " + bucketList);
                }
                else if (bucketListMode == BucketListMode.AllBuckets)
                {
                    Log.Info("Drive will be rooted on All Buckets this user has access to");
                    if (!string.IsNullOrEmpty(region))
                        Client.Region = region;
                    if (siteParams.SupportLegacyBucketNames)
                    {
                        // The query parameter is added only around this bucket-list call and
                        // cleared right after it.
                        Client.AddQueryParam("list-type", "2");
                    }

                    // Client.ListBuckets fills Client.Buckets, which the ListBuckets method below
                    // reads, so this call must come first.
                    Client.ListBuckets();
                    ListBuckets();
                    Client.QueryParams.Clear();
                }
                success = true;
            }
            catch (ZenleRixAmazons3Exception ex)
            {
                SetError(string.Format("Error connecting to Amazon S3 Error: {0}", ex.Message), ex);
            }

            ConnectionValid = success;
            return success;
        }

        /// <summary>
        /// Rebuilds Buckets from the result of the last Client.ListBuckets call and looks up each
        /// bucket's region. A single failed lookup doesn't fail the method. Client.Bucket and
        /// Client.Region end on the last bucket.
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
                    success = IssueCommand("GetBucketLocation", () =>
                    {
                        Client.Bucket = bucket.Name;
                        Client.Region = Client.GetBucketLocation();
                        bucketInfo.Region = Client.Region;
                        Log.Debug("   found bucket " + bucketInfo.Name + " location " + bucketInfo.Region);
                        return true;
                    });
                    Buckets.Add(bucketInfo);
                }
                success = true;
            }
            catch (ZenleRixAmazons3Exception ex)
            {
                SetError(string.Format("Unable to list buckets from aws: {0}", ex.Message), ex);
            }
            return success;
        }

        /// <summary>
        /// Presents buckets as the top-level folders. Client.Bucket is cleared before the
        /// service-level bucket listing and again in finally, so no bucket stays selected after a
        /// root listing.
        /// </summary>
        public bool ListRootFolder()
        {
            bool success = false;
            try
            {
                Client.Bucket = null;
                if (bucketListMode == BucketListMode.SpecificBucketList)
                {
                    foreach (var bucketInfo in Buckets)
                    {
                        // In explicit-list mode the configured buckets are reported without a
                        // server call and without a creation date.
                        HandleBucketDirListEvent(bucketInfo.Name, null, null);
                    }
                }
                else
                {
                    if(siteParams.SupportLegacyBucketNames)
                    {
                        Client.AddQueryParam("list-type", "2");
                    }
                    success = IssueCommand("ListRootFolder", () =>
                    {                        
                        Client.ListBuckets();
                        return true;
                    });
                    // The extra query parameter is removed before success is checked, so a failed
                    // call doesn't leave it on the client.
                    if (siteParams.SupportLegacyBucketNames)
                    {
                        Client.QueryParams.Clear();
                    }
                    if (!success)
                        return false;
                    foreach (S3Bucket bucket in Client.Buckets)
                    {
                        HandleBucketDirListEvent(bucket.Name, null, bucket.CreationDate);
                    }
                }
                success = true;
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex);
            }
            finally
            {
                Client.Bucket = null;
            }
            return success;
        }

        /// <summary>
        /// At the root in multi-bucket mode, unless RootFolderEnable is set, buckets are listed
        /// instead of objects. Otherwise objects under the path's prefix are listed with delimiter
        /// "/", so only immediate children appear: files through ProcessObject and sub-folders
        /// through OnPrefixList. Pages repeat while ObjectMarker is non-empty.
        /// </summary>
        public override bool OnDirectoryList()
        {
            bool success = false;
            string prefixpath = string.Empty;
            try
            {
                _enableListDirectoryEvent = true;
                dirListStopped = false;
                ClearTransferParms();

                if (bucketListMode != BucketListMode.SingleBucket && IsRootFolder() && !siteParams.RootFolderEnable)
                    return ListRootFolder();

                Client.OnPrefixList += OnPrefixList;
                Client.ObjectDelimiter = "/";

                string remoteFileSpec = GetRemoteFileSpec();

                prefixpath = GetPrefixForPath(remoteFileSpec);
                Client.ObjectPrefix = prefixpath;

                do
                {
                    Log.Info(string.Format("Listing directory '{0}' Prefix='{1}' Bucket='{2}' Region='{3}' Marker='{4}'", RemoteFileInfo.FileSpec, prefixpath, Client.Bucket, Client.Region, Client.ObjectMarker));

                    // The empty prefix parameter is cleared after each call, so it isn't added
                    // twice on the next page's request.
                    if(string.IsNullOrEmpty(prefixpath))
                    {
                        // add empty query parameter if we have no prefix so we get the directories that match the 
                        // root folder.
                        Client.AddQueryParam("prefix", "");
                    }

                    success = IssueCommand("DirectoryList", () =>
                    {
                        Client.ListObjects();
                        return true;
                    });

                    if(string.IsNullOrEmpty(prefixpath))
                        Client.QueryParams.Clear();

                    if (!success)
                        return false;

                    foreach (S3Object item in Client.Objects)
                    {
                        // Only add if the object is not the directory itself, to handle public folders
                        if (item.Name != prefixpath)
                            ProcessObject(item);
                        // Checked after every object so a stop request takes effect at once.
                        // ProcessObject has also cleared the marker, so the do-while ends too.
                        if (dirListStopped)
                            break;
                    }
                } while (!string.IsNullOrEmpty(Client.ObjectMarker));
                success = true;
            }

            catch (ZenleRixException ex)
            {
                Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex);
            }
            finally
            {
                // The handler is detached in finally, so prefix events from later list calls, such
                // as those in RenameFolder, don't reach the folder-listing path.
                Client.OnPrefixList -= OnPrefixList;
                Client.ObjectPrefix = null;   // if we had a failure remove the prefix so this doesn't screw other commands
            }
            return success;
        }


        /// <summary>
        /// Opens LocalFile and has GetObject write the object into it. The using block closes the
        /// file even when the call throws, and the second ClearTransferParms removes the stream
        /// reference from the client.
        /// </summary>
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
            Client.StartByte = 0;   // important we do the upload even if connect and ranging was not supported, we are going to send all the bytes so we don't need to range.
            RemoteFileInfo.ETag = string.Empty; // <== do not delete - this is here to prevent connectorcloud.cs from ranging (to handle SqlDocs.  MUST ALWAYS UPLOAD FILE!)

            string remoteFileSpec = GetRemoteFileSpec();
            Log.Verbose(string.Format("Uploading file '{0}' bucket='{1}' region='{2}'", remoteFileSpec, Client.Bucket, Client.Region));
            // With PreservePermissions, the existing object's ACL is read before the upload and
            // written back afterward, because the new object replaces the old one. GetACL runs
            // ClearTransferParms, which nulls the upload stream, so SetUploadStream must come
            // after it.
            var success = IssueCommand("FileUpload", () =>
            {
                // Exceptions thrown inside this block are logged and turned into a false result
                // rather than propagated. The file stream is disposed in finally on every path.
                FileStream stream = OpenFileStream(localFileSpec);
                try
                {
                    string acl = null;
                    if (siteParams.PreservePermissions)
                    {
                        GetACL(remoteFileSpec, out acl);
                    }
                    Log.Verbose($"Stream size is {stream.Length} filespec: {localFileSpec}");
                    Client.SetUploadStream(stream);
                    Client.CreateObject(remoteFileSpec);
                    if (siteParams.PreservePermissions && acl != null)
                    {
                        SetACL(remoteFileSpec, Client.Bucket, acl);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception uploading file", ex);
                    return false;
                }
                finally
                {
                    // we need to close the stream ourselves.
                    try
                    {
                        stream.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Info("Error closing stream for upload " + ex.Message);
                    }
                }
                return true;
            });
            ClearTransferParms();
            if (success)
            {
                // The uploaded object's info is fetched only after a successful upload.
                FileGetInfo();
            }
            return success;
        }

        /// <summary>
        /// Fetches size, last-modified time and ETag for one key into RemoteFileInfo. Setting
        /// _enableListDirectoryEvent to false keeps ProcessObject writing into RemoteFileInfo if it
        /// runs before the next directory listing.
        /// </summary>
        public override bool OnFileGetInfo()
        {
            bool success = false;
            try
            {
                _enableListDirectoryEvent = false;
                string remoteFileSpec = GetRemoteFileSpec(RemoteFileInfo.IsDirectory);

                ClearTransferParms();
                success = IssueCommand("FileGetInfo", () =>
                {
                    // we have to reset the stream in the case the downloader uses the same connection for 
                    // file info that was previously used for file downloading
                    Client.ObjectPrefix = null;
                    Client.GetObjectInfo(remoteFileSpec);
                    // Reads the first entry of Client.Objects, which GetObjectInfo filled for this
                    // key.
                    var item = Client.Objects[0];
                    RemoteFileInfo.FileLength = item.Size;
                    RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(item.LastModified, false);
                    RemoteFileInfo.ETag = item.ETag;
                    return true;
                });
                ClearTransferParms();
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileGetInfo Code:" + ex.Code + " Message: " + ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Reports success without contacting the server; only the transfer parameters are cleared.
        /// </summary>
        public override bool OnFileSetInfo()
        {
            bool success = false;
            try
            {
                ClearTransferParms();
                // Update file info (time stamps SetInfo not supported in Amazon S3 API)
                // can't update anything you have to copy the file
                success = true;
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileSetInfo Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /* AmazonS3's API does not support the ability to rename an object, therefore you have to
         * copy it to a new object and delete the original object.
         */
        private bool RenameFolder(string sourceFolder, string destFolder, string destBucket)
        {
            // Moves every object under a folder, page by page. A failure on the list call returns
            // false at once. A failure on an individual object is recorded in allMoved and the
            // loop continues.
            bool success = false;
            try
            {
                // setup the file info for the original file
                ClearTransferParms();
                bool allMoved = true;
                // Trimming the '/' and setting a null delimiter make the listing recursive over
                // all nested keys. For source "a/b/", the prefix is "a/b". The check below then
                // keeps "a/b/c/d.txt" but skips "a/bc/x", which also matches the raw prefix.
                string prefix = GetPrefixForPath(sourceFolder);
                prefix = prefix.TrimEnd('/');
                Client.ObjectPrefix = prefix;
                Client.ObjectDelimiter = null;

                do
                {
                    success = IssueCommand("RenameFolder List Objects", () =>
                    {
                        Client.ListObjects();
                        return true;
                    });
                    if (!success)
                        return false;

                    foreach (S3Object item in Client.Objects)
                    {
                        if (!item.Name.StartsWith(prefix + "/", StringComparison.Ordinal))
                            continue;
                        // Builds the destination key by substituting the folder path: with source
                        // "a/b" and destination "x/y", key "a/b/c.txt" becomes "x/y/c.txt".
                        string destFileSpec = item.Name.Replace(sourceFolder, destFolder);

                        success = IssueCommand("Renaming Folder", () =>
                        {
                            Log.Debug(string.Format("renaming '{0}' to '{1}'", item.Name, destFileSpec));

                            string acl = null;
                            if (siteParams.PreservePermissions)
                            {
                                GetACL(item.Name, out acl);
                            }

                            // The copy runs before the delete, so if the copy throws, the source
                            // object is still there.
                            Client.CopyObject(item.Name, destBucket, destFileSpec);
                            Client.DeleteObject(item.Name);

                            if (siteParams.PreservePermissions && acl != null)
                            {
                                SetACL(destFileSpec, destBucket, acl);
                            }

                            return true;
                        });
                        // A failure on one object is logged and the loop continues, so a folder
                        // rename can finish partly done; any failed object makes the result false.
                        if (!success)
                        {
                            allMoved = false;
                            Log.Error(string.Format("Unable to rename '{0}' to '{1}'", item.Name, destFileSpec));
                        }
                    }
                    // if the list is truncated we need to get more...
                } while (!string.IsNullOrEmpty(Client.ObjectMarker));
                // The result combines the last command's outcome with allMoved, so any object that
                // failed to move makes the rename report false.
                success = success && allMoved;
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: RenameFolder Code: " + ex.Code + " Message: " + ex.Message);
            }
            finally
            {
                Client.ObjectPrefix = null;   // if we had a failure remove the prefix so this doesn't screw other commands
                ClearTransferParms();
            }
            return success;
        }


        /// <summary>
        /// The destination is parsed into a key, a bucket and a region; the bucket defaults to the
        /// current one. In multi-bucket modes, moving across regions is refused. For example,
        /// current region "eu-west-1" with destination region "us-east-1" is rejected, while an
        /// empty destination region is allowed.
        /// </summary>
        public override bool OnFileRename()
        {
            bool success = false;
            string sourceBucket = null;
            string sourceFileSpec = null;
            string destBucket = null;
            string destFileSpec = null;
            try
            {
                // setup the file info for the original file
                bool isDirectory = RemoteFileInfo.IsDirectory;
                sourceFileSpec = GetRemoteFileSpec(isDirectory);
                string destRegion;
                destFileSpec = ParseRemoteFileSpec(DestinationFileSpec, isDirectory, out destBucket, out destRegion);
                if (string.IsNullOrEmpty(destBucket))
                    destBucket = Client.Bucket;
                ClearTransferParms();

                Log.Info(string.Format("Renaming file '{0}' to '{1}' destination bucket '{2}'", sourceFileSpec, destFileSpec, destBucket));

                if (bucketListMode != BucketListMode.SingleBucket)
                {
                    string currentRegion = Client.Region;
                    if (currentRegion != destRegion && !string.IsNullOrEmpty(destRegion))
                    {
                        string message = string.Format(Resources.RenameAcrossRegionsNotAllowed, currentRegion, destRegion, RemoteFileInfo.FileSpec, DestinationFileSpec);
                        Log.Error(message);
                        OnErrorHandler(Resources.RenameNotAllowed, message);
                        return false;
                    }
                }
                // A file is moved with one copy-then-delete inside a single command. A folder goes
                // through RenameFolder, which moves each contained object.
                if (isDirectory == false)
                {
                    success = IssueCommand("FileRename", () =>
                    {

                        string acl = null;
                        if (siteParams.PreservePermissions)
                        {
                            GetACL(sourceFileSpec, out acl);
                        }

                        Client.CopyObject(sourceFileSpec, destBucket, destFileSpec);
                        Client.DeleteObject(sourceFileSpec);

                        if (siteParams.PreservePermissions && acl != null)
                        {
                            SetACL(destFileSpec, destBucket, acl);
                        }

                        return true;
                    });
                }
                else
                {
                    success = RenameFolder(sourceFileSpec, destFileSpec, destBucket);
                }
            }

            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileRename Code: " + ex.Code + " Message: " + ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Deletes the single key returned by GetRemoteFileSpec. For a directory, that is only the
        /// folder's own key, not the objects under it.
        /// </summary>
        private bool HandleDelete(bool isDirectory = false)
        {
            bool success = false;
            try
            {
                string remoteFileSpec = GetRemoteFileSpec(isDirectory);
                ClearTransferParms();

                Log.Debug(string.Format("Deleting file '{0}'", remoteFileSpec));
                success = IssueCommand("DeleteFile", () =>
                {
                    Client.DeleteObject(remoteFileSpec);
                    return true;
                });
                ClearTransferParms();
            }

            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileDelete Code: " + ex.Code + " Message: " + ex.Message);
            }
            return success;
        }

        public override bool OnFileDelete()
        {
            return HandleDelete(false);
        }

        public override bool OnDirectoryDelete()
        {
            return HandleDelete(true);
        }

        /// <summary>
        /// Resets per-request state: headers, local file, both streams, object data, metadata and
        /// query parameters. ObjectPrefix, ObjectMarker, ObjectDelimiter, Bucket and ContentType
        /// are left alone, so methods that change those reset them themselves.
        /// </summary>
        private void ClearTransferParms()
        {
            Client.ResetHeaders();
            Client.LocalFile = null;
            Client.SetDownloadStream(null);
            Client.SetUploadStream(null);
            Client.ObjectData = string.Empty;
            Client.Metadata.Clear();
            Client.QueryParams.Clear();
        }

        /// <summary>
        /// A folder is created as an empty object with content type "application/x-directory".
        /// ContentType is set only for this call and set back to empty right after.
        /// </summary>
        public override bool OnDirectoryCreate()
        {
            bool success = false;
            try
            {
                ClearTransferParms();
                string remoteFileSpec = GetRemoteFileSpec(true);
                success = IssueCommand("DirectoryCreate", () =>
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
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: MakeDirectory Code: " + ex.Code + " Message: " + ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Fetches an object's ACL by sending a GET request with the "acl" query parameter and
        /// taking the response body from ObjectData. On failure acl stays null, which the callers
        /// check before calling SetACL.
        /// </summary>
        public bool GetACL(string remoteFileSpec, out string acl)
        {
            bool success = false;
            acl = null;
            try
            {
                ClearTransferParms();
                string response = null;
                success = IssueCommand("GetACL", () =>
                {
                    Client.AddQueryParam("acl", "");
                    Client.SendCustomRequest("GET", remoteFileSpec, "");
                    response = Client.ObjectData;
                    return true;
                });
                ClearTransferParms();
                if (success)
                {
                    acl = response;
                }
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: GetACL Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Writes an ACL body with a PUT request and the "acl" query parameter. Client.Bucket is
        /// switched to destBucket for the request, because a copy may target another bucket, and
        /// restored afterward.
        /// </summary>
        public bool SetACL(string remoteFileSpec, string destBucket, string acl)
        {
            bool success = false;
            try
            {
                ClearTransferParms();
                Log.Info($"Setting permissions on '{remoteFileSpec}' Bucket='{destBucket}'");
                string response = null;
                var prevBucket = Client.Bucket;
                success = IssueCommand("SetACL", () =>
                {
                    Client.Bucket = destBucket;
                    Client.AddQueryParam("acl", "");
                    Client.SendCustomRequest("PUT", remoteFileSpec, acl);
                    return true;
                });
                Client.Bucket = prevBucket;
                ClearTransferParms();
                if (success)
                {
                    acl = response;
                }
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: SetACL Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Passes a raw configuration string straight to the component.
        /// </summary>
        public override void OnSetConfig(string command)
        {
            Client.Config(command);
        }
    }
}
