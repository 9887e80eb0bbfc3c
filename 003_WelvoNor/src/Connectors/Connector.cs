using System;
using System.Collections.Generic;
using System.IO;
using WelvoNor.Properties;

namespace WelvoNor.Connectors
{
    /// <summary>
    /// Base of every connector. The public operations run the connector's On... overridable through
    /// IssueCommand, which logs, catches errors, lets the connector ask for a retry, and raises the
    /// transfer, error and remote-file events that ConnectorManager passes on.
    /// </summary>
    public abstract class Connector : IDisposable
    {
        /// <summary>
        /// Receives downloaded data: offset of the chunk in the file, the buffer and its used length.
        /// </summary>
        public delegate bool DownloadDataCallback(long offset, byte[] array, int length);

        protected const string HTTP_STATUS_CONFLICT = "409";

        /// <summary>
        /// Shared by every connector, for work that only one connection may do at a time.
        /// </summary>
        protected static object AllConnectorsLock = new object();

        public SiteParams siteParams;
        public UserParams userParams;
        protected LoggerInstance Log;
        protected Logger logger;

        protected DirListEventArgs dirListEventArgs = new DirListEventArgs();
        protected TransferEventArgs transferEventArgs = new TransferEventArgs();

        private bool _initialized = false;

        #region Events
        public event DirListWriteItem OnDirListWriteItem;
        public event OnTransferHandler OnTransfer;
        public event OnTransferStartHandler OnTransferStart;
        public event OnTransferEndHandler OnTransferEnd;
        public event DownloadDataCallback OnDownloadData;
        public event OnErrorHandler OnError;
        public event OnRemoteFilePreprocessHandler OnRemoteFilePreprocess;
        public event OnRemoteFileActionHandler OnRemoteFileAction;
        public event OnRemoteFileErrorHandler OnRemoteFileError;
        #endregion

        #region State
        public string ConnectionId { get; protected set; }
        public bool IsMainConnection { get; set; } = true;
        public bool ConnectionValid { get; set; }
        public bool SupportsTransferCallback { get; set; } = true;
        public bool SupportsChangeList { get; set; }
        public bool ChangeListHasFileSpec { get; set; }

        public ConnectorFileInfo RemoteFileInfo = new ConnectorFileInfo();
        public string LocalFile { get; set; }
        public FileStream LocalFileStream { get; set; }
        public string DestinationFileSpec { get; set; }
        public string DestinationFolderId { get; set; }
        public bool DestinationExists { get; set; }
        public bool ReplaceExisting { get; set; }

        /// <summary>
        /// A field, so that OnRemoteFilePreprocess/OnRemoteFileError can take it by ref.
        /// </summary>
        public FileCheckoutInfo CheckoutInfo = new FileCheckoutInfo();

        public List<ConnectorChange> Changes { get; set; } = new List<ConnectorChange>();
        public FileChangeInfo ChangeInfo { get; set; } = new FileChangeInfo();

        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;
        public uint SubErrorCode { get; set; }
        public int HttpError { get; set; }
        public HostKeyInfo ServerHostKeyInfo { get; set; }

        public object UserObject { get; set; }
        public object UserParam { get; set; }

        /// <summary>
        /// Authorization header value shared with clones.
        /// </summary>
        public string Authorization { get; set; }

        /// <summary>
        /// Runtime licence handed to the components; none exists here.
        /// </summary>
        protected string IPWorksRuntimeLicense { get; set; } = string.Empty;

        /// <summary>
        /// A component Config() setting naming this program as the HTTP user agent.
        /// </summary>
        protected string UserAgent { get { return "UserAgent=" + Utility.GetApplicationName() + "/" + Utility.GetAppVersion(); } }
        #endregion

        protected Connector(SiteParams siteParameters, UserParams userParameters, Logger theLogger, string id)
        {
            siteParams = siteParameters;
            userParams = userParameters;
            logger = theLogger;
            ConnectionId = id;
            Log = new LoggerInstance(theLogger, Logger.SubSystem.Connector);
        }

