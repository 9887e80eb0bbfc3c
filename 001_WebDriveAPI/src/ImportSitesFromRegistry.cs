using Microsoft.Win32;
using WelvoNor;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WebDrive.API
{
    //
    // class to handle importing old WebDrive's 10.5 and 10.6 registery format to new JSON layout
    //

    public class ImportSitesFromRegistry
    {
        // extern "C" LEGUTIL_API BSTR SRUTIL_DECRYPT( PBYTE pCipherText, int iCipherText);
        [DllImport("LegacyUtils.dll", EntryPoint = "SRUTIL_DECRYPT", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string SRUTIL_DECRYPT(byte[] pCipherText, int iCipherText);

        // extern "C" LEGUTIL_API DWORD SRUTIL_CERT_TO_PFX( LPTSTR sCertFolder, LPTSTR sCertName, LPTSTR sCertPwd, LPTSTR sPFXFile );    
        [DllImport("LegacyUtils.dll", EntryPoint = "SRUTIL_CERT_TO_PFX", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int SRUTIL_CERT_TO_PFX(string certFolder, string certName, string certPassWord, string pfxFile);

        //
        // main entry point to import all sites in registry
        //
        public void ImportAllSites(bool overwriteExistingSites)
        {
            // create the site params folder if needed
            Directory.CreateDirectory(Utility.GetSiteParamsFolder());
            using (RegistryKey connections = Registry.CurrentUser.OpenSubKey(Constants.RegEntry_WebDriveLocation + @"\Connections"))
            {
                if (connections != null)
                {
                    var subKeys = connections.GetSubKeyNames();
                    foreach (var key in subKeys)
                    {
                        ImportSite(key, overwriteExistingSites);
                    }
                }
            }
        }

        /// <summary>
        /// Binary values are decrypted through the native library; other kinds are returned as
        /// text. Any failure, including a missing value, yields an empty string.
        /// </summary>
        private string GetSafeEncrypted(RegistryKey key, string settingName)
        {
            string result = string.Empty;
            try
            {
                if (key.GetValueKind(settingName) == RegistryValueKind.Binary)
                {
                    byte[] encrypted = (byte[])key.GetValue(settingName);
                    result = SRUTIL_DECRYPT(encrypted, encrypted.Length);
                }
                else
                {
                    // A missing value reads as an empty string.
                    result = key.GetValue(settingName, string.Empty).ToString();
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        private string GetString(RegistryKey key, string settingName)
        {
            return key.GetValue(settingName, "").ToString();
        }
        private bool GetBool(RegistryKey key, string settingName)
        {
            // A missing value reads as "", which is not "0", so an absent setting counts as true.
            return key.GetValue(settingName, "").ToString() != "0";
        }
        private int GetInt(RegistryKey key, string settingName)
        {
            int intValue = 0;
            // Missing or non-numeric values give 0.
            if (int.TryParse(key.GetValue(settingName, "").ToString(), out intValue))
                return intValue;
            return 0;
        }

        /// <summary>
        /// Converts the named client certificate into a .pfx in the app data folder. Returns null
        /// when no name is stored or the native conversion returns nonzero.
        /// </summary>
        private string GetCertificateFile(RegistryKey key, string certificateFolder, string privateKeyPassWord)
        {
            string certName = GetString(key, "HttpCertName");
            if (string.IsNullOrEmpty(certName))
                return null;
            string pfxFile = Utility.Combine(Utility.GetAppDataFolder(), certName + ".pfx", false);
            var ret = SRUTIL_CERT_TO_PFX(certificateFolder, certName, privateKeyPassWord, pfxFile);
            if (ret == 0)
                return pfxFile;
            return null;
        }

        //SftpHostKeyName = "id_rsa"
        private string GetHostKeyFile(RegistryKey key, string hostKeyFolder)
        {
            // An empty name is returned as is; this differs from null, which means the key files
            // could not be read.
            string keyName = GetString(key, "SftpHostKeyName");
            if (string.IsNullOrEmpty(keyName))
                return keyName; // could be empty


            try
            {
                // we have to combine the keys from the registry into a pem version so that our scp library can work with it
                string pubFile = Utility.Combine(hostKeyFolder, keyName + ".pub", false);
                string privFile = Utility.Combine(hostKeyFolder, keyName, false);
                string pemFile = Utility.Combine(Utility.GetAppDataFolder(), keyName + ".pem", false);

                var pubKey = File.ReadAllText(pubFile);
                var privKey = File.ReadAllText(privFile);
                // The output is the public key, a newline, then the private key, written as
                // keyName.pem. An existing .pem with the same name is overwritten.
                var combinedKeys = pubKey + "\n" + privKey;
                File.WriteAllText(pemFile, combinedKeys);
                return pemFile;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Converts one registry connection into a site params file. Returns without writing when
        /// the file exists and overwrite is off, when the key is missing, when the entry is a
        /// folder, or when the server type is unsupported.
        /// </summary>
        public void ImportSite(string siteName, bool overwriteExistingSites)
        {
            // see if our file already exists and if we should avoid overwrite
            var fileSpec = Utility.GetSiteParamsFileSpec(siteName);
            if (File.Exists(fileSpec) && !overwriteExistingSites)
            {
                return;
            }

            string hostKeyFolder;
            string certificateFolder;
            using (RegistryKey connectionsPath = Registry.CurrentUser.OpenSubKey(Constants.RegEntry_WebDriveLocation))
            {
                hostKeyFolder = GetString(connectionsPath, "SSHHostKeyFolder");
                certificateFolder = GetString(connectionsPath, "SSLCertStoreFolder");
            }

            using (RegistryKey siteKey = Registry.CurrentUser.OpenSubKey(Constants.RegEntry_WebDriveLocation + @"\Connections\" + siteName))
            {
                if (siteKey == null)
                    return; // something went wrong

                if (GetString(siteKey, "IsFolder") == "1")
                    return; // skip folders since JSON implies folder hierarchy

                string guid = Utility.GuidCreate();

                // we deviate from normal convention slightly by having a writing a new site configuration
                // minus any reference to senstive.json file.  Newer versions of WebDrive use that file
                // to store per-site connection level credentials.
                // Since that mechansism didn't even exist prior to version 10.7, we want to make a new connection
                // at first start.

                SiteParams siteObject = new SiteParams();
                // Registry server type codes map to connector names. Codes 14 and 17 both map to
                // SharePointOnline, and any other code skips the site.
                int serverType = GetInt(siteKey, "ServerType");
                if (serverType == 1)
                    siteObject.ConnectorName = "WebDAV";
                else if (serverType == 0)
                    siteObject.ConnectorName = "FTP";
                else if (serverType == 4)
                    siteObject.ConnectorName = "SFTP";
                else if (serverType == 6)
                    siteObject.ConnectorName = "AmazonS3";
                else if (serverType == 8)
                    siteObject.ConnectorName = "GoogleDrive";
                else if (serverType == 9)
                    siteObject.ConnectorName = "Dropbox";
                else if (serverType == 10)
                    siteObject.ConnectorName = "OneDrive";
                else if (serverType == 11)
                    siteObject.ConnectorName = "OneDriveBusiness";
                else if ((serverType == 17) ||
                        (serverType == 14))
                    siteObject.ConnectorName = "SharePointOnline";
                else
                    return;   // can't process this type

                siteObject.Guid = guid;
                siteObject.SiteName = siteName;
                siteObject.UserName = GetString(siteKey, "UserName");
                siteObject.PassWord = GetSafeEncrypted(siteKey, "PassWord");
                siteObject.ServerUrl = GetString(siteKey, "Url");
                siteObject.ServerPortNumber = GetString(siteKey, "Port");
                // Port "0" means the default port is used, so no explicit port is set. A missing
                // Port reads as "", which is not "0", so the port is enabled.
                siteObject.ServerPortEnable = siteObject.ServerPortNumber != "0";  // default port 0
                // The S3 access and secret keys reuse the user name and password stored in the
                // registry.
                siteObject.AccessKey = siteObject.UserName;
                siteObject.SecretKey = siteObject.PassWord;
                siteObject.PreservePermissions = GetBool(siteKey, "HttpS3PreserveACL");
                siteObject.BucketName = GetString(siteKey, "HttpS3Bucket");
                siteObject.Region = GetString(siteKey, "HttpS3BucketRegion");
                if (siteObject.IsConnectorAmazonS3)
                {
                    // The default S3 endpoint is cleared, leaving an empty URL; the exact,
                    // case-sensitive string must match.
                    if (string.Compare(siteObject.ServerUrl, "https://s3.amazonaws.com") == 0)
                        siteObject.ServerUrl = string.Empty;
                }
                if (!siteObject.IsConnectorGraph)
                {
                    // graph items all use a different token mechanism
                    siteObject.RefreshToken = GetSafeEncrypted(siteKey, "AuthRefreshToken");
                }
                siteObject.BypassProxyServer = GetBool(siteKey, "BypassProxy");
                siteObject.ConnectionTimeout = GetInt(siteKey, "CommandTimeout");
                siteObject.ConnectAtLogin = GetBool(siteKey, "ConnectAtLogin");
                siteObject.DevicelessConnection = GetBool(siteKey, "DevicelessConnection");
                siteObject.DriveLetter = GetString(siteKey, "DriveName");
                if (siteObject.IsConnectorDropbox)
                    siteObject.AccessToken = GetSafeEncrypted(siteKey, "DropboxAccessToken");

                // honor the HttpEncryptMethod from registry
                if (GetInt(siteKey, "HttpEncryptMethod") != 0)
                {
                    // be sure and include https:// since there is a new Utility connection test module that rejects anything without protocol.
                    // even though the connector still defaults to the 'http' check since its not required.
                    if (!string.IsNullOrEmpty(siteObject.ServerUrl) && !siteObject.ServerUrl.StartsWith("https://"))
                        siteObject.ServerUrl = "https://" + (siteObject.ServerUrl.StartsWith("http://") ? siteObject.ServerUrl.Substring(7) : siteObject.ServerUrl);
                }
                else
                {
                    // only prepend http:// to webdav sites, its not used for FTP & others
                    if (siteObject.ConnectorName == "WebDAV" &&
                        (!siteObject.ServerUrl.StartsWith("http://") && !siteObject.ServerUrl.StartsWith("https://")))
                        siteObject.ServerUrl = "http://" + siteObject.ServerUrl;
                }
                if (siteObject.IsConnectorWebDAV && siteObject.ServerPortEnable)
                {
                   // we need to check if port is embedded in URL already, otherwise add it.
                    int chkIdx = siteObject.ServerUrl.IndexOf("://");
                    // The search starts after "://" so the scheme's own colon is not mistaken for
                    // a port.
                    if (chkIdx > 0)
                        chkIdx = siteObject.ServerUrl.IndexOf(':', chkIdx+1);
                    else
                        chkIdx = siteObject.ServerUrl.IndexOf(':');
                    // does our url already have the port with a colon in it?
                    if (!(chkIdx > 0))
                    {
                        int schemeIdx = siteObject.ServerUrl.IndexOf("://");
                        int pathIdx = siteObject.ServerUrl.IndexOf('/', schemeIdx > 0 ? schemeIdx + 3 : 0);
                        if (pathIdx < 0)
                            siteObject.ServerUrl = siteObject.ServerUrl + ":" + siteObject.ServerPortNumber.ToString();
                        else
                            siteObject.ServerUrl = siteObject.ServerUrl.Insert(pathIdx, ":" + siteObject.ServerPortNumber.ToString());
                    }
                }
                
                // client-side certificate logic here
                siteObject.CertificatePassword = GetSafeEncrypted(siteKey, "HttpCertPassWord");
                // Must run after CertificatePassword is set, because the password is needed to
                // build the pfx.
                siteObject.CertificateFile = GetCertificateFile(siteKey, certificateFolder, siteObject.CertificatePassword);
                // Certificates are enabled only when the setting is on and the pfx was actually
                // produced.
                siteObject.CertificateEnable = GetBool(siteKey, "HttpCertEnable") && !string.IsNullOrEmpty(siteObject.CertificateFile);

                siteObject.HostKeyFile = GetHostKeyFile(siteKey, hostKeyFolder);
                // Host key authentication is on only when a .pem was written.
                siteObject.HostKeyAuthenticate = !string.IsNullOrEmpty(siteObject.HostKeyFile);
                siteObject.HostKeyPassword = GetSafeEncrypted(siteKey, "SftpHostKeyPassWord");

                var rootFolder = GetString(siteKey, "RootDirectory");
                // FTP and SFTP treat the stored root as the starting directory; other connectors
                // use it as the root folder.
                if ( (siteObject.IsConnectorFTP || siteObject.IsConnectorSFTP) )
                    siteObject.DefaultDirectory = rootFolder;
                else
                    siteObject.RootFolder = rootFolder;

                siteObject.PromptForCredentialsAlways = GetBool(siteKey, "PromptForLogin");
                siteObject.PromptForCredentialsWhenEmpty = GetBool(siteKey, "PromptForNoCred");
                siteObject.RetryFailedTransferCount = GetInt(siteKey, "TransferRetryCount");

                siteObject.AutoCheckoutEnabled = GetBool(siteKey, "HttpDAVLockEnable");
                siteObject.CheckoutOwner = GetString(siteKey, "HttpDAVLockOwner");
                siteObject.CheckoutTimeout = GetInt(siteKey, "HttpDAVLockTimeout");
                siteObject.AutoCheckoutFileTypes = GetString(siteKey, "HttpDAVLockList");

                // blind copies of ftp old settings
                siteObject.FtpPassive = GetBool(siteKey, "FtpPassive");
                siteObject.FtpInitialCommands = GetString(siteKey, "FtpInitialCommand");
                siteObject.FtpUTF8Enable = GetBool(siteKey, "FileEncodeUTF8");
                siteObject.FtpAccount = GetString(siteKey, "FtpAccount");

                //we are translating the old encrypt method into our new enum style mode
                FtpSSLMode encryptMethod = FtpSSLMode.None;
                // Odd codes from 1 to 7 map to explicit TLS and even codes from 2 to 8 map to
                // implicit TLS; any other value means no TLS.
                switch (GetInt(siteKey, "FtpEncryptMethod"))
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                        encryptMethod = FtpSSLMode.ExplicitTls;
                        break;
                    case 2:
                    case 4:
                    case 6:
                    case 8:
                        encryptMethod = FtpSSLMode.ImplicitTls;
                        break;
                }
                siteObject.FtpSSLMode = encryptMethod;
                Utility.SaveSiteParams(siteObject, fileSpec);
            }
        }
    }
}
