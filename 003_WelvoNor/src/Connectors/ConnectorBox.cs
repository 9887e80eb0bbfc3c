/*
 * Adapts a Box storage account to the Connector base class. OnOneTimeInitialize creates an OAuth
 * component and a Box client in one container, and it has to run before any other member, since
 * every other member uses those two objects. OnConnect refreshes the access token and saves the
 * new tokens to the site parameters. File operations then go through IssueCommand and target the
 * server ids held in RemoteFileInfo, falling back to the root id when an id is empty. Listing
 * results arrive one resource at a time in MyDirList, which either forwards each entry to the
 * directory-list handler or copies it into RemoteFileInfo.
 */
using System;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json.Linq;
using nsoftware.ZenleRix;
using WelvoNor;

namespace WelvoNor.Connectors;

public class ConnectorBox : Connector
{
    private IContainer components;

    private Oauth oauth;

    private Box client;

    private const string BOX_AUTHORIZATION_URL = "https://api.box.com/oauth2/authorize";

    private const string BOX_TOKEN_URL = "https://api.box.com/oauth2/token";

    private const string BOX_CLIENT_ID = "YOUR_BOX_CLIENT_ID";

    private const string BOX_CLIENT_SECRET = "YOUR_BOX_CLIENT_SECRET";

    private const string BOX_REDIRECT_URI = "https://auth.vendor.example/software/regsoft/onedriveauth.html";

    public string OauthAccessToken { get; set; }

    /// <summary>
    /// Chooses what MyDirList does with each resource: true forwards it to OnDirListHandler, false
    /// copies it into RemoteFileInfo. OnDirectoryList sets it true and OnFileGetInfo sets it false,
    /// and it keeps whichever value was set last.
    /// </summary>
    private bool _enableListDirectoryEvent = true;

    public ConnectorBox(SiteParams siteParameters, UserParams userParameters, Logger logger, string id)
        : base(siteParameters, userParameters, logger, id)
    {
        ChangeInfo = new FileChangeInfo();
    }

    public override bool OnOneTimeInitialize()
    {
        base.OnOneTimeInitialize();
        // This connector tells the base class that it has no transfer callback and no change list.
        base.SupportsTransferCallback = false;
        base.SupportsChangeList = false;
        // The container owns both the OAuth component and the Box client created below.
        components = new Container();
        oauth = new Oauth(components);
        oauth.RuntimeLicense = base.IPWorksRuntimeLicense;
        oauth.Config(GetIpworksLoggingLevel());
        oauth.OnLog += OnOauthLogHandler;

        // The proxy is also set on the OAuth component, so token refreshes go through the same
        // proxy as the Box calls.
        if (ProxyServerCloud != null)
        {
            oauth.Firewall = ProxyServerCloud;
        }

        client = new Box(components);
        client.RuntimeLicense = base.IPWorksRuntimeLicense;

        // Only the main connection logs the library build info, so cloned connections do not
        // repeat it.
        if (base.IsMainConnection)
        {
            string version = client.Config("BuildInfo");
            Log.Info("ipWorks: " + version);
        }

        client.Config(GetIpworksLoggingLevel(true));
        client.Overwrite = true;
        client.OnLog += OnIPWorksLogHandler;

        if (ProxyServerCloud != null)
        {
            client.Firewall = ProxyServerCloud;
        }

        client.OnProgress += OnProgress;
        // Every resource reported during a listing is delivered to MyDirList.
        client.OnResourceList += MyDirList;
        client.Config(UserAgent);
        oauth.Config(UserAgent);
        return true;
    }

    /// <summary>
    /// Authenticates on every connect. On the first connect it also clears the file id, so
    /// OnFileGetInfo queries the root id and fills RemoteFileInfo from the result. Returns false if
    /// either step fails.
    /// </summary>
    public override bool OnConnect(bool initialConnect)
    {
        bool retVal = Authenticate();
        if (retVal && initialConnect)
        {
            RemoteFileInfo.ServerFileId = string.Empty;
            retVal = OnFileGetInfo();
        }

        return retVal;
    }

