/*
 * Drives the Dropbox HTTP API as a component. Each public operation normalizes its path arguments,
 * writes a JSON argument with bodyWriter, sends it through SendMethodRequest or a transfer helper,
 * and reads results from the parsed response with ExistsAt, AppendPath and GetText. Listings share
 * ListEntries and page through markers kept in fields, filling the resources and sharedLinks lists
 * and forwarding each entry to eventTarget. Uploads go either in one request or through an upload
 * session whose chunks arrive in OnChunk. TransmitData and BuildRequestUrl finish every request,
 * and the one-shot omit flags last only until ClearSession runs at its end.
 */
using System;
using System.Runtime;
using System.Threading;
using System.Text;
using SharedCore;

namespace App.Crypto {
  /// <summary>
  /// Settings live in fields and are read and written either through the Get/Set pairs or by name
  /// through ReadConfiguration. Results live in the resources, sharedLinks and account members and
  /// are also raised as events on eventTarget.
  /// </summary>
  internal class DropboxClient : JsonPathNode, ICloudComponent, IAsyncComponent, IComponentConfig {
    /// <summary>
    /// Values of downloadType. DownloadFile's final switch picks the plain download or export
    /// endpoint for 0, the thumbnail endpoint for 1 and the preview endpoint for 2.
    /// </summary>
    private const    int DownloadTypeFile = 0;
    private const    int DownloadTypeThumbnail = 1;
    private const    int DownloadTypePreview = 2;
    /// <summary>
    /// Tags read from account_type in the account response. ParseAccountType maps basic to 0 and
    /// pro to 1, and any other tag to 2.
    /// </summary>
    private const    string AccountTypeBasicName = "basic";
    private const    string AccountTypeProName = "pro";
    private const    string AccountTypeBusinessName = "business";
    private const    int AccountTypeBasic = 0;
    private const    int AccountTypePro = 1;
    private const    int AccountTypeBusiness = 2;
    /// <summary>
    /// Operation codes for ListEntries. The code of the last listing is kept in lastListMode so
    /// that a later page is appended only when it continues the same kind of listing.
    /// </summary>
    private const    int ListModeResources = 0;
    private const    int ListModeFolder = 1;
    private const    int ListModeRevisions = 2;
    private const    int ListModeSearch = 3;
    /// <summary>
    /// SendCustomRequest prefixes the caller's RequestPath with ApiUrl.
    /// </summary>
    private const    string ApiUrl = "https://api.dropboxapi.com/2";
    private const    string ContentUrl = "https://content.dropboxapi.com/2";
    private const    string NotifyUrl = "https://notify.dropboxapi.com/2";
    private const    string CopyUrl = "https://api.dropboxapi.com/2/files/copy_v2";
    private const    string CreateFolderUrl = "https://api.dropboxapi.com/2/files/create_folder_v2";
    private const    string CreateSharedLinkUrl = "https://api.dropboxapi.com/2/sharing/create_shared_link_with_settings";
    private const    string DeleteUrl = "https://api.dropboxapi.com/2/files/delete_v2";
    private const    string PermanentlyDeleteUrl = "https://api.dropboxapi.com/2/files/permanently_delete";
    private const    string DownloadUrl = "https://content.dropboxapi.com/2/files/download";
    private const    string DownloadZipUrl = "https://content.dropboxapi.com/2/files/download_zip";
    private const    string GetPreviewUrl = "https://content.dropboxapi.com/2/files/get_preview";
    private const    string GetThumbnailUrl = "https://content.dropboxapi.com/2/files/get_thumbnail";
    private const    string ExportUrl = "https://content.dropboxapi.com/2/files/export";
    private const    string GetCurrentAccountUrl = "https://api.dropboxapi.com/2/users/get_current_account";
    private const    string GetSpaceUsageUrl = "https://api.dropboxapi.com/2/users/get_space_usage";
    private const    string GetMetadataUrl = "https://api.dropboxapi.com/2/files/get_metadata";
    private const    string ListSharedLinksUrl = "https://api.dropboxapi.com/2/sharing/list_shared_links";
    /// <summary>
    /// Besides the plain listing call, ListEntries appends "/continue" to this endpoint for cursor
    /// requests and GetCurrentChangeMarker appends "/get_latest_cursor".
    /// </summary>
    private const    string ListFolderUrl = "https://api.dropboxapi.com/2/files/list_folder";
    private const    string ListRevisionsUrl = "https://api.dropboxapi.com/2/files/list_revisions";
    private const    string MoveUrl = "https://api.dropboxapi.com/2/files/move_v2";
    private const    string RestoreUrl = "https://api.dropboxapi.com/2/files/restore";
    private const    string RevokeSharedLinkUrl = "https://api.dropboxapi.com/2/sharing/revoke_shared_link";
    private const    string SearchUrl = "https://api.dropboxapi.com/2/files/search_v2";
    private const    string SearchContinueUrl = "https://api.dropboxapi.com/2/files/search/continue_v2";
    private const    string UploadUrl = "https://content.dropboxapi.com/2/files/upload";
    private const    string UploadSessionAppendUrl = "https://content.dropboxapi.com/2/files/upload_session/append_v2";
    private const    string UploadSessionFinishUrl = "https://content.dropboxapi.com/2/files/upload_session/finish";
    private const    string UploadSessionStartUrl = "https://content.dropboxapi.com/2/files/upload_session/start";
    private const    string LongpollUrl = "https://notify.dropboxapi.com/2/files/list_folder/longpoll";
    /// <summary>
    /// Link visibility codes and their wire names. FormatVisibility turns a code into a name, with
    /// public for anything unmatched. ParseVisibility turns a name into a code, with 4 for anything
    /// unmatched.
    /// </summary>
    private const    int VisibilityPublic = 0;
    private const    int VisibilityTeamOnly = 1;
    private const    int VisibilityPassword = 2;
    private const    int VisibilityTeamAndPassword = 3;
    private const    int VisibilitySharedFolderOnly = 4;
    private const    string VisibilityPublicName = "public";
    private const    string VisibilityTeamOnlyName = "team_only";
    private const    string VisibilityPasswordName = "password";
    private const    string VisibilityTeamAndPasswordName = "team_and_password";
    private const    string VisibilitySharedFolderOnlyName = "shared_folder_only";
    /// <summary>
    /// Resource type codes stored on each parsed record. ParseResource only ever stores 0 (file) or
    /// 1 (folder).
    /// </summary>
    private const    int ResourceTypeFile = 0;
    private const    int ResourceTypeFolder = 1;
    private const    int ResourceTypeUnknown = 2;
    /// <summary>
    /// Name of the optional header that carries each request's JSON argument. BuildRequestUrl
    /// appends every optional header to the URL as a query parameter.
    /// </summary>
    private const    string ArgHeader = "arg";
    private const    string AutorenameParameter = "autorename";
    private const    string CursorParameter = "cursor";
    private const    string IncludeDeletedParameter = "include_deleted";
    private const    string IncludeMountedParameter = "include_mounted_folders";
    private const    string ModeParameter = "mode";
    /// <summary>
    /// Access codes that ParseResource stores through SetOrderIndex. The default is 0; 2 and 3 are
    /// set only for folders, and 1 for either type.
    /// </summary>
    private const    int AccessTypeReadWrite = 0;
    private const    int AccessTypeReadOnly = 1;
    private const    int AccessTypeTraverseOnly = 2;
    private const    int AccessTypeNoAccess = 3;
    /// <summary>
    /// Search file status codes. FormatFileStatus writes "deleted" for 1 and "active" for any other
    /// value.
    /// </summary>
    public const int StatusIndexActive = 0;
    public const int StatusIndexDeleted = 1;
    public const string StatusActiveName = "active";
    public const string StatusDeletedName = "deleted";
    /// <summary>
    /// thumbnailFormat values; FormatThumbnailFormat writes "png" for 1 and "jpeg" otherwise.
    /// </summary>
    private const    int ThumbnailFormatJpeg = 0;
    private const    int ThumbnailFormatPng = 1;
    private const    string ThumbnailFormatJpegName = "jpeg";
    private const    string ThumbnailFormatPngName = "png";
    /// <summary>
    /// thumbnailMode values, turned into wire names by FormatThumbnailMode, with strict as the
    /// fallback.
    /// </summary>
    private const    int ThumbnailModeStrict = 0;
    private const    int ThumbnailModeBestfit = 1;
    private const    int ThumbnailModeFitOneBestfit = 2;
    private const    string ThumbnailModeStrictName = "strict";
    private const    string ThumbnailModeBestfitName = "bestfit";
    private const    string ThumbnailModeFitOneBestfitName = "fitone_bestfit";
    /// <summary>
    /// thumbnailSize codes 0-8, matched to the size names below by FormatThumbnailSize.
    /// </summary>
    private const    int ThumbnailSize32x32 = 0;
    private const    int ThumbnailSize64x64 = 1;
    private const    int ThumbnailSize128x128 = 2;
    private const    int ThumbnailSize256x256 = 3;
    private const    int ThumbnailSize480x320 = 4;
    private const    int ThumbnailSize640x480 = 5;
    private const    int ThumbnailSize960x640 = 6;
    private const    int ThumbnailSize1024x768 = 7;
    private const    int ThumbnailSize2048x1536 = 8;
    private const    string ThumbnailSize32x32Name = "w32h32";
    private const    string ThumbnailSize64x64Name = "w64h64";
    private const    string ThumbnailSize128x128Name = "w128h128";
    private const    string ThumbnailSize256x256Name = "w256h256";
    private const    string ThumbnailSize480x320Name = "w480h320";
    private const    string ThumbnailSize640x480Name = "w640h480";
    private const    string ThumbnailSize960x640Name = "w960h640";
    private const    string ThumbnailSize1024x768Name = "w1024h768";
    private const    string ThumbnailSize2048x1536Name = "w2048h1536";
    /// <summary>
    /// Response locations checked after list calls. A cursor is stored as the next marker only when
    /// has_more is true, except for the change marker on the last resource page.
    /// </summary>
    private const    string CursorPath = "/json/cursor";
    private const    string HasMorePath = "/json/has_more";
    private const    string MetadataIdPath = "/json/metadata/id";
    /// <summary>
    /// Timestamp layout used by the server. ConvertDate translates between it and the user's
    /// DateFormat, but only when DateFormat is non-empty.
    /// </summary>
    private const    string DropboxDateFormat = "yyyy-MM-ddTHH:mm:ssZ";