        #region Overridables
        public virtual bool OnOneTimeInitialize() { return true; }
        public virtual bool OnConnect(bool initialConnect) { return true; }
        public virtual void OnCloneConnector(Connector cloneObject)
        {
            Authorization = cloneObject.Authorization;
            ChangeInfo = cloneObject.ChangeInfo;
        }
        public virtual void OnSetConfig(string command) { }
        public virtual void OnBeforeCommand() { }
        public virtual bool OnBeforeIssueCommand() { return true; }
        public virtual void OnCommandComplete(string command, bool success) { }
        public virtual void OnCommandError(ref bool retryCommand) { }
        public virtual void OnResetConnection() { }
        public virtual bool OnGetQuota() { return false; }
        public virtual bool OnDirectoryList() { return false; }
        public virtual bool OnDirectoryCreate() { return false; }
        public virtual bool OnDirectoryDelete() { return OnFileDelete(); }
        public virtual bool OnFileUpload(string localFileSpec) { return false; }
        public virtual bool OnFileDownload(DownloadDataCallback OnDownloadData) { return false; }
        public virtual bool OnFileDelete() { return false; }
        public virtual bool OnFileRename() { return false; }
        public virtual bool OnFileGetInfo() { return false; }
        public virtual bool OnFileSetInfo() { return false; }
        public virtual bool OnFileCheckOut() { return false; }
        public virtual bool OnFileCheckIn() { return false; }
        public virtual bool OnFileCheckOutInfo() { return false; }
        public virtual bool CanValidateFile(string fileSpec) { return true; }
        #endregion

        #region Connection
        /// <summary>
        /// Runs OnOneTimeInitialize once per connector, then applies the site's ConnectorConfig
        /// settings (one name=value per line) through OnSetConfig.
        /// </summary>
        protected bool Initialize()
        {
            if (_initialized)
                return true;
            _initialized = true;
            if (!OnOneTimeInitialize())
                return false;
            if (!string.IsNullOrEmpty(siteParams.ConnectorConfig))
            {
                foreach (string setting in siteParams.ConnectorConfig.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    OnSetConfig(setting.Trim());
                }
            }
            return true;
        }

        public virtual bool Connect()
        {
            ConnectionValid = false;
            bool success = false;
            try
            {
                Log.Info($"Connecting to '{siteParams.ServerUrl}' with {GetType().Name} ({ConnectionId})");
                success = Initialize() && OnConnect(true);
            }
            catch (Exception ex)
            {
                SetError("Connect failed: " + ex.Message, ex);
            }
            ConnectionValid = success;
            if (!success)
                Log.Error($"Connect failed: {ErrorMessage}");
            return success;
        }

        public virtual bool Disconnect()
        {
            ConnectionValid = false;
            return true;
        }

        /// <summary>
        /// Makes a new connector of the same type that shares this one's session state.
        /// </summary>
        public Connector CloneConnector(string id)
        {
            Connector clone = (Connector)Activator.CreateInstance(GetType(), siteParams, userParams, logger, id);
            clone.IsMainConnection = false;
            clone.Initialize();
            clone.OnCloneConnector(this);
            return clone;
        }

        public void Dispose()
        {
            Disconnect();
        }
        #endregion

        #region Commands
        /// <summary>
        /// Runs one remote command. An exception is logged and kept in ErrorMessage; the connector
        /// may then ask for one retry (unless retry is false), which resets the connection first.
        /// </summary>
        protected bool IssueCommand(string commandName, Func<bool> command, bool retry = true)
        {
            bool success = false;
            bool retried = false;
            while (true)
            {
                bool retryCommand = false;
                HttpError = 0;
                try
                {
                    OnBeforeCommand();
                    if (!OnBeforeIssueCommand())
                    {
                        success = false;
                        break;
                    }
                    Log.Debug($"{commandName} '{RemoteFileInfo.FileSpec}'");
                    success = command();
                    break;
                }
                catch (Exception ex)
                {
                    SetError($"{commandName} '{RemoteFileInfo.FileSpec}' failed: {ex.Message}", ex);
                    retryCommand = retry && !retried;
                    OnCommandError(ref retryCommand);
                    if (HttpError != 0)
                    {
                        OnRemoteFileError?.Invoke(RemoteFileInfo.FileSpec, ref CheckoutInfo, this, HttpError);
                    }
                    if (!retryCommand)
                    {
                        success = false;
                        break;
                    }
                    retried = true;
                    Log.Info($"Retrying {commandName}");
                    OnResetConnection();
                }
            }
            OnCommandComplete(commandName, success);
            return success;
        }

