/*
 * Connects the shared Connector workflow to a Dropbox account through the nsoftware.ZenleRix
 * Dropbox and Oauth components. OnOneTimeInitialize builds both components and wires their log,
 * progress and resource-list events, and it has to run before any other call because every method
 * uses client. OnConnect authenticates with a refresh token or an access token, then reads the
 * account info to decide whether a business path-root header is needed. Each operation turns the
 * shared RemoteFileInfo.FileSpec into a rooted slash path with FormatRemoteFile and runs its
 * request inside IssueCommand. Listed entries come back through MyDirList, which either raises the
 * directory-list event or fills RemoteFileInfo, depending on _enableListDirectoryEvent.
 */
using System;
using System.ComponentModel;
using System.IO;
using NLog;

namespace WelvoNor.Connectors
{
	/// <summary>
	/// Requires IPWORKS cloudstorage SDK
	/// </summary>
	public class ConnectorDropbox : Connector 
	{
		#region Components
		/// <summary>
		/// Container that oauth and client are created in during OnOneTimeInitialize.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// All Dropbox requests go through this component. Its Resources, ResourceMarker and
		/// ChangeMarker keep results between calls, and the listing and change loops read them
		/// back.
		/// </summary>
		private nsoftware.ZenleRix.Dropbox client;
		private nsoftware.ZenleRix.Oauth oauth;
		#endregion
		#region Dropbox keys

		/// <remarks>
		/// Visit https://www.dropbox.com/developers/apps to create your app key and secret.
		/// </remarks>
		private const string DROPBOX_AUTH_URL = "https://www.dropbox.com/oauth2/authorize";
		/// <summary>
		/// Authenticate sets these endpoint, client and redirect values on oauth, but only on the
		/// refresh-token path.
		/// </summary>
		private const string DROPBOX_TOKEN_URL = "https://api.dropbox.com/oauth2/token";
		private const string DROPBOX_CLIENT_ID = "YOUR_DROPBOX_APP_KEY";
		private const string DROPBOX_CLIENT_SECRET = "YOUR_DROPBOX_APP_SECRET";
		private const string DROPBOX_REDIRECT_URI = "http://localhost";
		
		///<remarks>
		/// Old keys
		///</remarks>
		private const string DROPBOX_APPKEY = "YOUR_DROPBOX_APP_KEY";
		private const string DROPBOX_APPSECRET = "YOUR_DROPBOX_APP_SECRET";

		#endregion

		/// <summary>
		/// Set only on the refresh-token path to the string GetAuthorization returns, and used as
		/// Authorization exactly as returned; the access-token path adds "Bearer " itself instead.
		/// </summary>
		public string OauthAccessToken {get;set;}
		/// <summary>
		/// Set by Authenticate when the account type is business. The RootId read there goes into
		/// the path-root header.
		/// </summary>
		public bool BusinessAccount  { get; set; }
		public string RootId { get; set;}
		/// <summary>
		/// Tells MyDirList what to do with each listed entry. True (set by OnDirectoryList) raises
		/// the list event; false (set by OnFileGetInfo) writes the entry into RemoteFileInfo. The
		/// value stays until the other method sets it again.
		/// </summary>
		private bool _enableListDirectoryEvent = true;
		/// <summary>
		/// Prefix that FormatRemoteFile puts before every remote path. It starts as "/" and
		/// GetRootFolder may replace it during initialization.
		/// </summary>
		private string rootDir = "/";