    /// <summary>
    /// Flags set only through ReadConfiguration. They control copy, move, download, listing, delete
    /// and upload behavior as read by the operations below.
    /// </summary>
    private bool allowCopySharedFolders;
    private bool allowFolderDownloads;
    private bool allowOwnershipTransfers;
    /// <summary>
    /// Integer options checked by their setters. A value of -1 in the max* fields means no limit is
    /// written into the request, because each limit is sent only when it is above 0.
    /// </summary>
    private int createLinkVisibility;
    private int downloadType;
    private bool includeDeleted;
    private bool includeMounted;
    private int listRevisionsMode;
    private int maxResults;
    private int maxRevisionResults;
    private int maxSearchResults;
    private bool muteFileUploads;
    private bool permanentlyDelete;
    private bool recurseSubfolders;
    private bool renameIfExists;
    private int searchMode;
    private bool searchFilenameOnly;
    private int thumbnailFormat;
    private int thumbnailMode;
    private int thumbnailSize;
    /// <summary>
    /// Filled by GetAccountInfo. GetAccount hands out this same object, so a later GetAccountInfo
    /// call resets and refills what the caller already holds.
    /// </summary>
    private ProfileRecord account = new ProfileRecord();
    /// <summary>
    /// Name/value pairs from AddCustomHeader. BuildRequestUrl re-applies them as optional headers
    /// on every request unless skipExtraHeaders is set.
    /// </summary>
    private ObjectList customHeaders = new ObjectList();
    /// <summary>
    /// Records from the latest listing or metadata call. FindCachedResource also searches this list
    /// so that DownloadFile can avoid a metadata request.
    /// </summary>
    private ObjectList resources = new ObjectList();
    private ObjectList sharedLinks = new ObjectList();
    /// <summary>
    /// Paging cursor for ListResources. It and nextChangeMarker are kept exclusive by their
    /// setters: storing a non-empty value in one clears the other.
    /// </summary>
    private TextBuffer resourceMarker = new TextBuffer();
    private TextBuffer createLinkExpiration = new TextBuffer();
    private TextBuffer createLinkPassword = new TextBuffer();
    private TextBuffer dateFormat = new TextBuffer();
    private TextBuffer ifRevision = new TextBuffer();
    /// <summary>
    /// Cursor for change tracking, filled from the last page of ListResources or by
    /// GetCurrentChangeMarker. WaitForChanges refuses to run without it.
    /// </summary>
    private TextBuffer nextChangeMarker = new TextBuffer();
    /// <summary>
    /// In-memory data buffer. UploadResource measures and sends from it, and downloads and custom
    /// requests pass it to CompleteTransfer.
    /// </summary>
    private ByteBuffer resourceData = new ByteBuffer();
    private TextBuffer folderMarker = new TextBuffer();
    private TextBuffer searchCategories = new TextBuffer();
    private TextBuffer searchExtensions = new TextBuffer();
    private TextBuffer searchMarker = new TextBuffer();
    private TextBuffer sharedLinksMarker = new TextBuffer();
    /// <summary>
    /// Written in the DateFormat layout and converted to DropboxDateFormat when the upload argument
    /// is built.
    /// </summary>
    private TextBuffer clientModifiedTime = new TextBuffer();
    /// <summary>
    /// Session handle for chunked uploads. OnChunk sets it from the start response, and
    /// UploadResource clears it after the finish request succeeds.
    /// </summary>
    private TextBuffer uploadSessionId = new TextBuffer();
    /// <summary>
    /// Per-request switches. TransmitData honors them while sending, and ClearSession resets all
    /// three afterwards, so each one affects one request only.
    /// </summary>
    private bool omitAuthorization;
    private bool omitContentType;
    private bool skipExtraHeaders;
    /// <summary>
    /// -1 until the first listing, so that first listing always starts with an empty resources
    /// list.
    /// </summary>
    private int lastListMode;

    /// <summary>
    /// Receives all events this class raises. It stays null when the constructor's first argument
    /// is not an ICloudComponent, and the Fire methods then drop their events.
    /// </summary>
    private ICloudComponent eventTarget;

    /// <summary>
    /// Both arguments go to the base unchanged. The first one also becomes the event target when it
    /// implements ICloudComponent.
    /// </summary>
    public DropboxClient(object e, object o) : base(e, o) {
      if (e is ICloudComponent)
        eventTarget = (ICloudComponent) e;
      ResetState();
    }

    /// <summary>
    /// Restores every setting and result to its default. Called from the constructor and after
    /// base.Reset, so a reset instance matches a new one.
    /// </summary>
    private void ResetState() {
      allowCopySharedFolders = false;
      allowFolderDownloads = false;
      allowOwnershipTransfers = false;
      createLinkVisibility = VisibilityPublic;
      // VisibilityPublic is 0, the same value as DownloadTypeFile, so the default download fetches
      // the whole file.
      downloadType = VisibilityPublic;
      omitAuthorization = false;
      omitContentType = false;
      skipExtraHeaders = false;
      includeDeleted = false;
      includeMounted = true;
      // -1 matches no list mode, so the next listing clears resources first.
      lastListMode = -1;
      listRevisionsMode = ListModeResources;
      maxResults = -1;
      maxRevisionResults = -1;
      maxSearchResults = -1;
      muteFileUploads = false;
      permanentlyDelete = false;
      recurseSubfolders = false;
      renameIfExists = false;
      searchMode = ListModeResources;
      searchFilenameOnly = false;
      // These constants evaluate to 0, 0 and 1. Through the Format helpers that means a JPEG
      // thumbnail, strict mode and the w64h64 size.
      thumbnailFormat = StatusIndexActive;
      thumbnailMode = ResourceTypeFile;
      thumbnailSize = AccountTypePro;
      // JSON is the default body type. UploadResource switches to octet-stream for the length of
      // an upload and then restores whatever type was set before.
      SetContentType(JsonMimeType);
      account.ResetProfile();
      resourceMarker.Clear();
      createLinkExpiration.Clear();
      createLinkPassword.Clear();
      dateFormat.Clear();
      ifRevision.Clear();
      nextChangeMarker.Clear();
      customHeaders.Clear();
      resources.Clear();
      resourceData.Clear();
      folderMarker.Clear();
      searchCategories.Clear();
      searchExtensions.Clear();
      searchMarker.Clear();
      sharedLinks.Clear();
      sharedLinksMarker.Clear();
      clientModifiedTime.Clear();
      uploadSessionId.Clear();
    }

    public ProfileRecord GetAccount() {
      return account;
    }

    public string GetResourceMarker() {
      return resourceMarker.Value();
    }

    /// <summary>
    /// Storing a non-empty marker clears nextChangeMarker. The nested call passes an empty string,
    /// so SetNextChangeMarker does not call back into this method.
    /// </summary>
    public void SetResourceMarker(string e) {
      if (SafeLength(e) > 0 && SafeLength(GetNextChangeMarker()) > 0)
        SetNextChangeMarker("");
      resourceMarker.Assign(e);
    }

    public int GetCreateLinkVisibility() {
      return createLinkVisibility;
    }

    /// <summary>
    /// Only codes 0-2 are accepted, which FormatVisibility writes as public, team_only and
    /// password.
    /// </summary>
    public void SetCreateLinkVisibility(int e) {
      if (e < AccountTypeBasic || e > AccountTypeBusiness)
        throw new EngineException(202, "CreateLinkVisibility must be set to 0, 1, or 2.");
      createLinkVisibility = e;
    }

    public int GetDownloadType() {
      return downloadType;
    }

    public void SetDownloadType(int e) {
      if (e < AccountTypeBasic || e > AccountTypeBusiness)
        throw new EngineException(202, "DownloadType must be set to 0, 1, or 2.");
      downloadType = e;
    }

    public string GetIfRevision() {
      return ifRevision.Value();
    }

    /// <summary>
    /// An empty value clears the setting. Otherwise the value must start with "rev:" and have at
    /// least one more character. A non-empty revision makes UploadFile use update mode and
    /// DeleteResource send parent_rev.
    /// </summary>
    public void SetIfRevision(string e) {
      if (SafeLength(e) > 0 && ! IsRevision(e))
        throw new EngineException(202, "Invalid revision Id, must start with \"rev:\".");
      ifRevision.Assign(e);
    }

    public int GetListRevisionsMode() {
      return listRevisionsMode;
    }

    /// <summary>
    /// 0 lets ListEntries choose the mode from the path: an "id:" value gets 2 and anything else
    /// gets 1. Values 1 and 2 are passed on as given.
    /// </summary>
    public void SetListRevisionsMode(int e) {
      if (e < ListModeResources || e > AccountTypeBusiness)
        throw new EngineException(202, "ListRevisionsMode must be set to 0, 1, or 2.");
      listRevisionsMode = e;
    }

    public int GetMaxResults() {
      return maxResults;
    }

    /// <summary>
    /// -1 or 1-2000; -1 leaves the limit out of list requests.
    /// </summary>
    public void SetMaxResults(int e) {
      if ((e != -1 && e < 1) || e > 2000)
        throw new EngineException(202, "Valid values for MaxResults are -1 or 1-2000 (inclusive).");
      maxResults = e;
    }

    public int GetMaxRevisionResults() {
      return maxRevisionResults;
    }

    public void SetMaxRevisionResults(int e) {
      if ((e != -1 && e < 1) || e > 100)
        throw new EngineException(202, "Valid values for MaxRevisionResults are -1 or 1-100 (inclusive).");
      maxRevisionResults = e;
    }

    public int GetMaxSearchResults() {
      return maxSearchResults;
    }

    /// <summary>
    /// The upper bound comes from MaxSearchResultsLimit in the base class; -1 leaves max_results
    /// out of the search.
    /// </summary>
    public void SetMaxSearchResults(int e) {
      if ((e != -1 && e < 1) || e > MaxSearchResultsLimit)
        throw new EngineException(202, "Valid values for MaxSearchResults are -1 or 1-1000 (inclusive).");
      maxSearchResults = e;
    }

    public string GetNextChangeMarker() {
      return nextChangeMarker.Value();
    }

    /// <summary>
    /// Mirror of SetResourceMarker: a non-empty change marker clears the resource paging marker.
    /// </summary>
    public void SetNextChangeMarker(string e) {
      if (SafeLength(e) > 0 && SafeLength(GetResourceMarker()) > 0)
        SetResourceMarker("");
      nextChangeMarker.Assign(e);
    }

    /// <summary>
    /// Returns the live list, so headers added to it directly are also sent.
    /// </summary>
    public ObjectList GetCustomHeaders() {
      return customHeaders;
    }

