using nsoftware.IPWorksSSH;
using System;
using System.Collections.Generic;
using System.IO;

namespace WelvoNor.Connectors
{
    // Connector for interacting with Sftp servers
    public class ConnectorSftp : Connector
    {
        private const int AttrFlagAccessTime = 0x08;
        private const int AttrFlagCreationTime = 0x10;
        private const int AttrFlagModifiedTime = 0x20;
        /// <summary>
        /// Placed in SubErrorCode when the server host key is neither auto-accepted nor matched, so
        /// the caller can warn the user.
        /// </summary>
        private const uint HostKeyNotAcceptedErrorCode = 20018u;

        private Sftp client = null;
        /// <summary>
        /// Holds the last code reported through OnError. It is cleared only by ClearSftpError, so a
        /// stale value stays until the next reset.
        /// </summary>
        private int _sftpErrorCode = 0;

        private SftpSSHAuthModes _authMode;
        private Certificate _cert;
        /// <summary>
        /// Static, so the count is shared by every SFTP connector instance in the process.
        /// </summary>
        private static int _uploadCount = 0;
        private string rootDir = "/"; // remote root folder to use if connector is rooted in another folder

        /// <summary>
        /// Symlink names collected during a listing. They are resolved after ListDirectory returns
        /// instead of inside the listing callback.
        /// </summary>
        private List<string> SymLinks = new List<string>(); // remote file specs representing sym links


        #region initialization