        /// <summary>
        /// Runs a public operation: its overridable inside IssueCommand's error handling, then the
        /// remote-file action event when it succeeded.
        /// </summary>
        private bool RunAction(Func<bool> operation, ConnectorActionType actionType, bool preprocess)
        {
            ErrorMessage = string.Empty;
            if (preprocess)
            {
                OnRemoteFilePreprocess?.Invoke(RemoteFileInfo.FileSpec, ref CheckoutInfo);
            }
            bool success = IssueCommand(actionType.ToString(), operation);
            if (success)
            {
                OnRemoteFileAction?.Invoke(new ConnectorAction { Type = actionType, RemoteFileInfo = RemoteFileInfo.Clone(), DestinationFileSpec = DestinationFileSpec });
            }
            return success;
        }

        public virtual bool DirectoryList()
        {
            ErrorMessage = string.Empty;
            dirListEventArgs.FileIndex = 0;
            return IssueCommand("DirectoryList", OnDirectoryList);
        }

        public virtual bool DirectoryCreate()
        {
            return RunAction(OnDirectoryCreate, ConnectorActionType.DirectoryCreated, false);
        }

        public virtual bool DirectoryDelete()
        {
            return RunAction(OnDirectoryDelete, ConnectorActionType.DirectoryDeleted, true);
        }

        public virtual bool FileUpload(string localFileSpec)
        {
            OnTransferStartHandler(true);
            bool success = RunAction(() => OnFileUpload(localFileSpec), ConnectorActionType.FileUploaded, true);
            OnTransferEndHandler(success);
            LocalFileStream = null;
            return success;
        }

        /// <summary>
        /// A null callback means the data goes to LocalFile (or LocalFileStream); otherwise the
        /// callback, or the handlers of OnDownloadData, receive it.
        /// </summary>
        public virtual bool FileDownload(DownloadDataCallback OnDownloadData)
        {
            DownloadDataCallback callback = OnDownloadData ?? this.OnDownloadData;
            OnTransferStartHandler(false);
            bool success = RunAction(() => OnFileDownload(callback), ConnectorActionType.FileDownloaded, false);
            OnTransferEndHandler(success);
            // Handlers are attached per download on a pooled connector, so they go after it.
            this.OnDownloadData = null;
            LocalFileStream = null;
            return success;
        }

        public virtual bool FileDelete()
        {
            return RunAction(OnFileDelete, ConnectorActionType.FileDeleted, true);
        }

        public virtual bool FileRename()
        {
            return RunAction(OnFileRename, ConnectorActionType.FileRenamed, true);
        }

        public virtual bool FileGetInfo()
        {
            ErrorMessage = string.Empty;
            return IssueCommand("FileGetInfo", OnFileGetInfo);
        }

        public virtual bool FileSetInfo()
        {
            return RunAction(OnFileSetInfo, ConnectorActionType.FileAttributesChanged, true);
        }

        public virtual bool FileCheckOut()
        {
            return RunAction(OnFileCheckOut, ConnectorActionType.FileCheckedOut, false);
        }

        public virtual bool FileCheckIn()
        {
            return RunAction(OnFileCheckIn, ConnectorActionType.FileCheckedIn, false);
        }

        public virtual bool FileCheckOutInfo()
        {
            ErrorMessage = string.Empty;
            return IssueCommand("FileCheckOutInfo", OnFileCheckOutInfo);
        }

        /// <summary>
        /// Fills Changes with what changed on the server since the last call; only connectors with a
        /// change list override it.
        /// </summary>
        public virtual bool ListChanges()
        {
            Changes.Clear();
            return false;
        }

        public virtual bool GetQuota()
        {
            ErrorMessage = string.Empty;
            return IssueCommand("GetQuota", OnGetQuota);
        }
        #endregion

