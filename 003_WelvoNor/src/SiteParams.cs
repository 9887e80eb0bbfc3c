using Newtonsoft.Json;
using ZalneTec;
using ZalneTec.ErrorHandling;
using WelvoNor.Connectors;
using static WelvoNor.Connectors.ConnectorOneDrive;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelvoNor
{
    /// <summary>
    /// Connector specific settings file. This file param file is used when the program is run as a service to 
    /// hold the settings file used by connectors and mount them.
    /// </summary>
    public class SiteParams
    {
        #region Generic connector settings
        public string Guid { get; set; }

        public string SiteName { get; set; }

        public string ServerUrl { get; set; }

        /// <summary>
        /// Credential fields carry JsonEncrypt; keep the attribute on any field that is renamed or
        /// moved.
        /// </summary>
        [JsonEncrypt]

        public string UserName { get; set; }
        [JsonEncrypt]

        public string PassWord { get; set; }

        [JsonEncrypt]
        public string AccessToken { get; set; }

        [JsonEncrypt]
        public string RefreshToken { get; set; }


        public string ConnectorName { get; set; }

        public int ConnectionLimit { get; set; }
        public int ConnectionTimeout { get; set; }

        public string DriveLetter { get; set; }

        public bool ServerPortEnable { get; set; }

        public string ServerPortNumber { get; set; }


        public bool FlushCacheOnConnect { get; set; }               // Flush cache at startup and when reconnecting

        public bool ConnectAtLogin { get; set; } = false;             // Auto-connect at login

        /// <summary>
        /// When true connect during pre-login phase and mount drive using SYSTEM service account
        /// </summary>
        public bool ConnectBeforeLogin { get; set; } = false;

        public bool BrowseDriveOnConnect { get; set; }

        public bool DriveReadOnly { get; set; }

        public bool DevicelessConnection { get; set; }
        public bool DriveLetterGlobal { get; set; }
        public bool AllowUsersToMapDrive { get; set; }

        public string UNCServerName { get; set; }

        public string UNCShareName { get; set; }
        [JsonEncrypt]
        public string AccessKey { get; set; }

        [JsonEncrypt]
        public string SecretKey { get; set; }

        public bool PreservePermissions { get; set; }
        public bool QuotaEnable { get; set; } = true;

        public List<string> BucketList { get; set; }
        public string BucketName { get; set; }
        public string Region { get; set; }

        /// <summary>
        /// Used for S3 only, will disable auto-detecting default bucket information and allow user to manage buckets
        /// </summary>
        public bool ManualBucketMode { get; set; }

        /// <summary>
        /// This mode disables use of multi-part move and copy
        /// </summary>
        public bool SupportLegacyBucketNames { get; set; }

        #region Settings for WebDAV

        public bool AutoCheckoutEnabled { get; set; }

        public string AutoCheckoutFileTypes { get; set; }

        /// <summary>
        /// When a file is auto-checked out, what name will be stored (used to store "creator" in Microsoft Office)
        /// </summary>
        public string CheckoutOwner { get; set; }

        /// <summary>
        /// When a file is checked out for an extended edit session (Cloud Apps).
        /// </summary>
        /// <remarks>Value is in minutes</remarks> 
        public int CheckoutTimeout { get; set; }

        public bool CacheTemporaryOfficeFiles { get; set; }

        #endregion

        public bool SetFileInformationEnable { get; set; }

        #region Connector type checks

        [JsonIgnore]
        public bool IsConnectorSFTP
        {
            // String == is ordinal and case-sensitive, so ConnectorName must match these spellings
            // exactly; null or an unknown name matches none of them.
            get { return ConnectorName == "SFTP"; }
        }

        [JsonIgnore]
        public bool IsConnectorFTP
        {
            get { return ConnectorName == "FTP"; }
        }

        [JsonIgnore]
        public bool IsConnectorWebDAV
        {
            get { return ConnectorName == "WebDAV"; }
        }

        [JsonIgnore]
        public bool IsConnectorFileSystem
        {
            get { return ConnectorName == "FileSystem"; }
        }

        [JsonIgnore]
        public bool IsConnectorOneDrive
        {
            get { return ConnectorName == "OneDrive"; }
        }

        [JsonIgnore]
        public bool IsConnectorOneDriveBusiness
        {
            get { return ConnectorName == "OneDriveBusiness"; }
        }

        [JsonIgnore]
        public bool IsConnectorSharePointOnline
        {
            get { return ConnectorName == "SharePointOnline"; }
        }

        [JsonIgnore]
        public bool IsConnectorGoogleDrive
        {
            get { return ConnectorName == "GoogleDrive"; }
        }

        [JsonIgnore]
        public bool IsConnectorDropbox
        {
            get { return ConnectorName == "Dropbox"; }
        }

        [JsonIgnore]
        public bool IsConnectorAmazonS3
        {
            get { return ConnectorName == "AmazonS3"; }
        }

        [JsonIgnore]
        public bool IsConnectorGoogleStorage
        {
            get { return ConnectorName == "GoogleStorage"; }
        }

        [JsonIgnore]
        public bool IsConnectorIBMStorage
        {
            get { return ConnectorName == "IBMStorage"; }
        }

        [JsonIgnore]
        public bool IsConnectorAzureBlob
        {
            get { return ConnectorName == "AzureBlob"; }
        }

        [JsonIgnore]
        public bool IsConnectorBox
        {
            get { return ConnectorName == "Box"; }
        }

        [JsonIgnore]
        public bool IsConnectorGraph
        {
            // Groups the three Graph connectors; a new one listed here also gains change-list and
            // file-id behaviour below.
            get { return IsConnectorOneDrive || IsConnectorOneDriveBusiness || IsConnectorSharePointOnline; }
        }

        [JsonIgnore]
        public bool ConnectorSupportsChangeList
        {
            // SetupCacheParams turns ServerChangeListEnable off whenever this is false, whatever
            // the stored value.
            get { return IsConnectorGoogleDrive || IsConnectorGraph || IsConnectorDropbox; }
        }

        [JsonIgnore]
        public bool ConnectorSupportsCheckout
        {
            get { return IsConnectorWebDAV || IsConnectorSharePointOnline || IsConnectorOneDriveBusiness; }
        }

        [JsonIgnore]
        public bool ConnectorUsesFileId
        {
            get { return IsConnectorGraph || IsConnectorGoogleDrive || IsConnectorDropbox || IsConnectorBox; }
        }

        [JsonIgnore]
        public bool UsesHttps
        {
            // True for every ConnectorName except SFTP, including an empty or unknown name.
            get { return !IsConnectorSFTP; }
        }

        #endregion


        /// <summary>
        /// FtpSSLMode "None" = 0
        /// FtpSslMode "Implicit" = 1,
        /// FtpSslMode "Explicit Data Channel" = 3,
        /// FtpSslMode "Explicit Control Channel" = 4,
        /// </summary>

        #region Settings for FTP

        public bool FtpPassive { get; set; }

        public FtpSSLMode FtpSSLMode { get; set; }

        public string FtpInitialCommands { get; set; }

        public bool FtpUTF8Enable { get; set; }

        public string FtpAccount { get; set; }

        public bool FtpMLSDEnable { get; set; }

        public bool FtpShowFilesStartingWithPeriod { get; set; }
        #endregion

        public string ConnectorConfig { get; set; }

        public bool EnableThumbnails { get; set; }


        #region Settings for Downlooad Filtering

        public string LocalOnlyFilterList { get; set; }
        #endregion

        #region Certificate settings for FTP/SSL
        public bool CertificateAutoAccept { get; set; }

        public bool CertificateEnable { get; set; }

        public string CertificateFile { get; set; }     // pfx because it contains public and private key pair
        [JsonEncrypt]

        public string CertificatePassword { get; set; }

        public string CertificateToAcceptFromServer { get; set; }
        #endregion


        #region Certificate settings for SFTP
        public bool HostKeyAuthenticate { get; set; }      // in case we need to use public/private keys for client authentication

        public string HostKeyFile { get; set; }
        [JsonEncrypt]

        public string HostKeyPassword { get; set; }

        public string ServerHostKeyAlgorithm { get; set; }

        /// <summary>
        /// Fingerprint could be md5 hex fingerprint or sha256 base64 fingerprint, algorithm with which it is supposed to be verified with has to be part of fingerprint string specifier ("md5::","sha256::")
        /// </summary>
        public string ServerHostKeyFingerprint { get; set; }

        public bool ServerHostKeyAutoAccept { get; set; }

        public string ServerHostKeyFingerprintToAccept { get; set; }

        #endregion

        #region Certificate settings for HTTPS 
        public bool HttpsTLS13 { get; set; }

        public bool HttpsTLS12 { get; set; } = true;

        public bool HttpsTLS11 { get; set; } = true;

        public bool HttpsTLS1 { get; set; } = true;

        public bool HttpsSSL3 { get; set; }

        public bool HttpsSSL2 { get; set; }
        #endregion

        /// <summary>
        /// This mode is for OneDrive and other Cloud where currently we support OAuth through a browser, but will still accept the old way 
        /// </summary>
        public bool ChooseBasicAuthAlways { get; set; }

		public bool IncludeSharedWithMe { get; set; } = true;

		public bool IncludeSharedDrives { get; set; } = true;

		// File name filtering is accomplished by setting the value.
		[JsonIgnore]
		public string FileSpec { get; set; }                            // File filtering, * = All [http, s3 and other HTTP related protocols]

        /// <summary>
        /// Change this token to register a change such that drivers know they need to reload settings.
        /// </summary>
        public string ChangeTokenForSettings { get; set; }

        #endregion

        /// <summary>
        /// Drive letter actually used, which may differ from the configured drive letter
        /// </summary>
        string _driveLetterUsed = null;
        /// <summary>
        /// Returns DriveLetter until a value is assigned; assigning null restores the fallback. Not
        /// serialized, so it resets on every load.
        /// </summary>
        [JsonIgnore]
        public string DriveLetterUsed
        {
            get
            {
                if (_driveLetterUsed != null)
                    return _driveLetterUsed;
                else
                    return DriveLetter;
            }

            set
            {
                _driveLetterUsed = value;
            }
        }

        #region Settings for OneDrive, GoogleDrive, DropBox from v8.2
        /// <summary>
        /// Initialize assigns the same values again, so a default changed here must also change
        /// there.
        /// </summary>
        public bool PromptForCredentialsWhenEmpty { get; set; } = true;

        public bool PromptForCredentialsAlways { get; set; }

        public int RetryFailedTransferCount { get; set; }

        public bool BypassProxyServer { get; set; }

        /// <summary>
        /// Created with the object so SetupCacheParams can use it without a null check after
        /// construction.
        /// </summary>
        public CacheParams CacheParams = new CacheParams();

        public bool RootFolderEnable { get; set; }

        public string RootFolder { get; set; }

        /// <summary>
        /// When root folder is set we may also set root folder's server id
        /// </summary>
        public string RootFolderServerId { get; set; }

        /// <summary>
        /// When this folder is empty root folder is used
        /// </summary>
        public string DefaultDirectory { get; set; }

        public QuotaDefaultUnit QuotaDefaultUnit { get; set; } = QuotaDefaultUnit.QuotaTB;

        /// <summary>
        /// With QuotaDefaultUnit QuotaTB this fallback is one QuotaTB unit.
        /// </summary>
        public int QuotaDefault { get; set; } = 1;      // Default quota on file systems that do not report one

        #region Settings for OneDrive Business
        /// <summary>
        /// In addition to the sites collections of an organization you can mount to access OneDrive for Business you can set the following
        /// </summary>
        public List<SubSiteInfo> SiteList { get; set; }

        public bool IncludeSubSites { get; set; }

        public string SharePointUrl { get; set; }

        #endregion

        #region Settings for GoogleDrive from v9.2

        public bool PersistSessionCookies { get; set; } = true;
        
        #endregion

        #region Settings for Google Storage

        /// <summary>
        /// V8.4
        /// Used for manual bucket selection for Google Storage
        /// </summary>
        public StorageLoginMode StorageAuthMode { get; set; }
        public string ProjectId { get; set; }
        public string LockOwner { get; set; }

        #endregion Settings for Google Storage

        #region Settings for OneDrive and OneDrive Business
        public bool GraphAuthV1 { get; set; }   // if false use "oauthv2" auth, otherwise use oauthv1
        public bool GraphGovCloud { get; set; }
        #endregion

        #region  Settings for Azure Blob
        public string AzureStorageAccountName { get; set; }

        public string AzureOAuthClientId { get; set; }

        public string AzureAdTenantId { get; set; }

        public bool AzureBlobGovCloud { get; set; }

        /// <summary>
        /// Stores a list of accounts user specified, so autocompletion can kick in next time
        /// </summary>
        public List<string> AzureStorageAccountList { get; set; }

        public List<string> AzureContainerList { get; set; }

        /// <summary>
        /// If true, it will disable auto-query of storage account mode and allow user to manage it themselves
        /// </summary>
        public bool AzureManualMode { get; set; }
        #endregion Settings for Azure Blob

        #region Settings for Box/Dropbox
        public string CacheFolder { get; set; }
        #endregion
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public SiteParams()
        {
            // Newtonsoft.Json runs this constructor before reading the JSON, so the values set by
            // Initialize act as defaults for keys missing from the file.
            Initialize();
        }

        /// <summary>
        /// Initialize our siteparams
        /// </summary>
        public void Initialize()
        {
            // Also callable later; it clears ServerUrl, UserName and PassWord to empty strings but
            // leaves SiteName, ConnectorName, DriveLetter and CacheParams as they are.
            ConnectionLimit = 4;            // Allow up to four simultanous transfers
            ConnectionTimeout = 60;         // 60 second timeout
            ServerUrl = string.Empty;       // Server name
            UserName = string.Empty;        // user id
            PassWord = string.Empty;        // password
            FlushCacheOnConnect = false;    // Cache flag
            BrowseDriveOnConnect = true;    // Open Mapped drive autoamtically
            PreservePermissions = false;     // preserve file security permissions
            CheckoutTimeout = 120;
            SetFileInformationEnable = true;    // enable setting of created/modified date

            #region Initialize FTP settings
            FtpSSLMode = FtpSSLMode.sslNone;        // straight FTP
            FtpPassive = true;                      // passive mode
            FtpUTF8Enable = true;                   // enable UTF8
            FtpMLSDEnable = true;                   // enable mlsd mode

            FtpShowFilesStartingWithPeriod = false;     // hide '.' files
            #endregion

            DevicelessConnection = false;               // must supply a drive letter by default
            DriveLetterGlobal = false;
            AllowUsersToMapDrive = false;

            UNCServerName = Utility.GetApplicationName();      // The name IPC server. caution: may change.
            UNCShareName = string.Empty;

            DriveReadOnly = false;

            EnableThumbnails = false;                   // Enable image thumbnails for read only cloud connectors (OneDrive/OneDriveBusiness/SharePoint Online)

            PromptForCredentialsWhenEmpty = true;       //  default to showing UI to prompt for username/password on OAuth connectors all the time
            PromptForCredentialsAlways = false;
            RetryFailedTransferCount = 1;
            BypassProxyServer = false;
            AutoCheckoutFileTypes = ".doc,.docx,.xls,.xlsx,.ppt,.pptx,.rtf,.docm,.xlsm,.pptm";  // By default these advanced file types are auto-marked
                                                                                               // as checked-out at the server

            PromptForCredentialsAlways = false;
            PromptForCredentialsWhenEmpty = true;
            PersistSessionCookies = true;

            #region Initialize Azure Blob 
            AzureStorageAccountName = string.Empty;
            AzureOAuthClientId = string.Empty;
            AzureAdTenantId = string.Empty;
            AzureBlobGovCloud = false;

            // Azure lists start empty rather than null, while BucketList and SiteList are not set
            // here and stay null until loaded or assigned.
            AzureStorageAccountList = new List<string>();

            AzureContainerList = new List<string>();

            AzureManualMode = false;
            #endregion

        }

        /// <summary>
        /// Return the name of the UNC share name, which, by default, is our sitename, but if shareName is set that's preferred
        /// </summary>
        /// <returns></returns>
        public string GetShareName()
        {
            // SiteName is the fallback; a null or empty UNCShareName is ignored. The result is
            // null when both are unset.
            string shareName = this.SiteName;

            if (!string.IsNullOrEmpty(UNCShareName))
            {
                shareName = UNCShareName;
            }

            return shareName;
        }


        /// <summary>
        /// After loading cleanup apply corrections to our parameters. This is used at startup
        /// to sanity check our settings.
        /// </summary>
        public void ValidateSettings()
        {
            // Call after loading, because SetupCacheParams rewrites cache values based on
            // ConnectorName and CustomizeCacheSettings.
            SetupCacheParams();
        }

        /// <summary>
        /// Returns a lock owner string to be used in lock operations
        /// </summary>
        /// <returns></returns>
        public string GetLockOwner()
        {
            // Tries LockOwner, then UserName, then the OS user name, then a fixed name, so the
            // result is never null or empty.
            string lockOwner = LockOwner;

            if (string.IsNullOrEmpty(lockOwner))
            {
                lockOwner = this.UserName;
            }

            if (string.IsNullOrEmpty(lockOwner))
            {
                lockOwner = Environment.UserName;
            }

            if (string.IsNullOrEmpty(lockOwner))
            {
                lockOwner = "WebDrive";
            }

            return lockOwner;
        }

        /// <summary>
        /// Given nature of the site apply corrections to our cache settings if they weren't customized by the user.
        /// </summary>
        public void SetupCacheParams()
        {
            // Runs before the customization check, so change lists stay off for unsupported
            // connectors even when the user customized cache settings.
            if (!ConnectorSupportsChangeList)
            {
                CacheParams.ServerChangeListEnable = false;
            }


            // These floors apply whether or not settings are customized. Example: a file interval
            // of 5 seconds becomes 10 seconds; 1 minute is 60 seconds and is kept.
            if (IsConnectorSharePointOnline)
            {
                #region Enforce throttling limits on file and directory cache validation rate
                if (CacheParams.File.ValidateIntervalInSeconds < 10)
                {
                    CacheParams.File.ValidateThrottleIntervalSeconds = 10;
                    CacheParams.File.ValidateThrottleIntervalUnit = ExpireTimeUnits.expireSeconds;
                }

                if (CacheParams.Directory.ValidateIntervalInSeconds < 30)
                {
                    // The value is stored with the seconds unit so ValidateIntervalInSeconds reads
                    // exactly 30.
                    CacheParams.Directory.ValidateThrottleIntervalSeconds = 30;
                    CacheParams.Directory.ValidateThrottleIntervalUnit = ExpireTimeUnits.expireSeconds;
                }
            }
                #endregion



            // With customized settings only bucket connectors change, and only when the directory
            // mode is still the enum default; other user values are kept.
            if (CacheParams.CustomizeCacheSettings == true)
            {
                #region From 8.4 when more fine grained control over cache validation/expiration was supported
                if (IsConnectorAmazonS3 || IsConnectorGoogleStorage || IsConnectorIBMStorage || IsConnectorAzureBlob)
                {
                    #region Default for bucket sites was check valid mode for directory
                    if (CacheParams.Directory.ValidateMode == default(ValidationMode))
                    {
                        CacheParams.Directory.ValidateMode = ValidationMode.Expiration;
                        CacheParams.Directory.ExpireTime = 2;
                        CacheParams.Directory.ExpireTimeUnit = ExpireTimeUnits.expireMinutes;
                    }
                }
                #endregion

                #endregion
            }
            else
            {
                #region From V9.1 cache directives are user activated or automatically activated so clean up meaningless settings
                // Without customization the loaded cache values are overwritten from the connector
                // type. Change-list connectors turn the list on and refresh only directories in
                // the background.
                if (ConnectorSupportsChangeList)
                {
                    CacheParams.ServerChangeListEnable = true;
                    CacheParams.File.UpdateStaleFilesInBackground = false;
                    CacheParams.Directory.UpdateStaleFilesInBackground = true;
                }
                else
                {
                    // Other connectors compare both files and directories, with a stored expire
                    // time of two minutes.
                    CacheParams.File.ValidateMode = ValidationMode.Compare;
                    CacheParams.File.ExpireTime = 2;
                    CacheParams.File.ExpireTimeUnit = ExpireTimeUnits.expireMinutes;
                    CacheParams.File.UpdateStaleFilesInBackground = false;

                    CacheParams.Directory.ValidateMode = ValidationMode.Compare;
                    CacheParams.Directory.ExpireTime = 2;
                    CacheParams.Directory.ExpireTimeUnit = ExpireTimeUnits.expireMinutes;
                    CacheParams.Directory.UpdateStaleFilesInBackground = true;

                    // Bucket connectors then switch directories to two-minute expiration,
                    // replacing the Compare mode set just above.
                    if (IsConnectorAmazonS3 || IsConnectorGoogleStorage || IsConnectorIBMStorage || IsConnectorAzureBlob)
                    {
                        CacheParams.File.ValidateMode = ValidationMode.Compare;
                        CacheParams.Directory.ValidateMode = ValidationMode.Expiration;
                        CacheParams.Directory.ExpireTime = 2;
                        CacheParams.Directory.ExpireTimeUnit = ExpireTimeUnits.expireMinutes;
                    }

                }
                #endregion
            }
        }
    }
}