        public ConnectorSftp(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
            : base(siteParameters, userParameters, logger, id)
        {
        }

        #endregion

        #region connection management

        // called once per mount instance of this connector. We do not have a connection yet.
        public override bool OnOneTimeInitialize()
        {
            bool result = base.OnOneTimeInitialize();
            SupportsTransferCallback = false;
            client = new Sftp();

            // set runtime key for component instance
            client.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";


            // configure the ipWorks events
            client.OnError += OnError;
            client.OnLog += Client_OnLog;
            client.Config(GetIpworksLoggingLevel(true));

            client.OnSSHServerAuthentication += OnSSHServerAuthentication;
            client.OnTransfer += Client_OnTransfer;
            client.OnConnectionStatus += Client_OnConnectionStatus;
            client.OnConnected += Client_OnConnected;
            client.OnDisconnected += Client_OnDisconnected;
            client.OnSSHStatus += Client_OnSSHStatus;
            client.OnDirList += Client_OnDirList;

            // setup user name and password
            client.SSHUser = siteParams.UserName;
            client.SSHPassword = siteParams.PassWord;

            // look for a valid formed URL
            string Url = !siteParams.ServerUrl.StartsWith("sftp:")
                            ? "sftp://" + siteParams.ServerUrl
                            : siteParams.ServerUrl;

            // fix for ipworks exceptions caused by paths with colons, such as in resolves paths
            if (Url.Contains("::"))
            {
                client.SSHHost = Url.Substring(Url.StartsWith("sftp://") ? "sftp://".Length : "sftp:".Length);
            }
            else
            {
                Uri urlFormed = new Uri(Url);
                client.SSHHost = urlFormed.Host;
                // Port is -1 only when neither the URL nor its scheme gives one, in which case the
                // component's default port is kept.
                if (urlFormed.Port != -1)
                {
                    client.SSHPort = urlFormed.Port;
                }
            }

            client.Overwrite = true;
            client.Timeout = siteParams.ConnectionTimeout;

            client.Config("ProtocolVersion=4");
            client.Config("TransferMode=0");
            client.Config("UseIPv6=2");
            client.Config("FiletimeFormat=yyyy-MM-ddTHH:mm:ss");

            // Reset here because this method runs again on connection reset, and a root folder
            // left over from before must not carry over.
            rootDir = "/";

            // handle user defined root folder
            if (siteParams.RootFolderEnable && !String.IsNullOrEmpty(siteParams.RootFolder))
            {
                rootDir = Utility.UnixStylePath(siteParams.RootFolder);
                Log.Info($"Rooting drive in folder '{rootDir}'");
            }

            // Applied after the root folder, so a default directory takes precedence over an
            // enabled root folder.
            if (!string.IsNullOrEmpty(siteParams.DefaultDirectory))
            {
                Log.Info($"Overriding home directory with user default directory of {siteParams.DefaultDirectory}");
                rootDir = siteParams.DefaultDirectory;
            }

            // handle keyboard interactive authentication logon request
            // some keyboard interactive server configurations send a null
            // prompt instead of a password prompt, so we assume the
            // password is being requested and respond with it
            client.OnSSHKeyboardInteractive += Client_OnSSHKeyboardInteractive;

            if (ProxyServer != null)
            {
                var firewall = new Firewall();
                firewall.AutoDetect = ProxyServer.AutoDetect;
                firewall.User = ProxyServer.User; // user that when authenticated is allowed through the firewall
                firewall.Password = ProxyServer.Password;
                firewall.Host = ProxyServer.Host; // the name of the SOCKS/TUNNLING server
                firewall.Port = ProxyServer.Port; // port on which the SOCKS/TUNNELING server is listening
                firewall.FirewallType = ProxyServer.FirewallType; // type of SOCKS/TUNNELING server being used
                client.Firewall = firewall;
            }

            // override port number if provided
            if (siteParams.ServerPortEnable)
            {
                int portToUse;
                if (Int32.TryParse(siteParams.ServerPortNumber, out portToUse))
                {
                    client.SSHPort = portToUse;
                }
                else
                {
                    throw new ArgumentException($"invalid server port '{siteParams.ServerPortNumber}'");
                }
            }

            if (IsMainConnection)
            {
                string message = client.Config("BuildInfo");
                Log.Info($"ipWorks: {message}");
                Log.Info($"Host: {client.SSHHost} Port: {client.SSHPort}");
            }

            return result;
        }

        private void Client_OnDisconnected(object sender, SftpDisconnectedEventArgs e)
        {
            Log.Info($"Disconnected: {e.StatusCode} - {e.Description}");
        }

        private void Client_OnConnected(object sender, SftpConnectedEventArgs e)
        {
            Log.Info($"Connected: {e.StatusCode} - {e.Description}");
        }

        private void Client_OnSSHKeyboardInteractive(object sender, SftpSSHKeyboardInteractiveEventArgs e)
        {
            Log.Info($"Keyboard interactive login Name: {e.Name} Instructions: {e.Instructions} Prompt: {e.Prompt}");
            // The password is sent whatever the prompt says, including an empty or null prompt.
            e.Response = this.siteParams.PassWord;
        }

        private void Client_OnLog(object sender, SftpLogEventArgs e)
        {
            LogIPWorks(e.LogLevel, e.LogType, e.Message);
        }

        private void Client_OnTransfer(object sender, SftpTransferEventArgs e)
        {
            // handled at data callback level
            transferEventArgs.PercentDone = -1;
            transferEventArgs.BytesTransferred = e.BytesTransferred;
            OnTransferHandler(transferEventArgs);
        }

        private void Client_OnSSHStatus(object sender, SftpSSHStatusEventArgs e)
        {
        }

        private void Client_OnConnectionStatus(object sender, SftpConnectionStatusEventArgs e)
        {
            Log.Info($"    connection event: {e.ConnectionEvent} Status: {e.StatusCode} - {e.Description}");
        }

        // Retrieve time from attributes. For some reason this doesn't work for some older SFTP servers, which
        // return less than valid dates, so we handle the exceptions by setting dates to dtDefault
        private DateTime GetTimeFromAttr(string attr, DateTime dtDefault)
        {
            DateTime dtReturn = dtDefault;
            try
            {
                dtReturn = Utility.ParseTimeISO8601(client.Config(attr), true);
                // Dates before 1980 are treated as invalid and replaced with the fallback, which
                // is the modified time.
                if (dtReturn.Year < 1980)
                {
                    dtReturn = dtDefault;
                }
            }
            catch (Exception ex)
            {
                dtReturn = dtDefault;
                Log.Error("GetTimeFromAttr '" + attr + "'", ex);
            }

            return dtReturn;
        }

        private void Client_OnDirList(object sender, SftpDirListEventArgs e)
        {
            if (Utility.FileIsDots(e.FileName))
            {
                return;
            }

            FileAttributes fileAttr = FileAttributes.None;
            // not all types returned in FileAttributes, we lose the Devices type here
            if (e.IsDir)
            {
                fileAttr |= FileAttributes.Directory;
            }

            dirListEventArgs.FileInfo.FileSpec = e.FileName;
            dirListEventArgs.FileInfo.FileAttributes = fileAttr;
            // we track last modified separately from dir entry
            dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.FileTime, true);

            dirListEventArgs.FileInfo.CreationTime = GetTimeFromAttr("AttrCreationTime", dirListEventArgs.FileInfo.LastModifiedTime);
            dirListEventArgs.FileInfo.LastAccessTime = GetTimeFromAttr("AttrAccessTime", dirListEventArgs.FileInfo.LastModifiedTime);
            dirListEventArgs.FileInfo.FileLength = e.FileSize;

            Log.Debug($"DIRENTRY: {e.FileName} Modified: {e.FileTime} Parsed: {dirListEventArgs.FileInfo.LastModifiedTime.ToLocalTime()} Creation: {dirListEventArgs.FileInfo.CreationTime.ToLocalTime()} Creation Raw: {client.Config("AttrCreationTime")} Raw: '{e.DirEntry}'");

            // The entry is filled in and logged first, but symlinks are held back here and
            // reported later by SymLinkResolve with their target's type and size.
            if (e.IsSymlink)
            {
                SymLinks.Add(e.FileName);
                return;
            }

            OnDirListHandler(dirListEventArgs);
        }