        #region Helpers for connectors
        /// <summary>
        /// Passes one listing entry to the OnDirListWriteItem handlers; false means stop listing.
        /// </summary>
        protected bool OnDirListHandler(DirListEventArgs e)
        {
            e.UserObject = UserObject;
            e.UserParam = UserParam;
            bool proceed = OnDirListWriteItem == null || OnDirListWriteItem(this, e);
            e.FileIndex++;
            return proceed;
        }

        protected void OnTransferHandler(TransferEventArgs e)
        {
            e.TimeLastUpdated = DateTime.Now;
            double seconds = (e.TimeLastUpdated - e.StartTime).TotalSeconds;
            e.TotalBytes = e.BytesTransferred;
            if (seconds > 0)
                e.TransferSpeed = (int)(e.BytesTransferred / seconds);
            OnTransfer?.Invoke(this, e);
        }

        protected void OnTransferStartHandler(bool uploading)
        {
            transferEventArgs = new TransferEventArgs();
            transferEventArgs.FileSpec = RemoteFileInfo.FileSpec;
            transferEventArgs.Uploading = uploading;
            transferEventArgs.FileLength = RemoteFileInfo.FileLength;
            transferEventArgs.StartTime = DateTime.Now;
            transferEventArgs.TimeLastUpdated = transferEventArgs.StartTime;
            transferEventArgs.TransferInProgress = true;
            transferEventArgs.ProceedWithTransfer = true;
            OnTransferStart?.Invoke(this, transferEventArgs);
        }

        protected void OnTransferEndHandler(bool success)
        {
            transferEventArgs.TransferInProgress = false;
            transferEventArgs.TransferSucceeded = success;
            transferEventArgs.TimeLastUpdated = DateTime.Now;
            if (success)
                transferEventArgs.PercentDone = 100;
            OnTransferEnd?.Invoke(this, transferEventArgs);
        }

        protected void OnErrorHandler(string errorTitle, string errorMessage)
        {
            Log.Error($"{errorTitle}: {errorMessage}");
            OnError?.Invoke(errorTitle, errorMessage);
        }

        protected void SetError(string errorMessage, Exception ex = null)
        {
            ErrorMessage = errorMessage;
            if (ex != null)
                Log.Error(errorMessage, ex);
            else
                Log.Error(errorMessage);
        }