    public bool GetRenameIfExists() {
      return renameIfExists;
    }

    public void SetRenameIfExists(bool e) {
      renameIfExists = e;
    }

    public byte[] GetResourceData() {
      return resourceData.GetBytes();
    }

    public void SetResourceData(byte[] e) {
      resourceData.SetBytes(e);
    }

    public string GetFolderMarker() {
      return folderMarker.Value();
    }

    public void SetFolderMarker(string e) {
      folderMarker.Assign(e);
    }

    /// <summary>
    /// Live list. Listings clear it unless they are appending another page of the same mode.
    /// </summary>
    public ObjectList GetResources() {
      return resources;
    }

    public string GetSearchCategories() {
      return searchCategories.Value();
    }

    public void SetSearchCategories(string e) {
      searchCategories.Assign(e);
    }

    public string GetSearchExtensions() {
      return searchExtensions.Value();
    }

    public void SetSearchExtensions(string e) {
      searchExtensions.Assign(e);
    }

    public int GetSearchMode() {
      return searchMode;
    }

    /// <summary>
    /// 0 searches active files and 1 searches deleted ones, via FormatFileStatus.
    /// </summary>
    public void SetSearchMode(int e) {
      if (e < ListModeResources || e > ListModeFolder)
        throw new EngineException(202, "SearchMode must be set to 0 or 1.");
      searchMode = e;
    }

    public string GetSearchMarker() {
      return searchMarker.Value();
    }

    public void SetSearchMarker(string e) {
      searchMarker.Assign(e);
    }

    public bool GetSearchFilenameOnly() {
      return searchFilenameOnly;
    }

    public void SetSearchFilenameOnly(bool e) {
      searchFilenameOnly = e;
    }

    public string GetSharedLinksMarker() {
      return sharedLinksMarker.Value();
    }

    public void SetSharedLinksMarker(string e) {
      sharedLinksMarker.Assign(e);
    }

    public ObjectList GetSharedLinks() {
      return sharedLinks;
    }

    public int GetThumbnailFormat() {
      return thumbnailFormat;
    }

    public void SetThumbnailFormat(int e) {
      if (e < StatusIndexActive || e > StatusIndexDeleted)
        throw new EngineException(202, "ThumbnailFormat must be set to 0 or 1");
      thumbnailFormat = e;
    }

    public int GetThumbnailMode() {
      return thumbnailMode;
    }

    /// <summary>
    /// 0 strict, 1 bestfit, 2 fitone_bestfit, as written by FormatThumbnailMode.
    /// </summary>
    public void SetThumbnailMode(int e) {
      if (e < ResourceTypeFile || e > ResourceTypeUnknown)
        throw new EngineException(202, "ThumbnailMode must be set to 0, 1, or 2.");
      thumbnailMode = e;
    }

    public int GetThumbnailSize() {
      return thumbnailSize;
    }

    /// <summary>
    /// 0-8 map to w32h32 up to w2048h1536 in ascending order.
    /// </summary>
    public void SetThumbnailSize(int e) {
      if (e < ThumbnailSize32x32 || e > ThumbnailSize2048x1536)
        throw new EngineException(202, "ThumbnailSize must be set to a value in the range 0-8 (inclusive).");
      thumbnailSize = e;
    }

    public string GetUploadSessionId() {
      return uploadSessionId.Value();
    }

    /// <summary>
    /// Must be set before resuming a chunked upload. UploadResource throws when StartByte is above
    /// 0 and this is empty.
    /// </summary>
    public void SetUploadSessionId(string e) {
      uploadSessionId.Assign(e);
    }
  
    /// <summary>
    /// The base state is reset first and this class's own fields after it.
    /// </summary>
    public override void Reset() {
      base.Reset();
      ResetState();
    }

    /// <summary>
    /// Handles settings by name. A query returns the current value as text, with booleans as
    /// "True"/"False" and integers in decimal. A set stores the value, through the validating
    /// setter where one exists, and returns an empty string. Unknown names go to the base.
    /// </summary>
    protected internal override string ReadConfiguration(ArgumentReader e) {
      // The three account values are query-only and return what ParseAccount stored:
      // home_namespace_id through SetCity, home_path through SetRegion and root_namespace_id
      // through SetTitle. Setting one of these names matches no later branch and reaches the base
      // class.
      if (e.Matches("AccountHomeNamespace") && e.IsQuery())
        return account.GetCity();

      if (e.Matches("AccountHomePath") && e.IsQuery())
        return account.GetRegion();

      if (e.Matches("AccountRootNamespace") && e.IsQuery())
        return account.GetTitle();

      if (e.Matches("AllowCopySharedFolders")) {
        if (e.IsQuery())
          return allowCopySharedFolders ? "True" : "False";

        allowCopySharedFolders = e.GetBool();
      }
      else if (e.Matches("AllowFolderDownloads")) {
        if (e.IsQuery())
          return allowFolderDownloads ? "True" : "False";

        allowFolderDownloads = e.GetBool();
      }
      else if (e.Matches("AllowOwnershipTransfers")) {
        if (e.IsQuery())
          return allowOwnershipTransfers ? "True" : "False";

        allowOwnershipTransfers = e.GetBool();
      }
      else if (e.Matches("ClientModifiedTime")) {
        if (e.IsQuery())
          return clientModifiedTime.Value();

        clientModifiedTime.Assign(e.GetString());
      }
      else if (e.Matches("CreateLinkExpiration")) {
        if (e.IsQuery())
          return createLinkExpiration.Value();

        createLinkExpiration.Assign(e.GetString());
      }
      else if (e.Matches("CreateLinkPassword")) {
        if (e.IsQuery())
          return createLinkPassword.Value();

        createLinkPassword.Assign(e.GetString());
      }
      else if (e.Matches("CreateLinkVisibility")) {
        // string.Concat of an int gives its decimal text, for example "2".
        if (e.IsQuery())
          return string.Concat(GetCreateLinkVisibility()) ?? "";

        SetCreateLinkVisibility(e.GetInt());
      }
      else if (e.Matches("DateFormat")) {
        if (e.IsQuery())
          return dateFormat.Value();

        dateFormat.Assign(e.GetString());
      }
      else if (e.Matches("IfRevision")) {
        if (e.IsQuery())
          return GetIfRevision();

        SetIfRevision(e.GetString());
      }
      else if (e.Matches("IncludeDeleted")) {
        if (e.IsQuery())
          return includeDeleted ? "True" : "False";

        includeDeleted = e.GetBool();
      }
      else if (e.Matches("IncludeMounted")) {
        if (e.IsQuery())
          return includeMounted ? "True" : "False";

        includeMounted = e.GetBool();
      }
      else if (e.Matches("ListRevisionsMode")) {
        if (e.IsQuery())
          return string.Concat(GetListRevisionsMode()) ?? "";

        SetListRevisionsMode(e.GetInt());
      }
      else if (e.Matches("MaxResults")) {
        if (e.IsQuery())
          return string.Concat(GetMaxResults()) ?? "";

        SetMaxResults(e.GetInt());
      }
      else if (e.Matches("MaxRevisionResults")) {
        if (e.IsQuery())
          return string.Concat(GetMaxRevisionResults()) ?? "";

        SetMaxRevisionResults(e.GetInt());
      }
      else if (e.Matches("MaxSearchResults")) {
        if (e.IsQuery())
          return string.Concat(GetMaxSearchResults()) ?? "";

        SetMaxSearchResults(e.GetInt());
      }
      else if (e.Matches("MuteFileUploads")) {
        if (e.IsQuery())
          return muteFileUploads ? "True" : "False";

        muteFileUploads = e.GetBool();
      }
      else if (e.Matches("PermanentlyDelete")) {
        if (e.IsQuery())
          return permanentlyDelete ? "True" : "False";

        permanentlyDelete = e.GetBool();
      }
      else if (e.Matches("RecurseSubfolders")) {
        if (e.IsQuery())
          return recurseSubfolders ? "True" : "False";

        recurseSubfolders = e.GetBool();
      }
      else if (e.Matches("RenameIfExists")) {
        if (e.IsQuery())
          return GetRenameIfExists() ? "True" : "False";

        SetRenameIfExists(e.GetBool());
      }
      else if (e.Matches("ThumbnailFormat")) {
        if (e.IsQuery())
          return string.Concat(GetThumbnailFormat()) ?? "";

        SetThumbnailFormat(e.GetInt());
      }
      else if (e.Matches("ThumbnailMode")) {
        if (e.IsQuery())
          return string.Concat(GetThumbnailMode()) ?? "";

        SetThumbnailMode(e.GetInt());
      }
      else if (e.Matches("ThumbnailSize")) {
        if (e.IsQuery())
          return string.Concat(GetThumbnailSize()) ?? "";

        SetThumbnailSize(e.GetInt());
      }
      else {
        // Names this class does not know, including sets of the query-only account names, are
        // resolved by the base.
        return base.ReadConfiguration(e);
      }

      return "";
    }

    public void AddCustomHeader(string e, string o) {
      AddHeaderValue(customHeaders, e, o, false);
    }

    /// <summary>
    /// The source may be a slash path or a bare id but not an id with a path after it. The
    /// destination may be a path or an id with a path, and a bare id only when renameIfExists is
    /// on. Returns the id of the new copy from the response metadata.
    /// </summary>
    public string CopyResource(string e, string o) {
      TextBuffer @as = new TextBuffer();
      TextBuffer by = new TextBuffer();

      NormalizePath("FromResource", e, true, false, true, false, false, @as);
      NormalizePath("ToResourcePath", o, true, true, renameIfExists, false, false, by);
      CopyOrMove(@as.Value(), by.Value(), true);
      AppendPath(MetadataIdPath);
      return GetText();
    }

    /// <summary>
    /// Before the request an "id:…/name" path is rewritten to a real path by ResolveIdPath, which
    /// costs one extra metadata request. Returns the new folder's id.
    /// </summary>
    public string CreateFolder(string e) {
      TextBuffer o = new TextBuffer();

      NormalizePath("NewFolderPath", e, true, true, false, false, false, o);
      ResolveIdPath(o);
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(PathParameter, o.Value());
      WriteBool(AutorenameParameter, renameIfExists);
      bodyWriter.EndObject();
      SendMethodRequest(CreateFolderUrl, 2, bodyWriter.ToJson());
      AppendPath(MetadataIdPath);
      return GetText();
    }

