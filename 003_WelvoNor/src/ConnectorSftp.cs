/*
 * Provides a connector that carries out remote file operations over SFTP. OnOneTimeInitialize
 * creates the client, wires its events and works out host, port, private key and root directory
 * from the site parameters. OnConnect then connects and logs in with either the key or the
 * password. Each file operation maps its remote spec through GetRemoteFile onto rootDir and runs
 * inside IssueCommand. Listings, progress updates, host key checks and keyboard-interactive
 * prompts arrive through client events; listing entries reuse the shared dirListEventArgs, and
 * symlinks are queued in SymLinks and resolved once the listing has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Rebex.Net;
using ZalneTec.Utils;

namespace WelvoNor
{
    namespace Connectors
    {
        public class ConnectorSftp : Connector
        {
            /// <summary>
            /// Created in OnOneTimeInitialize, which must run before any other member, because
            /// every operation below calls this client.
            /// </summary>
            Rebex.Net.Sftp sftp;

            /// <summary>
            /// Loaded only when HostKeyAuthenticate is set, and then used for every key login in
            /// OnConnect; OnCloneConnector takes it from the connector it copies.
            /// </summary>
            protected Rebex.Net.SshPrivateKey privateKey;
            private string hostName;

            /// <summary>
            /// Starts as the standard SSH port. A port in the URL replaces it, and an enabled
            /// explicit port setting replaces that, so the explicit setting wins.
            /// </summary>
            private int hostPort = 22;
            /// <summary>
            /// Base directory that GetRemoteFile puts in front of every remote path.
            /// </summary>
            private string rootDir = "/";
            private int _sftpErrorCode;
            /// <summary>
            /// Names of link entries gathered during one listing. OnDirectoryList clears it before
            /// the listing and again after resolving the links.
            /// </summary>
            private List<string> SymLinks = new List<string>();
            private string RemoteFileSpec;
            private static int _uploadCount = 0;


            /// <summary>
            /// Only forwards to the base constructor; all client setup waits for
            /// OnOneTimeInitialize.
            /// </summary>
            public ConnectorSftp(SiteParams siteParameters,
                UserParams userParameters,
                Logger logger,
                string id) : base(siteParameters, userParameters, logger, id)
            {
            }

            public override bool OnOneTimeInitialize()
            {
                base.OnOneTimeInitialize();

                SupportsTransferCallback = false;

                sftp = new Sftp();
                sftp.LogWriter = new GarratroRebexLogWriter(Log, userParams.LoggingLevel);
                // ConnectionTimeout is taken as seconds and multiplied up, so a setting of 30
                // gives 30000.
                sftp.Timeout = siteParams.ConnectionTimeout * 1000;
                sftp.Settings.UseLargeBuffers = true;
                // The handlers are attached once here. GetItems, host key verification, transfers
                // and keyboard-interactive logins then call the private methods below.
                sftp.ListItemReceived += new EventHandler<Rebex.Net.SftpListItemReceivedEventArgs>(Sftp_ListItemReceived);
                sftp.FingerprintCheck += new EventHandler<Rebex.Net.SshFingerprintEventArgs>(Sftp_FingerprintCheck);
                sftp.TransferProgressChanged += new EventHandler<Rebex.Net.SftpTransferProgressChangedEventArgs>(Sftp_TransferProgressChanged);
                sftp.AuthenticationRequest += new EventHandler<Rebex.Net.SshAuthenticationRequestEventArgs>(Sftp_AuthenticationRequest);
                sftp.Encoding = System.Text.Encoding.UTF8;

                string serverUrl = siteParams.ServerUrl.StartsWith("sftp:")
                                   ? siteParams.ServerUrl
                                   : "sftp://" + siteParams.ServerUrl;

                // Keep VMS "host::device:[dir]" form intact and don't mangle with Uri
                if (serverUrl.Contains("::"))
                {
                    hostName = serverUrl.Substring(serverUrl.StartsWith("sftp://") ? "sftp://".Length : "sftp:".Length);
                }
                else
                {
                    Uri ServerUri = new Uri(serverUrl);
                    hostName = ServerUri.Host;
                    // Uri returns -1 when the URL names no port for a scheme it has no default
                    // for, so the port stays at 22.
                    if (ServerUri.Port != -1)
                    {
                        hostPort = ServerUri.Port;
                    }
                }

                // An enabled port setting that is not a whole number throws here, so
                // initialization fails instead of connecting to the wrong port.
                if (siteParams.ServerPortEnable)
                {
                    int port;
                    if (int.TryParse(siteParams.ServerPortNumber, out port))
                    {
                        hostPort = port;
                    }
                    else
                    {
                        throw new ArgumentException("invalid server port '" + siteParams.ServerPortNumber + "'");
                    }
                }

                if (siteParams.HostKeyAuthenticate)
                {
                    Log.Info("Using hostkey authentication");
                    // The key is loaded once at initialization and reused on each reconnect.
                    privateKey = new SshPrivateKey(siteParams.HostKeyFile, siteParams.HostKeyPassword);
                    Log.Info("Private keyloaded");
                }

                // The root folder is applied first and DefaultDirectory second, so
                // DefaultDirectory wins when both are set. It is used as given, without
                // UnixStylePath.
                rootDir = "/";
                if (siteParams.RootFolderEnable && (!string.IsNullOrEmpty(siteParams.RootFolder)))
                {
                    rootDir = Utility.UnixStylePath(siteParams.RootFolder);
                    Log.Info("Rooting drive in folder '" + rootDir + "'");
                }

                if (!string.IsNullOrEmpty(siteParams.DefaultDirectory))
                {
                    Log.Info("Overriding home directory with user default directory of " + siteParams.DefaultDirectory);
                    rootDir = siteParams.DefaultDirectory;
                }

                if (ProxyServer != null)
                {
                    sftp.Proxy = ProxyRebex;
                }

                return true;
            }

            private void Sftp_AuthenticationRequest(object sender, SshAuthenticationRequestEventArgs e)
            {
                // This does not get called if we are using explicit authentication, so it is 
                // implemented only for auto login mode
                Log.Info("Keyboard interactive login Name: " + e.Name + " Instructions: " + e.Instructions);
                // Every prompt gets the site password, whatever the prompt asks for.
                foreach (SshAuthenticationRequestItem item in e.Items)
                {
                    Log.Info("Prompt: " + item.Prompt + ", responding with password.");
                    item.Response = siteParams.PassWord;
                }
            }

            private void Sftp_TransferProgressChanged(object sender, SftpTransferProgressChangedEventArgs e)
            {
                // Only download and upload actions are forwarded. The shared transferEventArgs is
                // refilled each time, and the percentage is cut to an int, so 99.7 becomes 99.
                if (e.Action == Rebex.IO.TransferAction.Downloading ||
                    e.Action == Rebex.IO.TransferAction.Uploading)
                {
                    transferEventArgs.PercentDone = (int)e.CurrentFileProgressPercentage;
                    transferEventArgs.BytesTransferred = e.CurrentFileBytesTransferred;

                    OnTransferHandler(transferEventArgs);
                }
            }

            private void Sftp_FingerprintCheck(object sender, SshFingerprintEventArgs e)
            {
                Log.Info($"Server Hostkey Algorithm: {e.ServerKey.KeyAlgorithm} Fingerprint: {e.Fingerprint}");

                // Acceptance is checked in order: first auto-accept, then an exact string match
                // with the stored fingerprint.
                if (siteParams.ServerHostKeyAutoAccept)
                {
                    Log.Info("Auto accepting server hostkey fingerprint");
                    e.Accept = true;
                    return;
                }

                // An empty stored fingerprint never matches, so without auto-accept it always ends
                // in rejection.
                if ((!string.IsNullOrEmpty(siteParams.ServerHostKeyFingerprintToAccept)) &&
                     (siteParams.ServerHostKeyFingerprintToAccept == e.Fingerprint.ToString()))
                {
                    Log.Info("Server hostkey fingerprint matches accepted fingerprint");
                    e.Accept = true;
                    return;
                }

                // Expected and actual fingerprints don't match, close session.
                // The exception will be propagated back to the caller, which we use to signal need for user interaction
                // to accept the server hostkey fingerprint.
                Log.Info($"Server hostkey fingerprint {e.Fingerprint} does not match ours '{siteParams.ServerHostKeyFingerprintToAccept}'");

                // Before rejecting, the server's algorithm and fingerprint are kept in
                // ServerHostKeyInfo together with SubErrorCode. The caller can then show them to
                // the user and store an accepted fingerprint.
                ServerHostKeyInfo = new HostKeyInfo();
                ServerHostKeyInfo.Algorithm = e.ServerKey.KeyAlgorithm.ToString();
                ServerHostKeyInfo.Fingerprint = e.Fingerprint.ToString();
                SubErrorCode = 20018u;
                e.Accept = false;
            }



            /// <summary>
            /// Runs once for each entry while GetItems in OnDirectoryList is running. It fills the
            /// one shared dirListEventArgs, so OnDirListHandler has to use the values before the
            /// next entry overwrites them.
            /// </summary>
            private void Sftp_ListItemReceived(object sender, SftpListItemReceivedEventArgs e)
            {
                if (Utility.FileIsDots(e.Item.Name))
                {
                    return;
                }

                FileAttributes fa = FileAttributes.None;

                if (e.Item.IsDirectory)
                {
                    fa |= FileAttributes.Directory;
                }

                // Timestamps the server leaves out are set to the time of the listing.
                DateTime dt = DateTime.Now;

                dirListEventArgs.FileInfo.FileSpec = e.Item.Name;
                dirListEventArgs.FileInfo.FileAttributes = fa;
                dirListEventArgs.FileInfo.LastModifiedTime = e.Item.LastWriteTime ?? dt;
                dirListEventArgs.FileInfo.CreationTime = e.Item.CreationTime ?? dt;
                dirListEventArgs.FileInfo.LastAccessTime = e.Item.LastAccessTime ?? dt;
                dirListEventArgs.FileInfo.FileLength = e.Item.Length;

                Log.Debug($"DIRENTRY: {e.Item.Name} Modified: {e.Item.LastWriteTime} Parsed: {dirListEventArgs.FileInfo.LastModifiedTime.ToLocalTime()} Creation: {dirListEventArgs.FileInfo.CreationTime.ToLocalTime()} Raw: '{e.RawLine}'");

                // Link entries are not reported here. SymLinkResolve later replaces their
                // attributes and length with those of the link target.
                if (e.Item.IsLink)
                {
                    // We need to resolve the symlinks separately with a GetInfo call, so we accumulate them and process them later
                    SymLinks.Add(e.Item.Name);
                }
                else
                {
                    OnDirListHandler(dirListEventArgs);
                }
            }

            /// <summary>
            /// Builds the link path relative to the directory being listed, fetches the target's
            /// details with GetInfo and reports them under the link's own name. If the lookup
            /// throws, the entry is left out of the listing.
            /// </summary>
            private void SymLinkResolve(string symLink)
            {
                string symLinkFileSpec = Utility.Combine(RemoteFileInfo.FileSpec, symLink);
                string symLinkRemoteFile = GetRemoteFile(symLinkFileSpec);

                try
                {
                    // Get info on symlink to find file attributes and lengths.  File attributes are apparently bogus for regular listings
                    SftpItem symLinkInfo = sftp.GetInfo(symLinkRemoteFile);

                    // Reset because the shared args still hold the previous entry's length. A link
                    // to a directory is reported with length 0.
                    dirListEventArgs.FileInfo.FileLength = 0;
                    FileAttributes fa = FileAttributes.None;
                    if (symLinkInfo.IsDirectory)
                    {
                        fa |= FileAttributes.Directory;
                    }
                    else
                    {
                        dirListEventArgs.FileInfo.FileLength = symLinkInfo.Length;
                    }
                    dirListEventArgs.FileInfo.FileSpec = symLink;
                    dirListEventArgs.FileInfo.FileAttributes = fa;
                    dirListEventArgs.FileInfo.LastModifiedTime = symLinkInfo.LastWriteTime ?? DateTime.Now;
                    dirListEventArgs.FileInfo.CreationTime = symLinkInfo.CreationTime ?? DateTime.Now;
                    dirListEventArgs.FileInfo.LastAccessTime = symLinkInfo.LastAccessTime ?? DateTime.Now;

                    OnDirListHandler(dirListEventArgs);
                }
                catch (Exception e)
                {
                    Log.Info("Unable to resolve symbolic link " + symLink + " Error: " + e.Message);
                    // The directory entry will be ignored, because we don't have all the info we need to construct it
                    return;
                }
            }

            public override void OnCloneConnector(Connector cloneObject)
            {
                // The cast throws if the other connector is not an SFTP connector. After the base
                // copy, this connector takes over the other one's loaded key.
                ConnectorSftp c = (ConnectorSftp)cloneObject;

                base.OnCloneConnector(cloneObject);
                privateKey = c.privateKey;

                ConnectionValid = true;
            }

            private void ClearSftpError()
            {
                _sftpErrorCode = 0;
            }

            private int GetSftpError()
            {
                return _sftpErrorCode;
            }


            /// <summary>
            /// Connects and logs in only when the client is not already connected, so repeated
            /// calls do nothing. Failures come out as exceptions from Connect or Login, not as a
            /// false result.
            /// </summary>
            public override bool OnConnect(bool initialConnect)
            {
                bool retVal = true;

                if (!sftp.IsConnected)
                {
                    Log.Info("Connecting to SFTP server with Rebex");

                    sftp.Connect(hostName, hostPort);
                    Log.Info("Successfully conneted to server.");

                    Log.Info("Authenticating to SFTP server");

                    if (siteParams.HostKeyAuthenticate)
                    {
                        sftp.Login(siteParams.UserName, privateKey);
                    }
                    else
                    {
                        sftp.Login(siteParams.UserName, siteParams.PassWord);
                    }
                }

                return retVal;
            }

            public override void OnResetConnection()
            {
                // A failed logoff is only logged, so the reconnect is still tried. Exceptions from
                // the reconnect are logged and not rethrown.
                try
                {
                    try
                    {
                        Log.Info("Logging off sftp server");
                        sftp.Disconnect();
                    }
                    catch (Exception e)
                    {
                        Log.Info("Exception logging off sftp server, error: " + e.Message);
                    }

                    Log.Info("Logging into SFTP Server");

                    if (OnConnect(false))
                    {
                        Log.Info("Successfully reset SFTP connection");
                    }
                    else
                    {
                        Log.Info("Failed to reset SFTP connection");
                    }

                }
                catch (Exception e)
                {
                    Log.Info("Exception resetting sftp connection, error: " + e.Message);
                }
            }

            public override bool OnBeforeIssueCommand()
            {
                return true;
            }

            public override bool OnDirectoryList()
            {
                bool retVal = false;

                // Cleared first so that links from an earlier listing are not resolved again.
                SymLinks.Clear();

                retVal = IssueCommand("OnDirectoryList", () =>
                {
                    string remoteDir = GetRemoteFile(RemoteFileInfo.FileSpec);
                    if (!remoteDir.EndsWith("/"))
                    {
                        remoteDir += "/";
                    }
                    remoteDir += "*";

                    // Entries are delivered through Sftp_ListItemReceived while this call runs.
                    sftp.GetItems(remoteDir, Rebex.IO.TraversalMode.MatchFilesShallow);

                    return true;
                });

                // Links are resolved only after a successful listing, outside IssueCommand, one
                // GetInfo call per link.
                if (retVal && SymLinks.Count > 0)
                {
                    Log.Info($"Resolving {SymLinks.Count} symbolic links in listing");
                    foreach (string symLink in SymLinks)
                    {
                        SymLinkResolve(symLink);
                    }
                    SymLinks.Clear();
                }

                return retVal;
            }

            public override bool OnFileDownload(Connector.DownloadDataCallback OnDownloadData)
            {
                return IssueCommand("OnFileDownload", () =>
                {
                    // The download is written straight into the stream for LocalFile, which is
                    // disposed when the transfer ends or throws.
                    using (FileStream fileStream = OpenFileStream(LocalFile))
                    {
                        sftp.GetFile(GetRemoteFile(RemoteFileInfo.FileSpec), fileStream);
                        return true;
                    }
                });
            }

            public override bool OnFileUpload(string localFileSpec)
            {
                bool retVal;

                retVal = IssueCommand("OnFileUpload", () =>
                {
                    using (FileStream fileStream = OpenFileStream(localFileSpec))
                    {
                        sftp.PutFile(fileStream, GetRemoteFile(RemoteFileInfo.FileSpec));

                        return true;
                    }
                });

                // After a successful upload, the modification time in RemoteFileInfo is applied to
                // the server copy.
                if (retVal)
                {
                    FileSetInfo();
                }

                return retVal;
            }

            public override bool OnFileGetInfo()
            {
                return IssueCommand("FileGetInfo", () =>
                {
                    // Takes two round trips, one for the timestamp and one for the length, and
                    // both write into RemoteFileInfo.
                    DateTime dateTime = sftp.GetFileDateTime(GetRemoteFile(RemoteFileInfo.FileSpec));

                    Log.Info($"OnFileGetInfo '{RemoteFileInfo.FileSpec}' Modified: {dateTime}");
                    RemoteFileInfo.LastModifiedTime = dateTime;
                    RemoteFileInfo.FileLength = sftp.GetInfo(GetRemoteFile(RemoteFileInfo.FileSpec)).Length;
                    return true;
                });
            }

            public override bool OnFileSetInfo() 
            {
                bool retVal = IssueCommand("FileSetInfo", () =>
                {
                    DateTime dateTime = RemoteFileInfo.LastModifiedTime;

                    sftp.SetFileDateTime(GetRemoteFile(RemoteFileInfo.FileSpec), dateTime);

                    Log.Info($"Setting file information on '{RemoteFileInfo.FileSpec}' Modified: {RemoteFileInfo.LastModifiedTimeLocal} Created: {RemoteFileInfo.CreationTime.ToLocalTime()}");

                    return true;
                });

                //
                // Reread the file information afterwards to see whether or not
                // the server preserved the timestamp.
                //
                FileGetInfo();

                return retVal;
            }

            public override bool OnFileDelete()
            {
                return IssueCommand("OnFileDelete", () =>
                {
                    // OnDirectoryDelete calls this method too, so the IsDirectory flag decides
                    // which removal is used.
                    if (RemoteFileInfo.IsDirectory)
                    {
                        sftp.RemoveDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));
                    }
                    else
                    {
                        sftp.DeleteFile(GetRemoteFile(RemoteFileInfo.FileSpec));
                    }

                    return true;
                });
            }

            /// <summary>
            /// Every remote operation goes through here: the spec is converted to Unix style and
            /// then joined under rootDir.
            /// </summary>
            string GetRemoteFile(string remoteFileSpec)
            {
                string remoteFile = Utility.UnixStylePath(remoteFileSpec);

                remoteFile = Utility.Combine(rootDir, remoteFile);

                return remoteFile;
            }

            public override bool OnFileRename()
            {
                return IssueCommand("OnFileRename", () =>
                {
                    // Both source and destination are mapped under rootDir, so a rename cannot
                    // move a file outside it.
                    sftp.Rename(GetRemoteFile(RemoteFileInfo.FileSpec), GetRemoteFile(DestinationFileSpec));
                    return true;
                });
            }

            public override bool OnDirectoryDelete()
            {
                return OnFileDelete();
            }

            public override bool OnDirectoryCreate()
            {
                return IssueCommand("OnDirectoryCreate", () =>
                {
                    sftp.CreateDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));
                    return true;
                });
            }
            
            public override bool OnGetQuota()
            {
                return IssueCommand("OnGetQuota", () =>
                {
                    // Quota failures never fail the command; whatever the outcome, the lambda
                    // returns true.
                    ClearSftpError();

                    try 
                    {
                        // The query is made for "/" rather than rootDir.
                        SftpFileSystemInfo fsInfo = sftp.GetFileSystemInfo("/");

                        // Values the server does not report count as 0.
                        long totalSpace = fsInfo.TotalSpace ?? 0;
                        long spaceAvailable = fsInfo.FreeSpaceForUser ?? 0;

                        // If both values are zero, or free space is negative, the server is
                        // treated as having no quota and TotalSpace and FreeSpace keep their
                        // earlier values.
                        if (((totalSpace == 0) && (spaceAvailable == 0)) || (spaceAvailable < 0))
                        {
                            Log.Info("No quota reported by server");
                            return true;
                        }

                        TotalSpace = totalSpace;
                        FreeSpace = spaceAvailable;
                    }
                    catch(Exception e)
                    {
                        Log.Info("Exception getting quota information: " + e.Message);
                        // Ignore the error, it is not fatal and indicates that quota information is not provided by the server connection
                        return true;
                    }

                    return true;
                });
            }
        }
    }
}