        // Handler for symbolic link resolution
        private void SymLinkResolve(string symLink)
        {
            // The name is combined with the listed folder, so RemoteFileInfo.FileSpec must still
            // point at that folder when links are resolved.
            string resolveFileSpec = Utility.Combine(RemoteFileInfo.FileSpec, symLink, true);
            string resolveFile = GetRemoteFile(resolveFileSpec);
            try
            {
                client.RemoteFile = resolveFile;
                client.RemotePath = string.Empty;
                SFTPFileAttributes attr = client.FileAttributes;

                // dirListEventArgs still holds the last listed entry, so length and attributes are
                // reset; fields that are not overwritten keep that entry's values.
                dirListEventArgs.FileInfo.FileLength = 0;
                FileAttributes dirEntryAttrs = FileAttributes.None;
                if (attr.IsDir)
                {
                    dirEntryAttrs |= FileAttributes.Directory;
                }
                else
                {
                    dirListEventArgs.FileInfo.FileLength = attr.Size;
                }

                dirListEventArgs.FileInfo.FileSpec = symLink;
                dirListEventArgs.FileInfo.FileAttributes = dirEntryAttrs;
                // A time is used if either its flag is set or the value is non-zero; otherwise the
                // earlier value is kept.
                if ((attr.Flags & AttrFlagModifiedTime) != 0 || attr.ModifiedTime != 0)
                {
                    dirListEventArgs.FileInfo.LastModifiedTime = Utility.UnixTimeToDateTime(attr.ModifiedTime);
                }

                if ((attr.Flags & AttrFlagCreationTime) != 0 || attr.CreationTime != 0)
                {
                    dirListEventArgs.FileInfo.CreationTime = Utility.UnixTimeToDateTime(attr.CreationTime);
                }
                OnDirListHandler(dirListEventArgs);

            }
            catch (Exception ex)
            {
                // A broken or inaccessible link is logged and dropped from the listing rather than
                // failing it.
                Log.Info("Unable to resolve symbolic link " + symLink + " Error: " + ex.Message);
            }
        }