    /// <summary>
    /// Returns the url field of the response. The scratch buffer o first holds the visibility name
    /// and is then reused for the password.
    /// </summary>
    public string CreateLink(string e) {
      TextBuffer o = new TextBuffer();

      NormalizePath("Resource", e, true, true, true, false, false, o);

      // The constants compare against 2 and 0: visibility 2 (password) requires a non-empty
      // CreateLinkPassword.
      if (createLinkVisibility == AccessTypeTraverseOnly && createLinkPassword.Length() == ListModeResources)
        throw new EngineException(202, "Must set CreateLinkPassword before calling this method when CreateLinkVisibility is set to 2.");

      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(PathParameter, o.Value());
      bodyWriter.WriteName("settings");
      bodyWriter.BeginObject();
      FormatVisibility(createLinkVisibility, o);
      WriteProperty("requested_visibility", o.Value());
      // The password is sent only for visibility 2. For any other visibility an empty string is
      // written here, and WriteNonEmpty then leaves link_password out.
      o.Assign(createLinkVisibility == AccessTypeTraverseOnly ? createLinkPassword.Value() : "");
      WriteNonEmpty("link_password", o.Value(), 2);
      WriteNonEmpty("expires", createLinkExpiration.Value(), 2);
      bodyWriter.EndObject();
      bodyWriter.EndObject();
      SendMethodRequest(CreateSharedLinkUrl, 2, bodyWriter.ToJson());
      AppendPath("/json/url");
      return GetText();
    }

    /// <summary>
    /// Sends parent_rev when IfRevision is set. The PermanentlyDelete setting chooses between the
    /// permanent delete endpoint and the normal delete endpoint.
    /// </summary>
    public void DeleteResource(string e) {
      TextBuffer o = new TextBuffer();

      NormalizePath("Resource", e, true, true, true, false, false, o);
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(PathParameter, o.Value());
      WriteNonEmpty("parent_rev", ifRevision.Value(), 2);
      bodyWriter.EndObject();
      SendMethodRequest(permanentlyDelete ? PermanentlyDeleteUrl : DeleteUrl, 2, bodyWriter.ToJson());
    }

    /// <summary>
    /// Accepts paths, ids, ids with paths and "rev:" values. Gets the resource's metadata from the
    /// resources cache or the server. Folders are downloaded as a zip. Files with an export format
    /// use the export endpoint, and the other files use the endpoint chosen by DownloadType.
    /// </summary>
    public void DownloadFile(string e) {
      TextBuffer o = new TextBuffer();

      NormalizePath("Resource", e, true, true, true, true, false, o);

      AccountRecord @as = new AccountRecord();
      LookupResource(o.Value(), @as);

      // ParseResource stores the resource type through SetRevision, so 1 here means the resource
      // is a folder.
      bool id = @as.GetRevision() == ResourceTypeFolder;

      if (id && ! allowFolderDownloads)
        throw new EngineException(ErrorTransferStopped, "The AllowDownloadFolders configuration setting must be enabled before attempting to download a folder resource.");

      // export_as is stored through SetLastLabel. A non-empty value marks a file that must go
      // through the export endpoint.
      bool by = ! id && SafeLength(@as.GetLastLabel()) > 0;

      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(PathParameter, o.Value());

      // Thumbnail options go into the argument only for thumbnail downloads of files.
      if (! id && downloadType == DownloadTypeThumbnail) {
        FormatThumbnailFormat(thumbnailFormat, o);
        WriteProperty("format", o.Value());
        FormatThumbnailMode(thumbnailMode, o);
        WriteProperty(ModeParameter, o.Value());
        FormatThumbnailSize(thumbnailSize, o);
        WriteProperty("size", o.Value());
      }

      bodyWriter.EndObject();
      SetOptionalHeader(ArgHeader, bodyWriter.ToJson());

      if (id) {
        DownloadFrom(DownloadZipUrl, false);
        return;
      }

      // When saving to a named local file, the export extension is appended unless the name
      // already ends with it, compared case-insensitively. Example: "report" with export_as "docx"
      // becomes "report.docx", and "Report.DOCX" is left unchanged.
      if (by && LocalFile.TextLength() > 0 && DownloadStream == null) {
        TextBuffer ce = new TextBuffer();
        TextBuffer @in = new TextBuffer();
        ce.Assign(".");
        ce.Append(@as.GetLastLabel());
        ce.ToLowerCase();
        @in.Assign(LocalFile.ToText());
        @in.ToLowerCase();

        if (! @in.EndsWith(ce.Value())) {
          LocalFile.AppendText(".");
          LocalFile.AppendText(@as.GetLastLabel());
          OnLocalFileChanged(LocalFile);
        }
      }

      switch (downloadType) {
      case DownloadTypeFile:
        // The flag handed to DownloadFrom is true only for a plain file download. Exports,
        // thumbnails, previews and zips all pass false.
        DownloadFrom(by ? ExportUrl : DownloadUrl, ! by);
        break;
      case DownloadTypeThumbnail:
        DownloadFrom(GetThumbnailUrl, false);
        break;
      case DownloadTypePreview:
        DownloadFrom(GetPreviewUrl, false);
        break;
      }
    }

    /// <summary>
    /// Two requests fill the same profile: current account, then space usage. DebugLogging is on
    /// throughout so TransmitData keeps the log buffers of both, and the finally block switches it
    /// off again even if a call throws.
    /// </summary>
    public void GetAccountInfo() {
      try {
        DebugLogging = true;
        ClearLogBuffers();
        account.ResetProfile();
        omitContentType = true;
        SendMethodRequest(GetCurrentAccountUrl, 2, "");
        ParseAccount(account);
        // Set again because ClearSession at the end of the first request reset the flag. Both
        // requests go out with an empty body.
        omitContentType = true;
        SendMethodRequest(GetSpaceUsageUrl, 2, "");
        ParseSpaceUsage(account);
      }
      finally {
        DebugLogging = false;
      }
    }

    /// <summary>
    /// Asks for the current cursor without listing, using the same path, recursion, deleted,
    /// mounted and limit options as a listing. The result becomes NextChangeMarker, which also
    /// clears ResourceMarker. A response without a cursor stores an empty marker.
    /// </summary>
    public void GetCurrentChangeMarker(string e) {
      TextBuffer o = new TextBuffer();

      NormalizePath("FolderResource", e, true, true, true, false, true, o);

      TextBuffer @as = new TextBuffer();
      @as.Assign(ListFolderUrl);
      @as.Append("/get_latest_cursor");
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(PathParameter, o.Value());
      WriteBool(RecursiveParameter, recurseSubfolders);
      WriteBool(IncludeDeletedParameter, includeDeleted);
      WriteBool(IncludeMountedParameter, includeMounted);

      if (maxResults > 0)
        WriteInt(LimitParameter, maxResults);

      bodyWriter.EndObject();
      SendMethodRequest(@as.Value(), 2, bodyWriter.ToJson());
      SetNextChangeMarker(ExistsAt(CursorPath) ? GetText() : "");
    }

    /// <summary>
    /// Always queries the server rather than the cache. Replaces the resources list with the single
    /// record and raises one ResourceList event.
    /// </summary>
    public void GetResourceInfo(string e) {
      TextBuffer o = new TextBuffer();

      NormalizePath("Resource", e, true, true, true, true, false, o);

      AccountRecord @as = new AccountRecord();
      FetchMetadata(o.Value(), @as);

      resources.Clear();
      resources.Add(@as);

      // Argument order follows ParseResource's storage: id, name, path_lower, type,
      // server_modified, size, access, revision, content_hash and the deleted flag.
      FireResourceList(@as.GetShortLabel(), @as.GetCodeLabel(), @as.GetKeyLabel(), @as.GetRevision(), @as.GetLongLabel(), @as.GetCreatedStamp(), @as.GetOrderIndex(), @as.GetGroupLabel(), @as.GetMiddleLabel(), @as.GetIsActive());
    }

    /// <summary>
    /// Lists from ResourceMarker, or from the change marker when recursing. An empty folder value
    /// is allowed and lists the root.
    /// </summary>
    public void ListResources(string e) {
      TextBuffer o = new TextBuffer();
      NormalizePath("FolderResource", e, true, true, true, false, true, o);
      ListEntries(ListModeResources, o.Value(), "");
    }

    /// <summary>
    /// Same listing as ListResources, but it pages only through FolderMarker and never touches the
    /// change marker.
    /// </summary>
    public void ListFolder(string e) {
      TextBuffer o = new TextBuffer();
      NormalizePath("FolderResource", e, true, true, true, false, true, o);
      ListEntries(ListModeFolder, o.Value(), "");
    }

    /// <summary>
    /// A file is required here: ids and slash paths are accepted, but an empty value or an id with
    /// a path is rejected.
    /// </summary>
    public void ListRevisions(string e) {
      TextBuffer o = new TextBuffer();
      NormalizePath("FileResource", e, true, true, true, false, false, o);
      ListEntries(ListModeRevisions, o.Value(), "");
    }

    /// <summary>
    /// The request body holds the stored cursor when one exists, otherwise the path. With neither,
    /// the body is empty and the content type is left off. The list is cleared unless
    /// AccumulatePages is on and this call continued a cursor.
    /// </summary>
    public void ListSharedLinks(string e) {
      TextBuffer o = new TextBuffer();
      NormalizePath("Resource", e, true, true, true, false, true, o);
      BeginRoot();

      if (sharedLinksMarker.Length() > 0) {
        bodyWriter.BeginObject();
        WriteProperty(CursorParameter, sharedLinksMarker.Value());
        bodyWriter.EndObject();
      }
      else if (o.Length() > 0) {
        bodyWriter.BeginObject();
        WriteProperty(PathParameter, o.Value());
        bodyWriter.EndObject();
      }
      else {
        omitContentType = true;
      }

      SendMethodRequest(ListSharedLinksUrl, 2, bodyWriter.ToJson());
      if (! AccumulatePages || sharedLinksMarker.Length() == 0)
        sharedLinks.Clear();

      ParseSharedLinks();
      // Keeps the cursor only while has_more is true, so the marker is empty after the last page.
      SetSharedLinksMarker(ExistsAt(HasMorePath) && IsTrue() && ExistsAt(CursorPath) ? GetText() : "");
    }

    /// <summary>
    /// Same path rules as CopyResource. allow_ownership_transfer is sent instead of
    /// allow_shared_folder, and no id is returned.
    /// </summary>
    public void MoveResource(string e, string o) {
      TextBuffer @as = new TextBuffer();
      TextBuffer by = new TextBuffer();

      NormalizePath("FromResource", e, true, false, true, false, false, @as);
      NormalizePath("ToResourcePath", o, true, true, renameIfExists, false, false, by);
      CopyOrMove(@as.Value(), by.Value(), false);
    }

