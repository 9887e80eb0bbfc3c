/*
 * Connects the generic Connector framework to Google Drive through an OAuth component and a drive
 * component, which are created once in OnOneTimeInitialize, given a token in Authenticate and then
 * driven by the overridden file operations. Listings arrive as events: the component raises
 * OnResourceList and OnSharedDriveList once per item, and the handlers fill the shared
 * dirListEventArgs. Depending on the _listMode the caller set, the handlers then forward that
 * entry to OnDirListHandler, copy it into RemoteFileInfo, or leave it for the caller to read. Most
 * operations take ids from RemoteFileInfo, use the root id when they are empty, and run inside
 * IssueCommand. ListChanges pages through the Drive changes feed and turns each page into
 * ConnectorChange entries using the JSON classes at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using nsoftware.ZenleRix;
using WelvoNor.Properties;
using Newtonsoft.Json;
using ZalneTec;
using System.ComponentModel;

namespace WelvoNor.Connectors
{
    public class ConnectorGoogleDrive : Connector
    {
        /// <summary>
        /// Access token that Authenticate gets from the refresh token. It is also copied into the
        /// drive component and into the base Authorization.
        /// </summary>
        public string OauthAccessToken { get; set; }
        /// <summary>
        /// Server id of the folder that acts as root, found by GetRootFolderId at connect time.
        /// ListChanges turns changes to this id, or under it, into an empty id.
        /// </summary>
        public string RootFolderId { get; set; }
        /// <summary>
        /// Container that owns both components created in OnOneTimeInitialize.
        /// </summary>
        private IContainer components;

        private Oauth oauth;
        private Googledrive googleDrive;

        /// <summary>
        /// Each caller sets this before a call that can raise list events, and the handlers read it
        /// to decide where each item goes. Setting it after the call would route that call's events
        /// by the previous mode.
        /// </summary>
        private ListMode _listMode;

        /// <summary>
        /// ChangeInfo is created here so ListChanges can read the per-user change token from it and
        /// store the next one in it.
        /// </summary>
        public ConnectorGoogleDrive(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : base(siteParameters, userParameters, logger,id)
        {
            ChangeInfo = new FileChangeInfo();
        }

        #region Initialize
        /// <summary>
        /// Must run before any other operation, since every operation uses the oauth and
        /// googleDrive fields created here. SupportsChangeList is switched on so ListChanges can be
        /// used.
        /// </summary>
        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();
            SupportsTransferCallback = false;
            SupportsChangeList = true;
            // Initialize the connector
            components = new System.ComponentModel.Container();

            oauth = new Oauth(components);
            oauth.RuntimeLicense = IPWorksRuntimeLicense;
            oauth.Config(GetIpworksLoggingLevel(false));
            oauth.OnLog += OnOauthLogHandler;

            // The proxy is set only when one is configured; otherwise each component keeps its own
            // setting.
            if (ProxyServerCloud != null)
            {
                oauth.Firewall = ProxyServerCloud;
            }

            googleDrive = new Googledrive(components);
            googleDrive.RuntimeLicense = IPWorksRuntimeLicense;
            if (IsMainConnection)
            {
                // Only the main connection logs the build info, so clones do not repeat it.
                string buildInfo = googleDrive.Config("BuildInfo");
                Log.Info("ipWorks: " + buildInfo);
            }

            googleDrive.Config(GetIpworksLoggingLevel(false));

            googleDrive.Overwrite = true;
            googleDrive.ListResourcesScope = GoogledriveListResourcesScopes.lrsAllDrives;
            googleDrive.OnLog += OnIPWorksLogHandler;

            if (ProxyServerCloud != null)
            {
                googleDrive.Firewall = ProxyServerCloud;
            }

            // These handlers are how listing results reach this class; MyDirList and
            // MySharedDriveList both write into dirListEventArgs.
            googleDrive.OnProgress += OnProgress;
            googleDrive.OnResourceList += MyDirList;
            googleDrive.OnSharedDriveList += MySharedDriveList;

            googleDrive.Config(UserAgent);
            oauth.Config(UserAgent);
            return true;
        }

        private void OnOauthLogHandler(Object sender, OauthLogEventArgs e)
        {
            Log.Debug(e.Message + " " + e.LogType);
        }
        #endregion
        #region Authentication
        /// <summary>
        /// For this connector, connecting only means getting a token. The root folder lookup
        /// happens in Connect after the base class succeeds.
        /// </summary>
        public override bool OnConnect(bool initialConnect)
        {
            return Authenticate();
        }

        public override bool Connect()
        {
            // Order matters: GetRootFolderId makes a server call, so it runs only after
            // base.Connect has reported success.
            bool result = base.Connect();
            if (result)
            {
                result = GetRootFolderId();
            }
            return result;
        }

        /// <summary>
        /// Exchanges the stored refresh token for an access token, using the fixed client id,
        /// secret and endpoint constants. The token goes on the drive component, which sends it
        /// with requests, and on the base Authorization, which OnCloneConnector copies to clones.
        /// It returns true once GetAuthorization returns, and it does not inspect the token's
        /// value.
        /// </summary>
        private bool Authenticate()
        {
            oauth.RefreshToken = siteParams.RefreshToken;
            oauth.ClientId = GOOGLE_CLIENT_ID;
            oauth.ClientSecret = GOOGLE_CLIENT_SECRET;
            oauth.ServerAuthURL = GOOGLE_AUTHORIZATION_URL;
            oauth.ServerTokenURL = GOOGLE_TOKEN_URL;
            oauth.RefreshToken = siteParams.RefreshToken;
            OauthAccessToken = oauth.GetAuthorization();

            googleDrive.Authorization = OauthAccessToken;
            this.Authorization = OauthAccessToken;
            Log.Info("Authenticated to GoogleDrive");
            return true;
        }
        #endregion

        #region Clone

        /// <summary>
        /// Reuses the source connector's token and root folder id instead of authenticating again,
        /// then marks the clone's connection as valid. base.OnCloneConnector runs before these
        /// copies.
        /// </summary>
        public override void OnCloneConnector(Connector cloneObject)
        {
            // The cast throws InvalidCastException if the object passed in is not a
            // ConnectorGoogleDrive.
            ConnectorGoogleDrive clone = (ConnectorGoogleDrive)cloneObject;
            base.OnCloneConnector(cloneObject);

            this.Authorization = clone.Authorization;
            googleDrive.Authorization = this.Authorization;
            this.RootFolderId = clone.RootFolderId;
            ConnectionValid = true;
        }
        #endregion
        #region Folders

        public bool GetRootFolderId()
        {
            // ServerFileId is cleared first so that GetFileId, which OnFileGetInfo uses, falls
            // back to GetRootFileId. With no configured root the request therefore uses 'root',
            // and RootFolderId becomes the real id the server returns for it.
            RemoteFileInfo.ServerFileId = string.Empty;
            if (FileGetInfo())
            {
                RootFolderId = RemoteFileInfo.ServerFileId;
                Log.Info("Root folder id='" + RootFolderId + "'");
                return true;
            }
            return false;
        }
        #endregion

        #region IPWorks Events
        public void OnProgress(object sender, GoogledriveProgressEventArgs e)
        {
            // Progress is copied into the shared transferEventArgs, which is reused for every
            // report, and then passed to the base transfer handler.
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            transferEventArgs.TotalBytes = e.TotalBytes;
            OnTransferHandler(transferEventArgs);
        }

        public void OnIPWorksLogHandler(object sender, GoogledriveLogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }
        #endregion

        #region Event Handlers

        // Shared drives are like folders but the fields are
        // different. We make sure all fields that are used
        // are the same with some shortcuts. They need to look
        // like folders since they get added to the root/Parent folder list
        //
        public void MySharedDriveList(object sender, GoogledriveSharedDriveListEventArgs e)
        {
            // The shared drive's creation time is used for both the modified and the created time.
            // Length is set to 0, and no parent id is set after Initialize.
            FileAttributes fileAttributes = FileAttributes.Directory;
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

            // Directory mode forwards the entry and calls Interrupt to stop the listing when the
            // handler returns false. FileInfo mode copies the entry into RemoteFileInfo. Search
            // mode does neither, so the entry stays only in dirListEventArgs.
            if (_listMode == ListMode.Directory)
            {
                if (!OnDirListHandler(dirListEventArgs))
                {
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

		/// <summary>
		/// Turns one listed Drive item into a FileInfo entry. Trashed items are dropped before
		/// anything is written. Native Google files are shown as read-only '.url' files flagged
		/// IsGoogleDoc, and their length is computed from GoogleDocs.GetShortcutFileData.
		/// </summary>
		public void MyDirList(object sender, GoogledriveResourceListEventArgs e)
		{
			FileAttributes fileAttributes = FileAttributes.None;
			bool isFolder = (e.ResourceType == 1);

			// Skip items in the trash, they are soft deleted
			if (e.Trashed)
			{
				return;
			}

			if (isFolder)
			{
				fileAttributes |= FileAttributes.Directory;
			}
			// Initialize comes after the trash check, so a skipped item leaves the previous entry
			// in dirListEventArgs untouched.
			dirListEventArgs.FileInfo.Initialize();

			long fileLength = e.Size;
			string fileSpec = e.Name;

			// Since google docs are not sized at all,
			// we need them to have the size of the pointer
			// file that is used to get to them. The browser
			// has the file set to 6 bytes (net.txe)
			// the blank google sheet is 176 bytes
			// the blank google document is 1.9k
			// so there's no correct size we can pick. 

			GDriveResource resource = null;

			if (resource == null)
			{
				// Server details for this item are taken from the last entry of the list the
				// component is building: Resources when listing shared-with-me items, Children
				// otherwise. The parent id, the mime type and the view link come only from that
				// entry.
				if (googleDrive.Resources.Count > 0 && RemoteFileInfo.IsSharedWithMe)
				{
					resource = googleDrive.Resources[googleDrive.Resources.Count - 1];
				}
			}

			if (resource == null)
			{
				if (googleDrive.Children.Count > 0)
				{
					resource = googleDrive.Children[googleDrive.Children.Count - 1];
				}
			}

			if (resource != null)
			{
				dirListEventArgs.FileInfo.ServerParentFileId = resource.ParentIds;

				string mimeType = resource.MIMEType ?? string.Empty;

				// A folder mime type sets Directory in addition to what ResourceType already set.
				if (mimeType.Contains("google-apps.folder"))
				{
					fileAttributes |= FileAttributes.Directory;
				}

				// Only these native Google types get the shortcut treatment; any other mime type
				// keeps the server's size and name.
				if ((mimeType == "application/vnd.google-apps.presentation") ||
					(mimeType == "application/vnd.google-apps.document") ||
					(mimeType == "application/vnd.google-apps.spreadsheet") ||
					(mimeType == "application/vnd.google-apps.form") ||
					(mimeType == "application/vnd.google-apps.drawing") ||
					(mimeType == "application/vnd.google-apps.script") ||
					(mimeType == "application/vnd.google-apps.kix") ||
					(mimeType == "application/vnd.google-apps.fusiontable"))
				{
					if (dirListEventArgs.FileInfo.Metadata == null)
					{
						dirListEventArgs.FileInfo.Metadata = new FileMetadata();
					}
					dirListEventArgs.FileInfo.Metadata.FileUrl = resource.ViewLink;
					dirListEventArgs.FileInfo.Metadata.MimeType = mimeType;
					fileAttributes |= FileAttributes.ReadOnly;
					dirListEventArgs.FileInfo.Flags |= ConnectorFileFlags.IsGoogleDoc;

					// Example: a spreadsheet named 'Budget' is listed as 'Budget.url', read-only
					// and flagged IsGoogleDoc. Its length is the byte count of the shortcut data
					// built from its view link, and its metadata holds that link and the mime
					// type.
					fileLength = GoogleDocs.GetShortcutFileData(resource.ViewLink, mimeType).Length;

					// Add the extension so we can identify the file.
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
			// Folders always report a length of 0, whatever size the server or the shortcut logic
			// produced.
			if (isFolder)
			{
				dirListEventArgs.FileInfo.FileLength = 0;
			}
			else
			{
				dirListEventArgs.FileInfo.FileLength = fileLength;
			}


			// Same routing as in MySharedDriveList. In Search mode, FindFileIdInFolder reads
			// ServerFileId from dirListEventArgs after ListChildren returns, so the last item
			// reported wins.
			if (_listMode == ListMode.Directory)
			{
				if (!OnDirListHandler(dirListEventArgs))
				{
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
		#endregion
		#region Utility

		/// <summary>
		/// Turns backslash separators into forward slashes: for example, a\b\c.txt becomes
		/// a/b/c.txt.
		/// </summary>
		private string FormatRemoteFile(string fileSpec)
        {
            return fileSpec.Replace(@"\", "/");
        }

        /// <summary>
        /// Returns 'root', the alias the Drive API accepts for the top folder. If a root folder is
        /// enabled and its server id is set in site params, that id is returned instead.
        /// </summary>
        private string GetRootFileId()
        {
            string fileId = "root";

            if (siteParams.RootFolderEnable && !string.IsNullOrEmpty(siteParams.RootFolderServerId))
            {
                fileId = siteParams.RootFolderServerId;
            }
            return fileId;
        }

        /// <summary>
        /// An empty ServerFileId means the current item is the root, so requests go to
        /// GetRootFileId.
        /// </summary>
        private string GetFileId()
        {
            string fileId = RemoteFileInfo.ServerFileId;
            if (string.IsNullOrEmpty(fileId))
            {
                fileId = GetRootFileId();
            }
            return fileId;
        }

        /// <summary>
        /// Same fallback for the parent: an item with no parent id is placed under the root.
        /// </summary>
        private string GetParentId()
        {
            var parentId = RemoteFileInfo.ServerParentFileId;
            if (string.IsNullOrEmpty(parentId))
            {
                parentId = GetRootFileId();
            }
            return parentId;
        }

        /// <summary>
        /// Used for move destinations: an empty destination id moves the item to the root.
        /// </summary>
        private string GetSafeFolderId(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                return GetRootFileId();
            }
            return folderId;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Takes one of three paths. The shared-drives placeholder lists shared drives; a
        /// shared-with-me item lists resources filtered by q=sharedWithMe; anything else lists the
        /// children of GetFileId. Results arrive through the list events, after which
        /// AddSharedWithMe and AddSharedDrive may add their entries. A failed page returns false,
        /// and a component exception is logged and leaves the result false.
        /// </summary>
        public override bool OnDirectoryList()
        {
            bool result = false;
            try
            {
                _listMode = ListMode.Directory;

                if (RemoteFileInfo.IsSharedDrive)
                {
                    result = ListSharedDrives();
                }
                else
                {
                    // Both markers are cleared so paging starts at the first page rather than
                    // where an earlier listing stopped.
                    googleDrive.ChildMarker = string.Empty;
                    googleDrive.ResourceMarker = string.Empty;

                    bool isSharedWithMe = false;
                    string marker;
                    do
                    {
                        string fileId = GetFileId();
                        Log.Debug(string.Format("Listing directory '{0}' id='{1}' Marker='{2}'", RemoteFileInfo.FileSpec, fileId, googleDrive.ChildMarker));

                        // The filter is added for each page and used by ListResources. The finally
                        // block clears it, so later calls are not filtered.
                        if (RemoteFileInfo.IsSharedWithMe)
                        {
                            googleDrive.AddQueryParam("q", "sharedWithMe");
                            isSharedWithMe = true;
                        }

                        result = IssueCommand("DirectoryList", () =>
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
                        }, true);
                        if (!result)
                        {
                            return false;
                        }
                        // Paging continues while the marker for the call in use is non-empty. For
                        // example, three pages take three calls, and the third leaves the marker
                        // empty.
                        marker = isSharedWithMe ? googleDrive.ResourceMarker : googleDrive.ChildMarker;
                    } while (!string.IsNullOrEmpty(marker));
                    googleDrive.QueryParams.Clear();
                }
                AddSharedWithMe();
                AddSharedDrive();
                result = true;
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex);
            }
            finally
            {
                // Also cleared here so an exception cannot leave the sharedWithMe filter on the
                // component.
                googleDrive.QueryParams.Clear();
            }

            return result;
        }

        /// <summary>
        /// Pages through shared drives until SharedDriveMarker comes back empty, and each drive
        /// reaches MySharedDriveList. A failed page stops the loop and returns false.
        /// </summary>
        private bool ListSharedDrives()
        {
            googleDrive.SharedDriveMarker = string.Empty;

            bool result;

            do
            {
                string fileId = GetFileId();
                Log.Info("Listing Shared Drives Marker='" + googleDrive.SharedDriveMarker + "'");

                result = IssueCommand("ListSharedDrives", () =>
                {
                    googleDrive.ListSharedDrives();
                    return true;
                }, true);
                if (!result)
                {
                    break;
                }
            } while (!string.IsNullOrEmpty(googleDrive.SharedDriveMarker));
            return result;
        }

        private void AddSharedDrive()
        {
            // The placeholder folder is added only to the root folder listing, and only when site
            // params include shared drives. Its empty server id and IsSharedDrive flag set it
            // apart from real Drive items, and all three of its times are the current time.
            bool addEntry = false;

            if (IsRootFolder() && siteParams.IncludeSharedDrives)
            {
                addEntry = true;
            }

            if (addEntry)
            {
                dirListEventArgs.FileInfo.Initialize();

                dirListEventArgs.FileInfo.FileSpec = Resources.SharedDrives;
                dirListEventArgs.FileInfo.FileAttributes = FileAttributes.Directory;
                dirListEventArgs.FileInfo.Flags = ConnectorFileFlags.IsSharedDrive;
                DateTime now = Utility.GetCurrentTime();
                dirListEventArgs.FileInfo.LastModifiedTime = now;
                dirListEventArgs.FileInfo.CreationTime = now;
                dirListEventArgs.FileInfo.LastAccessTime = now;
                dirListEventArgs.FileInfo.ServerFileId = string.Empty;

                OnDirListHandler(dirListEventArgs);
            }
        }

        /// <summary>
        /// Streams the file identified by ServerFileId into LocalFile. The stream is opened inside
        /// the command and disposed when the download returns or throws. OnTransferEndHandler runs
        /// in finally with the result, so it runs whenever OnTransferStartHandler has been called.
        /// </summary>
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
                    }
                    return true;
                }, true);
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileDownload Code: " + ex.Code + 
                    " Message: " + ex.Message);
            }
            finally
            {
                OnTransferEndHandler(result);
            }

            return result;
        }

        /// <summary>
        /// Looks up an item by name under the parent folder, or under the root when there is no
        /// parent id, and returns its id through fileId. Search mode keeps the list events from
        /// forwarding or copying the hits, and the id is read from dirListEventArgs after
        /// ListChildren. Returns true whenever the command ran, even with no match, in which case
        /// fileId is empty.
        /// </summary>
        public bool FindFileIdInFolder(out string fileId)
        {
            string remoteFileId = string.Empty;
            fileId = string.Empty;

            string parentDir = GetParentId();
            string fileName = Utility.GetFileName(RemoteFileInfo.FileSpec);
            // Backslashes are escaped before quotes; otherwise the backslash added before a quote
            // would be doubled too. Example: it's a\b.txt becomes it\'s a\\b.txt inside the
            // name='...' query.
            string escapedFileName = (fileName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");

            Log.Info($"Searching for file '{RemoteFileInfo.FileSpec}' in parent folder: '{parentDir}'");
            _listMode = ListMode.Search;

            bool result = IssueCommand("FindFileIdInFolder", () =>
            {
                // Cleared so a search with no hits gives an empty id rather than one left over
                // from an earlier event.
                dirListEventArgs.FileInfo.ServerFileId = string.Empty;
                googleDrive.AddQueryParam("q", "name='" + escapedFileName + "' and trashed=false");
                googleDrive.ListChildren(parentDir);

                remoteFileId = dirListEventArgs.FileInfo.ServerFileId;
                Log.Info("After search file id '" + remoteFileId + "'");
                return true;
            }, true);

            // Cleared outside the command so the name filter never carries over, even when the
            // command reported failure.
            googleDrive.QueryParams.Clear();

            if (result)
            {
                fileId = remoteFileId;
            }

            return result;
        }

        private void EnsureFileIdIsSet(GDriveResource resource)
        {
            // Here we don't have a file id when we are uploading a new file.
            // There are 2 scenarios that our framework gets hit with:
            // 1 we are setting the modified date after opening the file. That will
            // trigger a name change and subsequent save of the old name to the new name
            // which means there' no id
            // 2. In zipfldr if you cut/paste from a zip, the folder create will set the permissions
            // which will trigger a save of the folder (with no id) since the permission
            // are kept in the connection class and not the file.

            if (string.IsNullOrEmpty(resource.Id))
            {
                Log.Info("upload id is empty, search parent folder for file");

                // Only a successful search writes back, and it writes whatever id it got into both
                // RemoteFileInfo and the resource, even an empty one.
                if (FindFileIdInFolder(out string remoteFileId))
                {
                    this.RemoteFileInfo.ServerFileId = remoteFileId;
                    resource.Id = remoteFileId;
                }
            }
        }

        public override bool OnFileUpload(string localFileSpec)
        {
            // Resources is cleared so the resource built here is its only entry, at index 0. A new
            // item (empty ServerFileId) is uploaded under GetParentId; an existing item is updated
            // in place with new content, name and modified time.
            googleDrive.Resources.Clear();

            GDriveResource resource = new GDriveResource();
            resource.Id = RemoteFileInfo.ServerFileId;
            resource.ParentIds = string.IsNullOrEmpty(resource.Id) ? GetParentId() : RemoteFileInfo.ServerParentFileId;
            resource.Name = Utility.GetFileName(RemoteFileInfo.FileSpec);
            resource.ModifiedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, false);

            Log.Verbose($"Uploading file '{resource.Name}' id='{resource.Id}' parent={RemoteFileInfo.ServerParentFileId} Modified='{resource.ModifiedTime}'");

            googleDrive.Resources.Add(resource);

            return IssueCommand("FileUpload", () =>
            {
                using (FileStream fs = OpenFileStream(localFileSpec))
                {
                    googleDrive.SetUploadStream(fs);
                    googleDrive.ResourceData = string.Empty;

                    googleDrive.UseResumableUpload = false;

                    // Above 50 * 1000 * 1024 = 51,200,000 bytes the upload switches to resumable
                    // mode, starting at byte 0 with an empty resume URL. For example, a
                    // 60,000,000-byte file goes resumable, while a 51,200,000-byte file does not.
                    if (fs.Length > 50 * 1000 * 1024)
                    {
                        googleDrive.UseResumableUpload = true;
                        googleDrive.StartByte = 0;
                        googleDrive.ResumeURL = string.Empty;
                    }

                    if (string.IsNullOrEmpty(resource.Id))
                    {
                        googleDrive.UploadFile(resource.Name, "");
                        // The id the server assigned is read from Resources[0] and kept in
                        // RemoteFileInfo for later calls on this item.
                        RemoteFileInfo.ServerFileId = googleDrive.Resources[0].Id;
                    }
                    else
                    {
                        googleDrive.UpdateResource(resource.Id);
                    }

                    return true;
                }
            }, true);
        }

        // public bool ListChanges()
        //
        // This function is called by the base class to get a list of changes to
        // the system since we last checked.
        //
        // We populate the changes array with ConnectorChange objects that are processed
        // by the base class later.

        public override bool ListChanges()
        {
            bool result = false;

            base.ListChanges();
            string newStartPageToken = string.Empty;

            // With no stored token, the current change marker is fetched and stored first, so the
            // first run reports only changes made after that point.
            if (string.IsNullOrEmpty(ChangeInfo.User.ChangeToken))
            {
                Log.Info("Get current change token");
                result = IssueCommand("GetCurrentToken", () =>
                {
                    googleDrive.GetCurrentChangeMarker();
                    ChangeInfo.User.ChangeToken = googleDrive.NextChangeMarker;
                    Log.Info("Current change token is '" + ChangeInfo.User.ChangeToken + "'");
                    return true;
                }, true);
                if (!result)
                {
                    return false;
                }
            }

            // We always start from the pageToken stored for the user and
            // keep the newStartPageToken returned at the end of the list.

            string nextPageToken = ChangeInfo.User.ChangeToken;
            // Each page is requested with the token from the previous one; the last page has no
            // nextPageToken but carries newStartPageToken. Example: starting from token T, page 1
            // returns next token P, and page 2 returns no next token and start token S, so the
            // loop ends and S is stored.
            do
            {
                result = IssueCommand("ListChanges", () =>
               {
                   Log.Info("Getting changes from google, token=" + nextPageToken);
                   // No download stream is set, and the response body is then read from
                   // ResourceData below.
                   googleDrive.SetDownloadStream(null);

                   // The fields parameter limits the response to the properties that the JSON
                   // classes at the end of the file map.
                   googleDrive.SendCustomRequest("GET",
                       "changes?pageToken=" + nextPageToken +
                       "&supportsAllDrives=true&includeItemsFromAllDrives=true&pageSize=100" +
                       "&fields=newStartPageToken,nextPageToken,changes(fileId,removed),changes/file(name,parents,modifiedTime,originalFilename,size)",
                       string.Empty);

                   GoogleDriveChanges changeData = GoogleDriveChanges.FromJson(googleDrive.ResourceData);
                   if (changeData.changes != null)
                   {
                       Log.Info($"Processing {changeData.changes.Count} changes");
                       foreach (GoogleDriveChangeItem changeItem in changeData.changes)
                       {
                           var connectorChange = new ConnectorChange();
                           connectorChange.Id = changeItem.fileId;
                           connectorChange.Removed = changeItem.removed;
                           // When file is null, only Id and Removed are set, and the time, name
                           // and length keep their defaults.
                           if (changeItem.file != null)
                           {
                               connectorChange.TimeOfChange = Utility.ParseTimeISO8601(changeItem.file.modifiedTime, false);
                               connectorChange.FileSpec = changeItem.file.name;
                               connectorChange.FileLength = changeItem.file.size;
                               if (changeItem.file.parents != null)
                               {
                                   // Only the first parent is kept.
                                   if (changeItem.file.parents.Count > 0)
                                   {
                                       connectorChange.ParentId = changeItem.file.parents[0];
                                   }
                               }
                           }
                           Log.Info($"Time='{connectorChange.TimeOfChange}' id='{connectorChange.Id}' removed={connectorChange.Removed} parent='{connectorChange.ParentId}'");

                           // setting RootFolderId = "" means that the root folder
                           // is the current folder and will be matched in the base class
                           if (connectorChange.Id == RootFolderId)
                           {
                               connectorChange.Id = string.Empty;
                           }

                           if (connectorChange.ParentId == RootFolderId)
                           {
                               connectorChange.ParentId = string.Empty;
                           }

                           Changes.Add(connectorChange);
                       }
                   }
                   nextPageToken = changeData.nextPageToken;
                   newStartPageToken = changeData.newStartPageToken;
                   return true;

               }, true);
            } while (result && nextPageToken != null);

            // The stored token moves forward only after every page has succeeded. After a failed
            // page the old token stays, so the next call starts from it again.
            if (result)
            {
                ChangeInfo.User.ChangeToken = newStartPageToken;
                Log.Info("Change list complete, next page token " + ChangeInfo.User.ChangeToken);
            }
            return result;
        }

        /// <summary>
        /// Flags are reset to 0, so a flag from an earlier entry such as IsGoogleDoc does not carry
        /// over. Directory is the only attribute this method can set.
        /// </summary>
        private void ResourceToRemoteFileInfo(GDriveResource resource)
        {
            FileAttributes fileAttributes = FileAttributes.None;
            RemoteFileInfo.Flags = 0;
            RemoteFileInfo.ServerParentFileId = resource.ParentIds;
            RemoteFileInfo.FileSpec = resource.Name;
            RemoteFileInfo.FileLength = resource.Size;
            if (resource.Type == GDriveResourceTypes.grtFolder)
            {
                fileAttributes |= FileAttributes.Directory;
            }

            RemoteFileInfo.FileAttributes = fileAttributes;
            RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ModifiedTime, false);
            RemoteFileInfo.CreationTime = Utility.ParseTimeISO8601(resource.CreatedTime, false);
            RemoteFileInfo.LastAccessTime = Utility.GetCurrentTime();
            RemoteFileInfo.ServerFileId = resource.Id;
        }

        /// <summary>
        /// Fetches the item at GetFileId, which is the root when ServerFileId is empty. A trashed
        /// item makes the command return false, in line with listings that skip trashed items. When
        /// no resource comes back, the command still succeeds and this method leaves RemoteFileInfo
        /// unchanged.
        /// </summary>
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
                        GDriveResource resource = googleDrive.Resources[0];

                        if (resource.Trashed)
                        {
                            Log.Info("File '" + this.RemoteFileInfo.FileSpec + "' is in trash, ignore fileinfo on it");
                            return false;
                        }

                        ResourceToRemoteFileInfo(resource);
                    }
                    return true;
                }, true);
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileGetInfo Code:" + ex.Code +
                    " Message: " + ex.Message);
            }
            return result;
        }

        public override bool OnFileSetInfo()
        {
            bool result = false;
            try
            {
                // reset this value since we are using the ServerFileId
                // mixed with the UI which never sets LocalFile but 
                // where AutoSave in IPWorks doesn't clear it

                googleDrive.LocalFile = null;
                googleDrive.SetUploadStream(null);

                // The current resource is fetched first so the update sends back its other fields
                // unchanged and only the two timestamps change; its list event must not overwrite
                // the times to set in RemoteFileInfo.
                _listMode = ListMode.Search;
                // This call runs outside IssueCommand, so a ZenleRixException from it reaches the
                // catch below and the method returns false.
                googleDrive.GetResourceInfo(RemoteFileInfo.ServerFileId);
                googleDrive.Resources[0].ModifiedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, false);
                googleDrive.Resources[0].CreatedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime, false);

                result = IssueCommand("FileSetInfo", () =>
                {
                    googleDrive.ResourceData = string.Empty;
                    googleDrive.UpdateResource(RemoteFileInfo.ServerFileId);
                    return true;
                }, true);
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileSetInfo Code: " + ex.Code +
                    " Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Moves and renames using up to two server calls after the fetch: a move when the parent
        /// id differs from DestinationFolderId, then a name update when the file name differs.
        /// Example: A/x.txt to B/x.txt only moves, and A/x.txt to A/y.txt only renames.
        /// </summary>
        public override bool OnFileRename()
        {
            bool result = false;
            try
            {
                // reset this value since we are using the ServerFileId
                // mixed with the UI

                googleDrive.LocalFile = null;
                googleDrive.SetUploadStream(null);

                string resId = RemoteFileInfo.ServerFileId;
                // The current resource is fetched first so Resources[0] holds its other fields for
                // the updates that follow.
                bool success = IssueCommand("FileRename GetResourceInfo", () =>
                {
                    googleDrive.GetResourceInfo(resId);
                    return true;
                }, true);
                if (!success)
                {
                    return false;
                }

                if (googleDrive.Resources.Count == 0)
                {
                    Log.Error(string.Format("Unable to get resource information during file rename, ie='{0}'", resId));
                    return false;
                }

                string srcName = Utility.GetFileName(RemoteFileInfo.FileSpec);
                string destName = Utility.GetFileName(DestinationFileSpec);

                if (RemoteFileInfo.ServerParentFileId != DestinationFolderId)
                {
                    string destinationFolder = GetSafeFolderId(DestinationFolderId);

                    Log.Info("Renaming to different folder id '" + destinationFolder + "'");

                    result = IssueCommand("MoveResource", () => 
                    {
                        googleDrive.ResourceData = string.Empty;
                        googleDrive.MoveResource(RemoteFileInfo.ServerFileId, destinationFolder);
                        // The cached resource gets the new parent, so the name update below does
                        // not send the old parent back.
                        googleDrive.Resources[0].ParentIds = destinationFolder;
                        return true;
                    }, true);

                    if (!result)
                    {
                        return false;
                    }
                }

                // Go down the slower route only we need to rename the file
                if (srcName != destName)
                {
                    Log.Info($"Renaming '{srcName}' to '{destName}'");

                    result = IssueCommand("FileRename", () =>
                    {
                        googleDrive.ResourceData = string.Empty;
                        googleDrive.Resources[0].Name = destName;
                        googleDrive.UpdateResource(resId);
                        return true;
                    }, true);
                }
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileRename Code: " + ex.Code +
                    " Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Sends the item to the trash rather than deleting it outright; after that, listings skip
        /// it and OnFileGetInfo returns false for it.
        /// </summary>
        public override bool OnFileDelete()
        {
            bool result = false;
            try
            {
                result = IssueCommand("FileDelete", () =>
                {
                    googleDrive.TrashResource(RemoteFileInfo.ServerFileId);
                    return true;
                }, true);
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileDelete Code: " + ex.Code +
                    " Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Creates a folder named after the last part of FileSpec under GetParentId, with the root
        /// as fallback. The returned id is stored so later calls on the folder can use it.
        /// </summary>
        public override bool OnDirectoryCreate()
        {
            bool result = false;
            try
            {
                result = IssueCommand("DirectoryCreate", () =>
                {
                    RemoteFileInfo.ServerFileId = googleDrive.CreateFolder(Utility.GetFileName(RemoteFileInfo.FileSpec), GetParentId());
                    return true;
                }, true);
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: MakeDirectory Code: " + ex.Code +
                    " Message: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// The setting goes straight to the drive component only, not to the OAuth component.
        /// </summary>
        public override void OnSetConfig(string command)
        {
            googleDrive.Config(command);
        }
        #endregion

        public override bool OnGetQuota()
        {
            // call ourselves to get details
            return GetAccountInfo();
        }

        /// <summary>
        /// Total space is the reported quota, or 5120 gigabytes when the quota is negative; free
        /// space is total minus usage. Example: a quota of 16,106,127,360 and usage of
        /// 1,073,741,824 give free space of 15,032,385,536. If usage exceeds the quota, free space
        /// is negative, false is returned, and TotalSpace and FreeSpace keep their old values.
        /// </summary>
        public bool GetAccountInfo()
        {
            bool result = false;
            try
            {
                result = IssueCommand("AccountInfo", () =>
                {
                    googleDrive.GetAccountInfo();
                    GDriveAccount ginfo = googleDrive.Account;

                    Log.Info($"Quota reported by google StorageQuota: {ginfo.StorageQuota} {Utility.FormatBytes(ginfo.StorageQuota)} StorageUsed: {ginfo.StorageUsage} {Utility.FormatBytes(ginfo.StorageUsage)}");

                    long totalSpace = ginfo.StorageQuota;
                    if (totalSpace < 0)
                    {
                        totalSpace = Utility.ConvertGigaBytesToBytes(5120);
                    }

                    long freeSpace = totalSpace - ginfo.StorageUsage;
                    if (freeSpace < 0)
                    {
                        return false;
                    }

                    this.TotalSpace = totalSpace;
                    this.FreeSpace = freeSpace;

                    return true;
                }, true);
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: AccountInfo Code: " + ex.Code +
                    " Message: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Directory forwards list events to OnDirListHandler, FileInfo copies them into
        /// RemoteFileInfo, and Search leaves them only in dirListEventArgs.
        /// </summary>
        private enum ListMode
        {
            Directory,
            FileInfo,
            Search
        }
    }

	/// <summary>
	/// Shape of the file object inside one change entry; its property names match the JSON fields
	/// that ListChanges requests.
	/// </summary>
	public class GoogleDriveChangeItemFile
	{
		public string name { get; set; }
		public string modifiedTime { get; set; }
		public string originalFilename { get; set; }
		/// <summary>
		/// Stays -1 when the response has no size field, because the deserializer leaves properties
		/// it finds no value for unchanged.
		/// </summary>
		public long size { get; set; } = -1;
		public List<string> parents { get; set; }
	}

	/// <summary>
	/// One entry of the changes list; file stays null when the entry has no file object.
	/// </summary>
	public class GoogleDriveChangeItem
	{
		public string fileId { get; set; }
		public bool removed { get; set; }
		public GoogleDriveChangeItemFile file { get; set; }
	}

	/// <summary>
	/// One page of the changes response. nextPageToken is null on the last page, which ends the
	/// ListChanges loop, and newStartPageToken is the token that loop stores.
	/// </summary>
	public class GoogleDriveChanges
	{
		public static GoogleDriveChanges FromJson(string json) => JsonConvert.DeserializeObject<GoogleDriveChanges>(json);

		public string newStartPageToken { get; set; }
		public string nextPageToken { get; set; }
		public List<GoogleDriveChangeItem> changes { get; set; }
	}
}
