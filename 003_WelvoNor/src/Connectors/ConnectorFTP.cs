/*
 * Adapts a Rebex Ftp client to the Connector base class. OnOneTimeInitialize builds the client,
 * wires its events and works out the host and port from the site URL. OnConnect connects, logs in,
 * settles homeDir, captures the FEAT reply and sends the start-up commands. File operations run
 * through IssueCommand and turn RemoteFileInfo.FileSpec into a server path with GetRemoteFile, so
 * homeDir should be set before they run. Listing entries arrive through the ListItemReceived
 * event; links are held in SymLinks and resolved after the listing, and response text is gathered
 * in serverResponse only while saveServerResponse is true.
 */
using NLog;
using Rebex.IO;
using Rebex.Net;
using ZalneTec.Utils;
using WelvoNor.Utilitiy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace WelvoNor.Connectors
{
  public class ConnectorFTP : Connector
  {
    /// <summary>
    /// Created in OnOneTimeInitialize; every other member dereferences it, so that method has to
    /// run first.
    /// </summary>
    Ftp client;
    /// <summary>
    /// Filled from the server during OnConnect; if the FEAT query throws it keeps its default of no
    /// flags, and HasExtension then returns false for everything.
    /// </summary>
    private FtpExtensions supportedExtensions;
    private string serverHost;
    private bool saveServerResponse;
    /// <summary>
    /// Newline-separated reply lines, appended by Ftp_ResponseRead while saveServerResponse is
    /// true; DoCommand clears it before each command.
    /// </summary>
    private string serverResponse;
    /// <summary>
    /// Base directory that GetRemoteFile prefixes to every remote path.
    /// </summary>
    string homeDir = string.Empty;
    /// <summary>
    /// Starts at 21, then may be replaced by the URL port, the implicit-TLS default or the
    /// user-configured port, in that order.
    /// </summary>
    private int serverPort = 21;
    private string featuresSupported = string.Empty;
    /// <summary>
    /// Link entries from the current listing, kept back until the listing ends.
    /// </summary>
    List<DirListEventArgs> SymLinks = new List<DirListEventArgs>();
    private bool _listingDirectory = true;

    public ConnectorFTP(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : base(siteParameters, userParameters, logger, id)
    {
    }
    
    public override bool OnOneTimeInitialize()
    {
      base.OnOneTimeInitialize();
      
      SupportsTransferCallback = false;
      
      client = new Ftp();
      client.LogWriter = new GarratroRebexLogWriter(Log, userParams.LoggingLevel);
      // ConnectionTimeout is in seconds and Rebex expects milliseconds, so a value of 30 becomes
      // 30000.
      client.Timeout = siteParams.ConnectionTimeout * 1000;

      client.ListItemReceived += Ftp_ListItemReceived;
      client.ValidatingCertificate += Ftp_ValidatingCertificate;
      client.TransferProgressChanged += Ftp_TransferProgressChanged;
      client.ResponseRead += Ftp_ResponseRead;
      
      client.Passive = siteParams.FtpPassive;
      client.TransferType = FtpTransferType.Binary;
      client.Settings.UseLargeBuffers = true;
      client.Encoding = Encoding.UTF8;
      if (siteParams.FtpShowFilesStartingWithPeriod)
      {
        client.Settings.ForceListHiddenFiles = true;
      }
      string serverUrl = siteParams.ServerUrl.StartsWith("ftp:") ? siteParams.ServerUrl : ("ftp://" + siteParams.ServerUrl);
      // A "::" marks an IPv6 literal such as "fe80::1", which Uri cannot parse in this form, so
      // the scheme prefix is cut off, the rest is used as the host and serverPort stays at 21.
      if (serverUrl.Contains("::"))
      {
        serverHost = serverUrl.Substring(serverUrl.StartsWith("ftp://") ? "ftp://".Length : "ftp:".Length);
      }
      else
      {
        Uri serverUri = new Uri(serverUrl);
        serverHost = serverUri.Host;
        // When the URL has no port, an ftp Uri reports the scheme default of 21, so the field
        // keeps the same value.
        if (serverUri.Port != -1)
        {
          serverPort = serverUri.Port;
        }
      }

      if(ProxyServer != null)
      {
        client.Proxy = ProxyFtp;
      }

      return true;
    }

    /// <summary>
    /// Collects each reply line only while a caller has switched capturing on; OnConnect and
    /// DoCommand set the flag.
    /// </summary>
    private void Ftp_ResponseRead(object sender, FtpResponseReadEventArgs e)
    {
      if (saveServerResponse)
      {
        serverResponse = serverResponse + e.Response + "\n";
      }
    }

    /// <summary>
    /// Only download and upload progress is forwarded, through the shared transferEventArgs object,
    /// so the base class sees the percentage and byte count of the current file.
    /// </summary>
    private void Ftp_TransferProgressChanged(object sender, FtpTransferProgressChangedEventArgs e)
    {
      if(e.Action == Rebex.IO.TransferAction.Downloading || e.Action == Rebex.IO.TransferAction.Uploading)
      {
        transferEventArgs.PercentDone = (int)e.CurrentFileProgressPercentage;
        transferEventArgs.BytesTransferred = e.CurrentFileBytesTransferred; 
        OnTransferHandler(transferEventArgs);
      }
    }

    /// <summary>
    /// The certificate is accepted only when CertificateValidate approves it; otherwise the handler
    /// returns without calling Accept.
    /// </summary>
    private void Ftp_ValidatingCertificate(object sender, SslCertificateValidationEventArgs e)
    {
      if (CertificateValidate(e.Certificate))
      {
        // Validate Certificate
        e.Accept();
      }
    }

    /// <summary>
    /// Called once for each entry while client.GetItems runs in OnDirectoryList. Dot entries are
    /// skipped, a missing timestamp falls back to the current time, and the single dirListEventArgs
    /// object is overwritten for every entry.
    /// </summary>
    private void Ftp_ListItemReceived(object sender, FtpListItemReceivedEventArgs e)
    {
      if (Utility.FileIsDots(e.Item.Name))
      {
        return;
      }

      FileAttributes attributes = FileAttributes.None;
      if(e.Item.IsDirectory)
      {
        attributes |= FileAttributes.Directory;
      }

      DateTime now = DateTime.Now;
      dirListEventArgs.FileInfo.FileSpec = e.Item.Name;
      dirListEventArgs.FileInfo.FileAttributes = attributes;
      dirListEventArgs.FileInfo.LastModifiedTime = e.Item.LastWriteTime ?? now;
      dirListEventArgs.FileInfo.CreationTime = e.Item.CreationTime ?? now;
      dirListEventArgs.FileInfo.LastAccessTime = e.Item.LastAccessTime ?? now;
      dirListEventArgs.FileInfo.FileLength = e.Item.Length;

      Log.Debug($"DIRENTRY: {e.Item.Name} Modified: {e.Item.LastWriteTime} Parsed: {dirListEventArgs.FileInfo.LastModifiedTime.ToLocalTime()} Creation: {dirListEventArgs.FileInfo.CreationTime.ToLocalTime()} Raw: '{e.RawLine}'");

      // Links are cloned because the next entry overwrites dirListEventArgs; they are passed on
      // only after the listing finishes, once their type is known.
      if (e.Item.IsLink)
      {
        SymLinks.Add(dirListEventArgs.Clone());
      }
      else
      {
        OnDirListHandler(dirListEventArgs);
      }
    }

    // resolves a symbolic link by checking whether it points to a directory,
    // then adds it to the directory listing
    private void SymLinkResolve(DirListEventArgs symLink)
    {
      // Rebuilds the link's full server path from the listed directory plus the link name, then
      // prefixes it with homeDir.
      string combined = Utility.Combine(RemoteFileInfo.FileSpec, symLink.FileInfo.FileSpec, true);
      string getFileSpec = GetRemoteFile(combined);

      try
      {
        Log.Info("Resolving symlink '" + symLink.FileInfo.FileSpec + "'");
        var isDir = false;
        try
        {
          // A link whose target DirectoryExists reports as a directory gets the Directory
          // attribute; an exception here is logged, and the entry is still reported as a file.
          if (client.DirectoryExists(getFileSpec))
            isDir = true;
        }
        catch (Exception ex)
        {
          Log.Info("unable to change directory, must be a file: " + ex.Message);
        }
        if (isDir)
        {
          symLink.FileInfo.FileAttributes |= FileAttributes.Directory;
        }
        OnDirListHandler(symLink);
      }
      catch (Exception ex)
      {
        Log.Info($"Unable to resolve symbolic link {symLink} Error: {ex.Message}");
      }
    }

    /// <summary>
    /// Copies homeDir and the FEAT text from the given connector into this one and marks the
    /// connection valid, so a clone can work without repeating the login-time discovery.
    /// </summary>
    public override void OnCloneConnector(Connector cloneObject)
    {
      ConnectorFTP clone = (ConnectorFTP)cloneObject;
      base.OnCloneConnector(cloneObject);
      homeDir = clone.homeDir;
      featuresSupported = clone.featuresSupported;
      SetClientCertificates();
      ConnectionValid = true;
    }

    /// <summary>
    /// Plain substring search over the raw FEAT reply, so "MDTM" also matches inside a longer line;
    /// it is always false when FEAT failed.
    /// </summary>
    public bool HasFeature(string feature)
    {
      return featuresSupported.Contains(feature);
    }

    /// <summary>
    /// Bitwise test against the flags read during OnConnect, so it is only meaningful after a
    /// successful connect.
    /// </summary>
    public bool HasExtension(FtpExtensions extension)
    {
      return (supportedExtensions & extension) != 0;
    }

    private void SetConfigSettings()
    {
      // none yet
    }

    /// <summary>
    /// Installs a client-certificate handler only when a chain has been loaded; otherwise Rebex
    /// keeps its default behaviour.
    /// </summary>
    private void SetClientCertificates()
    {
      if (_certificateChain != null)
      {
        client.Settings.SslClientCertificateRequestHandler = CertificateRequestHandler.CreateRequestHandler(_certificateChain);
      }
    }


    public override bool Connect()
    {
      // We do this here so all connections for this session will have them registered
      // a bit redundant, but has to happen to guarantee the encodings are available
      // See the encoding util about OEM codepages not being registered by default
      // and how that creates an intermittent failure in rebex
      try
      {
        // A failed registration is only logged, and the base Connect still runs.
        EncodingUtils.RegisterEncoders();
      }
      catch (Exception ex)
      {
        Log.Info("Error registering text encoders " + ex.Message);
      }

      return base.Connect();
    }

    /// <summary>
    /// Any error while disconnecting is logged and swallowed, so a reset always returns normally.
    /// </summary>
    public override void OnResetConnection()
    {
      try
      {
        Log.Info("Resetting FTP connection");
        client.Disconnect();
      }
      catch (Exception ex)
      {
        Log.Info("Exception resetting connection: " + ex.Message);
      }
    }

    /// <summary>
    /// Certificates are loaded only on the first connect. If the client is still connected,
    /// everything is skipped and true is returned. Connect and login errors are not caught, so they
    /// reach the caller, and the finally block always switches response capture off.
    /// </summary>
    public override bool OnConnect(bool initialConnect)
    {
      bool success = false;
      try
      {
        if (initialConnect)
        {
          LoadCertificates();
          SetClientCertificates();
        }

        if (!client.IsConnected)
        {
          Log.Info($"Connecting to {serverHost} on port {serverPort}");

          // With neither TLS mode selected, the connection and the transfers stay unencrypted.
          SslMode sslMode = SslMode.None;
          client.SecureTransfers = false;
          if (siteParams.FtpSSLMode == FtpSSLMode.sslImplicit)
          {
            sslMode = SslMode.Implicit;
            // The implicit-TLS default of 990 replaces only the standard port 21 and is set before
            // the user port is read, so a URL port is kept and an enabled user port always wins.
            if (serverPort == 21)
            {
              serverPort = 990;
            }
            client.SecureTransfers = true;
          }
          else if (siteParams.FtpSSLMode == FtpSSLMode.sslExplicit)
          {
            sslMode = SslMode.Explicit;
            client.SecureTransfers = true;
          }

          // An enabled user port overrides every earlier choice. Text that is not an integer
          // throws instead of connecting.
          if (siteParams.ServerPortEnable)
          {
            if (!int.TryParse(siteParams.ServerPortNumber, out serverPort))
            {
              throw new ArgumentException($"invalid server port '{siteParams.ServerPortNumber}'");
            }
          }
          string account = null;
          if (!string.IsNullOrEmpty(siteParams.FtpAccount))
          {
            account = siteParams.FtpAccount;
          }
          // Returns the server's greeting; login happens afterwards, with the account argument
          // only when one is configured.
          string welcome = client.Connect(serverHost, serverPort, sslMode);

          Log.Info("Connected to server. Welcome message: "+welcome);
          if (!string.IsNullOrEmpty(account))
          {
            client.Login(siteParams.UserName, siteParams.PassWord, account);
          }
          else
          {
            client.Login(siteParams.UserName, siteParams.PassWord);
          }

          // homeDir priority runs from lowest to highest: the server's current directory, then the
          // configured root folder in Unix style, then DefaultDirectory, which wins when set.
          homeDir = client.GetCurrentDirectory();
          Log.Info("Users home directory from server '" + homeDir + "'");
          if (siteParams.RootFolderEnable && !string.IsNullOrEmpty(siteParams.RootFolder))
          {
            homeDir = Utility.UnixStylePath(siteParams.RootFolder);
            Log.Info("Rooting drive in folder '" + homeDir + "'");
          }

          if (!string.IsNullOrEmpty(siteParams.DefaultDirectory))
          {
            Log.Info($"Overriding home directory with user default directory of {siteParams.DefaultDirectory}");
            homeDir = siteParams.DefaultDirectory;
          }

          // Capture is switched on so that the reply lines produced while reading
          // SupportedExtensions land in serverResponse and are kept as featuresSupported.
          saveServerResponse = true;
          try
          {
            supportedExtensions = client.SupportedExtensions;
            Log.Info($"Server supported extensions: {supportedExtensions}");
            featuresSupported = serverResponse;
          }
          catch
          {
            Log.Info("FEAT command not understood by server");
          }

          saveServerResponse = false;

          SetConfigSettings();
          SendInitialCommands();
        }
        success = true;
      }
      finally
      {
        saveServerResponse = false;
      }

      return success;
    }

    /// <summary>
    /// Sends one raw command and reads one response. serverResponse is cleared first, so afterwards
    /// it holds only this command's reply lines. Any exception gives false and leaves capture
    /// switched off.
    /// </summary>
    bool DoCommand(string command)
    {
      bool success = false;
      try
      {
        saveServerResponse = true;
        serverResponse = string.Empty;
        Log.Verbose($"Send Ftp Command: '{command}'");
        client.SendCommand(command);
        FtpResponse response = client.ReadResponse();
        Log.Verbose($"Ftp Response: '{response.Code} - {response.Raw}'");
        success = true;
      }
      catch (Exception e)
      {
        Log.Info("Exception: " + e.Message);
      }

      saveServerResponse = false;
      return success;
    }

    /// <summary>
    /// Parses the reply to DQTA. For example, "Quota: 1000 Used: 250" gives TotalSpace 1000 and
    /// FreeSpace 750, and a used value above the quota clamps FreeSpace to 0. If DQTA itself fails,
    /// true is still returned and the space values are left unchanged.
    /// </summary>
    public override bool OnGetQuota()
    {
      return IssueCommand("GetQuota", () =>
      {
        const string QUOTA = "Quota:";
        const string USED = "Used:";

        if (DoCommand("DQTA"))
        {
          int quotaStart = serverResponse.IndexOf(QUOTA);
          if (quotaStart == -1)
          {
            return false;
          }
          string responseFromQuota = serverResponse.Substring(quotaStart + QUOTA.Length).TrimStart();

          // Keeps only the first space-delimited token after the label, so trailing text such as
          // units does not break the parse.
          int spaceIndex = responseFromQuota.IndexOf(' ');
          if (spaceIndex != -1)
          {
            responseFromQuota = responseFromQuota.Substring(0, spaceIndex);
          }

          if (!long.TryParse(responseFromQuota, out long quota))
          {
            // no valid long quote
            return false;
          }

          quotaStart = serverResponse.IndexOf("Used:");
          if (quotaStart == -1)
          {
            // no used info
            return false;
          }
          string responseFromUsed = serverResponse.Substring(quotaStart + USED.Length).TrimStart();

          spaceIndex = responseFromUsed.IndexOf(' ');
          if (spaceIndex != -1)
          {
            responseFromUsed = responseFromUsed.Substring(0, spaceIndex);
          }

          if (!long.TryParse(responseFromUsed, out long used))
          {
            // no valid long quote
            return false;
          }

          Log.Info($"DQTA Response: '{serverResponse}' Quota: {quota} Used: {used}");

          TotalSpace = quota;
          FreeSpace = quota - used;
          if (FreeSpace < 0)
          {
            FreeSpace = 0;
          }
        }
        return true;
      });
    }

    /// <summary>
    /// OPTS UTF8 ON is sent only when the server advertises UTF8 but not MLSD. Configured commands
    /// are split on ';' and each is sent even if an earlier one failed.
    /// </summary>
    private void SendInitialCommands()
    {
      try
      {
        // older Rebex only support OPTS UTF8 ON (UTF8 as opposed to MLSD)
        if (HasExtension(FtpExtensions.Utf8) && !HasExtension(FtpExtensions.MachineProcessingList))
        {
          Log.Info("Server support UTF8, but not MLSD so we are enabling UTF8 support");
          if (!DoCommand("OPTS UTF8 ON"))
          {
            Log.Info("OPTS UTF8 ON command failed, ignoring this");
          }
        }

        if (!string.IsNullOrEmpty(siteParams.FtpInitialCommands))
        {
          string[] commands = siteParams.FtpInitialCommands.Split(';');
          foreach(string cmd in commands)
          {
            DoCommand(cmd);
          }
        }
      }
      catch (Exception exception)
      {
        Log.Error("Error sending initial commands to server", exception);
      }
    }

    /// <summary>
    /// Reconnects silently when the link has dropped, without reloading certificates; it always
    /// reports true, whatever the reconnect does.
    /// </summary>
    public override bool OnBeforeIssueCommand()
    {
      bool reconnected = true;
      if (!client.IsConnected)
      {
        Log.Info("FTP connection lost, reconnecting...");
        OnConnect(false);
      }
      return reconnected;
    }


    public override bool OnDirectoryList()
    {
      bool success = false;
      SymLinks.Clear();

      _listingDirectory = true;
      success = IssueCommand("OnDirectoryList", () =>
      {
        string remoteFileSpec = GetRemoteFile(RemoteFileInfo.FileSpec);
        if (!remoteFileSpec.EndsWith("/"))
        {
          remoteFileSpec = remoteFileSpec + "/";
        }
        remoteFileSpec = remoteFileSpec + "*";

        TraversalMode traversalMode = TraversalMode.MatchFilesShallow;

        client.GetItems(remoteFileSpec, traversalMode);

        return true;
      });
      // Buffered links are resolved only after a successful listing, then cleared so they do not
      // leak into the next listing.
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


    /// <summary>
    /// Streams the remote file into the local file opened by OpenFileStream; the using block closes
    /// the stream even when GetFile throws.
    /// </summary>
    public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
    {
      return IssueCommand("OnFileDownload", () =>
      {
        using (var stream = OpenFileStream(LocalFile))
        {
          client.GetFile(GetRemoteFile(RemoteFileInfo.FileSpec), stream);
          return true;
        }
      });
    }

    /// <summary>
    /// After a successful upload, FileSetInfo pushes RemoteFileInfo.LastModifiedTime to the server;
    /// a failure there does not change the upload's result.
    /// </summary>
    public override bool OnFileUpload(string localFileSpec)
    {
      bool success = IssueCommand("OnFileUpload", () =>
      {
        using (FileStream stream = OpenFileStream(localFileSpec))
        {
          client.PutFile(stream, GetRemoteFile(RemoteFileInfo.FileSpec));
          return true;
        }
      });
      
      // after a successful upload, set the file info on the server
      if(success)
      {
        FileSetInfo();
      }
      
      return success;
    }

    /// <summary>
    /// Only the modification time is fetched, so CreationTime is set to that same value.
    /// </summary>
    public override bool OnFileGetInfo()
    {
      return IssueCommand("FileGetInfo", () =>
      {
        try
        {
          string remoteFileSpec = GetRemoteFile(RemoteFileInfo.FileSpec);
          Log.Info("FTP: Getting file info for '" + remoteFileSpec + "'");
          DateTime lastModifiedTime;
          lastModifiedTime = client.GetFileDateTime(remoteFileSpec);
          RemoteFileInfo.LastModifiedTime = lastModifiedTime;
          RemoteFileInfo.CreationTime = RemoteFileInfo.LastModifiedTime;
        }
        catch (Exception e)
        {
          Log.Info("Unable to get file time info: " + e.Message);
          return false;
        }
        return true;
      });
    }

    /// <summary>
    /// Errors are logged and turned into false instead of being thrown to IssueCommand.
    /// </summary>
    public override bool OnFileSetInfo()
    {
      return IssueCommand("FileSetInfo", () =>
      {
        try
        {
          string remoteFileSpec = GetRemoteFile(RemoteFileInfo.FileSpec);
          DateTime lastModifiedTime = RemoteFileInfo.LastModifiedTime;
          Log.Info($"FTP: Setting file info for '{remoteFileSpec}' Modified Time: {lastModifiedTime.ToLocalTime()}");
          client.SetFileDateTime(remoteFileSpec, lastModifiedTime);
        }
        catch (Exception e)
        {
          Log.Info("Unable to set file info: " + e.Message);
          return false;
        }
        return true;
      });
    }

    /// <summary>
    /// RemoteFileInfo.IsDirectory decides between removing a directory and deleting a file, which
    /// lets OnDirectoryDelete reuse this method.
    /// </summary>
    public override bool OnFileDelete()
    {
      return IssueCommand("OnFileDelete", () =>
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

    /// <summary>
    /// Converts the path to Unix style and, unless useHomeDir is false, prefixes homeDir through
    /// Utility.Combine.
    /// </summary>
    string GetRemoteFile(string remoteFileSpec, bool useHomeDir = true)
    {
      string nfn = Utility.UnixStylePath(remoteFileSpec);
      if (useHomeDir)
      {
        nfn = Utility.Combine(homeDir, nfn, true);
      }
      return nfn;
    }

    public override bool OnFileRename()
    {
      return IssueCommand("OnFileRename", () =>
      {
        // Both the source and the destination are resolved against homeDir.
        client.Rename(GetRemoteFile(RemoteFileInfo.FileSpec), GetRemoteFile(DestinationFileSpec));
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
        client.CreateDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));
        return true;
      });
    }
  }
}