    /// <summary>
    /// The revision must be a "rev:" value and the destination a slash path. The 4-character prefix
    /// is stripped before sending, so "rev:a1b2" goes out as "a1b2". Returns the id from the
    /// response.
    /// </summary>
    public string RestoreResource(string e, string o) {
      TextBuffer @as = new TextBuffer();
      TextBuffer by = new TextBuffer();

      NormalizePath("Revision", e, false, false, false, true, false, @as);
      NormalizePath("ToResourcePath", o, true, false, false, false, false, by);
      @as.RemoveLeading(4);
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty("rev", @as.Value());
      WriteProperty(PathParameter, by.Value());
      bodyWriter.EndObject();
      SendMethodRequest(RestoreUrl, 2, bodyWriter.ToJson());
      AppendPath(JsonIdPath);
      return GetText();
    }

    /// <summary>
    /// Only checks that the URL is non-empty; it is sent as given inside the JSON body.
    /// </summary>
    public void RevokeLink(string e) {
      RequireNonEmpty(e, "Invalid value provided for SharedLink.");
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty("url", e);
      bodyWriter.EndObject();
      SendRequestWithData(RevokeSharedLinkUrl, 2, bodyWriter.ToJson(), false);
    }

    /// <summary>
    /// o is the query text. The folder may be empty, in which case no path option is written.
    /// </summary>
    public void Search(string e, string o) {
      TextBuffer @as = new TextBuffer();
      NormalizePath("FolderResource", e, true, true, true, false, true, @as);
      ListEntries(ListModeSearch, @as.Value(), o);
    }

    /// <summary>
    /// Only method codes 1 and 2 pass the check, which the error message names as GET and POST. The
    /// path is joined onto ApiUrl with exactly one slash added if missing. The response goes into
    /// resourceData and, when IsPredicateMatch holds, is also delivered as text.
    /// </summary>
    public void SendCustomRequest(string e, string o, string @as) {
      int by = ParseHttpMethod(e, 2);

      if (by != ListModeFolder && by != ListModeRevisions)
        throw new EngineException(202, "HttpMethod must be GET or POST.");

      if (SafeLength(o) == 0)
        throw new EngineException(202, "RequestPath must not be empty.");

      TextBuffer ce = new TextBuffer();
      ce.Assign(ApiUrl);

      // Indexing is in range here because the empty path was rejected just above.
      if (o[0] != '/')
        ce.AppendChar('/');

      ce.Append(o);

      if (SafeLength(@as) == 0)
        omitContentType = true;

      StartTransferInternal(false, -1L, false);
      SendRequestWithData(ce.Value(), by, @as, false);
      CompleteTransfer(resourceData, false);

      if (IsPredicateMatch()) {
        TextBuffer @do = new TextBuffer();
        ReadResponseText(@do);
        DeliverResponse(@do);
      }
    }

    /// <summary>
    /// The mode is update when IfRevision is set, overwrite when the base Overwrite flag is on and
    /// renaming is off, and add otherwise. A bare id is accepted as the target only for update and
    /// overwrite. Returns the id of the stored file.
    /// </summary>
    public string UploadFile(string e) {
      TextBuffer o = new TextBuffer();

      if (ifRevision.Length() > 0)
        o.Assign("update");
      else if (! renameIfExists && Overwrite)
        o.Assign("overwrite");
      else
        o.Assign("add");

      TextBuffer @as = new TextBuffer();
      NormalizePath("NewFileResource", e, true, true, ! o.Matches("add"), false, false, @as);
      UploadResource(@as.Value(), o.Value());
      AppendPath(JsonIdPath);
      return GetText();
    }

    /// <summary>
    /// Long-polls for changes after NextChangeMarker. The request timeout is raised to the server
    /// wait plus 90 seconds, so 30 becomes 120, and the old timeout is restored even on failure.
    /// The request is sent without Authorization. Returns true when the response reports changes.
    /// </summary>
    public bool WaitForChanges(int e) {
      if (e < 30 || e > 480)
        throw new EngineException(202, "Timeout must be a value in the range 30-480 (inclusive).");

      if (nextChangeMarker.Length() == 0)
        throw new EngineException(202, "NextChangeMarker must be populated before calling this method.");

      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(CursorParameter, nextChangeMarker.Value());
      WriteInt("timeout", e);
      bodyWriter.EndObject();

      bool o = false;
      int @as = GetTimeout();

      try {
        SetTimeout(e + 90);
        omitAuthorization = true;
        SendMethodRequest(LongpollUrl, 2, bodyWriter.ToJson());
        o = ExistsAt("/json/changes") && IsTrue();
      }
      finally {
        SetTimeout(@as);
      }

      return o;
    }

    /// <summary>
    /// Writes the upload argument into by. A chunked commit (offset above 0 with FireEventsEnabled)
    /// is wrapped as {"cursor":{session_id,offset},"commit":{…}}. Otherwise the fields form one
    /// flat object.
    /// </summary>
    private void BuildUploadArgument(string e, string o, long @as, TextBuffer by) {
      BeginRoot();
      bodyWriter.BeginObject();

      if (@as > 0 && FireEventsEnabled) {
        if (uploadSessionId.Length() == 0)
          throw new EngineException(ErrorInvalidState, "UploadSessionId must be set before attempting to commit a resumable upload.");

        bodyWriter.WriteName(CursorParameter);
        bodyWriter.BeginObject();
        WriteProperty("session_id", uploadSessionId.Value());
        WriteLong(OffsetParameter, @as);
        bodyWriter.EndObject();
        bodyWriter.WriteName("commit");
        bodyWriter.BeginObject();
      }

      WriteProperty(PathParameter, e);

      // Update mode is a nested object holding the tag and the expected revision. The other modes
      // are plain strings.
      if (CompareText(o, "update") == 0) {
        bodyWriter.WriteName(ModeParameter);
        bodyWriter.BeginObject();
        WriteProperty(".tag", o);
        WriteProperty("update", ifRevision.Value());
        bodyWriter.EndObject();
      }
      else {
        WriteProperty(ModeParameter, o);
      }

      WriteBool(AutorenameParameter, renameIfExists);
      // Converted from DateFormat to DropboxDateFormat. When either the time or DateFormat is
      // empty, the value passes through unchanged, and an empty value is left out.
      WriteNonEmpty("client_modified", ConvertDate(clientModifiedTime.Value(), dateFormat.Value(), DropboxDateFormat), 2);
      WriteBool("mute", muteFileUploads);
      bodyWriter.EndObject();

      // Closes the outer wrapper object opened for the commit form.
      if (@as > 0 && FireEventsEnabled)
        bodyWriter.EndObject();

      by.Assign(bodyWriter.ToJson());
    }

    private void NormalizePath(string e, string o, bool @as, bool by, bool ce, bool @do, bool id, TextBuffer @if) {
      TextBuffer @in = new TextBuffer();
      @in.Assign(o);

      // "docs/" becomes "docs", and "/" becomes empty, which is accepted only when empty values
      // are allowed.
      if (@in.Length() > 0 && @in.CharAt(@in.Length() - 1) == '/')
        @in.Slice(0, @in.Length() - 1);

      if ((id && @in.Length() == 0) || (by && IsIdWithPath(@in.Value())) || (ce && IsId(@in.Value())) || (@do && IsRevision(@in.Value()))) {
        @if.Assign(@in.Value());
        return;
      }

      // When the value already starts with "/", it is appended to whatever @if holds, so callers
      // pass a fresh empty buffer. Example: "docs" becomes "/docs", while "/a/id:b" fails because
      // it contains "id:".
      if (@as && @in.Length() > 0) {
        if (@in.CharAt(0) != '/')
          @if.Assign("/");

        @if.Append(@in.Value());

        if (IsValidPath(@if.Value()))
          return;

        @if.Clear();
      }

      @in.Format("Invalid value \"%s\" provided for the '%s' parameter.", o, e);
      throw new EngineException(ErrorMissingValue, @in.Value());
    }

    private void CopyOrMove(string e, string o, bool @as) {
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty("from_path", e);
      WriteProperty("to_path", o);
      WriteBool(AutorenameParameter, renameIfExists);
      WriteBool(@as ? "allow_shared_folder" : "allow_ownership_transfer", @as ? allowCopySharedFolders : allowOwnershipTransfers);
      bodyWriter.EndObject();
      SendMethodRequest(@as ? CopyUrl : MoveUrl, 2, bodyWriter.ToJson());
    }

    /// <summary>
    /// The caller's extra headers are saved first. When StartByte is above 0 a range line is added,
    /// e.g. StartByte 1024 yields "Range: bytes=1024-". The original headers and the transfer state
    /// are restored in finally, and CompleteTransfer runs only after a request that did not throw.
    /// </summary>
    private void DownloadFrom(string e, bool o) {
      TextBuffer @as = new TextBuffer();
      TextBuffer by = new TextBuffer();
      by.Assign(GetOtherHeaders());

      try {
        ResumeOrRestart(o);

        if (StartByte > 0) {
          @as.Assign(GetOtherHeaders());

          // Makes sure the added range line starts on its own header line.
          if (@as.Length() > 0 && ! @as.EndsWith(HeaderLineEnd))
            @as.Append(HeaderLineEnd);

          @as.Append("Range: bytes=");
          @as.AppendNumber(StartByte);
          @as.Append("-\r\n");
          SetOtherHeaders(@as.Value());
        }

        omitContentType = true;
        StartTransfer(o);
        SendRequestWithData(e, 2, "", false);
      }
      finally {
        SetOtherHeaders(by.Value());
        ResetTransfer();
      }

      CompleteTransfer(resourceData, o);
    }

    /// <summary>
    /// Finds a listed record whose id, lower-case path or revision matches e, which covers every
    /// form NormalizePath lets through for downloads. Returns null for an empty value or when
    /// nothing matches.
    /// </summary>
    private AccountRecord FindCachedResource(string e) {
      if (SafeLength(e) == 0)
        return null;

      for (int o = 0; o < resources.Count(); o++) {
        AccountRecord @as = (AccountRecord) resources.Get(o);

        if (CompareText(e, @as.GetShortLabel()) == 0 || ComparePath(e, @as.GetKeyLabel()) == 0 || CompareText(e, @as.GetGroupLabel()) == 0)
          return @as;
      }

      return null;
    }

