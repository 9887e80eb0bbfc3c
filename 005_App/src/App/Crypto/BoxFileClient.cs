/*
 * Wraps the Box REST API for files, folders, metadata, shared links, locks, thumbnails and
 * uploads. Public methods check "f:"/"d:"-prefixed ids, build an endpoint URL with
 * BuildResourceUrl and a JSON body through bodyWriter, then send it with the inherited
 * SendMethodRequest. The overridden TransmitData turns OptionalHeaders and queryParameters into
 * the final query string, and ClearSession resets the one-shot per-request flags afterwards.
 * Responses are read through the inherited JSON path reader into ObjectMetadata, ListingFilter and
 * TransferState records held in resources, metadataItems and account, and each parsed item is
 * raised as an event. Uploads use either one multipart POST or a chunked upload session whose
 * state (resumeUrl, StartByte, FragmentSize) is kept between calls so it can be resumed, inspected
 * or cancelled.
 */
using SharedCore;
using System;

namespace App.Crypto {
    // This class wraps the functionality for working with Box files and folders.
    internal class BoxFileClient : JsonPathNode, IBoxEvents, IAsyncComponent, IComponentConfig {
        /// <summary>
        /// Role codes stored in the account record by ParseRole; any role text other than "admin"
        /// or "coadmin" maps to RoleUser.
        /// </summary>
        private const int RoleUser = 0;
        private const int RoleCoadmin = 1;
        private const int RoleAdmin = 2;

        private const string RoleUserText = "user";
        private const string RoleCoadminText = "coadmin";
        private const string RoleAdminText = "admin";

        /// <summary>
        /// Account status codes produced by ParseStatus, with StatusActive as the fallback;
        /// StatusActiveText is also compared with a resource's item_status to decide whether it is
        /// trashed.
        /// </summary>
        private const int StatusActive = 0;
        private const int StatusInactive = 1;
        private const int StatusCannotDeleteEdit = 2;
        private const int StatusCannotDeleteEditUpload = 3;

        private const string StatusActiveText = "active";
        private const string StatusInactiveText = "inactive";

        private const string StatusCannotDeleteEditText = "cannot_delete_edit";
        private const string StatusCannotDeleteEditUploadText = "cannot_delete_edit_upload";

        /// <summary>
        /// Scope and template used by CreateMetadata, UpdateMetadata and DeleteMetadata when the
        /// caller passes an empty value; SendMetadataItems also treats this exact pair differently
        /// when typing values.
        /// </summary>
        private const string DefaultScope = "global";
        private const string DefaultTemplate = "properties";

        /// <summary>
        /// Values stored with SetFlags on ObjectMetadata; ParseResource gives both file and
        /// file_version entries ResourceTypeFile.
        /// </summary>
        private const int ResourceTypeFile = 0;
        private const int ResourceTypeFolder = 1;

        /// <summary>
        /// Prefixed id used whenever a folder id argument is empty; StripPrefix turns it into the
        /// bare "0" that request bodies carry.
        /// </summary>
        protected internal const string RootFolderId = "d:0";
        /// <summary>
        /// Pseudo-id for the trash; it carries the folder prefix so BuildResourceUrl routes it to
        /// the folders endpoint.
        /// </summary>
        private const string TrashFolderId = "d:trash";

        /// <summary>
        /// Modes passed to ListItems; lastListMode remembers the previous one so folder and trash
        /// markers are only reused within the same mode.
        /// </summary>
        private const int ListFolder = 0;
        private const int ListSearch = 1;
        private const int ListTrash = 2;
        private const int ListVersions = 3;

        /// <summary>
        /// Values of downloadType, on which DownloadFile branches.
        /// </summary>
        private const int DownloadContentType = 0;
        private const int DownloadThumbnailType = 1;

        private const string ThumbnailJpg = "jpg";
        private const string ThumbnailPng = "png";

        /// <summary>
        /// Method codes handed to the send routines; most call sites pass the bare numbers, e.g. 1
        /// for GET, 2 for POST, 5 for PUT and 6 for DELETE.
        /// </summary>
        private const int HttpMethodNone = 0;
        private const int HttpMethodGet = 1;
        private const int HttpMethodPost = 2;
        private const int HttpMethodHead = 3;
        private const int HttpMethodOther = 4;
        private const int HttpMethodPut = 5;
        private const int HttpMethodDelete = 6;

        /// <summary>
        /// FormatThumbnailSize picks one of these by the thumbnailSize index 0 to 6, e.g. index 3
        /// gives "128"; SetThumbnailSize rejects indexes outside that range.
        /// </summary>
        private const string ThumbnailSize32 = "32";
        private const string ThumbnailSize64 = "64";
        private const string ThumbnailSize94 = "94";
        private const string ThumbnailSize128 = "128";
        private const string ThumbnailSize160 = "160";
        private const string ThumbnailSize256 = "256";
        private const string ThumbnailSize320 = "320";

        /// <summary>
        /// SendRequest appends its request path to ApiBaseUrl; the other URLs are used directly or
        /// extended with a bare id and a sub-path.
        /// </summary>
        private const string ApiBaseUrl = "https://api.box.com/2.0";
        private const string UploadUrl = "https://upload.box.com/api/2.0/files";
        private const string CurrentUserUrl = "https://api.box.com/2.0/users/me";

        private const string FilesUrl = "https://api.box.com/2.0/files";
        private const string FoldersUrl = "https://api.box.com/2.0/folders";

        private const string SearchUrl = "https://api.box.com/2.0/search";

        /// <summary>
        /// Comma-separated lists sent as the fields query parameter; both can be replaced through
        /// the DefaultAccountFields and DefaultResourceFields settings.
        /// </summary>
        private const string DefaultAccountFieldList = "address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type";
        private const string DefaultResourceFieldList = "content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type";

        /// <summary>
        /// Printf-style templates filled by TextBuffer.Format: ContentRangeHeaders by OnChunk for
        /// each upload fragment, the two part templates by UploadSimple for the multipart body.
        /// </summary>
        private const string ContentRangeHeaders = "Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n";
        private const string AttributesPartHeaders = "Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n";
        private const string FilePartHeaders = "Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n";

        /// <summary>
        /// Shared link access levels; FormatAccess and ParseAccess convert between these and the
        /// API text, with open as the fallback in both directions.
        /// </summary>
        private const int AccessOpen = 0;
        private const int AccessCompany = 1;
        private const int AccessCollaborators = 2;

        private const string AccessOpenText = "open";
        private const string AccessCompanyText = "company";
        private const string AccessCollaboratorsText = "collaborators";

        /// <summary>
        /// JSON Patch operation names, chosen by FormatPatchOp from a metadata item's kind (1 for
        /// add through 6 for test).
        /// </summary>
        private const string PatchOpAdd = "add";
        private const string PatchOpReplace = "replace";
        private const string PatchOpCopy = "copy";
        private const string PatchOpMove = "move";
        private const string PatchOpRemove = "remove";
        private const string PatchOpTest = "test";

        /// <summary>
        /// Codes raised by this class: 700 when a thumbnail is not ready, 701 when an update has no
        /// operation to send, and 702 when an error body mentions a trashed item, which
        /// FetchResource catches.
        /// </summary>
        private const int ErrorThumbnailNotReady = 700;
        private const int ErrorNoMetadataOperations = 701;
        private const int ErrorItemTrashed = 702;

        /// <summary>
        /// Resource ids handled here carry one of these two-character prefixes; AddPrefix adds them
        /// to ids from responses and StripPrefix removes them for URLs and bodies.
        /// </summary>
        private const string FolderPrefix = "d:";
        private const string FilePrefix = "f:";

        private const string ParentField = "parent";
        private const string SharedLinkField = "shared_link";

        /// <summary>
        /// Sync state codes; ParseSyncState recognises three texts, while FormatSyncState only
        /// writes synced and not_synced and clears the buffer for the rest.
        /// </summary>
        private const int SyncStateNone = 0;
        private const int SyncStateSynced = 1;
        private const int SyncStateNotSynced = 2;
        private const int SyncStatePartial = 3;

        private const string SyncedText = "synced";
        private const string NotSyncedText = "not_synced";
        private const string PartiallySyncedText = "partially_synced";

        #region Private handles

        /// <summary>
        /// Event receiver; null when the constructor's first argument does not implement
        /// IBoxEvents, in which case the Fire and CheckAbort methods do nothing.
        /// </summary>
        private IBoxEvents events;
        /// <summary>
        /// Hasher shared by every ComputeHash call, which resets and reconfigures it each time.
        /// </summary>
        private HashStream hasher;
        /// <summary>
        /// Multipart encoder reused by UploadSimple, which resets it before building each body.
        /// </summary>
        private MultipartBody multipart;

        #endregion

        #region Private fields

        /// <summary>
        /// Access index 0 to 2 written into new shared links; when it is 2 no permissions object is
        /// sent.
        /// </summary>
        private int createLinkAccess;
        private bool createLinkAllowDownloads;
        private int downloadType;
        /// <summary>
        /// When true, UploadSimple hashes the content and sends the result as a Content-MD5 header.
        /// </summary>
        private bool hashSimpleUploads;
        /// <summary>
        /// -1 means no limit parameter is sent; ListItems adds it only when it is positive.
        /// </summary>
        private int maxResults;
        private int maxSearchResults;
        private int thumbnailFormat;
        private int thumbnailSize;
        /// <summary>
        /// Holds the parsed current-user properties; ParseAccount spreads the response fields over
        /// TransferState slots, e.g. max_upload_size into Position.
        /// </summary>
        private TransferState account = new TransferState();
        /// <summary>
        /// ListingFilter records from GetMetadata; an item's kind marks a pending patch operation
        /// and is set back to 0 once the item has been sent.
        /// </summary>
        private ObjectList metadataItems = new ObjectList();
        /// <summary>
        /// Name/value pairs added to the query string of each request unless omitQueryParameters is
        /// set for that request.
        /// </summary>
        private ObjectList queryParameters = new ObjectList();
        /// <summary>
        /// ObjectMetadata records from the last listing or fetch; RefreshResource and DeleteFile
        /// look ids up here before asking the server.
        /// </summary>
        private ObjectList resources = new ObjectList();
        private TextBuffer createLinkExpiration = new TextBuffer();
        private TextBuffer createLinkPassword = new TextBuffer();
        private TextBuffer accountFields = new TextBuffer();
        private TextBuffer resourceFields = new TextBuffer();
        /// <summary>
        /// Comma-separated metadataItems indexes that fix which patch operations UpdateMetadata
        /// sends and in what order.
        /// </summary>
        private TextBuffer metadataUpdateOrder = new TextBuffer();
        /// <summary>
        /// One-shot flag: when set, TransmitData sends the request with an empty content type;
        /// ClearSession resets it.
        /// </summary>
        private bool omitContentType;
        private ByteBuffer uploadData = new ByteBuffer();
        /// <summary>
        /// Paging marker shared by folder listings, where it is a marker, and trash listings, where
        /// it is an offset; ListItems reuses it only when the mode matches lastListMode.
        /// </summary>
        private TextBuffer nextMarker = new TextBuffer();
        /// <summary>
        /// Session URL of a chunked upload; fragment, status, parts, commit and cancel requests are
        /// all sent to it or below it.
        /// </summary>
        private TextBuffer resumeUrl = new TextBuffer();
        /// <summary>
        /// One-shot flag that keeps BuildRequestUrl from adding queryParameters; cleared by
        /// ClearSession unless holdSession is set.
        /// </summary>
        private bool omitQueryParameters;
        /// <summary>
        /// -1 matches no list mode, so the first listing of any mode never reuses a stored folder
        /// or trash marker.
        /// </summary>
        private int lastListMode;
        /// <summary>
        /// Retry-After header value from the last thumbnail download; non-empty means the thumbnail
        /// was not returned yet.
        /// </summary>
        private TextBuffer retryAfter = new TextBuffer();
        private TextBuffer searchMarker = new TextBuffer();
        private TextBuffer clientCreatedTime = new TextBuffer();
        private TextBuffer clientModifiedTime = new TextBuffer();
        private TextBuffer uploadExpiration = new TextBuffer();
        private TextBuffer versionId = new TextBuffer();
        /// <summary>
        /// While true, ClearSession leaves the one-shot flags and the base session state in place;
        /// FetchResource sets it around its possible retry.
        /// </summary>
        private bool holdSession;
        private TextBuffer versionsMarker = new TextBuffer();
        /// <summary>
        /// When set, UploadSimple encodes the multipart body into this path instead of memory and
        /// deletes the file afterwards.
        /// </summary>
        private TextBuffer uploadTempFile = new TextBuffer();
        #endregion

        #region Constructors and initialization

