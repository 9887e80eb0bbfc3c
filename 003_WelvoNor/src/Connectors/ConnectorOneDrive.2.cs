/*
 * Connects the program to personal OneDrive, OneDrive for Business and SharePoint Online through
 * Graph. It uses one OAuth component for tokens and one OneDrive client component for every
 * request. OnOneTimeInitialize builds both components and wires their events, and Connect then
 * signs in from a stored refresh token and looks up the default site and the root folder. Most
 * file and folder operations call SetupRemoteId to turn the program's composite server ids into
 * the client's RemoteId and Drive, then run their request inside IssueCommand. Listing results
 * arrive through the MyDirList event, whose behaviour depends on the shared _listMode field, and
 * the delta change feed is walked page by page with a token kept per change source. A SharePoint
 * 429 reply starts a back-off window, and OnBeforeIssueCommand fails every command until that
 * window ends.
 */
using ZalneTec;
using nsoftware.ZenleRix;
using WelvoNor.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
using System.Threading;
using System.Diagnostics;
using System.Net;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// OneDrive connector logic, based on the ZenleRix OneDrive component
    /// </summary>
    public class ConnectorOneDrive : Connector
    {
        #region "Fields"

        /// <summary>
        /// Sign-in and token endpoints for v2 on the public cloud; Authenticate uses this pair
        /// unless GraphAuthV1 or GraphGovCloud is set.
        /// </summary>
        private const string ONEDRIVE_AUTHORIZATION_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        private const string ONEDRIVE_TOKEN_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        /// <summary>
        /// Government cloud versions of the v2 endpoints, chosen only when GraphGovCloud is set and
        /// GraphAuthV1 is not.
        /// </summary>
        private const string ONEDRIVE_AUTHORIZATION_URL_GOVCLOUD = "https://login.microsoftonline.us/common/oauth2/v2.0/authorize";
        private const string ONEDRIVE_TOKEN_URL_GOVCLOUD = "https://login.microsoftonline.us/common/oauth2/v2.0/token";
        /// <summary>
        /// v1 endpoints, chosen whenever GraphAuthV1 is set; that flag takes precedence over
        /// GraphGovCloud, and no government variant exists for v1.
        /// </summary>
        private const string ONEDRIVE_AUTHORIZATION_URL_V1 = "https://login.microsoftonline.com/common/oauth2/authorize";
        private const string ONEDRIVE_TOKEN_URL_V1 = "https://login.microsoftonline.com/common/oauth2/token";
        /// <summary>
        /// Application id sent with v2 sign-in requests; the V1 id below is paired with the v1
        /// endpoints.
        /// </summary>
        private const string ONEDRIVE_CLIENT_ID = "YOUR_ONEDRIVE_CLIENT_ID"; //Version 2
        private const string ONEDRIVE_CLIENT_ID_V1 = "YOUR_ONEDRIVE_CLIENT_ID_V1"; //Version 1

        /// <summary>
        /// Container that owns both components, so they share one lifetime.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private nsoftware.ZenleRix.Oauth oauth;
        private nsoftware.ZenleRix.Onedrive client;

        /// <summary>
        /// Tells MyDirList what to do with each resource event: forward it as a listing entry, copy
        /// it into RemoteFileInfo, or take its id only when the name matches _searchForFile.
        /// </summary>
        private enum ListMode
        {
            Directory,
            FileInfo,
            Search
        };

        private ListMode _listMode;
        /// <summary>
        /// Error code from the last CopyResourceCompleted event; OnFileRename reads it after
        /// polling ends to decide whether a cross-drive move succeeded.
        /// </summary>
        private int _renameErrorCode;
        /// <summary>
        /// Set by OnCommandError on a SharePoint 429 reply and cleared by OnBeforeIssueCommand once
        /// _throttleEndTime has passed; while it is set, each command fails before it reaches the
        /// server.
        /// </summary>
        private bool _throttleBackOff;
        private DateTime _throttleEndTime;

        /// <summary>
        /// Filled by ListSubSites, SiteLookup and ListSites; each of these replaces the list rather
        /// than appending to it.
        /// </summary>
        public List<SubSiteInfo> SubSites { get; set; }
        /// <summary>
        /// Raw body of the last site lookup or site search response, kept as returned.
        /// </summary>
        public string SiteListRawResponse { get; set; }

        private string _searchForFile = string.Empty;

        /// <summary>
        /// Scratch id objects shared across methods. SetupRemoteId parses the current item and its
        /// parent into them, and BuildFileId, upload, rename and folder creation overwrite their
        /// fields before calling BuildId. Code that reads them must run after SetupRemoteId for the
        /// current item.
        /// </summary>
        private OneDriveServerId oneDriveServerId = new OneDriveServerId(null, false);
        private OneDriveServerId oneDriveServerParentId = new OneDriveServerId(null, false);

        #endregion

        #region "Properties"

        public string DefaultSiteName { get; set; }
        public string DefaultSiteId { get; set; }
        public string DefaultSiteUrl { get; set; }
        /// <summary>
        /// Authorization string from the last successful Authenticate; the same value is copied
        /// into client.Authorization and the base Authorization.
        /// </summary>
        public string OauthAccessToken { get; set; }
        /// <summary>
        /// Item id of the signed-in user's drive root, filled by GetRootFolderId for connectors
        /// other than SharePoint; IsRootFolderId compares ids against it.
        /// </summary>
        public string RootFolderId { get; set; }
        public string RootDriveId { get; set; }

        /// <summary>
        /// When set, Connect stops after authentication and skips the default site and root folder
        /// lookups.
        /// </summary>
        public bool CustomRequest { get; set; }

        #endregion

        #region "Methods"

        #region "Connection methods"

        public ConnectorOneDrive(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) :
            base(siteParameters, userParameters, logger, id)
        {
            // Change tokens for each source are kept in ChangeInfo, which ListChanges reads and
            // updates.
            ChangeInfo = new FileChangeInfo();
        }

        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();

            SupportsTransferCallback = false;
            // Change lists are supported because ListChanges walks the Graph delta feed for each
            // source.
            SupportsChangeList = true;

            components = new System.ComponentModel.Container();

            oauth = new nsoftware.ZenleRix.Oauth(components);

            oauth.RuntimeLicense = IPWorksRuntimeLicense;
            oauth.ClientProfile = OauthClientProfiles.cfDevice;
            oauth.Config(GetIpworksLoggingLevel(false));
            oauth.OnLog += new Oauth.OnLogHandler(OnOauthLogHandler);
            oauth.Timeout = siteParams.ConnectionTimeout;
            oauth.Config($"ConnectionTimeout={siteParams.ConnectionTimeout}");

            if (ProxyServerCloud != null)
            {
                oauth.Firewall = ProxyServerCloud;
            }

            client = new nsoftware.ZenleRix.Onedrive(components);
            client.RuntimeLicense = IPWorksRuntimeLicense;
            // Only the main connection logs the component build information, so cloned connections
            // do not repeat it.
            if (IsMainConnection)
            {
                string ipworksInfo = client.Config("BuildInfo");
                Log.Info("ipWorks: " + ipworksInfo);
            }

            // Graph requests go to the government cloud endpoint; Authenticate chooses the
            // matching sign-in URLs from the same flag.
            if (siteParams.GraphGovCloud)
            {
                // Production is https://graph.microsoft.com
                client.Config(@"Endpoint=https://graph.microsoft.us");
            }

            client.Config(GetIpworksLoggingLevel(false));
            // Overwrite lets an upload replace an existing file of the same name.
            client.Overwrite = true;
            client.OnLog += new Onedrive.OnLogHandler(OnIPWorksLogHandler);
            client.OnTransfer += Client_OnTransfer;
            client.Timeout = siteParams.ConnectionTimeout;

            client.Config($"ConnectionTimeout={siteParams.ConnectionTimeout}");

            // Progress, listing and copy-completion events drive OnTransferHandler, MyDirList and
            // CopyResourceCompleted; MyDirList is the path by which ListResources delivers its
            // entries.
            client.OnProgress += new Onedrive.OnProgressHandler(this.OnTransferHandler);
            client.OnResourceList += new Onedrive.OnResourceListHandler(MyDirList);
            client.CopyResourceCompleted += CopyResourceCompleted;

            if (ProxyServerCloud != null)
            {
                client.Firewall = ProxyServerCloud;
            }

            // Both components send the same user agent, built from the machine name, a change
            // token and the program version.
            string machineName = Environment.MachineName;
            string changeToken = Utility.GetChangeToken();
            string IpworksVersion = $"UserAgent=ISV|{machineName}-BRADETO|WebDrive-{changeToken}/{Utility.GetAppVersion()}";

            client.Config(IpworksVersion);
            oauth.Config(IpworksVersion);

            //Make sure we get errors from the OneDrive API to test for return code 429
            //when the service is throttling us
            client.Config("TransferredRequest=on");

            return true;
        }

        /// <summary>
        /// A reconnect only runs authentication again; the site and root lookups that Connect
        /// performs are not repeated.
        /// </summary>
        public override bool OnConnect(bool initialConnect)
        {
            return Authenticate();
        }

        public override bool Connect()
        {
            // Authentication sets ConnectionValid, and a custom-request connection returns here
            // with that result.
            ConnectionValid = Authenticate();

            if (CustomRequest)
            {
                return ConnectionValid;
            }

            // For SharePoint, the connection stays valid even if the default site lookup fails;
            // GetDefaultSite then leaves 'My Site' as the name.
            if (ConnectionValid && siteParams.IsConnectorSharePointOnline)
            {
                GetDefaultSite();
                ConnectionValid = true;
            }

            // The result of the root folder lookup is not used. A failed lookup leaves
            // RootFolderId unchanged, and Connect still returns the authentication result.
            GetRootFolderId();

            return ConnectionValid;
        }

        public override void OnCloneConnector(Connector cloneObject)
        {
            // The clone reuses the source's authorization and ids without signing in or sending
            // any request, and it is marked valid straight away.
            ConnectorOneDrive c = (ConnectorOneDrive)cloneObject;

            base.OnCloneConnector(cloneObject);

            Authorization = c.Authorization;
            client.Authorization = c.Authorization;
            DefaultSiteId = c.DefaultSiteId;
            DefaultSiteName = c.DefaultSiteName;
            RootFolderId = c.RootFolderId;
            ConnectionValid = true;
        }

        private void Client_OnTransfer(object sender, OnedriveTransferEventArgs e)
        {
        }

        /// <summary>
        /// Picks the client id and endpoints, then exchanges siteParams.RefreshToken for an
        /// authorization string that both the client and the base class use on later requests. On
        /// an OAuth failure it sets the error state and returns false; other exception types pass
        /// to the caller.
        /// </summary>
        private bool Authenticate()
        {
            bool success = false;

            try
            {
                if (siteParams.GraphAuthV1)
                {
                    oauth.ClientId = ONEDRIVE_CLIENT_ID_V1;
                    oauth.ServerAuthURL = ONEDRIVE_AUTHORIZATION_URL_V1;
                    oauth.ServerTokenURL = ONEDRIVE_TOKEN_URL_V1;
                }
                else
                {
                    oauth.ClientId = ONEDRIVE_CLIENT_ID;
                    oauth.ServerAuthURL = (siteParams.GraphGovCloud) ? ONEDRIVE_AUTHORIZATION_URL_GOVCLOUD : ONEDRIVE_AUTHORIZATION_URL;
                    oauth.ServerTokenURL = (siteParams.GraphGovCloud) ? ONEDRIVE_TOKEN_URL_GOVCLOUD : ONEDRIVE_TOKEN_URL;
                }

                oauth.RefreshToken = siteParams.RefreshToken;
                // GetAuthorization returns the ready-made authorization value, which is stored in
                // three places so that cloned connectors can copy it.
                OauthAccessToken = oauth.GetAuthorization();
                client.Authorization = OauthAccessToken;
                Authorization = OauthAccessToken;

                Log.Info("Authenticated to OneDrive on connection: " + ConnectionId);

                success = true;
            }
            catch (ZenleRixOauthException ex)
            {
                string message = Utility.LimitStringToLength(ex.Message, 256);
                // An HTTP 400 from the token endpoint is reported with the SharePoint
                // authentication message. Other failures report the OAuth code and the message,
                // trimmed to 256 characters.
                string httpCode = GetHttpErrorCode(oauth.Config("StatusLine"));
                Log.Error($"OAuth exception code {ex.Code} HTTP Status: {httpCode} Message: {message}", ex);

                if (httpCode == "400")
                {
                    SetError(Resources.SharePointAuthenticateFailed, null);
                }
                else
                {
                    SetError($"Authorization failed Code: {ex.Code} Message: '{message}'", ex);
                }

                SubErrorCode = (uint)SubErrorCodes.SUBERR_UNEXPECTED;
            }

            return success;
        }

        private string GetHttpStatus()
        {
            return GetHttpErrorCode(client.Config("StatusLine"));
        }

        /// <summary>
        /// Runs after a failed command. It logs the raw request, the response and the Date header,
        /// and for a SharePoint 429 reply it disables retry and starts the back-off window that
        /// OnBeforeIssueCommand enforces.
        /// </summary>
        public override void OnCommandError(ref bool retryCommand)
        {
            base.OnCommandError(ref retryCommand);

            string rawRequest = client.Config("RawRequest");
            Log.Debug("    request:" + rawRequest);

            string rawResponse = client.Config("RawResponse");
            Log.Debug("    response:" + rawResponse);

            string httpStatus = GetHttpStatus();
            Log.Info("Http status code: " + httpStatus);

            string dateHeader = string.Empty;

            GetHeader(client.ParsedHeaders, "Date", out dateHeader);

            Log.Info("Date header: '" + dateHeader + "'");

            //Check for the SharePoint throttling status code and log the issue
            if (httpStatus == "429" && siteParams.IsConnectorSharePointOnline)
            {
                Log.Info("SharePoint throttle error code received");

                _throttleBackOff = true;
                retryCommand = false;
                // 45 seconds is used when Retry-After is missing or is not a whole number of
                // seconds.
                int secondsToWait = 45;

                string retryAfter;

                if (GetHeader(client.ParsedHeaders, "Retry-After", out retryAfter))
                {
                    int parsedResult = 0;

                    if (Int32.TryParse(retryAfter, out parsedResult))
                    {
                        secondsToWait = parsedResult;
                    }

                    Log.Info($"Backoff retry after {retryAfter} seconds (parsed {secondsToWait})");
                }

                // Three seconds are added to the wait. A Retry-After of '120' gives an end time
                // 123 seconds from now; a missing or non-numeric header gives 48 seconds.
                _throttleEndTime = DateTime.Now.AddSeconds(secondsToWait + 3);
                Log.Info($"Throttle end time is {_throttleEndTime}");

                string errorDescription = string.Format(Resources.SharePointThrottle, secondsToWait);
                base.OnErrorHandler(Resources.SharePointTooManyRequests, errorDescription);
            }
        }

        public void OnIPWorksLogHandler(object sender, OnedriveLogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        private void OnOauthLogHandler(object sender, OauthLogEventArgs e)
        {
            Log.Debug("    " + e.Message);
        }

        /// <summary>
        /// Copies the component's progress figures into the shared transferEventArgs and forwards
        /// that object to the base handler.
        /// </summary>
        public void OnTransferHandler(object sender, OnedriveProgressEventArgs e)
        {
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            transferEventArgs.TotalBytes = e.TotalBytes;

            base.OnTransferHandler(transferEventArgs);
        }

        /// <summary>
        /// Reads the root item of the signed-in user's drive and stores its id and drive id.
        /// SharePoint connectors skip the request and report success, leaving RootFolderId
        /// unchanged.
        /// </summary>
        private bool GetRootFolderId()
        {
            bool success = false;

            if (siteParams.IsConnectorSharePointOnline)
            {
                return true;
            }

            Log.Info("Querying root folder id");

            success = IssueCommand("GetRootFolderId", () =>
            {
                client.SendCustomRequest("GET", "/me/drive/root", string.Empty);
                return true;
            });

            if (!success)
            {
                return false;
            }

            try
            {
                // XPath selects a node in the last JSON response and XText reads its text; a
                // missing node throws, which the catch below turns into a false result.
                client.Config(@"XPath=/json/id");
                RootFolderId = client.Config(@"XText");
                Log.Info("Root folder id='" + RootFolderId + "'");

                client.Config(@"XPath=/json/parentReference/driveId");
                RootDriveId = client.Config(@"XText");
                Log.Info("Root drive id='" + RootDriveId + "'");

                success = true;
            }
            catch (Exception ex)
            {
                Log.Info("Error parsing response to root folder id (" + ex.Message + ")");
            }

            return success;
        }

        /// <summary>
        /// Handles each resource event from the client. It builds the entry in the shared
        /// dirListEventArgs, then forwards it, copies it or only tags it, according to _listMode.
        /// </summary>
        public void MyDirList(object sender, OnedriveResourceListEventArgs e)
        {
            FileAttributes attrib = FileAttributes.None;
            // ResourceType 1 marks a folder; folders get the Directory attribute and a length of
            // zero further down.
            bool isDir = (e.ResourceType == 1);

            if (isDir)
            {
                attrib |= FileAttributes.Directory;
            }

            dirListEventArgs.FileInfo.Initialize();
            dirListEventArgs.FileInfo.FileSpec = e.Name;
            dirListEventArgs.FileInfo.FileAttributes = attrib;
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.ModifiedTime);
            dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(e.CreatedTime);
            dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();

            // In Search mode, only the entry whose name equals _searchForFile, ignoring case, gets
            // a server id; other entries get no id here.
            if (_listMode == ListMode.Search)
            {
                if (string.Compare(e.Name, _searchForFile, true) == 0)
                {
                    Log.Info("Search found file '" + e.Name + "'");
                    dirListEventArgs.FileInfo.ServerFileId = BuildFileId(e.Id);
                }
            }
            else
            {
                dirListEventArgs.FileInfo.ServerFileId = BuildFileId(e.Id);
            }

            // Note: the resourceClientModifiedTime doesn't exist on the OneDrive personal version
            if (client.Resources.Count > 0 && _listMode != ListMode.Search)
            {
                // The newest entry in client.Resources is taken to be the one for this event. Its
                // parent id and, for personal OneDrive, its client-side modified time replace the
                // values from the event.
                OneDriveResource lastResource = client.Resources[client.Resources.Count - 1];

                try
                {
                    int index = client.Resources.Count - 1;
                    // The client-side modified time is the time written at upload. A missing value
                    // or an exception leaves the server time from the event in place.
                    string modifiedTime = client.Config($"ResourceClientModifiedTime[{index}]");

                    if (siteParams.IsConnectorOneDrive && !string.IsNullOrEmpty(modifiedTime))
                    {
                        dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(modifiedTime);
                    }
                }
                catch (Exception ex)
                {
                    Log.Info("exception querying clientmodified " + ex.Message);
                }

                dirListEventArgs.FileInfo.ServerParentFileId = BuildFileId(lastResource.ParentId);
            }

            if (isDir)
            {
                dirListEventArgs.FileInfo.FileLength = 0;
            }
            else
            {
                dirListEventArgs.FileInfo.FileLength = e.Size;
            }

            // When the directory handler returns false, the listing stops by interrupting the
            // running client request.
            if (_listMode == ListMode.Directory)
            {
                if (!OnDirListHandler(dirListEventArgs))
                {
                    client.Interrupt();
                    return;
                }
            }
            else if (_listMode == ListMode.FileInfo)
            {
                // FileInfo mode keeps only the last resource seen, copied field by field into
                // RemoteFileInfo.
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
        /// Reads the tenant's root site and stores its name, id and URL. If the request fails
        /// before displayName is read, 'My Site' remains as the name.
        /// </summary>
        public bool GetDefaultSite()
        {
            bool success = false;

            try
            {
                DefaultSiteName = "My Site";

                // get the default site
                success = IssueCommand("GetDefaultSite", () =>
                {
                    client.SendCustomRequest("GET", "sites/root", string.Empty);
                    client.Config(@"XPath=/json/displayName");
                    DefaultSiteName = client.Config(@"XText");
                    client.Config(@"XPath=/json/id");
                    DefaultSiteId = client.Config(@"XText");
                    client.Config(@"XPath=/json/webUrl");
                    DefaultSiteUrl = client.Config(@"XText");

                    return true;
                });
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileDelete Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Wraps a raw item id with the client's current drive into the composite id format. It
        /// reuses the shared oneDriveServerId, so it overwrites that object's Drive and
        /// ServerFileId.
        /// </summary>
        private string BuildFileId(string id)
        {
            oneDriveServerId.Drive = client.Drive;
            oneDriveServerId.ServerFileId = id;
            return oneDriveServerId.BuildId();
        }

        #endregion

        #region "Directory methods"

        /// <summary>
        /// Turns RemoteFileInfo's composite ids into client.RemoteId and client.Drive before a
        /// request. The item is parsed with the given forFolder flag, and the parent is always
        /// parsed as a folder. When a root folder is enabled and the item is the root, the
        /// configured root folder id replaces the item id.
        /// </summary>
        private void SetupRemoteId(bool forFolder = false)
        {
            try
            {
                Log.Debug("SetupRemoteId ServerFileId='" + RemoteFileInfo.ServerFileId + "' Parent='" + RemoteFileInfo.ServerParentFileId);
                string serverFileId = RemoteFileInfo.ServerFileId;

                if (siteParams.RootFolderEnable && !string.IsNullOrEmpty(siteParams.RootFolderServerId))
                {
                    if (this.IsRootFolder())
                    {
                        serverFileId = siteParams.RootFolderServerId;
                    }
                }

                oneDriveServerId.ParseId(serverFileId, forFolder);
                oneDriveServerParentId.ParseId(RemoteFileInfo.ServerParentFileId, true);

                // RemotePath is cleared so that requests address items by id alone.
                client.RemotePath = string.Empty;

                // Personal OneDrive keeps the current client.Drive, and an empty folder id becomes
                // 'root', the alias for the root of the user's drive.
                if (siteParams.IsConnectorOneDrive)
                {
                    if (string.IsNullOrEmpty(oneDriveServerId.ServerFileId) && forFolder)
                    {
                        oneDriveServerId.ServerFileId = "root";
                    }
                }
                else
                {
                    // Other connectors start with no drive; Business and SharePoint connectors
                    // take the item's drive when its id carries one.
                    client.Drive = string.Empty;

                    if (siteParams.IsConnectorSharePointOnline ||
                        siteParams.IsConnectorOneDriveBusiness)
                    {
                        if (!string.IsNullOrEmpty(oneDriveServerId.Drive))
                        {
                            client.Drive = oneDriveServerId.Drive;
                        }

                        // An item without an id, such as one about to be created, addresses its
                        // parent's drive with an empty RemoteId; the finally block still logs this
                        // result.
                        if (string.IsNullOrEmpty(oneDriveServerId.ServerFileId))
                        {
                            client.RemoteId = string.Empty;
                            client.Drive = oneDriveServerParentId.Drive;
                            return;
                        }
                    }
                }

                client.RemoteId = oneDriveServerId.ServerFileId;
            }
            finally
            {
                Log.Info(string.Format("SetupRemoteId => RemoteId='{0}' Drive='{1}'", client.RemoteId, client.Drive));
            }
        }

        /// <summary>
        /// Builds listing entries straight from the sharedWithMe response, without MyDirList. Each
        /// item's id is combined with the driveId under remoteItem, so later requests go to the
        /// drive that holds the shared item.
        /// </summary>
        private bool GenerateSharedWithMeListing()
        {
            bool success = false;

            success = IssueCommand("GenerateSharedWithMeListing", () =>
            {
                client.SendCustomRequest("GET", "/me/drive/sharedWithMe", string.Empty);
                return true;
            });

            if (!success)
            {
                return false;
            }

            try
            {
                OneDriveServerId serverId = new OneDriveServerId(null, false);
                dirListEventArgs.FileInfo.Initialize();
                // XPath moves are relative. '[i]/name' goes two levels below /json/value and
                // '../..' returns there, so each read below climbs back as many levels as it went
                // down.
                client.Config("XPath=/json/value");

                int childCount = int.Parse(client.Config("XChildCount"));

                // Items are numbered from 1 in this XPath syntax, so the loop runs from 1 to the
                // child count inclusive.
                for (int index = 1; index <= childCount; index++)
                {
                    client.Config(string.Format("XPath=[{0}]/name", index));
                    dirListEventArgs.FileInfo.FileSpec = client.Config("XText");
                    client.Config("XPath=../..");
                    FileAttributes attrib = FileAttributes.None;

                    try
                    {
                        // An item counts as a folder when folder/childCount has text. For a file
                        // the node is missing, the read throws, and the attributes stay None.
                        client.Config(string.Format("XPath=[{0}]/folder/childCount", index));

                        if (!string.IsNullOrEmpty(client.Config("XText")))
                        {
                            attrib |= FileAttributes.Directory;
                        }

                        client.Config("XPath=../../..");
                    }
                    catch (Exception)
                    {
                        //This is how we determine if the item is a folder or not, not pretty
                    }

                    dirListEventArgs.FileInfo.FileAttributes = attrib;

                    client.Config(string.Format("XPath=[{0}]/size", index));
                    dirListEventArgs.FileInfo.FileLength = long.Parse(client.Config("XText"));
                    client.Config("XPath=../..");

                    client.Config(string.Format("XPath=[{0}]/id", index));
                    serverId.ServerFileId = client.Config("XText");
                    client.Config("XPath=../..");

                    client.Config(string.Format("XPath=[{0}]/fileSystemInfo/lastModifiedDateTime", index));
                    string timeString = client.Config("XText");
                    client.Config("XPath=../../..");
                    dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(timeString);

                    client.Config(string.Format("XPath=[{0}]/fileSystemInfo/createdDateTime", index));
                    timeString = client.Config("XText");
                    client.Config("XPath=../../..");
                    dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(timeString);

                    client.Config(string.Format("XPath=[{0}]/remoteItem/parentReference/driveId", index));
                    serverId.Drive = client.Config("XText");
                    client.Config("XPath=../../../..");

                    // The response gives no access time, so the modified time is used.
                    dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
                    dirListEventArgs.FileInfo.ServerFileId = serverId.BuildId();

                    OnDirListHandler(dirListEventArgs);
                }

                success = true;
            }
            catch (Exception ex)
            {
                Log.Info("Error parsing response to Shared with me listing (" + ex.Message + ")");
            }

            return success;
        }

        /// <summary>
        /// Starts the directory listing; entries are delivered through the MyDirList event above.
        /// </summary>
        /// <returns>True if the listing succeeded or false otherwise.</returns>
        public override bool OnDirectoryList()
        {
            bool returnValue = false;

            try
            {
                // Directory mode makes MyDirList forward each resource to OnDirListHandler.
                _listMode = ListMode.Directory;

                if (RemoteFileInfo.IsSharedWithMe)
                {
                    return this.GenerateSharedWithMeListing();
                }

                bool doSiteDirList = false;

                // At the SharePoint root, the drives of the chosen sites are listed as folders.
                // When a root folder id is configured, that folder is listed instead.
                if (siteParams.IsConnectorSharePointOnline &&
                    this.IsRootFolder())
                {
                    if (!siteParams.RootFolderEnable || string.IsNullOrEmpty(siteParams.RootFolderServerId))
                    {
                        doSiteDirList = true;
                    }
                    else
                    {
                        RemoteFileInfo.ServerFileId = siteParams.RootFolderServerId;
                    }
                }

                if (doSiteDirList)
                {
                    // ListDrives forwards drive entries itself. FileInfo mode makes any resource
                    // events raised meanwhile go into RemoteFileInfo rather than into the listing.
                    _listMode = ListMode.FileInfo;

                    // An empty site list means the default site and its subsites, and a non-empty
                    // list means each listed site and its subsites. A null list adds no drive
                    // entries.
                    if (siteParams.SiteList != null && siteParams.SiteList.Count == 0)
                    {
                        this.ListDrives(null);
                        this.GetSubSitesAndList(null);
                    }
                    else if (siteParams.SiteList != null)
                    {
                        foreach (var site in siteParams.SiteList)
                        {
                            Log.Info("Including site '" + site.SiteName + "' and all of it's drives in root listing");
                            this.ListDrives(site);
                            this.GetSubSitesAndList(site);
                        }
                    }
                }
                else
                {
                    SetupRemoteId(forFolder: true);

                    // Pages are fetched from the first page until ResourceMarker is empty or a
                    // page fails, which fails the listing.
                    client.ResourceMarker = string.Empty;
                    do
                    {
                        Log.Debug(string.Format("Listing directory '{0}' id='{1}' Marker='{2}'",
                            RemoteFileInfo.FileSpec, client.RemoteId, client.ResourceMarker));

                        returnValue = IssueCommand("DirectoryList", () =>
                        {
                            client.ListResources();
                            return true;
                        });

                    }
                    while (returnValue && !string.IsNullOrEmpty(client.ResourceMarker));

                    if (!returnValue)
                    {
                        return false;
                    }
                }

                // Shared items are appended after the normal entries whenever the listing
                // succeeds, including the case where site drives were listed.
                this.AddSharedWithMe();

                returnValue = true;
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex.ToString());
            }

            return returnValue;
        }

        /// <summary>
        /// When IncludeSubSites is set, lists the drives of each direct subsite of site, or of the
        /// root site when site is null. Each drive name is prefixed with the parent's name.
        /// </summary>
        public void GetSubSitesAndList(SubSiteInfo site)
        {
            if (!siteParams.IncludeSubSites)
            {
                return;
            }

            // SubSites is replaced by ListSubSites; if that request fails nothing is walked.
            if (!this.ListSubSites(site))
            {
                return;
            }
            foreach (var subSite in SubSites)
            {
                this.ListDrives(subSite, site?.SiteName);
            }
        }

        /// <summary>
        /// Fetches the direct subsites of a site into SubSites, with 'root' standing for the
        /// tenant's root site. Returns the IssueCommand result; SubSites is replaced only after the
        /// request has returned.
        /// </summary>
        public bool ListSubSites(SubSiteInfo site)
        {
            string siteId = "root";
            string siteName = "root";

            if (site != null)
            {
                siteId = ConnectorUtils.GetOneDriveSiteId(site.Id);
                siteName = site.SiteName;
            }

            Log.Info("Listing subsites for " + siteName);

            return IssueCommand("ListSubSites", () =>
            {
                client.SendCustomRequest("GET", "sites/" + siteId + "/sites", "");

                client.Config("XPath=/json/value");
                this.SubSites = new List<SubSiteInfo>();

                int childCount = int.Parse(client.Config("XChildCount"));

                for (int i = 1; i <= childCount; i++)
                {
                    SubSiteInfo subSite = new SubSiteInfo();

                    client.Config("XPath=[" + i.ToString() + "]/displayName");
                    subSite.SiteName = client.Config("XText");
                    client.Config("XPath=../..");

                    client.Config("XPath=[" + i.ToString() + "]/id");
                    subSite.Id = client.Config("XText");
                    client.Config("XPath=../..");

                    this.SubSites.Add(subSite);
                }

                Log.Info($" found {SubSites.Count} subsites ");

                return true;
            });
        }

        /// <summary>
        /// Overload that ListDrives calls for each drive: it reads the root item of one drive. Both
        /// out values are empty strings when the request fails.
        /// </summary>
        public bool GetRootFolderId(string driveId, out string folderId, out string lastModifiedTime)
        {
            string id = string.Empty;
            string modifiedTime = string.Empty;

            bool success = IssueCommand("GetRootFolderId", () =>
            {
                client.SendCustomRequest("GET", string.Format("drives/{0}/root", driveId), "");

                client.Config("XPath=/json/id");
                id = client.Config("XText");

                client.Config("XPath=/json/lastModifiedDateTime");
                modifiedTime = client.Config("XText");

                return true;
            });

            folderId = id;
            lastModifiedTime = modifiedTime;

            return success;
        }

        /// <summary>
        /// Emits one folder entry for each drive of a site, or of the default site when site is
        /// null, using the drive's root item as its id. Names take the form 'Site - Drive', or
        /// 'Parent - Site - Drive' when parentSite is given; for example, drive 'Documents' of
        /// subsite 'Team' under 'Root' gives 'Root - Team - Documents'.
        /// </summary>
        public bool ListDrives(SubSiteInfo site, string? parentSite = null)
        {
            bool success = false;

            string siteName = (site != null) ? site.SiteName : DefaultSiteName;

            Log.Info("Listing drives for site '" + siteName + "'");

            // SiteId routes ListDrives to the given site, and an empty value means the default
            // site. It is cleared after the loop so that later requests are not tied to this site.
            client.Config(string.Format("SiteId={0}", (site != null) ? ConnectorUtils.GetOneDriveSiteId(site.Id) : string.Empty));

            do
            {
                success = IssueCommand("ListDrives", () =>
                {
                    // One id object serves every drive on a page; its subsite fields are set only
                    // when site is given.
                    OneDriveServerId serverId = new OneDriveServerId(null, false);

                    client.Config("ListDrivesScope=2");
                    client.ListDrives();

                    foreach (var drive in client.Drives)
                    {
                        Log.Verbose(" found drive " + drive.Name);
                        string driveName;

                        if (parentSite != null)
                        {
                            driveName = $"{parentSite} - {siteName} - {drive.Name}";
                        }
                        else
                        {
                            driveName = siteName + " - " + drive.Name;
                        }

                        if (site != null)
                        {
                            serverId.SubSiteName = siteName;
                            serverId.SubSiteId = site.Id;
                        }

                        serverId.Drive = drive.Id;

                        FileAttributes attrib = FileAttributes.Directory;
                        string folderId;
                        string lastModified;

                        // Each drive costs one extra request to fetch its root id and modified
                        // time; the entry is listed even when that request fails.
                        if (this.GetRootFolderId(drive.Id, out folderId, out lastModified))
                        {
                            serverId.ServerFileId = folderId;
                        }
                        else
                        {
                            Log.Info(string.Format("Unable to retrieve root folder id for {0}", driveName));
                        }

                        dirListEventArgs.FileInfo.Initialize();
                        dirListEventArgs.FileInfo.FileSpec = driveName;
                        dirListEventArgs.FileInfo.FileAttributes = attrib;

                        dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(lastModified);
                        dirListEventArgs.FileInfo.CreationTime = Utility.GetCurrentTime();
                        dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();
                        dirListEventArgs.FileInfo.ServerFileId = serverId.BuildId();
                        // A false return from the handler stops only the drives of the current
                        // page.
                        if (!OnDirListHandler(dirListEventArgs))
                        {
                            break;
                        }
                    }

                    return true;
                });
            }
            while (success && !string.IsNullOrEmpty(client.DriveMarker));

            // clear sitename and send to default
            client.Config("SiteId=");
            return success;
        }

        /// <summary>
        /// Runs before each command. It detaches any stream left on the client, then enforces the
        /// throttle window. For example, with the end time 18 seconds away the command fails at
        /// once and reports 18 seconds left; once the time has passed, the flag is cleared and
        /// commands proceed.
        /// </summary>
        public override bool OnBeforeIssueCommand()
        {
            client.SetDownloadStream(null);
            client.SetUploadStream(null);

            if (_throttleBackOff)
            {
                if (DateTime.Now > _throttleEndTime)
                {
                    _throttleBackOff = false;
                }
                else
                {
                    TimeSpan remainingTime = _throttleEndTime - DateTime.Now;

                    Log.Info($"Failing command due to SharePoint throttle backoff, seconds left {remainingTime.TotalSeconds}");

                    string errorDescription = string.Format(Resources.SharePointThrottle,
                        remainingTime.TotalSeconds);

                    base.OnErrorHandler(Resources.SharePointTooManyRequests, errorDescription);

                    return false;
                }
            }

            return true;
        }

        #endregion

        #region "File operation methods"

        /// <summary>
        /// Streams the remote file into LocalFile through a file stream, then detaches the stream
        /// once the command has run.
        /// </summary>
        public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
        {
            SetupRemoteId();

            bool success = IssueCommand("FileDownload", () =>
            {
                using (FileStream fs = OpenFileStream(LocalFile))
                {
                    client.SetDownloadStream(fs);
                    client.DownloadFile();

                    return true;
                }
            });

            client.SetDownloadStream(null);

            return success;
        }

        /// <summary>
        /// Falls back to the id stored with the checkout when RemoteFileInfo has none, then runs
        /// SetupRemoteId again so that the client and the shared id objects follow the new id.
        /// </summary>
        private void EnsureFileIdIsSet()
        {
            if (string.IsNullOrEmpty(RemoteFileInfo.ServerFileId) &&
                !string.IsNullOrEmpty((CheckoutInfo.ServerFileId)))
            {
                Log.Info("Server file id was empty, however we found the id in checkout info");
                RemoteFileInfo.ServerFileId = CheckoutInfo.ServerFileId;
                SetupRemoteId();
            }
        }

        /// <summary>
        /// Uploads a local file either as a new item under its parent or as new content for an
        /// existing item. Each upload uses a resumable session that starts at byte 0. If the upload
        /// fails while a session is open, the session is aborted so the next attempt starts over.
        /// </summary>
        public override bool OnFileUpload(string localFileSpec)
        {
            bool success = false;

            try
            {
                // client.Resources is rebuilt to hold only this file's id, parent id and name.
                client.Resources.Clear();

                SetupRemoteId();

                Log.Info($"Uploading file {RemoteFileInfo.FileSpec} Lock: {CheckoutInfo.Token} id: {CheckoutInfo.ServerFileId}");

                EnsureFileIdIsSet();

                OneDriveResource resource = new OneDriveResource();
                resource.Id = oneDriveServerId.ServerFileId;
                resource.ParentId = oneDriveServerParentId.ServerFileId;
                resource.Name = Utility.GetFileName(RemoteFileInfo.FileSpec);
                client.Resources.Add(resource);

                Log.Info(string.Format("For upload Id='{0}' ParentId='{1}' Name='{2}'",
                    resource.Id, resource.ParentId, resource.Name));

                // The client-side times carry the local modified and created times along with the
                // content.
                client.Config(string.Format("ClientModifiedTime={0}", Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime)));
                client.Config(string.Format("ClientCreatedTime={0}", Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime)));

                Log.Info(string.Format("Uploading file '{0}' id={1} Modified={2} Created={3}",
                    resource.Name,
                    resource.Id,
                    RemoteFileInfo.LastModifiedTimeLocal,
                    RemoteFileInfo.CreationTimeLocal));

                //Always start at byte 0
                client.StartByte = 0;
                client.ResumeURL = null;
                client.UseResumableUpload = true; //True in this case because all uploads will be created through WebDrive(It's connected to a seekable stream)

                success = IssueCommand("FileUpload", () =>
                {
                    using (FileStream fs = OpenFileStream(localFileSpec))
                    {
                        client.ResourceData = string.Empty;
                        client.SetUploadStream(fs);

                        try
                        {
                            // No id means a new file: it is uploaded into the parent folder, and
                            // the returned id gets the parent's drive and subsite. For example, a
                            // parent on drive d1 gives a new id on drive d1.
                            if (string.IsNullOrEmpty(resource.Id))
                            {
                                client.RemoteId = resource.ParentId;
                                oneDriveServerId.ServerFileId = client.UploadFile(resource.Name);

                                //OneDrive Business doesn't return the proper remote id..It doesn't include the drive
                                //in the remoteid.  We tested this by upgrading the dll to a special build and testing this.
                                //Since Microsoft changed the data output we are bound.  This allows us to work around this issue.
                                oneDriveServerId.Drive = oneDriveServerParentId.Drive;
                                oneDriveServerId.SubSiteId = oneDriveServerParentId.SubSiteId;
                                oneDriveServerId.SubSiteName = oneDriveServerParentId.SubSiteName;
                                RemoteFileInfo.ServerFileId = oneDriveServerId.BuildId();
                            }
                            else
                            {
                                // An existing item has its info fetched and its content updated,
                                // and OnFileSetInfo then writes the local times again.
                                client.GetResourceInfo();
                                client.UpdateResource();
                                OnFileSetInfo();
                            }
                        }
                        catch (ZenleRixOnedriveException ex)
                        {
                            Log.Info($"Upload failed for '{RemoteFileInfo.FileSpec}' ResumeURL='{client.ResumeURL}' StartByte={client.StartByte}");

                            throw ex;
                        }

                        return true;
                    }
                });

                Log.Info($"After upload ResumeURL={client.ResumeURL} StartByte={client.StartByte}");
                // A failure after the session began leaves a ResumeURL. Aborting that session and
                // resetting StartByte and ResumeURL keeps the next upload from resuming a broken
                // session.
                if (!success && !string.IsNullOrEmpty(client.ResumeURL))
                {
                    //Cancel the session so we can re-upload
                    IssueCommand("AbortUpload", () =>
                    {
                        Log.Info($"Aborting upload session '{client.ResumeURL}' for '{RemoteFileInfo.FileSpec}'");
                        client.AbortUpload();
                        return true;
                    });

                    client.StartByte = 0;
                    client.ResumeURL = null;
                    client.UseResumableUpload = false;
                }
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileUpload Code: " + ex.Code + " Message: " + ex.Message);
            }
            finally
            {
                // The upload stream is detached in every case, even when an exception escapes.
                client.SetUploadStream(null);
            }

            return success;
        }

        /// <summary>
        /// Asks the delta endpoint for its current position and stores the token from the
        /// deltaLink, so later queries report only changes made from now on. The source is copied
        /// to a local because a lambda cannot capture a ref parameter.
        /// </summary>
        private bool GetCurrentChangeToken(ref ChangeSource changeSource)
        {
            ChangeSource source = changeSource;

            return IssueCommand("GetCurrentChangeToken", () =>
            {
                string queryLink = "/me/drive/root/delta?token=latest";

                // Shared and SharePoint sources are queried on their own drive; any other source
                // uses the signed-in user's drive.
                if (source.Type == ChangeSourceType.ctSharedWithMe ||
                    source.Type == ChangeSourceType.ctSharePointOnline)
                {
                    queryLink = "/drives/" + source.DriveId + "/root/delta?token=latest";
                }

                Log.Info("Getting current change token for '" + queryLink + "'");
                client.SendCustomRequest("GET", queryLink, string.Empty);
                client.Config(@"XPath=/json/@odata.deltaLink");
                string link = client.Config(@"XText");

                // The token is everything after "?token=" (7 characters) in the delta link; if the
                // marker is missing the command fails and no token is stored.
                int index = link.IndexOf("?token=");

                if (index == -1)
                {
                    return false;
                }

                // For example, a link ending in '?token=abc' stores 'abc'.
                string token = link.Substring(index + 7);
                source.ChangeToken = token;

                Log.Info("Change token is '" + token + "'");

                return true;
            });
        }

        /// <summary>
        /// Reads a link field from the last JSON response and returns the text after 'token=', with
        /// single quotes trimmed from both ends; for example, token='abc' gives abc. Returns false
        /// when the field is missing or has no token, and then leaves token unchanged.
        /// </summary>
        private bool GetLinkToken(string link, ref string token)
        {
            bool success = false;

            try
            {
                client.Config(@"XPath=/json/" + link);
                string nextString = client.Config(@"XText");
                int index = nextString.IndexOf("token=");

                if (index != -1)
                {
                    token = nextString.Substring(index + 6);
                    token = token.TrimStart('\'');
                    token = token.TrimEnd('\'');

                    success = true;
                }
            }
            catch (Exception)
            {
                //Fields might be missing
            }

            return success;
        }

        /// <summary>
        /// Reads one field of the item at index under the current node, then moves back up, and
        /// returns an empty string when the field is missing. It climbs one level more than the
        /// number of slashes in settingPath: '/id' climbs '../..' and
        /// '/fileSystemInfo/lastModifiedDateTime' climbs '../../..', matching the levels it went
        /// down.
        /// </summary>
        private string GetSafeXPath(int index, string settingPath)
        {
            string returnValue = string.Empty;

            try
            {
                client.Config("XPath=[" + index.ToString() + "]" + settingPath);
                returnValue = client.Config("XText");

                int count = Utility.CharCount(settingPath, '/');
                string xpath = "XPath=..";

                for (int i = 0; i < count; i++)
                {
                    xpath += "/..";
                }

                client.Config(xpath);
            }
            catch (Exception)
            {
                Log.Debug("Path: " + settingPath + " Value: MISSING");
            }

            return returnValue;
        }

        /// <summary>
        /// Collects the changes of one source into Changes by following the delta feed page by page
        /// from the source's token, and a missing token is first replaced by the current one. If
        /// the whole command fails, the token is cleared so that the next round starts from the
        /// current position.
        /// </summary>
        private void ChangesForSource(ChangeSource changeSource)
        {
            OneDriveServerId serverId = new OneDriveServerId(null, false);
            ChangeSource source = changeSource;

            serverId.Drive = changeSource.DriveId;
            serverId.SubSiteId = changeSource.SiteId;

            if (string.IsNullOrEmpty(source.ChangeToken))
            {
                GetCurrentChangeToken(ref source);
            }

            if (!IssueCommand("ChangeForSource", () =>
            {
                string token = source.ChangeToken;
                bool moreChanges = false;

                // Each page is fetched with the token from the previous page's nextLink. The loop
                // ends on a page that has only a deltaLink, and that token is kept for the next
                // call.
                do
                {
                    string queryLink = "/me/drive/root/delta?token=" + token;

                    if (source.Type == ChangeSourceType.ctSharedWithMe ||
                        source.Type == ChangeSourceType.ctSharePointOnline)
                    {
                        queryLink = "/drives/" + source.DriveId + "/root/delta?token=" + token;
                    }

                    Log.Verbose("Query changes: '" + queryLink + "'");

                    try
                    {
                        client.SendCustomRequest("GET", queryLink, string.Empty);
                    }
                    catch (ZenleRixOnedriveException ex)
                    {
                        Log.Info($"Exception: ChangesForSource Code: '{ex.Code}' Message: '{ex.Message}'");

                        // An error asking for a resync replaces the token with the current one
                        // instead of failing; any other error ends the command.
                        if (ex.Message.Contains("resync"))
                        {
                            source.ChangeToken = string.Empty;
                            Log.Info("Resync is required, getting current change token");
                            GetCurrentChangeToken(ref source);
                        }
                        else
                        {
                            throw ex;
                        }
                    }

                    int childCount = 0;

                    // A response without a value array counts as zero changes.
                    try
                    {
                        client.Config(@"XPath=/json/value");
                        childCount = int.Parse(client.Config("XChildCount"));
                    }
                    catch (Exception)
                    {
                        //Emtpy list
                    }

                    for (int index = 1; index <= childCount; index++)
                    {
                        ConnectorChange change = new ConnectorChange();

                        // The drive is set again for each item because building the parent id
                        // below clears or replaces it.
                        serverId.Drive = changeSource.DriveId;
                        serverId.SubSiteName = changeSource.SiteName;
                        serverId.ServerFileId = this.GetSafeXPath(index, @"/id");
                        change.Id = serverId.BuildId();

                        change.FileSpec = GetSafeXPath(index, @"/name");

                        // The server's modified time is replaced by the file-system modified time
                        // when that value is present.
                        string lastModifiedTime = this.GetSafeXPath(index, @"/lastModifiedDateTime");
                        change.TimeOfChange = Utility.ParseTimeISO8601(lastModifiedTime);

                        string clientModifiedTime = this.GetSafeXPath(index, @"/fileSystemInfo/lastModifiedDateTime");

                        if (!string.IsNullOrEmpty(clientModifiedTime))
                        {
                            change.TimeOfChange = Utility.ParseTimeISO8601(clientModifiedTime);
                        }

                        // -1 marks an unknown length, used when the size is missing or cannot be
                        // parsed.
                        change.FileLength = -1;

                        string length = GetSafeXPath(index, @"/size");
                        long newLength;

                        if (!string.IsNullOrEmpty(length) && long.TryParse(length, out newLength))
                        {
                            change.FileLength = newLength;
                        }

                        // The parent id includes a drive only for sources tied to a drive, and it
                        // then uses the parent's actual driveId.
                        serverId.ServerFileId = this.GetSafeXPath(index, @"/parentReference/id");
                        change.ParentDriveId = this.GetSafeXPath(index, @"/parentReference/driveId");//always use actual drive id

                        serverId.Drive = null;

                        if (!string.IsNullOrEmpty(source.DriveId))
                        {
                            serverId.Drive = change.ParentDriveId;
                        }

                        change.ParentId = serverId.BuildId();

                        // The item is marked removed when a deleted node exists; for other items
                        // the read throws and Removed is left unset.
                        try
                        {
                            client.Config("XPath=[" + index.ToString() + "]/deleted");
                            client.Config("XPath=../..");
                            change.Removed = true;
                        }
                        catch (Exception)
                        {
                            //Changed field will be missing if this item wasn't removed
                        }

                        //Clear the server ids if the root folder change is the actual root folder, this prevents an empty server
                        //file id when the share context could be taking over i.e. https://graph.microsoft.com/drives/id/root
                        if (this.IsRootFolderId(change.Id))
                        {
                            Log.Verbose($"change id '{change.Id}' is root folder, empty it out");
                            change.Id = string.Empty;
                        }

                        if (this.IsRootFolderId(change.ParentId))
                        {
                            Log.Verbose($"parent id '{change.ParentId}' is root folder, empty it out");
                            change.ParentId = string.Empty;
                        }

                        Log.Info($"Server detected change File='{change.FileSpec}' " +
                            $"Time='{change.TimeOfChange.ToLocalTime()}' " +
                            $"Length: {change.FileLength} " +
                            $"LastMod='{lastModifiedTime}' " +
                            $"ClientMod='{clientModifiedTime}' " +
                            $"id='{change.Id}' " +
                            $"parent-id='{change.ParentId}' " +
                            $"removed={change.Removed}");

                        Changes.Add(change);
                    }

                    if (this.GetLinkToken("@odata.nextLink", ref token))
                    {
                        moreChanges = true;
                    }
                    else
                    {
                        // Without a nextLink, the deltaLink token becomes the saved position; if
                        // that link is missing too, token keeps the value from the last page.
                        this.GetLinkToken("@odata.deltaLink", ref token);
                        moreChanges = false;
                    }
                }
                while (moreChanges);

                // The final token is stored on the source for the next ListChanges round.
                source.ChangeToken = token;

                Log.Verbose("Next change token '" + source.ChangeToken + "'");

                return true;
            }))
            {
                Log.Info("Failed to get changes from server, resetting change token");
                source.ChangeToken = string.Empty;
            }
        }

        /// <summary>
        /// Tells whether a composite id points at the user's root, either through the stored
        /// RootFolderId or through the 'root' alias.
        /// </summary>
        public bool IsRootFolderId(string id)
        {
            OneDriveServerId serverId = new OneDriveServerId(id, false);

            if (serverId.ServerFileId == RootFolderId ||
                serverId.ServerFileId == "root")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always checks the user's own drive. Business and SharePoint connectors also check each
        /// shared-with-me drive and each SharePoint drive in ChangeInfo. Returns true even when a
        /// source fails, because a failure only resets that source's token.
        /// </summary>
        public override bool ListChanges()
        {
            base.ListChanges();

            Log.Verbose("check changes for user");
            this.ChangesForSource(ChangeInfo.User);

            if (siteParams.IsConnectorSharePointOnline || siteParams.IsConnectorOneDriveBusiness)
            {
                if (ChangeInfo.SharedWithMe != null)
                {
                    foreach (var shared in ChangeInfo.SharedWithMe)
                    {
                        Log.Verbose("check changes for shared with me " + shared.DriveId);
                        this.ChangesForSource(shared);
                    }
                }

                if (ChangeInfo.SharePointDrives != null)
                {
                    foreach (var drive in ChangeInfo.SharePointDrives)
                    {
                        Log.Verbose("check changes for SPO " + drive.DriveId);
                        this.ChangesForSource(drive);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Copies one resource into RemoteFileInfo. The file id is wrapped with the current drive
        /// by BuildFileId, while the parent id is stored as returned.
        /// </summary>
        private void ResourceToRemoteFileInfo(OneDriveResource resource)
        {
            FileAttributes attrib = FileAttributes.None;

            RemoteFileInfo.ServerParentFileId = resource.ParentId;
            RemoteFileInfo.FileSpec = resource.Name;
            RemoteFileInfo.FileLength = resource.Size;

            if (resource.Type == OneDriveResourceTypes.rtFolder)
            {
                attrib |= FileAttributes.Directory;
            }

            RemoteFileInfo.FileAttributes = attrib;
            RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ModifiedTime);
            RemoteFileInfo.CreationTime = Utility.ParseTimeISO8601(resource.CreatedTime);
            RemoteFileInfo.LastAccessTime = Utility.GetCurrentTime();
            RemoteFileInfo.ServerFileId = BuildFileId(resource.Id);
        }

        /// <summary>
        /// Fills RemoteFileInfo from the first resource returned for the current item. An empty
        /// result leaves RemoteFileInfo as it was and still reports success.
        /// </summary>
        public override bool OnFileGetInfo()
        {
            bool success = false;

            try
            {
                _listMode = ListMode.FileInfo;

                success = IssueCommand("FileGetInfo", () =>
                {
                    // SetupRemoteId runs inside the command, with its folder flag taken from
                    // IsFolder for the current item.
                    this.SetupRemoteId(this.IsFolder());
                    client.GetResourceInfo();

                    if (client.Resources.Count > 0)
                    {
                        this.ResourceToRemoteFileInfo(client.Resources[0]);
                    }

                    return true;
                });
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileGetInfo Code:" + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Fetches the current item and leaves client.Resources with one new entry that holds only
        /// its id, parent id and name; rename and update then change or keep these fields.
        /// SetupRemoteId runs again after the fetch so that RemoteId and Drive match
        /// RemoteFileInfo.
        /// </summary>
        private void GetResourceInfo()
        {
            client.GetResourceInfo();
            SetupRemoteId();

            OneDriveResource resource = new OneDriveResource();
            OneDriveResource tempResource = client.Resources[0];
            resource.Id = tempResource.Id;
            resource.ParentId = tempResource.ParentId;
            resource.Name = tempResource.Name;

            client.Resources.Clear();
            client.Resources.Add(resource);
        }

        /// <summary>
        /// Writes RemoteFileInfo's modified and created times to the item as client-side times,
        /// with no local file, stream or resource data attached to the update.
        /// </summary>
        public override bool OnFileSetInfo()
        {
            bool success = false;

            try
            {
                Log.Info($"Setting file information for '{RemoteFileInfo.FileSpec}' Modified: {RemoteFileInfo.LastModifiedTimeLocal}");

                client.LocalFile = null;
                client.SetUploadStream(null);

                SetupRemoteId();

                success = IssueCommand("FileSetInfo", () =>
                {
                    GetResourceInfo();

                    client.Config(string.Format("ClientModifiedTime={0}", Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime)));
                    client.Config(string.Format("ClientCreatedTime={0}", Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime)));
                    client.LocalFile = null;
                    client.ResourceData = string.Empty;
                    client.SetUploadStream(null);
                    client.UpdateResource();

                    return true;
                });
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileSetInfo Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Records the copy result for OnFileRename and clears CopyToDrive so that later copies
        /// stay on the current drive. On an error, the raw request and response are logged.
        /// </summary>
        public void CopyResourceCompleted(object sender, OnedriveAsyncCompletedEventArgs e)
        {
            client.Config("CopyToDrive=");
            _renameErrorCode = e.ErrorCode;

            if (e.ErrorCode != 0)
            {
                Log.Error(string.Format("CopyResource failed, code='{0}' description='{1}' error='{2}'",
                    e.ErrorCode, e.Description, e.ToString()));

                string rawRequest = client.Config("RawRequest");
                Log.Info("request:" + rawRequest);

                string rawResponse = client.Config("RawResponse");
                Log.Info("response:" + rawResponse);
            }
        }

        /// <summary>
        /// Renames or moves the current item to DestinationFileSpec under DestinationFolderId. A
        /// SharePoint move to a folder on another drive is done as a copy, a poll and then a delete
        /// of the original. Every other case is a single update of the name and the parent.
        /// </summary>
        public override bool OnFileRename()
        {
            bool success = false;

            try
            {
                client.LocalFile = null;
                SetupRemoteId();

                //Get resource data before updating the resource
                if (!IssueCommand("FileRename GetResourceInfo", () =>
                {
                    GetResourceInfo();
                    return true;
                }))
                {
                    return false;
                }

                if (client.Resources.Count == 0)
                {
                    Log.Error(string.Format("Unable to get resource information during file rename, ie='{0}'", client.RemoteId));
                    return false;
                }

                string sourceName = Utility.GetFileName(RemoteFileInfo.FileSpec);
                string destName = Utility.GetFileName(DestinationFileSpec);
                SetupRemoteId();

                bool usedCopyResource = false;

                // Only a SharePoint move to a different parent on a different drive takes the copy
                // path; moves within one drive fall through to UpdateResource.
                if (siteParams.IsConnectorSharePointOnline &&
                    RemoteFileInfo.ServerParentFileId != DestinationFolderId)
                {
                    OneDriveServerId destFolder = new OneDriveServerId(DestinationFolderId, true);

                    if (destFolder.Drive != oneDriveServerId.Drive)
                    {
                        Log.Info($"Moving to a different folder from '{RemoteFileInfo.ServerParentFileId}' to '{DestinationFolderId}'");

                        success = IssueCommand("FileRename", () =>
                        {
                            client.RemoteId = oneDriveServerId.ServerFileId;
                            Log.Info("Renaming across drives will copy from source folder to destination and then delete source");
                            Log.Info(string.Format("Renaming across drive, source drive {0} id {1} to drive {2} id {3}",
                                client.Drive, client.RemoteId, destFolder.Drive, destFolder.ServerFileId));

                            usedCopyResource = true;
                            client.Config(string.Format("CopyToDrive={0}", destFolder.Drive));

                            string destFolderId = destFolder.ServerFileId;

                            client.CopyResource(destFolderId, destName);

                            bool copyComplete = false;

                            // Polls until the server reports 'completed' or 'failed'; a failed
                            // poll request ends the rename with false.
                            while (!copyComplete)
                            {
                                if (!IssueCommand("PollCopyStatus", () =>
                                {
                                    client.PollCopyStatus();
                                    return true;
                                }))
                                {
                                    Log.Error("During rename poll copy status failed");
                                    return false;
                                }

                                if (client.CopyStatus == "completed")
                                {
                                    copyComplete = true;
                                }
                                else if (client.CopyStatus == "failed")
                                {
                                    Log.Error("During rename copy operation failed");
                                    return false;
                                }
                            }

                            client.Config("CopyToDrive=");

                            // CopyResourceCompleted has stored a non-zero code if the copy failed.
                            if (_renameErrorCode != 0)
                            {
                                return false;
                            }

                            // The copy's new id on the destination drive becomes the item's id.
                            oneDriveServerId.ServerFileId = client.CopiedResourceId;
                            oneDriveServerId.Drive = destFolder.Drive;
                            RemoteFileInfo.ServerFileId = oneDriveServerId.BuildId();

                            //Delete the original
                            if (!IssueCommand("Delete original file after Copy", () =>
                            {
                                client.DeleteResource();
                                return true;
                            }))
                            {
                                Log.Error("Unable to delete original file after rename/copy");
                            }
                            return true;
                        });

                        if (!success)
                        {
                            return false;
                        }
                    }
                }

                if (!usedCopyResource)
                {
                    // Within one drive, the single resource from GetResourceInfo gets the new name
                    // and parent, and UpdateResource sends both in one request. For example,
                    // moving a.txt to b.txt in another folder changes both fields at once.
                    client.Resources[0].Name = destName;
                    client.RemoteId = oneDriveServerId.ServerFileId;

                    OneDriveServerId destFolder = new OneDriveServerId(DestinationFolderId, true);

                    client.Resources[0].ParentId = destFolder.ServerFileId;
                    Log.Info($"UpdateResource name='{destName}' RemoteId='{client.RemoteId}' ParentId='{destFolder.ServerFileId}'");

                    client.LocalFile = null;
                    client.SetUploadStream(null);
                    client.ResourceData = string.Empty;

                    success = IssueCommand("Rename UpdateResource", () =>
                    {
                        client.UpdateResource();
                        return true;
                    });
                }
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileRename Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Deletes the item that SetupRemoteId addresses.
        /// </summary>
        public override bool OnFileDelete()
        {
            bool success = false;

            try
            {
                SetupRemoteId();

                success = IssueCommand("FileDelete", () =>
                {
                    client.DeleteResource();
                    return true;
                });
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileDelete Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Creates a folder, named after the last part of RemoteFileInfo.FileSpec, inside its
        /// parent. The new id takes the parent's drive and subsite, as new uploads do.
        /// </summary>
        public override bool OnDirectoryCreate()
        {
            bool success = false;

            try
            {
                success = IssueCommand("DirectoryCreate", () =>
                {
                    SetupRemoteId();
                    client.RemoteId = oneDriveServerParentId.ServerFileId;
                    oneDriveServerId.ServerFileId = client.CreateFolder(Utility.GetFileName(RemoteFileInfo.FileSpec));
                    oneDriveServerId.Drive = oneDriveServerParentId.Drive;
                    oneDriveServerId.SubSiteId = oneDriveServerParentId.SubSiteId;
                    oneDriveServerId.SubSiteName = oneDriveServerParentId.SubSiteName;
                    RemoteFileInfo.ServerFileId = oneDriveServerId.BuildId();
                    return true;
                });
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: MakeDirectory Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Looks up one site from its URL and stores it as the only entry in SubSites. The host and
        /// path form the lookup key: host h with path /sites/team gives sites/h:/sites/team. url
        /// must be absolute, or new Uri throws. The request is sent outside IssueCommand, so its
        /// exceptions reach the caller, while parse errors are only logged and the method still
        /// returns true.
        /// </summary>
        public bool SiteLookup(string? url)
        {
            Uri site = new Uri(url);

            //https://docs.microsoft.com/en-us/graph/api/site-getbypath?view=graph-rest-1.0&tabs=http
            string siteLookup = "https://graph.microsoft.com/v1.0/sites/" + site.Host + ":" + site.AbsolutePath;

            client.SendCustomRequest("GET", siteLookup, string.Empty);

            this.SubSites = new List<SubSiteInfo>();
            this.SiteListRawResponse = client.ResourceData;

            try
            {
                string name = string.Empty;
                string webUrl = string.Empty;
                string siteId = string.Empty;

                client.Config(@"XPath=/json/id");
                siteId = client.Config(@"XText");
                client.Config(@"XPath=/json/displayName");
                name = client.Config(@"XText");
                client.Config(@"XPath=/json/webUrl");
                webUrl = client.Config(@"XText");

                SubSiteInfo siteInfo = new SubSiteInfo();
                siteInfo.SiteName = name;
                siteInfo.Id = siteId;
                SubSites.Add(siteInfo);
            }
            catch (Exception ex)
            {
                Log.Info("Error parsing site url " + ex.Message);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Searches all sites and keeps the root site in SubSites, adding the other sites when
        /// includeSubSites is set. Hub, community, search, compliance and content-type sites are
        /// skipped by their URL. Parse failures are logged and the method returns true with a
        /// partial or empty list.
        /// </summary>
        public bool ListSites(bool includeSubSites)
        {
            //https://docs.microsoft.com/en-us/graph/api/site-list-subsites?view=graph-rest-1.0&tabs=http
            string siteList = "sites?search=*";

            client.SendCustomRequest("GET", siteList, string.Empty);

            this.SubSites = new List<SubSiteInfo>();
            this.SiteListRawResponse = client.ResourceData;

            try
            {
                client.Config(@"XPath=/json/value");
            }
            catch (Exception ex)
            {
                Log.Info("Error parsing site list on initial json value " + ex.Message);
                return true;
            }

            string cCount = string.Empty;

            try
            {
                cCount = client.Config("XChildCount");
            }
            catch (Exception ex)
            {
                Log.Info("Error parsing xchildcount " + ex.Message);
                return true;
            }           

            var childCount = int.Parse(cCount);

            for (int siteIndex = 1; siteIndex <= childCount; siteIndex++)
            {
                string name = string.Empty;
                string webUrl = string.Empty;
                string siteId = string.Empty;

                try
                {
                    client.Config($"XPath=[{siteIndex}]/displayName");
                    name = client.Config(@"XText");
                    client.Config("XPath=../..");
                    client.Config($"XPath=[{siteIndex}]/id");
                    siteId = client.Config(@"XText");
                    client.Config("XPath=../..");
                    client.Config($"XPath=[{siteIndex}]/webUrl");
                    webUrl = client.Config(@"XText");
                    client.Config("XPath=../..");
                }
                catch (Exception ex)
                {
                    Log.Info("Exception parsing sitelist " + ex.Message);
                    continue;
                }

                //Site Home
                if (webUrl.Contains("/portals/hub") || webUrl.Contains("/portals/Community") ||
                    webUrl.EndsWith("/search") ||webUrl.EndsWith("/sites/CompliancePolityCenter") ||
                    webUrl.EndsWith("/sites/contentTypeHub"))
                {
                    continue;
                }

                // A site counts as root when its entry has a root node; for other sites the read
                // throws and isRoot stays false.
                bool isRoot = false;

                try
                {
                    client.Config($"XPath=[{siteIndex}]/root");
                    client.Config("XPath=../..");
                    isRoot = true;
                }
                catch (Exception)
                {
                    //Expected to fail for non-root sites
                }

                if (isRoot || includeSubSites)
                {
                    SubSiteInfo siteInfo = new SubSiteInfo();
                    siteInfo.SiteName = name;
                    siteInfo.Id = siteId;
                    SubSites.Add(siteInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the relative path for a checkout or checkin on the current item. Drive d1 and
        /// item i1 give drives/d1/items/i1/checkout; with no drive the path is
        /// me/drive/items/i1/checkout.
        /// </summary>
        private string GetUrlForCheckOut(string command)
        {
            string url;

            if (!string.IsNullOrEmpty(client.Drive))
            {
                url = $"drives/{client.Drive}/items/{client.RemoteId}/{command}";
            }
            else
            {
                url = "me/drive/items/" + client.RemoteId + "/" + command;
            }

            return url;
        }

        /// <summary>
        /// Checks the current item out on the server. HTTP 500 or 409 is treated as already locked
        /// and returns false; other errors are passed on to IssueCommand.
        /// </summary>
        public override bool OnFileCheckOut()
        {
            base.OnFileCheckOut();

            SetupRemoteId();
            EnsureFileIdIsSet();

            return IssueCommand("CheckOut", () =>
            {
                string checkOut = GetUrlForCheckOut("checkout");

                try
                {
                    client.SendCustomRequest("POST", checkOut, "{}");
                }
                catch (ZenleRixOnedriveException)
                {
                    string httpStatus = GetHttpErrorCode(client.Config("StatusLine"));

                    if (httpStatus == "500" || httpStatus == "409")
                    {
                        Log.Info($"File '{RemoteFileInfo.FileSpec}' is already locked, status='{httpStatus}'");
                        return false;
                    }

                    throw;
                }

                Log.Info("Checked out file " + RemoteFileInfo.FileSpec);

                //SharePoint doesn't return check out info,
                //so a token and owner are made up locally
                CheckoutInfo.Token = Utility.GuidCreate();
                CheckoutInfo.Owner = Environment.UserName;

                return true;
            });
        }

        /// <summary>
        /// Fetches the file info and sets LockedByMe when the lock owner contains the configured
        /// lock owner name, ignoring case; for example, owner 'DOMAIN\User1' matches 'user1'. An
        /// empty owner leaves LockedByMe unchanged.
        /// </summary>
        public override bool OnFileCheckOutInfo()
        {
            bool returnValue = false;

            base.OnFileCheckOutInfo();

            if (FileGetInfo())
            {
                returnValue = true;
                string username = this.siteParams.GetLockOwner().ToLower();
                string? lockName = CheckoutInfo.Owner;

                if (!string.IsNullOrEmpty(lockName))
                {
                    lockName = lockName.ToLower();
                    CheckoutInfo.LockedByMe = lockName.Contains(username);
                }

                Log.Info($"Lock Info: {CheckoutInfo.Owner} Token: {CheckoutInfo.Token} Locked By Me: {CheckoutInfo.LockedByMe}");
            }

            return returnValue;
        }

        /// <summary>
        /// Checks the current item back in by sending an empty JSON body.
        /// </summary>
        public override bool OnFileCheckIn()
        {
            base.OnFileCheckIn();

            SetupRemoteId();

            return IssueCommand("CheckIn", () =>
            {
                string checkIn = GetUrlForCheckOut("checkin");
                client.SendCustomRequest("POST", checkIn, "{}");

                Log.Info("Checked in file " + RemoteFileInfo.FileSpec);

                return true;
            });
        }

        /// <summary>
        /// Passes a raw configuration setting straight to the client.
        /// </summary>
        public override void OnSetConfig(string command)
        {
            client.Config(command);
        }

        public override bool OnGetQuota()
        {
            return GetAccountInfo();
        }

        /// <summary>
        /// Reads the drive totals and sets TotalSpace and FreeSpace. Fails when the total is not
        /// positive or the drive is full: a total of 1000 with 400 used gives 600 free, while 1000
        /// used gives 0 and a failure.
        /// </summary>
        public bool GetAccountInfo()
        {
            bool success = false;

            try
            {
                success = IssueCommand("GetDriveInfo for Quota", () =>
                {
                    client.GetDriveInfo();
                    var driveInfo = client.Drives[0];
                    Log.Info($"Drive stats TotalSpace={driveInfo.TotalSpace} UsedSpace={driveInfo.UsedSpace}");

                    if (driveInfo.TotalSpace <= 0)
                    {
                        return false;
                    }

                    long free = driveInfo.TotalSpace - driveInfo.UsedSpace;

                    if (free <= 0)
                    {
                        return false;
                    }

                    TotalSpace = driveInfo.TotalSpace;
                    FreeSpace = free;
                    Log.Info("GetAccountInfo DriveInfo id=" + driveInfo.Id);

                    return true;
                });
            }
            catch (ZenleRixException ex)
            {
                Log.Error("Exception: AccountInfo Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        #endregion

        #endregion

        #region "Nested items"
        /// <summary>
        /// Holds a site list together with the raw response it was read from.
        /// </summary>
        public class SiteListResponse
        {
            public List<SubSiteInfo> Sites { get; set; }
            public string RawResponse { get; set; }

            public SiteListResponse()
            {
            }
        }

        /// <summary>
        /// A site's display name and id as read from Graph; ListDrives and ListSubSites pass Id
        /// through ConnectorUtils.GetOneDriveSiteId before using it in request paths.
        /// </summary>
        public class SubSiteInfo
        {
            public string SiteName { get; set; }
            public string Id { get; set; }

            public SubSiteInfo()
            {
            }
        }

        #endregion
    }
}
