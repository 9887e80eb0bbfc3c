using System;
using System.IO;

namespace WelvoNor.Connectors
{
    public class ConnectorGoogleDrive : Connector
    {
        private enum ListMode
        {
            Directory,
            FileInfo,
            Search
        };

        private System.ComponentModel.IContainer components = null;
        private nsoftware.ZenleRix.Oauth oauth;
        private nsoftware.ZenleRix.Googledrive googleDrive;

        private ConnectorGoogleDrive.ListMode _listMode;
        public string OauthAccessToken { get; set; }
        public string RootFolderId { get; set; }


        public ConnectorGoogleDrive(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
            // call base constructor
            : base(siteParameters, userParameters, logger, id)
        {
            ChangeInfo = new FileChangeInfo();
        }

        public override bool OnOneTimeInitialize()
        {
            // call the base method
            base.OnOneTimeInitialize();

            SupportsTransferCallback = false;
            SupportsChangeList = true;

            components = new System.ComponentModel.Container();

            // initialize Oauth class to refresh the Google Drive Api token
            oauth = new nsoftware.ZenleRix.Oauth(components);
            oauth.RuntimeLicense = IPWorksRuntimeLicense;
            oauth.Config(GetIpworksLoggingLevel(false));
            oauth.OnLog += OnOauthLogHandler;
            if (ProxyServerCloud != null)
            {
                oauth.Firewall = ProxyServerCloud;
            }
            // Create the main "google drive" object and initialize 
            googleDrive = new nsoftware.ZenleRix.Googledrive(components);
            googleDrive.RuntimeLicense = IPWorksRuntimeLicense;

            //show the IPWorks build info on the first instance only
            if (IsMainConnection)
            {
                string build = googleDrive.Config("BuildInfo");
                Log.Info("ipWorks: " + build);
            }

            googleDrive.Config(GetIpworksLoggingLevel(false));
            googleDrive.Overwrite = true;
            // Query all items user can see, including shared items
            googleDrive.ListResourcesScope = nsoftware.ZenleRix.GoogledriveListResourcesScopes.rsAllDrives;
            googleDrive.OnLog += OnIPWorksLogHandler;
            if (ProxyServerCloud != null)
            {
                googleDrive.Firewall = ProxyServerCloud;
            }
            googleDrive.OnProgress += OnProgress;
            googleDrive.OnResourceList += MyDirList;
            googleDrive.OnSharedDriveList += MySharedDriveList;
            googleDrive.Config(UserAgent);
            oauth.Config(UserAgent);
            return true;
        }

        private void OnOauthLogHandler(object sender, nsoftware.ZenleRix.OauthLogEventArgs e)
        {
            Log.Debug(e.Message + " " + e.LogType);
        }

        public override bool OnConnect(bool initialConnect)
        {
            return Authenticate();
        }

        public override bool Connect()
        {
            bool result = base.Connect();
            if (result)
            {
                result = GetRootFolderId();
            }
            return result;
        }

        #region Authentication
        /// <summary>
        /// Use a refresh token to get a valid access token - needed for authenticating all requests
        /// without requiring human login.  Use a generated refresh token (it never expires), to get current   
        /// access token. You generate a refresh token once through the registration process, store it 
        /// for the lifetime of the application - no need to store the access token   
        /// </summary>
        /// <returns></returns>
        private bool Authenticate()
        {
            oauth.RefreshToken = siteParams.RefreshToken;
            oauth.ClientId = GOOGLE_CLIENT_ID;
            oauth.ClientSecret = GOOGLE_CLIENT_SECRET;
            oauth.ServerAuthURL = GOOGLE_AUTHORIZATION_URL;
            oauth.ServerTokenURL = GOOGLE_TOKEN_URL;

            oauth.RefreshToken = siteParams.RefreshToken;
            // to get a new token call GetAuthorization
            OauthAccessToken = (String)oauth.GetAuthorization();

            // Set the authorization Header of the googleDrive object, with the new token.
            googleDrive.Authorization = OauthAccessToken;
            Authorization = OauthAccessToken;
            Log.Info("Authenticated to GoogleDrive");
            return true;


        }
        #endregion

        public override void OnCloneConnector(Connector cloneObject)
        {
            ConnectorGoogleDrive clone = (ConnectorGoogleDrive)cloneObject;
            base.OnCloneConnector(cloneObject);
            Authorization = clone.Authorization;
            googleDrive.Authorization = Authorization;
            RootFolderId = clone.RootFolderId;
            ConnectionValid = true;
        }


        public bool GetRootFolderId()
        {
            RemoteFileInfo.ServerFileId = string.Empty;
            if (FileGetInfo())
            {
                RootFolderId = RemoteFileInfo.ServerFileId;
                Log.Info(string.Format("Root folder id='{0}'", RootFolderId));
                return true;
            }
            return false;
        }

        public void OnIPWorksLogHandler(object sender, nsoftware.ZenleRix.GoogledriveLogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        #region Data transfer support
        public void OnProgress(object sender, nsoftware.ZenleRix.GoogledriveProgressEventArgs e)
        {
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            transferEventArgs.TotalBytes = e.TotalBytes;
            base.OnTransferHandler(transferEventArgs);
        }

        #endregion

        #region Handle file and directory listing
        public void MySharedDriveList(object sender, nsoftware.ZenleRix.GoogledriveSharedDriveListEventArgs e)
        {
            FileAttributes fileAttributes;
            fileAttributes = FileAttributes.Directory;

            dirListEventArgs.FileInfo.Initialize();

            string fileSpec = e.Name;

            if (e.Hidden)
            {
                fileAttributes |= FileAttributes.Hidden;
            }

            dirListEventArgs.FileInfo.FileSpec = fileSpec;
            dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.CreatedTime, false);
            dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(e.CreatedTime, false);
            dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();
            dirListEventArgs.FileInfo.ServerFileId = e.Id;
            dirListEventArgs.FileInfo.FileLength = 0;

            if (_listMode == ListMode.Directory)
            {

                if (!OnDirListHandler(dirListEventArgs))
                {
                    // Stop list, interrupt has been sent
                    googleDrive.Interrupt();
                }
            }
            else if (_listMode == ListMode.FileInfo)
            {
                RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
                RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
                RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
                RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
                RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
                RemoteFileInfo.ServerFileId = dirListEventArgs.FileInfo.ServerFileId;
                RemoteFileInfo.ServerParentFileId = dirListEventArgs.FileInfo.ServerParentFileId;
                RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
                RemoteFileInfo.Metadata = dirListEventArgs.FileInfo.Metadata;
                RemoteFileInfo.Flags = dirListEventArgs.FileInfo.Flags;
            }


        }

        public void MyDirList(object sender, nsoftware.ZenleRix.GoogledriveResourceListEventArgs e)
        {
            FileAttributes fileAttributes;
            fileAttributes = FileAttributes.None;

            bool isFolder = (e.ResourceType == (int)nsoftware.ZenleRix.GDriveResourceTypes.rtFolder);
            if (e.Trashed)
            {
                return;
            }
            if (isFolder)
            {
                fileAttributes |= FileAttributes.Directory;
            }

            dirListEventArgs.FileInfo.Initialize();
            long len = e.Size;
            string fileSpec = e.Name;

            nsoftware.ZenleRix.GDriveResource resource = null;
            if (resource == null && googleDrive.Resources.Count > 0 && RemoteFileInfo.IsSharedWithMe)
            {
                resource = googleDrive.Resources[googleDrive.Resources.Count - 1];
            }
            if (resource == null && googleDrive.Children.Count > 0)
            {
                resource = googleDrive.Children[googleDrive.Children.Count - 1];
            }
            if (resource != null)
            {
                dirListEventArgs.FileInfo.ServerParentFileId = resource.ParentIds;

                const string drivePrefix = "application/vnd.google-apps";
                string mimeType = resource.MIMEType ?? string.Empty;

                if (mimeType.Contains("google-apps.folder"))
                {
                    fileAttributes |= FileAttributes.Directory;
                }

                if (mimeType == drivePrefix + ".presentation" ||
                    mimeType == drivePrefix + ".document" ||
                    mimeType == drivePrefix + ".spreadsheet" ||
                    mimeType == drivePrefix + ".form" ||
                    mimeType == drivePrefix + ".drawing" ||
                    mimeType == drivePrefix + ".script" ||
                    mimeType == drivePrefix + ".kix" ||
                    mimeType == drivePrefix + ".fusiontable")
                {
                    if (dirListEventArgs.FileInfo.Metadata == null)
                    {
                        dirListEventArgs.FileInfo.Metadata = new FileMetadata();
                    }
                    dirListEventArgs.FileInfo.Metadata.FileUrl = resource.ViewLink;
                    dirListEventArgs.FileInfo.Metadata.MimeType = mimeType;
                    fileAttributes |= FileAttributes.ReadOnly;
                    dirListEventArgs.FileInfo.Flags |= ConnectorFileFlags.IsGoogleDoc;
                    len = GoogleDocs.GetShortcutFileData(resource.ViewLink, mimeType).Length;
                    if ((fileAttributes & FileAttributes.Directory) == 0)
                    {
                        fileSpec += ".url";
                    }
                }
            }
            dirListEventArgs.FileInfo.FileSpec = fileSpec;
            dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.ModifiedTime, false);
            dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(e.CreatedTime, false);
            dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();
            dirListEventArgs.FileInfo.ServerFileId = e.Id;
            if (isFolder)
            {
                dirListEventArgs.FileInfo.FileLength = 0;
            }
            else
            {
                dirListEventArgs.FileInfo.FileLength = len;
            }

            if (_listMode == ListMode.Directory)
            {

                if (!OnDirListHandler(dirListEventArgs))
                {
                    // Stop list, interrupt has been sent
                    googleDrive.Interrupt();
                }
            }
            else if (_listMode == ListMode.FileInfo)
            {
                RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
                RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
                RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
                RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
                RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
                RemoteFileInfo.ServerFileId = dirListEventArgs.FileInfo.ServerFileId;
                RemoteFileInfo.ServerParentFileId = dirListEventArgs.FileInfo.ServerParentFileId;
                RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
                RemoteFileInfo.Metadata = dirListEventArgs.FileInfo.Metadata;
                RemoteFileInfo.Flags = dirListEventArgs.FileInfo.Flags;
            }
        }