        /// <summary>
        /// Both arguments are handed to the helper hasher and multipart encoder, which must exist
        /// before Initialize resets them.
        /// </summary>
        public BoxFileClient(object e, object o) : base(e, o) {
            if (e is IBoxEvents) events = (IBoxEvents)e;

            hasher = new HashStream(e, o);
            multipart = new MultipartBody(e, o);
            Initialize();
        }

        /// <summary>
        /// Puts every setting back to its default and empties the cached lists, markers and
        /// upload-session texts; called by the constructor and by Reset.
        /// </summary>
        private void Initialize() {
            createLinkAccess = 0;
            createLinkAllowDownloads = true;
            downloadType = 0;
            // -1 stands for no known part size; ParseUploadSession replaces it with the session's
            // part_size.
            FragmentSize = -1;
            hashSimpleUploads = false;
            omitContentType = false;
            omitQueryParameters = false;
            // No listing has run yet, so the next folder or trash listing starts from its first
            // page.
            lastListMode = -1;
            maxResults = -1;
            maxSearchResults = -1;
            holdSession = false;
            thumbnailFormat = 0;
            thumbnailSize = 0;

            // JSON is the default request type; methods that need another one change it and
            // restore the saved value in a finally block.
            SetRequestContentType(JsonMimeType);
            SetTransferMode(1);

            account.Reset();
            createLinkExpiration.Clear();
            createLinkPassword.Clear();
            accountFields.Set(DefaultAccountFieldList);
            resourceFields.Set(DefaultResourceFieldList);
            hasher.Reset();
            metadataItems.Clear();
            metadataUpdateOrder.Clear();
            multipart.Reset();
            queryParameters.Clear();
            resources.Clear();
            uploadData.Clear();
            nextMarker.Clear();
            resumeUrl.Clear();
            retryAfter.Clear();
            searchMarker.Clear();
            uploadTempFile.Clear();
            clientCreatedTime.Clear();
            clientModifiedTime.Clear();
            uploadExpiration.Clear();
            versionId.Clear();
            versionsMarker.Clear();
        }
        #endregion

        #region Public methods
        // Returns the user account properties.
        public TransferState GetAccountInfo() {
            return account;
        }

        // The access level used when creating shared links.
        public int GetCreateLinkAccess() {
            return createLinkAccess;
        }

        /// <summary>
        /// Accepts only 0, 1 or 2 (open, company, collaborators); any other value throws code 202
        /// and leaves the setting unchanged.
        /// </summary>
        public void SetCreateLinkAccess(int e) {
            if (e < 0 || e > 2) {
                throw new EngineException(202, "CreateLinkAccess must be set to 0, 1, or 2.");
            }

            createLinkAccess = e;
        }

        // Whether a download fetches the file content (0) or a thumbnail (1).
        public int GetDownloadType() {
            return downloadType;
        }

        /// <summary>
        /// Only 0 (content) and 1 (thumbnail) are accepted; other values throw 202.
        /// </summary>
        public void SetDownloadType(int e) {
            if (e < 0 || e > 1) {
                throw new EngineException(202, "DownloadType must be set to 0 or 1.");
            }

            downloadType = e;
        }

        // Indicates the number of results to return per page.
        public int GetMaxResults() {
            return maxResults;
        }

        public void SetMaxResults(int e) {
            // Because && binds tighter than ||, this rejects 0, negatives other than -1 and
            // anything above MaxPageSize; for example -1 and 500 pass, 0 throws.
            if (e != -1 && e < 1 || e > MaxPageSize) {
                throw new EngineException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            }

            maxResults = e;
        }

        // How many items to return per page of search results.
        public int GetMaxSearchResults() {
            return maxSearchResults;
        }