    /// <summary>
    /// Trades the stored refresh token for a new access token. Both tokens the OAuth component now
    /// holds are written into siteParams and saved to siteParams.FileSpec, so the next refresh uses
    /// the latest refresh token. The access token is set on the Box client and on the base
    /// Authorization, where OnCloneConnector reads it. Any exception goes up to the caller.
    /// </summary>
    private bool DoAuthenticate()
    {
        oauth.RefreshToken = siteParams.RefreshToken;

        Log.Info("Box get new access token with refresh token");

        oauth.ClientId = BOX_CLIENT_ID;

        oauth.ClientSecret = BOX_CLIENT_SECRET;

        oauth.ServerAuthURL = BOX_AUTHORIZATION_URL;

        oauth.ServerTokenURL = BOX_TOKEN_URL;

        OauthAccessToken = oauth.GetAuthorization();
        siteParams.AccessToken = oauth.AccessToken;
        siteParams.RefreshToken = oauth.RefreshToken;
        client.Authorization = OauthAccessToken;
        Authorization = OauthAccessToken;

        Log.Info($"Authenticated to Box");

        // The refresh token returned can differ from the one sent. If it were not saved here, a
        // later run would present an outdated token.
        Utility.SaveSiteParams(siteParams, siteParams.FileSpec);
        Log.Info("Saving new refresh token");
        return true;
    }

    /// <summary>
    /// Holding AllConnectorsLock lets only one connector refresh at a time, so two connections
    /// cannot spend the same refresh token or overwrite each other's saved tokens. Without the lock
    /// it still refreshes, but logs a warning.
    /// </summary>
    private bool Authenticate()
    {
        bool retval;

        if (AllConnectorsLock != null)
        {
            lock (AllConnectorsLock)
            {
                retval = DoAuthenticate();
            }
        }
        else
        {
            Log.Info($"### WARNING NOT LOCKED FOR AUTHENTICATE");
            retval = DoAuthenticate();
        }

        return retval;
    }

    public override bool OnGetQuota()
    {
        return GetAccountInfo();
    }

