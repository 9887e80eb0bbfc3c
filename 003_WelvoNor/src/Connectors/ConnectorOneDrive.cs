/*
 * Connects the app's generic Connector operations to personal OneDrive, OneDrive for Business and
 * SharePoint Online through the ZenleRix Onedrive and Oauth components. OnOneTimeInitialize builds
 * and wires both components, and Connect authenticates with a refresh token and reads the root
 * ids. Before each file operation issues its request through IssueCommand, SetupRemoteId turns the
 * composite ids kept in RemoteFileInfo into the component's Drive and RemoteId. Listings and
 * change queries work the other way, building composite ids from item ids, drive ids and sub-site
 * data. The two shared OneDriveServerId fields, the list mode, the throttle window and the
 * component's XPath cursor carry state from one call to the next, so call order matters.
 */
using nsoftware.ZenleRix;
using System;
using System.IO;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Net;
using WelvoNor;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Security.Cryptography;
using WelvoNor.Properties;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// Network-drive connector over the ZenleRix Onedrive component. It serves personal
    /// OneDrive, OneDrive for Business and SharePoint Online. Remote items are addressed by
    /// OneDriveServerId strings that carry a drive id, an item id and, for sites, the sub-site, so
    /// one connector can work across several drives.
    /// </summary>
    public partial class ConnectorOneDrive : Connector
    {
       
        /// <summary>
        /// Container that owns the Oauth and Onedrive components created in OnOneTimeInitialize.
        /// </summary>
        private IContainer components = null;
        private nsoftware.ZenleRix.Oauth oauth;
        private Onedrive client;

        /// <summary>
        /// Selects what MyDirList does with each listed resource. Directory feeds the directory
        /// listing, FileInfo copies the entry into RemoteFileInfo, and Search only assigns an id
        /// when the name matches _searchForFile.
        /// </summary>
        private enum ListMode
        {
            Directory = 0,
            FileInfo = 1,
            Search = 2
        }

        ListMode _listMode = ListMode.Directory;

        /// <summary>
        /// Name compared case-insensitively in Search mode; only a matching entry gets a
        /// ServerFileId.
        /// </summary>
        private string _searchForFile = string.Empty;
        

        private const string ONEDRIVE_AUTHORIZATION_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        private const string ONEDRIVE_TOKEN_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/token";

        // GCC High URLS
        private const string ONEDRIVE_AUTHORIZATION_URL_GOVCLOUD = "https://login.microsoftonline.us/common/oauth2/v2.0/authorize";
        private const string ONEDRIVE_TOKEN_URL_GOVCLOUD = "https://login.microsoftonline.us/common/oauth2/v2.0/token";

        /// <summary>
        /// Older authorization and token endpoints, used with their own client id when
        /// siteParams.GraphAuthV1 is set; the gov-cloud choice doesn't apply on that path.
        /// </summary>
        private const string ONEDRIVE_AUTHORIZATION_URL_V1 = "https://login.microsoftonline.com/common/oauth2/authorize";
        private const string ONEDRIVE_TOKEN_URL_V1 = "https://login.microsoftonline.com/common/oauth2/token";

        /// <summary>
        /// Registered application client id
        /// </summary>
        private const string ONEDRIVE_CLIENT_ID = "YOUR_ONEDRIVE_CLIENT_ID";

        private const string ONEDRIVE_CLIENT_ID_V1 = "YOUR_ONEDRIVE_CLIENT_ID_V1";


        /// <summary>
        /// Filled by ListSubSites, SiteLookup and ListSites; each of these calls replaces the whole
        /// list.
        /// </summary>
        public List<SubSiteInfo> SubSites { get; set; }

        /// <summary>
        /// Raw response body of the last SiteLookup or ListSites request.
        /// </summary>
        public string SiteListRawResponse { get; set; }

        /// <summary>
        /// Default Site Name to use with getroot api
        /// </summary>
        public string DefaultSiteName { get; set; }

        /// <summary>
        /// Default Site Id
        /// </summary>
        public string DefaultSiteId { get; set; }

        /// <summary>
        /// Default Site Url
        /// </summary>
        public string DefaultSiteUrl { get; set; }

        /// <summary>
        /// Authorization header to be passed to client.Authorization
        /// </summary>
        public string OauthAccessToken { get; set; }
        
        /// <summary>
        /// Id for root folder for "me/drive/root"
        /// </summary>
        public string RootFolderId { get; set; }

        /// <summary>
        /// Drive id of the personal root folder, read together with RootFolderId; it stays unset
        /// for SharePoint Online because GetRootFolderId returns early there.
        /// </summary>
        public string RootDriveId { get; set; }
      

        /// <summary>
        /// Custom connection doesn't connect to a real remote directory, and doesn't try to list root 
        /// </summary>
        public bool CustomRequest { get; set; }

        /// <summary>
        /// Error code from the last CopyResourceCompleted event; OnFileRename fails a cross-drive
        /// move when it is non-zero.
        /// </summary>
        private int _renameErrorCode = 0;

        /// <summary>
        /// If a request gets a 429 SharePoint throttle error, setting this to true will cause all subsequent requests to fail until the time passes
        /// </summary>
        private bool _throttleBackOff = false;

        /// <summary>
        /// The date before which we should block all requests from this connector so as to avoid more throttling. Retry after response time
        /// </summary>
        private DateTime _throttleEndTime;

        /// <summary>
        /// Shared parsed form of the current item's id. SetupRemoteId fills it and BuildFileId
        /// overwrites its Drive and ServerFileId. Upload, folder create and rename rebuild
        /// RemoteFileInfo.ServerFileId from it, so these calls must not interleave.
        /// </summary>
        private OneDriveServerId oneDriveServerId = new OneDriveServerId(null, false);

        /// <summary>
        /// Parsed parent id from the last SetupRemoteId; supplies the folder id, and the drive and
        /// sub-site inherited by new files and folders.
        /// </summary>
        private OneDriveServerId oneDriveServerParentId = new OneDriveServerId(null, false);
        
        public ConnectorOneDrive(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : base(siteParameters, userParameters, logger,id)
        {
            // Change tracking state read by ListChanges and ChangesForSource.
            ChangeInfo = new FileChangeInfo();
        }

        /// <summary>
        /// Builds both components once. The Oauth component uses the device client profile, and the
        /// Onedrive component gets the license, logging, timeout, overwrite, event handlers, proxy
        /// and user agent. Events are wired here, so MyDirList, progress and copy completion reach
        /// this connector only after this has run.
        /// </summary>
        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();

            SupportsTransferCallback = false;
            SupportsChangeList = true;
            components = new System.ComponentModel.Container();
            oauth = new nsoftware.ZenleRix.Oauth(components)
            {
                RuntimeLicense = IPWorksRuntimeLicense,
                ClientProfile = OauthClientProfiles.cpDevice,
             
            };

            oauth.Config(GetIpworksLoggingLevel(false));         
            oauth.OnLog += new Oauth.OnLogHandler(OnOauthLogHandler);
            // The timeout is set both as the property and as the ConnectionTimeout config, here
            // and again for the Onedrive client below.
            oauth.Timeout =  siteParams.ConnectionTimeout;
            oauth.Config($"ConnectionTimeout={siteParams.ConnectionTimeout}");
            
            if (ProxyServerCloud != null)
            {
                oauth.Firewall = ProxyServerCloud;
            }

            client = new Onedrive(components);

            client.RuntimeLicense = IPWorksRuntimeLicense;

            // Component build information is logged for the main connection only, so clones don't
            // repeat it.
            if (IsMainConnection)
            {
                string buildInfo = client.Config("BuildInfo");

                Log.Info($"ipWorks: {buildInfo}");
            }

            if (siteParams.GraphGovCloud)
            {
                // Gov-cloud sites point the Graph endpoint at the US government host; Authenticate
                // picks the matching login endpoints.
                client.Config("Endpoint=https://graph.microsoft.us");
            }
            
            client.Config(GetIpworksLoggingLevel(false));            
            // Overwrite lets uploads replace an existing item of the same name.
            client.Overwrite = true;
            client.OnLog += new Onedrive.OnLogHandler(OnIPWorksLogHandler);
            client.OnTransfer += Client_OnTransfer;
            client.Timeout = siteParams.ConnectionTimeout;
            client.Config($"ConnectionTimeout={siteParams.ConnectionTimeout}");
            client.OnProgress += this.OnTransferHandler;
            // Resource-list events deliver the directory entries; MyDirList turns each one into a
            // FileInfo according to _listMode.
            client.OnResourceList += MyDirList;
            client.CopyResourceCompleted += CopyResourceCompleted;


            if (ProxyServerCloud != null)
            {
                client.Firewall = ProxyServerCloud;
            }

            string machineName = Environment.MachineName;
            string tokenValue = Utility.GetChangeToken();

            // Both components send the same user agent string, built from the machine name, the
            // change token value and the app version.
            string userAgentValue = $"UserAgent=ISV|{machineName}-BRADETO|WebDrive-{tokenValue}/{Utility.GetAppVersion()}";
            client.Config(userAgentValue);
            oauth.Config(userAgentValue);

            client.Config("TransferredRequest=on");

            return true;
        }

        /// <summary>
        /// Reconnecting only authenticates again; site and root ids read by the first Connect are
        /// kept.
        /// </summary>
        public override bool OnConnect(bool initialConnect)
        {
            return Authenticate();
        }

        /// <summary>
        /// Success needs both Initialize and Authenticate to pass, and CustomRequest connections
        /// stop there without reading site or root ids. For SharePoint Online the default site is
        /// read, and the connection stays valid even if that request fails. GetRootFolderId runs
        /// even on a failed connection, and its result doesn't change ConnectionValid.
        /// </summary>
        public override bool Connect()
        {
            this.ConnectionValid = Initialize() && Authenticate();
            if (this.CustomRequest)
            {
                return ConnectionValid;
            }

            if (this.ConnectionValid && siteParams.IsConnectorSharePointOnline)
            {
                // get the root site
                this.GetDefaultSite();                
                this.ConnectionValid = true;
            }

            GetRootFolderId();

            return this.ConnectionValid;
        }

        /// <summary>
        /// Copies the token, site ids and root folder id from a connector that is already
        /// connected, so the clone can issue requests without authenticating. It then marks itself
        /// valid without making a request.
        /// </summary>
        public override void OnCloneConnector(Connector cloneObject)
        {
            ConnectorOneDrive otherConnector = (ConnectorOneDrive)cloneObject;
            base.OnCloneConnector(cloneObject);

            this.Authorization = otherConnector.Authorization;
            this.client.Authorization = otherConnector.Authorization;
            this.DefaultSiteId = otherConnector.DefaultSiteId;
            this.DefaultSiteName = otherConnector.DefaultSiteName;
            this.RootFolderId = otherConnector.RootFolderId;
            this.ConnectionValid = true;
        }

        private void Client_OnTransfer(object sender, OnedriveTransferEventArgs e)
        {
            
        }
        
        /// <summary>
        /// Trades siteParams.RefreshToken for an authorization value through the Oauth component
        /// and stores it on the client, in Authorization and in OauthAccessToken. On an OAuth
        /// failure it sets an error message and ERROR_OAUTH_FAILED as the sub-error, then returns
        /// false.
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
                    // Gov-cloud sites use the US government login host for both authorization and
                    // token requests; other v2 sites use the public one.
                    oauth.ServerAuthURL = siteParams.GraphGovCloud ? ONEDRIVE_AUTHORIZATION_URL_GOVCLOUD : ONEDRIVE_AUTHORIZATION_URL;
                    oauth.ServerTokenURL = siteParams.GraphGovCloud ? ONEDRIVE_TOKEN_URL_GOVCLOUD : ONEDRIVE_TOKEN_URL;
                }

                oauth.RefreshToken = siteParams.RefreshToken;

                OauthAccessToken = oauth.GetAuthorization();
                
                client.Authorization = OauthAccessToken;
                
                Authorization = OauthAccessToken;
                Log.Info("Authenticated to OneDrive on connection: " + this.ConnectionId);

                success = true;

            }
            catch (ZenleRixOauthException ex)
            {
                // The message is trimmed to 256 characters before it is logged and shown.
                string exceptionMessage = Utility.LimitStringToLength(ex.Message, 256);
                string httpErrorCode = GetHttpErrorCode(oauth.Config("StatusLine"));
                this.Log.Error($"OAuth exception code {ex.Code} HTTP Status: {httpErrorCode} Message: {exceptionMessage}", ex);

                // A 400 from the token endpoint gets the dedicated SharePoint authentication
                // message; any other status shows the code and the trimmed text.
                if (httpErrorCode == "400")
                {
                    SetError(Resources.SharePointAuthenticateFailed, null);
                }
                else
                {                  
                    SetError($"Authorization failed Code: {ex.Code} Message: '{exceptionMessage}'", ex);
                }

                SubErrorCode = ERRSubError.ERROR_OAUTH_FAILED;
                
            }

            return success;
        }

        /// <summary>
        /// Reads the status code from the status line of the last Onedrive response.
        /// </summary>
        private String GetHttpStatus()
        {
            return GetHttpErrorCode(client.Config("StatusLine"));
         
        }

        /// <summary>
        /// Blanks the value of every Authorization header line in a raw request before logging,
        /// matching case-insensitively at each line start. For example, 'Authorization: Bearer abc'
        /// becomes 'Authorization: ***'. Null or empty input is returned as it is.
        /// </summary>
        private static string MaskAuthorization(string rawRequest)
        {
            if (String.IsNullOrEmpty(rawRequest))
            {
                return rawRequest;
            }
            return System.Text.RegularExpressions.Regex.Replace(rawRequest, @"(?im)^(Authorization:\s*)[^\r\n]*", "$1***");
        }

        /// <summary>
        /// Logs the masked request, the response, the HTTP status and the Date header of the failed
        /// command. A 429 on SharePoint Online turns off the retry and opens a backoff window that
        /// OnBeforeIssueCommand enforces. Other statuses keep whatever retry decision the base
        /// class made.
        /// </summary>
        public override void OnCommandError(ref bool retryCommand)
        {
            base.OnCommandError(ref retryCommand);

            
            string requestString = MaskAuthorization(client.Config("RawRequest"));
            Log.Debug($"    request:{requestString}");
            string responseString = client.Config("RawResponse");
            Log.Debug($"    response:{responseString}");

            String httpStatus = GetHttpStatus();
            Log.Info($"Http status code: {httpStatus}");

            String date = String.Empty;
            GetHeader(client.ParsedHeaders, "Date", out date);

            Log.Info($"Date header: '{date}'");

            if (httpStatus == "429" && siteParams.IsConnectorSharePointOnline)
            {
                Log.Info("SharePoint throttle error code received");
                retryCommand = false;
                _throttleBackOff = true;

                // Default wait when Retry-After is missing or isn't a whole number of seconds; a
                // value such as '120' replaces it.
                int backoffseconds = 45;
                String retryAfterString;
                if (GetHeader(client.ParsedHeaders, "Retry-After", out retryAfterString))
                {
                    int retrySeconds = 0;
                    if (Int32.TryParse(retryAfterString, out retrySeconds))
                    {
                        backoffseconds = retrySeconds;
                    }
                    Log.Info($"Backoff retry after {retryAfterString} seconds (parsed {backoffseconds})");
                }

                // With Retry-After '120' the window closes 123 seconds from now; with the
                // 45-second default it closes 48 seconds from now.
                _throttleEndTime = DateTime.Now.AddSeconds(backoffseconds + 3); // put 3 more secs to prevent bad clock issues, etc
                Log.Info($"Throttle end time is {_throttleEndTime}");

                String errorMessage = string.Format(Resources.SharePointThrottle, backoffseconds);
                OnErrorHandler(Resources.SharePointTooManyRequests, errorMessage);
                return;
            }

        }

        /// <summary>
        /// Forwards component log lines to the connector's shared logging.
        /// </summary>
        public void OnIPWorksLogHandler(object sender, OnedriveLogEventArgs e)
        {
            this.LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        private void OnOauthLogHandler(object sender, OauthLogEventArgs e)
        {
            Log.Debug("    " + e.Message);
            
        }

        /// <summary>
        /// Copies progress into the shared transferEventArgs and passes it to the base handler.
        /// </summary>
        public void OnTransferHandler(object sender, OnedriveProgressEventArgs e)
        {
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            transferEventArgs.TotalBytes = e.TotalBytes;
            base.OnTransferHandler(transferEventArgs);
        }

        /// <summary>
        /// Reads the personal drive's root item id and drive id from /me/drive/root. SharePoint
        /// Online returns true at once and leaves both unset, because ListDrives looks up its roots
        /// per drive. XPath errors are logged and reported as false.
        /// </summary>
        private bool GetRootFolderId()
        {
            bool success = false;
            if (siteParams.IsConnectorSharePointOnline)
            {
                return true;
            }

            Log.Info("Querying root folder id");

            success = IssueCommand("GetRootFolderId", () => {
                client.SendCustomRequest("GET", "/me/drive/root", String.Empty);
                return true;
            });

            if (!success)
            {
                return false;
            }

            try
            {
                // XPath selects a node of the last JSON response, and XText then returns that
                // node's text.
                client.Config("XPath=/json/id");
                RootFolderId = client.Config("XText");
                Log.Info($"Root folder id='{RootFolderId}'");


                client.Config("XPath=/json/parentReference/driveId");
                RootDriveId = client.Config("XText");
                Log.Info($"Root drive id='{RootDriveId}'");
                
                success = true;
            }
            catch (Exception ex)
            {
                Log.Info($"Error parsing response to root folder id ({ex.Message})");
            }
            return success;
        }

        /// <summary>
        /// Handles each resource the component reports during a listing or info request and fills
        /// the shared dirListEventArgs.FileInfo. In Directory mode the entry goes to
        /// OnDirListHandler, and a false reply interrupts the listing. In FileInfo mode it is
        /// copied into RemoteFileInfo, and in Search mode nothing is forwarded.
        /// </summary>
        public void MyDirList(object sender, OnedriveResourceListEventArgs e)
        {
            FileAttributes fileAttributes = FileAttributes.None;

            bool isFolder = (e.ResourceType == (int)OneDriveResourceTypes.rtFolder);
            if (isFolder)
            {
                fileAttributes |= FileAttributes.Directory;
            }


            dirListEventArgs.FileInfo.Initialize();

            dirListEventArgs.FileInfo.FileSpec = e.Name;
            dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.ModifiedTime);
            dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(e.CreatedTime);
            // The server gives no access time, so the current time is used.
            dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();

            if (_listMode == ListMode.Search)
            {
                if (String.Compare(e.Name, _searchForFile, true) == 0)
                {
                    Log.Info($"Search found file '{e.Name}'");
                    dirListEventArgs.FileInfo.ServerFileId = this.BuildFileId(e.Id);
                }
                        
            } else
            {
                dirListEventArgs.FileInfo.ServerFileId = this.BuildFileId(e.Id);
            }

            // The last entry of client.Resources is taken as the resource of this event and
            // supplies its parent id and client-modified time; Search mode skips this step.
            if (client.Resources.Count > 0 && _listMode != ListMode.Search)
            {
                OneDriveResource resource = client.Resources[client.Resources.Count - 1];

                // if clientModified was set, use it instead which would have been uploaded from that drive
                try
                {
                    int lastResourceIndex = client.Resources.Count - 1;

                    String resourceModifiedTime = client.Config($"ResourceClientModifiedTime[{lastResourceIndex}]");
                    
                    // For personal OneDrive the client-side modified time, when present, replaces
                    // the server's modified time.
                    if (siteParams.IsConnectorOneDrive && !String.IsNullOrEmpty(resourceModifiedTime))
                    {
                        dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resourceModifiedTime);
                    }
                }
                catch (Exception ex)
                {
                    Log.Info($"exception querying clientmodified {ex.Message}");
                }

                // The parent id is built with the current drive, the same way as the item id.
                dirListEventArgs.FileInfo.ServerParentFileId = this.BuildFileId(resource.ParentId);
            }

            if (isFolder)
            {
                // Folders always report length 0, whatever size the server sends.
                dirListEventArgs.FileInfo.FileLength = 0;
            }
            else
            {
                dirListEventArgs.FileInfo.FileLength = e.Size;
            }

            if (_listMode == ListMode.Directory)
            { 
                if (!this.OnDirListHandler(dirListEventArgs))
                {
                    client.Interrupt();
                }
            } else if (_listMode == ListMode.FileInfo)
            {
                this.RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
                this.RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
                this.RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
                this.RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
                this.RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
                this.RemoteFileInfo.ServerFileId = dirListEventArgs.FileInfo.ServerFileId;
                this.RemoteFileInfo.ServerParentFileId = dirListEventArgs.FileInfo.ServerParentFileId;
                this.RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
            }
        }

        /// <summary>
        /// Reads the root site's display name, id and web URL for SharePoint Online. The name
        /// starts as 'My Site' and keeps that value when the request fails before displayName is
        /// read. ListDrives(null) labels drives with this name.
        /// </summary>
        public bool GetDefaultSite()
        {
            bool success = false;
            try
            {
                DefaultSiteName = "My Site";

                success = IssueCommand("GetDefaultSite", () => {
                    client.SendCustomRequest("GET", "sites/root", string.Empty);

                    client.Config("XPath=/json/displayName");
                    DefaultSiteName = client.Config("XText");

                    client.Config("XPath=/json/id");
                    DefaultSiteId = client.Config("XText");

                    client.Config("XPath=/json/webUrl");
                    DefaultSiteUrl = client.Config("XText");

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
        /// Builds a composite id from an item id and the client's current Drive. It reuses
        /// oneDriveServerId, so whatever sub-site values that field holds go into the result.
        /// Afterwards the field holds the listed item rather than what SetupRemoteId parsed.
        /// </summary>
        private string BuildFileId(string id)
        {
            // copy drive over
            oneDriveServerId.Drive = client.Drive;
            oneDriveServerId.ServerFileId = id;
            return oneDriveServerId.BuildId();
        }

        /// <summary>
        /// Parses RemoteFileInfo's item and parent ids into the two shared fields and sets
        /// client.RemoteId and client.Drive for the next request. When the root folder is shown and
        /// a root folder id is configured, that id replaces the item id. Personal OneDrive leaves
        /// Drive as it was and uses 'root' for an empty folder id. SharePoint Online and OneDrive
        /// for Business use the id's drive; an id with no item part leaves RemoteId empty and takes
        /// the parent's drive. Any other site type clears Drive.
        /// </summary>
        private void SetupRemoteId(bool forFolder = false)
        {
            try
            {
                Log.Debug($"SetupRemoteId ServerFileId='{RemoteFileInfo.ServerFileId}' Parent='{RemoteFileInfo.ServerParentFileId}");
              

                String remoteFileInfoServerFileId = RemoteFileInfo.ServerFileId;

                if (siteParams.RootFolderEnable && !String.IsNullOrEmpty(siteParams.RootFolderServerId) && this.IsRootFolder())
                {
                    remoteFileInfoServerFileId = siteParams.RootFolderServerId;
                }

                oneDriveServerId.ParseId(remoteFileInfoServerFileId, forFolder);

                oneDriveServerParentId.ParseId(RemoteFileInfo.ServerParentFileId, true);

                // RemotePath is cleared so that items are addressed by RemoteId and Drive only.
                client.RemotePath = string.Empty;

                if (siteParams.IsConnectorOneDrive)
                {
                    if ((String.IsNullOrEmpty(oneDriveServerId.ServerFileId) & forFolder))
                    {
                        // default to root folder
                        oneDriveServerId.ServerFileId = "root";
                    }

                }
                else
                {
                    client.Drive = String.Empty;

                    if (siteParams.IsConnectorSharePointOnline || siteParams.IsConnectorOneDriveBusiness)
                    {
                        if (!String.IsNullOrEmpty(oneDriveServerId.Drive))
                        {
                            client.Drive = oneDriveServerId.Drive;
                        }

                        // An item with no server id yet, such as a file about to be created, is
                        // addressed through its parent's drive; the early return still runs the
                        // log line in the finally block.
                        if (String.IsNullOrEmpty(oneDriveServerId.ServerFileId))
                        {
                            client.RemoteId = String.Empty;
                            client.Drive = oneDriveServerParentId.Drive;
                            return;
                        }
                    }
                }

                client.RemoteId = oneDriveServerId.ServerFileId;

            } finally
            {
            
                Log.Info($"SetupRemoteId => RemoteId='{client.RemoteId}' Drive='{client.Drive}'");
            }
        }

        /// <summary>
        /// Lists items shared with the user from /me/drive/sharedWithMe and sends each one to
        /// OnDirListHandler. The cursor is placed at /json/value, and every relative XPath
        /// '[index]/...' is followed by one '..' per step to climb back there. That way the next
        /// read starts from the array again. A parse failure ends the loop and returns false, and
        /// entries already sent stay in place.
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

                client.Config("XPath=/json/value");

                // XChildCount gives the number of array entries; XPath indexes start at 1, hence
                // the loop from 1 to count.
                int count = int.Parse(client.Config("XChildCount"));



                for (int index = 1; index <= count; index++)
                {
                    client.Config($"XPath=[{index}]/name");
                    dirListEventArgs.FileInfo.FileSpec = client.Config("XText");
                    client.Config("XPath=../..");

                    FileAttributes fileAttributes = FileAttributes.None;

                    try
                    {
                        // Only folders have folder/childCount; if reading it throws, the entry is
                        // kept as a file.
                        client.Config($"XPath=[{index}]/folder/childCount");

                        if (!String.IsNullOrEmpty(client.Config("XText")))
                        {
                            fileAttributes |= FileAttributes.Directory;
                        }

                        client.Config("XPath=../../..");
                    }
                    catch (Exception)
                    {

                    }
                    dirListEventArgs.FileInfo.FileAttributes = fileAttributes;

                    client.Config($"XPath=[{index}]/size");
                    dirListEventArgs.FileInfo.FileLength = long.Parse(client.Config("XText"));
                    client.Config("XPath=../..");

                    client.Config($"XPath=[{index}]/id");
                    serverId.ServerFileId = client.Config("XText");
                    client.Config("XPath=../..");

                    client.Config($"XPath=[{index}]/fileSystemInfo/lastModifiedDateTime");
                    String lastModTime = client.Config("XText");
                    client.Config("XPath=../../.."); 

                    dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(lastModTime);


                    client.Config($"XPath=[{index}]/fileSystemInfo/createdDateTime");
                    lastModTime = client.Config("XText");
                    client.Config("XPath=../../..");

                    dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(lastModTime);

                    // The drive comes from remoteItem, the owner's drive, so the built id
                    // addresses the item where it lives rather than in the user's drive.
                    client.Config($"XPath=[{index}]/remoteItem/parentReference/driveId");
                    serverId.Drive = client.Config("XText");
                    client.Config("XPath=../../../..");

                    // Access time reuses the modified time.
                    dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
                    
                    dirListEventArgs.FileInfo.ServerFileId = serverId.BuildId();

                    OnDirListHandler(dirListEventArgs);
                }

                success = true;
            }
            catch (Exception ex)
            {
                Log.Info($"Error parsing response to Shared with me listing ({ex.Message})");
            }
            return success;
        }

        /// <summary>
        /// Lists the folder in RemoteFileInfo, and shared-with-me entries get their own listing. At
        /// the SharePoint Online root without a configured root folder, the listing is made of
        /// drives. A configured empty site list means the default site and its sub-sites, a
        /// non-empty list means each listed site with its drives and sub-sites, and a null list
        /// adds no drives. Otherwise the folder itself is listed page by page.
        /// </summary>
        public override bool OnDirectoryList()
        {
            bool success = false;
            try
            {
                this._listMode = ListMode.Directory;

                if (RemoteFileInfo.IsSharedWithMe)
                {
                    return this.GenerateSharedWithMeListing();
                }

                // return a list of drives and root folders for sharepoint
                bool listRootFolder = false;
                if (siteParams.IsConnectorSharePointOnline && this.IsRootFolder())
                {
                    // With a configured root folder id, the root maps onto that folder and is
                    // listed as a normal folder.
                    if (!siteParams.RootFolderEnable || String.IsNullOrEmpty(siteParams.RootFolderServerId))
                    {
                        listRootFolder = true;
                    } else
                    {
                        RemoteFileInfo.ServerFileId = siteParams.RootFolderServerId;
                    }
                }

                if (listRootFolder)
                {
                    // ListDrives sends drive entries to OnDirListHandler itself; FileInfo mode
                    // stops MyDirList from sending listing entries as well.
                    _listMode = ListMode.FileInfo;

                    if (siteParams.SiteList != null && siteParams.SiteList.Count == 0)
                    {
                        // only list the main site
                        ListDrives(null);
                        this.GetSubSitesAndList(null);
                    } else if (siteParams.SiteList != null)
                    {
                        foreach (SubSiteInfo site in siteParams.SiteList)
                        {
                            Log.Info($"Including site '{site.SiteName}' and all of it's drives in root listing");
                            ListDrives(site);
                            this.GetSubSitesAndList(site);
                        }
                    }
           
                }
                else
                {                                                     

                    // forFolder lets an empty personal id fall back to the 'root' folder.
                    SetupRemoteId(true);
                    // Repeats ListResources while the server returns a ResourceMarker, so a folder
                    // with several pages is listed in full. A marker left by a failed listing is
                    // dropped so the listing starts at the first page.
                    client.ResourceMarker = string.Empty;
                    do
                    {
                        Log.Debug($"Listing directory '{RemoteFileInfo.FileSpec}' id='{client.RemoteId}' Marker='{client.ResourceMarker}'");

                        success = IssueCommand("DirectoryList", () =>
                        {
                            client.ListResources();
                            return true;
                        });
                    } while (success && !String.IsNullOrEmpty(client.ResourceMarker));
                }

                this.AddSharedWithMe();

                // A root drive listing counts as success even when no drive request ran or the
                // requests failed.
                success = success || listRootFolder;
            } catch (ZenleRixException ex)
            {
                Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex.ToString());
            }

            return success;
        }

        /// <summary>
        /// Get sub sites of a single given site and then list their drives
        /// </summary>
        /// <param name="site"></param>
        public void GetSubSitesAndList(SubSiteInfo site)
        {
            // Nothing is listed unless sub-sites are enabled. Each sub-site's drives are labeled
            // with the parent site's name as a prefix, or with no prefix for the default site.
            if (!siteParams.IncludeSubSites)
            {
                return;
            }
            if (!this.ListSubSites(site))
            {
                return;
            }
            foreach (SubSiteInfo subsite in SubSites)
            {
                this.ListDrives(subsite,site?.SiteName);
            }
        }

        /// <summary>
        /// Reads the direct sub-sites of a site, or of the root site when it is null, into
        /// SubSites, replacing the previous list. For a null site the request path is
        /// sites/root/sites. Only the display name and id of each sub-site are kept.
        /// </summary>
        public bool ListSubSites(SubSiteInfo site)
        {
            // list sites first
            string siteId = "root";
            string siteName = "root";

            if (site !=  null)
            {
                siteId = ConnectorUtils.GetOneDriveSiteId(site.Id);
                siteName = site.SiteName;
            }

            Log.Info($"Listing subsites for {siteName}");

            string fileSpec = "sites/" + siteId + "/sites";

            return IssueCommand("ListSubSites", () =>
            {
                client.SendCustomRequest("GET", fileSpec, "");

                client.Config("XPath=/json/value");

                SubSites = new List<SubSiteInfo>();

                int allValueCount = int.Parse(client.Config("XChildCount"));


                for (int i = 1; i <= allValueCount; i++)
                {
                    SubSiteInfo info = new SubSiteInfo();

                    // Properties of each site we want to insert into the ServerFileID for later
                    client.Config("XPath=[" + i.ToString() + "]/displayName");
                    info.SiteName = client.Config("XText");

                    client.Config("XPath=../..");

                    client.Config("XPath=[" + i.ToString() + "]/id");
                    info.Id = client.Config("XText");
                    client.Config("XPath=../..");

                    SubSites.Add(info);

                   
                }

                Log.Info($" found {SubSites.Count} subsites ");
                return true;
            });
        }


        /// <summary>
        /// Reads a drive's root item id and last modified time. When the request fails, both outs
        /// receive empty strings and the caller keeps its previous folder id.
        /// </summary>
        public bool GetRootFolderId(string driveId, out string folderId, out String lastModifiedTime)
        {
            String id = String.Empty;
            String modifiedTime = String.Empty;

            bool success =  IssueCommand("GetRootFolderId", () =>
            {
                client.SendCustomRequest("GET", $"drives/{driveId}/root", "");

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
        /// Lists the drives of one site as directory entries, each named after its site and drive.
        /// A null site means the default site: SiteId is set empty and DefaultSiteName labels the
        /// drives. With site 'Team' and drive 'Documents' the entry is 'Team - Documents'; with
        /// parentSite 'Root' it becomes 'Root - Team - Documents'. Each entry's id carries the
        /// drive and its root folder id, plus the sub-site name and id when a site is given.
        /// </summary>
        public bool ListDrives(SubSiteInfo site, string parentSite = null)
        {
            bool success = false;
            string siteName = null;

            if (site != null)
            {
                siteName = site.SiteName;
            }
            else
            {
                siteName = this.DefaultSiteName;
            }

            Log.Info($"Listing drives for site '{siteName}'");

            client.Config($"SiteId={(site != null ? ConnectorUtils.GetOneDriveSiteId(site.Id) : string.Empty)}");

            do
            {
                success = IssueCommand("ListDrives", () =>
                {

                    // One id object is reused for every drive in the loop; each pass sets Drive
                    // and, when the lookup succeeds, ServerFileId.
                    OneDriveServerId serverId = new OneDriveServerId(null, false);

                    int scope = 2;
                    client.Config($"ListDrivesScope={scope}");

                    client.ListDrives();


                    foreach (OneDriveDrive d in client.Drives)
                    {
                        Log.Verbose($" found drive {d.Name}");

                        string finalSiteName;
                        if (parentSite != null)
                        {
                            finalSiteName = $"{parentSite} - {siteName} - {d.Name}";
                        } else
                        {
                            finalSiteName = $"{siteName} - {d.Name}";
                        }

                        if (site != null)
                        {
                            serverId.SubSiteName = siteName;
                            serverId.SubSiteId = site.Id;
                        }

                        serverId.Drive = d.Id;

                        FileAttributes driveAttributes = FileAttributes.Directory;

                        string folderId;
                        string modTime;

                        if (GetRootFolderId(d.Id, out folderId, out modTime))
                        {
                            serverId.ServerFileId = folderId;

                        } else
                        {
                            Log.Info($"Unable to retrieve root folder id for {finalSiteName}");
                        }

                        dirListEventArgs.FileInfo.Initialize();
 
                        dirListEventArgs.FileInfo.FileSpec = finalSiteName;
                        dirListEventArgs.FileInfo.FileAttributes = driveAttributes;
                        dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(modTime);
                        dirListEventArgs.FileInfo.CreationTime = Utility.GetCurrentTime(); 
                        dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();
                        dirListEventArgs.FileInfo.ServerFileId = serverId.BuildId();

                        // A false reply from the handler stops the drive loop, but the outer loop
                        // still checks DriveMarker.
                        if (!OnDirListHandler(dirListEventArgs))
                        {
                            break;
                        }
                    }
                    return true;
                });


            } while (success && !String.IsNullOrEmpty(client.DriveMarker));

            // SiteId is reset so that later requests aren't scoped to this site.
            client.Config("SiteId=");

            return success;
        }




        /// <summary>
        /// Runs as the base class's pre-command hook and clears both transfer streams, so a command
        /// that needs one sets it inside its own body. While a throttle window is open, the command
        /// fails with the throttle message and false. Once the window has passed, the flag is
        /// cleared and commands run again.
        /// </summary>
        public override bool OnBeforeIssueCommand()
        {
            // use streams for upload and download
            client.SetDownloadStream(null);
            client.SetUploadStream(null);

            if (_throttleBackOff)
            {
                if (DateTime.Now > _throttleEndTime)
                {
                    _throttleBackOff = false;
                } else
                {
                    TimeSpan span = _throttleEndTime - DateTime.Now;
                    Log.Info($"Failing command due to SharePoint throttle backoff, seconds left {span.TotalSeconds}");
                    string throttleMessage = String.Format(Resources.SharePointThrottle, span.TotalSeconds);
                    OnErrorHandler(Resources.SharePointTooManyRequests, throttleMessage);

                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Downloads the addressed item into LocalFile through a stream opened inside the command
        /// body, so each attempt opens a fresh stream and disposes of it afterwards.
        /// </summary>
        public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
        {
            SetupRemoteId();

            bool success = IssueCommand("FileDownload", () =>
            {
                using (var outputStream = OpenFileStream(LocalFile))
                {
                
                    client.SetDownloadStream(outputStream);

                    client.DownloadFile();
                    return true;
                }
            });


            // Cleared so the client doesn't keep hold of the disposed stream.
            client.SetDownloadStream(null);
            return success;
        }

        /// <summary>
        /// When the item id is empty but the checkout info recorded one, that id is used and
        /// SetupRemoteId runs again so RemoteId follows it.
        /// </summary>
        private void EnsureFileIdIsSet()
        {
            if (String.IsNullOrEmpty(RemoteFileInfo.ServerFileId) && !String.IsNullOrEmpty(CheckoutInfo.ServerFileId))
            {
                Log.Info("Server file id was empty, however we found the id in checkout info");
                RemoteFileInfo.ServerFileId = CheckoutInfo.ServerFileId;
                SetupRemoteId();
            }
        }

        
        /// <summary>
        /// Uploads a local file as a resumable upload. With no item id, a new file is created under
        /// the parent, and RemoteFileInfo gets its composite id built with the parent's drive and
        /// sub-site. With an id, the existing item is fetched and updated, and OnFileSetInfo sets
        /// its times. A failed upload that left a ResumeURL is aborted so the next attempt starts
        /// over, and the upload stream is cleared whatever happens.
        /// </summary>
        public override bool OnFileUpload(string localFileSpec)
        {
            bool success = false;

            try
            {
                // Resources is cleared so that only the resource built below is sent.
                client.Resources.Clear();
                
                SetupRemoteId();

                Log.Info($"Uploading file {RemoteFileInfo.FileSpec} Lock: {CheckoutInfo.Token} id: {CheckoutInfo.ServerFileId}");
               
                EnsureFileIdIsSet();

              
                OneDriveResource resource = new OneDriveResource();
                resource.Id = oneDriveServerId.ServerFileId;
                resource.ParentId = oneDriveServerParentId.ServerFileId;
                resource.Name = Utility.GetFileName(RemoteFileInfo.FileSpec);
                client.Resources.Add(resource);

                
                Log.Info($"For upload Id='{resource.Id}' ParentId='{resource.ParentId}' Name='{resource.Name}'");

                // The local modified and creation times travel with the upload as the client-side
                // times.
                client.Config($"ClientModifiedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime)}");
                client.Config($"ClientCreatedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime)}");

                Log.Info($"Uploading file '{resource.Name}' id={resource.Id} Modified={RemoteFileInfo.LastModifiedTimeLocal} Created={RemoteFileInfo.CreationTimeLocal}");
         

                // StartByte 0 and no ResumeURL start a new session rather than resuming an earlier
                // one.
                client.StartByte = 0;
                client.ResumeURL = null;
                client.UseResumableUpload = true;

                success = IssueCommand("FileUpload", () =>
                {
                    using (var inputStream = OpenFileStream(localFileSpec))
                    {
                        client.ResourceData = string.Empty;
                        client.SetUploadStream(inputStream);
                        try
                        {
                            if (String.IsNullOrEmpty(resource.Id))
                            {
                                client.RemoteId = resource.ParentId;

                                oneDriveServerId.ServerFileId = client.UploadFile(resource.Name);
                                oneDriveServerId.Drive = oneDriveServerParentId.Drive;
                                oneDriveServerId.SubSiteId = oneDriveServerParentId.SubSiteId;
                                oneDriveServerId.SubSiteName = oneDriveServerParentId.SubSiteName;
                                RemoteFileInfo.ServerFileId = oneDriveServerId.BuildId();
                            }
                            else
                            {
                                client.GetResourceInfo();
                                client.UpdateResource();

                                this.OnFileSetInfo();
                            }
                        } catch (ZenleRixOnedriveException onedriveException)
                        {
                            // ResumeURL and StartByte are logged before the exception passes on to
                            // the command handling.
                            Log.Info($"Upload failed for '{this.RemoteFileInfo.FileSpec}' ResumeURL='{client.ResumeURL}' StartByte={client.StartByte}");
                            throw onedriveException;
                        }


                        return true;
                    }
                });

                Log.Info($"After upload ResumeURL={client.ResumeURL} StartByte={client.StartByte}");

                // when a large file upload is canceled (source file missing), ResumeURL is set, but the upload wasn't completed
                // issue an 'abort' command on this upload session, so it can be written again
                if (!success && !String.IsNullOrEmpty(client.ResumeURL))
                {
                    // cancel the upload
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
            } finally
            {
                client.SetUploadStream(null);
            }

            return success;
        }



        /// <summary>
        /// Asks the delta endpoint for the latest token and stores the value after '?token=' in the
        /// change source; a deltaLink ending in '?token=abc' yields 'abc'. Personal sources query
        /// the user's root, while shared and SharePoint sources query their drive. Returns false
        /// when the link has no token. The parameter is copied to a local because a lambda cannot
        /// capture a ref parameter.
        /// </summary>
        private bool GetCurrentChangeToken(ref ChangeSource changeSource)
        {
            ChangeSource src = changeSource;
            return IssueCommand("GetCurrentChangeToken", () =>
            {
                string path = "/me/drive/root/delta?token=latest";

                if (src.Type == ChangeSourceType.ctSharedWithMe ||
                    src.Type == ChangeSourceType.ctSharePointOnline)
                {
                    path = $"/drives/{src.DriveId}/root/delta?token=latest";

                }


                Log.Info($"Getting current change token for '{path}'");
                client.SendCustomRequest("GET", path, string.Empty);

                client.Config("XPath=/json/@odata.deltaLink");
                string address = client.Config("XText");

                int pos = address.IndexOf("?token=");
                if (pos == -1)
                {
                    return false;
                }
                string tokenVal = address.Substring(pos + 7); // we only want the key, that's all we need to pass as an identifier to check for further changes

                src.ChangeToken = tokenVal;
                Log.Info($"Change token is '{tokenVal}'");

                return true;
            });
        }

        /// <summary>
        /// Reads a link from the last response and keeps what follows 'token=', trimming single
        /// quotes at both ends, so a link ending in token='xyz' gives xyz. When the link or
        /// 'token=' is missing it returns false and leaves token unchanged.
        /// </summary>
        private bool GetLinkToken(String link, ref string token)
        {
            bool success = false;
            try
            {
                client.Config("XPath=/json/" + link);
                string address = client.Config("XText");
                int pos = address.IndexOf("token=");

                if (pos != -1)
                {
                    token = address.Substring(pos + 6); // skip past 'token ='
                    token = token.TrimStart('\'');
                    token = token.TrimEnd('\'');
                    success = true;
                }
            } catch (Exception)
            {

            }

            return success;
        }

        /// <summary>
        /// Reads one field of the array entry at index, then climbs back to the array with one '..'
        /// for the entry plus one per slash in the path. '/id' climbs with '../..', and
        /// '/fileSystemInfo/lastModifiedDateTime' with '../../..'. A field that can't be read
        /// returns an empty string.
        /// </summary>
        String GetSafeXPath(int index, String settingPath)
        {
            String settingValue = String.Empty;
            try
            {
                client.Config("XPath=[" + index.ToString() + "]" + settingPath);
                settingValue = client.Config("XText");
                // go back to parent always
                int numSlashes = Utility.CharCount(settingPath, '/');

                string upPath = "XPath=..";
                for (int i = 0; i < numSlashes; i++)
                {
                    upPath += "/..";
                }

                client.Config(upPath);
            }
            catch (Exception)
            {
                Log.Debug($"Path: {settingPath} Value: MISSING");
            }

            return settingValue;
        }

        /// <summary>
        /// Collects the changes of one source into Changes by walking delta pages from its stored
        /// token, then stores the token from the final deltaLink. A source with no token first gets
        /// the latest one, so its first query starts from now. A 'resync' error fetches a fresh
        /// token. Any failure of the whole command empties the token, so the next ListChanges
        /// starts again from the latest one.
        /// </summary>
        private void ChangesForSource(ChangeSource changeSource)
        {
            OneDriveServerId serverId = new OneDriveServerId(null, false);
            ChangeSource src = changeSource;
            serverId.Drive = changeSource.DriveId;
            serverId.SubSiteId = changeSource.SiteId;

            if (String.IsNullOrEmpty(src.ChangeToken))
            {
                this.GetCurrentChangeToken(ref src);
            }

            if (!IssueCommand("ChangeForSource", () =>
           {
               string token = src.ChangeToken; // get first token if hasn't been set
               

               bool hasMoreResults = false;

               do
               {
                   string path = "/me/drive/root/delta?token=" + token;

                   if (src.Type == ChangeSourceType.ctSharedWithMe ||
                       src.Type == ChangeSourceType.ctSharePointOnline)
                   {
                       path = $"/drives/{src.DriveId}/root/delta?token={token}";
                   }

                   Log.Verbose($"Query changes: '{path}'");
                
                   try
                   {
                       client.SendCustomRequest("GET", path, string.Empty);
                   } catch (ZenleRixOnedriveException onedriveEx)
                   {
                        Log.Info($"Exception: ChangesForSource Code: '{onedriveEx.Code}' Message: '{onedriveEx.Message}'");

                        if (onedriveEx.Message.Contains("resync"))
                        {
                            src.ChangeToken = string.Empty;

                            Log.Info("Resync is required, getting current change token");


                            GetCurrentChangeToken(ref src);


                        }
                        else
                        {
                            throw onedriveEx;
                        }
                   }

                   

                   // A response without a value array counts as zero changes.
                   int numResults = 0;

                    try
                    {
                        client.Config("XPath=/json/value");
                        numResults = int.Parse(client.Config("XChildCount"));
                    } catch (Exception)
                    {
                       
                    }
                  
                   for (int index = 1; index <= numResults; index++)
                   {
                       ConnectorChange change = new ConnectorChange();
                       // Drive is set again for each entry because building the parent id below
                       // changes it; SubSiteId was set once before the loop.
                       serverId.Drive = changeSource.DriveId;
                       serverId.SubSiteName = changeSource.SiteName;
                       serverId.ServerFileId = GetSafeXPath(index, "/id");
                       change.Id = serverId.BuildId();

                       
                       change.FileSpec = GetSafeXPath(index, "/name");

                       string lastModString = GetSafeXPath(index, "/lastModifiedDateTime");
                       change.TimeOfChange = Utility.ParseTimeISO8601(lastModString);


                       // The client-side modified time takes priority over the server's when
                       // present.
                       string fileSystemModString = GetSafeXPath(index, "/fileSystemInfo/lastModifiedDateTime");
                       if (!String.IsNullOrEmpty(fileSystemModString))
                       {
                           change.TimeOfChange = Utility.ParseTimeISO8601(fileSystemModString);
                       }


                        // -1 marks an unknown length when size is absent or not a number.
                        change.FileLength = -1;
                        string sizeString = GetSafeXPath(index, "/size");
                        long size;
                        if (!String.IsNullOrEmpty(sizeString) && Int64.TryParse(sizeString, out size))
                        {
                            change.FileLength = size;
                        }


                        serverId.ServerFileId = GetSafeXPath(index, "/parentReference/id");
                       change.ParentDriveId = GetSafeXPath(index, "/parentReference/driveId");
                       
                        // Parent ids carry a drive only for sources that have a drive id; personal
                        // sources get none.
                        serverId.Drive = null;

                        if (!String.IsNullOrEmpty(src.DriveId))
                        {
                            serverId.Drive = change.ParentDriveId;
                        }
                      

                        change.ParentId = serverId.BuildId();

                        // check if removed exists, if so mark changed as removed, otherwise can assume it wasn't removed 
                        try
                        {
                            // A deleted element marks the item as removed; when it is absent the
                            // read throws and the flag stays false.
                            client.Config("XPath=[" + index.ToString() + "]/deleted");

                            client.Config("XPath=../..");

                            change.Removed = true;
                        } catch (Exception)
                        {

                        }

                        // Changes to the root itself, or directly under it, are reported with
                        // empty ids.
                        if (IsRootFolderId(change.Id))
                        {
                            Log.Verbose($"change id '{change.Id}' is root folder, empty it out");
                            change.Id = string.Empty;
                        }

                        if (IsRootFolderId(change.ParentId))
                        {
                            Log.Verbose($"parent id '{change.ParentId}' is root folder, empty it out");
                            change.ParentId = string.Empty;
                        }

                        Log.Info($"Server detected change File='{change.FileSpec}' Time='{change.TimeOfChange.ToLocalTime()}' Length: {change.FileLength} LastMod='{lastModString}' ClientMod='{fileSystemModString}' id='{change.Id}' parent-id='{change.ParentId}' removed={change.Removed}");

                        Changes.Add(change);
                   }

                   // A nextLink means another page follows; without one, the deltaLink token
                   // becomes the stored token.
                   if (!GetLinkToken("@odata.nextLink", ref token))
                   {
                       
                       GetLinkToken("@odata.deltaLink", ref token);

                       hasMoreResults = false;
                   } else
                   {
                       hasMoreResults = true;
                   }
                   
                  
                    
               } while (hasMoreResults);

               src.ChangeToken = token;
               Log.Verbose($"Next change token '{src.ChangeToken}'");

                return true;
            }))

            {
                

                Log.Info("Failed to get changes from server, resetting change token");

                src.ChangeToken = string.Empty;
            }
          

        }

        /// <summary>
        /// True when the item part of a composite id is the personal root id or the literal 'root'.
        /// </summary>
        public bool IsRootFolderId(string id)
        {
            OneDriveServerId serverId = new OneDriveServerId(id, false);
            if (serverId.ServerFileId == RootFolderId || serverId.ServerFileId == "root")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects changes for the user's drive. For SharePoint Online and OneDrive for Business
        /// it also collects them for every shared-with-me and SharePoint drive source. Always
        /// returns true; a failure only resets that source's token.
        /// </summary>
        public override bool ListChanges()
        {
          

            base.ListChanges();

            this.Log.Verbose($"check changes for user");
            this.ChangesForSource(ChangeInfo.User);

            if (siteParams.IsConnectorSharePointOnline || siteParams.IsConnectorOneDriveBusiness)
            {
                if (ChangeInfo.SharedWithMe != null)
                {
                    foreach (ChangeSource changeSrc in ChangeInfo.SharedWithMe)
                    {
                        this.Log.Verbose($"check changes for shared with me {changeSrc.DriveId}");
                        this.ChangesForSource(changeSrc);
                    }
                }

                if (ChangeInfo.SharePointDrives != null)
                {
                    foreach (ChangeSource changeSrc in ChangeInfo.SharePointDrives)
                    {
                        this.Log.Verbose($"check changes for SPO {changeSrc.DriveId}");

                        this.ChangesForSource(changeSrc);
                    }
                }

                

            }
             
            return true;
        }

        /// <summary>
        /// Copies a fetched resource into RemoteFileInfo. The item id is built with the current
        /// drive, while the parent id is stored as the plain item id.
        /// </summary>
        private void ResourceToRemoteFileInfo(OneDriveResource resource)
        {
            FileAttributes fileAttributes = FileAttributes.None;

            RemoteFileInfo.ServerParentFileId = resource.ParentId;
            RemoteFileInfo.FileSpec = resource.Name;
            RemoteFileInfo.FileLength = resource.Size;

            

            if (resource.Type == OneDriveResourceTypes.rtFolder)
            {
                fileAttributes |= FileAttributes.Directory;

            }

            RemoteFileInfo.FileAttributes = fileAttributes;
            RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ModifiedTime);
            RemoteFileInfo.CreationTime = Utility.ParseTimeISO8601(resource.CreatedTime); ;
            RemoteFileInfo.LastAccessTime = Utility.GetCurrentTime();


            // set server file id
            RemoteFileInfo.ServerFileId = this.BuildFileId(resource.Id);

        }

        /// <summary>
        /// Fetches the addressed item and copies the first returned resource into RemoteFileInfo;
        /// an empty result leaves it unchanged but still succeeds. SetupRemoteId runs inside the
        /// command so each attempt addresses the item again. FileInfo mode keeps listing events
        /// away from OnDirListHandler.
        /// </summary>
        public override bool OnFileGetInfo()
        {
            bool success = false;
            try
            {
                this._listMode = ListMode.FileInfo;
                
                success = IssueCommand("FileGetInfo", () =>
                {
                    // contains a ODataErrorInfo object if error - https://docs.microsoft.com/en-us/graph/errors#error-resource-type

                    SetupRemoteId(IsFolder());

                    client.GetResourceInfo();

                    if (client.Resources.Count > 0)
                    {
                        ResourceToRemoteFileInfo(client.Resources[0]);
                    }

                    return true;
                });
                
            } catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileGetInfo Code:" + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }
        
        /// <summary>
        /// Fetches the item, then runs SetupRemoteId again to restore RemoteId and Drive. The
        /// fetched resource is replaced with one that holds only the id, parent id and name, so its
        /// other fetched fields aren't carried into the UpdateResource that follows.
        /// </summary>
        private void GetResourceInfo()
        {
            client.GetResourceInfo();

            SetupRemoteId();

            OneDriveResource newResource = new OneDriveResource();

            OneDriveResource curResource = client.Resources[0];

            newResource.Id = curResource.Id;
            newResource.ParentId = curResource.ParentId;
            newResource.Name = curResource.Name;
            
            client.Resources.Clear();

            client.Resources.Add(newResource);
        }

        /// <summary>
        /// Writes RemoteFileInfo's modified and creation times to the item as client-side times.
        /// The local file, resource data and upload stream are cleared so the update carries
        /// metadata only.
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

                    client.Config($"ClientModifiedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime)}");
                    client.Config($"ClientCreatedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime)}");
                    client.LocalFile = null;
                    client.ResourceData = string.Empty;
                    client.SetUploadStream(null);
                    client.UpdateResource();
                    return true;
                });

            } catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileSetInfo Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Runs when a copy ends: it clears CopyToDrive and keeps the error code for OnFileRename.
        /// A failure also logs the masked request and the response.
        /// </summary>
        public void CopyResourceCompleted(object sender, OnedriveAsyncCompletedEventArgs e)
        {
            // turn off CopyToDrive for any other copy
            client.Config("CopyToDrive=");

            _renameErrorCode = e.ErrorCode;
            if (e.ErrorCode != 0)
            {
                Log.Error($"CopyResource failed, code='{e.ErrorCode}' description='{e.Description}' error='{e}'");
                String requestString = MaskAuthorization(client.Config("RawRequest"));
                Log.Info($"request:{requestString}");           
                String responseString = client.Config("RawResponse");
                Log.Info($"response:{responseString}");
            }
        }

        /// <summary>
        /// Renames or moves the item to DestinationFileSpec under DestinationFolderId. On
        /// SharePoint Online, a move to a folder on another drive copies the item with CopyResource
        /// and polls until the copy reports completed or failed. It then takes the copy's id on the
        /// destination drive and deletes the source. Every other case updates the item's name and
        /// parent in one UpdateResource.
        /// </summary>
        public override bool OnFileRename()
        {
            bool success = false;
            try
            {
                client.LocalFile = null;

                SetupRemoteId();


                success = IssueCommand("FileRename GetResourceInfo", () =>
                {
                    GetResourceInfo();
                    return true;
                });

                if (!success)
                {
                    return false;
                }
                
                // If nothing was fetched, the item can't be renamed.
                if (client.Resources.Count == 0)
                {
                    Log.Error($"Unable to get resource information during file rename, ie='{client.RemoteId}'");
                    return false;
                }

                string destName = Utility.GetFileName(this.DestinationFileSpec);

                SetupRemoteId();

                bool usedCopyResource = false;

                if (siteParams.IsConnectorSharePointOnline && RemoteFileInfo.ServerParentFileId != DestinationFolderId)
                {
                    OneDriveServerId destFolder = new OneDriveServerId(this.DestinationFolderId, true);

                    // Moves within one drive fall through to the UpdateResource path.
                    if (destFolder.Drive != oneDriveServerId.Drive)
                    {
                        Log.Info($"Moving to a different folder from '{RemoteFileInfo.ServerParentFileId}' to '{DestinationFolderId}'");
                     
                        success = IssueCommand("FileRename", () =>
                        {
                            client.RemoteId = oneDriveServerId.ServerFileId;

                            // to move to a different drive you must use CopyResource
                            Log.Info($"Renaming across drives will copy from source folder to destination and then delete source");
                            Log.Info($"Renaming across drive, source drive {client.Drive} id {client.RemoteId} to drive {destFolder.Drive} id {destFolder.ServerFileId}");

                            usedCopyResource = true;

                            // Do the copy/move to a different drive and then set drive and id to new location
                            client.Config($"CopyToDrive={destFolder.Drive}");
                            String destId = destFolder.ServerFileId;
                            client.CopyResource(destId, destName);

                            bool copyDone = false;
                            // Polls until the status is 'completed' or 'failed'; any other status
                            // polls again.
                            while (!copyDone)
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
                                    copyDone = true;
                                }
                                else if (client.CopyStatus == "failed")
                                {
                                    Log.Error($"During rename copy operation failed");
                                    return false;
                                }
                            }

                            // turn off CopyToDrive for any other copy operations that shouldn't use this flag
                            client.Config($"CopyToDrive=");

                            // A non-zero code from CopyResourceCompleted fails the move even after
                            // a completed status.
                            if (_renameErrorCode != 0)
                            {
                                return false;
                            }

                            // RemoteFileInfo now points at the copy, while the delete below still
                            // uses the source's client.RemoteId and Drive.
                            oneDriveServerId.ServerFileId = client.CopiedResourceId;
                            oneDriveServerId.Drive = destFolder.Drive;
                            RemoteFileInfo.ServerFileId = oneDriveServerId.BuildId();

                            // and if move was a cross drive, delete the source of copy
                            if (!IssueCommand("Delete original file after Copy", () =>
                            {
                                client.DeleteResource();
                                return true;
                            }))
                            {
                                // A failed delete is only logged; the move still succeeds and the
                                // source stays in place.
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
                    

                    // The name and parent are changed on the resource fetched above; the parent is
                    // the destination folder's item id.
                    client.Resources[0].Name = destName;
                    client.RemoteId = oneDriveServerId.ServerFileId;

                    

                    OneDriveServerId destFolder = new OneDriveServerId(this.DestinationFolderId, true);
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
            } catch (ZenleRixException ex)
            {
                Log.Error("Exception: FileRename Code: " + ex.Code + " Message: " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Deletes the item addressed by SetupRemoteId.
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
        /// Creates a folder named after the last path part of RemoteFileInfo under the parent
        /// folder and stores its composite id.
        /// </summary>
        public override bool OnDirectoryCreate()
        {
            bool success = false;
            try
            {
                success = IssueCommand("DirectoryCreate", () =>
                {
                    // SetupRemoteId runs inside the command so each attempt parses the ids again.
                    SetupRemoteId();

                    client.RemoteId = oneDriveServerParentId.ServerFileId;
                    oneDriveServerId.ServerFileId = client.CreateFolder(Utility.GetFileName(RemoteFileInfo.FileSpec));
                    // create is only permitted on the same drive, so the drive id can be derived from the parent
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
        /// Resolves a site URL to one SubSiteInfo in SubSites. The host and path form the lookup,
        /// so host H with path /sites/team gives sites/H:/sites/team under the v1.0 endpoint. The
        /// raw response is kept in SiteListRawResponse. A parse error is logged and still returns
        /// true, with SubSites empty.
        /// </summary>
        public bool SiteLookup(string url)
        {
            Uri uriSite = new Uri(url);
         

            String fileSpec = $"https://graph.microsoft.com/v1.0/sites/{uriSite.Host}:{uriSite.AbsolutePath}";

            client.SendCustomRequest("GET", fileSpec, String.Empty);

            
            SubSites = new List<SubSiteInfo>();
            SiteListRawResponse = client.ResourceData;
       
            try
            {
                
                string displayName = String.Empty;
                string siteName = String.Empty;
                string webUrl = String.Empty;
                string siteId = String.Empty;
               
                client.Config("XPath=/json/id");
                siteId = client.Config("XText");

                client.Config("XPath=/json/displayName");
                displayName = client.Config("XText");
                
                client.Config("XPath=/json/webUrl");
                webUrl = client.Config("XText");

                SubSiteInfo info = new SubSiteInfo();
                info.SiteName = displayName;
                info.Id = siteId;
                
                SubSites.Add(info);

            } catch (Exception ex)
            {
                Log.Info($"Error parsing site url {ex.Message}");
                return true;
            }

            return true;
        }

        /// <summary>
        /// Searches every site the user can see and keeps root sites in SubSites, plus the others
        /// when includeSubSites is set. Hub, community, search and a few system sites matched by
        /// URL are always left out. A failure reading the value array returns true with an empty
        /// list, and an entry that can't be read is skipped.
        /// </summary>
        public bool ListSites(bool includeSubSites)
        {
            // list sites first
            string fileSpec = "sites?search=*";

            client.SendCustomRequest("GET", fileSpec, String.Empty);

            SubSites = new List<SubSiteInfo>();
            SiteListRawResponse = client.ResourceData;

            try
            {
                client.Config("XPath=/json/value");
            } catch (Exception ex)
            {
                Log.Info($"Error parsing site list on initial json value {ex.Message}");
                return true;
            }

            string allValueCount = string.Empty;
            try {
                allValueCount = client.Config("XChildCount");
            }
            catch (Exception ex)
            {
                Log.Info($"Error parsing xchildcount {ex.Message}");
                return true;
            }

            int numSites = int.Parse(allValueCount);

            for (int i = 1; i <= numSites; i++)
            {
                string siteName = String.Empty;
                string webUrl = String.Empty;
                string id = String.Empty;

                try
                {

                    client.Config($"XPath=[{i}]/displayName");
                    siteName = client.Config("XText");
                    client.Config("XPath=../..");

                    client.Config($"XPath=[{i}]/id");
                    id = client.Config("XText");
                    client.Config("XPath=../..");

                    client.Config($"XPath=[{i}]/webUrl");
                    webUrl = client.Config("XText");
                    client.Config("XPath=../..");
                } catch (Exception ex)
                {
                    Log.Info($"Exception parsing sitelist {ex.Message}");
                    continue;
                }

                

                
                // keep root ones, personal ones, and ones in /sites/[name]
                if (!webUrl.Contains("/portals/hub")
                   && !webUrl.Contains("/portals/Community")
                   && !webUrl.EndsWith("/search")
                   && !webUrl.EndsWith("/sites/CompliancePolityCenter")
                   && !webUrl.EndsWith("/sites/contentTypeHub")
                   )
                {
                    bool isRootSite = false;
                    try
                    {
                        // Root sites carry a root element; when it is absent the read throws and
                        // the site isn't treated as a root.
                        client.Config($"XPath=[{i}]/root");
                        client.Config("XPath=../..");

                        isRootSite = true;

                    } catch (Exception)
                    {

                    }

                    if (isRootSite || includeSubSites)
                    {
                        SubSiteInfo info = new SubSiteInfo();
                        info.SiteName = siteName;
                        info.Id = id;
                        SubSites.Add(info);
                    }
                }


            }

            return true;
        }

        /// <summary>
        /// Builds the relative path for a checkout or checkin POST on the current item. With Drive
        /// 'd1' and RemoteId 'i9', 'checkout' gives drives/d1/items/i9/checkout; with no drive, the
        /// user's own drive is used.
        /// </summary>
        string GetUrlForCheckOut(string command)
        {
            string url;

                if (!String.IsNullOrEmpty(client.Drive))
                {
                    url = $"drives/{client.Drive}/items/{client.RemoteId}/{command}";
                } else
                {
                    url = $"me/drive/items/{client.RemoteId}/{command}";
                }

            return url;
        }

        /// <summary>
        /// Checks the item out on the server. A 500 or 409 response means the file is already
        /// locked, and the command returns false without an exception; other errors are thrown on.
        /// On success the lock token is a new local GUID and the owner is the current OS user name.
        /// </summary>
        public override bool OnFileCheckOut()
        {

            base.OnFileCheckOut();

            this.SetupRemoteId();

            this.EnsureFileIdIsSet();

            return IssueCommand("CheckOut", () =>
            {
                String checkOutPath = GetUrlForCheckOut("checkout");

                try
                {
                    client.SendCustomRequest("POST", checkOutPath, "{}");
                } catch (ZenleRixOnedriveException)
                {
                    String errorCode = GetHttpErrorCode(client.Config("StatusLine"));
                    if (errorCode == "500" || errorCode == "409")
                    {
                        // 500 means the file is locked, so fail command
                        Log.Info($"File '{RemoteFileInfo.FileSpec}' is already locked, status='{errorCode}'");
                        return false;
                    } else
                    {
                        throw;
                    }
                    
                }
              
                Log.Info("Checked out file " + RemoteFileInfo.FileSpec);

                CheckoutInfo.Token = Utility.GuidCreate();
                string userName = Environment.UserName;
                CheckoutInfo.Owner = userName;
                return true;
            });
        }

        public override bool OnFileCheckOutInfo()
        {
            bool success = false;

            base.OnFileCheckOutInfo();

            if (this.FileGetInfo())
            {
                success = true;

                string currentUser = siteParams.GetLockOwner().ToLower();
                String lockUser = CheckoutInfo.Owner; // null if not locked
                if (!String.IsNullOrEmpty(lockUser))
                {
                    lockUser = lockUser.ToLower();
                    CheckoutInfo.LockedByMe = lockUser.Contains(currentUser);
                }
                
                Log.Info($"Lock Info: {CheckoutInfo.Owner} Token: {CheckoutInfo.Token} Locked By Me: {CheckoutInfo.LockedByMe}");
            }

            return success;
        }

        /// <summary>
        /// Checks the addressed item back in with a POST to its checkin path.
        /// </summary>
        public override bool OnFileCheckIn()
        {
            base.OnFileCheckIn();
            
            this.SetupRemoteId();

            return IssueCommand("CheckIn", () =>
            {
                String checkInPath = GetUrlForCheckOut("checkin");

                client.SendCustomRequest("POST", checkInPath, "{}");
                Log.Info("Checked in file " + RemoteFileInfo.FileSpec);
                return true;
            });
        }

        // Set configuration commands - like StartByte
        public override void OnSetConfig(string command)
        {
            // Passes the setting string straight to the Onedrive component.
            client.Config(command);
        }
        
        public override bool OnGetQuota()
        {
            return GetAccountInfo();
        }

        /// <summary>
        /// Reads quota from the first drive returned by GetDriveInfo; with TotalSpace 1000 and
        /// UsedSpace 400, FreeSpace becomes 600. A total of zero or less, or used space at or above
        /// the total, returns false and leaves TotalSpace and FreeSpace unchanged.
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

                    long freeSpace = driveInfo.TotalSpace - driveInfo.UsedSpace;
                    if (freeSpace <= 0)
                    {
                        return false;
                    }

                    TotalSpace = driveInfo.TotalSpace;

                    FreeSpace = freeSpace;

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


        



    }
}