		public ConnectorDropbox(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
			: base(siteParameters, userParameters, logger, id)
		{

		}


		public override bool OnOneTimeInitialize()
		{
			// The base setup runs first, before the capability flags and components are set here.
			base.OnOneTimeInitialize();

			// The transfer-callback capability is turned off, and the change list is supported
			// with a file spec on each change.
			SupportsTransferCallback = false;
			SupportsChangeList = true;
			ChangeListHasFileSpec = true;

			components = new System.ComponentModel.Container();
			oauth = new nsoftware.ZenleRix.Oauth(components);
			oauth.RuntimeLicense = IPWorksRuntimeLicense;
			oauth.Config(GetIpworksLoggingLevel(false));
			oauth.OnLog += OnOauthLogHandler;
			if (ProxyServerCloud != null)
			{
				oauth.Firewall = ProxyServerCloud;
			}
			
			client = new nsoftware.ZenleRix.Dropbox(components);
			client.RuntimeLicense = IPWorksRuntimeLicense;
			// The build string is logged only for the main connection.
			if (IsMainConnection)
			{
				String version = client.Config("BuildInfo");
				Log.Info("ipWorks: " + version);
			}
			client.Config(GetIpworksLoggingLevel(false));
			// Existing remote files are replaced on upload; OnFileUpload sets this again before
			// each upload.
			client.Overwrite = true;
			client.OnLog += OnIPWorksLogHandler;
			if (ProxyServerCloud != null)
			{
				client.Firewall = ProxyServerCloud;
			}
			// UserAgent is handed to Config, so it must already be in the component's
			// config-setting form.
			client.Config(UserAgent);
			client.OnProgress	+= OnProgress;
			// MyDirList runs once for each resource that ListResources or GetResourceInfo reports.
			client.OnResourceList += MyDirList; 
			// Runs last, after client is fully configured, and may replace rootDir through the ref
			// argument.
			GetRootFolder(ref rootDir);
			return true;

		}

		public override bool OnConnect(bool initialConnect)
		{
			// initialConnect is not used, so every connect re-runs the full token setup and
			// account lookup.
			return Authenticate();
		}

		/// <summary>
		/// Copies the source connector's Authorization and OtherHeaders, including any business
		/// path-root header, so the clone can mark itself valid without calling Authenticate. The
		/// cast fails if the source is not a ConnectorDropbox.
		/// </summary>
		public override void OnCloneConnector(Connector cloneObject)
		{
			ConnectorDropbox c = (ConnectorDropbox)cloneObject;
			base.OnCloneConnector(cloneObject);

			//Get the tokens back
			Authorization = cloneObject.Authorization;
			client.Authorization = Authorization;
			client.OtherHeaders = c.client.OtherHeaders;
			
			ConnectionValid = true;
		}

		private void OnOauthLogHandler(object sender, nsoftware.ZenleRix.OauthLogEventArgs e)
		{
			Log.Debug(e.Message + " " + e.LogType);
		}

		/// <summary>
		/// Returns true only after GetAccountInfo succeeds with the chosen token. A
		/// ZenleRixException is logged and gives false; any other exception type reaches the
		/// caller.
		/// </summary>
		private bool Authenticate()
		{
			bool retval = false;
			
			try
			{
				// Generate the OAuth token
				if (!String.IsNullOrEmpty(siteParams.RefreshToken))
				{
					oauth.ClientId = DROPBOX_CLIENT_ID;
					oauth.ClientSecret = DROPBOX_CLIENT_SECRET;
					oauth.ServerAuthURL = DROPBOX_AUTH_URL;
					oauth.ServerTokenURL = DROPBOX_TOKEN_URL;
					oauth.ReturnURL = DROPBOX_REDIRECT_URI;
					
					oauth.RefreshToken = siteParams.RefreshToken;
					
					OauthAccessToken = oauth.GetAuthorization();
					Authorization = OauthAccessToken;
				}
				else
				{
					Authorization = "Bearer " + siteParams.AccessToken;
				}

				Log.Info("Authenticated to Dropbox");
				client.Authorization = Authorization;
				// This is the first request made with the new Authorization, so a rejected token
				// shows up here as a ZenleRixException.
				client.GetAccountInfo();

				if (client.Account.Type == nsoftware.ZenleRix.DropboxAccountTypes.atBusiness)
				{
					BusinessAccount = true;
					try
					{
						// If this lookup fails, the error is logged and authentication still goes
						// on.
						RootId = client.Config("AccountRootNamespace");
					}
					catch (Exception e)
					{
						Log.Error("Unable to determine root namespace id for business account", e);
					}
					Log.Info("Dropbox business account detected");
					
					// With RootId "123" the header reads Dropbox-Api-Path-Root: {".tag": "root",
					// "root": "123"}. Assigning OtherHeaders replaces whatever headers were set
					// before.
					string _PathRoot = "Dropbox-Api-Path-Root: {\".tag\": \"root\", \"root\": \"" + RootId + "\"}";
                    client.OtherHeaders = _PathRoot;
				}


				retval = true;
				
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error("Exception: GetAccountInfo Code:" + ex.Code.ToString() + " Message: " + ex.Message + "Trace:" + ex.ToString());
			}
            return retval;
		}


		public void OnIPWorksLogHandler(object sender, nsoftware.ZenleRix.DropboxLogEventArgs e)
		{
			LogIPWorks(e.LogLevel, e.LogType, e.Message);
		}       


		/// <summary>
		/// Reuses the shared transferEventArgs for every progress event, so handlers see the latest
		/// values, not a fresh copy.
		/// </summary>
		public void OnProgress(object sender, nsoftware.ZenleRix.DropboxProgressEventArgs e)
		{
			transferEventArgs.PercentDone = e.PercentDone;
			transferEventArgs.BytesTransferred = e.BytesTransferred;
			transferEventArgs.TotalBytes = e.TotalBytes;
			base.OnTransferHandler(transferEventArgs);
		}

		/// <summary>
		/// Called once per resource. Deleted entries return early, so they never reach the list
		/// event or RemoteFileInfo.
		/// </summary>
		public void MyDirList(object sender, nsoftware.ZenleRix.DropboxResourceListEventArgs e)
		{
			FileAttributes fileAtts = FileAttributes.None;
			bool isFolder = e.ResourceType == (int)nsoftware.ZenleRix.DropboxResourceTypes.rtFolder;
			if (e.Deleted)
			{
				return;
			}
			if (isFolder)
			{
				fileAtts |= FileAttributes.Directory;
			}

			// AccessType values 1 and 3 add ReadOnly; any other value leaves the entry writable.
			if (e.AccessType == 1 ||
				e.AccessType == 3)
			{
				fileAtts |= FileAttributes.ReadOnly;
			}

			dirListEventArgs.FileInfo.FileSpec = e.Name;
			dirListEventArgs.FileInfo.FileAttributes = fileAtts;
			dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.ModifiedTime, false);
			// Creation time copies the server modified time, and the access time is the moment of
			// listing.
			dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;
			dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();
			dirListEventArgs.FileInfo.ServerFileId = e.Id;

			// Use the client modified time if available - it is probably more accurate.
			if (client.Resources.Count > 0)
			{
				// The newest entry in client.Resources is taken as the one this event describes.
				// If its ClientModifiedTime is empty, the server time from the event is kept.
				nsoftware.ZenleRix.DropboxResource resource = client.Resources[client.Resources.Count - 1];
				if (!String.IsNullOrEmpty(resource.ClientModifiedTime))
				{
					dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ClientModifiedTime, false);
				}
			}

