/*
 * Carries out the connector's remote file operations over WebDAV through an IPWorks Webdav
 * component. OnOneTimeInitialize builds and configures that component once, with its event
 * handlers, proxy, credentials and config strings. Each operation then wraps a component call in
 * IssueCommand, using a URL built from serverUrl, rootDir and the current RemoteFileInfo. Results
 * come back through events: Dav_OnResourceProperties fills RemoteFileInfo and CheckoutInfo from
 * each PROPFIND response and, while _listingDirectory is set, passes each child entry to
 * OnDirListHandler. After a 401, OnCommandError picks the authentication scheme from the
 * WWW-Authenticate headers, and SetupLockToken adds the held lock token as an If header before
 * writes.
 */
using nsoftware.IPWorks;
using ZalneTec;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace WelvoNor.Connectors
{
    public class ConnectorWebDAV : Connector
    {
        private Webdav dav;
        private string? serverUrl;
        /// <summary>
        /// True only while OnDirectoryList runs, so property events from other queries update
        /// RemoteFileInfo without emitting listing entries.
        /// </summary>
        private bool _listingDirectory;
        private bool _detectedAuthScheme = false;

        /// <summary>
        /// URL of the folder being listed; a depth-1 response also contains the folder itself, and
        /// that entry is recognised by comparing against this value.
        /// </summary>
        private string _directoryUri = string.Empty;
        /// <summary>
        /// Prefix joined with every remote path in FormatRemoteFile; starts as "/" and is passed by
        /// ref to GetRootFolder during initialization, which may replace it.
        /// </summary>
        private string rootDir = "/";
        /// <summary>
        /// Holds the Server header captured while handling a 401 in OnCommandError, and is copied
        /// into clones; empty until such a response is seen.
        /// </summary>
        private string _serverType = string.Empty;
        private bool _inConnect = false;

        /// <summary>
        /// Case-sensitive substring test on the captured Server header, so it is false before the
        /// first 401 has been processed.
        /// </summary>
        public bool IsBRADETOServer { get { return _serverType.Contains("BRADETO"); } }


        /// <summary>
        /// Scheme handed to clones in OnCommandError; it is assigned only for BRADETO servers, and
        /// otherwise keeps its default value.
        /// </summary>
        private WebdavAuthSchemes _webdavAuthScheme;

        public ConnectorWebDAV(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) :
            base(siteParameters, userParameters, logger, id)
        { }

        /// <summary>
        /// One-time setup of the Webdav component; every other method assumes dav exists, so this
        /// must run before any command or clone.
        /// </summary>
        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();
            SupportsTransferCallback = false;

            dav = new Webdav();
            dav.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";
            // Only the main connection logs the library build info.
            if (IsMainConnection)
            {
                string info = dav.Config("BuildInfo");
                Log.Info($"ipWorks: {info}");
            }
            dav.OnError += OnDavError;
            dav.Config(GetIpworksLoggingLevel());
            dav.OnLog += OnIPWorksLogHandler;
            dav.OnSSLServerAuthentication += OnSSLServerAuthentication;
            dav.OnTransfer += Dav_OnTransfer;
            // Requests start unauthenticated, so the server's first 401 carries the
            // WWW-Authenticate headers that OnCommandError inspects to pick a scheme.
            dav.AuthScheme = WebdavAuthSchemes.authNone;
            // Proxy type 4 is applied through the component's Proxy settings, with credentials
            // only when set and no SSL to the proxy; any other type hands the ProxyServer object
            // to Firewall when one exists.
            if (userParams.ProxyType == 4)
            {
                dav.Proxy.Server = ProxyServer.Host;
                dav.Proxy.Port = ProxyServer.Port;
                if (!string.IsNullOrEmpty(userParams.ProxyUserName))
                    dav.Proxy.User = userParams.ProxyUserName;
                if (!string.IsNullOrEmpty(userParams.ProxyPassWord))
                    dav.Proxy.Password = userParams.ProxyPassWord;
                dav.Proxy.SSL = ProxySSLTypes.psNever;
            }
            else
            {
                if (ProxyServer is not null)
                {
                    dav.Firewall = ProxyServer;
                }
            }
            dav.User = siteParams.UserName;
            dav.Password = siteParams.PassWord;
            dav.OnResourceProperties += new Webdav.OnResourcePropertiesHandler(Dav_OnResourceProperties);
            dav.FollowRedirects = WebdavFollowRedirects.frAlways;
            dav.Config("UserAgent=WebDrive DAV");
            dav.Config("EncodeURL=true");
            dav.Config("ReuseSSLSession=true");
            // Trailing slashes are trimmed so GetUrl can append the formatted remote path straight
            // after the server URL.
            serverUrl = siteParams.ServerUrl.TrimEnd('/');
            // When cookies are not persisted, the cookie limit is set to zero here, and
            // OnBeforeCommand also clears the cookie collection before each command.
            if (!siteParams.PersistSessionCookies)
                dav.Config("MaxHTTPCookies=0"); // Zero disables it
            GetRootFolder(ref rootDir);

            return true;
        }

        /// <summary>
        /// Progress is copied into the inherited transferEventArgs object, which is refilled on
        /// every event rather than created anew, and then forwarded.
        /// </summary>
        private void Dav_OnTransfer(object? sender, WebdavTransferEventArgs e)
        {
            transferEventArgs.PercentDone = e.PercentDone;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            OnTransferHandler(transferEventArgs);
        }

        /// <summary>
        /// Passes a raw configuration string straight to the Webdav component.
        /// </summary>
        public override void OnSetConfig(string command)
        {
            dav.Config(command);
        }

        /// <summary>
        /// Copies the detected server type and auth scheme from the source connector, then
        /// reapplies credentials and certificates and marks the connection valid without sending a
        /// request. The cast throws if the source is not a WebDAV connector, and dav must already
        /// have been created by OnOneTimeInitialize.
        /// </summary>
        public override void OnCloneConnector(Connector cloneObject)
        {
            var clone = (ConnectorWebDAV)cloneObject;
            base.OnCloneConnector(cloneObject);
            _serverType = clone._serverType;
            _webdavAuthScheme = clone._webdavAuthScheme;
            dav.AuthScheme = _webdavAuthScheme;
            dav.User = siteParams.UserName;
            dav.Password = siteParams.PassWord;
            LoadCertificates();
            SetClientCertificates();
            ConnectionValid = true;
        }

        /// <summary>
        /// A missing property reaches the ISO 8601 parser as an empty string.
        /// </summary>
        private DateTime GetDateProperty(string propName)
        {
            return Utility.ParseTimeISO8601(GetProperty(propName));
        }

        /// <summary>
        /// Returns an empty string when the component throws IPWorksWebdavException for the name;
        /// other exception types propagate.
        /// </summary>
        private string GetProperty(string propName)
        {
            string propVal = string.Empty;
            try
            {
                propVal = dav.GetProperty(propName);
            }
            catch (IPWorksWebdavException) { }
            return propVal;
        }


        /// <summary>
        /// Runs for each resource in a PROPFIND response and reads that resource's properties back
        /// from dav. Everything sits under a catch-all that logs, so a bad property value does not
        /// escape into the component's call.
        /// </summary>
        private void Dav_OnResourceProperties(object? sender, WebdavResourcePropertiesEventArgs e)
        {
            Log.Debug($" DAVResource uri={e.ResourceURI} Props={e.ResourceProperties}");
            try
            {
                // While _inConnect is true, responses are ignored and RemoteFileInfo is left
                // untouched.
                if (_inConnect)
                {
                    return;
                }
                if (dav.Properties == null || dav.Properties.Count == 0)
                {
                    Log.Debug($"No propierties for resource {e.ResourceURI} ignore it");
                    return;
                }

                Log.Debug($"Property count {dav.Properties.Count} for {e.ResourceURI}");
                foreach (DAVProperty p in dav.Properties)
                {
                    Log.Debug($"Name: {p.Name} Status: {p.Status} Value: {p.Value}");
                }
                // Lock fields are reset first, so a resource without an active lock does not
                // inherit the previous resource's token or owner.
                CheckoutInfo.Token = string.Empty;
                CheckoutInfo.Owner = string.Empty;
                string lockDiscovery = GetProperty("lockdiscovery");
                if (!string.IsNullOrEmpty(lockDiscovery))
                {
                    try
                    {
                        // If reading the token path throws, the outer catch skips both owner
                        // lookups, leaving Token and Owner empty.
                        Xml xml = new Xml();
                        xml.InputData = lockDiscovery;
                        xml.Parse();
                        xml.XPath = "/activelock/locktoken/href";
                        CheckoutInfo.Token = xml.XText;
                        try
                        {
                            xml.XPath = "/activelock/owner/href";
                            CheckoutInfo.Owner = xml.XText;
                        }
                        catch (Exception)
                        {
                            Log.Debug("Trap looking for owner/href");
                        }
                        try // Owner may not have a /href
                        {
                            if (string.IsNullOrEmpty(CheckoutInfo.Owner))
                            {
                                xml.XPath = "/activelock/owner";
                                CheckoutInfo.Owner = xml.XText;
                            }
                        }
                        catch (Exception)
                        {
                            Log.Debug("Trap looking for activelock/owner");
                        }
                    }
                    catch (Exception)
                    {
                        Log.Debug("Trap looking for locktocken/href");
                    }

                    Log.Debug($"LOCKINFO: Owner: {CheckoutInfo.Owner} Token: {CheckoutInfo.Token}");
                }
                else
                {
                    Log.Debug("Lockdiscovery is null or empty");
                }

                long fileLength;
                // A missing or non-numeric length fails TryParse, which leaves fileLength at 0, so
                // folders usually report length 0.
                long.TryParse(GetProperty("getcontentlength"), out fileLength);
                RemoteFileInfo.FileLength = fileLength;

                // A resource counts as a folder if iscollection is "1" or resourcetype mentions
                // collection; either property alone is enough.
                bool bIsDirectory = false;
                if (GetProperty("iscollection") == "1")
                {
                    bIsDirectory = true;
                }
                else
                {
                    if (GetProperty("resourcetype").Contains("collection"))
                    {
                        bIsDirectory = true;
                    }
                }
                FileAttributes newFileAttributes = FileAttributes.None;
                if (bIsDirectory)
                {
                    newFileAttributes |= FileAttributes.Directory;
                }

                string attribs;
                // The BRADETO property is tried first; the Win32 one is read only when that is
                // absent.
                if (GetProperty("BRADETO_fileattributes", out attribs) || GetProperty("win32fileattributes", out attribs))
                {
                    if (!string.IsNullOrEmpty(attribs))
                    {
                        // The value is read as hexadecimal and ORed in, so a Directory bit set
                        // above is kept. For example "20" gives 0x20, Archive. A non-hex value
                        // throws FormatException, which the outer catch logs, leaving the length
                        // set but times and attributes from before.
                        newFileAttributes |= (FileAttributes)Convert.ToInt32(attribs, 16);
                    }
                }

                RemoteFileInfo.LastModifiedTime = GetDateProperty("getlastmodified");
                RemoteFileInfo.CreationTime = GetDateProperty("creationdate");
                // No access time is requested, so the last-modified time stands in for it.
                RemoteFileInfo.LastAccessTime = RemoteFileInfo.LastModifiedTime;
                RemoteFileInfo.FileAttributes = newFileAttributes;

                if (_listingDirectory)
                {
                    // A '+' is escaped as %2b before decoding because UrlDecode turns '+' into a
                    // space; "a+b.txt" therefore stays "a+b.txt" instead of "a b.txt".
                    string path = System.Web.HttpUtility.UrlDecode(e.ResourceURI.Replace("+","%2b"), System.Text.Encoding.UTF8);
                    if (DalleVel.SRUrl.UrlsMatch(path, _directoryUri))
                        return;  // Ignore the directory itself
                    // dirListEventArgs is one shared object, refilled for each entry immediately
                    // before the handler is called.
                    dirListEventArgs.FileInfo.FileSpec = Utility.GetFileName(path);
                    dirListEventArgs.FileInfo.FileAttributes = newFileAttributes;
                    dirListEventArgs.FileInfo.LastModifiedTime = RemoteFileInfo.LastModifiedTime;
                    dirListEventArgs.FileInfo.CreationTime = RemoteFileInfo.CreationTime;
                    dirListEventArgs.FileInfo.LastAccessTime = RemoteFileInfo.LastModifiedTime;
                    dirListEventArgs.FileInfo.FileLength = RemoteFileInfo.FileLength;
                    OnDirListHandler(dirListEventArgs);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error processing dav properties for '{RemoteFileInfo.FileSpec}'", ex);
            }
        }

        public void OnIPWorksLogHandler(object? sender, WebdavLogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        /// <summary>
        /// The accept decision for the server certificate is delegated entirely to
        /// CertificateValidate.
        /// </summary>
        private void OnSSLServerAuthentication(object? sender, WebdavSSLServerAuthenticationEventArgs e)
        {
            e.Accept = CertificateValidate(e.CertSubject, e.CertIssuer, e.CertEncoded, e.Status);
        }


        /// <summary>
        /// Component error 280 is logged only at verbose level; every other code is logged at info
        /// level.
        /// </summary>
        private void OnDavError(object? Sender, WebdavErrorEventArgs e)
        {
            if (e.ErrorCode == 280)
            {
                Log.Verbose($"    Dav Error: ({e.ErrorCode}) {e.Description}");
            }
            else
            {
                Log.Info(
                    $"    Dav Error: ({e.ErrorCode}) {e.Description}");
            }
        }

        /// <summary>
        /// Overload that reports whether the component returned the property without throwing; the
        /// attribute lookup uses this to decide whether to fall through from the BRADETO name to
        /// the Win32 name.
        /// </summary>
        private bool GetProperty(string propertyName, out string propertyValue)
        {
            bool found = false;
            propertyValue = string.Empty;
            try
            {
                propertyValue = dav.GetProperty(propertyName);
                found = true;
            }
            catch (IPWorksWebdavException) { }
            return found;
        }


        /// <summary>
        /// Takes the second space-separated token of the status line, e.g. "HTTP/1.1 412
        /// Precondition Failed" gives 412; a missing or non-numeric token gives 0.
        /// </summary>
        public int GetHttpCode()
        {
            int code = 0;
            try
            {
                var parts = dav.StatusLine.Split(' ');
                code = int.Parse(parts[1]);
            }
            catch (Exception) { }
            return code;
        }


        /// <summary>
        /// Records the HTTP status in HttpError and, on 401, chooses dav.AuthScheme from the
        /// response headers. For example, a server offering Basic and NTLM gets Negotiate. With
        /// ChooseBasicAuthAlways set, or on a BRADETO server, it gets Basic. A status line that
        /// cannot be parsed is logged and HttpError keeps its old value.
        /// </summary>
        public override void OnCommandError(ref bool retryCommand)
        {
            string statusLine = dav.StatusLine;
            try
            {
                Log.Info($"Command error: {statusLine}");
                var parseStatus = statusLine.Split(' ');
                int errorCode = int.Parse(parseStatus[1]);
                HttpError = errorCode;
                if (errorCode == 401) // authentication error
                {
                    bool bHasBasic = false;
                    bool bHasNTLM = false;
                    bool bHasDigest = false;
                    string schemes = string.Empty;
                    foreach (Header h in dav.ParsedHeaders)
                    {
                        if (h.Field.ToLower() == "www-authenticate")
                        {
                            var value = h.Value.ToLower();
                            if (value.Contains("basic"))
                            {
                                bHasBasic = true;
                                schemes += "Basic,";
                            }
                            else if (value.Contains("negotiate") | value.Contains("ntlm"))
                            {
                                bHasNTLM = true;
                                schemes += "Windows,";
                            }
                            else if (value.Contains("digest"))
                            {
                                bHasDigest = true;
                                schemes += "Digest,";
                            }
                        }
                        if (h.Field.ToLower() == "server")
                        {
                            Log.Info($"Server Type: {h.Value}");
                            // Captured here so IsBRADETOServer can steer the scheme choice below
                            // and clones can inherit it.
                            _serverType = h.Value;
                        }
                    }
                    Log.Info($"Server supports the following authentication schemes '{schemes}'");
                    // Later assignments win, giving the precedence Negotiate over Digest over
                    // Basic, before the Basic override and the Basic fallback for headers that
                    // offer no recognised scheme.
                    if (bHasBasic)
                        dav.AuthScheme = WebdavAuthSchemes.authBasic;
                    if (bHasDigest)
                        dav.AuthScheme = WebdavAuthSchemes.authDigest;
                    if (bHasNTLM)
                        dav.AuthScheme = WebdavAuthSchemes.authNegotiate;
                    if ((siteParams.ChooseBasicAuthAlways || IsBRADETOServer) & bHasBasic)
                        dav.AuthScheme = WebdavAuthSchemes.authBasic;
                    if (dav.AuthScheme == WebdavAuthSchemes.authNone) // choose an auth scheme
                        dav.AuthScheme = WebdavAuthSchemes.authBasic;
                    dav.User = siteParams.UserName;
                    dav.Password = siteParams.PassWord;
                    // Negotiate with no user name stops with an error before the scheme is stored
                    // for clones.
                    if (dav.AuthScheme == WebdavAuthSchemes.authNegotiate && string.IsNullOrEmpty(siteParams.UserName))
                    {
                        SetError("Username and password required for Windows authentication");
                        return;
                    }

                    // Kept only for BRADETO servers, so clones reuse the detected scheme.
                    if (IsBRADETOServer)
                        _webdavAuthScheme = dav.AuthScheme;
                }
            }
            catch (Exception ex)
            {
                Log.Info($"Exception processing error message from server {ex.Message}");
            }
        }

        /// <summary>
        /// Probes the root with an unauthenticated depth-0 PROPFIND that is expected to fail, then
        /// picks a scheme from the response headers with the same precedence as OnCommandError.
        /// Unlike OnCommandError, it ignores the BRADETO override and does not store the server
        /// type.
        /// </summary>
        private bool DetectAuthScheme()
        {

            if (_detectedAuthScheme)
                return true;
            Log.Info("Detecting authenication scheme");

            // Attributes are set to Directory for the probe so GetUrl adds a trailing slash to the
            // root URL; the caller's attributes are restored afterwards.
            FileAttributes fileAttribs = RemoteFileInfo.FileAttributes;
            RemoteFileInfo.FileAttributes = FileAttributes.Directory;
            try
            {
                dav.Depth = WebdavDepths.dp0;
                dav.AuthScheme = WebdavAuthSchemes.authNone; // We want to get the 401 so we know what schemes it supports
                dav.FindProperties(GetUrl("/"));
            }
            catch (Exception) { };
            RemoteFileInfo.FileAttributes = fileAttribs;
            bool bHasBasic = false;
            bool bHasNTLM = false;
            bool bHasDigest = false;
            string schemes = string.Empty;
            foreach (Header h in dav.ParsedHeaders)
            {
                if (h.Field.ToLower() == "www-authenticate")
                {
                    var value = h.Value.ToLower();
                    if (value.Contains("basic"))
                    {
                        bHasBasic = true;
                        schemes += "Basic,";
                    }
                    else if (value.Contains("negotiate") | value.Contains("ntlm"))
                    {
                        bHasNTLM = true;
                        schemes += "Windows,";
                    }
                    else if (value.Contains("digest"))
                    {
                        bHasDigest = true;
                        schemes += "Digest,";
                    }
                }
                if (h.Field.ToLower() == "server")
                {
                    Log.Info($"Server Type: {h.Value}");
                }
            }
            Log.Info($"Server supports the following authentication schemes '{schemes}'");
            if (bHasBasic)
                dav.AuthScheme = WebdavAuthSchemes.authBasic;
            if (bHasDigest)
                dav.AuthScheme = WebdavAuthSchemes.authDigest;
            if (bHasNTLM)
                dav.AuthScheme = WebdavAuthSchemes.authNegotiate;
            if (siteParams.ChooseBasicAuthAlways & bHasBasic)
                dav.AuthScheme = WebdavAuthSchemes.authBasic;
            if (dav.AuthScheme == WebdavAuthSchemes.authNone) // choose an auth scheme
                dav.AuthScheme = WebdavAuthSchemes.authBasic;
            dav.User = siteParams.UserName;
            dav.Password = siteParams.PassWord;
            if (dav.AuthScheme == WebdavAuthSchemes.authNegotiate && string.IsNullOrEmpty(siteParams.UserName))
            {
                SetError("Username and password required for Windows authentication");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only non-null certificates are assigned, so a missing one leaves the component's earlier
        /// setting in place.
        /// </summary>
        private void SetClientCertificates()
        {
            if (ServerCertificate is not null)
                dav.SSLAcceptServerCert = ServerCertificate;
            if (UserCertificate is not null)
                dav.SSLCert = UserCertificate;
        }

        /// <summary>
        /// Loads certificates before the first request, then uses a depth-0 PROPFIND of the root as
        /// the connection check; its success is what Connect reports.
        /// </summary>
        public override bool Connect()
        {
            base.Connect();
            Log.Info("Connecting to server ...");
            Log.Info($"Persist session cookies {siteParams.PersistSessionCookies}");
            LoadCertificates();
            SetClientCertificates();
            bool ok = IssueCommand("Connect", () =>
            {
                dav.Depth = WebdavDepths.dp0;
                dav.FindProperties(GetUrl("/"));
                return true;
            }
);
            if (!ok)
                return false;
            return true;
        }


        /// <summary>
        /// Converts backslash separators, so "\docs\a.txt" becomes "/docs/a.txt" before it is
        /// joined with rootDir.
        /// </summary>
        private string FormatRemoteFile(string fileSpec)
        {
            string fs = fileSpec.Replace('\\', '/');
            return Utility.Combine(rootDir, fs, true);
        }

        /// <summary>
        /// The trailing slash depends on the current RemoteFileInfo even when another path is
        /// passed in, so the rename destination and the root query follow whether the current item
        /// is a directory.
        /// </summary>
        private string GetUrl(string fileSpec)
        {
            string url = $"{serverUrl}{FormatRemoteFile(fileSpec)}";
            if (RemoteFileInfo.IsDirectory && ! url.EndsWith('/'))
                url += '/';
            return url;
        }

        private string GetUrl()
        {
            return GetUrl(RemoteFileInfo.FileSpec);
        }

        /// <summary>
        /// Property names requested by each PROPFIND; Dav_OnResourceProperties reads these same
        /// names back.
        /// </summary>
        private void SetRequestProperties()
        {
            dav.Properties.Clear();
            dav.Properties.Add(new DAVProperty("href"));
            dav.Properties.Add(new DAVProperty("creationdate"));
            dav.Properties.Add(new DAVProperty("getlastmodified"));
            dav.Properties.Add(new DAVProperty("getcontentlength"));
            dav.Properties.Add(new DAVProperty("lockdiscovery"));
            dav.Properties.Add(new DAVProperty("locktoken"));
            dav.Properties.Add(new DAVProperty("BRADETO_fileattributes"));
            dav.Properties.Add(new DAVProperty("win32fileattributes"));
            dav.Properties.Add(new DAVProperty("bradeto_modifiedtime"));
            dav.Properties.Add(new DAVProperty("displayname"));
            dav.Properties.Add(new DAVProperty("iscollection"));
            dav.Properties.Add(new DAVProperty("resourcetype"));
        }

        /// <summary>
        /// Depth 1 returns the folder and its direct children; the flag is cleared after the
        /// command so later single-item queries do not emit listing entries.
        /// </summary>
        public override bool OnDirectoryList()
        {
            _listingDirectory = true;
            bool ok = IssueCommand("OnDirectoryList", () =>
            {
                SetRequestProperties();
                dav.Depth = WebdavDepths.dp1;
                _directoryUri = GetUrl();
                dav.FindProperties(_directoryUri);
                return true;
            });
            _listingDirectory = false;
            return ok;
        }

        /// <summary>
        /// The local file stream is disposed when the using block ends, after GetResource has
        /// written the body into it.
        /// </summary>
        public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
        {
            bool ok = IssueCommand("OnFileDownload", () =>
            {
                using (FileStream fs = OpenFileStream(LocalFile))
                {
                    dav.OtherHeaders = "Translate: f";
                    dav.SetDownloadStream(fs);
                    dav.GetResource(GetUrl());
                    return true;
                }
            });
            return ok;
        }

        /// <summary>
        /// Clears extra headers and lock tokens so an If header or token from the previous command
        /// is not sent again.
        /// </summary>
        public override void OnBeforeCommand()
        {
            base.OnBeforeCommand();
            dav.OtherHeaders = string.Empty;
            dav.LockTokens = string.Empty;
            if (! siteParams.PersistSessionCookies)
                dav.Cookies.Clear();
        }

        public override bool OnBeforeIssueCommand()
        {
            base.OnBeforeIssueCommand();
            dav.OtherHeaders = string.Empty;
            dav.LockTokens = string.Empty;
            return true;
        }

        public override void OnCommandComplete(string command, bool success)
        {
        }

        /// <summary>
        /// Builds the If header from the held token, adding angle brackets only when missing, e.g.
        /// "opaquelocktoken:x" becomes "If: (&lt;opaquelocktoken:x&gt;)". It replaces OtherHeaders
        /// entirely, so rename appends its own header after calling it.
        /// </summary>
        public void SetupLockToken()
        {
            if (string.IsNullOrEmpty(CheckoutInfo.Token))
                return;
            Log.Info($"Using lock token '{CheckoutInfo.Token}'");
            if (CheckoutInfo.Token.StartsWith('<'))
                dav.OtherHeaders = $"If: ({CheckoutInfo.Token})\r\n";
            else
                dav.OtherHeaders = $"If: (<{CheckoutInfo.Token}>)\r\n";
        }

        /// <summary>
        /// Uploads in two commands: a PUT, then a property update carrying the modified time. A
        /// failed PUT skips the second step, and ok then reports the second step's result.
        /// </summary>
        public override bool OnFileUpload(string localFileSpec)
        {
            bool ok = false;
            ok = IssueCommand("OnFileUpload", () =>
            {
                using (FileStream fs = OpenFileStream(localFileSpec))
                {
                    try
                    {
                        SetupLockToken();
                        dav.SetUploadStream(fs);
                        dav.PutResource(GetUrl());
                    }
                    finally { dav.SetUploadStream(null); }
                    return true;
                }
            });
            if (ok)
            {
                dav.SetUploadStream(null);
                ok = IssueCommand("OnFileUpload FileSetInfo", () =>
                {
                    SetupLockToken();
                    FileSetInfo();
                    return true;
                });
            }
            return ok;
        }

        /// <summary>
        /// The property list is set before the command so the depth-0 query returns the fields the
        /// properties event reads.
        /// </summary>
        public override bool OnFileGetInfo()
        {
            SetRequestProperties();
            return IssueCommand("FileGetInfo", () =>
            {
                string url = GetUrl();
                dav.Depth = WebdavDepths.dp0;
                dav.FindProperties(url);
                return true;
            });
        }

        /// <summary>
        /// PROPPATCH that writes the local last-modified time to the remote item, with the lock
        /// header added when a token is held.
        /// </summary>
        public override bool OnFileSetInfo()
        {
            IssueCommand("FileSetInfo", () =>
            {
                string url = GetUrl();
                dav.Properties.Clear();
                SetupLockToken();

                // The same time is written to both the BRADETO property and the standard one, so
                // either kind of server can keep it.
                DAVProperty timestamp = new DAVProperty("bradeto_modifiedtime");
                timestamp.Value = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime);
                timestamp.Operation = DAVPropertyOperations.opSet;
                dav.Properties.Add(timestamp);
                DAVProperty getLastModified = new DAVProperty("getlastmodified");
                getLastModified.Operation = DAVPropertyOperations.opSet;
                getLastModified.Value = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime);
                dav.Properties.Add(getLastModified);
                dav.Depth = WebdavDepths.dp0;
                dav.PatchProperties(url);
                return true;
            });
            // The property list is cleared afterwards so the set operations are not reused by a
            // later request.
            dav.Properties.Clear();
            return true;
        }

        public override bool OnFileDelete()
        {
            return IssueCommand("OnFileDelete", () =>
            {
                SetupLockToken();
                dav.DeleteResource(GetUrl());
                return true;
            });
        }

        /// <summary>
        /// MOVE uses infinite depth so a folder's contents move with it. Because SetupLockToken may
        /// already have filled OtherHeaders, a CRLF is ensured before the Overwrite header is
        /// appended.
        /// </summary>
        public override bool OnFileRename()
        {
            return IssueCommand("OnFileRename", () =>
            {
                SetupLockToken();
                string url = GetUrl();
                string destUrl = GetUrl(DestinationFileSpec);

                dav.Depth = WebdavDepths.dpInfinity;
                if (!string.IsNullOrEmpty(dav.OtherHeaders) && !dav.OtherHeaders.EndsWith("\r\n"))
                {
                    dav.OtherHeaders += "\r\n";
                }
                if (ReplaceExisting)
                {
                    dav.OtherHeaders += "Overwrite: T\r\n";
                }
                else
                {
                    dav.OtherHeaders += "Overwrite: F\r\n";
                }
                dav.MoveResource(url, destUrl);
                return true;
            });
        }

        /// <summary>
        /// A folder is removed with the same DELETE as a file; GetUrl adds the trailing slash when
        /// RemoteFileInfo marks a directory.
        /// </summary>
        public override bool OnDirectoryDelete()
        {
            return OnFileDelete();
        }

        public override bool OnDirectoryCreate()
        {
            return IssueCommand("OnDirectoryCreate", () =>
            {
                dav.MakeDirectory(GetUrl());
                return true;
            });
        }

        /// <summary>
        /// Requests an exclusive write lock, sending any held token with it. The owner defaults to
        /// the OS user name, and the timeout converts minutes to seconds, e.g. 30 gives 1800. On
        /// failure, the held token and owner are cleared.
        /// </summary>
        public override bool OnFileCheckOut()
        {
            base.OnFileCheckOut();

            bool ok = IssueCommand("Lock", () =>
            {
                dav.LockScope = "exclusive";
                dav.LockTokens = CheckoutInfo.Token;
                dav.LockType = "write";
                string owner = CheckoutInfo.Owner;
                if (string.IsNullOrEmpty(owner))
                    owner = System.Environment.UserName;
                dav.LockOwner = owner;
                dav.LockTimeout = siteParams.CheckoutTimeout * 60;
                try{ 
                    dav.LockResource(GetUrl());
                }
                catch (IPWorksWebdavException e) {  // Sharepoint gives us an IPWorksWebdavException error code 412 here if the old token is present and this is a different user
                    // A 412 while an old token is present is retried once without the token; any
                    // other error is rethrown so IssueCommand sees the failure.
                    if(GetHttpCode() == 412 && (!string.IsNullOrEmpty(CheckoutInfo.Token))) {
                        Log.Info("412 condition encountered, try again without lock token");
                        dav.LockTokens = string.Empty;
                        dav.LockResource(GetUrl());

                    }
                    else throw e;
                    
                }
                // After a successful lock, the component's LockTokens holds the token to keep for
                // later writes and for check-in.
                CheckoutInfo.Token = dav.LockTokens;
                if (!string.IsNullOrEmpty(dav.LockOwner))
                    CheckoutInfo.Owner = dav.LockOwner;
                Log.Debug($"Locked '{RemoteFileInfo.FileSpec}' Owner: '{CheckoutInfo.Owner}' Token: '{CheckoutInfo.Token}'");
                return true;
            });
            if (!ok)
            {
                CheckoutInfo.Token = string.Empty;
                CheckoutInfo.Owner = string.Empty;
            }
            return ok;
        }

        /// <summary>
        /// Refreshes the item through FileGetInfo, whose properties event fills CheckoutInfo.Owner.
        /// LockedByMe is a case-insensitive substring test, so an owner of "DOMAIN\User1" matches
        /// the name "user1", and an empty lock owner name matches any owner.
        /// </summary>
        public override bool OnFileCheckOutInfo()
        {
            bool ok= false;
            base.OnFileCheckOutInfo();
            if (FileGetInfo())
            {
                ok= true;
                string myName = siteParams.GetLockOwner().ToLower();
                string lockName = CheckoutInfo.Owner.ToLower();
                CheckoutInfo.LockedByMe = lockName.Contains(myName);
                Log.Info($"Lock Info: {CheckoutInfo.Owner} Token: {CheckoutInfo.Token} Locked By Me: {CheckoutInfo.LockedByMe}");
            }
            return ok;
        }

        /// <summary>
        /// Sends UNLOCK with the held token; the token is cleared only if UnLockResource returns
        /// without throwing.
        /// </summary>
        public override bool OnFileCheckIn()
        {
            base.OnFileCheckIn();


            return IssueCommand("Lock", () =>
            {
                dav.LockTokens = CheckoutInfo.Token;
                dav.UnLockResource(GetUrl());
                CheckoutInfo.Token = string.Empty;
                return true;
            });
        }

        /// <summary>
        /// TotalSpace is available plus used, e.g. 400 available and 600 used give 1000 total and
        /// 400 free. A missing or non-numeric value makes the command return false and leaves both
        /// figures unchanged.
        /// </summary>
        public override bool OnGetQuota()
        {
            dav.Properties.Clear();
            dav.Properties.Add(new DAVProperty("quota-available-bytes"));
            dav.Properties.Add(new DAVProperty("quota-used-bytes"));
            dav.Properties.Add(new DAVProperty("quota-assigned-bytes"));
            return IssueCommand("OnGetQuota", () =>
            {
                string url = GetUrl("/");
                dav.Depth = WebdavDepths.dp0;
                dav.FindProperties(url);
                string avail = GetProperty("quota-available-bytes");
                string used = GetProperty("quota-used-bytes");
                Log.Info($"Queried server for quota, available='{avail}' used='{used}'");
                long lAvail;
                if (!long.TryParse(avail, out lAvail))
                {
                    return false;
                }
                long lUsed;
                if (!long.TryParse(used, out lUsed))
                {
                    return false;
                }
                TotalSpace = lAvail + lUsed;
                FreeSpace = lAvail;
                return true;
            });
        }
    }
}