    /// <summary>
    /// Fills o from a cached record when one matches, and issues a metadata request only when none
    /// does.
    /// </summary>
    private void LookupResource(string e, AccountRecord o) {
      AccountRecord @as = FindCachedResource(e);

      if (@as != null) {
        o.CopyFrom(@as);
        return;
      }

      FetchMetadata(e, o);
    }

    /// <summary>
    /// Returns e unchanged when the value or either format is empty, so timestamps stay in server
    /// format until DateFormat is set.
    /// </summary>
    private string ConvertDate(string e, string o, string @as) {
      if (SafeLength(e) == 0 || SafeLength(o) == 0 || SafeLength(@as) == 0)
        return e;

      TimestampConverter by = new TimestampConverter(e, o);
      return by.Format(@as);
    }

    private int ParseAccountType(string e) {
      if (CompareText(e, AccountTypeBasicName) == 0)
        return AccountTypeBasic;

      if (CompareText(e, AccountTypeProName) == 0)
        return AccountTypePro;

      return AccountTypeBusiness;
    }

    private int ParseVisibility(string e) {
      if (CompareText(e, VisibilityPublicName) == 0)
        return VisibilityPublic;

      if (CompareText(e, VisibilityTeamOnlyName) == 0)
        return VisibilityTeamOnly;

      if (CompareText(e, VisibilityPasswordName) == 0)
        return VisibilityPassword;

      if (CompareText(e, VisibilityTeamAndPasswordName) == 0)
        return VisibilityTeamAndPassword;

      return VisibilitySharedFolderOnly;
    }

    private void FormatVisibility(int e, TextBuffer o) {
      switch (e) {
      case VisibilityTeamOnly:
        o.Assign(VisibilityTeamOnlyName);
        break;
      case VisibilityPassword:
        o.Assign(VisibilityPasswordName);
        break;
      case VisibilityTeamAndPassword:
        o.Assign(VisibilityTeamAndPasswordName);
        break;
      case VisibilitySharedFolderOnly:
        o.Assign(VisibilitySharedFolderOnlyName);
        break;
      default:
        o.Assign(VisibilityPublicName);
        break;
      }
    }

    /// <summary>
    /// 1 writes the PathParameter text and 2 the IdParameter text. Any other value throws, so
    /// ListEntries resolves mode 0 before calling this.
    /// </summary>
    private void FormatRevisionsMode(int e, TextBuffer o) {
      if (e == 1) {
        o.Assign(PathParameter);
        return;
      }

      if (e == 2) {
        o.Assign(IdParameter);
        return;
      }

      throw new EngineException(ErrorInvalidState, "Invalid list revisions mode.");
    }

    private void FormatFileStatus(int e, TextBuffer o) {
      if (e == StatusIndexDeleted) {
        o.Assign(StatusDeletedName);
        return;
      }

      o.Assign(StatusActiveName);
    }

    /// <summary>
    /// Requests metadata for one path, id or revision, honoring IncludeDeleted, and parses the
    /// whole response object into o. This replaces the parsed response any caller was reading.
    /// </summary>
    protected internal void FetchMetadata(string e, AccountRecord o) {
      BeginRoot();
      bodyWriter.BeginObject();
      WriteProperty(PathParameter, e);
      WriteBool(IncludeDeletedParameter, includeDeleted);
      bodyWriter.EndObject();
      SendMethodRequest(GetMetadataUrl, 2, bodyWriter.ToJson());
      ParseResource("/json", o);
    }

    private void FormatThumbnailFormat(int e, TextBuffer o) {
      if (e == ThumbnailFormatPng) {
        o.Assign(ThumbnailFormatPngName);
        return;
      }

      o.Assign(ThumbnailFormatJpegName);
    }

    private void FormatThumbnailMode(int e, TextBuffer o) {
      switch (e) {
      case ThumbnailModeBestfit:
        o.Assign(ThumbnailModeBestfitName);
        break;
      case ThumbnailModeFitOneBestfit:
        o.Assign(ThumbnailModeFitOneBestfitName);
        break;
      default:
        o.Assign(ThumbnailModeStrictName);
        break;
      }
    }

    /// <summary>
    /// There is no case for code 1, so it reaches the default and gets w64h64, which is the right
    /// name for that code. Other unmatched values get the same name.
    /// </summary>
    private void FormatThumbnailSize(int e, TextBuffer o) {
      switch (e) {
      case ThumbnailSize32x32:
        o.Assign(ThumbnailSize32x32Name);
        break;
      case ThumbnailSize128x128:
        o.Assign(ThumbnailSize128x128Name);
        break;
      case ThumbnailSize256x256:
        o.Assign(ThumbnailSize256x256Name);
        break;
      case ThumbnailSize480x320:
        o.Assign(ThumbnailSize480x320Name);
        break;
      case ThumbnailSize640x480:
        o.Assign(ThumbnailSize640x480Name);
        break;
      case ThumbnailSize960x640:
        o.Assign(ThumbnailSize960x640Name);
        break;
      case ThumbnailSize1024x768:
        o.Assign(ThumbnailSize1024x768Name);
        break;
      case ThumbnailSize2048x1536:
        o.Assign(ThumbnailSize2048x1536Name);
        break;
      default:
        o.Assign(ThumbnailSize64x64Name);
        break;
      }
    }

    /// <summary>
    /// True for an empty string, or for a value of two or more characters that starts with "/" and
    /// contains no "id:". "/" alone fails.
    /// </summary>
    private bool IsValidPath(string e) {
      int o = SafeLength(e);
      return o == 0 || (o > 1 && ComparePrefix("/", e, 1) == 0 && ! e.Contains("id:"));
    }

    /// <summary>
    /// Needs more than six characters, the "id:" prefix and a slash at index 4 or later. IndexOf
    /// from index 4 returns -1 or an index of at least 4, so only the -1 case fails. Example:
    /// "id:ab/c" passes and "id:abc" fails.
    /// </summary>
    private bool IsIdWithPath(string e) {
      return SafeLength(e) > 6 && ComparePrefix("id:", e, 3) == 0 && ! (e.IndexOf('/', 4) < 4);
    }

    /// <summary>
    /// A bare id: the "id:" prefix, at least one more character and no slash anywhere, e.g. "id:a".
    /// </summary>
    private bool IsId(string e) {
      return SafeLength(e) > 3 && ComparePrefix("id:", e, 3) == 0 && e.IndexOf('/') == -1;
    }

    /// <summary>
    /// Requires at least one character after the "rev:" prefix, so "rev:" alone is rejected.
    /// </summary>
    private bool IsRevision(string e) {
      return SafeLength(e) > 4 && ComparePrefix("rev:", e, 4) == 0;
    }

    private void ListEntries(int e, string o, string @as) {
      TextBuffer by = new TextBuffer();
      TextBuffer ce = new TextBuffer();
      bool @do = false;

      BeginRoot();
      bodyWriter.BeginObject();

      switch (e) {
      case ListModeResources:
      // Folder mode reads only FolderMarker. Resource mode also takes part in change tracking
      // through nextChangeMarker.
      case ListModeFolder: {
        TextBuffer id = new TextBuffer();

        if (e == ListModeFolder) {
          @do = folderMarker.Length() > 0;
          id.CopyFrom(folderMarker);
        }
        else {
          @do = resourceMarker.Length() > 0;
          // In resource mode a paging marker takes precedence. Without one, only a recursive
          // (change) listing sends the stored change marker as the cursor, so it returns changes
          // since that marker; a folder listing lists the folder. @do stays false, so the list is
          // rebuilt.
          id.CopyFrom(@do || ! recurseSubfolders ? resourceMarker : nextChangeMarker);
        }

        by.Assign(ListFolderUrl);

        // With a cursor, only the cursor is sent to the continue endpoint. The path and the
        // listing options are not sent.
        if (id.Length() > 0) {
          by.Append("/continue");
          WriteProperty(CursorParameter, id.Value());
        }
        else {
          WriteProperty(PathParameter, o);
          WriteBool(RecursiveParameter, recurseSubfolders);
          WriteBool(IncludeDeletedParameter, includeDeleted);
          WriteBool(IncludeMountedParameter, includeMounted);

          if (maxResults > 0)
            WriteInt(LimitParameter, maxResults);
        }
        break;
      }
      case ListModeRevisions: {
        // Mode 0 picks the id mode for a bare id and the path mode otherwise, e.g. "id:abc" gives
        // 2 and "/a.txt" gives 1.
        int @if = listRevisionsMode != 0 ? listRevisionsMode : IsId(o) ? 2 : 1;

        by.Assign(ListRevisionsUrl);
        FormatRevisionsMode(@if, ce);
        WriteProperty(PathParameter, o);
        WriteProperty(ModeParameter, ce.Value());

        // Revision listings never page: @do stays false, so the list is always rebuilt.
        if (maxRevisionResults > 0)
          WriteInt(LimitParameter, maxRevisionResults);
        break;
      }
      case ListModeSearch:
        // A stored search cursor replaces the query, and its results count as a continued page.
        if (searchMarker.Length() > 0) {
          @do = true;
          by.Assign(SearchContinueUrl);
          WriteProperty(CursorParameter, searchMarker.Value());
        }
        else {
          StringList @in = new StringList();

          by.Assign(SearchUrl);
          WriteProperty(QueryParameter, @as);
          bodyWriter.WriteName("options");
          bodyWriter.BeginObject();
          WriteNonEmpty(PathParameter, o, 2);
          FormatFileStatus(searchMode, ce);
          WriteProperty("file_status", ce.Value());
          WriteBool("filename_only", searchFilenameOnly);
          // Categories and extensions come from comma-separated settings such as "pdf,docx", and
          // each array is written only when it has entries.
          ExtractPathSegments(searchCategories.Value(), ",", @in);
          WriteChildrenIfAny("file_categories", @in, 2);
          ExtractPathSegments(searchExtensions.Value(), ",", @in);
          WriteChildrenIfAny("file_extensions", @in, 2);

          if (maxSearchResults > 0)
            WriteInt("max_results", maxSearchResults);

          bodyWriter.EndObject();
        }
        break;
      }

      bodyWriter.EndObject();
      SendMethodRequest(by.Value(), 2, bodyWriter.ToJson());

      // Results are appended only when AccumulatePages is on, the mode matches the previous
      // listing and a cursor was continued. Example: folder page 1 clears the list, and page 2
      // from FolderMarker appends to it.
      if (! AccumulatePages || lastListMode != e || ! @do)
        resources.Clear();

      ParseResources();

      if (e != ListModeRevisions) {
        bool @is = ExistsAt(HasMorePath) && IsTrue();

        switch (e) {
        case ListModeResources:
          // While has_more is true the cursor becomes ResourceMarker. On the last page it becomes
          // NextChangeMarker instead, ready for WaitForChanges or a recursive change listing.
          SetResourceMarker(@is && ExistsAt(CursorPath) ? GetText() : "");
          SetNextChangeMarker(! @is && ExistsAt(CursorPath) ? GetText() : "");
          break;
        case ListModeFolder:
          SetFolderMarker(@is && ExistsAt(CursorPath) ? GetText() : "");
          break;
        case ListModeSearch:
          SetSearchMarker(@is && ExistsAt(CursorPath) ? GetText() : "");
          break;
        }
      }

      // Recorded even for revisions, so a following paged listing of another mode starts a fresh
      // list.
      lastListMode = e;
    }