        public void SetMaxSearchResults(int e) {
            // Same rule with a ceiling of 200: -1 turns the limit off, 1 to 200 is sent as the
            // limit, 0 or 201 throws.
            if (e != -1 && e < 1 || e > 200) {
                throw new EngineException(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
            }

            maxSearchResults = e;
        }

        // Returns the list of metadata items returned from a call to one of the "list" methods.
        public ObjectList GetMetadataItems() {
            return metadataItems;
        }

        // Returns the extra query parameters added with AddQueryParameter.
        public ObjectList GetQueryParameters() {
            return queryParameters;
        }

        // Raw data used for an upload when neither a stream nor a local file is set.
        public byte[] GetUploadData() {
            return uploadData.ToArray();
        }

        public void SetUploadData(byte[] e) {
            // The stored bytes are the last-choice content source for ComputeHash and UploadSimple
            // and count toward the upload size.
            uploadData.SetBytes(e);
        }

        // Marker for retrieving the next page of a folder listing.
        public string GetNextMarker() {
            return nextMarker.ToText();
        }

        public void SetNextMarker(string e) {
            // Setting this and listing the same kind of folder again fetches the following page;
            // an empty value starts from the first page.
            nextMarker.Set(e);
        }

        // Returns the list of resource classification items returned from one of the "list" methods.
        public ObjectList GetResourceList() {
            return resources;
        }

        // Gets the session URL for an in-progress resumable upload.
        public string GetResumeUrl() {
            return resumeUrl.ToText();
        }

        public void SetResumeUrl(string e) {
            // Set this to inspect, resume or cancel an earlier upload session; CancelUploadSession
            // and GetUploadSessionStatus require it.
            resumeUrl.Set(e);
        }

        // Offset for retrieving the next page of search results.
        public string GetSearchQuery() {
            return searchMarker.ToText();
        }

        public void SetSearchQuery(string e) {
            // Stored search offset; ListItems sends it when non-empty and UpdateNextOffset
            // rewrites it after each search.
            searchMarker.Set(e);
        }

        // The image format to use for thumbnails.
        public int GetThumbnailFormat() {
            return thumbnailFormat;
        }

        public void SetThumbnailFormat(int e) {
            if (e < 0 || e > 1) {
                throw new EngineException(202, "ThumbnailFormat must be set to 0 or 1");
            }
            thumbnailFormat = e;
        }

        // The minimum width and height to request when downloading a thumbnail.
        public int GetThumbnailSize() {
            return thumbnailSize;
        }

        public void SetThumbnailSize(int e) {
            // The index selects a pixel size in FormatThumbnailSize, so only 0 to 6 are valid.
            if (e < 0 || e > 6) {
                throw new EngineException(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
            }

            thumbnailSize = e;
        }

        // Offset for retrieving the next page of a file's versions.
        public string GetVersionsMarker() {
            return versionsMarker.ToText();
        }

        public void SetVersionsMarker(string e) {
            // ListItems sends this as the offset of a version listing and UpdateNextOffset
            // rewrites it after each page.
            versionsMarker.Set(e);
        }
        #endregion

        // Resets the component to its initial state
        public override void Reset() {
            // Base state is reset first, then this class's own defaults are reapplied.
            base.Reset();
            Initialize();
        }

        // Reads or writes a configuration setting by name.
        protected internal override string ReadConfiguration(ArgumentReader e) {
            // For a get each branch returns the current text; for a set it stores the value and
            // falls through to the final empty return. Names not matched here, and get-only names
            // used for a set, go on to base.ReadConfiguration.
            if (e.NameIs("AccountMaxFileSize") && e.IsGet()) {
                // ParseAccount stores max_upload_size in the account record's Position slot.
                return "" + account.GetPosition();
            }
            else if (e.NameIs("ClientCreatedTime")) {
                if (e.IsGet()) {
                    return clientCreatedTime.ToText();
                }
                clientCreatedTime.Set(e.GetValue());
            }
            else if (e.NameIs("ClientModifiedTime")) {
                if (e.IsGet()) {
                    return clientModifiedTime.ToText();
                }
                clientModifiedTime.Set(e.GetValue());
            }
            else if (e.NameIs("CreateLinkAccess")) {
                if (e.IsGet()) {
                    return "" + GetCreateLinkAccess();
                }
                // Goes through the setter so an out-of-range value throws.
                SetCreateLinkAccess(e.GetIntValue());
            }
            else if (e.NameIs("CreateLinkAllowDownloads")) {
                if (e.IsGet()) {
                    // Booleans are reported as the texts "True" and "False".
                    if (!createLinkAllowDownloads) {
                        return "False";
                    }
                    return "True";
                }
                createLinkAllowDownloads = e.GetBoolValue();
            }
            else if (e.NameIs("CreateLinkExpiration")) {
                if (e.IsGet()) {
                    return createLinkExpiration.ToText();
                }
                createLinkExpiration.Set(e.GetValue());
            }
            else if (e.NameIs("CreateLinkPassword")) {
                if (e.IsGet()) {
                    return createLinkPassword.ToText();
                }
                createLinkPassword.Set(e.GetValue());
            }
            else if (e.NameIs("DefaultAccountFields")) {
                if (e.IsGet()) {
                    return accountFields.ToText();
                }
                accountFields.Set(e.GetValue());
            }
            else if (e.NameIs("DefaultResourceFields")) {
                if (e.IsGet()) {
                    return resourceFields.ToText();
                }
                resourceFields.Set(e.GetValue());
            }
            else if (e.NameIs("HashSimpleUploads")) {
                if (e.IsGet()) {
                    if (!hashSimpleUploads) {
                        return "False";
                    }
                    return "True";
                }
                hashSimpleUploads = e.GetBoolValue();
            }
            else if (e.NameIs("MaxResults")) {
                if (e.IsGet()) {
                    return "" + GetMaxResults();
                }
                SetMaxResults(e.GetIntValue());
            }
            else if (e.NameIs("MaxSearchResults")) {
                if (e.IsGet()) {
                    return "" + GetMaxSearchResults();
                }
                SetMaxSearchResults(e.GetIntValue());
            }
            else if (e.NameIs("MetadataUpdateOrder")) {
                if (e.IsGet()) {
                    return metadataUpdateOrder.ToText();
                }
                metadataUpdateOrder.Set(e.GetValue());
            }
            else if (e.NameIs("ResourceClientCreatedTime") && e.IsGet()) {
                int index = e.GetIndex();

                // Indexed reads check the index against the current resources list, so an index
                // from an older listing throws ErrorAuxiliary rather than reading past the end.
                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores content_created_at in the Identifier slot.
                return ((ObjectMetadata)resources.ItemAt(index)).GetIdentifier();
            }
            else if (e.NameIs("ResourceClientModifiedTime") && e.IsGet()) {
                int index = e.GetIndex();

                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores content_modified_at in the DisplayName slot.
                return ((ObjectMetadata)resources.ItemAt(index)).GetDisplayName();
            }
            else if (e.NameIs("ResourceExpirationTime") && e.IsGet()) {
                int index = e.GetIndex();

                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores expires_at in the OwnerName slot.
                return ((ObjectMetadata)resources.ItemAt(index)).GetOwnerName();
            }
            else if (e.NameIs("ResourcePurgeTime") && e.IsGet()) {
                int index = e.GetIndex();

                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores purged_at in the Parent slot.
                return ((ObjectMetadata)resources.ItemAt(index)).GetParent();
            }
            else if (e.NameIs("ResourceSharedLinkCanDownload") && e.IsGet()) {
                int index = e.GetIndex();

                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores the shared link's can_download permission in the IsFolder
                // slot, so this reports download permission, not the resource type.
                if (!((ObjectMetadata)resources.ItemAt(index)).GetIsFolder()) {
                    return "False";
                }
                return "True";
            }
            else if (e.NameIs("ResourceSharedLinkDownloadURL") && e.IsGet()) {
                int index = e.GetIndex();

                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores the shared link's download_url in the Category slot.
                return ((ObjectMetadata)resources.ItemAt(index)).GetCategory();
            }
            else if (e.NameIs("ResourceSharedLinkExpiration") && e.IsGet()) {
                int index = e.GetIndex();

                if (index < 0 || index >= resources.Size()) {
                    throw new EngineException(ErrorAuxiliary, "Invalid index.");
                }
                // ParseResource stores the shared link's unshared_at in the Extension slot.
                return ((ObjectMetadata)resources.ItemAt(index)).GetExtension();
            }
            else if (e.NameIs("RetryAfter")) {
                if (e.IsGet()) {
                    return retryAfter.ToText();
                }
                retryAfter.Set(e.GetValue());
            }
            else if (e.NameIs("ThumbnailFormat")) {
                if (e.IsGet()) {
                    return "" + GetThumbnailFormat();
                }
                SetThumbnailFormat(e.GetIntValue());
            }
            else if (e.NameIs("ThumbnailSize")) {
                if (e.IsGet()) {
                    return "" + GetThumbnailSize();
                }
                SetThumbnailSize(e.GetIntValue());
            }
            else if (e.NameIs("UploadExpDate") && e.IsGet()) {
                // Read-only: the session expiry recorded by ParseUploadSession.
                return uploadExpiration.ToText();
            }
            else if (e.NameIs("UploadFragmentSize") || e.NameIs("FragmentSize")) {
                if (e.IsGet()) {
                    // Both names read the part size that ParseUploadSession takes from the
                    // session; it is -1 when no session is known.
                    return "" + FragmentSize;
                }
            }
            else if (e.NameIs("UploadTempFile")) {
                if (e.IsGet()) {
                    return uploadTempFile.ToText();
                }
                uploadTempFile.Set(e.GetValue());
            }
            else if (e.NameIs("VersionId")) {
                if (e.IsGet()) {
                    return versionId.ToText();
                }
                versionId.Set(e.GetValue());
            }
            else {
                return base.ReadConfiguration(e);
            }

            return "";
        }

        // Aborts a resumable upload and invalidates previously uploaded file fragments. ResumeURL must be set to the in-progress resumable upload prior to calling this method. After calling this method the session URL will be invalidated and can no longer be used.
        public void CancelUploadSession() {
            // Throws before any request when no session URL is known.
            RequireNonEmpty(resumeUrl.ToText(), "ResumeURL must be set before calling this method.");

            // The session URL already identifies the upload, so extra query parameters are kept
            // off this DELETE.
            omitQueryParameters = true;
            SendRequestWithData(resumeUrl.ToText(), 6, "", false);

            // Clearing the session state means a later upload starts a new session rather than
            // resuming the cancelled one.
            resumeUrl.Clear();
            uploadExpiration.Clear();
            StartByte = 0;
            FragmentSize = -1;
        }

        // Adds a query parameter that is sent with subsequent requests.
        public void AddQueryParameter(string e, string o) {
            // BuildRequestUrl adds each stored pair to later requests that do not suppress query
            // parameters.
            AddHeaderValue(queryParameters, e, o, false);
        }

        // Copies a file or folder to a specific parent folder.
        public string CopyFile(string e, string o, string @as) {
            // The source must be a prefixed file or folder id; the target may be empty, which
            // means the root folder.
            ValidateResourceId("ResourceId", e, true, true, false);
            ValidateResourceId("ParentId", o, false, true, true);

            // Remembered so the returned id gets the source's prefix and so only file copies send
            // a version.
            bool isFile = IsFileId(e);
            TextBuffer url = new TextBuffer();
            BuildResourceUrl("/copy", e, url);
            BeginRoot();

            bodyWriter.StartObject();
            WriteNonEmpty(NameParameter, @as, 2);
            bodyWriter.PutName(ParentField);
            bodyWriter.StartObject();
            WriteProperty(IdParameter, StripPrefix(SafeLength(o) > 0 ? o : RootFolderId));
            bodyWriter.EndObject();
            // VersionId picks the file version to copy; WriteNonEmpty leaves it out when empty, as
            // it is for folders.
            WriteNonEmpty("version", isFile ? versionId.ToText() : "", 2);
            bodyWriter.EndObject();

            SendMethodRequest(url.ToText(), 2, bodyWriter.ToJson());
            // The copy's id is read from the response and prefixed like the source.
            return ParseResourceId(isFile);
        }

        // Creates a folder with the name specified by the FolderName parameter under the folder specified by the ParentId parameter.
        public string CreateFolder(string e, string o) {
            RequireNonEmpty(e, "FolderName must be specified when calling this method.");
            ValidateResourceId("ParentId", o, false, true, true);

            BeginRoot();

            bodyWriter.StartObject();
            WriteProperty(NameParameter, e);
            bodyWriter.PutName(ParentField);
            bodyWriter.StartObject();
            // An empty ParentId becomes "0", the root folder.
            WriteProperty(IdParameter, StripPrefix(SafeLength(o) > 0 ? o : RootFolderId));
            bodyWriter.EndObject();
            bodyWriter.EndObject();

            // POST to the folders endpoint; the new folder's id is returned with the "d:" prefix.
            SendMethodRequest(FoldersUrl, 2, bodyWriter.ToJson());
            return ParseResourceId(false);
        }

        // Creates a shared link on the file or folder specified by the ResourceId parameter and returns its URL.
        public string CreateSharedLink(string e) {
            // An empty id is allowed and stands for the root folder.
            ValidateResourceId("ResourceId", e, true, true, true);
            SendSharedLink(SafeLength(e) > 0 ? e : RootFolderId, false);

            // SendSharedLink limited the response fields to shared_link, so the reader is
            // positioned on its url.
            AppendPath("/json/shared_link/url");

            return GetText();
        }

        // Creates a metadata instance on the resource specified by the ResourceId parameter from the pending metadata items.
        public void CreateMetadata(string e, string o, string @as) {
            ValidateResourceId("ResourceId", e, true, true, false);
            SendMetadataItems(e, (SafeLength(o) > 0 ? o : DefaultScope), (SafeLength(@as) > 0 ? @as : DefaultTemplate), false);
        }

        // Generates an url that can be embedded into an App, using Box Embed JS.
        public string CreateExpiringEmbedLink(string e) {
            // Only file ids are accepted.
            ValidateResourceId("FileId", e, true, false, false);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);
            // Requests only the expiring_embed_link field and keeps other query parameters off
            // this request.
            SetOptionalHeader(FieldsParameter, "expiring_embed_link");
            omitQueryParameters = true;

            SendMethodRequest(url.ToText(), 1, "");

            AppendPath("/json/expiring_embed_link/url");
            return GetText();
        }

        // Deletes the metadata instance with the given scope and template from the resource.
        public void DeleteMetadata(string e, string o, string @as) {
            ValidateResourceId("ResourceId", e, true, true, false);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("/metadata", e, url);
            // e.g. scope "enterprise" and template "contract" give
            // .../metadata/enterprise/contract; empty values become global/properties.
            url.AppendFormat("/%s/%s", new object[] { (SafeLength(o) > 0 ? o : DefaultScope), (SafeLength(@as) > 0 ? @as : DefaultTemplate) });

            SendMethodRequest(url.ToText(), 6, "");
        }

        // Deletes the file or folder specified in the ResourceId parameter, from the trash if it is trashed.
        public void DeleteFile(string e) {
            ValidateResourceId("ResourceId", e, true, true, false);

            ObjectMetadata resource = new ObjectMetadata();
            TextBuffer url = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();

            // Uses the cached record from the last listing when present, otherwise fetches it, so
            // the etag and trashed state are known.
            LoadResource(e, resource);
            BuildResourceUrl("", e, url);
            // The caller's extra headers are saved so the If-Match header applies to this request
            // only.
            savedHeaders.Set(GetOtherHeaders());

            try {
                // Trashed items are deleted permanently through the /trash sub-path.
                if (resource.GetIsHidden()) {
                    url.Append("/trash");
                }
                // The etag is sent as If-Match, so the delete is refused if the item changed since
                // it was loaded.
                if (SafeLength(resource.GetOwnerId()) > 0) {
                    headers.Format("If-Match: %s\r\n", new object[] { resource.GetOwnerId() });
                }
                if (IsFolderId(e)) {
                    // Folders are deleted with recursive=true so folders with content are removed
                    // as well.
                    SetOptionalHeader(RecursiveParameter, "true");
                }

                SetOtherHeaders(headers.ToText());
                SendMethodRequest(url.ToText(), 6, "");
            } finally {
                // The caller's headers come back even when the request throws.
                SetOtherHeaders(savedHeaders.ToText());
                ClearSession();
            }
        }
        // Downloads the contents of the file specified in the FileId parameter or downloads a thumbnail if DownloadType = "thumbnail".
        public void DownloadFile(string e) {
            // An empty id and a folder id are reported with separate codes and messages.
            if (SafeLength(e) == 0) {
                throw new EngineException(ErrorMissingValue, "FileId must be specified when calling this method.");
            }
            if (!IsFileId(e)) {
                throw new EngineException(ErrorTransferStopped, "The specified resource is a folder and cannot be downloaded.");
            }

            TextBuffer path = new TextBuffer();
            bool isContent;
            long size = -1;

            if (downloadType == 0) {
                // The size is looked up first, for the chosen version if any, and stays -1 when
                // the lookup fails.
                size = GetFileSize(e, versionId.ToText());
                path.Set("/content");
                SetHeaderIfNotEmpty("version", versionId.ToText());
                isContent = true;
            }
            else {
                TextBuffer text = new TextBuffer();

                // e.g. format 1 and size 3 give /thumbnail.png with min_height and min_width of
                // 128.
                FormatThumbnailExtension(thumbnailFormat, text);
                path.Format("/thumbnail.%s", new object[] { text.ToText() });
                FormatThumbnailSize(thumbnailSize, text);
                SetOptionalHeader("min_height", text.ToText());
                SetOptionalHeader("min_width", text.ToText());
                // Cleared before the request so a value from an earlier call is not mistaken for
                // this one.
                retryAfter.Clear();
                isContent = false;
            }

            TextBuffer url = new TextBuffer();
            BuildResourceUrl(path.ToText(), e, url);
            
            DownloadContent(url.ToText(), isContent, size);

            if (downloadType == 1) {
                // A Retry-After header means no thumbnail came back yet; the value stays readable
                // through the RetryAfter setting and the call throws 700.
                retryAfter.Set(FindHeaderValue("Retry-After"));

                if (retryAfter.Length() > 0) {
                    throw new EngineException(ErrorThumbnailNotReady, "The thumbnail is not ready yet; retry the request later.");
                }
            }
        }

        // Gets properties for the account associated with the OAuth access token.
        public void GetCurrentUser() {
            // This GET has no body, so no content type is sent; the fields list comes from
            // DefaultAccountFields.
            omitContentType = true;
            SetOptionalHeader(FieldsParameter, accountFields.ToText());
            SendMethodRequest(CurrentUserUrl, 1, "");

            // Old values are cleared so fields missing from this response do not keep earlier
            // values.
            account.Reset();
            ParseAccount(account);
        }

        // Returns detailed information about a file or folder
        public void FetchResourceAndNotify(string e) {
            ValidateResourceId("ResourceId", e, true, true, true);

            ObjectMetadata resource = new ObjectMetadata();
            // An empty id fetches the root folder.
            FetchResource(SafeLength(e) > 0 ? e : RootFolderId, resource);

            // The list is replaced by the single fetched record so the indexed Resource* settings
            // refer to it.
            resources.Clear();
            resources.Add(resource);

            FireResourceList(resource.GetChecksum(), resource.GetTag(), resource.GetKind(), resource.GetFlags(), resource.GetDescription(), resource.GetHash(), resource.GetTimestamp(), resource.GetComment(), resource.GetOwnerId(), resource.GetContentType(), resource.GetIsHidden(), resource.GetLabel());
        }

        // Gets metadata associated with the resource.
        public void GetMetadata(string e, string o, string @as) {
            ValidateResourceId("ResourceId", e, true, true, false);
            // Scope and template must both be given or both be empty; giving only one throws 202.
            if ((SafeLength(o) > 0 && SafeLength(@as) == 0) || (SafeLength(o) == 0 && SafeLength(@as) > 0)) {
                throw new EngineException(202, "Scope and Schema must be specified together or not at all when calling this method.");
            }

            // With neither given, every metadata instance on the resource is listed; otherwise
            // only the named instance is fetched.
            bool fetchAll = (SafeLength(o) == 0);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("/metadata", e, url);
            if (!fetchAll) {
                url.AppendFormat("/%s/%s", new object[] { o, @as });
            }

            SendMethodRequest(url.ToText(), 1, "");
            // Earlier items are discarded before parsing; each parsed item also raises
            // FireMetadataList.
            metadataItems.Clear();
            if (fetchAll) {
                ParseAllMetadata();
            }
            else {
                ParseMetadataInstance("/json");
            }
        }

        // Gets list of files (including only active files, that is, files not in the trash) or folders within the specified folder.
        public void ListFolderItems(string e) {
            // The word trash, in any letter case, lists the trash; anything else must be a folder
            // id, or empty for the root.
            if (CompareIgnoreCase("trash", e) == 0) {
                ListItems(2, TrashFolderId);
            }
            else {
                ValidateResourceId("ResourceId", e, false, true, true);
                ListItems(0, SafeLength(e) > 0 ? e : RootFolderId);
            }
        }

        // Gets list of versions previously uploaded for a file given a File Id.
        public void ListFileVersions(string e) {
            ValidateResourceId("FileId", e, true, false, false);
            // The file id is passed on so each version record carries it.
            ListItems(3, e);
        }

        // Locks a file, with an optional expiration time and optionally preventing downloads.
        public void LockFile(string e, string o, bool @as) {
            ValidateResourceId("FileId", e, true, false, false);
            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);
            
            BeginRoot();
            bodyWriter.StartObject();
            bodyWriter.PutName("lock");
            bodyWriter.StartObject();
            WriteProperty(TypeParameter, "lock");
            WriteNonEmpty("expires_at", o, 2);
            // The flag is inverted: true for the third argument allows downloads, false prevents
            // them.
            WriteBool("is_download_prevented", !@as);
            bodyWriter.EndObject();
            bodyWriter.EndObject();

            SendMethodRequest(url.ToText(), 5, bodyWriter.ToJson());
        }