        private string FormatRemoteFile(string fileSpec)
        {
            return fileSpec.Replace('\\', '/');
        }
        private string GetRootFileId()
        {
            string fileId = "root";
            if (siteParams.RootFolderEnable && !string.IsNullOrEmpty(siteParams.RootFolderServerId))
            {
                fileId = siteParams.RootFolderServerId;
            }
            return fileId;
        }

        private string GetFileId()
        {
            string fileId = RemoteFileInfo.ServerFileId;
            if (string.IsNullOrEmpty(fileId))
            {
                fileId = GetRootFileId();
            }
            return fileId;
        }

        private string GetParentId()
        {
            string fileId = RemoteFileInfo.ServerParentFileId;
            if (string.IsNullOrEmpty(fileId))
            {
                fileId = GetRootFileId();
            }
            return fileId;
        }
        private string GetSafeFolderId(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                return GetRootFileId();
            }
            return folderId;
        }

        /// <summary>
        /// When directory list handler has required items, list
        /// the resources offered by google drive.
        /// </summary>
        public override bool OnDirectoryList()
        {
            bool bResult = false;
            try
            {
                _listMode = ListMode.Directory;
                if (RemoteFileInfo.IsSharedDrive)
                {
                    bResult = ListSharedDrives();
                }
                else
                {
                    googleDrive.ChildMarker = string.Empty;
                    googleDrive.ResourceMarker = string.Empty;
                    bool isSharedWithMe = false;
                    string currentMarker;
                    do
                    {
                        string fileId = GetFileId();

                        Log.Debug(string.Format("Listing directory '{0}' id='{1}' Marker='{2}'", RemoteFileInfo.FileSpec, fileId, googleDrive.ChildMarker));

                        if (RemoteFileInfo.IsSharedWithMe)
                        {
                            googleDrive.AddQueryParam("q", "sharedWithMe");
                            isSharedWithMe = true;
                        }
                        bResult = IssueCommand("DirectoryList", () =>
                        {
                            if (RemoteFileInfo.IsSharedWithMe)
                            {
                                googleDrive.ListResources();
                            }
                            else
                            {
                                googleDrive.ListChildren(fileId);
                            }
                            return true;
                        });
                        if (!bResult)
                        {
                            // error message already reported
                            googleDrive.QueryParams.Clear();
                            return false;
                        }
                        currentMarker = (isSharedWithMe)?googleDrive.ResourceMarker:googleDrive.ChildMarker;
                    } while (!String.IsNullOrEmpty(currentMarker));
                    googleDrive.QueryParams.Clear();
                }
                AddSharedWithMe();
                AddSharedDrive();
                bResult = true;
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex.ToString());
                googleDrive.QueryParams.Clear();
            }
            return bResult;
        }

        private bool ListSharedDrives()
        {
            bool bResult;
            googleDrive.SharedDriveMarker = string.Empty;
            do
            {
                string fileId = GetFileId();

                Log.Info("Listing Shared Drives Marker='" + googleDrive.SharedDriveMarker + "'");

                bResult = IssueCommand("ListSharedDrives", () =>
                {
                    googleDrive.ListSharedDrives();
                    return true;
                });
                if (!bResult)
                {
                    // error message already reported
                    return false;
                }
            } while (!String.IsNullOrEmpty(googleDrive.SharedDriveMarker));
            return bResult;
        }

        private void AddSharedDrive()
        {
            bool include = false;
            if (IsRootFolder() && siteParams.IncludeSharedDrives)
            {
                include = true;
            }
            if (include)
            {
                dirListEventArgs.FileInfo.Initialize();
                dirListEventArgs.FileInfo.FileSpec = Properties.Resources.SharedDrives;
                dirListEventArgs.FileInfo.FileAttributes = FileAttributes.Directory;
                dirListEventArgs.FileInfo.Flags = ConnectorFileFlags.IsSharedDrive;
                DateTime timeStamp = Utility.GetCurrentTime();
                dirListEventArgs.FileInfo.LastModifiedTime = timeStamp;
                dirListEventArgs.FileInfo.CreationTime = timeStamp;
                dirListEventArgs.FileInfo.LastAccessTime = timeStamp;
                dirListEventArgs.FileInfo.ServerFileId = string.Empty;
                OnDirListHandler(dirListEventArgs);
            }
        }
        #endregion

        #region Handle file upload and download
        public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
        {
            bool result = false;
            try
            {
                OnTransferStartHandler(false);
                Log.Debug(string.Format("Downloading file {0}", RemoteFileInfo.ServerFileId));

                result = IssueCommand("FileDownload", () =>
                {
                    using (OpenFileStream(LocalFile))
                    {
                        googleDrive.SetDownloadStream(LocalFileStream);
                        googleDrive.DownloadFile(RemoteFileInfo.ServerFileId, "");
                        return true;
                    }
                });
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: FileDownload Code: " + ex.Code + " Message: " + ex.Message);
            }
            finally
            {
                // Close output file
                OnTransferEndHandler(result);
            }
            return result;
        }

        public bool FindFileIdInFolder(out string fileId)
        {
            string remoteFileId = string.Empty;
            fileId = string.Empty;

            string parentId = GetParentId();
            string fileName = Utility.GetFileName(RemoteFileInfo.FileSpec);
            string queryName = (fileName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            Log.Info($"Searching for file '{RemoteFileInfo.FileSpec}' in parent folder: '{parentId}'");

            _listMode = ListMode.Search;

            bool result = IssueCommand("FindFileIdInFolder", () =>
            {
                // Issue a list resource children command to find and return
                // the first item that has the specified name.
                dirListEventArgs.FileInfo.ServerFileId = string.Empty;
                googleDrive.AddQueryParam("q", "name='" + queryName + "' and trashed=false");
                googleDrive.ListChildren(parentId);
                // Query OnDirList event updated the server id field
                remoteFileId = dirListEventArgs.FileInfo.ServerFileId;
                Log.Info("After search file id '" + remoteFileId + "'");
                return true;
            });
            googleDrive.QueryParams.Clear();
            if (result)
            {
                fileId = remoteFileId;
            }
            return result;
        }

        private void EnsureFileIdIsSet(nsoftware.ZenleRix.GDriveResource resource)
        {
            if (String.IsNullOrEmpty(resource.Id))
            {
                Log.Info("upload id is empty, search parent folder for file");
                if (FindFileIdInFolder(out var fileId))
                {
                    RemoteFileInfo.ServerFileId = fileId;
                    resource.Id = fileId;
                }
            }
        }

        public override bool OnFileUpload(string localFileSpec)
        {
            googleDrive.Resources.Clear();
            nsoftware.ZenleRix.GDriveResource resource = new nsoftware.ZenleRix.GDriveResource();
            resource.Id = RemoteFileInfo.ServerFileId;
            resource.ParentIds = RemoteFileInfo.ServerParentFileId;
            resource.Name = Utility.GetFileName(RemoteFileInfo.FileSpec);
            resource.ModifiedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, false);

            Log.Verbose($"Uploading file '{resource.Name}' id='{resource.Id}' parent={RemoteFileInfo.ServerParentFileId} Modified='{resource.ModifiedTime}'");
            googleDrive.Resources.Add(resource);

            return IssueCommand("FileUpload", () =>
            {
                using (var fileStream = OpenFileStream(localFileSpec))
                {
                    googleDrive.SetUploadStream(fileStream);
                    googleDrive.ResourceData = string.Empty;
                    googleDrive.UseResumableUpload = false;
                    if (fileStream.Length > 51200000L)
                    {
                        googleDrive.UseResumableUpload = true;
                        googleDrive.StartByte = 0;
                        googleDrive.ResumeURL = string.Empty;
                    }
                    if (String.IsNullOrEmpty(resource.Id))
                    {
                        googleDrive.UploadFile(resource.Name, "");
                        RemoteFileInfo.ServerFileId = googleDrive.Resources[0].Id;
                    }
                    else
                    {
                        googleDrive.UpdateResource(resource.Id);
                    }
                    return true;
                }
            });
        }

        public override bool ListChanges()
        {
            bool result = false;
            base.ListChanges();

            string newStartPageToken = string.Empty;
            if (string.IsNullOrEmpty(ChangeInfo.User.ChangeToken))
            {
                Log.Info("Get current change token");
                result = IssueCommand("GetCurrentToken", () =>
                {
                    googleDrive.GetCurrentChangeMarker();
                    ChangeInfo.User.ChangeToken = googleDrive.NextChangeMarker;
                    Log.Info("Current change token is '" + ChangeInfo.User.ChangeToken + "'");
                    return true;
                });
                if (!result)
                {
                    // error message already reported
                    return false;
                }
            }
            string nextPageToken = ChangeInfo.User.ChangeToken;
            do
            {
                result = IssueCommand("ListChanges", () =>
                {
                    Log.Info("Getting changes from google, token=" + nextPageToken);
                    googleDrive.SetDownloadStream(null);
                    googleDrive.SendCustomRequest("GET", 
                        "changes?pageToken=" + nextPageToken +
                        "&supportsAllDrives=true" +
                        "&includeItemsFromAllDrives=true" +
                        "&pageSize=100" +
                        "&fields=newStartPageToken,nextPageToken,changes(fileId,removed)," + 
                        "changes/file(name,parents,modifiedTime,originalFilename)", string.Empty);
                    GoogleDriveChanges body = GoogleDriveChanges.FromJson(googleDrive.ResourceData);
                    if (body.changes != null)
                    {
                        Log.Info($"Processing {body.changes.Count} changes");
                        foreach (GoogleDriveChangeItem item in body.changes)
                        {
                            ConnectorChange change = new ConnectorChange();
                            change.Id = item.fileId;
                            change.Removed = item.removed;
                            if (item.file != null)
                            {
                                change.TimeOfChange = Utility.ParseTimeISO8601(item.file.modifiedTime, false);
                                change.FileSpec = item.file.name;
                                if (item.file.parents != null && item.file.parents.Count > 0)
                                {
                                    change.ParentId = item.file.parents[0];
                                }
                            }
                            Log.Info($"Time='{change.TimeOfChange}' id='{change.Id}' removed={change.Removed} parent='{change.ParentId}'");
                            if (change.Id == RootFolderId)
                            {
                                // Ignore changes to the root, google will send a change for the
                                // root folder too.
                                change.Id = string.Empty;
                            }
                            if (change.ParentId == RootFolderId)
                            {
                                // Change to the parent to be the system root id.
                                change.ParentId = string.Empty;
                            }
                            Changes.Add(change);
                        }
                    }
                    nextPageToken = body.nextPageToken;
                    newStartPageToken = body.newStartPageToken;
                    return true;
                });
                // issue request if successful last time and there are more changes
            } while (result && nextPageToken != null);

            if (result)
            {
                ChangeInfo.User.ChangeToken = newStartPageToken;
                Log.Info("Change list complete, next page token " + ChangeInfo.User.ChangeToken);
            }
            return result;
        }

        #endregion

        #region SetFileInfo and GetFileInfo
        /// <summary>
        /// Convert a google drive Resource into a remote file info
        /// </summary>
        /// <param name="resource"></param>
        private void ResourceToRemoteFileInfo(nsoftware.ZenleRix.GDriveResource resource)
        {
            FileAttributes fileAttributes = FileAttributes.None;
            RemoteFileInfo.Flags = ConnectorFileFlags.None;

            RemoteFileInfo.ServerParentFileId = resource.ParentIds;
            RemoteFileInfo.FileSpec = resource.Name;
            RemoteFileInfo.FileLength = resource.Size;
            if (resource.Type == nsoftware.ZenleRix.GDriveResourceTypes.rtFolder)
            {
                fileAttributes |= FileAttributes.Directory;
            }

            RemoteFileInfo.FileAttributes = fileAttributes;
            RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ModifiedTime, false);
            RemoteFileInfo.CreationTime = Utility.ParseTimeISO8601(resource.CreatedTime, false);
            RemoteFileInfo.LastAccessTime = Utility.GetCurrentTime();
            RemoteFileInfo.ServerFileId = resource.Id;
        }
        public override bool OnFileGetInfo()
        {
            bool result = false;
            try
            {
                _listMode = ListMode.FileInfo;
                result = IssueCommand("FileGetInfo", () =>
                {
                    googleDrive.GetResourceInfo(GetFileId());
                    if (googleDrive.Resources.Count > 0)
                    {
                        ResourceToRemoteFileInfo(googleDrive.Resources[0]);
                    }
                    return true;
                });
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: FileGetInfo Code:" + ex.Code + " Message: " + ex.Message);
            }
            return result;
        }

        public override bool OnFileSetInfo()
        {
            bool result = false;
            try
            {
                googleDrive.LocalFile = null;
                googleDrive.SetUploadStream(null);
                googleDrive.GetResourceInfo(RemoteFileInfo.ServerFileId);

                googleDrive.Resources[0].ModifiedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, false);
                googleDrive.Resources[0].CreatedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime, false);
                result = IssueCommand("FileSetInfo", () =>
                {
                    googleDrive.ResourceData = string.Empty;
                    googleDrive.UpdateResource(RemoteFileInfo.ServerFileId);
                    return true;
                });
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: FileSetInfo Code: " + ex.Code + " Message: " + ex.Message);
            }
            return result;
        }
        #endregion

        #region Rename, Delete, Create Directory
        public override bool OnFileRename()
        {
            bool result = false;
            try
            {
                googleDrive.LocalFile = null;
                googleDrive.SetUploadStream(null);

                string resId = RemoteFileInfo.ServerFileId;

                if (!IssueCommand("FileRename GetResourceInfo", () =>
                    {
                        googleDrive.GetResourceInfo(resId);
                        return true;
                    }))
                {
                    return false;
                }

                if (googleDrive.Resources.Count == 0)
                {
                    Log.Error(string.Format("Unable to get resource information during file rename, ie='{0}'", resId));
                    return false;
                }
                string sourceName = Utility.GetFileName(RemoteFileInfo.FileSpec);
                string destName = Utility.GetFileName(DestinationFileSpec);

                if (RemoteFileInfo.ServerParentFileId != DestinationFolderId)
                {
                    string destinationFolder = GetSafeFolderId(DestinationFolderId);
                    Log.Info("Renaming to different folder id '" + destinationFolder + "'");
                    result = IssueCommand("MoveResource", () =>
                    {
                        googleDrive.ResourceData = string.Empty;
                        googleDrive.MoveResource(RemoteFileInfo.ServerFileId, destinationFolder);
                        googleDrive.Resources[0].ParentIds = destinationFolder;
                        return true;
                    });
                    if (!result)
                    {
                        return false;
                    }
                }
                if (sourceName != destName)
                {
                    Log.Info($"Renaming '{sourceName}' to '{destName}'");
                    result = IssueCommand("FileRename", () =>
                    {
                        // Only rename
                        googleDrive.ResourceData = string.Empty;
                        googleDrive.Resources[0].Name = destName;
                        googleDrive.UpdateResource(resId);
                        return true;
                    });

                }
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: FileRename Code: " + ex.Code + " Message: " + ex.Message);
            }
            return result;
        }

        public override bool OnFileDelete()
        {
            bool result = false;
            try
            {
                result = IssueCommand("FileDelete", () =>
                {
                    googleDrive.TrashResource(RemoteFileInfo.ServerFileId);
                    return true;
                });
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: FileDelete Code: " + ex.Code + " Message: " + ex.Message);
            }
            return result;
        }

        public override bool OnDirectoryCreate()
        {
            bool result = false;
            try
            {
                result = IssueCommand("DirectoryCreate", () =>
                {
                    string fileName = Utility.GetFileName(RemoteFileInfo.FileSpec);
                    RemoteFileInfo.ServerFileId = googleDrive.CreateFolder(fileName, GetParentId());
                    return true;
                });
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: MakeDirectory Code: " + ex.Code + " Message: " + ex.Message);
            }
            return result;
        }
        #endregion

        public override void OnSetConfig(string command)
        {
            googleDrive.Config(command);
        }

        public override bool OnGetQuota()
        {
            return GetAccountInfo();
        }

        /// <summary>
        /// Query drive API for account information
        /// </summary>
        public bool GetAccountInfo()
        {
            bool result = false;
            try
            {
                result = IssueCommand("AccountInfo", () =>
                {
                    googleDrive.GetAccountInfo();
                    nsoftware.ZenleRix.GDriveAccount account = googleDrive.Account;
                    Log.Info($"Quota reported by google StorageQuota: {account.StorageQuota} {Utility.FormatBytes(account.StorageQuota)} StorageUsed: {account.StorageUsage} {Utility.FormatBytes(account.StorageUsage)}");
                    long quota = account.StorageQuota;
                    // sometimes google drive reports a storage quota of -1, assume 5120 GB in that case
                    if (quota < 0L)
                    {
                        quota = Utility.ConvertGigaBytesToBytes(5120L);
                    }
                    long available = quota - account.StorageUsage;
                    if (available < 0L)
                    {
                        return false;
                    }
                    TotalSpace = quota;
                    FreeSpace = available;
                    return true;
                });
            }
            catch (nsoftware.ZenleRix.ZenleRixException ex)
            {
                Log.Error("Exception: AccountInfo Code: " + ex.Code + " Message: " + ex.Message);
            }
            return result;
        }

    }
}