        /// <summary>
        /// The stream for a transfer: LocalFileStream when the caller gave one, else the file opened
        /// for reading (upload) or created (download). It is kept in LocalFileStream.
        /// </summary>
        protected FileStream OpenFileStream(string fileSpec)
        {
            if (LocalFileStream == null || !LocalFileStream.CanWrite && !LocalFileStream.CanRead)
            {
                LocalFileStream = transferEventArgs.Uploading
                    ? new FileStream(fileSpec, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                    : new FileStream(fileSpec, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            return LocalFileStream;
        }

        /// <summary>
        /// Sets rootDir to the site's root folder, in forward-slash form, when one is enabled.
        /// </summary>
        protected void GetRootFolder(ref string rootDir)
        {
            if (siteParams.RootFolderEnable && !string.IsNullOrEmpty(siteParams.RootFolder))
            {
                rootDir = Utility.UnixStylePath(siteParams.RootFolder);
                Log.Info("Rooting drive in folder '" + rootDir + "'");
            }
        }

        protected bool IsRootFolder()
        {
            return Utility.IsRootFolder(RemoteFileInfo.FileSpec);
        }

        protected bool IsFolder()
        {
            return RemoteFileInfo.IsDirectory;
        }

        /// <summary>
        /// Adds the "Shared with me" folder to a listing of the root when the site asks for it.
        /// </summary>
        protected void AddSharedWithMe()
        {
            if (!IsRootFolder() || !siteParams.IncludeSharedWithMe)
                return;
            dirListEventArgs.FileInfo.Initialize();
            dirListEventArgs.FileInfo.FileSpec = Resources.SharedWithMe;
            dirListEventArgs.FileInfo.SetDirectory(true);
            dirListEventArgs.FileInfo.Flags = ConnectorFileFlags.IsSharedWithMe;
            dirListEventArgs.FileInfo.LastModifiedTime = DateTime.UtcNow;
            dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;
            dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
            OnDirListHandler(dirListEventArgs);
        }

        /// <summary>
        /// The status code from an HTTP status line, e.g. "409" from "HTTP/1.1 409 Conflict".
        /// </summary>
        protected string GetHttpErrorCode(string statusLine)
        {
            if (string.IsNullOrEmpty(statusLine))
                return string.Empty;
            string[] parts = statusLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 1 ? parts[1] : string.Empty;
        }

        /// <summary>
        /// The components' Config() setting for their log level: 3 with component debugging on,
        /// 2 when asked for verbose output, else 1.
        /// </summary>
        protected string GetIpworksLoggingLevel(bool verbose = false)
        {
            int level = userParams.LogIpworksDebug ? 3 : (verbose ? 2 : 1);
            return "LogLevel=" + level;
        }

        protected void LogIPWorks(int logLevel, string logType, string message)
        {
            if (userParams.LogIpworksDebug)
                Log.Debug($"[{logType}:{logLevel}] {message}");
        }
        #endregion

        #region Proxy and certificates
        /// <summary>
        /// The user's proxy, as the components take it: null when the site bypasses it or none is
        /// set (ProxyType 0, no auto-detection). ProxyType 1 to 3 are an HTTP tunnel, SOCKS4 and
        /// SOCKS5; 4 is an HTTP proxy, used as a tunnel by the components that have no proxy setting.
        /// </summary>
        protected nsoftware.IPWorks.Firewall ProxyServer
        {
            get
            {
                if (siteParams.BypassProxyServer || (userParams.ProxyType == 0 && !userParams.ProxyAutoDetect))
                    return null;
                int.TryParse(userParams.ProxyPort, out int port);
                return new nsoftware.IPWorks.Firewall
                {
                    AutoDetect = userParams.ProxyAutoDetect,
                    FirewallType = userParams.ProxyType == 4 ? nsoftware.IPWorks.FirewallTypes.fwTunnel : (nsoftware.IPWorks.FirewallTypes)userParams.ProxyType,
                    Host = userParams.ProxyHost ?? string.Empty,
                    Port = port,
                    User = userParams.ProxyUserName ?? string.Empty,
                    Password = userParams.ProxyPassWord ?? string.Empty,
                };
            }
        }

        // the Google application that the Google Drive and Google Storage connectors sign in with;
        // placeholders like the other connectors' client ids
        protected const string GOOGLE_CLIENT_ID = "YOUR_GOOGLE_CLIENT_ID";
        protected const string GOOGLE_CLIENT_SECRET = "YOUR_GOOGLE_CLIENT_SECRET";
        protected const string GOOGLE_AUTHORIZATION_URL = "https://accounts.google.com/o/oauth2/auth";
        protected const string GOOGLE_TOKEN_URL = "https://oauth2.googleapis.com/token";

        /// <summary>
        /// ProxyServer for the cloud components (ZenleRix), which take the same firewall types.
        /// </summary>
        protected nsoftware.ZenleRix.Firewall ProxyServerCloud
        {
            get
            {
                nsoftware.IPWorks.Firewall firewall = ProxyServer;
                if (firewall == null)
                    return null;
                return new nsoftware.ZenleRix.Firewall
                {
                    AutoDetect = firewall.AutoDetect,
                    FirewallType = (nsoftware.ZenleRix.FirewallTypes)(int)firewall.FirewallType,
                    Host = firewall.Host,
                    Port = firewall.Port,
                    User = firewall.User,
                    Password = firewall.Password,
                };
            }
        }

        /// <summary>
        /// ProxyServer for the Sftp client; null when there is none.
        /// </summary>
        protected Rebex.Net.Proxy ProxyRebex
        {
            get
            {
                nsoftware.IPWorks.Firewall firewall = ProxyServer;
                if (firewall == null)
                    return null;
                Rebex.Net.ProxyType proxyType = firewall.FirewallType switch
                {
                    nsoftware.IPWorks.FirewallTypes.fwTunnel => Rebex.Net.ProxyType.HttpConnect,
                    nsoftware.IPWorks.FirewallTypes.fwSOCKS4 => Rebex.Net.ProxyType.Socks4,
                    nsoftware.IPWorks.FirewallTypes.fwSOCKS5 => Rebex.Net.ProxyType.Socks5,
                    _ => Rebex.Net.ProxyType.None,
                };
                return new Rebex.Net.Proxy(proxyType, firewall.Host, firewall.Port,
                    string.IsNullOrEmpty(firewall.User) ? null : new System.Net.NetworkCredential(firewall.User, firewall.Password));
            }
        }

        /// <summary>
        /// ProxyServer for the Ftp client, which takes the same proxy types as the Sftp client.
        /// </summary>
        protected Rebex.Net.Proxy ProxyFtp { get { return ProxyRebex; } }

        /// <summary>
        /// The server certificate that the user accepted (CertificateToAcceptFromServer), and the
        /// client certificate of the site with its chain; set by LoadCertificates.
        /// </summary>
        protected nsoftware.IPWorks.Certificate ServerCertificate { get; set; }
        protected nsoftware.IPWorks.Certificate UserCertificate { get; set; }
        protected System.Security.Cryptography.X509Certificates.X509Certificate2Collection _certificateChain;

        /// <summary>
        /// Loads the client certificate (CertificateFile, a PFX holding the key and its chain) when
        /// the site enables it, and the accepted server certificate (base64 of its DER encoding).
        /// </summary>
        protected void LoadCertificates()
        {
            UserCertificate = null;
            _certificateChain = null;
            ServerCertificate = null;
            if (siteParams.CertificateEnable && !string.IsNullOrEmpty(siteParams.CertificateFile))
            {
                Log.Info($"Loading client certificate '{siteParams.CertificateFile}'");
                UserCertificate = new nsoftware.IPWorks.Certificate(nsoftware.IPWorks.CertStoreTypes.cstAuto, siteParams.CertificateFile, siteParams.CertificatePassword ?? string.Empty, "*");
                _certificateChain = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12CollectionFromFile(siteParams.CertificateFile, siteParams.CertificatePassword);
            }
            if (!string.IsNullOrEmpty(siteParams.CertificateToAcceptFromServer))
            {
                ServerCertificate = new nsoftware.IPWorks.Certificate(Convert.FromBase64String(siteParams.CertificateToAcceptFromServer));
            }
        }

        /// <summary>
        /// A server certificate is accepted when the platform finds it valid (status "OK"), when the
        /// site accepts any certificate, or when it is the one the user accepted (its base64 DER).
        /// </summary>
        protected bool CertificateValidate(string subject, string issuer, string encoded, string status)
        {
            bool accept = status == "OK" || siteParams.CertificateAutoAccept ||
                          (!string.IsNullOrEmpty(siteParams.CertificateToAcceptFromServer) && siteParams.CertificateToAcceptFromServer == encoded);
            if (!accept)
                Log.Error($"Server certificate '{subject}' issued by '{issuer}' refused: {status}");
            return accept;
        }

        protected bool CertificateValidate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            return CertificateValidate(certificate.Subject, certificate.Issuer, Convert.ToBase64String(certificate.RawData),
                                       certificate.Verify() ? "OK" : "certificate chain is not trusted");
        }
        #endregion

        #region OneDrive connector
        /// <summary>
        /// The value of the named response header (case-insensitive), the first one when it repeats;
        /// false and an empty string when the response has none.
        /// </summary>
        protected bool GetHeader(nsoftware.ZenleRix.HeaderList headers, string name, out string value)
        {
            value = string.Empty;
            if (headers == null)
                return false;
            foreach (nsoftware.ZenleRix.Header header in headers)
            {
                if (string.Equals(header.Field, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = header.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// SubErrorCode values, from the program's error codes.
        /// </summary>
        protected static class ERRSubError
        {
            public const uint ERROR_OAUTH_FAILED = (uint)WDErrorCode.AuthenticationFailed;
        }
        #endregion
    }
}
