/*
 * Drives a Google Storage connection through the ZenleRix storage client, building on the S3 base
 * connector. OnOneTimeInitialize creates the OAuth and storage components once and wires their
 * events. OnConnect authenticates, and Connect then picks single-bucket, bucket-list or
 * all-buckets mode and records each bucket's region in Buckets. Most file operations run inside
 * IssueCommand and call ClearTransferParms before and after, because the one Client object carries
 * bucket, prefix, marker, streams and headers from call to call. Directory listings fill the
 * shared dirListEventArgs once per object and hand it to OnDirListHandler, while file info lookups
 * write into RemoteFileInfo.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace WelvoNor.Connectors
{
    public class ConnectorGoogleStorage : ConnectorS3Base
    {
        /// <summary>
        /// Single storage client shared by every operation; its Bucket, Region, ObjectPrefix and
        /// ObjectMarker keep their values between calls, so each method sets what it needs and
        /// clears what it must not leave behind.
        /// </summary>
        nsoftware.ZenleRix.Googlestorage Client;
        /// <summary>
        /// Set by ProcessObject when the listing consumer asks to stop; reset at the start of
        /// OnDirectoryList and checked after each object to leave the loop early.
        /// </summary>
        bool dirListStopped;
        /// <summary>
        /// Exchanges the stored refresh token for an access token; it is only used when the site is
        /// in OAuth mode.
        /// </summary>
        nsoftware.ZenleRix.Oauth oauth;
        /// <summary>
        /// Container that owns the OAuth component created in OnOneTimeInitialize.
        /// </summary>
        System.ComponentModel.IContainer components;

        /// <summary>
        /// Filled by Authenticate and copied into both Client.Authorization and the base
        /// Authorization, so clones can reuse it.
        /// </summary>
        public string OauthAccessToken { get; set; }

        /// <summary>
        /// Lets the base connector read and change the bucket on this connector's client.
        /// </summary>
        protected override string ClientBucket 
        { 
            get
            {
                return this.Client.Bucket;
            }
            set
            {
                this.Client.Bucket = value;
            }
        }

        /// <summary>
        /// Lets the base connector read and change the region on this connector's client.
        /// </summary>
        protected override string ClientRegion
        {
            get
            {
                return this.Client.Region;
            }
            set
            {
                this.Client.Region = value;
            }
        }

        public ConnectorGoogleStorage(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
            : base(siteParameters, userParameters, logger, id)
        {
        }

        /// <summary>
        /// Runs once per connector: base setup first, then the OAuth component, then the storage
        /// client, whose settings come from siteParams. Always returns true; the connection to the
        /// server is made later in Connect.
        /// </summary>
        public override bool OnOneTimeInitialize()
        {
            bool result;

            base.OnOneTimeInitialize();
            // Progress is still reported, through OnProgress, which is wired to the client below.
            this.SupportsTransferCallback = false;
            components = new System.ComponentModel.Container();
            this.oauth = new nsoftware.ZenleRix.Oauth(components);

            oauth.RuntimeLicense = this.IPWorksRuntimeLicense;
            oauth.Config(this.GetIpworksLoggingLevel(false));
            this.oauth.OnLog += new nsoftware.ZenleRix.Oauth.OnLogHandler(this.OnOauthLogHandler);
            
            // The proxy is applied only when one is configured; otherwise the OAuth component
            // keeps its default firewall settings.
            if (this.ProxyServerCloud != null)
                this.oauth.Firewall = this.ProxyServerCloud;

            this.Client = new nsoftware.ZenleRix.Googlestorage();
            this.Client.RuntimeLicense = this.IPWorksRuntimeLicense;
            // Build information is logged only for the main connection, so cloned connections do
            // not repeat it.
            if (this.IsMainConnection)
            {
                string s = this.Client.Config("BuildInfo");
                this.Log.Info("ipWorks: " + s);
            }

            this.Client.Config(this.GetIpworksLoggingLevel(true));
            // Overwrite is turned on for every transfer this client makes.
            this.Client.Overwrite = true;
            this.Client.OnLog += new nsoftware.ZenleRix.Googlestorage.OnLogHandler(this.OnIPWorksLogHandler);
            this.Client.OnHeader += new nsoftware.ZenleRix.Googlestorage.OnHeaderHandler(this.OnHeaderHandler);
            this.Client.OnError += this.Client_OnError;
            this.Client.OnTransfer += new nsoftware.ZenleRix.Googlestorage.OnTransferHandler(this.OnTransferHandler);
            this.Client.OnProgress += this.OnProgress;

            this.Client.ProjectId = this.siteParams.ProjectId;
            // In AccessKey mode the keys are passed as config strings here; in OAuth mode the
            // client gets its Authorization later, from Authenticate.
            if (this.siteParams.StorageAuthMode == StorageLoginMode.AccessKey)
            {
                this.Client.Config("AccessKey=" + this.siteParams.AccessKey);
                this.Client.Config("SecretKey=" + this.siteParams.SecretKey);
            }

            // set to default bucket at root
            this.Client.Bucket = this.siteParams.BucketName;

            if (this.ProxyServerCloud != null)
                this.Client.Firewall = this.ProxyServerCloud;

            // A custom endpoint is set only when ServerUrl is not empty; otherwise the client's
            // default endpoint is used.
            if (!string.IsNullOrEmpty(this.siteParams.ServerUrl))
                this.Client.Config("URL=" + this.siteParams.ServerUrl);

            this.Client.FollowRedirects = nsoftware.ZenleRix.GooglestorageFollowRedirects.frAlways;

            // enable keep alive
            this.Client.Config("KeepAlive=true");
            // UserAgent is passed straight to Config, so it must already be a complete config
            // setting string.
            this.Client.Config(this.UserAgent);
            // Fills rootDir, which is passed by reference.
            this.GetRootFolder(ref this.rootDir);
            result = true;
            return result;
        }

        /// <summary>
        /// Hook the base class uses to look up the region of the current bucket.
        /// </summary>
        protected override string ClientGetBucketLocation()
        {
            return this.Client.GetBucketLocation();
        }

        /// <summary>
        /// Hook the base class uses to abort the client's running request.
        /// </summary>
        protected override void ClientInterrupt()
        {
            this.Client.Interrupt();
        }

        void OnOauthLogHandler(object sender, nsoftware.ZenleRix.OauthLogEventArgs e)
        {
            this.Log.Debug(e.Message + " " + e.LogType);
        }

        /// <summary>
        /// Client errors are logged at info level, indented, with code and description.
        /// </summary>
        private void Client_OnError(object sender, nsoftware.ZenleRix.GooglestorageErrorEventArgs e)
        {
            this.Log.Info($"    {e.ErrorCode} - {e.Description}");
        }

        public void OnIPWorksLogHandler(object sender, nsoftware.ZenleRix.GooglestorageLogEventArgs e)
        {
            this.LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        public void OnHeaderHandler(object sender, nsoftware.ZenleRix.GooglestorageHeaderEventArgs e)
        {
        }

        public void OnTransferHandler(object sender, nsoftware.ZenleRix.GooglestorageTransferEventArgs e)
        {
        }

        /// <summary>
        /// Copies the client's progress counts into the shared transferEventArgs and forwards it to
        /// the base handler; the same object is reused for every progress event.
        /// </summary>
        public void OnProgress(object sender, nsoftware.ZenleRix.GooglestorageProgressEventArgs e)
        {
            this.transferEventArgs.PercentDone = e.PercentDone;
            this.transferEventArgs.BytesTransferred = e.BytesTransferred;
            this.transferEventArgs.TotalBytes = e.TotalBytes;
            base.OnTransferHandler(this.transferEventArgs);
        }

        /// <summary>
        /// Attached only while OnDirectoryList runs; each common prefix the server returns, which
        /// is a subfolder when the delimiter is "/", is passed to the base class.
        /// </summary>
        private void OnPrefixList(object sender, nsoftware.ZenleRix.GooglestoragePrefixListEventArgs e)
        {
            base.OnPrefixList(sender, e.Prefix);
        }

        /// <summary>
        /// Turns one listed object into file info. With listing events on, it raises a directory
        /// list event and can stop the listing; with them off, it copies the values into
        /// RemoteFileInfo.
        /// </summary>
        private void ProcessObject(nsoftware.ZenleRix.GStorageObject item)
        {
            System.IO.FileAttributes attributes = FileAttributes.None;
            // Trailing slashes are removed first, so a folder marker key such as "a/b/" is named
            // the same way as "a/b".
            string name = Utility.GetFileName(item.Name.TrimEnd('/'));
            this.dirListEventArgs.FileInfo.FileSpec = name;
            this.dirListEventArgs.FileInfo.FileAttributes = attributes;
            // Only a last-modified time is read from the object, so creation and access times
            // below reuse it.
            this.dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(item.LastModified, false);
            this.dirListEventArgs.FileInfo.CreationTime = this.dirListEventArgs.FileInfo.LastModifiedTime;
            this.dirListEventArgs.FileInfo.LastAccessTime = this.dirListEventArgs.FileInfo.LastModifiedTime;

            // ServerFileId is set to the client's current region, not to an object identifier.
            this.dirListEventArgs.FileInfo.ServerFileId = this.Client.Region;
            this.dirListEventArgs.FileInfo.FileLength = item.Size;
            this.dirListEventArgs.FileInfo.ETag = item.ETag;

            // OnDirectoryList turns listing events on and OnFileGetInfo turns them off, which
            // decides which branch runs.
            if (this._enableListDirectoryEvent)
            {
                // A false return from the consumer interrupts the client, marks the listing
                // stopped and empties ObjectMarker, so the paging loop in OnDirectoryList ends
                // after this pass.
                if (!this.OnDirListHandler(this.dirListEventArgs))
                {
                    this.Client.Interrupt();
                    this.dirListStopped = true;
                    this.Client.ObjectMarker = string.Empty;
                    return;
                }
            }
            else
            {
                // if it's from bucket listing save it to directory.
                // the subdir listing is ignored 
                this.RemoteFileInfo.FileSpec = this.dirListEventArgs.FileInfo.FileSpec;
                this.RemoteFileInfo.FileAttributes = this.dirListEventArgs.FileInfo.FileAttributes;
                this.RemoteFileInfo.LastModifiedTime = this.dirListEventArgs.FileInfo.LastModifiedTime;
                this.RemoteFileInfo.CreationTime = this.dirListEventArgs.FileInfo.CreationTime;
                this.RemoteFileInfo.LastAccessTime = this.dirListEventArgs.FileInfo.LastAccessTime;

                this.RemoteFileInfo.ServerFileId = this.Client.Region;
                this.RemoteFileInfo.FileLength = this.dirListEventArgs.FileInfo.FileLength;
                this.RemoteFileInfo.ETag = this.dirListEventArgs.FileInfo.ETag;

            }
        }

        private void OnObjectList(object sender, nsoftware.ZenleRix.GooglestorageObjectListEventArgs e)
        {
        }

        /// <summary>
        /// Copies bucket mode, region and bucket from the source connector so the clone can run
        /// without calling Connect. Buckets is assigned by reference, so both connectors share one
        /// list. The clone takes its Authorization value instead of authenticating, and
        /// ConnectionValid is set true without contacting the server.
        /// </summary>
        public override void OnCloneConnector(Connectors.Connector cloneObject)
        {
            ConnectorGoogleStorage source = (ConnectorGoogleStorage)cloneObject;

            base.OnCloneConnector(cloneObject);
            this.bucketListMode = source.bucketListMode;
            this.Buckets = source.Buckets;
            Client.Bucket = source.Client.Bucket;
            Client.Region = source.Client.Region;
            Client.Authorization = this.Authorization;
            this.ConnectionValid = true;
        }

        /// <summary>
        /// Only authentication happens here; bucket selection and region lookup are done in
        /// Connect.
        /// </summary>
        public override bool OnConnect(bool initialConnect)
        {
            return this.Authenticate();
        }

        /// <summary>
        /// In OAuth mode, the refresh token is exchanged for an access token, which is stored in
        /// OauthAccessToken, the client and the base Authorization. In AccessKey mode nothing is
        /// done and true is returned. Exceptions from GetAuthorization are not caught here.
        /// </summary>
        private bool Authenticate()
        {
            if (this.siteParams.StorageAuthMode == StorageLoginMode.OAuth)
            {
                this.oauth.RefreshToken = this.siteParams.RefreshToken;
                this.oauth.ClientId = GOOGLE_CLIENT_ID;
                this.oauth.ClientSecret = GOOGLE_CLIENT_SECRET;
                this.oauth.ServerAuthURL = GOOGLE_AUTHORIZATION_URL;
                this.oauth.ServerTokenURL = GOOGLE_TOKEN_URL;

                this.oauth.RefreshToken = this.siteParams.RefreshToken;
                this.OauthAccessToken = this.oauth.GetAuthorization();
                this.Client.Authorization = this.OauthAccessToken;
                this.Authorization = this.OauthAccessToken;

                this.Log.Info("Authenticated to Google Storage");
            }

            return true;
        }

        /// <summary>
        /// Chooses the bucket mode from siteParams. BucketList ["a"] gives SingleBucket "a" with
        /// its region looked up; ["a","b"] gives SpecificBucketList; an empty list with BucketName
        /// "x" gives SingleBucket "x" using siteParams.Region; an empty list and no BucketName
        /// gives AllBuckets. Only storage client exceptions are caught; they set the error and
        /// leave ConnectionValid false.
        /// </summary>
        public override bool Connect()
        {
            bool result = false;
            string singleBucket = null;
            string bucketRegion = null;
            
            try
            {
                this.Log.Info($"Connecting to Google Storage authMode={this.siteParams.StorageAuthMode}");

                // If base.Connect fails, the method returns here without changing ConnectionValid.
                if(!base.Connect())
                    return false;

                this.bucketListMode = BucketListMode.AllBuckets;
                if (this.siteParams.BucketList != null && this.siteParams.BucketList.Count > 0)
                {
                    if (this.siteParams.BucketList.Count == 1)
                    {
                        this.bucketListMode = BucketListMode.SingleBucket;
                        singleBucket = this.siteParams.BucketList[0];
                    }
                    else
                    {
                        this.bucketListMode = BucketListMode.SpecificBucketList;
                    }
                }
                else
                {
                    // single bucket mode is required if region is set
                    singleBucket = this.siteParams.BucketName;
                    bucketRegion = this.siteParams.Region;
                    if(!string.IsNullOrEmpty(singleBucket))
                        this.bucketListMode = BucketListMode.SingleBucket;
                }

                if (this.bucketListMode == BucketListMode.SingleBucket)
                {
                    this.Client.Bucket = singleBucket;
                    // Region may be null here; the lookup below fills it in when it is missing.
                    Client.Region = bucketRegion;

                    // if the region is not known do a quick lookup
                    if (string.IsNullOrEmpty(bucketRegion))
                        Client.Region = this.Client.GetBucketLocation();

                    this.Log.Info( $"Drive rooted on bucket '{this.Client.Bucket}' Region: {this.Client.Region}");
                }
                else if (this.bucketListMode == BucketListMode.SpecificBucketList)
                {
                    string bucketNames = string.Empty;

                    // Get the bucket locations for these buckets
                    this.Buckets = new System.Collections.Generic.List<BucketInfo>();
                    foreach (var bucketName in this.siteParams.BucketList)
                    {
                        BucketInfo bucketInfo = new BucketInfo();
                        bucketInfo.Name = bucketName;

                        if (string.IsNullOrEmpty(bucketNames))
                            bucketNames = bucketName;
                        else
                            bucketNames = bucketNames + ", " + bucketName;

                        // Each lookup switches Client.Bucket and Client.Region, so after the loop
                        // the client points at the last bucket in the list. A bucket is added even
                        // when its lookup returns false; its Region is then left unset.
                        result = this.IssueCommand("GetBucketLocation", () =>
                        {
                            Client.Bucket = bucketName;
                            Client.Region = this.Client.GetBucketLocation();
                            bucketInfo.Region = Client.Region;
                            return true;
                        });

                        this.Buckets.Add(bucketInfo);
                    }

                    this.Log.Info("Drive will be rooted on the following buckets: " + bucketNames);

                }
                else  if(this.bucketListMode ==  BucketListMode.AllBuckets)
                {
                    this.Log.Info("Drive will be rooted on All Buckets this user has access to");
                    // Fills Client.Buckets, which ListBuckets below walks to build the region
                    // list.
                    this.Client.ListBuckets();

                    // supports renames across regions if buckets are known
                    this.ListBuckets();
                }

                result = true;
            }
            catch (nsoftware.ZenleRix.ZenleRixGooglestorageException Ex)
            {
                this.SetError($"Error connecting to Google Storage Error: {Ex.Message}", Ex);
            }

            // ConnectionValid follows the result, so it is false after a caught storage client
            // exception.
            this.ConnectionValid = result;
            return result;
        }

        /// <summary>
        /// Rebuilds Buckets from Client.Buckets, so Client.ListBuckets must run first. Only buckets
        /// whose region lookup succeeds are added, and the client is left pointing at the last
        /// bucket looked up. Returns true once the loop ends; false only after a caught storage
        /// client exception.
        /// </summary>
        public bool ListBuckets()
        {
            bool result = false;

            try
            {
                this.Buckets = new List<BucketInfo>();
                foreach (var bucket in this.Client.Buckets)
                {
                    var bucketInfo = new BucketInfo();
                    bucketInfo.Name = bucket.Name;

                    result = this.IssueCommand("GetBucketLocation", () =>
                    {
                        Client.Bucket = bucket.Name;
                        Client.Region = this.Client.GetBucketLocation();
                        bucketInfo.Region = this.Client.Region;
                        return true;
                     });

                    if(result)
                        this.Buckets.Add(bucketInfo); 
                }

                result = true;
            }
            catch (nsoftware.ZenleRix.ZenleRixGooglestorageException ex)
            {
                this.SetError($"Unable to list buckets from aws: {ex.Message}", ex);
            }

            return result;
        }

        /// <summary>
        /// Shows the buckets as entries of the drive's root folder. In SpecificBucketList mode the
        /// cached Buckets list is used with no server call and no dates. Otherwise the buckets are
        /// listed again and their creation dates are passed. The finally block clears the bucket
        /// again, so no bucket stays selected after a root listing.
        /// </summary>
        public bool ListRootFolder()
        {
            bool result = false;

            try
            {
                this.Client.Bucket = null; 

                if (this.bucketListMode == BucketListMode.SpecificBucketList)
                {
                    foreach (var item in this.Buckets)
                        this.HandleBucketDirListEvent(item.Name, null, null);
                }
                else
                {
                    // If the bucket listing fails, the method returns false at once; the finally
                    // block still clears the bucket.
                    result = this.IssueCommand("ListRootFolder", () =>
                    {
                        this.Client.ListBuckets();
                        return true;
                    });
                    if (!result)
                        return false;

                    foreach (var item in this.Client.Buckets)
                        this.HandleBucketDirListEvent(item.Name, null, item.CreationDate);
                }

                result = true;
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: DirectoryList Code:" + Ex.Code + " Message: " + Ex.Message + "Trace:" + Ex.ToString());
            }
            finally
            {
                Client.Bucket = null;
            }
            
            return result;
        }

        /// <summary>
        /// Lists one folder one page at a time. With delimiter "/", keys one level down come back
        /// as objects and deeper keys are grouped into prefixes, which are reported through
        /// OnPrefixList. The loop repeats while the client leaves ObjectMarker set after a listing.
        /// </summary>
        public override bool OnDirectoryList()
        {
            bool result = false;
            string prefix = string.Empty;

            try
            {
                this._enableListDirectoryEvent = true;
                this.dirListStopped = false;
                // Outside single-bucket mode the drive root holds the buckets themselves, so they
                // are listed instead of objects.
                if (this.bucketListMode != BucketListMode.SingleBucket && this.IsRootFolder())
                    return this.ListRootFolder();

                // Removed again in the finally block, so other ListObjects calls, such as those in
                // RenameFolder, raise no folder events.
                this.Client.OnPrefixList += this.OnPrefixList;

                this.Client.ObjectDelimiter = "/";
                string remoteFileSpec = this.GetRemoteFileSpec(false);
                prefix = this.GetPrefixForPath(remoteFileSpec);

                this.Client.ObjectPrefix = prefix;
                do
                {
                    Log.Info(string.Format("Listing directory '{0}' Prefix='{1}' Bucket='{2}' Region='{3}' Marker='{4}'", RemoteFileInfo.FileSpec, prefix, this.Client.Bucket, this.Client.Region, this.Client.ObjectMarker));
                    result = IssueCommand("DirectoryList", () =>
                    {
                        this.Client.ListObjects();
                        return true;
                    });

                    if (!result)
                        return false;

                    foreach (var item in this.Client.Objects)
                    {
                        // The folder's own marker object has a key equal to the prefix. For
                        // example, listing "docs/" returns "docs/" as well as "docs/a.txt", and
                        // only "docs/a.txt" is reported.
                        if (item.Name == prefix)
                            continue;

                        this.ProcessObject(item);
                        if (this.dirListStopped)
                            break;
                    }

                } while (!string.IsNullOrEmpty(Client.ObjectMarker));

                result = true;
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: DirectoryList Code:" + Ex.Code + " Message: " + Ex.Message + "Trace:" + Ex.ToString());
            }
            finally
            {
                this.Client.OnPrefixList -= this.OnPrefixList;
                // The prefix is cleared so later object calls on this shared client are not
                // filtered by it.
                Client.ObjectPrefix = null;
            }

            return result;
        }

        /// <summary>
        /// Downloads the current remote file into LocalFile. The stream is opened inside the
        /// command and disposed by the using block once GetObject returns or throws. The
        /// ClearTransferParms call afterwards detaches the stream from the client.
        /// </summary>
        public override bool OnFileDownload(Connectors.Connector.DownloadDataCallback OnDownloadData)
        {
            string remoteFileSpec;

            this.ClearTransferParms();

            remoteFileSpec = GetRemoteFileSpec(false);

            bool ret = IssueCommand("FileDownload", () =>
                {
                    using (FileStream s = OpenFileStream(this.LocalFile))
                    {
                        this.Client.SetDownloadStream(s);
                        this.Client.GetObject(remoteFileSpec);
                        return true;
                    }
                }
            );

            ClearTransferParms();
            return ret;
        }

        public override bool OnFileUpload(string localFileSpec)
        {
            string remoteFileSpec;

            this.ClearTransferParms();
            // Uploads start from byte 0, and the old ETag is cleared so it does not survive a
            // failed upload.
            this.Client.StartByte = 0;
            this.RemoteFileInfo.ETag = string.Empty;

            remoteFileSpec = this.GetRemoteFileSpec(false);
            this.Log.Verbose(string.Format("Uploading file '{0}' bucket='{1}' region='{2}'", remoteFileSpec, this.Client.Bucket, this.Client.Region));
            
            // Any exception during the upload is logged and turned into a false return. An error
            // while closing the stream is only logged and does not change the result.
            bool ret = this.IssueCommand("FileUpload", () =>
            {
                FileStream s = OpenFileStream(localFileSpec);
                try
                {
                    this.Log.Verbose($"Stream size is {s.Length} filespec: {localFileSpec}");
                    this.Client.SetUploadStream(s);
                    this.Client.CreateObject(remoteFileSpec);
                }
                catch (Exception ex)
                {
                    this.Log.Error("Exception uploading file", ex);
                    return false;
                }
                finally
                {
                    try
                    {
                        s.Dispose();
                    }
                    catch (Exception ex)
                    {
                        this.Log.Info("Error closing stream for upload " + ex.Message);
                    }
                }
                
                return true;
            });

            ClearTransferParms();
            // After a successful upload, the stored size, modified time and ETag are read back
            // from the server into RemoteFileInfo.
            if (ret == true)
                this.FileGetInfo();

            return ret;
        }

        /// <summary>
        /// Reads size, modified time and ETag of the current remote item into RemoteFileInfo.
        /// Listing events are turned off here, so ProcessObject copies into RemoteFileInfo rather
        /// than raising list events. The first entry of Client.Objects is taken as the result of
        /// GetObjectInfo.
        /// </summary>
        public override bool OnFileGetInfo()
        {
            string remoteFileSpec;
            bool result = false;

            try
            {
                _enableListDirectoryEvent = false;
                remoteFileSpec = GetRemoteFileSpec(RemoteFileInfo.IsDirectory);

                ClearTransferParms();
                result = IssueCommand("FileGetInfo", () =>
                {
                    // Disable Prefix Listing
                    this.Client.ObjectPrefix = null;

                    Client.GetObjectInfo(remoteFileSpec);

                    nsoftware.ZenleRix.GStorageObject item = this.Client.Objects[0];
                    RemoteFileInfo.FileLength = item.Size;
                    RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(item.LastModified, false);

                    RemoteFileInfo.ETag = item.ETag;
                    return true;
                });

                ClearTransferParms();
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: FileGetInfo Code:" + Ex.Code + " Message: " + Ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Makes no server call; it only resets client state and returns true.
        /// </summary>
        public override bool OnFileSetInfo()
        {
            bool result = false;

            try
            {
                ClearTransferParms();
                result = true;
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: FileSetInfo Code: " + Ex.Code + " Message: " + Ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Moves every object under sourceFolder by copying and then deleting it. The delimiter is
        /// cleared so nested keys at every depth are listed, page by page. Returns true only if
        /// every listing succeeded and every object moved.
        /// </summary>
        private bool RenameFolder(string sourceFolder, string destFolder, string destBucket)
        {
            bool result = false;

            try
            {
                ClearTransferParms();
                bool allMoved = true;

                string prefix = this.GetPrefixForPath(sourceFolder);
                prefix = prefix.TrimEnd('/') + "/";
                // The prefix always ends with a single slash, so only keys inside the folder
                // match. With "docs/" the sibling "docs2/a.txt" is not listed.
                Client.ObjectPrefix = prefix;
                Client.ObjectDelimiter = null; 

                do
                {
                    result = this.IssueCommand("RenameFolder List Objects", () =>
                    {
                        this.Client.ListObjects();
                        return true;
                    });

                    if (!result)
                        return false;

                    foreach (var item in this.Client.Objects)
                    {
                        // Replace rewrites every occurrence of sourceFolder in the key. For
                        // example, with "a/b" and "c", the key "a/b/x.txt" becomes "c/x.txt".
                        var destFileSpec = item.Name.Replace(sourceFolder, destFolder);
                        result = this.IssueCommand("Renaming Folder", () =>
                        {
                            Log.Debug(string.Format("renaming '{0}' to '{1}'", item.Name, destFileSpec));

                            string acl = null;
                            // The ACL is read before the copy because the source object is deleted
                            // right after it.
                            if (siteParams.PreservePermissions)
                                this.GetACL(item.Name, out acl);
                            
                            Client.CopyObject(item.Name, destBucket, destFileSpec);
                            Client.DeleteObject(item.Name);

                            if (siteParams.PreservePermissions && acl != null)
                                this.SetACL(destFileSpec, destBucket, acl);

                            return true;
                        });

                        // A failed object is logged and the loop carries on, so the whole folder
                        // is still attempted. Any failed object makes the result false.
                        if (!result)
                        {
                            allMoved = false;
                            Log.Error(string.Format("Unable to rename '{0}' to '{1}'", item.Name, destFileSpec));
                        }
                    }
                } while (!string.IsNullOrEmpty(Client.ObjectMarker));
                result = result && allMoved;
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: RenameFolder Code: " + Ex.Code + " Message: " + Ex.Message);
            }
            finally
            {
                Client.ObjectPrefix = null;
                this.ClearTransferParms();
            }

            return result;
        }

        /// <summary>
        /// Renames the current item to DestinationFileSpec, which may name another bucket; an empty
        /// bucket means the current one. Folders are moved object by object through RenameFolder.
        /// Single files are copied, the source is deleted, and the ACL is reapplied when
        /// PreservePermissions is set.
        /// </summary>
        public override bool OnFileRename()
        {
            string sourceFileSpec;
            string destFileSpec;
            bool result = false;

            try
            {
                bool dir = this.RemoteFileInfo.IsDirectory;
                sourceFileSpec = this.GetRemoteFileSpec(dir);
                destFileSpec = this.ParseRemoteFileSpec(this.DestinationFileSpec, dir, out string destBucket, out string destRegion);
                if(string.IsNullOrEmpty(destBucket))
                    destBucket = this.Client.Bucket;

                ClearTransferParms();

                Log.Info(string.Format("Renaming file '{0}' to '{1}' destination bucket '{2}'", sourceFileSpec, destFileSpec, destBucket));

                // Unless in single bucket mode, renaming across regions is not supported.
                if (this.bucketListMode != BucketListMode.SingleBucket)
                {
                    // The region compared is the one the client currently points at, set by the
                    // last bucket selection.
                    var bucketRegion = this.Client.Region;
                    if (bucketRegion != destRegion)
                    {
                        this.Log.Error($"Renaming from region '{bucketRegion}' to '{destRegion}' is not allowed for rename '{this.RemoteFileInfo.FileSpec}' to '{this.DestinationFileSpec}'");
                        return false;
                    }
                }

                if (dir)
                {
                    result = this.RenameFolder(sourceFileSpec, destFileSpec, destBucket);
                }
                else
                {
                    result = this.IssueCommand("FileRename", () =>
                    {
                        string acl = null;
                        if(siteParams.PreservePermissions)
                            this.GetACL(sourceFileSpec, out acl);

                        Client.CopyObject(sourceFileSpec, destBucket, destFileSpec);
                        Client.DeleteObject(sourceFileSpec);

                        if (siteParams.PreservePermissions && acl != null)
                            this.SetACL(destFileSpec, destBucket, acl);

                        return true;
                    });
                }
            }
            catch (nsoftware.ZenleRix.ZenleRixException Ex)
            {
                this.Log.Error("Exception: FileRename Code: " + Ex.Code + " Message: " + Ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Deletes exactly one object named by the file or directory spec. For a directory, objects
        /// under that prefix are not listed or deleted here.
        /// </summary>
        private bool HandleDelete(bool isDirectory=false)
        {
            string sourceFileSpec;
            bool result = false;

            try
            {
                sourceFileSpec = GetRemoteFileSpec(isDirectory);
                ClearTransferParms();

                Log.Debug(string.Format("Deleting file '{0}'", sourceFileSpec));

                result = IssueCommand("DeleteFile", () =>
                {
                    Client.DeleteObject(sourceFileSpec);
                    return true;
                });

                ClearTransferParms();
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: FileDelete Code: " + Ex.Code + " Message: " + Ex.Message);
            }

            return result;
        }

        public override bool OnFileDelete()
        {
            return this.HandleDelete(false);
        }

        public override bool OnDirectoryDelete()
        {
            return this.HandleDelete(true);
        }

        /// <summary>
        /// Resets request state on the shared client: headers, local file, both streams, object
        /// data, metadata and ACL sending. This stops one command's settings from leaking into the
        /// next. ContentType is not reset here.
        /// </summary>
        private void ClearTransferParms()
        {
            Client.ResetHeaders();
            Client.LocalFile = null;
            Client.SetDownloadStream(null);
            Client.SetUploadStream(null);
            Client.ObjectData = string.Empty;
            Client.Metadata.Clear();
            Client.Config("SendObjectACLs=False");
        }

        /// <summary>
        /// A folder is created as an empty object with content type "application/x-directory",
        /// using the directory form of the spec.
        /// </summary>
        public override bool OnDirectoryCreate()
        {
            string destFileSpec;
            bool result = false;

            try
            {
                this.ClearTransferParms();

                destFileSpec = this.GetRemoteFileSpec(true);

                result = IssueCommand("DirectoryCreate", () =>
                {
                    // Create a base stream
                    using (MemoryStream s = new MemoryStream())
                    {
                        Client.SetUploadStream(s);
                        Client.ContentType = "application/x-directory";

                        Client.CreateObject(destFileSpec);
                        // ContentType is cleared by hand, because ClearTransferParms does not
                        // reset it and later uploads would otherwise keep the directory type.
                        Client.ContentType = string.Empty;
                        return true;
                    }
                });

                this.ClearTransferParms();
            }
            catch (nsoftware.ZenleRix.ZenleRixException  Ex)
            {
                this.Log.Error("Exception: MakeDirectory Code: " + Ex.Code + " Message: " + Ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reads an object's ACL with a GET request that carries the "acl" query parameter, in the
        /// current Client.Bucket; the response body is taken from ObjectData. acl stays null on
        /// failure, and the rename paths then skip SetACL.
        /// </summary>
        public bool GetACL(string remoteFileSpec, out string acl)
        {
            string response;
            bool result = false;
            acl = null;

            try
            {
                // Clearing first empties ObjectData, so the value read after the request comes
                // from this response only.
                this.ClearTransferParms();

                response = null;
                result = IssueCommand("GetACL", () =>
                {
                    Client.AddQueryParam("acl", "");
                    this.Client.SendCustomRequest("GET", remoteFileSpec, "");
                    response = this.Client.ObjectData;
                    return true;
                });

                this.ClearTransferParms();
                if (result)
                    acl = response;
            }
            catch (nsoftware.ZenleRix.ZenleRixException  ex)
            {
                this.Log.Error("Exception: GetACL Code: " + ex.Code + " Message: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes an ACL document to an object in destBucket with a PUT request that carries the
        /// "acl" query parameter. Client.Bucket is switched to destBucket for the request and then
        /// set back to the cached value.
        /// </summary>
        public bool SetACL(string remoteFileSpec, string destBucket, string acl)
        {
            bool result = false;

            try
            {
                this.ClearTransferParms();

                this.Log.Info($"Setting permissions on '{remoteFileSpec}' Bucket='{destBucket}'");
                string response = null;
                var cachedBucket = this.Client.Bucket;

                // There is no way to changed the bucket on a specific request yet
                result = IssueCommand("GetACL", () =>
                {
                    this.Client.Bucket = destBucket;
                    Client.AddQueryParam("acl", "");
                    this.Client.SendCustomRequest("PUT", remoteFileSpec, acl);
                    return true;
                });

                this.Client.Bucket = cachedBucket;

                this.ClearTransferParms();
                if (result)
                    acl = response;
            }
            catch (nsoftware.ZenleRix.ZenleRixException  ex)
            {
                this.Log.Error("Exception: SetACL Code: " + ex.Code + " Message: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Passes a raw config setting straight to the storage client.
        /// </summary>
        public override void OnSetConfig(string command)
        {
            Client.Config(command);
        }
    }
}