    /// <summary>
    /// Sets TotalSpace and FreeSpace, where free space is total minus used. For example, 10 GB
    /// total with 3 GB used gives 7 GB free. Library exceptions are logged and the method returns
    /// false.
    /// </summary>
    public bool GetAccountInfo()
    {
        bool retVal = false;

        try
        {
            retVal = IssueCommand("AccountInfo", () =>
            {
                client.GetAccountInfo();
                BoxAccount account = client.Account;
                base.TotalSpace = account.TotalSpace;
                base.FreeSpace = TotalSpace - account.UsedSpace;
                return true;
            });
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: AccountInfo Code: " + ex.Code + " Message: " + ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// The clone reuses the source's access token instead of authenticating again, and is marked
    /// valid straight away. The cast throws if cloneObject is not a ConnectorBox.
    /// </summary>
    public override void OnCloneConnector(Connector cloneObject)
    {
        ConnectorBox connectorBox = (ConnectorBox) cloneObject;
        base.OnCloneConnector(cloneObject);
        Authorization = connectorBox.Authorization;
        client.Authorization = Authorization;
        base.ConnectionValid = true;
    }

    public void OnIPWorksLogHandler(object sender, BoxLogEventArgs e)
    {
        LogIPWorks(e.LogLevel, e.LogType, e.Message);
    }

    private void OnOauthLogHandler(object sender, OauthLogEventArgs e)
    {
        Log.Debug($"{e.Message} {e.LogType}");
    }

    /// <summary>
    /// Copies the library's progress into the shared transferEventArgs and raises the transfer
    /// handler.
    /// </summary>
    public void OnProgress(object sender, BoxProgressEventArgs e)
    {
        base.transferEventArgs.PercentDone = e.PercentDone;
        base.transferEventArgs.BytesTransferred = e.BytesTransferred;
        base.transferEventArgs.TotalBytes = e.TotalBytes;
        OnTransferHandler(transferEventArgs);
    }

    /// <summary>
    /// Runs once for each resource the client reports. Trashed entries are dropped before anything
    /// is written. Folders get the Directory attribute and a length of 0 whatever size is reported.
    /// If OnDirListHandler returns false, the client is interrupted and the listing ends early.
    /// </summary>
    public void MyDirList(object sender, BoxResourceListEventArgs e)
    {
        FileAttributes fileAttributes = FileAttributes.None;
        bool isDir = e.ResourceType == (int)BoxResourceTypes.brtFolder;
        if (e.Trashed)
        {
            return;
        }

        if (isDir)
        {
            fileAttributes |= FileAttributes.Directory;
        }

        dirListEventArgs.FileInfo.Initialize();
        BoxResource boxResource = null;
        if (boxResource == null && client.Resources.Count > 0)
        {
            boxResource = client.Resources[0];
        }

        if (boxResource != null)
        {
            // The parent id is taken from the first entry in client.Resources when there is one.
            dirListEventArgs.FileInfo.ServerParentFileId = boxResource.ParentId;
        }

        long fileSize = e.Size;
        string fileName = e.Name;
        dirListEventArgs.FileInfo.FileSpec = fileName;
        dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
        dirListEventArgs.FileInfo.LastModifiedTime = Utility.ParseTimeISO8601(e.ModifiedTime);
        dirListEventArgs.FileInfo.CreationTime = Utility.ParseTimeISO8601(e.CreatedTime);
        dirListEventArgs.FileInfo.LastAccessTime = Utility.GetCurrentTime();
        dirListEventArgs.FileInfo.ServerFileId = e.Id;
        if (isDir)
        {
            dirListEventArgs.FileInfo.FileLength = 0L;
        }
        else
        {
            dirListEventArgs.FileInfo.FileLength = fileSize;
        }

        // The else branch copies every field into RemoteFileInfo, so when several resources are
        // reported, the last one wins.
        if (_enableListDirectoryEvent)
        {
            if (!OnDirListHandler(dirListEventArgs))
            {
                client.Interrupt();
            }
        }
        else
        {
            RemoteFileInfo.FileSpec = dirListEventArgs.FileInfo.FileSpec;
            RemoteFileInfo.FileAttributes = dirListEventArgs.FileInfo.FileAttributes;
            RemoteFileInfo.LastModifiedTime = dirListEventArgs.FileInfo.LastModifiedTime;
            RemoteFileInfo.CreationTime = dirListEventArgs.FileInfo.CreationTime;
            RemoteFileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastAccessTime;
            RemoteFileInfo.ServerFileId = dirListEventArgs.FileInfo.ServerFileId;
            RemoteFileInfo.ServerParentFileId = dirListEventArgs.FileInfo.ServerParentFileId;
            RemoteFileInfo.FileLength = dirListEventArgs.FileInfo.FileLength;
            RemoteFileInfo.Metadata = dirListEventArgs.FileInfo.Metadata;
            RemoteFileInfo.Flags = dirListEventArgs.FileInfo.Flags;
        }
    }

    /// <summary>
    /// Turns backslashes into forward slashes, for example "a\b\c.txt" becomes "a/b/c.txt".
    /// </summary>
    private string FormatRemoteFile(string fileSpec)
    {
        return fileSpec.Replace('\\', '/');
    }

    /// <summary>
    /// This is the fallback id that GetFileId, GetParentId and GetSafeFolderId return when their
    /// own id is null or empty.
    /// </summary>
    private string GetRootFileId() => "";
 

    private string GetFileId()
    {
        string id = RemoteFileInfo.ServerFileId;
        if (string.IsNullOrEmpty(id))
        {
            id = GetRootFileId();
        }

        return id;
    }

    private string GetParentId()
    {
        string id = RemoteFileInfo.ServerParentFileId;
        if (string.IsNullOrEmpty(id))
        {
            id = GetRootFileId();
        }

        return id;
    }

    private string GetSafeFolderId(string folderId)
    {
        if (string.IsNullOrEmpty(folderId))
        {
            return GetRootFileId();
        }

        return folderId;
    }

    /// <summary>
    /// Lists the folder page by page. Each ListResources call raises MyDirList for every entry and
    /// leaves ResourceMarker set while more pages remain, so the loop repeats until the marker is
    /// empty. A failed IssueCommand returns false at once, and a library exception is logged and
    /// also gives false.
    /// </summary>
    public override bool OnDirectoryList()
    {
        bool retVal = false;
        try
        {
            _enableListDirectoryEvent = true;
            do
            {
                string id = GetFileId();
                Log.Debug($"Listing directory '{RemoteFileInfo.FileSpec}' id='{id}' Marker='{client.ResourceMarker}'");
                retVal = IssueCommand("DirectoryList", () =>
                {
                    client.ListResources(id);
                    return true;
                });
                if (!retVal)
                {
                    return false;
                }
            } while (!string.IsNullOrEmpty(client.ResourceMarker));


            retVal = true;
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: DirectoryList Code:" + ex.Code + " Message: " + ex.Message + "Trace:" + ex);
        }

        return retVal;
    }

    /// <summary>
    /// Downloads RemoteFileInfo.ServerFileId into LocalFile through LocalFileStream.
    /// OnTransferEndHandler runs in the finally block with the result, so every transfer start is
    /// matched by an end, even when an exception is thrown.
    /// </summary>
    public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
    {
        bool commandResult = false;
        try
        {
            OnTransferStartHandler(false);
            Log.Debug($"Downloading file {RemoteFileInfo.ServerFileId}");
            commandResult = IssueCommand("FileDownload", () =>
            {
                using (OpenFileStream(base.LocalFile))
                {
                    client.SetDownloadStream(LocalFileStream);
                    client.DownloadFile(RemoteFileInfo.ServerFileId);
                    return true;
                }
            });
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: FileDownload Code: " + ex.Code + " Message: " + ex.Message);
        }
        finally
        {
            OnTransferEndHandler(commandResult);
        }

        return commandResult;
    }

    /// <summary>
    /// Puts one entry describing the target (id, parent id and name) into client.Resources before
    /// uploading. With no server id, it creates the file in the parent folder and stores the id Box
    /// returns. With an id, UpdateResource replaces that file's content. The local created and
    /// modified times are passed as config so the uploaded file carries them.
    /// </summary>
    public override bool OnFileUpload(string localFileSpec)
    {
        string fileName = Utility.GetFileName(RemoteFileInfo.FileSpec);
        string fileId = RemoteFileInfo.ServerFileId;
        string fileModifiedTime = Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, forBox: true);

        client.Resources.Clear();
        BoxResource boxResource = new BoxResource();
        boxResource.Id = RemoteFileInfo.ServerFileId;
        boxResource.ParentId = RemoteFileInfo.ServerParentFileId;
        boxResource.Name = Utility.GetFileName(RemoteFileInfo.FileSpec);
        client.Resources.Add(boxResource);
        Log.Info($"Uploading file '{fileName}' id='{fileId}' Modified='{fileModifiedTime}'");
        return IssueCommand("FileUpload", () =>
        {
            using (FileStream stream = OpenFileStream(localFileSpec))
            {
                
                client.SetUploadStream(stream);
                client.ResourceData = string.Empty;
                client.UseResumableUpload = false;

                // Files larger than 20,480,000 bytes (about 19.5 MiB) use a resumable upload that
                // starts at byte 0 with no resume URL. For example, a 25,000,000-byte file goes
                // resumable, while one of exactly 20,480,000 bytes does not.
                if (stream.Length > 20480000)
                {
                    client.UseResumableUpload = true;
                    client.StartByte = 0L;
                    client.ResumeURL = string.Empty;
                }

                client.Config($"ClientCreatedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime, forBox: true)}");
                client.Config($"ClientModifiedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, forBox: true)}");
                if (string.IsNullOrEmpty(fileId))
                {
                    try
                    {
                        // 'name' already exists
                        RemoteFileInfo.ServerFileId = client.UploadFile(fileName, RemoteFileInfo.ServerParentFileId);
                    }
                    catch (ZenleRixBoxException)
                    {
                        // After a failed create, the status line and response body are read from
                        // the client config to check whether the error was an HTTP conflict.
                        string statusLine = client.Config("StatusLine");
                        string transferredData = client.Config("TransferredData");
                        string error = GetHttpErrorCode(statusLine);
                        if (error == HTTP_STATUS_CONFLICT)
                        {
                            // On a conflict, context_info.conflicts.id in the response body names
                            // the existing file. That id, prefixed with "f:", becomes the target,
                            // and the content is sent again as an update using a newly opened
                            // stream of the same local file. Any other error is rethrown.
                            var json = JObject.Parse(transferredData);
                            fileId = "f:" + json["context_info"]["conflicts"]["id"];
                            Log.Info($"File already exists, updating file id '{fileId}' instead of upload");
                            client.Resources[0].Id = fileId;
                            RemoteFileInfo.ServerFileId = fileId;
                            client.SetUploadStream(OpenFileStream(localFileSpec));
                            client.UpdateResource(fileId);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    client.UpdateResource(fileId);
                }

                return true;
            }
        });
    }

    /// <summary>
    /// Overwrites RemoteFileInfo from the resource and resets Flags. FileSpec becomes the bare
    /// resource name rather than a path, and the access time is set to the current time.
    /// </summary>
    private void ResourceToRemoteFileInfo(BoxResource resource)
    {
        FileAttributes fileAttributes = FileAttributes.None;
        RemoteFileInfo.Flags = ConnectorFileFlags.None;
        RemoteFileInfo.ServerParentFileId = resource.ParentId;
        RemoteFileInfo.FileSpec = resource.Name;
        RemoteFileInfo.FileLength = resource.Size;
        if (resource.Type == BoxResourceTypes.brtFolder)
        {
            fileAttributes |= FileAttributes.Directory;
        }

        RemoteFileInfo.FileAttributes = fileAttributes;
        RemoteFileInfo.LastModifiedTime = Utility.ParseTimeISO8601(resource.ModifiedTime);
        RemoteFileInfo.CreationTime = Utility.ParseTimeISO8601(resource.CreatedTime);
        RemoteFileInfo.LastAccessTime = Utility.GetCurrentTime();
        RemoteFileInfo.ServerFileId = resource.Id;
    }

    /// <summary>
    /// The root folder is never validated. Any other path follows the base class rule.
    /// </summary>
    public override bool CanValidateFile(string fileSpec)
    {
        if (Utility.IsRootFolder(fileSpec))
        {
            return false;
        }

        return base.CanValidateFile(fileSpec);
    }

    /// <summary>
    /// Turns off forwarding to the directory-list handler, fetches the resource for
    /// RemoteFileInfo's id (the root id when empty), and copies the first returned resource into
    /// RemoteFileInfo. If nothing comes back, RemoteFileInfo is left unchanged and the command
    /// still reports success.
    /// </summary>
    public override bool OnFileGetInfo()
    {
        bool retVal = false;
        try
        {
            _enableListDirectoryEvent = false;
            retVal = IssueCommand("FileGetInfo", () =>
            {
                client.Resources.Clear();
                string id = GetFileId();
                client.GetResourceInfo(id);
                if (client.Resources.Count > 0)
                {
                    ResourceToRemoteFileInfo(client.Resources[0]);
                }

                return true;
            });

            
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: FileGetInfo Code:" + ex.Code + " Message: " + ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// Clears the local file and the upload stream so UpdateResource sends no content. It then
    /// loads the resource into client.Resources, sets the created and modified times through
    /// config, and updates only the metadata.
    /// </summary>
    public override bool OnFileSetInfo()
    {
        // Box sets modified and created time on upload
        bool retVal = false;
        try
        {
            client.LocalFile = null;
            client.SetUploadStream(null);
            client.GetResourceInfo(RemoteFileInfo.ServerFileId);
            client.Config($"ClientCreatedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.CreationTime, forBox: true)}");
            client.Config($"ClientModifiedTime={Utility.FormatDateTimeISO8601(RemoteFileInfo.LastModifiedTime, forBox: true)}");
            retVal = IssueCommand("FileSetInfo", () =>
            {
                client.ResourceData = string.Empty;
                client.UpdateResource(RemoteFileInfo.ServerFileId);
                return true;
            });
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: FileSetInfo Code: " + ex.Code + " Message: " + ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// Loads the resource first, because both branches below work on client.Resources[0]; if no
    /// resource comes back, the rename fails. When the parent differs from DestinationFolderId,
    /// MoveResource moves the file and gives it destName in one call, so the separate rename is
    /// skipped. Otherwise a changed name is applied by setting Resources[0].Name and calling
    /// UpdateResource.
    /// </summary>
    public override bool OnFileRename()
    {
        bool retVal = false;
        try
        {
            client.LocalFile = null;
            client.SetUploadStream(null);
            string resId = RemoteFileInfo.ServerFileId;
            if (!IssueCommand("FileRename GetResourceInfo", () =>
            {
                client.GetResourceInfo(resId);
                return true;
            }))
            {
                return false;
            }

            if (client.Resources.Count == 0)
            {
                Log.Error($"Unable to get resource information during file rename, ie='{resId}'");
                return false;
            }

            string oldName = Utility.GetFileName(RemoteFileInfo.FileSpec);
            string destName = Utility.GetFileName(DestinationFileSpec);

            bool moved = false;
            // Move
            if (RemoteFileInfo.ServerParentFileId != DestinationFolderId)
            {
                // An empty DestinationFolderId maps to the root id.
                string destinationFolder = GetSafeFolderId(DestinationFolderId);
                Log.Info($"Renaming to different folder id '{destinationFolder}'");
                retVal = IssueCommand("MoveResource", () =>
                {
                    client.ResourceData = string.Empty;
                    client.MoveResource(RemoteFileInfo.ServerFileId, destinationFolder, destName);
                    // Records the new parent on the cached resource so it matches the server after
                    // the move.
                    client.Resources[0].ParentId = destinationFolder;
                    return true;
                });
                moved = retVal;
                if (!retVal)
                {
                    return false;
                }
            }

            // Actual rename
            if (oldName != destName && !moved)
            {
                Log.Info($"Renaming '{oldName}' to '{destName}'");
                retVal = IssueCommand("FileRename", () =>
                {
                    client.ResourceData = string.Empty;
                    client.Resources[0].Name = destName;
                    client.UpdateResource(resId);
                    return true;
                });
            }
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: FileRename Code: " + ex.Code + " Message: " + ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// Deletes the resource with RemoteFileInfo.ServerFileId. Library exceptions are logged and the
    /// method returns false.
    /// </summary>
    public override bool OnFileDelete()
    {
        bool retVal = false;
        try
        {
            retVal = IssueCommand("FileDelete", () =>
            {
                client.DeleteResource(RemoteFileInfo.ServerFileId);
                return true;
            });
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: FileDelete Code: " + ex.Code + " Message: " + ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// Creates a folder named after the last component of FileSpec under the parent id (the root id
    /// when empty). The new id is stored in RemoteFileInfo.ServerFileId so later calls can target
    /// the folder.
    /// </summary>
    public override bool OnDirectoryCreate()
    {
        bool retVal = false;
        try
        {
            retVal = IssueCommand("DirectoryCreate", () =>
            {
                RemoteFileInfo.ServerFileId = client.CreateFolder(Utility.GetFileName(RemoteFileInfo.FileSpec), GetParentId());
                return true;
            });
        }
        catch (ZenleRixException ex)
        {
            Log.Error("Exception: MakeDirectory Code: " + ex.Code + " Message: " + ex.Message);
        }

        return retVal;
    }

    /// <summary>
    /// Passes the raw configuration string straight to the Box client.
    /// </summary>
    public override void OnSetConfig(string command)
    {
        client.Config(command);
    }
}