			if (isFolder)
			{
				dirListEventArgs.FileInfo.FileLength = 0;
			}
			else
			{
				dirListEventArgs.FileInfo.FileLength = e.Size;
			}

			if (_enableListDirectoryEvent)
			{
				// A false return from the handler means stop: Interrupt ends the running list
				// request and no more entries arrive.
				if (!OnDirListHandler(dirListEventArgs))
				{
					client.Interrupt();
					return;
				}
			}
			else
			{
				// With the event off, each entry overwrites RemoteFileInfo, so when several
				// entries arrive the last one wins.
				RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
				RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
				RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
				RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
				RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
				RemoteFileInfo.ServerFileId = dirListEventArgs.FileInfo.ServerFileId;
				RemoteFileInfo.ServerParentFileId = dirListEventArgs.FileInfo.ServerParentFileId;
				RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
			}
		}

		/// <summary>
		/// Turns backslashes into slashes before joining the path to rootDir; for example
		/// "docs\a.txt" becomes "docs/a.txt" and then goes to Utility.Combine.
		/// </summary>
		private string FormatRemoteFile(string fileSpec)
		{
			return Utility.Combine(rootDir, fileSpec.Replace('\\', '/'), true);
		}

		#region Connector Overrides
		public override bool OnDirectoryList()
		{
			string remoteFileSpec;
			bool retval = false;
			try
			{
				// Switches MyDirList back to raising events in case OnFileGetInfo turned it off.
				_enableListDirectoryEvent = true;

				remoteFileSpec = FormatRemoteFile(RemoteFileInfo.FileSpec);

				// IPWorks client returns resources in chunks.  
				// Keep calling list until the marker is not provided, indicating no more resources.
				do
				{

					Log.Debug($"Listing directory '{remoteFileSpec}' Marker='{client.ResourceMarker}'");

					retval = IssueCommand("DirectoryList", () =>
					{
						// Set on every page because ListChanges sets RecurseSubfolders=true on the
						// same client.
						client.Config("RecurseSubfolders=false");
						client.ListResources(remoteFileSpec);
						return true;
					});

					if (!retval)
					{
						// A failed page stops the loop right away, and the entries delivered so
						// far stay delivered.
						return false;
					}
				} while (!String.IsNullOrEmpty(client.ResourceMarker));
				retval = true;
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error("Exception: DirectoryList Code:" + ex.Code.ToString() + " Message: " + ex.Message + "Trace:" + ex.ToString());
			}
			return retval;
		}