        public override void OnCloneConnector(Connector cloneObject)
        {
            var cloneConnSftp = (ConnectorSftp)cloneObject;
            base.OnCloneConnector(cloneObject);

            // copy the auth modes set in the list attached to primary connector
            client.SSHAuthMode = _authMode = cloneConnSftp.client.SSHAuthMode;
            client.SSHCert = _cert = cloneConnSftp.client.SSHCert;

            // Marked valid because the settings came from a connection that already authenticated.
            ConnectionValid = true; // we got this connection from another
        }

        // Server-side authentication. The server key is accepted automatically only when the
        // site allows it, or when its fingerprint matches the one configured for the site.
        // Otherwise a host key error is raised so the user can be warned.
        void OnSSHServerAuthentication(object sender, SftpSSHServerAuthenticationEventArgs e)
        {
            Log.Info($"    Key Algorithm: {e.KeyAlgorithm} Fingerprint: {e.Fingerprint} Status: {e.Status}");

            // Auto-accept skips the fingerprint check entirely.
            if (siteParams.ServerHostKeyAutoAccept)
            {
                e.Accept = true;
                return;
            }

            // Fingerprints must match exactly as strings. An empty configured value never matches.
            if (!String.IsNullOrEmpty(siteParams.ServerHostKeyFingerprintToAccept) &&
                siteParams.ServerHostKeyFingerprintToAccept == e.Fingerprint)
            {
                e.Accept = true;
                return;
            }

            Log.Info($"Server hostkey fingerprint {e.Fingerprint} does not match ours '{siteParams.ServerHostKeyFingerprintToAccept}'");
            // Generate a connection error, with attributes to generate a warning to user
            ServerHostKeyInfo = new HostKeyInfo();
            ServerHostKeyInfo.Algorithm = e.KeyAlgorithm;
            ServerHostKeyInfo.Fingerprint = e.Fingerprint;
            // e.Accept is left unset, so acceptance falls to the component's default while the
            // host key details are recorded for the warning.
            SubErrorCode = HostKeyNotAcceptedErrorCode;
        }

        // handler for errors
        private void OnError(object Sender, SftpErrorEventArgs e)
        {
            Log.Info($"    Sftp Error: ({e.ErrorCode}) {e.Description} file: {e.RemoteFile}");

            // Cache the last error to look for directory already exits error when attempting create
            _sftpErrorCode = e.ErrorCode;
        }

        private void ClearSftpError()
        {
            _sftpErrorCode = 0;
        }

        private int GetSftpError()
        {
            return _sftpErrorCode;
        }

        // configure the connection
        public override void OnSetConfig( string command)
        {
            client.Config(command);
        }

        // connect to server
        public override bool OnConnect(bool initialConnect)
        {
            // The key is loaded only on the first connect. Later reconnects reuse _authMode and
            // _cert, which OnResetConnection restores.
            if (initialConnect && siteParams.HostKeyAuthenticate)
            {
                // set authentication mode for user supplied key support
                client.SSHAuthMode = _authMode = SftpSSHAuthModes.amPublicKey;

                // load the public key
                Log.Info($"Loading user supplied hostkey '{siteParams.HostKeyFile}'");
                try
                {
                    // A key file that cannot be loaded is reported through SetError and the
                    // connect fails without trying a logon.
                    client.SSHCert = _cert = new Certificate(CertStoreTypes.cstAutoDetect, siteParams.HostKeyFile,
                        siteParams.HostKeyPassword, "*");
                }
                catch (System.Exception ex)
                {
                    SetError($"Unable to load hostkey {siteParams.HostKeyFile} error={ex.Message}", null);
                    return false;
                }
            }

            if (!client.Connected)
            {
                Log.Info("Connecting to SFTP server");
                client.SSHLogon(client.SSHHost, client.SSHPort);
                Log.Info($"Successfully conneted to server.");
            }

            return true;
        }