    /// <summary>
    /// Copies each field present in the response onto the profile through the setter shown. Absent
    /// fields keep the values left by ResetProfile in GetAccountInfo. The account type tag is
    /// stored as its code through SetFlagCount.
    /// </summary>
    private void ParseAccount(ProfileRecord e) {
      if (ExistsAt("/json/country"))
        e.SetName(GetText());

      if (ExistsAt("/json/name/display_name"))
        e.SetEmail(GetText());

      if (ExistsAt("/json/email"))
        e.SetPhone(GetText());

      if (ExistsAt("/json/name/given_name"))
        e.SetAddress(GetText());

      if (ExistsAt("/json/root_info/home_path"))
        e.SetRegion(GetText());

      if (ExistsAt("/json/root_info/home_namespace_id"))
        e.SetCity(GetText());

      if (ExistsAt("/json/account_id"))
        e.SetPostal(GetText());

      if (ExistsAt("/json/name/surname"))
        e.SetCountry(GetText());

      if (ExistsAt("/json/root_info/root_namespace_id"))
        e.SetTitle(GetText());

      if (ExistsAt("/json/team/id"))
        e.SetNote(GetText());

      if (ExistsAt("/json/team_member_id"))
        e.SetTag(GetText());

      if (ExistsAt("/json/team/name"))
        e.SetUrl(GetText());

      if (ExistsAt("/json/account_type/.tag"))
        e.SetFlagCount(ParseAccountType(GetText()));
    }

    /// <summary>
    /// used goes to LastStamp. For an individual allocation the allocated amount goes to
    /// ThirdCount. For a team allocation the team's allocated and used amounts go to FirstCount and
    /// SecondCount, and the member's own allocation to ThirdCount.
    /// </summary>
    private void ParseSpaceUsage(ProfileRecord e) {
      if (ExistsAt("/json/used"))
        e.SetLastStamp(ReadLong());

      AppendPath("/json/allocation/.tag");

      if (CompareText("individual", GetText()) == 0) {
        if (ExistsAt("/json/allocation/allocated"))
          e.SetThirdCount(ReadLong());
      }
      else {
        if (ExistsAt("/json/allocation/allocated"))
          e.SetFirstCount(ReadLong());

        if (ExistsAt("/json/allocation/used"))
          e.SetSecondCount(ReadLong());

        if (ExistsAt("/json/allocation/user_within_team_space_allocated"))
          e.SetThirdCount(ReadLong());

        // A team member whose own allocation is 0 takes the team's allocation instead, e.g.
        // allocated 5000 with a member value of 0 gives ThirdCount 5000.
        if (e.GetThirdCount() == 0)
          e.SetThirdCount(e.GetFirstCount());
      }
    }

    /// <summary>
    /// Search responses nest each record under matches/[n]/metadata/metadata, and the other
    /// listings keep them in entries/[n]. Indexes are 1-based up to the child count of whichever
    /// array was selected. Each record is appended and raised as an event, and the caller decides
    /// whether the list was cleared first.
    /// </summary>
    private void ParseResources() {
      TextBuffer e = new TextBuffer();
      bool o = ExistsAt("/json/is_deleted") && IsTrue();
      bool @as = ExistsAt("/json/matches");

      if (! @as)
        AppendPath("/json/entries");

      int by = GetChildCount();

      for (int ce = 1; ce <= by; ce++) {
        AccountRecord @do = new AccountRecord();
        e.Format(@as ? "/json/matches/[%d]/metadata/metadata" : "/json/entries/[%d]", ce);
        ParseResource(e.Value(), @do);

        // A top-level is_deleted flag marks every entry of the response as deleted.
        if (o)
          @do.SetIsActive(true);

        resources.Add(@do);
        FireResourceList(@do.GetShortLabel(), @do.GetCodeLabel(), @do.GetKeyLabel(), @do.GetRevision(), @do.GetLongLabel(), @do.GetCreatedStamp(), @do.GetOrderIndex(), @do.GetGroupLabel(), @do.GetMiddleLabel(), @do.GetIsActive());
      }
    }

    /// <summary>
    /// The tag decides the deleted flag (stored through SetIsActive) and the type: "deleted" sets
    /// the flag, and a folder tag makes type 1. A missing tag leaves a file. Deleted entries keep
    /// only name and path. Other entries also get id, access and sharing ids, and files
    /// additionally get dates, export format, hash, revision and size.
    /// </summary>
    private void ParseResource(string e, AccountRecord o) {
      TextBuffer @as = new TextBuffer();
      bool by = true;

      if (ExistsAtSuffix(e, "/.tag")) {
        @as.Assign(GetText());
        o.SetIsActive(@as.Matches(StatusDeletedName));
        by = ! @as.Matches(FolderParameter);
      }

      o.SetRevision(by ? ResourceTypeFile : ResourceTypeFolder);

      if (ExistsAtSuffix(e, "/name"))
        o.SetCodeLabel(GetText());

      if (ExistsAtSuffix(e, "/path_lower"))
        o.SetKeyLabel(GetText());

      if (o.GetIsActive())
        return;

      if (ExistsAtSuffix(e, "/id"))
        o.SetShortLabel(GetText());

      // Read-write is the default whenever no sharing flag applies. Traverse-only and no-access
      // are checked only for folders and take precedence over read-only.
      o.SetOrderIndex(AccessTypeReadWrite);

      if (ExistsAtSuffix(e, "/sharing_info")) {
        if (! by && ExistsAtSuffix(e, "/sharing_info/traverse_only") && IsTrue())
          o.SetOrderIndex(AccessTypeTraverseOnly);
        else if (! by && ExistsAtSuffix(e, "/sharing_info/no_access") && IsTrue())
          o.SetOrderIndex(AccessTypeNoAccess);
        else if (ExistsAtSuffix(e, "/sharing_info/read_only") && IsTrue())
          o.SetOrderIndex(AccessTypeReadOnly);

        if (! by && ExistsAtSuffix(e, "/sharing_info/shared_folder_id"))
          o.SetOwnerLabel(GetText());

        if (ExistsAtSuffix(e, "/sharing_info/parent_shared_folder_id"))
          o.SetAltLabel(GetText());
      }

      if (by) {
        if (ExistsAtSuffix(e, "/client_modified"))
          o.SetFirstLabel(ConvertDate(GetText(), DropboxDateFormat, dateFormat.Value()));

        if (ExistsAtSuffix(e, "/export_info/export_as"))
          o.SetLastLabel(GetText());

        if (ExistsAtSuffix(e, "/content_hash"))
          o.SetMiddleLabel(GetText());

        if (ExistsAtSuffix(e, "/server_modified"))
          o.SetLongLabel(ConvertDate(GetText(), DropboxDateFormat, dateFormat.Value()));

        // The "rev:" prefix is added so the stored revision passes IsRevision and can go straight
        // to SetIfRevision or RestoreResource. An empty rev leaves exactly four characters and is
        // not stored.
        if (ExistsAtSuffix(e, "/rev")) {
          @as.Assign("rev:");
          @as.Append(GetText());

          if (@as.Length() > 4)
            o.SetGroupLabel(@as.Value());
        }

        if (ExistsAtSuffix(e, "/size"))
          o.SetCreatedStamp(ReadLong());
      }
    }

    /// <summary>
    /// Appends one record per entry of links, 1-based, and raises a SharedLinkList event for each.
    /// </summary>
    private void ParseSharedLinks() {
      TextBuffer e = new TextBuffer();
      AppendPath("/json/links");

      int o = GetChildCount();

      for (int @as = 1; @as <= o; @as++) {
        ListingRecord by = new ListingRecord();
        e.Format("/json/links/[%d]", @as);
        ParseSharedLink(e.Value(), by);
        sharedLinks.Add(by);
        // Arguments in event order: url, name, id, path, type, visibility and expiry, matching
        // where ParseSharedLink stored each field.
        FireSharedLinkList(by.GetRemarkLine(), by.GetDetailLine(), by.GetSummaryLine(), by.GetSourceLine(), by.GetSizeCount(), by.GetOffsetCount(), by.GetTitleLine());
      }
    }

    /// <summary>
    /// A link without a tag throws ErrorGeneral. A tag equal to FileParameter gives type 0 and any
    /// other tag gives 1. The can_revoke flag is kept through SetIsOpen.
    /// </summary>
    private void ParseSharedLink(string e, ListingRecord o) {
      if (! ExistsAtSuffix(e, "/.tag"))
        throw new EngineException(ErrorGeneral, "Cannot parse shared link.");

      o.SetSizeCount(CompareText(FileParameter, GetText()) == 0 ? ResourceTypeFile : ResourceTypeFolder);

      if (ExistsAtSuffix(e, "/link_permissions/can_revoke"))
        o.SetIsOpen(IsTrue());

      if (ExistsAtSuffix(e, "/expires"))
        o.SetTitleLine(GetText());

      if (ExistsAtSuffix(e, "/id"))
        o.SetSummaryLine(GetText());

      if (ExistsAtSuffix(e, "/name"))
        o.SetDetailLine(GetText());

      if (ExistsAtSuffix(e, "/path_lower"))
        o.SetSourceLine(GetText());

      if (ExistsAtSuffix(e, "/url"))
        o.SetRemarkLine(GetText());

      if (ExistsAtSuffix(e, "/link_permissions/resolved_visibility/.tag"))
        o.SetOffsetCount(ParseVisibility(GetText()));
    }