        // Sets a new name and parent folder on the resource specified by the ResourceId parameter.
        public void ApplyItemChange(string e, string o, string @as) {
            ValidateResourceId("ResourceId", e, true, true, false);
            ValidateResourceId("ParentId", o, false, true, true);

            ObjectMetadata resource = new ObjectMetadata();
            resource.SetChecksum(e);
            // Builds a short-lived record with the id, type, target parent and new name, and sends
            // it through UpdateResource's rename/move path, which writes the name only when
            // non-empty.
            resource.SetFlags(IsFileId(e) ? ResourceTypeFile : ResourceTypeFolder);
            resource.SetUrl(SafeLength(o) > 0 ? o : RootFolderId);
            resource.SetTag(@as);
            UpdateResource(resource, true);
        }

        // Retrieves the status of the upload session given by ResumeURL.
        public void GetUploadSessionStatus() {
            RequireNonEmpty(resumeUrl.ToText(), "ResumeURL must be set before calling this method.");

            omitQueryParameters = true;
            // ParseUploadSession then refreshes resumeUrl, expiry, part size and StartByte from
            // the response.
            SendMethodRequest(resumeUrl.ToText(), 1, "");
            ParseUploadSession();
        }

        // Updates the current version of a file using the version designated by the VersionId parameter.
        public void PromoteFileVersion(string e, string o) {
            ValidateResourceId("FileId", e, true, false, false);
            RequireNonEmpty(o, "VersionId must be specified when calling this method.");

            TextBuffer url = new TextBuffer();
            TextBuffer body = new TextBuffer();
            BuildResourceUrl("/versions/current", e, url);
            // The version id is placed in the JSON text as given, e.g.
            // {"type":"file_version","id":"456"}.
            body.Format("{\"type\":\"file_version\",\"id\":\"%s\"}", new object[] { o });

            SendMethodRequest(url.ToText(), 2, body.ToText());
        }

        // Posts an optional new name and parent folder for the resource specified by the ResourceId parameter.
        public void CopyItem(string e, string o, string @as) {
            ValidateResourceId("ResourceId", e, true, true, false);
            ValidateResourceId("ParentId", o, false, true, true);

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);

            BeginRoot();
            bodyWriter.StartObject();
            WriteNonEmpty(NameParameter, @as, 2);

            // The parent is only written when given, so an empty ParentId leaves the location
            // alone rather than moving to root.
            if (SafeLength(o) > 0) {
                bodyWriter.PutName(ParentField);
                bodyWriter.StartObject();
                WriteProperty(IdParameter, StripPrefix(o));
                bodyWriter.EndObject();
            }

            bodyWriter.EndObject();
            // When neither a name nor a parent was given the body is {}; it is then reset and sent
            // without a content type.
            if (CompareStrings("{}", bodyWriter.ToJson()) == 0) {
                BeginRoot();
                omitContentType = true;
            }

            SendMethodRequest(url.ToText(), 2, bodyWriter.ToJson());
        }

        // Removes the shared link from the file or folder specified by the ResourceId parameter.
        public void RemoveSharedLink(string e) {
            ValidateResourceId("ResourceId", e, true, true, true);
            SendSharedLink(SafeLength(e) > 0 ? e : RootFolderId, true);
        }

        // Searches for files and folders matching the given query.
        public void SearchItems(string e) {
            // The text goes out as the query parameter; paging uses searchMarker.
            ListItems(1, e);
        }

        // Sends an HTTP request to the service. The RequestPath parameter is appended to the Box API endpoint (https://api.box.com/2.0).
        public void SendRequest(string e, string o, string @as) {
            // Text method names are mapped to codes, with GET as the default code passed in; only
            // GET, POST, HEAD (3), PUT and DELETE are accepted.
            int method = ParseHttpMethod(e, 1);
            if (method != 1 && method != 2 && method != 3 && method != 5 && method != 6) {
                throw new EngineException(202, "HttpMethod must be GET, HEAD, POST, PUT, or DELETE.");
            }
            if (SafeLength(o) == 0) {
                throw new EngineException(202, "RequestPath must not be empty.");
            }

            TextBuffer url = new TextBuffer();
            url.Set(ApiBaseUrl);
            if (o[0] != '/') {
                url.AppendChar('/');
            }
            url.Append(o);

            if (SafeLength(@as) == 0) {
                // Requests without a body are sent without a content type.
                omitContentType = true;
            }
            StartTransferInternal(false, -1, false);
            SendRequestWithData(url.ToText(), method, @as, false);
            CompleteTransfer(uploadData, false);

            if (IsPredicateMatch()) {
                TextBuffer response = new TextBuffer();
                ReadResponseText(response);
                DeliverResponse(response);
            }
        }

        // Removes the lock from a file.
        public void UnlockFile(string e) {
            ValidateResourceId("FileId", e, true, false, false);
            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);