        // called to reset the connection: we log off, reset the component and re-initialize it
        public override void OnResetConnection()
        {
            try
            {
                // A logoff failure is logged and ignored so the reset still goes ahead on a dead
                // connection.
                try
                {
                    Log.Info("Logging off sftp server");
                    client.SSHLogoff();
                }
                catch (Exception ex)
                {
                    Log.Info($"Exception logging off sftp server, error: {ex.Message}");
                }

                Log.Info("Resetting SFTP connection");
                // reset the objects
                client.Reset();
                // Reinitializing does not set auth mode or certificate, so the saved values are
                // restored right after.
                OnOneTimeInitialize();

                client.SSHAuthMode = _authMode;
                client.SSHCert = _cert;
            }
            catch (Exception ex)
            {
                Log.Info($"Exception resetting sftp connection, error: {ex.Message}");
            }
        }

        #endregion

        #region file commands

        // This connection method uses authentication error to validate connection
        // before each command
        public override bool OnBeforeIssueCommand()
        {
            bool issueResult = true;

            // Logs on again whenever the session has dropped. A logon failure throws rather than
            // returning false.
            if (!client.Connected)
            {
                issueResult = false;
                Log.Info("Logging onto SFTP server");
                client.SSHLogon(client.SSHHost, client.SSHPort);
                issueResult = true;
            }

            return issueResult;
        }

        public override bool OnDirectoryList()
        {
            bool success = false;

            // reset symlinks
            SymLinks.Clear();

            success = IssueCommand(nameof(OnDirectoryList), () =>
            {
                SetRemotePath();
                client.ListDirectory();
                return true;
            });

            // handle sym links here in new connection
            if (success && SymLinks.Count > 0)
            {
                Log.Info($"Resolving {SymLinks.Count} symbolic links in listing");
                foreach (var symLink in SymLinks)
                {
                    SymLinkResolve(symLink);
                }
                SymLinks.Clear();
            }
            return success;
        }

        public override bool OnFileDownload( DownloadDataCallback OnDownloadData)
        {
            return IssueCommand(nameof(OnFileDownload), () =>
            {
                // open the local file
                using (FileStream fsLocal = OpenFileStream(LocalFile))
                {
                    SetRemoteFile();
                    client.SetDownloadStream(fsLocal);
                    client.Download();
                    return true;
                }
            });
        }

        public override bool OnFileUpload( string localFileSpec)
        {
            bool uploadResult = IssueCommand(nameof(OnFileUpload), () =>
            {
                // open the local file
                using (FileStream fsLocal = OpenFileStream(localFileSpec))
                {
                    SetRemoteFile();
                    client.SetUploadStream(fsLocal);
                    client.Upload();
                    return true;
                }
            });

            if (uploadResult)
            {
                // Pushes the local timestamps held in RemoteFileInfo to the uploaded file, since a
                // plain upload leaves server times.
                FileSetInfo();
            }
            return uploadResult;

        }

        public override bool OnFileGetInfo()
        {
            return IssueCommand("FileGetInfo", () =>
            {
                SetRemoteFile();

                // get all the attrs in an object
                SFTPFileAttributes attr = client.FileAttributes;
                Log.Info($"OnFileGetInfo '{RemoteFileInfo.FileSpec}' Size: {attr.Size} Modified: {attr.ModifiedTime} Flags: {attr.Flags,0:X} BitsValid: {attr.AttributeBitsValid,0:X} Bits: {attr.AttributeBits,0:X}");

                RemoteFileInfo.FileLength = attr.Size;
                if ((attr.Flags & AttrFlagModifiedTime) != 0 || attr.ModifiedTime != 0)
                {
                    RemoteFileInfo.LastModifiedTime = Utility.UnixTimeToDateTime(attr.ModifiedTime);
                }

                if ((attr.Flags & AttrFlagCreationTime) != 0 || attr.CreationTime != 0)
                {
                    RemoteFileInfo.CreationTime = Utility.UnixTimeToDateTime(attr.CreationTime);
                }
                return true;
            });

        }