    /// <summary>
    /// Rewrites "id:…/rest" into a real path by fetching the id's metadata and putting its
    /// lower-case path in place of the id. Example: "id:abc/new" becomes "/projects/new" when the
    /// id resolves to "/projects". Other values are left unchanged.
    /// </summary>
    private void ResolveIdPath(TextBuffer e) {
      if (! IsIdWithPath(e.Value()))
        return;

      TextBuffer o = new TextBuffer();
      AccountRecord @as = new AccountRecord();
      o.Assign(e.Value());
      o.Slice(0, o.IndexOf('/'));
      FetchMetadata(o.Value(), @as);
      e.Replace(o.Value(), @as.GetKeyLabel());
    }

    /// <summary>
    /// Sends e with write mode o. Data is passed through ProcessCrypto into a temporary file when
    /// HasPendingData holds, and the upload length becomes that file's size. The upload goes
    /// through a session when the length is above 0 and FireEventsEnabled is on, otherwise in one
    /// request. Content type, extra headers, transfer flags and logging are restored in finally,
    /// and any temporary file is deleted there.
    /// </summary>
    private void UploadResource(string e, string o) {
      if (FireEventsEnabled && StartByte > 0 && uploadSessionId.Length() == 0)
        throw new EngineException(ErrorResumeEncryptedStream, "UploadSessionId must be set before attempting to resume an upload.");

      ValidateLocalFileReadable();

      TextBuffer @as = new TextBuffer();
      bool by = false;
      long ce = GetRemainingLength(resourceData);

      if (ce > 0 || UploadStream != null) {
        if (HasPendingData()) {
          ReadTempPath(@as);
          ProcessCrypto(@as.Value(), true, resourceData, UploadStream);
          by = true;
          ce = GetFileLength(@as.Value());
        }
      }

      TextBuffer @do = new TextBuffer();
      TextBuffer id = new TextBuffer();
      int @if = GetTransferFlags();

      try {
        @do.Assign(GetContentType());
        id.Assign(GetOtherHeaders());
        ClearLogBuffers();
        SetContentType(OctetStreamMimeType);
        DebugLogging = true;

        TextBuffer @in = new TextBuffer();

        // TransferChunks hands each chunk to OnChunk, which opens or extends the session. The
        // finish request then carries the cursor/commit argument built with the final length, and
        // the session id is dropped afterwards.
        if (ce > 0 && FireEventsEnabled) {
          SetTransferFlags(0);
          TransferChunks(ce, resourceData, @as.Value());
          BuildUploadArgument(e, o, ce, @in);
          SetOptionalHeader(ArgHeader, @in.Value());
          SendMethodRequest(UploadSessionFinishUrl, 2, "");
          uploadSessionId.Clear();
        }
        else {
          BuildUploadArgument(e, o, ce, @in);
          SetOptionalHeader(ArgHeader, @in.Value());
          UploadSingle(ce, @as.Value());
        }
      }
      finally {
        if (by)
          DeleteFileQuietly(@as.Value());

        SetContentType(@do.Value());
        SetOtherHeaders(id.Value());
        SetTransferFlags(@if);
        DebugLogging = false;
        ClearSession();
      }
    }

    /// <summary>
    /// Reports progress against length e. When ResolveTarget accepts o, the in-memory buffer is
    /// sent, and otherwise a request with an empty body goes out. Progress state is reset even on
    /// failure.
    /// </summary>
    private void UploadSingle(long e, string o) {
      try {
        BeginProgress(e);

        if (ResolveTarget(o))
          TransmitData(UploadUrl, 2, resourceData.GetBytes(), resourceData.Count(), true);
        else
          SendMethodRequest(UploadUrl, 2, "");
      }
      finally {
        ResetProgressState();
      }
    }

    /// <summary>
    /// The first chunk opens a session at the start endpoint and stores the returned session id; a
    /// response without one throws ErrorGeneral. Later chunks go to the append endpoint with the
    /// session id and current StartByte as their cursor. StartByte then grows by the chunk size,
    /// e.g. from 0 to 4096 after a 4096-byte chunk.
    /// </summary>
    protected internal override void OnChunk(ByteBuffer e, long o) {
      bool @as = uploadSessionId.Length() == 0;

      if (! @as) {
        TextBuffer by = new TextBuffer();
        by.Format("{\"cursor\":{\"session_id\":\"%s\",\"offset\":%lld}}", uploadSessionId.Value(), StartByte);
        SetOptionalHeader(ArgHeader, by.Value());
      }

      TransmitData(@as ? UploadSessionStartUrl : UploadSessionAppendUrl, 2, e.GetBytes(), e.Count(), @as);

      if (@as) {
        if (! ExistsAt("/json/session_id"))
          throw new EngineException(ErrorGeneral, "Failed to create upload session.");

        uploadSessionId.Assign(GetText());
      }

      StartByte += e.Count();
    }

    /// <summary>
    /// Builds the final URL from e. Custom headers are applied, the query of e is moved into
    /// optional headers, and every optional header is then appended as a URL-encoded query
    /// parameter, "?" before the first and "&amp;" before the rest. With skipExtraHeaders set the
    /// trimmed URL is used unchanged.
    /// </summary>
    private void BuildRequestUrl(string e, TextBuffer o) {
      o.Assign(e);
      o.Trim();

      if (skipExtraHeaders)
        return;

      int @as;

      for (int by = 0; by < customHeaders.Count(); by++) {
        StringPair ce = (StringPair) customHeaders.Get(by);
        SetOptionalHeader(ce.GetFirst(), ce.GetSecond());
      }

      @as = o.IndexOf('?');

      if (@as > -1) {
        StringList @do = new StringList();
        ExtractPathSegments(o.SubstringFrom(@as + 1), "&", @do);
        o.Slice(0, @as);

        TextBuffer id = new TextBuffer();
        TextBuffer @if = new TextBuffer();

        // "x=1" becomes name x with value "1", and "y" without "=" becomes y with an empty value.
        // A part starting with "=" has no name and is skipped.
        for (int @in = 0; @in < @do.Count(); @in++) {
          id.Assign(@do.Get(@in));
          int @is = id.IndexOf('=');

          if (@is < 0 || @is >= id.Length() - 1)
            @if.Clear();
          else if (@is > 0) {
            @if.Assign(id.SubstringFrom(@is + 1));
            id.Slice(0, @is);
          }
          else {
            continue;
          }

          SetOptionalHeader(id.Value(), @if.Value());
        }
      }

      for (int on = 0; on < OptionalHeaders.Count(); on++) {
        StringPair op = (StringPair) OptionalHeaders.Get(on);
        o.AppendChar(on > 0 ? '&' : '?');
        o.AppendUrlEncoded(op.GetFirst());
        o.AppendChar('=');
        o.AppendUrlEncoded(op.GetSecond());
      }
    }

    /// <summary>
    /// Sends one request. A negative length means the whole array. When the one-shot flags ask for
    /// it, Authorization or Content-Type is blanked and restored afterwards, but only if it was
    /// non-empty. Log buffers are cleared unless DebugLogging is on, and ClearSession resets the
    /// flags whether or not the request threw.
    /// </summary>
    protected internal override void TransmitData(string e, int o, byte[] @as, int by, bool ce) {
      if (by < 0)
        by = @as.Length;
  
      TextBuffer @do = new TextBuffer();
      TextBuffer id = new TextBuffer();
      TextBuffer @if = new TextBuffer();
  
      try {
        if (omitAuthorization) {
          id.Assign(GetAuthorization());
          SetAuthorization("");
        }
        if (omitContentType) {
          @if.Assign(GetContentType());
          SetContentType("");
        }
        
        BuildRequestUrl(e, @do);
        SetRequestUrl(@do.Value());
        SetRequestBody(@as, 0, by);
        PerformRequest(o, ce);
      }
      finally {
        if (id.Length() > 0)
          SetAuthorization(id.Value());

        if (@if.Length() > 0)
          SetContentType(@if.Value());

        if (! DebugLogging)
          ClearLogBuffers();

        LogRequestResponse();
        ClearSession();
      }
    }

    /// <summary>
    /// Resets the one-shot switches before the base clears its own per-request state.
    /// </summary>
    protected internal override void ClearSession() {
      omitAuthorization = false;
      omitContentType = false;
      skipExtraHeaders = false;
      base.ClearSession();
    }

    /// <summary>
    /// Always throws. The message has the form "Server Error [tag]", followed by user_message, or
    /// else by error_summary ended with a period. If the body cannot be parsed, the raw text is
    /// used. Messages naming an invalid or expired access token throw ErrorStreamUnsupported, and
    /// all others throw ErrorGeneral.
    /// </summary>
    protected internal override void HandleErrorBody(TextBuffer e) {
      TextBuffer o = new TextBuffer();
      BeginWriteBody();

      try {
        rootWriter.Load(e.Value());
        rootWriter.Parse();
        rootWriter.Select("/json/error/.tag");
        o.Format("Server Error [%s]", GetText());

        if (ExistsAt("/json/user_message"))
          o.AppendFormat(": %s", GetText());
        else if (ExistsAt("/json/error_summary")) {
          o.AppendFormat(": %s", GetText());
          o.TerminateWith('.');
        }
      }
      catch (System.Exception) {
        o.AssignText(e.AsString());
      }

      if (o.Contains("invalid_access_token") || o.Contains("expired_access_token"))
        throw new EngineException(ErrorStreamUnsupported, o.Value());

      throw new EngineException(ErrorGeneral, o.Value());
    }
    
    /// <summary>
    /// Forwards fragment progress, including the interrupt array the target may set, to
    /// eventTarget. Without a target nothing happens.
    /// </summary>
    public override void CheckAbort(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (eventTarget != null)
        eventTarget.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
    }

    /// <summary>
    /// Calls that arrive through the interface are routed to CheckAbort, so both entry points reach
    /// eventTarget the same way.
    /// </summary>
    void ICloudComponent.FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      this.CheckAbort(fragmentNumber, fragmentCount, interrupt);
    }

    /// <summary>
    /// Passes the record's fields on to eventTarget. The event is dropped when no target was given
    /// to the constructor.
    /// </summary>
    public void FireResourceList(string id, string name, string path, int resourceType, string modifiedTime, long size, int accessType, string revision, string hash, bool deleted) {
      if (eventTarget != null)
        eventTarget.FireResourceList(id, name, path, resourceType, modifiedTime, size, accessType, revision, hash, deleted);
    }

    /// <summary>
    /// Like FireResourceList, this forwards to eventTarget and drops the event when no target was
    /// given.
    /// </summary>
    public void FireSharedLinkList(string url, string name, string id, string path, int resourceType, int visibility, string expires) {
      if (eventTarget != null)
        eventTarget.FireSharedLinkList(url, name, id, path, resourceType, visibility, expires);
    }
  }
}
