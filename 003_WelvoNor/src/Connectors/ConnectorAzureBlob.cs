/*
 * Connects the connector framework to Azure Blob Storage, signing in either with a storage account
 * shared key or with an OAuth refresh token that a nested TokenCredential turns into access tokens
 * for the Azure SDK. Authenticate picks one of three account list modes. In SingleAccount mode,
 * operations use one cached container client and paths are joined under rootDir. In the other
 * modes, a path starts either with an account and container or with a top-level folder name looked
 * up across the selected containers. The directory, file, rename and info handlers resolve each
 * remote path to a container client and blob name through ResolvePathContext and run inside
 * IssueCommand. Folders are virtual name prefixes ending in '/'; the credentials, clients, current
 * account and container, and the root-folder map are the shared state.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Azure;
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Newtonsoft.Json.Linq;

#endregion

namespace WelvoNor.Connectors
{
    /// <summary>
    /// Azure Blob Storage connector implementation
    /// Supports both Azure AD OAuth and access key authentication
    /// </summary>
    public class ConnectorAzureBlob : Connector
    {
        #region Constants and Variables

        /// <summary>
        /// Api-version query values for the two Azure Resource Manager list calls made by
        /// ListStorageAccounts: one for subscriptions and one for storage accounts per
        /// subscription.
        /// </summary>
        private static readonly string AzureSubscriptionsApiVersion = "2020-01-01";
        private static readonly string AzureStorageAccountsApiVersion = "2023-05-01";

        /// <summary>
        /// Scope for storage data-plane tokens. offline_access asks the token endpoint to return a
        /// refresh token as well. Authenticate and EnsureAuthenticated set it on oauth, and
        /// StorageOAuthTokenCredential sets it again before each token request.
        /// </summary>
        const string StorageScope = "https://storage.azure.com/user_impersonation offline_access";
        /// <summary>
        /// Value the token's aud claim must match. StorageOAuthTokenCredential compares the two
        /// ignoring case and a trailing slash.
        /// </summary>
        const string StorageAudience = "https://storage.azure.com";
        /// <summary>
        /// App registration values sent two ways: through the oauth component for storage tokens,
        /// and directly in the refresh-token form posted by GetManagementAccessToken.
        /// </summary>
        internal const string MicrosoftAzureClientId = "<AZURE_CLIENT_ID>";
        internal const string MicrosoftAzureClientSecret = "<AZURE_CLIENT_SECRET>";
        /// <summary>
        /// Authorize and token endpoints of the common tenant. GetManagementAccessToken also posts
        /// straight to the token URL, outside the oauth component.
        /// </summary>
        const string Azure_AUTHORIZATION_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        const string Azure_TOKEN_URL = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        /// <summary>
        /// Resource Manager base URLs. AzureBlobGovCloud selects between them, the same setting
        /// that selects the blob endpoint suffix in CreateServiceUri.
        /// </summary>
        private const string AzureArmEndpointPublic = "https://management.azure.com";
        private const string AzureArmEndpointGov = "https://management.usgovcloudapi.net";

        /// <summary>
        /// Owns the oauth component. Both are created in OnOneTimeInitialize, so any call that
        /// touches oauth needs that method to have run first.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the client id, endpoints, scope and refresh token. StorageOAuthTokenCredential
        /// reads tokens from it, and GetManagementAccessToken reads its RefreshToken and may
        /// replace it with a rotated one.
        /// </summary>
        private nsoftware.ZenleRix.Oauth oauth;
        /// <summary>
        /// Set only on the OAuth path, by Authenticate or EnsureAuthenticated. Disconnect clears
        /// it.
        /// </summary>
        private StorageOAuthTokenCredential tokenCredential;
        /// <summary>
        /// Set only on the access-key path. Disconnect does not clear it, so EnsureAuthenticated
        /// reuses it after a reconnect.
        /// </summary>
        private StorageSharedKeyCredential sharedKeyCredential;
        /// <summary>
        /// Account-level client built by Authenticate for the first or only account. Per-operation
        /// clients for other accounts come from CreateBlobServiceClient instead.
        /// </summary>
        private BlobServiceClient serviceClient;
        /// <summary>
        /// Container client used by every SingleAccount operation. It is null until Authenticate
        /// builds it; after Disconnect, ResolvePathContext rebuilds it on first use.
        /// </summary>
        private BlobContainerClient containerClient;
        private string containerName;
        /// <summary>
        /// Root folder that FormatRemoteFile prepends in SingleAccount mode. GetRootFolder fills it
        /// once in OnOneTimeInitialize; "/" is the default.
        /// </summary>
        private string rootDir = "/";
        /// <summary>
        /// Maps a top-level folder name, case-insensitively, to each (account, container) pair
        /// whose root holds that prefix. BuildRootFolderTargetMap clears and refills it.
        /// GetRootFolderTargets rebuilds it only when it is empty, so its entries last until the
        /// next root listing rebuilds them.
        /// </summary>
        private readonly Dictionary<string, List<(string StorageAccount, string ContainerName)>> rootFolderTargetMap = new Dictionary<string, List<(string StorageAccount, string ContainerName)>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Decides how ResolvePathContext and OnDirectoryList read a path: SingleAccount joins the
        /// path under rootDir in one container, and the other modes read the first segment as an
        /// account or a root folder.
        /// </summary>
        private AzureAccountListMode accountListMode = AzureAccountListMode.SingleAccount;
        /// <summary>
        /// Account and container in current use. Authenticate, GetContainersForAccount and
        /// ResolvePathContext update them, and OnCloneConnector copies them.
        /// </summary>
        private string currentStorageAccount;
        private string currentContainer;
        /// <summary>
        /// Adapts the oauth component to Azure.Core's TokenCredential, so blob clients fetch a
        /// storage token whenever the SDK asks for one. Scope and audience are fixed when the
        /// credential is built.
        /// </summary>
        private sealed class StorageOAuthTokenCredential : TokenCredential
        {
            private readonly nsoftware.ZenleRix.Oauth _oauth;
            private readonly string _scope;
            private readonly string _audience;

            public StorageOAuthTokenCredential(nsoftware.ZenleRix.Oauth oauth, string scope, string audience)
            {
                _oauth = oauth;
                _scope = scope;
                _audience = audience;
            }

            public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
            {
                // oauth is shared with the connector, so the storage scope is set again before
                // every request, whatever scope the component last held.
                _oauth.AuthorizationScope = _scope;
                // The value may carry a "Bearer " prefix, which is stripped below before the token
                // goes to the SDK.
                string authorization = _oauth.GetAuthorization();
                if (string.IsNullOrEmpty(authorization))
                {
                    throw new InvalidOperationException("Azure Blob: empty authorization token.");
                }

                // "Bearer " is seven characters long, so "Bearer abc.def.ghi" becomes
                // "abc.def.ghi". A value without the prefix is only trimmed.
                string token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                    ? authorization.Substring(7).Trim()
                    : authorization.Trim();

                string tokenAudience = ReadJwtClaim(token, "aud");
                if (!string.IsNullOrWhiteSpace(tokenAudience) &&
                    !string.Equals(tokenAudience.TrimEnd('/'), _audience.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException($"Azure Blob token audience mismatch. Expected '{_audience}', got '{tokenAudience}'.");
                }

                // Expiry comes from the exp claim. If exp is missing or unreadable, the token is
                // treated as valid for 45 minutes from now, after which the SDK asks for a new
                // one.
                var expiresOn = ReadJwtExpiry(token) ?? DateTimeOffset.UtcNow.AddMinutes(45);
                return new AccessToken(token, expiresOn);
            }

            /// <summary>
            /// Reads one claim from the JWT payload, the second dot-separated segment. It returns
            /// null for fewer than two segments and for any decoding or JSON error, because the
            /// catch swallows every exception.
            /// </summary>
            private static string ReadJwtClaim(string jwt, string claim)
            {
                try
                {
                    var parts = jwt.Split('.');
                    if (parts.Length < 2)
                        return null;
                    // The payload is base64url, which uses '-' and '_' and drops padding. Mapping
                    // back to '+' and '/' and padding to a multiple of four lets
                    // Convert.FromBase64String read it: remainder 2 adds "==", remainder 3 adds
                    // "=", and remainder 0 needs nothing. Remainder 1 is never valid and throws,
                    // which the catch turns into null.
                    string payload = parts[1].Replace('-', '+').Replace('_', '/');
                    switch (payload.Length % 4)
                    {
                        case 2: payload += "=="; break;
                        case 3: payload += "="; break;
                    }

                    byte[] payloadBytes = Convert.FromBase64String(payload);
                    var obj = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(payloadBytes));
                    // A missing claim gives null. A non-string claim, such as an array, comes back
                    // as its JSON text.
                    return obj[claim]?.ToString();
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Decodes the payload the same way as ReadJwtClaim and reads exp as Unix seconds. It
            /// returns null for a missing claim or any failure, and GetToken then falls back to 45
            /// minutes.
            /// </summary>
            private static DateTimeOffset? ReadJwtExpiry(string jwt)
            {
                try
                {
                    var parts = jwt.Split('.');
                    if (parts.Length < 2)
                        return null;

                    string payload = parts[1].Replace('-', '+').Replace('_', '/');
                    switch (payload.Length % 4)
                    {
                        case 2: payload += "=="; break;
                        case 3: payload += "="; break;
                    }

                    byte[] payloadBytes = Convert.FromBase64String(payload);
                    var obj = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(payloadBytes));
                    if (obj["exp"] == null)
                        return null;

                    // The explicit cast throws for a non-numeric exp. The catch turns that into
                    // null.
                    long expSeconds = (long)obj["exp"];
                    return DateTimeOffset.FromUnixTimeSeconds(expSeconds);
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// The async path runs the blocking GetToken and wraps the result, so async SDK calls
            /// wait on the synchronous token request.
            /// </summary>
            public override System.Threading.Tasks.ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
            {
                return new System.Threading.Tasks.ValueTask<AccessToken>(GetToken(requestContext, cancellationToken));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="siteParameters">Site parameters</param>
        /// <param name="userParameters">User parameters</param>
        /// <param name="logger">Logger instance</param>
        public ConnectorAzureBlob(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
            : base(siteParameters, userParameters, logger, id)
        {
            
        }

        #endregion

        #region OneTimeInitialize

        /// <summary>
        /// Creates the oauth component and reads rootDir. Authenticate, EnsureAuthenticated and
        /// OnCloneConnector all use oauth, which is created only here.
        /// </summary>
        public override bool OnOneTimeInitialize()
        {
            base.OnOneTimeInitialize();

            // With transfer callbacks off, OnFileDownload writes to a whole local file or stream even
            // when handed a data callback, and OnFileUpload reads from one.
            SupportsTransferCallback = false;   //Disable flushed stream upload and cache support

            components = new Container();
            oauth = new nsoftware.ZenleRix.Oauth(components)
            {
                RuntimeLicense = IPWorksRuntimeLicense,
                ClientProfile = nsoftware.ZenleRix.OauthClientProfiles.cpDevice
            };
            // The oauth component takes its timeout from siteParams.ConnectionTimeout, the same
            // value ListStorageAccounts and GetManagementAccessToken use for their own HttpClient
            // timeouts, with a 15-second floor.
            oauth.Timeout = siteParams.ConnectionTimeout;

            oauth.Config(GetIpworksLoggingLevel(false));
            // Log output from the component goes to OnOauthLogHandler, which writes each message
            // at debug level.
            oauth.OnLog += OnOauthLogHandler;
            
            oauth.Config($"ConnectionTimeout={siteParams.ConnectionTimeout}");
            oauth.Config(UserAgent);

            // A proxy is set only when one is configured. It applies to the oauth component's own
            // requests.
            if (ProxyServerCloud != null)
            {
                oauth.Firewall = ProxyServerCloud;
            }

            // rootDir is filled by reference here, once. FormatRemoteFile then uses it for every
            // SingleAccount path.
            GetRootFolder(ref rootDir);

            return true;
        }

        /// <summary>
        /// cloneObject is the connector being copied from, and this instance receives its values.
        /// Credentials and clients are shared objects rather than new ones. The copied
        /// tokenCredential wraps the source's oauth component, so this instance's SDK calls draw
        /// tokens from the source. rootFolderTargetMap is not copied and starts empty here.
        /// </summary>
        public override void OnCloneConnector(Connector cloneObject)
        {
            var storageCloneObject = (ConnectorAzureBlob)cloneObject;
            base.OnCloneConnector(cloneObject);

            OauthAccessToken = storageCloneObject.OauthAccessToken;
            Authorization = storageCloneObject.Authorization;
            // The refresh token comes from siteParams rather than from the source's oauth
            // component.
            oauth.RefreshToken = siteParams.RefreshToken;
            tokenCredential = storageCloneObject.tokenCredential;
            sharedKeyCredential = storageCloneObject.sharedKeyCredential;
            serviceClient = storageCloneObject.serviceClient;
            containerClient = storageCloneObject.containerClient;
            containerName = storageCloneObject.containerName;
            StorageAccounts = storageCloneObject.StorageAccounts;
            Containers = storageCloneObject.Containers;
            accountListMode = storageCloneObject.accountListMode;
            currentStorageAccount = storageCloneObject.currentStorageAccount;
            currentContainer = storageCloneObject.currentContainer;

            // ConnectionValid is set without any request to Azure. It relies on the credentials
            // and clients copied above.
            ConnectionValid = true;
        }

        private void OnOauthLogHandler(object sender, nsoftware.ZenleRix.OauthLogEventArgs e)
        {
            // Log all logging messages with debug level
            Log.Debug(e.Message + " " + e.LogType);
        }

        #endregion

        #region Authentication

        /// <summary>
        /// OnConnect event handler
        /// Called when connection needs to be established
        /// </summary>
        /// <param name="initialConnect">Whether this is the initial connection</param>
        /// <returns>True if connection was successful</returns>
        public override bool OnConnect(bool initialConnect)
        {
            // Reconnecting runs the full Authenticate, which rebuilds the credential, the clients
            // and the account list mode.
            return Authenticate();
        }

        public override bool Connect()
        {
            // && short-circuits, so Authenticate runs only if Initialize succeeds. ConnectionValid
            // holds the combined result.
            ConnectionValid = Initialize() && Authenticate();

            return ConnectionValid;
        }

        /// <summary>
        /// Accounts the connector works with. Authenticate fills it from settings or through
        /// ListStorageAccounts; IsKnownStorageAccount and GetTargetAccounts read it.
        /// </summary>
        public List<BucketInfo> StorageAccounts { get; set; }

        public string OauthAccessToken { get; set; }

        /// <summary>
        /// Replaced by every GetContainersForAccount call, so it holds only the containers of the
        /// last account asked. GetSelectedContainerTargets and OnDirectoryList read it straight
        /// after each call.
        /// </summary>
        public List<BucketInfo> Containers { get; set; }

        /// <summary>
        /// Authenticate with Azure
        /// </summary>
        private bool Authenticate()
        {
            try
            {
                // Access-key path. It reads only AzureStorageAccountName for the account and
                // ignores AzureStorageAccountList. The key is trimmed before a
                // StorageSharedKeyCredential is built.
                if (siteParams.StorageAuthMode == StorageLoginMode.AccessKey)
                {
                    currentStorageAccount = siteParams.AzureStorageAccountName?.Trim();
                    if (string.IsNullOrEmpty(currentStorageAccount))
                    {
                        SetError("Azure Blob: storage account name is required for Access Key authentication.");
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(siteParams.AccessKey))
                    {
                        SetError("Azure Blob: access key is required for Access Key authentication.");
                        return false;
                    }

                    if (!CreateServiceUri(currentStorageAccount, out var serviceUri))
                    {
                        SetError($"Azure Blob: invalid storage account '{currentStorageAccount}'");
                        return false;
                    }

                    sharedKeyCredential = new StorageSharedKeyCredential(currentStorageAccount, siteParams.AccessKey.Trim());
                    serviceClient = new BlobServiceClient(serviceUri, sharedKeyCredential);

                    // When multiple containers are specified, they all live under the single storage account.
                    var accessKeyContainers = (siteParams.AzureContainerList ?? new List<string>())
                        .Where(x => !string.IsNullOrWhiteSpace(x))
                        .Select(x => x.Trim())
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();

                    // With more than one container, the connector switches to multi-account path
                    // parsing. It validates only the first container, and GetProperties throws if
                    // the key is rejected or the container does not exist; the catch below reports
                    // that.
                    if (accessKeyContainers.Count > 1)
                    {
                        accountListMode = AzureAccountListMode.SpecificAccountList;
                        string validationContainer = accessKeyContainers[0];
                        serviceClient.GetBlobContainerClient(validationContainer).GetProperties();
                        Log.Info($"Authenticated to Azure Blob Storage account '{currentStorageAccount}' with {accessKeyContainers.Count} containers ({ConnectionId}) using Access Key");
                        return true;
                    }

                    // Precedence for a single container: BucketName first, then the first
                    // container listed. With neither, the whole account is used.
                    if (!string.IsNullOrEmpty(siteParams.BucketName))
                    {
                        currentContainer = siteParams.BucketName.Trim();
                    }
                    else if (accessKeyContainers.Count > 0)
                    {
                        currentContainer = accessKeyContainers[0];
                    }
                    else
                    {
                        // With no container named, the connector uses multi-account parsing over a
                        // one-entry StorageAccounts. GetProperties on the service checks that the
                        // key is accepted.
                        accountListMode = AzureAccountListMode.SpecificAccountList;
                        StorageAccounts = new List<BucketInfo> { new BucketInfo { Name = currentStorageAccount } };
                        serviceClient.GetProperties();
                        Log.Info($"Authenticated to Azure Blob Storage account '{currentStorageAccount}' for all containers ({ConnectionId}) using Access Key");
                        return true;
                    }

                    // One container: containerClient is cached for all SingleAccount operations,
                    // and GetProperties confirms it exists before success is reported.
                    accountListMode = AzureAccountListMode.SingleAccount;
                    containerName = currentContainer;
                    containerClient = serviceClient.GetBlobContainerClient(currentContainer);
                    containerClient.GetProperties();
                    Log.Info($"Authenticated to Azure Blob Storage account '{currentStorageAccount}' container '{currentContainer}' ({ConnectionId}) using Access Key");
                    return true;
                }

                // OAuth path. It sets the same values as EnsureAuthenticated. GetAuthorization is
                // called right away, so a rejected refresh token throws here, during connect, and
                // is reported by the catch below.
                oauth.ClientId = MicrosoftAzureClientId;
                oauth.ServerAuthURL = Azure_AUTHORIZATION_URL;
                oauth.ServerTokenURL = Azure_TOKEN_URL;
                oauth.AuthorizationScope = StorageScope;
                oauth.RefreshToken = siteParams.RefreshToken;
                oauth.ClientSecret = MicrosoftAzureClientSecret;

                // Both properties receive the raw value, which may still include the "Bearer "
                // prefix that the credential strips.
                OauthAccessToken = oauth.GetAuthorization();
                Authorization = OauthAccessToken;

                tokenCredential = new StorageOAuthTokenCredential(oauth, StorageScope, StorageAudience);

                // Determine account list mode
                accountListMode = AzureAccountListMode.SingleAccount;
                // Mode selection. A list holding only "x" gives SingleAccount on "x". A list of
                // "x" and "y" gives SpecificAccountList. An empty list with
                // AzureStorageAccountName "z" gives SingleAccount on "z". With neither setting,
                // the mode is AllAccounts.
                if (siteParams.AzureStorageAccountList != null && siteParams.AzureStorageAccountList.Count > 0)
                {
                    if (siteParams.AzureStorageAccountList.Count == 1)
                    {
                        accountListMode = AzureAccountListMode.SingleAccount;
                        // The list entry is kept as written. CreateServiceUri trims it only when
                        // building the URI.
                        currentStorageAccount = siteParams.AzureStorageAccountList[0];
                    }
                    else
                    {
                        accountListMode = AzureAccountListMode.SpecificAccountList;
                    }
                }
                else if (!string.IsNullOrEmpty(siteParams.AzureStorageAccountName))
                {
                    accountListMode = AzureAccountListMode.SingleAccount;
                    currentStorageAccount = siteParams.AzureStorageAccountName;
                }
                else
                {
                    accountListMode = AzureAccountListMode.AllAccounts;
                }

                // Get initial path
                if (accountListMode == AzureAccountListMode.SingleAccount)
                {
                    // This is reached with an empty name when the single list entry is blank.
                    if (string.IsNullOrEmpty(currentStorageAccount))
                    {
                        SetError("Azure Blob: storage account name is required. Set AzureStorageAccountName or AzureStorageAccountList.");
                        return false;
                    }

                    if (!CreateServiceUri(currentStorageAccount, out var serviceUri))
                    {
                        SetError($"Azure Blob: invalid storage account '{currentStorageAccount}'");
                        return false;
                    }

                    serviceClient = new BlobServiceClient(serviceUri, tokenCredential);

                    if (!string.IsNullOrEmpty(siteParams.BucketName))
                    {
                        currentContainer = siteParams.BucketName.Trim();
                    }
                    else if (siteParams.AzureContainerList != null && siteParams.AzureContainerList.Count > 0)
                    {
                        // In SingleAccount mode, only the first listed container is used when
                        // BucketName is empty.
                        currentContainer = siteParams.AzureContainerList[0];
                    }
                    else
                    {
                        // Jump direct to the account root and list the containers under it.
                        accountListMode = AzureAccountListMode.SpecificAccountList;
                        StorageAccounts = new List<BucketInfo> { new BucketInfo { Name = currentStorageAccount } };
                        serviceClient.GetProperties();
                        Log.Info($"Authenticated to Azure Blob Storage account '{currentStorageAccount}' for all containers ({ConnectionId})");
                        return true;
                    }

                    containerName = currentContainer;
                    containerClient = serviceClient.GetBlobContainerClient(currentContainer);
                    // GetProperties throws if the token lacks access or the container is missing,
                    // so the first failure happens at connect rather than at the first operation.
                    containerClient.GetProperties();
                    Log.Info($"Authenticated to Azure Blob Storage account '{currentStorageAccount}' container '{currentContainer}' ({ConnectionId})");
                    return true;
                }

                if (accountListMode == AzureAccountListMode.SpecificAccountList)
                {
                    // Each configured account becomes a BucketInfo, and the names are joined for
                    // the log, for example "a, b".
                    StorageAccounts = new List<BucketInfo>();
                    string accountString = string.Empty;
                    foreach (var storageAccount in siteParams.AzureStorageAccountList)
                    {
                        var account = new BucketInfo
                        {
                            Name = storageAccount
                        };

                        if (string.IsNullOrEmpty(accountString))
                        {
                            accountString = storageAccount;
                        }
                        else
                        {
                            accountString += ", " + storageAccount;
                        }

                        StorageAccounts.Add(account);
                    }

                    // serviceClient is built for the first account only, and no request is made
                    // here. Operations on any account build their own clients through
                    // TryCreateContainerClient.
                    currentStorageAccount = siteParams.AzureStorageAccountList[0];
                    if (!CreateServiceUri(currentStorageAccount, out var serviceUri))
                    {
                        SetError($"Azure Blob: invalid storage account '{currentStorageAccount}'");
                        return false;
                    }

                    serviceClient = new BlobServiceClient(serviceUri, tokenCredential);
                    Log.Info($"Drive will be rooted on the following storage accounts: {accountString}");
                    return true;
                }

                // Success depends on the Resource Manager listing. An empty result still counts as
                // success.
                if (accountListMode == AzureAccountListMode.AllAccounts)
                {
                    Log.Info("Drive will be rooted on all accessible storage accounts");
                    return ListStorageAccounts();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the oauth component, the SDK validation calls or the Resource
                // Manager listing ends here as an error and a false result.
                SetError("Azure Blob connection failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// List all storage accounts accessible to the user
        /// </summary>
        private bool ListStorageAccounts()
        {
            // Lists subscriptions through Resource Manager, then the storage accounts of each
            // subscription. Accounts are de-duplicated by name and sorted. StorageAccounts is
            // reset first, so a failure leaves it empty or partly filled.
            try
            {
                StorageAccounts = new List<BucketInfo>();

                // The storage token's audience is storage, so Resource Manager calls need a
                // separate token from GetManagementAccessToken.
                string accessToken = GetManagementAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    SetError("Failed to get Azure Management token. Ensure Azure Management API delegated permission is granted for this app registration.");
                    return false;
                }

                string endpoint = siteParams.AzureBlobGovCloud ? AzureArmEndpointGov : AzureArmEndpointPublic;

                using (var httpClient = new HttpClient())
                {
                    // The timeout has a floor of 15 seconds: a ConnectionTimeout of 5 gives 15
                    // seconds, and 60 gives 60.
                    httpClient.Timeout = TimeSpan.FromSeconds(Math.Max(15, siteParams.ConnectionTimeout));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    var subsRoot = GetJsonPayload(httpClient, $"{endpoint}/subscriptions?api-version={AzureSubscriptionsApiVersion}");
                    // GetJsonPayload returns an empty object for a blank body, so a missing
                    // "value" gives null here instead of an exception.
                    var subscriptions = subsRoot["value"] as JArray;
                    if (subscriptions == null || subscriptions.Count == 0)
                    {
                        Log.Info("No Azure subscriptions were returned for this account.");
                        return true;
                    }

                    var accountNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var sub in subscriptions)
                    {
                        // Subscriptions without an id are skipped, as are account entries without
                        // a name further down.
                        string subscriptionId = sub?["subscriptionId"]?.ToString();
                        if (string.IsNullOrWhiteSpace(subscriptionId))
                            continue;

                        var accountsRoot = GetJsonPayload(httpClient,
                            $"{endpoint}/subscriptions/{subscriptionId}/providers/Microsoft.Storage/storageAccounts?api-version={AzureStorageAccountsApiVersion}");

                        var accounts = accountsRoot["value"] as JArray;
                        if (accounts == null)
                            continue;

                        foreach (var acc in accounts)
                        {
                            string name = acc?["name"]?.ToString();
                            if (string.IsNullOrWhiteSpace(name))
                                continue;

                            // HashSet.Add returns false for a name already seen, ignoring case.
                            // The first occurrence and its location are kept.
                            if (!accountNames.Add(name))
                                continue; // Skip duplicates if the account appears in multiple subscriptions

                            StorageAccounts.Add(new BucketInfo
                            {
                                Name = name,
                                Region = acc?["location"]?.ToString()
                            });
                        }
                    }
                }

                // Sorted by name with ordinal, case-insensitive comparison, so the listed order
                // does not depend on subscription order.
                StorageAccounts = StorageAccounts.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
                Log.Info($"Found {StorageAccounts.Count} accessible Azure storage account(s).");
                return true;
            }
            catch (Exception ex)
            {
                // A failed Resource Manager request throws from GetJsonPayload with the status and
                // body, and that message is reported here.
                SetError("Failed to list storage accounts: " + ex.Message, ex);
                return false;
            }
        }

        private string GetManagementAccessToken()
        {
            // Runs a refresh-token grant directly against the token endpoint for the Resource
            // Manager scope, using the refresh token currently on oauth. Every failure is logged
            // and returns null rather than throwing; ListStorageAccounts turns null into its own
            // error.
            try
            {
                string refreshToken = oauth.RefreshToken;
                if (string.IsNullOrWhiteSpace(refreshToken))
                {
                    Log.Error("Azure Blob: no refresh token available to acquire Azure Management access token.");
                    return null;
                }

                // The form fields follow the standard OAuth refresh_token grant.
                // FormUrlEncodedContent URL-encodes them.
                var payload = new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["client_id"] = MicrosoftAzureClientId,
                    ["client_secret"] = MicrosoftAzureClientSecret,
                    ["refresh_token"] = refreshToken,
                    ["scope"] = "https://management.azure.com/user_impersonation offline_access"
                };

                using (var httpClient = new HttpClient())
                {
                    // Same 15-second floor as in ListStorageAccounts.
                    httpClient.Timeout = TimeSpan.FromSeconds(Math.Max(15, siteParams.ConnectionTimeout));

                    using (var content = new FormUrlEncodedContent(payload))
                    using (var response = httpClient.PostAsync(Azure_TOKEN_URL, content).GetAwaiter().GetResult())
                    {
                        string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            // Error bodies are cut to 512 characters plus "..." for the log, so a
                            // 2000-character body logs as 515 characters.
                            if (!string.IsNullOrEmpty(body) && body.Length > 512)
                            {
                                body = body.Substring(0, 512) + "...";
                            }

                            Log.Error($"Azure Blob: management token request failed ({(int)response.StatusCode} {response.ReasonPhrase}): {body}");
                            return null;
                        }

                        // A body that is not JSON makes Parse throw. The outer catch logs that and
                        // returns null.
                        var json = JObject.Parse(body);
                        string accessToken = json?["access_token"]?.ToString();
                        if (string.IsNullOrWhiteSpace(accessToken))
                        {
                            Log.Error("Azure Blob: management token response did not contain an access_token.");
                            return null;
                        }

                        // The token endpoint may return a new refresh token. It is stored back on
                        // oauth so later storage token requests use it; siteParams.RefreshToken is
                        // left unchanged.
                        string rotatedRefreshToken = json?["refresh_token"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(rotatedRefreshToken))
                        {
                            oauth.RefreshToken = rotatedRefreshToken;
                        }

                        return accessToken;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to get Azure Management access token: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a credential for the current auth mode, lazily. Once a credential exists, it
        /// returns true with no request. On the OAuth path it makes one token request.
        /// TryCreateContainerClient and GetContainersForAccount call it before building clients.
        /// </summary>
        private bool EnsureAuthenticated()
        {
            if (siteParams.StorageAuthMode == StorageLoginMode.AccessKey)
            {
                if (sharedKeyCredential != null)
                    return true;

                // Like the access-key branch of Authenticate, this reads only
                // AzureStorageAccountName for the key's account.
                string accountName = siteParams.AzureStorageAccountName?.Trim();
                if (string.IsNullOrWhiteSpace(accountName))
                {
                    SetError("Azure Blob: storage account name is required for Access Key authentication.");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(siteParams.AccessKey))
                {
                    SetError("Azure Blob: access key is required for Access Key authentication.");
                    return false;
                }

                sharedKeyCredential = new StorageSharedKeyCredential(accountName, siteParams.AccessKey.Trim());
                return true;
            }

            if (tokenCredential != null)
                return true;

            try
            {
                oauth.ClientId = MicrosoftAzureClientId;
                oauth.ServerAuthURL = Azure_AUTHORIZATION_URL;
                oauth.ServerTokenURL = Azure_TOKEN_URL;
                oauth.AuthorizationScope = StorageScope;
                oauth.RefreshToken = siteParams.RefreshToken;
                oauth.ClientSecret = MicrosoftAzureClientSecret;

                // GetAuthorization runs before the credential is created, so a failed token
                // request leaves tokenCredential null and the next call tries again.
                OauthAccessToken = oauth.GetAuthorization();
                Authorization = OauthAccessToken;

                tokenCredential = new StorageOAuthTokenCredential(oauth, StorageScope, StorageAudience);
                return true;
            }
            catch (Exception ex)
            {
                SetError("Azure Blob authentication failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a blocking GET with the client's bearer header. A non-success status throws with
        /// the code, reason and a body cut to 512 characters. A blank body returns an empty
        /// JObject.
        /// </summary>
        private static JObject GetJsonPayload(HttpClient httpClient, string requestUrl)
        {
            using (var response = httpClient.GetAsync(requestUrl).GetAwaiter().GetResult())
            {
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    if (!string.IsNullOrEmpty(body) && body.Length > 512)
                    {
                        body = body.Substring(0, 512) + "...";
                    }

                    throw new InvalidOperationException($"Azure ARM request failed ({(int)response.StatusCode} {response.ReasonPhrase}) for '{requestUrl}'. Response: {body}");
                }

                if (string.IsNullOrWhiteSpace(body))
                {
                    return new JObject();
                }

                return JObject.Parse(body);
            }
        }

        /// <summary>
        /// Get containers for a specific storage account
        /// </summary>
        public bool GetContainersForAccount(string storageAccountName)
        {
            // Lists every container of one account into Containers. Region holds the account name,
            // not a location. currentStorageAccount is switched to that account before the
            // listing, and an exception partway through leaves Containers partly filled.
            try
            {
                if (string.IsNullOrWhiteSpace(storageAccountName))
                {
                    SetError("Invalid storage account name.");
                    return false;
                }

                if (!EnsureAuthenticated())
                {
                    return false;
                }

                if (!CreateServiceUri(storageAccountName, out var serviceUri))
                {
                    SetError("Invalid storage account: " + storageAccountName);
                    return false;
                }

                BlobServiceClient client;
                // The credential type follows StorageAuthMode, matching CreateBlobServiceClient.
                if (siteParams.StorageAuthMode == StorageLoginMode.AccessKey)
                {
                    client = new BlobServiceClient(serviceUri, sharedKeyCredential);
                }
                else
                {
                    client = new BlobServiceClient(serviceUri, tokenCredential);
                }

                if (client == null) return false;

                currentStorageAccount = storageAccountName;
                Containers = new List<BucketInfo>();
                // The SDK's pageable result fetches further pages while it is enumerated, so this
                // loop may make several requests.
                foreach (var container in client.GetBlobContainers())
                {
                    var bucket = new BucketInfo
                    {
                        Name = container.Name,
                        Region = storageAccountName
                    };
                    Containers.Add(bucket);
                }

                Log.Info($"Found {Containers.Count} containers in storage account '{storageAccountName}'");
                return true;
            }
            catch (Exception ex)
            {
                SetError("Failed to get containers for account '" + storageAccountName + "': " + ex.Message, ex);
                return false;
            }
        }

        private bool CreateServiceUri(string accountName, out Uri serviceUri)
        {
            serviceUri = null;
            if (string.IsNullOrWhiteSpace(accountName))
                return false;

            string endpointSuffix = siteParams.AzureBlobGovCloud
                ? ".blob.core.usgovcloudapi.net"
                : ".blob.core.windows.net";

            serviceUri = new Uri($"https://{accountName.Trim()}{endpointSuffix}");
            return true;
        }

        private string FormatRemoteFile(string fileSpec)
        {
            // Backslashes become '/' before the path is joined under rootDir. Only SingleAccount
            // paths go through this join.
            return Utility.Combine(rootDir, fileSpec.Replace('\\', '/'), true);
        }

        /// <summary>
        /// Turns a remote path into a blob name. Blob names carry no leading '/', so leading
        /// slashes are stripped. A directory gets exactly one trailing '/' so it works as a listing
        /// prefix: if FormatRemoteFile gives "/docs/a", a directory becomes "docs/a/" and a file
        /// "docs/a".
        /// </summary>
        private string ToBlobPath(string remoteFileSpec, bool isDirectory)
        {
            string formatted = FormatRemoteFile(remoteFileSpec);
            string blobPath = formatted.Replace('\\', '/').TrimStart('/');
            // An empty result, the container root, stays empty. Adding '/' to it would give a
            // prefix that matches nothing.
            if (isDirectory && !string.IsNullOrEmpty(blobPath) && !blobPath.EndsWith("/", StringComparison.Ordinal))
            {
                blobPath += "/";
            }

            return blobPath;
        }

        private string GetDirectoryListPrefix()
        {
            // Azure directory listing always lists the target directory itself (GetBlobsByHierarchy with
            // prefix = folder path + '/'), so both a "root" remote path and a subfolder path map to the
            // same kind of prefix -- listing the folder's own contents.
            if (Utility.IsRootFolder(RemoteFileInfo.FileSpec))
            {
                // The root maps to rootDir itself. With the default "/", this gives an empty
                // prefix, which lists the whole container root.
                return ToBlobPath("/", isDirectory: true);
            }

            return ToBlobPath(RemoteFileInfo.FileSpec, isDirectory: true);
        }

        /// <summary>
        /// Fills the shared dirListEventArgs and raises it through OnDirListHandler. The same
        /// object is overwritten on every call, so the handler must use its values before the next
        /// entry. An entry without a modification time gets the current time. All three timestamps
        /// get the same value.
        /// </summary>
        private void EmitDirEntry(string displayName, bool isDirectory, long length, DateTimeOffset? lastModified, string eTag)
        {
            dirListEventArgs.FileInfo.FileSpec = displayName;
            dirListEventArgs.FileInfo.FileAttributes = isDirectory ? FileAttributes.Directory : default(FileAttributes);
            dirListEventArgs.FileInfo.FileLength = length;
            DateTime modifiedUtc = lastModified?.UtcDateTime ?? Utility.GetCurrentTime();
            dirListEventArgs.FileInfo.LastModifiedTime = modifiedUtc;
            dirListEventArgs.FileInfo.CreationTime = modifiedUtc;
            dirListEventArgs.FileInfo.LastAccessTime = modifiedUtc;
            // ServerFileId takes the containerName field as it stands when the entry is emitted.
            dirListEventArgs.FileInfo.ServerFileId = containerName;
            dirListEventArgs.FileInfo.ETag = eTag ?? string.Empty;

            OnDirListHandler(dirListEventArgs);
        }

        #region AzureAccountList
        /// <summary>
        /// Splits a multi-account path into account, container and a listing prefix with a trailing
        /// '/'. "/acct/cont/a/b" gives ("acct", "cont", "a/b/"). "/acct" gives ("acct", null, "").
        /// "/" or null gives (null, null, ""). Empty segments from doubled slashes are dropped.
        /// </summary>
        private (string account, string container, string prefix) ParseMultiAccountPath(string fileSpec)
        {
            string[] parts = (fileSpec ?? "/")
                .Replace('\\', '/')
                .TrimStart('/')
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            string account = parts.Length > 0 ? parts[0] : null;
            string container = parts.Length > 1 ? parts[1] : null;
            string prefix = parts.Length > 2 ? string.Join("/", parts.Skip(2)) + "/" : "";

            return (account, container, prefix);
        }

        /// <summary>
        /// Same splitting as ParseMultiAccountPath without the grouping. ResolvePathContext and
        /// OnDirectoryList need the raw segments to rebuild root-folder paths.
        /// </summary>
        private static string[] SplitPathParts(string fileSpec)
        {
            return (fileSpec ?? "/")
                .Replace('\\', '/')
                .TrimStart('/')
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Decides whether the first path segment is an account. The check is case-insensitive
        /// across StorageAccounts, the configured list and the single account name. A top-level
        /// folder that shares an account's name is read as the account.
        /// </summary>
        private bool IsKnownStorageAccount(string accountName)
        {
            if (string.IsNullOrWhiteSpace(accountName))
                return false;

            if (StorageAccounts != null && StorageAccounts.Any(a =>
                    string.Equals(a.Name, accountName, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            if (siteParams.AzureStorageAccountList != null && siteParams.AzureStorageAccountList.Any(a =>
                    string.Equals(a, accountName, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(siteParams.AzureStorageAccountName) &&
                string.Equals(siteParams.AzureStorageAccountName, accountName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the accounts to search, in this order: the configured list, cleaned and
        /// de-duplicated; the single account name; StorageAccounts. A list whose entries are all
        /// blank returns false without setting an error. Only the final fall-through sets one.
        /// </summary>
        private bool GetTargetAccounts(out List<string> accounts)
        {
            accounts = new List<string>();

            if (siteParams.AzureStorageAccountList != null && siteParams.AzureStorageAccountList.Count > 0)
            {
                accounts = siteParams.AzureStorageAccountList
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                return accounts.Count > 0;
            }

            if (!string.IsNullOrWhiteSpace(siteParams.AzureStorageAccountName))
            {
                accounts.Add(siteParams.AzureStorageAccountName.Trim());
                return true;
            }

            if (StorageAccounts != null && StorageAccounts.Count > 0)
            {
                accounts = StorageAccounts
                    .Where(x => x != null && !string.IsNullOrWhiteSpace(x.Name))
                    .Select(x => x.Name.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                if (accounts.Count > 0)
                    return true;
            }

            SetError("Azure Blob: select at least one storage account.");
            return false;
        }

        /// <summary>
        /// Builds the (account, container) pairs to search. If containers are configured, every
        /// account is paired with every listed container, without checking that they exist:
        /// accounts a and b with containers x and y give four pairs. Otherwise each account's
        /// containers are listed, and one failed listing aborts the whole result.
        /// </summary>
        private bool GetSelectedContainerTargets(out List<(string StorageAccount, string ContainerName)> targets)
        {
            targets = new List<(string StorageAccount, string ContainerName)>();
            if (!GetTargetAccounts(out var accounts))
            {
                return false;
            }

            HashSet<string> selectedContainers = null;
            if (siteParams.AzureContainerList != null && siteParams.AzureContainerList.Count > 0)
            {
                selectedContainers = new HashSet<string>(siteParams.AzureContainerList
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
            }

            if (selectedContainers != null)
            {
                foreach (string account in accounts)
                {
                    foreach (string container in selectedContainers)
                    {
                        // Pairs are compared ignoring case, so an account listed twice with
                        // different casing does not add a second pair.
                        if (!targets.Any(t => string.Equals(t.StorageAccount, account, StringComparison.OrdinalIgnoreCase) &&
                            string.Equals(t.ContainerName, container, StringComparison.OrdinalIgnoreCase)))
                        {
                            targets.Add((account, container));
                        }
                    }
                }

                return targets.Count > 0;
            }

            foreach (string account in accounts)
            {
                if (!GetContainersForAccount(account))
                    return false;

                foreach (var c in Containers ?? Enumerable.Empty<BucketInfo>())
                {
                    if (selectedContainers == null || selectedContainers.Contains(c.Name))
                    {
                        targets.Add((account, c.Name));
                    }
                }
            }

            return true;
        }

        private BlobServiceClient CreateBlobServiceClient(Uri serviceUri)
        {
            if (siteParams.StorageAuthMode == StorageLoginMode.AccessKey)
            {
                return new BlobServiceClient(serviceUri, sharedKeyCredential);
            }

            return new BlobServiceClient(serviceUri, tokenCredential);
        }

        /// <summary>
        /// Lists only the top level of each target (delimiter "/" with no prefix) and records which
        /// targets hold each folder. If c1 holds "docs/a.txt" and c2 holds "docs/b.txt", "docs"
        /// maps to both. Blobs at a container's root are ignored. A failing container is logged and
        /// skipped, and the result is still true.
        /// </summary>
        private bool BuildRootFolderTargetMap(out HashSet<string> rootFolders)
        {
            rootFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            rootFolderTargetMap.Clear();

            if (!GetSelectedContainerTargets(out var targets))
                return false;

            foreach (var target in targets)
            {
                try
                {
                    if (!TryCreateContainerClient(target.StorageAccount, target.ContainerName, out var tempClient))
                        continue;

                    foreach (var item in tempClient.GetBlobsByHierarchy(delimiter: "/"))
                    {
                        if (!item.IsPrefix)
                            continue;

                        string folder = item.Prefix?.TrimEnd('/');
                        // The trailing '/' is removed first, so "docs/" gives "docs" rather than
                        // an empty name.
                        folder = Utility.GetFileName(folder)?.Trim();
                        if (string.IsNullOrWhiteSpace(folder))
                            continue;

                        if (!rootFolderTargetMap.TryGetValue(folder, out var targetsForFolder))
                        {
                            targetsForFolder = new List<(string StorageAccount, string ContainerName)>();
                            rootFolderTargetMap[folder] = targetsForFolder;
                        }

                        if (!targetsForFolder.Any(t =>
                                string.Equals(t.StorageAccount, target.StorageAccount, StringComparison.OrdinalIgnoreCase) &&
                                string.Equals(t.ContainerName, target.ContainerName, StringComparison.OrdinalIgnoreCase)))
                        {
                            targetsForFolder.Add((target.StorageAccount, target.ContainerName));
                        }

                        rootFolders.Add(folder);
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug($"Skipping container '{target.ContainerName}' in account '{target.StorageAccount}' while listing root folders: {ex.Message}");
                }
            }

            return true;
        }

        /// <summary>
        /// Finds which containers hold a root folder. The map is built lazily on the first lookup.
        /// An unknown folder sets an error and returns false.
        /// </summary>
        private bool GetRootFolderTargets(string rootFolder, out List<(string StorageAccount, string ContainerName)> targets)
        {
            targets = null;
            if (string.IsNullOrWhiteSpace(rootFolder))
                return false;

            if (rootFolderTargetMap.Count == 0)
            {
                if (!BuildRootFolderTargetMap(out _))
                    return false;
            }

            if (!rootFolderTargetMap.TryGetValue(rootFolder, out targets) || targets == null || targets.Count == 0)
            {
                SetError("Invalid folder: " + rootFolder);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds a fresh service and container client for an account and container on every call.
        /// No request is sent, so a missing container surfaces only in the caller's first
        /// operation.
        /// </summary>
        private bool TryCreateContainerClient(string accountName, string container, out BlobContainerClient resolvedContainerClient)
        {
            resolvedContainerClient = null;

            if (!EnsureAuthenticated())
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(container))
            {
                SetError("Azure Blob: account and container are required.");
                return false;
            }

            if (!CreateServiceUri(accountName, out var serviceUri))
            {
                SetError("Invalid storage account: " + accountName);
                return false;
            }

            var client = CreateBlobServiceClient(serviceUri);
            resolvedContainerClient = client.GetBlobContainerClient(container);
            return true;
        }

        /// <summary>
        /// Maps a remote path to a container client and blob name. requireExisting matters only for
        /// root-folder paths: when true, a target is chosen only if the blob or directory exists;
        /// when false, the first target for which a client can be built is used. Callers pass true
        /// to read, delete or rename, and false to upload, create or pick a rename destination.
        /// </summary>
        private bool ResolvePathContext(string remoteFileSpec, bool isDirectory, bool requireExisting, out BlobContainerClient resolvedContainerClient, out string blobPath)
        {
            resolvedContainerClient = null;
            blobPath = null;

            if (accountListMode == AzureAccountListMode.SingleAccount)
            {
                // After Disconnect or a clone without a container client, the client is rebuilt
                // from the first non-blank value in each chain. Account: currentStorageAccount,
                // then AzureStorageAccountName, then the first listed account. Container:
                // containerName, then currentContainer, then BucketName, then the first listed
                // container.
                if (containerClient == null)
                {
                    string accountName = currentStorageAccount;
                    if (string.IsNullOrWhiteSpace(accountName))
                    {
                        accountName = siteParams.AzureStorageAccountName;
                        if (string.IsNullOrWhiteSpace(accountName) && siteParams.AzureStorageAccountList != null && siteParams.AzureStorageAccountList.Count > 0)
                        {
                            accountName = siteParams.AzureStorageAccountList[0];
                        }
                    }

                    string container = containerName;
                    if (string.IsNullOrWhiteSpace(container))
                    {
                        container = currentContainer;
                        if (string.IsNullOrWhiteSpace(container))
                        {
                            container = siteParams.BucketName;
                        }
                        if (string.IsNullOrWhiteSpace(container) && siteParams.AzureContainerList != null && siteParams.AzureContainerList.Count > 0)
                        {
                            container = siteParams.AzureContainerList[0];
                        }
                    }

                    if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(container))
                    {
                        SetError("Azure Blob: unable to resolve account/container for this operation.");
                        return false;
                    }

                    if (!TryCreateContainerClient(accountName.Trim(), container.Trim(), out containerClient))
                    {
                        return false;
                    }

                    currentStorageAccount = accountName.Trim();
                    currentContainer = container.Trim();
                    containerName = currentContainer;
                }

                // In SingleAccount mode the path is joined under rootDir, and existence is not
                // checked whatever requireExisting says.
                resolvedContainerClient = containerClient;
                blobPath = ToBlobPath(remoteFileSpec, isDirectory);
                return true;
            }

            var pathParts = SplitPathParts(remoteFileSpec);
            if (pathParts.Length == 0)
            {
                SetError("Azure Blob: invalid path.");
                return false;
            }

            // An account path maps its remaining segments to the blob name. For a directory,
            // "acct/cont/a/b" gives "a/b/" and "acct/cont" gives "", the container root. For a
            // file, the same paths give "a/b" and "".
            if (IsKnownStorageAccount(pathParts[0]))
            {
                if (pathParts.Length < 2)
                {
                    SetError("Azure Blob: container name is missing in path.");
                    return false;
                }

                string storageAccount = pathParts[0];
                string connectedContainer = pathParts[1];
                string prefix = pathParts.Length > 2 ? string.Join("/", pathParts.Skip(2)) : string.Empty;
                blobPath = isDirectory ? (string.IsNullOrEmpty(prefix) ? string.Empty : prefix.TrimEnd('/') + "/") : prefix;
                return TryCreateContainerClient(storageAccount, connectedContainer, out resolvedContainerClient);
            }

            // Otherwise the first segment is a root folder, and the blob name keeps it:
            // "docs/a.txt" gives the blob "docs/a.txt" in whichever candidate container is chosen.
            string rootFolder = pathParts[0];
            if (!GetRootFolderTargets(rootFolder, out var candidateTargets))
                return false;

            string relativePath = pathParts.Length > 1 ? string.Join("/", pathParts.Skip(1)) : string.Empty;
            // Candidates are tried in the order BuildRootFolderTargetMap added them, so when a
            // name exists in several containers, the earliest one wins.
            foreach (var target in candidateTargets)
            {
                if (!TryCreateContainerClient(target.StorageAccount, target.ContainerName, out var candidateClient))
                    continue;

                string candidateBlobPath = string.IsNullOrEmpty(relativePath)
                    ? rootFolder
                    : $"{rootFolder}/{relativePath}";
                if (isDirectory)
                    candidateBlobPath = candidateBlobPath.TrimEnd('/') + "/";

                if (!requireExisting)
                {
                    resolvedContainerClient = candidateClient;
                    blobPath = candidateBlobPath;
                    return true;
                }

                bool exists = isDirectory
                    ? DirectoryExists(candidateClient, candidateBlobPath)
                    : candidateClient.GetBlobClient(candidateBlobPath).Exists().Value;

                if (exists)
                {
                    resolvedContainerClient = candidateClient;
                    blobPath = candidateBlobPath;
                    return true;
                }
            }

            SetError("Azure Blob: unable to resolve path '" + remoteFileSpec + "' in selected container targets.");
            return false;
        }

        /// <summary>
        /// Lists one prefix across several containers as a single folder. Names are de-duplicated
        /// ignoring case, so a file or folder present in several containers is emitted once, from
        /// the first container that holds it. A failing container is logged at debug level and
        /// skipped.
        /// </summary>
        private void ListBlobsByHierarchyMerged(IEnumerable<(string StorageAccount, string ContainerName)> targets, string prefix)
        {
            var emittedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var emittedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var target in targets)
            {
                try
                {
                    if (!TryCreateContainerClient(target.StorageAccount, target.ContainerName, out var tempClient))
                        continue;

                    foreach (var item in tempClient.GetBlobsByHierarchy(delimiter: "/", prefix: prefix))
                    {
                        if (item.IsPrefix)
                        {
                            string childName = item.Prefix;
                            // The listing prefix is removed to leave a child name: prefix "docs/"
                            // and child "docs/img/" give "img/", then "img".
                            string relative = childName.StartsWith(prefix, StringComparison.Ordinal)
                                ? childName.Substring(prefix.Length)
                                : childName;
                            string folderName = Utility.GetFileName(relative.TrimEnd('/'))?.Trim();
                            if (string.IsNullOrWhiteSpace(folderName))
                                continue;

                            if (!emittedDirectories.Add(folderName))
                                continue;

                            EmitDirEntry(folderName, true, 0, null, null);
                        }
                        else if (item.Blob != null)
                        {
                            var blob = item.Blob;
                            // Names ending in '/' are folder markers, such as the "dir/" that
                            // DirectoryExists probes, and are not shown as files.
                            if (blob.Name.EndsWith("/", StringComparison.Ordinal))
                                continue;

                            string relative = blob.Name.StartsWith(prefix, StringComparison.Ordinal)
                                ? blob.Name.Substring(prefix.Length)
                                : blob.Name;
                            relative = relative.Trim();
                            // A hierarchical listing returns only direct children. The '/' check
                            // also drops any name that still holds a separator after the prefix is
                            // removed.
                            if (relative.Length == 0 || relative.IndexOf('/') >= 0)
                                continue;

                            if (!emittedFiles.Add(relative))
                                continue;

                            var props = blob.Properties;
                            EmitDirEntry(relative, false, props.ContentLength ?? 0, props.LastModified, props.ETag.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug($"Skipping container '{target.ContainerName}' in account '{target.StorageAccount}' while listing '{prefix}': {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Lists one container prefix and emits direct child folders and files. Errors other than a
        /// permission mismatch propagate to the caller's IssueCommand.
        /// </summary>
        private void ListBlobsByHierarchy(BlobContainerClient client, string prefix)
        {
            try
            {
                foreach (var item in client.GetBlobsByHierarchy(delimiter: "/", prefix: prefix))
                {
                    if (item.IsPrefix)
                    {
                        // Directory entry
                        string childName = item.Prefix;
                        string relative = childName.StartsWith(prefix, StringComparison.Ordinal)
                            ? childName.Substring(prefix.Length)
                            : childName;
                        string folderName = Utility.GetFileName(relative.TrimEnd('/'));
                        if (!string.IsNullOrEmpty(folderName))
                        {
                            EmitDirEntry(folderName, true, 0, null, null);
                        }
                    }
                    else if (item.Blob != null)
                    {
                        var blob = item.Blob;
                        if (blob.Name.EndsWith("/", StringComparison.Ordinal))
                            continue;

                        string relative = blob.Name.StartsWith(prefix, StringComparison.Ordinal)
                            ? blob.Name.Substring(prefix.Length)
                            : blob.Name;

                        if (relative.IndexOf('/') >= 0)
                            continue;

                        var props = blob.Properties;
                        EmitDirEntry(relative, false, props.ContentLength ?? 0, props.LastModified, props.ETag.ToString());
                    }
                }
            }
            catch (RequestFailedException ex) when (string.Equals(ex.ErrorCode, "AuthorizationPermissionMismatch", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "Azure Blob listing is denied by data-plane RBAC. Assign 'Storage Blob Data Reader' (or Contributor) to the signed-in user/service principal at the storage account or container scope, then re-authenticate.",
                    ex);
            }
        }

        #endregion
        /// <summary>
        /// In SingleAccount mode the current folder is listed in the cached container. Other modes
        /// dispatch on the path shape: root, root folder, account, or account and container with an
        /// optional sub-path.
        /// </summary>
        public override bool OnDirectoryList()
        {
            if (accountListMode == AzureAccountListMode.SingleAccount)
            {
                // The prefix is computed before IssueCommand, so the listing runs on the value for
                // the path at call time.
                string listPrefix = GetDirectoryListPrefix();

                return IssueCommand("DirectoryList", () =>
                {
                    ListBlobsByHierarchy(containerClient, listPrefix);
                    return true;
                });
            }

            // Multi-account mode: locations are <account>/<container>/<filePath> or <rootFolder>/<filePath>
            return IssueCommand("DirectoryList", () =>
            {
                // True when any account is configured, either in the list or as the single account
                // name.
                bool hasExplicitAccountSources =
                    (siteParams.AzureStorageAccountList != null && siteParams.AzureStorageAccountList.Any(x => !string.IsNullOrWhiteSpace(x))) ||
                    !string.IsNullOrWhiteSpace(siteParams.AzureStorageAccountName);

                // Access Key mode without any storage account has nothing to list.
                if (siteParams.StorageAuthMode == StorageLoginMode.AccessKey && !hasExplicitAccountSources)
                {
                    return true;
                }

                var (account, container, prefix) = ParseMultiAccountPath(RemoteFileInfo.FileSpec);
                string[] pathParts = SplitPathParts(RemoteFileInfo.FileSpec);
                // At the root, the top-level folders of all selected containers are merged and
                // emitted in case-insensitive order. This listing also refreshes
                // rootFolderTargetMap.
                if (account == null)
                {
                    if (!BuildRootFolderTargetMap(out var rootFolders))
                        return false;

                    foreach (string folder in rootFolders.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                    {
                        EmitDirEntry(folder, true, 0, null, null);
                    }

                    return true;
                }

                // A first segment that is not an account is read as a root folder. "docs" lists
                // the merged prefix "docs/", and "docs/sub" lists "docs/sub/".
                if (!IsKnownStorageAccount(account))
                {
                    string rootFolder = account;
                    if (!GetRootFolderTargets(rootFolder, out var candidateTargets))
                        return false;

                    string relativePath = pathParts.Length > 1
                        ? string.Join("/", pathParts.Skip(1))
                        : string.Empty;
                    string mergedPrefix = string.IsNullOrEmpty(relativePath)
                        ? rootFolder + "/"
                        : rootFolder + "/" + relativePath + "/";

                    ListBlobsByHierarchyMerged(candidateTargets, mergedPrefix);
                    return true;
                }

                // An account with no container lists that account's containers. If
                // AzureContainerList is set, only the containers it names are shown.
                if (container == null)
                {
                    // Storage account level → list containers
                    if (!GetContainersForAccount(account))
                        return false;

                    HashSet<string> explicitContainers = null;
                    if (siteParams.AzureContainerList != null && siteParams.AzureContainerList.Count > 0)
                    {
                        explicitContainers = new HashSet<string>(siteParams.AzureContainerList
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
                    }

                    foreach (var c in Containers ?? Enumerable.Empty<BucketInfo>())
                    {
                        if (explicitContainers != null && !explicitContainers.Contains(c.Name))
                            continue;

                        EmitDirEntry(c.Name, true, 0, null, null);
                    }
                    return true;
                }

                // Account and container with an optional sub-path: the prefix from
                // ParseMultiAccountPath, such as "a/b/", is listed in that one container.
                if (!TryCreateContainerClient(account, container, out var tempClient))
                {
                    return false;
                }

                ListBlobsByHierarchy(tempClient, prefix);
                return true;
            });
        }

        public override bool OnFileDownload(DownloadDataCallback onDownloadData)
        {
            return IssueCommand("FileDownload", () =>
            {
                // requireExisting is true, so a root-folder path downloads from the first
                // container that holds the blob.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, false, true, out var resolvedContainerClient, out var blobPath))
                {
                    return false;
                }

                var blobClient = resolvedContainerClient.GetBlobClient(blobPath);
                if (onDownloadData == null || !SupportsTransferCallback)
                {
                    // A caller-supplied LocalFileStream is written as is. Otherwise File.Create
                    // creates LocalFile, or overwrites it if it exists, and closes it when the
                    // download finishes.
                    if (LocalFileStream != null)
                    {
                        blobClient.DownloadTo(LocalFileStream);
                    }
                    else
                    {
                        using (var fileStream = File.Create(LocalFile))
                        {
                            blobClient.DownloadTo(fileStream);
                        }
                    }

                    return true;
                }

                // Reached only with a callback while SupportsTransferCallback is true, which
                // OnOneTimeInitialize turns off.
                return false;
            });
        }

        public override bool OnFileUpload(string localFileSpec)
        {
            return IssueCommand("FileUpload", () =>
            {
                // requireExisting is false, so a new file under a root folder goes to the first
                // candidate container.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, false, false, out var resolvedContainerClient, out var blobPath))
                {
                    return false;
                }

                var blobClient = resolvedContainerClient.GetBlobClient(blobPath);
                // Only a stream opened here is disposed afterwards. A caller's LocalFileStream
                // stays open.
                Stream uploadStream = LocalFileStream ?? File.OpenRead(localFileSpec);
                try
                {
                    // overwrite: true replaces any existing blob of the same name instead of
                    // failing.
                    blobClient.Upload(uploadStream, overwrite: true);
                }
                finally
                {
                    if (LocalFileStream == null)
                    {
                        uploadStream.Dispose();
                    }
                }

                return true;
            }) && FileGetInfo();
        }

        public override bool OnFileGetInfo()
        {
            return IssueCommand("FileGetInfo", () =>
            {
                // In root-folder mode, resolution already checks existence. The checks below
                // repeat it for the other modes.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, RemoteFileInfo.IsDirectory, true, out var resolvedContainerClient, out var blobPath))
                {
                    return false;
                }

                if (RemoteFileInfo.IsDirectory)
                {
                    // Folders have no stored times, so a found folder reports length 0, the
                    // current time and an empty ETag.
                    if (!DirectoryExists(resolvedContainerClient, blobPath))
                    {
                        return false;
                    }

                    RemoteFileInfo.FileLength = 0;
                    RemoteFileInfo.LastModifiedTime = Utility.GetCurrentTime();
                    RemoteFileInfo.CreationTime = RemoteFileInfo.LastModifiedTime;
                    RemoteFileInfo.LastAccessTime = RemoteFileInfo.LastModifiedTime;
                    RemoteFileInfo.ETag = string.Empty;

                    return true;
                }

                var blobClient = resolvedContainerClient.GetBlobClient(blobPath);
                // Exists and GetProperties are two separate requests. A blob deleted between them
                // makes GetProperties throw, which reaches IssueCommand.
                var exists = blobClient.Exists();
                if (!exists.Value)
                    return false;

                var props = blobClient.GetProperties();
                RemoteFileInfo.FileLength = props.Value.ContentLength;
                RemoteFileInfo.LastModifiedTime = props.Value.LastModified.UtcDateTime;
                RemoteFileInfo.CreationTime = RemoteFileInfo.LastModifiedTime;
                RemoteFileInfo.LastAccessTime = RemoteFileInfo.LastModifiedTime;
                RemoteFileInfo.ETag = props.Value.ETag.ToString();

                return true;
            });
        }

        /// <summary>
        /// A folder exists if its marker blob "dir/" exists or if any blob starts with "dir/". The
        /// loop returns on the first item, so at most one page is fetched.
        /// </summary>
        private bool DirectoryExists(BlobContainerClient client, string dirPath)
        {
            if (client == null)
                return false;

            string prefix = string.IsNullOrEmpty(dirPath) ? string.Empty : dirPath.TrimEnd('/') + "/";
            if (client.GetBlobClient(prefix).Exists().Value)
                return true;

            foreach (var blob in client.GetBlobs(prefix: prefix))
            {
                return true; // At least one blob exists under this virtual folder
            }

            return false;
        }

        public override bool OnFileDelete()
        {
            return IssueCommand("FileDelete", () =>
            {
                // In SingleAccount mode, and for account paths, nothing is checked first, and
                // DeleteBlobIfExists still returns true for a missing blob.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, false, true, out var resolvedContainerClient, out var blobPath))
                {
                    return false;
                }

                resolvedContainerClient.DeleteBlobIfExists(blobPath);
                return true;
            });
        }

        public override bool OnDirectoryDelete()
        {
            return IssueCommand("DirectoryDelete", () =>
            {
                // Every blob whose name starts with the prefix is deleted, nested levels included,
                // then the folder marker if one exists. A failure partway through leaves the
                // remaining blobs in place.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, true, false, out var resolvedContainerClient, out var prefix))
                {
                    return false;
                }

                foreach (var blob in resolvedContainerClient.GetBlobs(prefix: prefix))
                {
                    resolvedContainerClient.DeleteBlob(blob.Name);
                }

                resolvedContainerClient.DeleteBlobIfExists(prefix);
                return true;
            });
        }

        public override bool OnDirectoryCreate()
        {
            return IssueCommand("DirectoryCreate", () =>
            {
                // The path is resolved only so that an unresolvable path fails. No marker blob is
                // written, so DirectoryExists and listings do not see the folder until a blob
                // exists under it.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, true, false, out _, out _))
                {
                    return false;
                }

                return true; // Azure Blob Storage doesn't have directories, it's just a naming convention
            });
        }

        public override bool OnFileRename()
        {
            // Read before IssueCommand so that both resolutions and the chosen rename path use the
            // same flag.
            bool isDirectory = RemoteFileInfo.IsDirectory;

            return IssueCommand("FileRename", () =>
            {
                // The source must exist, with requireExisting true, while the destination need
                // not. Source and destination can resolve to different containers or accounts.
                if (!ResolvePathContext(RemoteFileInfo.FileSpec, isDirectory, true, out var sourceContainerClient, out var sourcePath))
                {
                    return false;
                }

                if (!ResolvePathContext(DestinationFileSpec, isDirectory, false, out var destinationContainerClient, out var destPath))
                {
                    return false;
                }

                if (isDirectory)
                {
                    RenameFolderSync(sourceContainerClient, sourcePath, destinationContainerClient, destPath);
                }
                else
                {
                    RenameBlobSync(sourceContainerClient, sourcePath, destinationContainerClient, destPath);
                }

                return true;
            });
        }

        /// <summary>
        /// Renames by server-side copy, then deletion of the source. WaitForCompletionAsync blocks
        /// until the copy finishes, so the source is deleted only after a completed copy. An
        /// exception during the copy leaves the source in place.
        /// </summary>
        private void RenameBlobSync(BlobContainerClient sourceContainerClient,
                                  string sourcePath,
                                  BlobContainerClient destinationContainerClient,
                                  string destPath)
        {
            BlobClient sourceBlobClient = sourceContainerClient.GetBlobClient(sourcePath);
            BlobClient destBlobClient = destinationContainerClient.GetBlobClient(destPath);

            destBlobClient.StartCopyFromUri(sourceBlobClient.Uri).WaitForCompletionAsync().GetAwaiter().GetResult();
            sourceBlobClient.DeleteIfExists();
        }

        /// <summary>
        /// Moves each blob under the source prefix one at a time. "old/a/b.txt" with prefix "old/"
        /// becomes "new/a/b.txt", and the marker "old/" becomes "new/". An exception partway
        /// through leaves some blobs moved and the rest unmoved.
        /// </summary>
        private void RenameFolderSync(BlobContainerClient sourceContainerClient,
                                    string sourcePrefix,
                                    BlobContainerClient destinationContainerClient,
                                    string destPrefix)
        {
            // Both prefixes are forced to end in exactly one '/', so "old" cannot also match
            // "older/x".
            sourcePrefix = sourcePrefix.TrimEnd('/') + "/";
            destPrefix = destPrefix.TrimEnd('/') + "/";

            var blobs = sourceContainerClient.GetBlobs(prefix: sourcePrefix);
            foreach (var blob in blobs)
            {
                string relativePath = blob.Name.Length >= sourcePrefix.Length
                    ? blob.Name.Substring(sourcePrefix.Length)
                    : string.Empty;
                string destBlobPath = destPrefix + relativePath;

                var sourceBlob = sourceContainerClient.GetBlobClient(blob.Name);
                var destBlob = destinationContainerClient.GetBlobClient(destBlobPath);
                destBlob.StartCopyFromUri(sourceBlob.Uri).WaitForCompletionAsync().GetAwaiter().GetResult();
                sourceBlob.DeleteIfExists();
            }
        }

        /// <summary>
        /// Returns true, so callers that set attributes or times see success.
        /// </summary>
        public override bool OnFileSetInfo()
        {
            // Metadata changes are not mapped to blob properties.
            return true;
        }

        public override bool Disconnect()
        {
            // Clears the clients and the OAuth credential. ResolvePathContext and
            // EnsureAuthenticated rebuild them on next use. sharedKeyCredential is kept, so
            // access-key mode reuses it.
            serviceClient = null;
            containerClient = null;
            tokenCredential = null;

            return base.Disconnect();
        }

        #endregion
    }

    /// <summary>
    /// Which storage accounts the connector lists: the one of the site, those named in the root
    /// folder setting, or every account of the signed-in user.
    /// </summary>
    internal enum AzureAccountListMode { SingleAccount, SpecificAccountList, AllAccounts }
}