            // Setting lock to JSON null removes the lock; sent as a PUT.
            SendMethodRequest(url.ToText(), 5, "{\"lock\":null}");
        }

        // Sends the pending metadata item changes to the resource as JSON patch operations.
        public void UpdateMetadata(string e, string o, string @as) {
            ValidateResourceId("ResourceId", e, true, true, false);

            SendMetadataItems(e, (SafeLength(o) > 0 ? o : DefaultScope), (SafeLength(@as) > 0 ? @as : DefaultTemplate), true);
        }

        // Sends the cached properties of the resource specified by the ResourceId parameter and, for files, uploads new content.
        public void RefreshResource(string e) {
            ValidateResourceId("ResourceId", e, true, true, true);

            // Only records already in resources can be refreshed; the id is matched against each
            // record's stored prefixed id.
            ObjectMetadata resource = FindResource((SafeLength(e) > 0 ? e : RootFolderId));
            if (resource == null) {
                TextBuffer message = new TextBuffer();
                message.Set("Could not find an item in the Resource");
                message.Append("s collection property");
                message.Append(" with the specified resource Id.");
                throw new EngineException(ErrorMissingValue, message.ToText());
            }

            // Full update: name, description, tags and, for folders, sync_state are sent, with the
            // record's etag as If-Match.
            UpdateResource(resource, false);

            // For files the updated record is parsed from the PUT response and its content sent as
            // a new version; UploadResource returns without a request when there is nothing to
            // send.
            if (resource.GetFlags() == ResourceTypeFile) {
                ObjectMetadata updated = new ObjectMetadata();
                ParseResource("/json", updated);
                UploadResource(updated, true);
            }
        }

        // Uploads a file specified by the LocalFile parameter to the server. The file will be uploaded to the folder specified by the ParentId parameter.
        public string UploadNewFile(string e, string o) {
            RequireNonEmpty(e, "FileName must be specified when calling this method.");
            ValidateResourceId("ParentId", o, false, true, true);

            ObjectMetadata resource = new ObjectMetadata();
            // The record carries only the name and target folder; UploadResource with false
            // creates a new file there.
            resource.SetTag(e);
            resource.SetUrl(SafeLength(o) > 0 ? o : RootFolderId);
            UploadResource(resource, false);

            // The new file's id is returned with the "f:" prefix.
            return ParseResourceId(true);
        }
        #region Private methods

        /// <summary>
        /// Writes one JSON Patch operation: the path is the escaped metadata key, add, replace and
        /// test also write a value, copy and move write a from path built from the owner filter,
        /// and remove writes neither.
        /// </summary>
        private void WritePatchOperation(ListingFilter e, bool o) {
            TextBuffer text = new TextBuffer();

            bodyWriter.StartObject();
            FormatPatchOp(e.GetKind(), text);
            WriteProperty(OpParameter, text.ToText());
            text.Set("/");
            // e.g. key "a/b" becomes path "/a~1b".
            text.Append(EscapeJsonPointer(e.GetParentFilter()));
            WriteProperty(PathParameter, text.ToText());

            switch (e.GetKind()) {
                case 1:
                case 2:
                case 6:
                    bodyWriter.PutName("value");
                    WriteMetadataValue(e, o);
                    break;
                case 3:
                case 4:
                    text.Set("/");
                    text.Append(EscapeJsonPointer(e.GetOwnerFilter()));
                    WriteProperty("from", text.ToText());
                    break;
                default:
                    break;
            }
            bodyWriter.EndObject();
        }

        private void WriteMetadataValue(ListingFilter e, bool o) {
            // For templates other than global/properties, a multiSelect item (mode 2) becomes an
            // array of its comma-separated values, e.g. "x,y" gives ["x","y"], and an enum item
            // (mode 1) is written with value type 3. Every other case, including every item of the
            // default template, is written as one value of type 2.
            if ((!o) && e.GetMode() == 2) {
                StringList values = new StringList();
                ExtractPathSegments(e.GetSuffixFilter(), ",", values);

                WriteChildren("", values, 2);
            }
            else {
                int valueType = (!o && e.GetMode() == 1) ? 3 : 2;

                bodyWriter.PutValue(e.GetSuffixFilter(), valueType);
            }
        }

        private void BuildResourceUrl(string e, string o, TextBuffer url) {
            if (IsFileId(o)) {
                url.Set(FilesUrl);
            }
            else if (IsFolderId(o)) {
                url.Set(FoldersUrl);
            }
            else {
                throw new EngineException(ErrorMissingValue, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
            }

            url.AppendChar('/');
            url.Append(StripPrefix(o));
            url.Append(e);
        }

        private void UpdateNextOffset(TextBuffer e) {
            // Computes offset + limit and stores it only while it is below total_count; otherwise
            // the buffer stays empty, which ends paging. Example: offset 100, limit 100, total 250
            // gives 200; offset 200 gives 300, not below 250, so the marker is left empty.
            e.Clear();

            // All three fields must be present; ExistsAt leaves the reader on offset for the first
            // ReadInt.
            if (HasPath("/json/total_count") && HasPath("/json/limit") && ExistsAt("/json/offset")) {
                int nextOffset = ReadInt();
                AppendPath("/json/limit");
                nextOffset = nextOffset + ReadInt();
                AppendPath("/json/total_count");

                if (nextOffset > 0 && nextOffset < ReadInt()) {
                    e.SetInt(nextOffset);
                }
            }
        }

        private void ValidateResourceId(string e, string o, bool @as, bool by, bool ce) {
            // Accepts the value when it is empty and empty is allowed (ce), a file id and files
            // are allowed (@as), or a folder id and folders are allowed (by); otherwise throws
            // naming the parameter and the value.
            if ((ce && SafeLength(o) == 0) || (@as && IsFileId(o)) || (by && IsFolderId(o))) {
                return;
            }

            TextBuffer message = new TextBuffer();
            message.Format("Invalid value \"%s\" provided for the '%s' parameter.", new object[] { o, e });
            throw new EngineException(ErrorMissingValue, message.ToText());
        }

        private void SendMetadataItems(string e, string o, string @as, bool by) {
            // With by false it POSTs a JSON object of key/value pairs to create the instance; with
            // by true it PUTs a JSON Patch array. Items that were sent have their kind set back to
            // 0 so they are not sent again.
            TextBuffer url = new TextBuffer();
            
            // The global/properties pair changes how WriteMetadataValue types values.
            bool isDefaultTemplate = (CompareStrings(DefaultScope, o) == 0 && CompareStrings(DefaultTemplate, @as) == 0);
            
            BuildResourceUrl("/metadata", e, url);
            url.AppendFormat("/%s/%s", new object[] { o, @as });
            BeginRoot();

            IntList sentItems = new IntList();

            if (by) {
                bodyWriter.StartArray();
            }
            else {
                bodyWriter.StartObject();
            }

            // With MetadataUpdateOrder set, only the listed indexes are sent, in that order, e.g.
            // "2,0" sends item 2 then item 0; GetMetadataItemFor skips indexes that are out of
            // range or have nothing pending.
            if (by && metadataUpdateOrder.Length() > 0) {
                StringList order = new StringList();
                ExtractPathSegments(metadataUpdateOrder.ToText(), ",", order);

                ListingFilter orderedItem = null;
                for (int i = 0; i < order.Size(); i++) {
                    int itemIndex = order.GetInt(i);
                    orderedItem = GetMetadataItemFor(itemIndex, e, o, @as, true);

                    if (orderedItem != null) {
                        WritePatchOperation(orderedItem, isDefaultTemplate);
                        sentItems.Add(itemIndex);
                    }
                }
            }
            else {
                ListingFilter item = null;
                for (int i = 0; i < metadataItems.Size(); i++) {
                    // Items are taken in list order; when creating, only items of kind 1 (add)
                    // qualify.
                    item = GetMetadataItemFor(i, e, o, @as, by);

                    if (item != null) {
                        if (by) {
                            WritePatchOperation(item, isDefaultTemplate);
                        }
                        else {
                            bodyWriter.PutName(item.GetParentFilter());
                            WriteMetadataValue(item, isDefaultTemplate);
                        }
                        sentItems.Add(i);
                    }
                }
            }

            if (by) {
                bodyWriter.EndArray();
            }
            else {
                bodyWriter.EndObject();
            }

            // An update with no matching pending operation throws 701 before any request is made.
            if (CompareStrings("[]", bodyWriter.ToJson()) == 0) {
                throw new EngineException(ErrorNoMetadataOperations, "No valid metadata item modification operations to send.");
            }

            // Patch requests need the JSON Patch media type; the previous content type comes back
            // afterwards, even on failure.
            string savedContentType = GetRequestContentType();
            try {
                if (by) {
                    SetRequestContentType("application/json-patch+json");
                }
                SendMethodRequest(url.ToText(), ((by) ? 5 : 2), bodyWriter.ToJson());

                // Runs only after the request succeeded, so items from a failed send stay pending.
                for (int j = 0; j < sentItems.GetCount(); j++) {
                    ((ListingFilter)metadataItems.ItemAt(sentItems.GetAt(j))).SetKind(0);
                }
            }
            finally {
                SetRequestContentType(savedContentType);
            }
        }

        // Downloads a File or Thumbnail.
        private void DownloadContent(string e, bool o, long @as) {
            // Sends a GET for content or a thumbnail; when ResumeOrRestart leaves StartByte above
            // zero, a Range header asks for the rest, e.g. StartByte 1048576 gives "Range:
            // bytes=1048576-".
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            savedHeaders.Set(GetOtherHeaders());

            try {
                ResumeOrRestart(o);
                if (StartByte > 0) {
                    headers.Set(GetOtherHeaders());
                    // Keeps header lines apart when the caller's headers lack a final line break.
                    if (headers.Length() > 0 && !headers.EndsWith(LineBreak)) {
                        headers.Append(LineBreak);
                    }

                    headers.Append("Range: bytes=");
                    headers.AppendLong(StartByte);
                    headers.Append("-\r\n");
                    SetOtherHeaders(headers.ToText());
                }
                omitContentType = true;

                StartTransferAt(o, @as);
                SendRequestWithData(e, 1, "", false);
            }
            finally {
                // Caller headers and transfer state are restored whether or not the request
                // succeeded; the completion step after the block only runs on success.
                SetOtherHeaders(savedHeaders.ToText());
                ResetTransfer();
            }

            CompleteTransfer(uploadData, o);
        }

        private ObjectMetadata FindResource(string e) {
            // Linear search of resources by prefixed id; returns null for an empty id or when
            // nothing matches.
            if (SafeLength(e) == 0) {
                return null;
            }

            for (int i = 0; i < resources.Size(); i++) {
                ObjectMetadata resource = (ObjectMetadata)resources.ItemAt(i);
                if (CompareStrings(e, resource.GetChecksum()) == 0) {
                    return resource;
                }
            }
            return null;
        }

        private void LoadResource(string e, ObjectMetadata o) {
            // Copies the cached record into o when present; otherwise asks the server, which may
            // fall back to the trash.
            ObjectMetadata cached = FindResource(e);
            if (cached != null) {
                o.CopyFrom(cached);
            }
            else {
                FetchResource(e, o);
            }
        }

        private int ParseRole(string e) {
            // Unknown or empty role text yields RoleUser.
            if (CompareStrings(e, RoleAdminText) == 0) {
                return RoleAdmin;
            }
            else if (CompareStrings(e, RoleCoadminText) == 0) {
                return RoleCoadmin;
            }
            return RoleUser;
        }

        private int ParseStatus(string e) {
            // Comparisons are exact, so unmatched text, including different letter case, yields
            // StatusActive.
            if (CompareStrings(e, StatusCannotDeleteEditUploadText) == 0) {
                return StatusCannotDeleteEditUpload;
            }
            if (CompareStrings(e, StatusCannotDeleteEditText) == 0) {
                return StatusCannotDeleteEdit;
            }
            if (CompareStrings(e, StatusInactiveText) == 0) {
                return StatusInactive;
            }
            return StatusActive;
        }

        private int ParseAccess(string e) {
            // Unmatched text yields AccessOpen.
            if (CompareStrings(e, AccessCollaboratorsText) == 0) {
                return AccessCollaborators;
            }
            if (CompareStrings(e, AccessCompanyText) == 0) {
                return AccessCompany;
            }
            return AccessOpen;
        }

        private void FormatAccess(int e, TextBuffer o) {
            // Index 0 and any unknown index produce "open".
            switch (e) {
                case 1:
                    o.Set(AccessCompanyText);
                    break;
                case 2:
                    o.Set(AccessCollaboratorsText);
                    break;
                default:
                    o.Set(AccessOpenText);
                    break;
            }
        }

        private ListingFilter GetMetadataItemFor(int e, string o, string @as, string by, bool ce) {
            // Returns the item at index e only when it has something to send and matches the
            // resource, scope and template; with ce false only kind 1 (add) qualifies, with ce
            // true any positive kind does, and out-of-range indexes give null.
            if (e < 0 || e >= metadataItems.Size()) {
                return null;
            }

            ListingFilter item = (ListingFilter)metadataItems.ItemAt(e);
            
            if (((!ce || item.GetKind() <= 0) && item.GetKind() != 1) || !item.Matches(o, @as, by)) {
                return null;
            }

            return item;
        }

        private void FormatPatchOp(int e, TextBuffer o) {
            // Kind 0 and unknown kinds clear the buffer.
            switch (e) {
                case 1:
                    o.Set(PatchOpAdd);
                    break;
                case 2:
                    o.Set(PatchOpReplace);
                    break;
                case 3:
                    o.Set(PatchOpCopy);
                    break;
                case 4:
                    o.Set(PatchOpMove);
                    break;
                case 5:
                    o.Set(PatchOpRemove);
                    break;
                case 6:
                    o.Set(PatchOpTest);
                    break;
                default:
                    o.Clear();
                    break;
            }
        }

        // Gets information about a resource, looking in the trash if it is not found among active items.
        protected internal void FetchResource(string e, ObjectMetadata o) {
            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);

            // The fields parameter defaults to DefaultResourceFields unless a caller already set
            // one.
            if (!ContainsHeader(OptionalHeaders, FieldsParameter)) {
                SetOptionalHeader(FieldsParameter, resourceFields.ToText());
            }
            try {
                // holdSession keeps ClearSession from wiping per-request state between the first
                // GET and the possible /trash retry; finally releases it and clears the session.
                holdSession = true;
                SendMethodRequest(url.ToText(), 1, "");
            }
            catch (EngineException ex) {
                if (ex.Code() == 702) { // The item is trashed; request it from the trash.
                    url.Append("/trash");
                    SendMethodRequest(url.ToText(), 1, "");
                }
                else {
                    // Any other error is passed on unchanged.
                    throw;
                }
            }
            finally {
                holdSession = false;
                ClearSession();
            }

            // Parsing happens after the finally, from whichever response succeeded.
            ParseResource("/json", o);
        }

        private int ParseSyncState(string e) {
            // Unmatched text yields SyncStateNone.
            if (CompareStrings(e, PartiallySyncedText) == 0) {
                return SyncStatePartial;
            }
            if (CompareStrings(e, NotSyncedText) == 0) {
                return SyncStateNotSynced;
            }
            if (CompareStrings(e, SyncedText) == 0) {
                return SyncStateSynced;
            }
            return SyncStateNone;
        }

        private void FormatSyncState(int e, TextBuffer o) {
            // Only synced and not_synced have text; partial and none clear the buffer, so
            // UpdateResource leaves sync_state out for them.
            switch (e) {
                case 1:
                    o.Set(SyncedText);
                    break;
                case 2:
                    o.Set(NotSyncedText);
                    break;
                default:
                    o.Clear();
                    break;
            }
        }

        private void FormatThumbnailExtension(int e, TextBuffer o) {
            // Index 1 gives png, any other index jpg.
            if (e == 1) {
                o.Set(ThumbnailPng);
            }
            else {
                o.Set(ThumbnailJpg);
            }
        }

        private void FormatThumbnailSize(int e, TextBuffer o) {
            // Index 0 and unknown indexes give the smallest size, 32.
            switch (e) {
                case 1:
                    o.Set(ThumbnailSize64);
                    break;
                case 2:
                    o.Set(ThumbnailSize94);
                    break;
                case 3:
                    o.Set(ThumbnailSize128);
                    break;
                case 4:
                    o.Set(ThumbnailSize160);
                    break;
                case 5:
                    o.Set(ThumbnailSize256);
                    break;
                case 6:
                    o.Set(ThumbnailSize320);
                    break;
                default:
                    o.Set(ThumbnailSize32);
                    break;
            }
        }

        private void ComputeHash(ByteBuffer e, string o, bool @as, bool by, TextBuffer ce) {

            // Hashes upload content into ce. The source is chosen in order: the bytes in e, the
            // path o, UploadStream, LocalFile, then uploadData. @as sets whether the hasher closes
            // the input stream; when it does not, the upload stream is moved back afterwards. With
            // by true the digest is encoded with ByteArrayHelper for Digest headers, otherwise
            // encoded in place for Content-MD5.
            hasher.Reset();
            hasher.SetUsePlatformHash(UsePlatformHash);
            hasher.SetAlgorithm(0);
            hasher.SetEncrypting(!by);
            hasher.Config(@as ? "CloseInputStreamAfterProcessing=True" : "CloseInputStreamAfterProcessing=False");

            long streamPosition = -1;

            if (e.Length() > 0) {
                hasher.SetInputBytes(e.ToArray());
            }
            else if (SafeLength(o) > 0) {
                hasher.SetInputPath(o);
            }
            else if (UploadStream != null) {
                // Remembered so the stream can be moved back after hashing and still be read for
                // the upload.
                streamPosition = GetUploadStreamPosition();
                hasher.SetInputStream(UploadStream);
            }
            else if (LocalFile.Size() > 0) {
                hasher.SetInputPath(GetLocalFileText());
            }
            else {
                hasher.SetInputBytes(uploadData.ToArray());
            }

            hasher.ProcessStream();

            if (!@as) {
                SeekUploadStream(streamPosition);
            }
            if (by) {
                ce.Set(ByteArrayHelper.ToText(ByteArrayHelper.Encode(hasher.GetOutputBytes(), false)));
            }
            else {
                ce.SetBytes(hasher.GetOutputBytes());
                ce.EncodeInPlace();
            }
        }

        private bool IsFolderId(string e) {
            // Requires the prefix plus at least one more character, so "d:" alone is not a folder
            // id.
            return SafeLength(e) > 2 && ComparePrefix(FolderPrefix, e, 2) == 0;
        }

        private bool IsFileId(string e) {
            return SafeLength(e) > 2 && ComparePrefix(FilePrefix, e, 2) == 0;
        }

        private string EscapeJsonPointer(string e) {
            // e.g. key "a~b/c" becomes the pointer token "a~0b~1c".
            ScratchBuffer.Set(e);
            ScratchBuffer.Replace("~", "~0");      // The order here is important, otherwise "/" characters would end up as "~01"
            ScratchBuffer.Replace("/", "~1");
            return ScratchBuffer.ToText();
        }

        private void ListItems(int e, string o) {
            // Sends one page request for mode e, replaces or extends resources with its entries,
            // then stores the marker for the next page; folder listings use marker paging
            // (usemarker=true, next_marker), while trash, search and versions use offsets from
            // UpdateNextOffset.
            TextBuffer url = new TextBuffer();
            bool isNextPage = false;
            switch (e) {
                case 0:
                case 2:
                    BuildResourceUrl("/items", o, url);

                    if (maxResults > 0) {
                        SetOptionalHeaderInt(LimitParameter, maxResults);
                    }
                    if (e == 0) {
                        SetOptionalHeader("usemarker", "true");
                    }

                    // A stored marker is used only when the previous listing had the same mode;
                    // folder and trash share nextMarker, so switching between them starts over.
                    isNextPage = ((lastListMode == e) && nextMarker.Length() > 0);
                    if (isNextPage) {
                        SetOptionalHeader(((e == 0) ? MarkerParameter : OffsetParameter), nextMarker.ToText());
                    }
                    break;
                case 1:
                    url.Set(SearchUrl);
                    SetOptionalHeader(QueryParameter, o);

                    if (maxSearchResults > 0) {
                        SetOptionalHeaderInt(LimitParameter, maxSearchResults);
                    }

                    // Search and version paging look only at their own markers, so lastListMode
                    // does not gate them.
                    isNextPage = searchMarker.Length() > 0;
                    if (isNextPage) {
                        SetOptionalHeader(OffsetParameter, searchMarker.ToText());
                    }

                    // Any "d:" prefixes in a stored ancestor_folder_ids parameter are removed in
                    // place, e.g. "d:1,d:2" becomes "1,2", and the change persists for later
                    // requests.
                    int ancestorIndex = IndexOfHeader(queryParameters, "ancestor_folder_ids");
                    if (ancestorIndex > -1) {
                        StringPair ancestors = (StringPair)queryParameters.ItemAt(ancestorIndex);
                        TextBuffer ancestorIds = new TextBuffer();
                        ancestorIds.Set(ancestors.GetSecond());
                        ancestorIds.Replace(FolderPrefix, "");
                        ancestors.SetSecond(ancestorIds.ToText());
                    }
                    break;
                case 3:
                    BuildResourceUrl("/versions", o, url);

                    if (maxResults > 0) {
                        SetOptionalHeaderInt(LimitParameter, maxResults);
                    }

                    isNextPage = versionsMarker.Length() > 0;
                    if (isNextPage) {
                        SetOptionalHeader(OffsetParameter, versionsMarker.ToText());
                    }
                    break;
                default:
                    break;
            }

            // Version listings are sent without the resource fields list.
            if (e != 3) {
                SetOptionalHeader(FieldsParameter, resourceFields.ToText());
            }
            omitContentType = true;
            SendMethodRequest(url.ToText(), 1, "");

            // With AccumulatePages on, follow-up pages of the same mode are appended; any other
            // call starts a fresh list.
            if (!AccumulatePages || lastListMode != e || !isNextPage) {
                resources.Clear();
            }
            // For versions the file id is passed so each version record carries its file's id.
            ParseEntries((e == 3 ? o : ""));

            switch (e) {
                case 0:
                    // A missing or null next_marker stores an empty marker, which ends folder
                    // paging.
                    SetNextMarker((ExistsAt("/json/next_marker") && !IsNull()) ? GetText() : "");
                    break;
                case 1:
                    UpdateNextOffset(searchMarker);
                    break;
                case 2:
                    UpdateNextOffset(nextMarker);
                    break;
                case 3:
                    UpdateNextOffset(versionsMarker);
                    break;
                default:
                    break;
            }
            lastListMode = e;
        }

        private string StripPrefix(string e) {
            // e.g. "f:123" gives "123" and "0" stays "0"; only a colon in the second position
            // triggers removal.
            ScratchBuffer.Set(e);
            if (ScratchBuffer.CharAt(1) == ':') { // Resource Ids may carry a "d:" or "f:" prefix, but request bodies require the bare Id
                ScratchBuffer.RemoveStart(2);
            }
            return ScratchBuffer.ToText();
        }

        private void ParseAccount(TransferState e) {
            // Spreads account fields over TransferState slots: address to Path, created_at to
            // Name, login to Prefix, enterprise id to Etag, id to Owner, max_upload_size to
            // Position, modified_at to ContentType, name to Version, phone to Checksum, role and
            // status as codes, comma-joined tags to Error, space_amount to TotalBytes and
            // space_used to ModifiedTicks.
            if (ExistsAt("/json/address")) { e.SetPath(GetText()); }
            if (ExistsAt("/json/created_at")) { e.SetName(GetText()); }
            if (ExistsAt("/json/login")) { e.SetPrefix(GetText()); }
            if (ExistsAt("/json/enterprise/id")) { e.SetEtag(GetText()); }
            if (ExistsAt(JsonIdPath)) { e.SetOwner(GetText()); }
            if (ExistsAt("/json/max_upload_size")) { e.SetPosition(ReadLong()); }
            if (ExistsAt("/json/modified_at")) { e.SetContentType(GetText()); }
            if (ExistsAt("/json/name")) { e.SetVersion(GetText()); }
            if (ExistsAt("/json/phone")) { e.SetChecksum(GetText()); }
            if (ExistsAt("/json/role")) { e.SetRetryCount(ParseRole(GetText())); }
            if (ExistsAt("/json/status")) { e.SetChunkSize(ParseStatus(GetText())); }

            if (ExistsAt("/json/my_tags")) {
                StringList tags = new StringList();
                ReadChildrenInto(tags);
                JoinStrings(tags, ",", ScratchBuffer);
                e.SetError(ScratchBuffer.ToText());
            }

            if (ExistsAt("/json/space_amount")) { e.SetTotalBytes(ReadLong()); }
            if (ExistsAt("/json/space_used")) { e.SetModifiedTicks(ReadLong()); }
        }

        private void ParseAllMetadata() {
            const string entriesPath = "/json/entries";
            const string entryPathFormat = "/json/entries/[%d]";
            TextBuffer entryPath = new TextBuffer();

            AppendPath(entriesPath);
            int count = GetChildCount();

            // Entries are addressed with 1-based indexes, e.g. /json/entries/[1] for the first
            // instance.
            for (int i = 1; i <= count; i++) {
                entryPath.Format(entryPathFormat, new object[] { i });
                ParseMetadataInstance(entryPath.ToText());
            }
        }

        private void ParseMetadataInstance(string e) {
            // Reads the instance's $parent, $scope and $template, turning the parent into a
            // prefixed id (e.g. "file_123" becomes "f:123"); every child whose name does not start
            // with $ becomes a ListingFilter that is added to metadataItems and raised through
            // FireMetadataList.
            TextBuffer parentText = new TextBuffer();
            TextBuffer scopeText = new TextBuffer();
            TextBuffer templateText = new TextBuffer();

            AppendSegment(e, "/$parent");
            parentText.Set(GetText());
            parentText.Replace("file_", FilePrefix);
            parentText.Replace("folder_", FolderPrefix);

            AppendSegment(e, "/$scope");
            scopeText.Set(GetText());

            AppendSegment(e, "/$template");
            templateText.Set(GetText());

            AppendPath(e);
            for (ChildNode child = rootWriter.CurrentNode().FirstChild(); child != null; child = child.NextSibling()) {
                if (ComparePrefix("$", child.GetName(), 1) != 0) {
                    ListingFilter item = new ListingFilter();
                    item.SetPrimaryFilter(parentText.ToText());
                    item.SetSecondaryFilter(scopeText.ToText());
                    item.SetTertiaryFilter(templateText.ToText());
                    item.SetParentFilter(child.GetName());
                    ParseMetadataValue(child, item);
                    metadataItems.Add(item);

                    FireMetadataList(item.GetParentFilter(), item.GetSuffixFilter(), item.GetMode(), item.GetSecondaryFilter(), item.GetTertiaryFilter(), item.GetPrimaryFilter());
                }
            }
        }

        private void ParseMetadataValue(ChildNode e, ListingFilter o) {
            int nodeType = e.GetNodeType();
            // The node type code decides the stored value and mode; an object node stores no value
            // and an unlisted type throws.
            switch (nodeType) {
                // object
                case 5:
                    break;
                case 3:
                    //enum
                    o.SetMode(1);
                    o.SetSuffixFilter(e.GetValue());
                    break;
                case 1:
                    //multiSelect
                    o.SetMode(2);
                    TextBuffer values = new TextBuffer();
                    // Non-empty entries are joined with commas, e.g. ["a","","b"] gives "a,b";
                    // WriteMetadataValue splits them again when sending.
                    for (ChildNode child = e.FirstChild(); child != null; child = child.NextSibling()) {
                        if (SafeLength(child.GetValue()) > 0) {
                            if (values.Length() > 0) {
                                values.AppendChar(',');
                            }
                            values.Append(child.GetValue());
                        }
                    }
                    o.SetSuffixFilter(values.ToText());
                    break;
                default:
                    throw new EngineException(ErrorGeneral, "Could not parse metadata item type.");
                case 2:
                case 4:
                    //string, date
                    o.SetSuffixFilter(e.GetValue());
                    break;
            }
        }

        private void ParseEntries(string e) {
            // Parses each entry of /json/entries into an ObjectMetadata, adds it to resources and
            // raises FireResourceList, skipping web_link entries; e is preset as the id so version
            // entries, whose own id goes to another slot, keep the file id.
            TextBuffer entryPath = new TextBuffer();
            const string entriesPath = "/json/entries";
            const string entryPathFormat = "/json/entries/[%d]";

            AppendPath(entriesPath);

            int count = GetChildCount();
            for (int i = 1; i <= count; i++) {
                entryPath.Format(entryPathFormat, new object[] { i });

                AppendSegment(entryPath.ToText(), "/type");

                if (CompareStrings("web_link", GetText()) != 0) {
                    ObjectMetadata resource = new ObjectMetadata();
                    resource.SetChecksum(e);
                    ParseResource(entryPath.ToText(), resource);
                    resources.Add(resource);

                    FireResourceList(resource.GetChecksum(), resource.GetTag(), resource.GetKind(), resource.GetFlags(), resource.GetDescription(), resource.GetHash(), resource.GetTimestamp(), resource.GetComment(), resource.GetOwnerId(), resource.GetContentType(), resource.GetIsHidden(), resource.GetLabel());
                }
            }
        }

        private void ParseResource(string e, ObjectMetadata o) {
            TextBuffer typeText = new TextBuffer();

            // The type decides the flags and must be file (any letter case), file_version or
            // folder; anything else throws.
            AppendSegment(e, "/type");
            typeText.Set(GetText());

            bool isVersion = typeText.IsEqual("file_version");
            if (isVersion || typeText.EqualsIgnoreCase(FileParameter)) {
                o.SetFlags(ResourceTypeFile);
            }
            else if (typeText.IsEqual(FolderParameter)) {
                o.SetFlags(ResourceTypeFolder);
            }
            else {
                throw new EngineException(ErrorGeneral, "Couldn't parse resource; unsupported type.");
            }

            // Timestamps are only taken when not JSON null, so missing values stay empty.
            if (ExistsAtSuffix(e, "/content_created_at") && !IsNull()) {
                o.SetIdentifier(GetText());
            }
            if (ExistsAtSuffix(e, "/content_modified_at") && !IsNull()) {
                o.SetDisplayName(GetText());
            }
            if (ExistsAtSuffix(e, "/created_by/login")) {
                o.SetLocation(GetText());
            }
            if (ExistsAtSuffix(e, "/created_at") && !IsNull()) {
                o.SetDescription(GetText());
            }
            if (ExistsAtSuffix(e, "/description")) {
                o.SetKind(GetText());
            }
            if (ExistsAtSuffix(e, "/etag") && !IsNull()) {
                o.SetOwnerId(GetText());
            }
            if (ExistsAtSuffix(e, "/expires_at") && !IsNull()) {
                o.SetOwnerName(GetText());
            }
            if (ExistsAtSuffix(e, "/sha1")) {
                o.SetContentType(GetText());
            }
            if (ExistsAtSuffix(e, "/id")) {
                // A version's own id is stored as its version id and the preset file id is kept;
                // other ids get their type prefix.
                if (isVersion) {
                    o.SetComment(GetText());
                } else {
                    o.SetChecksum(AddPrefix(GetText(), (o.GetFlags() == ResourceTypeFile)));
                }
            }
            if (ExistsAtSuffix(e, "/modified_by/login")) {
                o.SetRevision(GetText());
            }
            if (ExistsAtSuffix(e, "/modified_at")) {
                o.SetHash(GetText());
            }
            if (ExistsAtSuffix(e, "/name")) {
                o.SetTag(GetText());
            }
            if (ExistsAtSuffix(e, "/owned_by/login")) {
                o.SetSharing(GetText());
            }
            if (ExistsAtSuffix(e, "/parent/id")) {
                // Parent ids always get the "d:" prefix.
                o.SetUrl(AddPrefix(GetText(), false));
            }
            if (ExistsAtSuffix(e, "/purged_at") && !IsNull()) {
                o.SetParent(GetText());
            }
            // Link details are read only when shared_link is present and not null; they fill the
            // slots read back by the ResourceSharedLink* settings.
            if (ExistsAtSuffix(e, "/shared_link") && !IsNull()) {
                if (ExistsAtSuffix(e, "/shared_link/url")) { o.SetLabel(GetText()); }
                if (ExistsAtSuffix(e, "/shared_link/effective_access")) { o.SetVersion(ParseAccess(GetText())); }
                if (ExistsAtSuffix(e, "/shared_link/permissions/can_download")) { o.SetIsFolder(IsTrue()); }
                if (ExistsAtSuffix(e, "/shared_link/download_url") && !IsNull()) { o.SetCategory(GetText()); }
                if (ExistsAtSuffix(e, "/shared_link/unshared_at") && !IsNull()) { o.SetExtension(GetText()); }
                if (ExistsAtSuffix(e, "/shared_link/is_password_enabled")) { o.SetIsDeleted(IsTrue()); }
            }

            if (ExistsAtSuffix(e, "/size")) {
                o.SetTimestamp(ReadLong());
            }
            if (ExistsAtSuffix(e, "/sync_state")) {
                o.SetCount(ParseSyncState(GetText()));
            }
            if (ExistsAtSuffix(e, "/tags")) {
                StringList tags = new StringList();
                ReadChildrenInto(tags);
                // typeText is reused as the join buffer now that the type has been checked.
                JoinStrings(tags, ",", typeText);
                o.SetFormat(typeText.ToText());
            }
            if (ExistsAtSuffix(e, "/item_status")) {
                // Any item_status other than active marks the record as trashed, which makes
                // DeleteFile use the /trash path.
                o.SetIsHidden(CompareStrings(StatusActiveText, GetText()) != 0);
            }
            if (ExistsAtSuffix(e, "/trashed_at") && !IsNull()) {
                o.SetEncoding(GetText());
            }
            if (ExistsAtSuffix(e, "/file_version/id")) {
                o.SetComment(GetText());
            }
        }

        private string ParseResourceId(bool e) {
            // Returns the prefixed id from the top-level id, or from the first entry when the
            // response is a list; throws when neither exists.
            if (ExistsAt(JsonIdPath)) {
                return AddPrefix(GetText(), e);
            }
            else { // If the response has entries
                const string entriesPath = "/json/entries";
                if (ExistsAtSuffix(entriesPath, "/[1]/id")) {
                    return AddPrefix(GetText(), e);
                }
            }

            throw new EngineException(ErrorGeneral, "Cannot parse resource Id from response.");
        }

        private void ParseUploadSession() {
            // StartByte becomes part_size times the number of parts already processed, e.g.
            // part_size 8388608 and 3 parts give StartByte 25165824, so the next fragment starts
            // after them.
            AppendPath("/json/session_endpoints/status");
            resumeUrl.Set(GetText());
            AppendPath("/json/session_expires_at");
            uploadExpiration.Set(GetText());
            AppendPath("/json/part_size");
            FragmentSize = ReadInt();

            AppendPath("/json/num_parts_processed");
            StartByte = FragmentSize * ReadLong();
        }

        private string AddPrefix(string e, bool o) {
            // e.g. ("123", true) gives "f:123" and ("0", false) gives "d:0".
            ScratchBuffer.Set((o ? FilePrefix : FolderPrefix));
            ScratchBuffer.Append(e);
            return ScratchBuffer.ToText();
        }

        private void CreateUploadSession(string e, string o) {
            // POST with no extra query parameters and a JSON body; the response sets resumeUrl,
            // expiry, part size and StartByte.
            omitQueryParameters = true;
            SetRequestContentType(JsonMimeType);
            SendMethodRequest(e, HttpMethodPost, o);
            ParseUploadSession();
        }

        private void GetUploadedParts(TextBuffer e) {
            // Collects the part records from the session's /parts listing into e as comma-joined
            // raw JSON objects, following offset paging until UpdateNextOffset leaves the page
            // marker empty.
            const string entriesPath = "/json/entries";

            TextBuffer url = new TextBuffer();
            RequireNonEmpty(resumeUrl.ToText(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
            url.Set(resumeUrl.ToText());
            url.Append("/parts");
            SetRequestContentType("");

            e.Clear();
            TextBuffer page = new TextBuffer();
            do {
                omitQueryParameters = true;
                if (page.Length() > 0) {
                    SetOptionalHeader(OffsetParameter, page.ToText());
                }

                SendMethodRequest(url.ToText(), 1, "");
                // Raw values make the reader return the entries array as JSON text.
                rootWriter.SetRawValues(true);

                if (!TryGetText(entriesPath, page)) {
                    throw new EngineException(ErrorGeneral, "Failed to commit resumable upload.");
                }

                // Keeps what lies between the outer brackets, e.g. [{...},{...}] becomes
                // {...},{...}, so pages can be joined.
                page.Slice(page.IndexOf('[') + 1, page.LastIndexOf(']'));
                page.Trim();

                if (e.Length() > 0) {
                    e.AppendChar(',');
                }
                e.Append(page.ToText());

                // The page buffer now holds the next offset, or is empty after the last page.
                UpdateNextOffset(page);
            } while (page.Length() > 0);
        }

        // This method creates new resources or updates existing resources.
        private void UploadResource(ObjectMetadata e, bool o) {
            // A non-zero StartByte with FireEventsEnabled means an earlier session is resumed,
            // which needs its resumeUrl.
            bool resuming = (FireEventsEnabled && StartByte > 0);
            if (resuming && resumeUrl.Length() == 0) {
                throw new EngineException(ErrorResumeEncryptedStream, "UploadSessionId must be set before attempting to resume an upload.");
            }
            ValidateLocalFileReadable();

            TextBuffer tempPath = new TextBuffer();
            bool usedTempFile = false;
            long fileSize = GetRemainingLength(uploadData);

            // Folders have no content, and an update with nothing to send returns without a
            // request.
            if (e.GetFlags() != ResourceTypeFile || (fileSize == 0 && o)) {
                return;
            }

            if (fileSize > 0 || UploadStream != null) {
                // When HasPendingData reports true, the content is first run through ProcessCrypto
                // into a temporary file, which becomes the upload source and whose length replaces
                // the size.
                if (HasPendingData()) {
                    ReadTempPath(tempPath);
                    ProcessCrypto(tempPath.ToText(), true, uploadData, UploadStream);
                    usedTempFile = true;
                    fileSize = GetFileLength(tempPath.ToText());
                }
            }

            // A chunked session is used when resuming or when FireEventsEnabled is on and there is
            // content; otherwise one multipart POST carries the whole file.
            bool useSession = (resuming || (FireEventsEnabled && fileSize > 0));
            long streamPosition = -1;
            // The stream position is saved so it can be restored for the whole-file hash after the
            // fragments are read.
            if (useSession && !usedTempFile && UploadStream != null) {
                streamPosition = GetUploadStreamPosition();
            }

            bool closeStream = GetCloseStreamAfterTransfer();
            TextBuffer savedContentType = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            try {
                savedContentType.Set(GetRequestContentType());
                savedHeaders.Set(GetOtherHeaders());
                ClearLogBuffers();
                // DebugLogging keeps TransmitData from clearing log buffers between the several
                // requests of this upload; finally switches it off.
                DebugLogging = true;

                TextBuffer attributes = new TextBuffer();
                // A resumed session already exists, so no attributes are built for it.
                if (!resuming) {
                    BeginRoot();
                    bodyWriter.StartObject();
                    if (!o) {
                        // Sessions take the name as file_name and simple uploads as name; updates
                        // send no name.
                        WriteProperty((useSession ? "file_name" : NameParameter), e.GetTag());
                    }
                    if (useSession) {
                        WriteLong("file_size", fileSize);
                        if (!o) {
                            WriteProperty("folder_id", StripPrefix(e.GetUrl()));
                        }
                    }
                    else {
                        WriteNonEmpty("content_modified_at", clientModifiedTime.ToText(), 2);
                        if (!o) {
                            WriteNonEmpty("content_created_at", clientCreatedTime.ToText(), 2);
                            bodyWriter.PutName(ParentField);
                            bodyWriter.StartObject();
                            WriteProperty(IdParameter, StripPrefix(e.GetUrl()));
                            bodyWriter.EndObject();
                        }
                    }
                    bodyWriter.EndObject();
                    attributes.Set(bodyWriter.ToJson());
                    // An empty object means no attributes, so UploadSimple leaves out the
                    // attributes part.
                    if (attributes.IsEqual("{}")) {
                        attributes.Clear();
                    }
                }

                TextBuffer url = new TextBuffer();
                url.Set(UploadUrl);
                if (o && !resuming) {
                    url.AppendFormat("/%s", new object[] { StripPrefix(e.GetChecksum()) });
                }

                if (useSession) {
                    if (!resuming) {
                        url.Append("/upload_sessions");
                        CreateUploadSession(url.ToText(), attributes.ToText());
                    }

                    // The stream must stay open after the fragments because it is read again for
                    // the hash.
                    if (streamPosition > -1) {
                        SetCloseStreamAfterTransfer(false);
                    }
                    TransferChunks(fileSize, uploadData, tempPath.ToText());

                    ByteBuffer hashInput = new ByteBuffer();
                    TextBuffer commitHeaders = new TextBuffer();
                    TextBuffer hashText = new TextBuffer();

                    // Moves back to the saved position before hashing the whole content.
                    SeekUploadStream(streamPosition);
                    ComputeHash(hashInput, tempPath.ToText(), closeStream, true, hashText);
                    commitHeaders.Format("Digest: sha=%s\r\n", new object[] { hashText.ToText() });

                    // For an update with a known etag, the commit is conditional on it.
                    if (o && SafeLength(e.GetOwnerId()) > 0) {
                        commitHeaders.AppendFormat("If-Match: %s\r\n", new object[] { e.GetOwnerId() });
                    }

                    SetOtherHeaders(commitHeaders.ToText());

                    // hashText is reused: after this call it holds the parts list, while the
                    // digest is already in the headers.
                    GetUploadedParts(hashText);
                    SetRequestContentType(JsonMimeType);

                    BeginRoot();
                    bodyWriter.StartObject();
                    if (clientModifiedTime.Length() > 0) {
                        bodyWriter.PutName("attributes");
                        bodyWriter.StartObject();
                        WriteProperty("content_modified_at", clientModifiedTime.ToText());
                        bodyWriter.EndObject();
                    }
                    bodyWriter.PutName("parts");
                    bodyWriter.StartArray();
                    bodyWriter.PutRaw(hashText.ToText());
                    bodyWriter.EndArray();
                    bodyWriter.EndObject();

                    url.Set(resumeUrl.ToText());
                    url.Append("/commit");

                    omitQueryParameters = true;
                    SendMethodRequest(url.ToText(), HttpMethodPost, bodyWriter.ToJson());
                }
                else {
                    url.Append("/content");
                    UploadSimple(url.ToText(), e.GetTag(), (o ? e.GetOwnerId() : ""), attributes, tempPath.ToText());
                }
            }
            finally {
                // Runs on success and failure: the temp file is deleted and the caller's content
                // type, headers and stream-closing setting come back.
                if (usedTempFile) {
                    DeleteFileQuietly(tempPath.ToText());
                }

                SetRequestContentType(savedContentType.ToText());
                SetOtherHeaders(savedHeaders.ToText());
                DebugLogging = false;
                ClearSession();
                SetCloseStreamAfterTransfer(closeStream);
            }
        }

        private long GetFileSize(string e, string o) {
            // Returns the size from a fields=size GET, or -1 for a non-file id, a missing size or
            // a failed request.
            long size = -1;

            if (!IsFileId(e)) {
                return size;
            }

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);
            SetHeaderIfNotEmpty("version", o);
            SetOptionalHeader(FieldsParameter, "size");

            try {
                SendMethodRequest(url.ToText(), HttpMethodGet, "");

                if (ExistsAt("/json/size")) {
                    size = ReadLong();
                }
            }
            catch (EngineException) {
                return size;
            }
            return size;
        }

        private void UpdateResource(ObjectMetadata e, bool o) {
            // With o true it sends the parent and a non-empty name (rename/move); with o false it
            // sends parent, name, description, tags and folder sync_state. The PUT is conditional
            // on the etag when known and asks for the full fields list back.
            TextBuffer parentText = new TextBuffer();

            BeginRoot();
            bodyWriter.StartObject();

            // The parent is written only when the record has one; "d:0" becomes "0".
            parentText.Set(StripPrefix(e.GetUrl()));
            if (parentText.Length() > 0) {
                bodyWriter.PutName(ParentField);
                bodyWriter.StartObject();
                WriteProperty(IdParameter, parentText.ToText());
                bodyWriter.EndObject();
            }

            if (o) {
                WriteNonEmpty(NameParameter, e.GetTag(), 2);
            }
            else {
                StringList tags = new StringList();
                WriteProperty(NameParameter, e.GetTag());
                WriteProperty(DescriptionParameter, e.GetKind());
                // Tags are kept as comma-separated text and sent as an array, e.g. "a,b" gives
                // ["a","b"].
                ExtractPathSegments(e.GetFormat(), ",", tags);
                WriteChildren("tags", tags, 2);
                if (e.GetFlags() == ResourceTypeFolder) {
                    // parentText is reused as scratch for the sync state text.
                    FormatSyncState(e.GetCount(), parentText);
                    WriteNonEmpty("sync_state", parentText.ToText(), 2);
                }
            }
            bodyWriter.EndObject();

            TextBuffer url = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();

            BuildResourceUrl("", e.GetChecksum(), url);
            savedHeaders.Set(GetOtherHeaders());

            if (SafeLength(e.GetOwnerId()) > 0) {
                headers.Format("If-Match: %s\r\n", new object[] { e.GetOwnerId() });
            }

            try {
                omitQueryParameters = true;
                SetOtherHeaders(headers.ToText());
                SetOptionalHeader(FieldsParameter, resourceFields.ToText());
                SendMethodRequest(url.ToText(), 5, bodyWriter.ToJson());
            }
            finally {
                SetOtherHeaders(savedHeaders.ToText());
                ClearSession();
            }
        }

        private void SendSharedLink(string e, bool o) {
            // With o true it sends {"shared_link":null}, removing the link; otherwise access, an
            // optional unshared_at, the password and, unless access is collaborators (2), the
            // can_download permission. The response is limited to the shared_link field.
            BeginRoot();

            bodyWriter.StartObject();
            if (o) {
                WriteNull(SharedLinkField);
            }
            else {
                TextBuffer accessText = new TextBuffer();
                FormatAccess(createLinkAccess, accessText);

                bodyWriter.PutName(SharedLinkField);
                bodyWriter.StartObject();
                WriteProperty("access", accessText.ToText());

                WriteNonEmpty("unshared_at", createLinkExpiration.ToText(), 2);

                // The literal text "null" sends a JSON null password; other non-empty text sets it
                // and empty text leaves it out.
                if (createLinkPassword.IsEqual("null")) {
                    WriteNull("password");
                }
                else if (createLinkPassword.Length() > 0) {
                    WriteProperty("password", createLinkPassword.ToText());
                }
                if (createLinkAccess != 2) {
                    bodyWriter.PutName("permissions");
                    bodyWriter.StartObject();
                    WriteBool("can_download", createLinkAllowDownloads);
                    bodyWriter.EndObject();
                }
                bodyWriter.EndObject();
            }
            bodyWriter.EndObject();

            TextBuffer url = new TextBuffer();
            BuildResourceUrl("", e, url);

            SetOptionalHeader(FieldsParameter, SharedLinkField);
            omitQueryParameters = true;

            SendMethodRequest(url.ToText(), 5, bodyWriter.ToJson());
        }

        // Sends the multi-part POST request to begin the upload of a single part, non resumable Box upload.
        private void UploadSimple(string e, string o, string @as, TextBuffer by, string ce) {
            // Builds and POSTs a multipart body with an optional attributes part and the file
            // part; content comes from, in order, the path ce, UploadStream, LocalFile or
            // uploadData, and a non-empty @as is sent as If-Match.
            TextBuffer headers = new TextBuffer();
            if (hashSimpleUploads) {
                ByteBuffer hashInput = new ByteBuffer();
                TextBuffer hashText = new TextBuffer();
                ComputeHash(hashInput, ce, false, false, hashText);
                headers.Format("Content-MD5: %s\r\n", new object[] { hashText.ToText() });
            }
            if (SafeLength(@as) > 0) {
                headers.AppendFormat("If-Match: %s\r\n", new object[] { @as });
            }

            multipart.Reset();
            // An empty attributes buffer means no attributes part.
            if (by.Length() > 0) {
                MultipartPart attributesPart = new MultipartPart();
                attributesPart.SetEncoding(4);
                attributesPart.SetHeaders(AttributesPartHeaders);
                attributesPart.SetData(by.GetBytes());
                multipart.Parts().Add(attributesPart);
            }

            MultipartPart filePart = new MultipartPart();
            if (SafeLength(ce) > 0) {
                filePart.SetFileName(ce);
            }
            else if (UploadStream != null) {
                filePart.SetStream(UploadStream);
            }
            else if (LocalFile.Size() > 0) {
                filePart.SetFileName(GetLocalFileText());
            }
            else if (uploadData.Length() > 0) {
                filePart.Data = uploadData.ToArray();
            }

            TextBuffer partHeaders = new TextBuffer();
            // The file name o goes into the part's Content-Disposition filename.
            partHeaders.Format(FilePartHeaders, new object[] { o });
            filePart.SetEncoding(4);
            filePart.SetHeaders(partHeaders.ToText());
            multipart.Parts().Add(filePart);

            bool useTempFile = false;
            try {
                // With UploadTempFile set the body is written there, sent from disk and deleted
                // afterwards; otherwise it is built and sent from memory.
                if (uploadTempFile.Length() > 0) {
                    useTempFile = true;
                    multipart.SetOutputFile(uploadTempFile.ToText());
                    multipart.EncodeToFile();
                    SetRequestBodyFile(uploadTempFile.ToText());
                }
                else {
                    multipart.EncodeToMemory();
                }

                TextBuffer contentType = new TextBuffer();
                // The encoder's boundary must appear in the content type so the parts can be told
                // apart.
                contentType.Format("multipart/form-data; boundary=\"%s\"", new object[] { multipart.GetBoundary() });
                SetRequestContentType(contentType.ToText());
                SetOtherHeaders(headers.ToText());
                omitQueryParameters = true;
                if (useTempFile) {
                    // Progress is measured against the full encoded body size.
                    BeginProgress(GetFileLength(uploadTempFile.ToText()));
                    SendMethodRequest(e, HttpMethodPost, "");
                }
                else {
                    byte[] body = multipart.GetEncodedBytes();
                    BeginProgress(body.Length);
                    TransmitData(e, HttpMethodPost, body, body.Length, true);
                }
            }
            finally {
                if (useTempFile) {
                    DeleteFileQuietly(uploadTempFile.ToText());
                }
            }
        }

        // This method is called to process each fragment of a resumable upload.
        protected internal override void OnChunk(ByteBuffer e, long o) {
            // Each fragment is PUT to the session URL with a Content-Range and a Digest of that
            // fragment, e.g. StartByte 8388608, an 8388608-byte fragment and o = 20000000 give
            // "bytes 8388608-16777215/20000000"; StartByte then advances by the fragment length so
            // the next range follows on.
            omitQueryParameters = true;

            TextBuffer hashText = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            ComputeHash(e, "", false, true, hashText);
            headers.Format(ContentRangeHeaders, new object[] { StartByte, StartByte + e.Length() - 1, o, hashText.ToText() });

            SetOtherHeaders(headers.ToText());
            SetRequestContentType(OctetStreamMimeType);

            TransmitData(resumeUrl.ToText(), HttpMethodPut, e.ToArray(), e.Length(), true);

            StartByte += e.Length();
        }

        private void BuildRequestUrl(string e, TextBuffer o) {
            // Moves queryParameters (unless suppressed) and any query pairs already in e into
            // OptionalHeaders, cuts the query off, then appends every optional header URL-encoded;
            // a pair without = gets an empty value and a pair starting with = is skipped.
            o.Set(e);
            o.Trim();

            if (!omitQueryParameters) {
                for (int i = 0; i < queryParameters.Size(); i++) {
                    StringPair parameter = (StringPair)queryParameters.ItemAt(i);
                    SetOptionalHeader(parameter.GetFirst(), parameter.GetSecond());
                }
            }

            int index = o.IndexOf('?');
            if (index > -1) {
                StringList pairs = new StringList();
                ExtractPathSegments(o.SubstringFrom(index + 1), "&", pairs);
                o.Slice(0, index);

                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();
                for (int j = 0; j < pairs.Size(); j++) {
                    name.Set(pairs.GetString(j));
                    index = name.IndexOf('=');
                    if (index < 0 || index >= name.Length() - 1) {
                        value.Clear();
                    }
                    else {
                        if (index <= 0) {
                            continue;
                        }
                        value.Set(name.SubstringFrom(index + 1));
                        name.Slice(0, index);
                    }

                    SetOptionalHeader(name.ToText(), value.ToText());
                }
            }

            for (int j = 0; j < OptionalHeaders.Size(); j++) {
                StringPair header = (StringPair)OptionalHeaders.ItemAt(j);
                // The first parameter opens the query with ?, the rest are joined with &.
                o.AppendChar((j > 0) ? '&' : '?');
                o.AppendEncoded(header.GetFirst());
                o.AppendChar('=');
                o.AppendEncoded(header.GetSecond());
            }
        }

        protected internal override void TransmitData(string e, int o, byte[] @as, int by, bool ce) {
            // A negative length means the whole array is sent.
            if (by < 0) {
                by = @as.Length;
            }

            TextBuffer url = new TextBuffer();
            TextBuffer savedContentType = new TextBuffer();
            try {
                // The content type is blanked for this request only and restored in finally.
                if (omitContentType) {
                    savedContentType.Set(GetRequestContentType());
                    SetRequestContentType("");
                }
                BuildRequestUrl(e, url);
                SetRequestUrl(url.ToText());

                SetRequestBody(@as, 0, by);
                PerformRequest(o, ce);
            }
            finally {
                if (savedContentType.Length() > 0) {
                    SetRequestContentType(savedContentType.ToText());
                }
                // Log buffers are kept while DebugLogging is on, so a multi-request upload is
                // logged as a whole; ClearSession then resets the one-shot flags.
                if (!DebugLogging) ClearLogBuffers();
                LogRequestResponse();
                ClearSession();
            }
        }

        protected internal override void ClearSession() {
            // While holdSession is set nothing is reset, so consecutive requests share the
            // one-shot flags and the base session state.
            if (!holdSession) {
                omitContentType = false;
                omitQueryParameters = false;
                base.ClearSession();
            }
        }

        // This method checks to see if an error was returned and throws an exception if it was.
        protected internal override void HandleErrorBody(TextBuffer e) {
            // Builds "Server Error [code]: message" from the JSON error body, or uses the raw body
            // when it cannot be parsed, then always throws: authorization texts as
            // ErrorStreamUnsupported, [trashed] as 702, anything else as ErrorGeneral.
            TextBuffer message = new TextBuffer();

            BeginWriteBody();
            try {
                rootWriter.SetInput(e.ToText());

                rootWriter.Parse();
                rootWriter.Select("/json/code");

                message.Format("Server Error [%s]", new object[] { GetText() });

                if (ExistsAt("/json/message")) {
                    message.AppendFormat(": %s", new object[] { GetText() });
                }
            }
            catch (System.Exception) {
                message.SetBytes(e.GetBytes());
            }

            if (message.Contains("unauthorized") || message.Contains("invalid_grant") || message.Contains("access_denied_insufficient_permissions")) {
                throw new EngineException(ErrorStreamUnsupported, message.ToText());
            }
            if (message.Contains("[trashed]")) {
                throw new EngineException(ErrorItemTrashed, message.ToText());
            }
            throw new EngineException(ErrorGeneral, message.ToText());
        }
        #endregion

        #region Events
        public override void CheckAbort(int fragmentNumber, int fragmentCount, bool[] interrupt) {
            // Forwards fragment progress and the interrupt array to the receiver when one was
            // given.
            if (events != null) events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
        }
        #endregion

        #region Explicit interface members
        /// <summary>
        /// Calls CheckAbort, which forwards to the receiver, so the class can stand wherever an
        /// IBoxEvents is expected.
        /// </summary>
        void IBoxEvents.FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { this.CheckAbort(fragmentNumber, fragmentCount, interrupt); }
        #endregion
        #region Public Events

        
        public void FireMetadataList(string name, string value, int valueType, string containerScope, string containerSchema, string resourceId) {
            // ParseMetadataInstance passes key, value, mode, scope, template and the prefixed
            // parent id in this order.
            if (events != null) events.FireMetadataList(name, value, valueType, containerScope, containerSchema, resourceId);
        }
        
        public void FireResourceList(string id, string name, string description, int resourceType, string createdTime, string modifiedTime, long size, string versionId, string eTag, string hash, bool trashed, string sharedLink) {
            // ParseEntries and FetchResourceAndNotify pass ObjectMetadata slots in this order: id,
            // name, description, type, created time, modified time, size, version id, etag, sha1,
            // trashed flag and shared link URL.
            if (events != null) events.FireResourceList(id, name, description, resourceType, createdTime, modifiedTime, size, versionId, eTag, hash, trashed, sharedLink);
        }
        
        #endregion
    }
}