        public override bool OnFileSetInfo()
        {
            bool result = IssueCommand("FileSetInfo", () =>
            {
                // Read before SetRemoteFile so the wanted time is captured before any attribute
                // fetch.
                DateTime lastModified = RemoteFileInfo.LastModifiedTime;
                SetRemoteFile();
                SFTPFileAttributes attr = client.FileAttributes;

                // Might be better implemented in IPWorksClient but for now we need to
                // include the attributes flags to avoid exception on update
                attr.Flags = AttrFlagCreationTime |
                             AttrFlagModifiedTime |
                             AttrFlagAccessTime;

                attr.ModifiedTime = Utility.DateTimeToUnixTime(lastModified, true);
                attr.CreationTime = Utility.DateTimeToUnixTime(RemoteFileInfo.CreationTime, true);
                // The access time is set equal to the modified time; RemoteFileInfo.LastAccessTime
                // is not used.
                attr.AccessTime = attr.ModifiedTime;

                Log.Info($"Setting file information on '{RemoteFileInfo.FileSpec}' Modified: {RemoteFileInfo.LastModifiedTimeLocal} Created: {RemoteFileInfo.CreationTime.ToLocalTime()}");

                client.FileAttributes = attr;
                client.UpdateFileAttributes();
                return true;
            });
            // Runs even if the update failed, so RemoteFileInfo reflects what the server actually
            // holds.
            FileGetInfo();
            return result;
        }

        public override bool OnFileDelete()
        {
            return IssueCommand(nameof(OnFileDelete), () =>
            {
                if (RemoteFileInfo.IsDirectory)
                {
                    client.RemoveDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));
                }
                else
                {
                    client.DeleteFile(GetRemoteFile(RemoteFileInfo.FileSpec));
                }
                return true;
            });
        }

        private void SetRemoteFile()
        {
            // work around IPWorks exception issues with resolved links that contain a colon
            // due to the RemoteFile setter attempting to parse out a path from the file
            string resFile = GetRemoteFile(RemoteFileInfo.FileSpec);
            client.RemoteFile = resFile;
            client.RemotePath = string.Empty;
        }

        private void SetRemotePath()
        {
            client.RemotePath = GetRemoteFile(RemoteFileInfo.FileSpec);
            client.RemoteFile = string.Empty;
        }

        // prepend the connector root folder, if any
        private string GetRemoteFile(string remoteFileSpec)
        {
            // Every remote path is placed under rootDir, so "docs\a.txt" with root "/home/u"
            // becomes "/home/u/docs/a.txt".
            string remoteDir = Utility.UnixStylePath(remoteFileSpec);
            remoteDir = Utility.Combine(rootDir, remoteDir, true);
            return remoteDir;
        }

        public override bool OnFileRename()
        {
            return IssueCommand(nameof(OnFileRename), () =>
            {
                SetRemoteFile();
                client.RenameFile(GetRemoteFile(DestinationFileSpec));
                return true;
            });
        }


        public override bool OnDirectoryDelete()
        {
            return OnFileDelete();
        }

        public override bool OnDirectoryCreate()
        {
            return IssueCommand(nameof(OnDirectoryCreate), () =>
            {
                client.MakeDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));
                return true;
            });
        }

        public override bool OnGetQuota()
        {
            return IssueCommand(nameof(OnGetQuota), () =>
            {
                ClearSftpError();
                // Note this is one of the few times we are using the root path sftp command
                RemoteFileInfo.FileSpec = "/";
                SetRemotePath();
                client.Config("GetSpaceInfo");
                string totalSpaceReported = client.Config("TotalSpace");
                string freeSpaceReported = client.Config("FreeSpace");
                Log.Info($"totalSpaceReported='{totalSpaceReported}' freeSpaceReported='{freeSpaceReported}'");
                if (!Int64.TryParse(totalSpaceReported, out long cbTotalSpace))
                {
                    return false;
                }
                if (!Int64.TryParse(freeSpaceReported, out long cbFreeSpace))
                {
                    return false;
                }
                // A total and free of zero both, or a negative free value, means no quota, and
                // TotalSpace and FreeSpace are left unchanged.
                if ((cbTotalSpace == 0 && cbFreeSpace == 0) || cbFreeSpace < 0)
                {
                    Log.Info($"No quota reported by server");
                    return false;
                }
                TotalSpace = cbTotalSpace;
                FreeSpace = cbFreeSpace;
                return true;
            });
        }
    }
    #endregion
}