		/// <summary>
		/// The OnDownloadData callback is not used here. Data always goes to the stream opened on
		/// LocalFile, which is disposed once DownloadFile returns.
		/// </summary>
		public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
		{
			string remoteFileSpec = FormatRemoteFile(RemoteFileInfo.FileSpec);

			return IssueCommand("FileDownload", () =>
			{
				using (Stream stream = OpenFileStream(LocalFile))  // LocalFile is intended to replace argument passed by drive manager.
				{
					client.SetDownloadStream(stream);
					client.DownloadFile(remoteFileSpec);
					return true;
				}
			});
		}

		public override bool OnFileUpload(string localFileSpec)
		{

			string remoteFileSpec = FormatRemoteFile(RemoteFileInfo.FileSpec);
			client.Overwrite = true;

			// Dropbox datetime format: https://www.dropbox.com/developers/reference/datatypes#date-and-time
			string lastModifiedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, true);  // true=utc
			Log.Verbose($"Uploading file '{remoteFileSpec}' Modified={lastModifiedTime}");

			return IssueCommand("FileUpload", () =>
			{
				using (Stream inputStream = OpenFileStream(localFileSpec))
				{
					client.SetUploadStream(inputStream);

					client.UseResumableUpload = false;
					// The limit is 50*1024*1000 = 51,200,000 bytes. A 60,000,000-byte file uses a
					// resumable upload starting at byte 0 with an empty session id; a file of
					// exactly 51,200,000 bytes does not.
					if (inputStream.Length > 50 * 1024 * 1000)
					{
						client.UseResumableUpload = true;
						client.StartByte = 0;
						client.UploadSessionId = string.Empty;
					}

					// Sends the local modified time in UTC ISO 8601. Later listings read it back
					// as ClientModifiedTime, which MyDirList and ResourceToRemoteFileInfo prefer
					// over the server time.
					client.Config("ClientModifiedTime=" + lastModifiedTime);
					// The id returned for the uploaded file is stored so callers can read it after
					// a successful upload.
					RemoteFileInfo.ServerFileId = client.UploadFile(remoteFileSpec);

					return true;
				}
			});
		}

		public override bool ListChanges()
		{
			base.ListChanges();
			return IssueCommand("ListChanges", () =>
			{
				
				client.Config("RecurseSubfolders=true");
				// Each batch is read from Resources below, so pages must not be appended to the last list.
				client.Config("AccumulatePages=false");
				// Without a saved token the marker is fetched fresh, so the first run reports only
				// changes made after that point.
				if (String.IsNullOrEmpty(ChangeInfo.User.ChangeToken))
				{
					// Cursor not available - collect the current change marker.
					
					client.GetCurrentChangeMarker(string.Empty);
				}
				else
				{
					// Change marker is available.
					client.ChangeMarker = ChangeInfo.User.ChangeToken;
				}
				// Fetches the first batch; the loop below reads it from Resources before asking
				// for the next one.
				client.ListChanges(String.Empty);
				
				// Dropbox changes returns batches of resources
				// Keep requesting until no change marker is returned.
				do
				{
					for (int i = 0; i < client.Resources.Count; i++)
					{
						ConnectorChange change = new ConnectorChange();
						change.Id = client.Resources[i].Id;
						change.FileSpec = Utility.NormalizePath(client.Resources[i].Path);
						change.Removed = client.Resources[i].Deleted;
						change.IsFolder = (client.Resources[i].Type == nsoftware.ZenleRix.DropboxResourceTypes.rtFolder);

						// Get the timestamp for when the change occurred.  
						change.TimeOfChange = Utility.ParseTimeISO8601(client.Resources[i].ClientModifiedTime, false);

						Log.Debug($"Time: {change.TimeOfChange} id {change.Id} removed {change.Removed}");

						Changes.Add(change);
					}
					// An empty ChangeMarker means the last batch has been read.
					if (client.ChangeMarker.Length == 0)
					{
						break;
					}
					client.ListChanges(String.Empty);
				} while (true);


				// Save the next change marker.
				ChangeInfo.User.ChangeToken = client.NextChangeMarker;

				return true;
				
			});
		}

		/// <summary>
		/// Unlike MyDirList, this never sets ReadOnly and keeps the reported size for folders too.
		/// It prefers ClientModifiedTime and falls back to ModifiedTime.
		/// </summary>
		private void ResourceToRemoteFileInfo(nsoftware.ZenleRix.DropboxResource resource)
		{
			FileAttributes fileAtts = FileAttributes.None;
			
			RemoteFileInfo.FileSpec = resource.Name;
			RemoteFileInfo.FileLength = resource.Size;
			if (resource.Type == nsoftware.ZenleRix.DropboxResourceTypes.rtFolder)
			{
				fileAtts |= FileAttributes.Directory;
			}
			RemoteFileInfo.FileAttributes = fileAtts;

			if (!String.IsNullOrEmpty(resource.ClientModifiedTime))
			{
				RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ClientModifiedTime, false);
			}
			else
			{
				RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ModifiedTime, false);
			}
			RemoteFileInfo.CreationTime = RemoteFileInfo.LastModifiedTime;
			RemoteFileInfo.LastAccessTime = Utility.GetCurrentTime();
			RemoteFileInfo.ServerFileId = resource.Id;
		}

		public override bool OnFileGetInfo()
		{
			bool retval = false;
			try
			{
				// While the flag is off, any entry events during GetResourceInfo write into
				// RemoteFileInfo. The flag stays off until the next OnDirectoryList.
				_enableListDirectoryEvent = false; // This prevents us from reading all siblings so it's more efficient.
				retval = IssueCommand("FileGetInfo", () =>
				{
					client.GetResourceInfo(FormatRemoteFile(RemoteFileInfo.FileSpec));
					if (client.Resources.Count > 0)
					{
						// If Resources is empty, RemoteFileInfo is left as it was and the command
						// still reports true.
						ResourceToRemoteFileInfo(client.Resources[0]);
					}
					return true;
				});
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error("Exception: FileGetInfo Code:" + ex.Code.ToString() + " Message: " + ex.Message);
			}
			return retval;
		}
        
		public override bool OnFileSetInfo()
		{
			bool retval = false;
			try
			{
				// Forget the local file.  This clears IPWorks app-level cache of this file reference.
				client.LocalFile = null;

				// Doesn't do anything, really, but placed here in case we need to do this for a future release. 
				retval = true;
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error($"Exception: FileSetInfo Code: {ex.Code} Message: {ex.Message}");
			}
			return retval;
		}
        
		public override bool OnFileRename()
		{
			bool retval = false;
			try
			{
				// Forget the local file.  This clears IPWorks app-level cache of this file reference.
				client.LocalFile = null;

				// Due to a bug in ipWorks, we need to support ReplacingExisting here.  Dropbox does not
				// support automatic overwriting during a rename/move, so we must delete the destination first, if it exists.
				if (DestinationExists && ReplaceExisting)
				{
					Log.Info("Deleting existing destination file before rename '" + DestinationFileSpec + "'");
					// The result of this delete is not checked, so the move below is attempted
					// either way.
					IssueCommand("FileRename", () =>
					{
						client.DeleteResource(FormatRemoteFile(DestinationFileSpec));
						return true;
					});
				}

				retval = IssueCommand("FileRename", () =>
				{
					// Both paths go through FormatRemoteFile, so the move stays under rootDir.
					client.MoveResource(FormatRemoteFile(RemoteFileInfo.FileSpec), FormatRemoteFile(DestinationFileSpec));
					return true;
				});
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error($"Exception: FileRename Code: {ex.Code} Message: {ex.Message}");
			}
			return retval;
		}
        
		public override bool OnFileDelete()
		{
			bool retval = false;
			try
			{
				retval = IssueCommand("FileDelete", () =>
				{
					client.DeleteResource(FormatRemoteFile(RemoteFileInfo.FileSpec));
					return true;
				});
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error($"Exception: FileDelete Code: {ex.Code} Message: {ex.Message}");
			}
			return retval;
		}
        
		public override bool OnDirectoryCreate()
		{
			bool retval = false;
			try
			{
				retval = IssueCommand("DirectoryCreate", () =>
				{
					// Stores the id that CreateFolder returns for the new folder.
					RemoteFileInfo.ServerFileId = client.CreateFolder(FormatRemoteFile(RemoteFileInfo.FileSpec));
					return true;
				});
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error($"Exception: MakeDirectory Code: {ex.Code} Message: {ex.Message}");
			}
			return retval;
		}
        
		public override void OnSetConfig(string command)
		{
			// Passes the setting straight to the Dropbox component, which also receives settings
			// such as RecurseSubfolders from this class.
			client.Config(command);
		}

		public override bool OnGetQuota()
		{
			return GetAccountInfo();
		}
		#endregion

		public bool GetAccountInfo()
		{
			bool retval = false;
			try
			{

				retval = IssueCommand("AccountInfo", () =>
				{
					client.GetAccountInfo();
					nsoftware.ZenleRix.DropboxAccount account = client.Account;

					// For example, a total of 2,000 and a used value of 2,500 gives -500. The
					// lambda then returns false and leaves FreeSpace and TotalSpace unchanged.
					long freeSpace = account.TotalSpace - account.UsedSpace;

					//Sometimes ipworks provides an erroneous used space value.  
					//We can detect this condition by detecting that free space is negative.
					if (freeSpace < 0)
					{
						return false;  //invalid used space return.
					}

					FreeSpace = freeSpace;
					TotalSpace = account.TotalSpace;

					return true;
				});
			}
			catch (nsoftware.ZenleRix.ZenleRixException ex)
			{
				Log.Error($"Exception: AccountInfo Code: {ex.Code} Message: {ex.Message}");
			}
			return retval;
		}

	}
}
