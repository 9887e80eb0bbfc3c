/*
 * Wraps a remote file-sharing REST API: public methods check their arguments and the account
 * subdomain, store them in per-request fields, and call Execute with an operation code. Execute
 * runs every request through one pipeline: PrepareOperation clears the outputs the operation will
 * fill, BuildUrl assembles the URL and query string, BuildBody sets the body, GetHttpMethod picks
 * the verb, SendRequest sends it, and a switch reads the JSON reply into result fields or lists.
 * Parsed items, shares, permissions and users stay in lists that later calls such as RenameItem,
 * UpdateLink and UpdatePermission read back, and most parsed entries are also raised to the owner
 * through IClientEvents2 callbacks. Uploads are sent either whole in one request or, when
 * FireEventsEnabled is set, as hashed chunks through OnChunk, with offsets that let a later call
 * resume.
 */
using System;

namespace App.Crypto {
/// <summary>
/// Inputs for a request travel in fields, not parameters, so each public operation overwrites only
/// the fields it uses and leaves the rest as earlier calls set them. ResetState returns most of
/// them to defaults. Replies are read through JsonPathNode members such as ExistsAtSuffix, GetText
/// and ReadValue.
/// </summary>
internal class ApiClient : JsonPathNode, IClientEvents2, IAsyncComponent, IComponentConfig {
    /// <summary>
    /// Operation codes used as switch keys by PrepareOperation, BuildUrl, BuildBody, GetHttpMethod
    /// and Execute. Several callers pass the numbers directly, for example Execute(9) in
    /// DownloadItem, Execute(8) in OnChunk and Execute(1) in CopyItem, so these values must stay as
    /// they are.
    /// </summary>
    private const int OpNone = 0;
    private const int OpCopy = 1;
    private const int OpCreateFolder = 2;
    private const int OpDeleteItem = 3;
    private const int OpRenameItem = 4;
    private const int OpGetItem = 5;
    private const int OpListChildren = 6;
    private const int OpUploadInit = 7;
    private const int OpUploadChunk = 8;
    private const int OpDownload = 9;
    private const int OpCreateSendShare = 10;
    private const int OpDeleteLink = 11;
    private const int OpUpdateLink = 12;
    private const int OpGetLink = 13;
    private const int OpListLinks = 14;
    private const int OpListLinkItems = 15;
    private const int OpCreateUser = 16;
    private const int OpDeleteUser = 17;
    private const int OpUpdateUser = 18;
    private const int OpFindUser = 19;
    private const int OpGetAddressBook = 20;
    private const int OpCreatePermission = 21;
    private const int OpUpdatePermission = 22;
    private const int OpGetPermission = 23;
    private const int OpListPermissions = 24;
    private const int OpSearch = 25;
    private const int OpRawRequest = 26;
    private const int OpUpdateItem = 27;
    private const int OpGetFileSize = 28;
    private const int OpCreateRequestShare = 29;
    private const int OpSendShareWithEmails = 30;
    private const int OpRequestShareWithEmails = 31;
    private const int OpDeletePermission = 32;
    private const int OpBulkDelete = 33;
    /// <summary>
    /// Item kinds that ParseItemKind returns and each ItemInfo2 stores; any type text it does not
    /// recognise is reported as ItemKindFile.
    /// </summary>
    public const int ItemKindFile = 0;
    public const int ItemKindFolder = 1;
    public const int ItemKindLink = 2;
    public const int ItemKindNote = 3;
    public const int ItemKindSymbolicLink = 4;
    /// <summary>
    /// ParseShareKind maps the reply's ShareType text to these, and BuildShareBody uses them to
    /// choose between an item list and a folder reference.
    /// </summary>
    public const int ShareKindSend = 0;
    public const int ShareKindRequest = 1;
    /// <summary>
    /// Access levels are stored as these numbers; ParseAccessLevel maps the four names below to
    /// them, with unknown text becoming AccessLevelAnonymous, and BuildShareBody maps the numbers
    /// back to the names when writing a share.
    /// </summary>
    public const int AccessLevelAnonymous = 0;
    public const int AccessLevelRequireUserInfo = 1;
    public const int AccessLevelRequireLoginEmployeesAndClients = 2;
    public const int AccessLevelRequireLoginEmployeesOnly = 3;
    public const String AnonymousAccessName = "Anonymous";
    public const String RequireUserInfoAccessName = "RequireUserInfo";
    public const String RequireLoginEmployeesAndClientsName = "RequireLoginEmployeesAndClients";
    public const String RequireLoginEmployeesOnlyName = "RequireLoginEmployeesOnly";
    /// <summary>
    /// [SUBDOMAIN] is replaced with accountSubdomain at the end of BuildUrl; every operation except
    /// a chunk upload starts its URL from this template.
    /// </summary>
    private const String BaseUrlTemplate = "https://[SUBDOMAIN].sf-api.com/sf/v3";
    /// <summary>
    /// Used to split the comma-separated id and email arguments and to join the bulk-delete id
    /// array.
    /// </summary>
    private const String ListSeparator = ",";
    /// <summary>
    /// Flags set through ReadConfiguration (CreatePermissionNotify, DeleteChildItemsPermanently,
    /// DeleteUserCompletely, ForceSync, IncludeDeletedItems, IncludeExpiredLinks) and sent as query
    /// parameters or body parts by BuildUrl and BuildPermissionBody.
    /// </summary>
    private bool notifyOnPermission;
    private bool deleteChildItemsPermanently;
    private bool deleteUserCompletely;
    private bool forceSync;
    private bool includeDeletedItems;
    private bool includeExpiredLinks;
    /// <summary>
    /// Offset sent as the skip parameter of a search; ReadSearchResults adds the number of results
    /// to it while the reply reports partial results and sets it back to 0 otherwise.
    /// </summary>
    private int skipCount;
    /// <summary>
    /// Search page size; -1, the ResetState default, means no maxResults parameter is sent, because
    /// BuildUrl adds it only when positive.
    /// </summary>
    private int maxResults;
    /// <summary>
    /// Computes the whole-file hash and the per-chunk hashes in ComputeHash; it is created in the
    /// constructor before ResetState configures it.
    /// </summary>
    private HashStream hashStream;
    /// <summary>
    /// Set by OnChunk when the current chunk reaches the end of the data; it drives the finish flag
    /// and whether filehash is sent, and Upload sets it back to false at the end.
    /// </summary>
    private bool isLastChunk;
    private int chunkIndex;
    /// <summary>
    /// Index into permissionResults chosen by UpdatePermission; BuildBody reads that entry to build
    /// the PATCH body.
    /// </summary>
    private int permissionIndex;
    /// <summary>
    /// Size sent as fileSize with the upload-init request and passed to TransferChunks and
    /// LoadChunk; replaced by the temp file length when the data is first written to a temp file.
    /// </summary>
    private long uploadFileSize;
    /// <summary>
    /// File size read by the OpGetFileSize request that DownloadItem sends first, then handed to
    /// StartTransferAt.
    /// </summary>
    private long downloadSize;
    private bool recursive;
    /// <summary>
    /// The owner cast to IClientEvents2, or null when the owner does not implement it; CheckAbort
    /// and the Fire methods forward to it only when it is set.
    /// </summary>
    private IClientEvents2 eventSink;
    /// <summary>
    /// Settings for new shares: BuildShareBody writes its title, expiration, access level,
    /// view-only flag and download limit, and its _YoA value becomes the notify query parameter of
    /// share-creation requests.
    /// </summary>
    private NativeLinkOptions shareDraft = new NativeLinkOptions();
    /// <summary>
    /// Flags for CreatePermission's body; UpdatePermission uses an entry of permissionResults
    /// instead.
    /// </summary>
    private NativePermissionOptions permissionDraft = new NativePermissionOptions();
    /// <summary>
    /// Name and value pairs added by AddQueryFilter; BuildUrl sends them as query parameters on
    /// every request except chunk uploads. ResetState does not clear this list, so filters outlive
    /// a Reset.
    /// </summary>
    private SharedCore.ObjectList queryFilters = new SharedCore.ObjectList();
    /// <summary>
    /// Result lists are refilled by get, list and search operations; RenameItem, UpdateLink and
    /// UpdatePermission look entries up in them, so those calls need a matching earlier read.
    /// </summary>
    private SharedCore.ObjectList itemResults = new SharedCore.ObjectList();
    private SharedCore.ObjectList shareResults = new SharedCore.ObjectList();
    private SharedCore.ObjectList permissionResults = new SharedCore.ObjectList();
    private SharedCore.ObjectList userResults = new SharedCore.ObjectList();
    /// <summary>
    /// Text added as Message to permission bodies, only while notifyOnPermission is true.
    /// </summary>
    private TextBuffer notifyMessage = new TextBuffer();
    private ByteBuffer fileData = new ByteBuffer();
    private TextBuffer listUsersType = new TextBuffer();
    /// <summary>
    /// Chunk upload URL, read from the upload-init reply only in streaming mode; BuildUrl prefers
    /// it over uploadUri whenever it is non-empty.
    /// </summary>
    private TextBuffer chunkUri = new TextBuffer();
    private TextBuffer accountSubdomain = new TextBuffer();
    /// <summary>
    /// Body buffer shared by share creation, raw requests and chunk uploads; BuildShareBody and
    /// LoadChunk clear it before writing, RequestRaw sets it from its argument.
    /// </summary>
    private ByteBuffer requestBody = new ByteBuffer();
    private ByteBuffer chunkData = new ByteBuffer();
    /// <summary>
    /// Upload URL from the upload-init reply, used for the single-request upload when chunkUri is
    /// empty.
    /// </summary>
    private TextBuffer uploadUri = new TextBuffer();
    private TextBuffer userCompany = new TextBuffer();
    private TextBuffer userEmail = new TextBuffer();
    private TextBuffer shareSubject = new TextBuffer();
    private TextBuffer shareBody = new TextBuffer();
    private TextBuffer userFirstName = new TextBuffer();
    private TextBuffer itemId = new TextBuffer();
    private TextBuffer targetId = new TextBuffer();
    private TextBuffer userLastName = new TextBuffer();
    private TextBuffer linkId = new TextBuffer();
    private TextBuffer shareUri = new TextBuffer();
    private TextBuffer userId = new TextBuffer();
    /// <summary>
    /// Id read from the reply to copy, create-folder, create-user and every upload-chunk request;
    /// PrepareOperation clears it before those requests, so a failed request leaves it empty.
    /// </summary>
    private TextBuffer resultId = new TextBuffer();
    private TextBuffer folderName = new TextBuffer();
    private TextBuffer fileName = new TextBuffer();
    /// <summary>
    /// Hash of the current chunk, computed in OnChunk and sent as the hash parameter.
    /// </summary>
    private TextBuffer chunkHash = new TextBuffer();
    /// <summary>
    /// Hash of the whole upload, computed once per upload in streaming mode and sent only with the
    /// last chunk; Upload clears it only on its normal exit, so it survives a failed attempt.
    /// </summary>
    private TextBuffer fileHash = new TextBuffer();
    private TextBuffer httpMethod = new TextBuffer();
    private TextBuffer itemPath = new TextBuffer();
    private TextBuffer searchQuery = new TextBuffer();
    private TextBuffer requestPath = new TextBuffer();
    /// <summary>
    /// Temp file holding the processed upload data; it is deleted only after a successful upload,
    /// so a resumed upload can reuse it.
    /// </summary>
    private TextBuffer tempFilePath = new TextBuffer();
    /// <summary>
    /// Ids split from the CreateSendShare, CreateSendShareWithEmails and BulkDeleteItems arguments
    /// and read by BuildShareBody and the bulk-delete body.
    /// </summary>
    private StringList itemIds = new StringList();
    private StringList emails = new StringList();
    /// <summary>
    /// User fields staged for CreateUser's body; passed to _UYB after the request whether or not it
    /// fails.
    /// </summary>
    private RawShareUser userDraft = new RawShareUser();

   /// <summary>
   /// The owner doubles as event sink when it implements IClientEvents2. hashStream has to exist
   /// before ResetState runs, because ResetState configures and resets it.
   /// </summary>
   public ApiClient(object owner, object context) : base(owner, context) {
        if (owner is IClientEvents2) {
            this.eventSink = (IClientEvents2)owner;
        }
        this.hashStream = new HashStream(owner, context);
      this.ResetState();
   }

   /// <summary>
   /// Returns the per-request state to defaults: forceSync true, maxResults -1, counters and sizes
   /// 0, and every text buffer, byte buffer and result list cleared, including accountSubdomain,
   /// which must be set again before the next operation. queryFilters and permissionIndex are left
   /// as they are. It also calls SetFollowRedirects(1) and hands JsonMimeType to _OA.
   /// </summary>
   private void ResetState() {
        this.notifyOnPermission = false;
        this.deleteChildItemsPermanently = false;
        this.deleteUserCompletely = false;
        this.downloadSize = 0;
        this.forceSync = true;
        this.isLastChunk = false;
        this.chunkIndex = 0;
        this.includeDeletedItems = false;
        this.includeExpiredLinks = false;
        this.recursive = false;
        this.skipCount = 0;
        this.maxResults = -1;
        this.uploadFileSize = 0;
        this.hashStream.Config("CloseInputStreamAfterProcessing=False");
        this.SetFollowRedirects(1);
        this._OA(JsonMimeType);
        this.shareDraft._IAc();
        this.notifyMessage.Clear();
        this.permissionDraft._p9();
        this.userDraft._UYB();
        this.accountSubdomain.Clear();
        this.itemResults.Clear();
        this.shareResults.Clear();
        this.listUsersType.Clear();
        this.permissionResults.Clear();
        this.chunkUri.Clear();
        this.userResults.Clear();
        this.hashStream.Reset();
        this.userCompany.Clear();
        this.userEmail.Clear();
        this.shareSubject.Clear();
        this.shareBody.Clear();
        this.userFirstName.Clear();
        this.itemId.Clear();
        this.targetId.Clear();
        this.userLastName.Clear();
        this.linkId.Clear();
        this.shareUri.Clear();
        this.userId.Clear();
        this.resultId.Clear();
        this.uploadUri.Clear();
        this.folderName.Clear();
        this.fileName.Clear();
        this.requestBody.Clear();
        this.fileData.Clear();
        this.chunkData.Clear();
        this.chunkHash.Clear();
        this.fileHash.Clear();
        this.httpMethod.Clear();
        this.itemPath.Clear();
        this.searchQuery.Clear();
        this.requestPath.Clear();
        this.tempFilePath.Clear();
        this.itemIds._pDb();
        this.emails._pDb();
   }

   public NativeLinkOptions GetShareDraft() { 
      return this.shareDraft; 
   }

   /// <summary>
   /// Replaces the draft object; share-creation requests read whichever object is set here at the
   /// time they are built.
   /// </summary>
   public void SetShareDraft(NativeLinkOptions value) { 
      this.shareDraft = value; 
   }

   public NativePermissionOptions GetPermissionDraft() { 
      return this.permissionDraft; 
   }

   public void SetPermissionDraft(NativePermissionOptions value) { 
      this.permissionDraft = value; 
   }

   public String GetAccountSubdomain() { 
      return this.accountSubdomain.ToText(); 
   }

   /// <summary>
   /// RequireSubdomain checks this value before every public operation, and BuildUrl puts it in
   /// place of [SUBDOMAIN].
   /// </summary>
   public void SetAccountSubdomain(String value) { 
      this.accountSubdomain.Set(value); 
   }

    /// <summary>
    /// Unlike SetAccountSubdomain, this leaves accountSubdomain untouched, which RequireSubdomain
    /// and BuildUrl read; the value is passed through _AvB on a new buffer and then to _6dA.
    /// </summary>
    public void ApplyAccountSubdomain(String value) {
        TextBuffer buffer = new TextBuffer();
        buffer.Set(value);
        buffer._AvB();
        this._6dA(buffer.ToText());
    }

    /// <summary>
    /// Returns the list object itself; later get, list and search calls clear and refill it in
    /// place, so a caller holding it sees those changes.
    /// </summary>
    public SharedCore.ObjectList GetItemResults() {
        return (this.itemResults);
    }

    public SharedCore.ObjectList GetShareResults() {
        return (this.shareResults);
    }

    public SharedCore.ObjectList GetPermissionResults() {
        return (this.permissionResults);
    }

    public SharedCore.ObjectList GetUserResults() {
        return (this.userResults);
    }

    /// <summary>
    /// The live list AddQueryFilter appends to; changes made through it apply to every later
    /// request except chunk uploads.
    /// </summary>
    public SharedCore.ObjectList GetQueryFilters() {
        return (this.queryFilters);
    }

   public String GetChunkUri() { 
      return this.chunkUri.ToText(); 
   }

   /// <summary>
   /// PrepareOperation clears this for an upload-init request, so a value set here is used only
   /// when Upload skips the init, which it does when StartByte is above 0.
   /// </summary>
   public void SetChunkUri(String value) { 
      this.chunkUri.Set(value); 
   }

   public int GetSkipCount() { 
      return this.skipCount; 
   }

   /// <summary>
   /// Sets the next search offset; ReadSearchResults overwrites it after every search.
   /// </summary>
   public void SetSkipCount(int value) { 
      this.skipCount=value; 
   }

   public int GetMaxResults() { 
      return this.maxResults; 
   }

   /// <summary>
   /// ~0 is -1, the only value below 1 that is accepted, and stands for no page size. For example
   /// 25 is stored and later sent as maxResults=25, while 0 or -5 throws error 202 without changing
   /// the field.
   /// </summary>
   public void SetMaxResults(int value) { 
      if (value != ~0 && value < 1) {
         throw new EngineException(202, "Invalid values.");
      }
      this.maxResults=value; 
   }

   public byte[] GetFileBytes() { 
      return this.fileData.ToArray(); 
   }

   /// <summary>
   /// Data to upload when no path or stream is used; Upload measures it with GetRemainingLength,
   /// and PrepareOperation clears it before a download.
   /// </summary>
   public void SetFileBytes(byte[] value) { 
      this.fileData.Set(value); 
   }

   public override void Reset() { 
      base.Reset(); 
      this.ResetState(); 
   }

   /// <summary>
   /// Handles this class's named settings: a query returns the current value, booleans as "True" or
   /// "False", and a set stores the value and returns "". Names not matched here go to the base.
   /// For example ForceSync queried right after ResetState returns "True".
   /// </summary>
   protected internal override String ReadConfiguration(ArgumentReader setting) {
      if (setting.IsName("IncludeDeletedItems")) {
         if (setting.IsQuery()) {
            if (this.includeDeletedItems == false) {
               return "False";
            } else {
               return "True";
            }
         }
         this.includeDeletedItems=setting.GetBool();
         return "";
      }
      if (setting.IsName("IncludeExpiredLinks")) {
         if (setting.IsQuery()) {
            if (this.includeExpiredLinks == false) {
               return "False";
            } else {
               return "True";
            }
         }
         this.includeExpiredLinks=setting.GetBool();
         return "";
      }
      if (setting.IsName("DeleteUserCompletely")) {
         if (setting.IsQuery()) {
            if (this.deleteUserCompletely == false) {
               return "False";
            } else {
               return "True";
            }
         }
         this.deleteUserCompletely=setting.GetBool();
         return "";
      }
      if (setting.IsName("ListUsersType")) {
         if (setting.IsQuery()) {
            return this.listUsersType.ToText();
         } else {
            this.listUsersType.Set(setting.GetString());
            return "";
         }
      }
       if (setting.IsName("CreatePermissionNotify")) {
           if (setting.IsQuery()) {
               if (this.notifyOnPermission == false) {
                   return "False";
               } else {
                   return "True";
               }
           }
           this.notifyOnPermission=setting.GetBool();
           return "";
       }
      if (setting.IsName("CreatePermissionNotifyMessage")) {
         if (setting.IsQuery()) {
            return this.notifyMessage.ToText();
         } else {
            this.notifyMessage.Set(setting.GetString());
            return "";
         }
      }
      if (setting.IsName("DeleteChildItemsPermanently")) {
         if (setting.IsQuery()) {
            if (this.deleteChildItemsPermanently == false) {
               return "False";
            } else {
               return "True";
            }
         }
         this.deleteChildItemsPermanently=setting.GetBool();
         return "";
      }
      if (setting.IsName("ForceSync")) {
         if (setting.IsQuery()) {
            if (this.forceSync == false) {
               return "False";
            } else {
               return "True";
            }
         }
         this.forceSync=setting.GetBool();
         return "";
      }
      // SearchPageSize goes through SetMaxResults, so the same range check applies; a query right
      // after a reset returns "-1".
      if (setting.IsName("SearchPageSize")) {
         if (setting.IsQuery()) {
            return Convert.ToString(this.GetMaxResults()) + "";
         } else {
            this.SetMaxResults(setting.GetInt());
            return "";
         }
      }
      return base.ReadConfiguration(setting);
   }

    /// <summary>
    /// Pairs go into queryFilters through AddHeaderValue with false as the last argument; BuildUrl
    /// copies them into the query string of later requests.
    /// </summary>
    public void AddQueryFilter(String name, String value) {
        this.AddHeaderValue(this.queryFilters, name, value, false);
    }

   /// <summary>
   /// targetFolderId is not checked and is sent as the targetid query parameter. Returns the id
   /// read from JsonIdPath in the reply, or empty text when the reply has none.
   /// </summary>
   public String CopyItem(String id, String targetFolderId) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(id, "Item id must be set before calling this method.");
      this.itemId.Set(id);
      this.targetId.Set(targetFolderId);
      this.Execute(1);
      return this.resultId.ToText();
   }

    /// <summary>
    /// Only a null parentId is rejected; an empty one is accepted and placed into [ITEMID] as it
    /// is. The folder name goes into the JSON body that BuildBody writes.
    /// </summary>
    public String CreateFolder(String name, String parentId) {
        this.RequireSubdomain();
        this.RequireNonEmpty(name, "Folder name must be set before calling this method.");
        if (parentId == null) {
            throw new EngineException(202, "Parent id can not be null when calling this method.");
        }
        this.folderName.Set(name);
        this.itemId.Set(parentId);
        this.Execute(2);
        return this.resultId.ToText();
    }

    /// <summary>
    /// Splits the comma-separated ids into itemIds, posts a Send share built from shareDraft and
    /// returns the reply's Uri. The finally block passes itemIds to _pDb whether or not the request
    /// fails.
    /// </summary>
    public String CreateSendShare(String ids) {
        this.RequireSubdomain();
        this.RequireNonEmpty(ids, "ItemIds must be set before calling this method.");
        this.ExtractPathSegments(ids, ListSeparator, this.itemIds);
        try {
            this.Execute(10);
        } finally {
            this.itemIds._pDb();
        }
        return this.shareUri.ToText();
    }

    /// <summary>
    /// Like CreateSendShare, but posts to /Shares/Send with the split email list, the subject and
    /// the body text as well; emails is passed to _pDb before it is refilled.
    /// </summary>
    public String CreateSendShareWithEmails(String ids, String emailList, String subject, String body) {
        this.RequireSubdomain();
        this.RequireNonEmpty(ids, "ItemIds must be set before calling this method.");
        this.RequireNonEmpty(emailList, "Emails must be set before calling this method.");
        this.RequireNonEmpty(subject, "Subject must be set before calling this method.");
        this.shareSubject.Set(subject);
        this.shareBody.Set(body);
        this.ExtractPathSegments(ids, ListSeparator, this.itemIds);
        this.emails._pDb();
        this.ExtractPathSegments(emailList, ListSeparator, this.emails);
        try {
            this.Execute(OpSendShareWithEmails);
        } finally {
            this.itemIds._pDb();
        }
        return this.shareUri.ToText();
    }

    /// <summary>
    /// Creates a Request share for a folder: targetId becomes Parent.Id in the body BuildShareBody
    /// writes, and the reply's Uri is returned.
    /// </summary>
    public String ShareFolder(String folderId) {
        this.RequireSubdomain();
        this.RequireNonEmpty(folderId, "FolderId must be set before calling this method.");
        this.targetId.Set(folderId);
        this.Execute(OpCreateRequestShare);
        return this.shareUri.ToText();
    }

    /// <summary>
    /// Like ShareFolder, but posts to /Shares/Request with the folder written as FolderId, plus the
    /// email list, subject and body text.
    /// </summary>
    public String ShareFolderWithEmails(String folderId, String emailList, String subject, String body) {
        this.RequireSubdomain();
        this.RequireNonEmpty(folderId, "FolderId must be set before calling this method.");
        this.RequireNonEmpty(emailList, "Emails must be set before calling this method.");
        this.RequireNonEmpty(subject, "Subject must be set before calling this method.");
        this.targetId.Set(folderId);
        this.shareSubject.Set(subject);
        this.shareBody.Set(body);
        this.emails._pDb();
        this.ExtractPathSegments(emailList, ListSeparator, this.emails);
        this.Execute(OpRequestShareWithEmails);
        return this.shareUri.ToText();
    }

    /// <summary>
    /// First name, last name and email must be non-empty, while company only has to be non-null, so
    /// an empty company is sent as an empty string. The values are staged in userDraft for
    /// BuildBody, which is passed to _UYB in the finally block; the new id comes from JsonIdPath.
    /// </summary>
    public String CreateUser(String firstName, String lastName, String email, String company) {
        this.RequireSubdomain();
        this.RequireNonEmpty(firstName, "FirstName must be set before calling this method.");
        this.RequireNonEmpty(lastName, "LastName must be set before calling this method.");
        this.RequireNonEmpty(email, "Email must be set before calling this method.");
        if (company == null) {
            throw new EngineException(202, "Company can not be null when calling this method.");
        }
        this.userDraft._KFc(firstName);
        this.userDraft._6rc(lastName);
        this.userDraft._ulb(email);
        this.userDraft._vTA(company);
        try {
            this.Execute(OpCreateUser);
        } finally {
            this.userDraft._UYB();
        }
        return this.resultId.ToText();
    }

    /// <summary>
    /// The body is built from permissionDraft with userId as principal and itemId as item;
    /// isRecursive becomes the recursive query parameter, and the notification message is added
    /// only when CreatePermissionNotify is set.
    /// </summary>
    public void CreatePermission(String folderId, String user, bool isRecursive) {
        this.RequireSubdomain();
        this.RequireNonEmpty(folderId, "Folder id must be set before calling this method.");
        this.RequireNonEmpty(user, "User id must be set before calling this method.");
        this.itemId.Set(folderId);
        this.userId.Set(user);
        this.recursive=isRecursive;
        this.Execute(OpCreatePermission);
        return;
    }

   /// <summary>
   /// Sends DELETE /Items(id) with the current forceSync setting as a query parameter.
   /// </summary>
   public void DeleteItem(String id) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(id, "Item id must be set before calling this method.");
      this.itemId.Set(id);
      this.Execute(3);
      return;
   }

    /// <summary>
    /// Posts the ids as a JSON string array to the parent's BulkDelete endpoint, so "a,b" becomes
    /// ["a","b"]; deletePermanently and forceSync come from the configuration settings.
    /// </summary>
    public void BulkDeleteItems(String parentId, String ids) {
        this.RequireSubdomain();
        this.RequireNonEmpty(parentId, "Parent Id must be set before calling this method.");
        this.RequireNonEmpty(ids, "Item ids must be set before calling this method.");
        this.ExtractPathSegments(ids, ListSeparator, this.itemIds);
        this.itemId.Set(parentId);
        try {
            this.Execute(OpBulkDelete);
        } finally {
            this.itemIds._pDb();
        }
        return;
    }

   public void DeleteLink(String id) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(id, "Link id must be set before calling this method.");
      this.linkId.Set(id);
      this.Execute(OpDeleteLink);
      return;
   }

   public void DeletePermission(String folderId,String user) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(folderId, "Folder id must be set before calling this method.");
      this.RequireNonEmpty(user, "User id must be set before calling this method.");
      this.itemId.Set(folderId);
      this.userId.Set(user);
      this.Execute(OpDeletePermission);
      return;
   }

    /// <summary>
    /// Sends DELETE /Users(id); the completely parameter follows the DeleteUserCompletely setting.
    /// </summary>
    public void DeleteUser(String id) {
        this.RequireSubdomain();
        this.RequireNonEmpty(id, "Item id must be set before calling this method.");
        this.userId.Set(id);
        this.Execute(OpDeleteUser);
        return;
    }

   /// <summary>
   /// Sends two requests in order: OpGetFileSize reads FileSizeBytes into downloadSize so
   /// StartTransferAt gets the expected length, then OpDownload fetches the content. DebugLogging
   /// stays on during the download so SendRequest keeps the log buffers, and the finally block
   /// calls ResetTransfer and turns it off even when the request throws. CompleteTransfer runs only
   /// after a successful download.
   /// </summary>
   public void DownloadItem(String id) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(id, "Item id must be set before calling this method.");
      this.itemId.Set(id);
      this.Execute(OpGetFileSize);
      this.StartTransferAt(true, this.downloadSize);
      this.ClearLogBuffers();
      this.DebugLogging=true;
      try {
         this.Execute(9);
      } finally {
         this.ResetTransfer();
         this.DebugLogging=false;
      }
      this.CompleteTransfer(this.fileData, true);
      return;
   }

   /// <summary>
   /// A '/' anywhere marks the argument as a path: "/Docs/a.txt" fills itemPath and uses
   /// /Items/ByPath, while "abc123" fills itemId and uses /Items(abc123). Both buffers are cleared
   /// first so BuildUrl sees only this call's value; an empty string has no '/', leaves itemId
   /// empty and so also takes the ByPath branch.
   /// </summary>
   public void GetItemByIdOrPath(String idOrPath) {
      this.RequireSubdomain(); 
      if (idOrPath == null) {
         throw new EngineException(202, "Item id can not be null when calling this method.");
      }
      this.itemId.Clear();
      this.itemPath.Clear();
      if (idOrPath.IndexOf('/') == -1) {
         this.itemId.Set(idOrPath);
      } else {
         this.itemPath.Set(idOrPath);
      }
      this.Execute(5);
      return;
   }

    /// <summary>
    /// Reads one share with Settings expanded, makes it the only entry of shareResults and raises
    /// FireLinkList for it.
    /// </summary>
    public void GetLink(String id) {
        this.RequireSubdomain();
        this.RequireNonEmpty(id, "Link id must be set before calling this method.");
        this.linkId.Set(id);
        this.Execute(13);
        return;
    }

   /// <summary>
   /// An '@' selects lookup by email, sent as the emailaddress parameter on /Users; otherwise the
   /// value becomes userId and userEmail is emptied, because BuildUrl picks the email form whenever
   /// userEmail is non-empty. The finally block empties userEmail again so it does not stay set
   /// after this call.
   /// </summary>
   public void FindUser(String idOrEmail) {
      this.RequireSubdomain(); 
      if (idOrEmail == null) {
         throw new EngineException(202, "user id or email address can not be null when calling this method.");
      }
      if (idOrEmail.IndexOf('@') == -1) {
         this.userEmail.Clear();
         this.userId.Set(idOrEmail);
      } else {
         this.userEmail.Set(idOrEmail);
      }
      try {
         this.Execute(OpFindUser);
      } finally {
         this.userEmail.Clear();
      }
      return;
   }

   /// <summary>
   /// Reads the access control for one user on one folder and makes it the only entry of
   /// permissionResults, so UpdatePermission(0, ...) can then send changes to it.
   /// </summary>
   public void GetPermission(String folderId,String user) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(folderId, "Folder id must be set before calling this method.");
      this.RequireNonEmpty(user, "User id must be set before calling this method.");
      this.itemId.Set(folderId);
      this.userId.Set(user);
      this.Execute(OpGetPermission);
      return;
   }

   /// <summary>
   /// folderId is not checked for null or empty; the children replace itemResults and each raises
   /// FireItemList.
   /// </summary>
   public void ListChildren(String folderId) {
      this.RequireSubdomain(); 
      this.itemId.Set(folderId);
      this.Execute(6);
      return;
   }

    public void ListLinks() {
        this.RequireSubdomain();
        this.Execute(OpListLinks);
        return;
    }

   /// <summary>
   /// A share's items are parsed with ReadItemList, so they replace itemResults, not shareResults.
   /// </summary>
   public void ListLinkItems(String id) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(id, "Link id must be set before calling this method.");
      this.linkId.Set(id);
      this.Execute(OpListLinkItems);
      return;
   }

   /// <summary>
   /// Only null is rejected; the entries replace permissionResults.
   /// </summary>
   public void ListPermissions(String folderId) {
      this.RequireSubdomain(); 
      if (folderId == null) {
         throw new EngineException(202, "Folder id can not be null when calling this method.");
      }
      this.itemId.Set(folderId);
      this.Execute(OpListPermissions);
      return;
   }

    /// <summary>
    /// ListUsersType, when set, becomes the type query parameter; the users replace userResults.
    /// </summary>
    public void GetAddressBook() {
        this.RequireSubdomain();
        this.Execute(OpGetAddressBook);
        return;
    }

   /// <summary>
   /// PATCHes the item with the new parent and, when name is non-empty, the new name; parentId must
   /// not be null but may be empty.
   /// </summary>
   public void UpdateItem(String id,String parentId,String name) {
      this.RequireSubdomain(); 
      this.RequireNonEmpty(id, "Item id must be set before calling this method.");
      if (parentId == null) {
         throw new EngineException(202, "Parent id can not be null when calling this method.");
      }
      this.itemId.Set(id);
      this.targetId.Set(parentId);
      this.fileName.Set(name);
      this.Execute(OpUpdateItem);
      return;
   }

    /// <summary>
    /// The query is sent with skipCount and, when positive, maxResults; calling again after a
    /// partial result continues from the offset ReadSearchResults left in skipCount.
    /// </summary>
    public void SearchItems(String query) {
        this.RequireSubdomain();
        this.searchQuery.Set(query);
        this.Execute(OpSearch);
        return;
    }

   /// <summary>
   /// Sends an arbitrary request relative to the base URL: an empty method becomes GET, the six
   /// listed verbs are kept as written, and anything else throws error 202. The path is appended to
   /// the template, so placeholders such as [ITEMID] inside it are also replaced with the current
   /// field values.
   /// </summary>
   public void RequestRaw(String method,String path,String body) {
      this.RequireSubdomain(); 
      if (method == null) {
         throw new EngineException(202, "Invalid HTTP Method.");
      }
      // A verb is accepted when _fEA returns 0 for it against one of GET, POST, HEAD, PUT, DELETE
      // or PATCH.
      if ((this._fEA(method, "GET") == 0) || (this._fEA(method, "POST") == 0) || (this._fEA(method, "HEAD") == 0) || (this._fEA(method, "PUT") == 0) || (this._fEA(method, "DELETE") == 0) || (this._fEA(method, "PATCH") == 0)) {
         this.httpMethod.Set(method);
      } else if (this._fEA(method, "") == 0) {
         this.httpMethod.Set("GET");
      } else {
         throw new EngineException(202, "Invalid HTTP Method.");
      }
      if (this._44A(path) == 0) {
         throw new EngineException(202, "RequestPath must not be empty.");
      }
      this.requestPath.Set(path);
      this.requestBody._i1c(body);
      // The transfer is started with -1L before the request and finished with CompleteTransfer
      // afterwards; when IsPredicateMatch holds, the response text is read and delivered again
      // here.
      this.StartTransferInternal(false, -1L, false);
      this.Execute(OpRawRequest);
      this.CompleteTransfer(this.fileData, false);
      if (this.IsPredicateMatch()) {
         TextBuffer response = new TextBuffer();
         this.ReadResponseText(response);
         this.DeliverResponse(response);
      }
      return;
   }

    /// <summary>
    /// The item must already be in itemResults from an earlier get, list or search, or EnsureCached
    /// throws. The PATCH body is built from that cached entry's name, description, expiration date
    /// and parent id, so whatever it holds at call time is what is sent.
    /// </summary>
    public void RenameItem(String id) {
        this.RequireSubdomain();
        this.EnsureCached(id, 4);
        this.itemId.Set(id);
        this.Execute(4);
        return;
    }

   /// <summary>
   /// The share must already be in shareResults from GetLink or ListLinks, or EnsureCached throws;
   /// the PATCH body comes from that cached entry.
   /// </summary>
   public void UpdateLink(String id) {
      this.RequireSubdomain(); 
      this.EnsureCached(id, OpUpdateLink);
      this.linkId.Set(id);
      this.Execute(OpUpdateLink);
      return;
   }

   /// <summary>
   /// index points into permissionResults from an earlier GetPermission or ListPermissions; an
   /// index equal to or past the count throws error 202. The body takes its ids and flags from that
   /// entry.
   /// </summary>
   public void UpdatePermission(int index,bool isRecursive) {
      this.RequireSubdomain(); 
      if (index >= this.permissionResults._SiA()) {
         throw new EngineException(202, "Invalid index.");
      }
      this.recursive=isRecursive;
      this.permissionIndex=index;
      this.Execute(OpUpdatePermission);
      return;
   }

    /// <summary>
    /// Only non-empty fields are written to the PATCH body, so passing an empty string leaves that
    /// field out of the request.
    /// </summary>
    public void UpdateUser(String id, String firstName, String lastName, String email, String company) {
        this.RequireSubdomain();
        this.RequireNonEmpty(id, "User id must be set before calling this method.");
        this.userId.Set(id);
        this.userFirstName.Set(firstName);
        this.userLastName.Set(lastName);
        this.userEmail.Set(email);
        this.userCompany.Set(company);
        this.Execute(OpUpdateUser);
        return;
    }

    /// <summary>
    /// The name and parent id are checked and stored before Upload runs; the returned id is the one
    /// read from the last chunk reply.
    /// </summary>
    public String UploadFile(String name, String parentId) {
        this.RequireSubdomain();
        this.RequireNonEmpty(name, "File name must be set before calling this method.");
        if (parentId == null) {
            throw new EngineException(202, "Parent id can not be null when calling this method.");
        }
        this.fileName.Set(name);
        this.itemId.Set(parentId);
        this.Upload();
        return this.resultId.ToText();
    }

    /// <summary>
    /// Parses one item at path, appends it to itemResults and raises FireItemList; callers clear
    /// itemResults first when they need a fresh list.
    /// </summary>
    private void AddItem(String path) {
        ItemInfo2 item = new ItemInfo2();

        this.ReadItem(path, item);
        this.itemResults.Add(item);
        this.FireItemList(item._pYb(), item._jab(), item._nfc(), item._2sb(), item._0lA(), item._usc(), item._6yA(), item._r2B(), item._KRc(), item._xcC(), item._f4());
        return;
    }

    /// <summary>
    /// fireEvent is false only for the share-creation replies read in Execute, so newly created
    /// shares are stored without raising FireLinkList.
    /// </summary>
    private void AddShare(String path, bool fireEvent) {
        NativeLinkOptions share = new NativeLinkOptions();

        this.ReadShare(path, share);
        this.shareResults.Add(share);
        if (fireEvent == true) {
            this.FireLinkList(share._wJ(), share._fpb(), share._Luc(), share._Lrb(), share._fqB(), share._lPB(), share._zjb(), share._zVc(), share._yJB(), share._XTc(), share._YoA());
        }
        return;
    }

    private void AddUser(String path) {
        RawShareUser user = new RawShareUser();

        this.ReadUser(path, user);
        this.userResults.Add(user);
        this.FireUserList(user._I6c(), user._6Vc(), user._50B(), user._NU(), user._VaB(), user._EB());
        return;
    }

    private void AddPermission(String path) {
        NativePermissionOptions permission = new NativePermissionOptions();

        this.ReadPermission(path, permission);
        this.permissionResults.Add(permission);
        this.FirePermissionList(permission._DCC(), permission._im(), permission._b8A(), permission._TWA(), permission._uRA(), permission._KkB(), permission._a3(), permission._5hc(), permission._Sl(), permission._KWA());
        return;
    }

    private void AddSearchItem(String path) {
        ItemInfo2 item = new ItemInfo2();

        this.ReadSearchItem(path, item);
        this.itemResults.Add(item);
        this.FireItemList(item._pYb(), item._jab(), item._nfc(), item._2sb(), item._0lA(), item._usc(), item._6yA(), item._r2B(), item._KRc(), item._xcC(), item._f4());
        return;
    }

    /// <summary>
    /// Called first by every public operation, so nothing is sent until SetAccountSubdomain has
    /// given a non-empty value.
    /// </summary>
    private void RequireSubdomain() {
        this.RequireNonEmpty(this.accountSubdomain.ToText(), "AccountSubdomain must be specified before performing this operation.");
        return;
    }

    /// <summary>
    /// Returns only when id is found in the list for the operation: itemResults for OpRenameItem,
    /// shareResults for OpUpdateLink. Otherwise, including for any other operation code, it throws
    /// error 202 with a message naming the id.
    /// </summary>
    private void EnsureCached(String id, int operation) {
        TextBuffer message = new TextBuffer();
        switch (operation) {
            case OpRenameItem: {
                if (this.FindItem(id) != null) {
                    return;
                }

                break;
            }

            case OpUpdateLink: {
                if (this.FindShare(id) != null) {
                    return;
                }

                break;
            }

            default: {
                break;
            }

        }
        message._sN("Can't find id: \"%s\" in the list.", id);
        throw new EngineException(202, message.ToText());
    }

    /// <summary>
    /// Linear scan returning the first entry whose _pYb value matches id by _fEA, or null; an id
    /// for which _44A gives 0 returns null without scanning.
    /// </summary>
    private ItemInfo2 FindItem(String id) {
        if (this._44A(id) == 0) {
            return null;
        }

        for (int i = 0; i < this.itemResults._SiA(); i++) {
            ItemInfo2 item;

            item = (ItemInfo2)this.itemResults._IjB(i);
            if (this._fEA(id, item._pYb()) == 0) {
                return item;
            }

        }
        return null;
    }

    private NativeLinkOptions FindShare(String id) {
        if (this._44A(id) == 0) {
            return null;
        }

        for (int i = 0; i < this.shareResults._SiA(); i++) {
            NativeLinkOptions share;

            share = (NativeLinkOptions)this.shareResults._IjB(i);
            if (this._fEA(id, share._wJ()) == 0) {
                return share;
            }

        }
        return null;
    }

    /// <summary>
    /// Accepts either the qualified model type name or the short form (FileParameter,
    /// FolderParameter, "link", "note", "symboliclink"); text matching none of them is treated as a
    /// file.
    /// </summary>
    private int ParseItemKind(String value) {
        if ((this._fEA(value, "ShareFile.Api.Models.File") == 0) || (this._fEA(value, FileParameter) == 0)) {
            return ItemKindFile;
        }

        if ((this._fEA(value, "ShareFile.Api.Models.Folder") == 0) || (this._fEA(value, FolderParameter) == 0)) {
            return ItemKindFolder;
        }

        if ((this._fEA(value, "ShareFile.Api.Models.Link") == 0) || (this._fEA(value, "link") == 0)) {
            return 2;
        }

        if ((this._fEA(value, "ShareFile.Api.Models.Note") == 0) || (this._fEA(value, "note") == 0)) {
            return 3;
        }

        if ((this._fEA(value, "ShareFile.Api.Models.SymbolicLink") == 0) || (this._fEA(value, "symboliclink") == 0)) {
            return 4;
        }

        return ItemKindFile;
    }

    /// <summary>
    /// Unknown or missing ShareType text falls back to ShareKindSend.
    /// </summary>
    private int ParseShareKind(String value) {
        if (this._fEA(value, "Send") == 0) {
            return ShareKindSend;
        }

        if (this._fEA(value, "Request") == 0) {
            return ShareKindRequest;
        }

        return ShareKindSend;
    }

    private int ParseAccessLevel(String value) {
        if (this._fEA(value, AnonymousAccessName) == 0) {
            return AccessLevelAnonymous;
        }

        if (this._fEA(value, RequireUserInfoAccessName) == 0) {
            return AccessLevelRequireUserInfo;
        }

        if (this._fEA(value, RequireLoginEmployeesAndClientsName) == 0) {
            return AccessLevelRequireLoginEmployeesAndClients;
        }

        if (this._fEA(value, RequireLoginEmployeesOnlyName) == 0) {
            return AccessLevelRequireLoginEmployeesOnly;
        }

        return AccessLevelAnonymous;
    }

    /// <summary>
    /// Streaming mode asks for "streamed", matching the canResume=true parameter BuildUrl sends
    /// with it; otherwise "standard".
    /// </summary>
    private String GetUploadMethod() {
        if (this.FireEventsEnabled == true) {
            return "streamed";
        }

        return "standard";
    }

    /// <summary>
    /// Hashes one source into output, resetting hashStream and choosing platform hashing, algorithm
    /// and mode before each use, so chunk and file hashes never share state.
    /// </summary>
    private void ComputeHash(ByteBuffer data, String path, TextBuffer output) {
        long streamPosition;

        this.hashStream.Reset();
        this.hashStream.SetUsePlatformHash(UsePlatformHash);
        this.hashStream.SetAlgorithm(7);
        this.hashStream.SetEncrypting(true);
        // streamPosition stays -1 unless UploadStream is the chosen input; after hashing it is
        // passed to SeekUploadStream whenever UploadStream is set, which puts a hashed stream back
        // where it stood for the upload read.
        streamPosition=-1L;
        // Input priority: data bytes, then path, then UploadStream, then LocalFile, then fileData.
        // OnChunk passes chunk bytes, and Upload passes empty data with the temp file path, so the
        // later sources are used only when tempFilePath is empty.
        if (data._kDC() > 0) {
            this.hashStream.SetInputBytes(data.ToArray());
        } else if (this._44A(path) > 0) {
            this.hashStream.SetInputPath(path);
        } else if (this.UploadStream != null) {
            streamPosition = this.GetUploadStreamPosition();
            this.hashStream.SetInputStream(this.UploadStream);
        } else if (this.LocalFile._IhB() > 0) {
            this.hashStream.SetInputPath(this.GetLocalFileText());
        } else {
            this.hashStream.SetInputBytes(this.fileData.ToArray());
        }

        this.hashStream.ProcessStream();
        if (this.UploadStream != null) {
            this.SeekUploadStream(streamPosition);
        }

        output.SetBytes(this.hashStream.GetOutputBytes());
        output._vlA();
        return;
    }

    /// <summary>
    /// Fields absent from the reply are skipped and keep the ItemInfo2 defaults. The parent id sits
    /// one level deeper, under Parent/Id, so a second prefix is built for it.
    /// </summary>
    private void ReadItem(String path, ItemInfo2 item) {
        TextBuffer parentPath = new TextBuffer();

        if (this.ExistsAtSuffix(path, "CreatorFirstName")) {
            item._0uB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "CreatorLastName")) {
            item._rrB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "CreationDate")) {
            item._sWc(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Description")) {
            item._FVA(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "ExpirationDate")) {
            item._mZB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, IdParameter)) {
            item._cb(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Name")) {
            item._RGc(this.GetText());
        }

        if (this.ExistsAtSuffix(path, PathParameter)) {
            item._GKB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "odata.type")) {
            item._Olb(this.ParseItemKind(this.GetText()));
        }

        if (this.ExistsAtSuffix(path, "FileSizeBytes")) {
            item._2jc(this.ReadLong());
        }

        parentPath.Set(path);
        parentPath.Append("Parent/");
        if (this.ExistsAtSuffix(parentPath.ToText(), "Id")) {
            item._2Jb(this.GetText());
        }

        return;
    }

    private void ReadShare(String path, NativeLinkOptions share) {
        if (this.ExistsAtSuffix(path, "Id")) {
            share._RFB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Uri")) {
            share._kCA(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Title")) {
            share._A8B(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "ShareType")) {
            share._IZA(this.ParseShareKind(this.GetText()));
        }

        if (this.ExistsAtSuffix(path, "ShareAccessLevel")) {
            share._xdC(this.ParseAccessLevel(this.GetText()));
        }

        if (this.ExistsAtSuffix(path, "CreationDate")) {
            share._oz(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "ExpirationDate")) {
            share._ASA(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "IsViewOnly")) {
            share._kqB(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "MaxDownloads")) {
            share._4Zb(this.ReadInt());
        }

        if (this.ExistsAtSuffix(path, "Settings/NotifyOnUse")) {
            share._ZjC(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "TotalDownloads")) {
            share._6T(this.ReadInt());
        }

        return;
    }

    /// <summary>
    /// Reads the permission flags from the reply, then splits its composite Id into principal and
    /// item parts.
    /// </summary>
    private void ReadPermission(String path, NativePermissionOptions permission) {
        TextBuffer rawId = new TextBuffer();
        TextBuffer itemPart = new TextBuffer();
        TextBuffer principalPart = new TextBuffer();

        if (this.ExistsAtSuffix(path, "CanUpload")) {
            permission._9e(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "CanDownload")) {
            permission._ESB(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "CanView")) {
            permission._5CA(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "CanDelete")) {
            permission._Z4B(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "CanManagePermissions")) {
            permission._76B(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "NotifyOnDownload")) {
            permission._ohB(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "NotifyOnUpload")) {
            permission._L9c(this.IsTrue());
        }

        if (this.ExistsAtSuffix(path, "IsOwner")) {
            permission._dP(this.IsTrue());
        }

        // The Id has the principalid=...,itemid=... form that BuildPermissionBody writes;
        // principalPart is cut with _x0 between the positions _ntB gives for '=' and ',', and
        // itemPart with _7fb from just after the position _BFA gives for '='.
        this.ReadValueAt(path, "Id", rawId);
        itemPart.Set(rawId.ToText());
        principalPart.Set(rawId.ToText());
        principalPart._x0(rawId._ntB('=') + 1, rawId._ntB(','));
        itemPart._7fb(rawId._BFA('=') + 1);
        permission._nRB(itemPart.ToText());
        permission._IS(principalPart.ToText());
        return;
    }

    /// <summary>
    /// Search replies use other field names (ItemID, DisplayName, ItemType, Size, and ParentID at
    /// the same level) than the ones ReadItem handles, but fill the same ItemInfo2 fields.
    /// </summary>
    private void ReadSearchItem(String path, ItemInfo2 item) {
        if (this.ExistsAtSuffix(path, "CreatorFirstName")) {
            item._0uB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "CreatorLastName")) {
            item._rrB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "CreationDate")) {
            item._sWc(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "ItemID")) {
            item._cb(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "DisplayName")) {
            item._RGc(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Path")) {
            item._GKB(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "ItemType")) {
            item._Olb(this.ParseItemKind(this.GetText()));
        }

        if (this.ExistsAtSuffix(path, "Size")) {
            item._2jc(this.ReadLong());
        }

        if (this.ExistsAtSuffix(path, "ParentID")) {
            item._2Jb(this.GetText());
        }

        return;
    }

    private void ReadUser(String path, RawShareUser user) {
        if (this.ExistsAtSuffix(path, "Id")) {
            user._Y(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "FirstName")) {
            user._KFc(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "LastName")) {
            user._6rc(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Company")) {
            user._vTA(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "Email")) {
            user._ulb(this.GetText());
        }

        if (this.ExistsAtSuffix(path, "CreatedDate")) {
            user._3Db(this.GetText());
        }

        return;
    }

    /// <summary>
    /// Reads odata.count and then each entry by 1-based index: with a count of 3 and path "/json/"
    /// it reads "/json/value/[1]/" through "/json/value/[3]/". The list is cleared first, so a
    /// count of 0 leaves it empty.
    /// </summary>
    private void ReadItemList(String path) {
        TextBuffer entryPath = new TextBuffer();
        TextBuffer count = new TextBuffer();

        this.itemResults.Clear();
        this.ReadValueAt(path, "odata.count", count);
        for (int i = 0; i < count._XtB(); i++) {
            entryPath.Set(path);
            entryPath.Append("value/[");
            entryPath.AppendNumber((i + 1));
            entryPath.Append("]/");
            this.AddItem(entryPath.ToText());
        }

        return;
    }

    /// <summary>
    /// Same walk as ReadItemList, into shareResults; each entry raises FireLinkList.
    /// </summary>
    private void ReadShareList(String path) {
        TextBuffer entryPath = new TextBuffer();
        TextBuffer count = new TextBuffer();

        this.shareResults.Clear();
        this.ReadValueAt(path, "odata.count", count);
        for (int i = 0; i < count._XtB(); i++) {
            entryPath.Set(path);
            entryPath.Append("value/[");
            entryPath.AppendNumber((i + 1));
            entryPath.Append("]/");
            this.AddShare(entryPath.ToText(), true);
        }

        return;
    }

    /// <summary>
    /// Same walk as ReadItemList, into permissionResults; UpdatePermission indexes this list in the
    /// same order.
    /// </summary>
    private void ReadPermissionList(String path) {
        TextBuffer entryPath = new TextBuffer();
        TextBuffer count = new TextBuffer();

        this.permissionResults.Clear();
        this.ReadValueAt(path, "odata.count", count);
        for (int i = 0; i < count._XtB(); i++) {
            entryPath.Set(path);
            entryPath.Append("value/[");
            entryPath.AppendNumber((i + 1));
            entryPath.Append("]/");
            this.AddPermission(entryPath.ToText());
        }

        return;
    }

    /// <summary>
    /// The count comes from the number of children under /json/Results, not from odata.count, and
    /// entries are read from "/json/Results/[1]/" onward.
    /// </summary>
    private void ReadSearchResults() {
        TextBuffer entryPath = new TextBuffer();
        int count;

        this.itemResults.Clear();
        this.AppendPath("/json/Results");
        count = this.GetChildCount();
        this.AppendPath("/json/PartialResults");
        // With skipCount 0 and 50 results marked partial, skipCount becomes 50 and the next
        // SearchItems sends skip=50; a complete result sets it back to 0 so the next search starts
        // over.
        if (this.IsTrue() == true) {
            this.skipCount+=count;
        } else {
            this.skipCount=0;
        }

        for (int i = 0; i < count; i++) {
            entryPath.Set("/json/");
            entryPath.Append("Results/[");
            entryPath.AppendNumber((i + 1));
            entryPath.Append("]/");
            this.AddSearchItem(entryPath.ToText());
        }

        return;
    }

    /// <summary>
    /// Same walk as ReadItemList, into userResults; each entry raises FireUserList.
    /// </summary>
    private void ReadUserList(String path) {
        TextBuffer entryPath = new TextBuffer();
        TextBuffer count = new TextBuffer();

        this.userResults.Clear();
        this.ReadValueAt(path, "odata.count", count);
        for (int i = 0; i < count._XtB(); i++) {
            entryPath.Set(path);
            entryPath.Append("value/[");
            entryPath.AppendNumber((i + 1));
            entryPath.Append("]/");
            this.AddUser(entryPath.ToText());
        }

        return;
    }

    /// <summary>
    /// Uploads fileData, a stream or a local file to the folder in itemId, either as one request or
    /// as resumable chunks when FireEventsEnabled is set.
    /// </summary>
    private void Upload() {
        bool resuming;

        // Only a streaming upload with StartByte above 0 resumes; it reuses the temp file from the
        // failed attempt instead of processing the data again.
        resuming=(this.FireEventsEnabled == true) && (this.StartByte > 0L);
        this.uploadFileSize=this.GetRemainingLength(this.fileData); // file size
        bool usedTempFile;

        usedTempFile=false;
        // When there is data and HasPendingData holds, the data goes through ProcessCrypto into a
        // temp file first, and the size sent to the server becomes that file's length, not the raw
        // length.
        if ((this.uploadFileSize > 0) && (this.HasPendingData() == true)) {
            if (resuming==false) {
                this.ReadTempPath(this.tempFilePath);
                this.ProcessCrypto(this.tempFilePath.ToText(), true, this.fileData, this.UploadStream);
            }
            usedTempFile=true;
            this.uploadFileSize=this.GetFileLength(this.tempFilePath.ToText());
        }
        this.ClearLogBuffers();
        this.DebugLogging=true;
        try {
            // Upload init runs only for a fresh upload; a resume uses the chunkUri left from the
            // earlier attempt or set through SetChunkUri.
            if (this.StartByte == 0) {
                this.Execute(7);
            }
            // The whole-file hash is computed once, before the first chunk, because only the last
            // chunk sends it as filehash; a resume reuses the one kept from the failed attempt.
            // The data then goes to TransferChunks, and the OnChunk override below hashes and
            // sends each chunk it receives.
            if (this.FireEventsEnabled == true) {
                // streaming
                if (this.fileHash.ByteLength() == 0) {
                    ByteBuffer emptyData = new ByteBuffer();

                    this.ComputeHash(emptyData, this.tempFilePath.ToText(), this.fileHash);
                }

                this.TransferChunks(this.uploadFileSize, this.fileData, this.tempFilePath.ToText());
            } else {
                // Non-streaming: a single OpUploadChunk request sent to uploadUri, whose body
                // LoadChunk fills with the whole data.
                this.Execute(8);
            }
        } finally {
            if (this.FireEventsEnabled==false) {
                this.ResetProgressState();
            }
            this.DebugLogging=false;
        }
        // The cleanup below runs only when no exception escaped, so a failed upload keeps its temp
        // file, tempFilePath, fileHash and chunkUri for a later resume.
        if (usedTempFile == true) {
            this.DeleteFileQuietly(this.tempFilePath.ToText());
            this.tempFilePath.Clear();
        }

        this.ClearSession();
        this.chunkData.Clear();
        this.chunkHash.Clear();
        this.fileHash.Clear();
        this.isLastChunk=false;
        this.uploadFileSize=0L;
        return;
    }

    /// <summary>
    /// Hashes one chunk, keeps it in chunkData for LoadChunk and sends it. StartByte advances by
    /// the chunk length only after Execute returns, so a failure leaves StartByte at the start of
    /// the failed chunk, which Upload then treats as the resume point.
    /// </summary>
    protected internal override void OnChunk(ByteBuffer chunk, long totalLength) {
        // The chunk index is the start offset divided by the fragment size, so with a fragment
        // size of 65536 and StartByte 131072 the index is 2. The cast to int happens after the
        // division, so offsets above int.MaxValue still give a correct index.
        this.chunkIndex=((int)(this.StartByte / FragmentSize));
        // Last-chunk test on the bytes left from StartByte: with totalLength 200000, FragmentSize
        // 65536 and StartByte 196608, 3392 bytes remain, so this chunk sends finish=true and the
        // file hash.
        if ((totalLength - this.StartByte) <= FragmentSize) {
            this.isLastChunk=true;
        }

        this.ComputeHash(chunk, "", this.chunkHash);
        this.chunkData.Set(chunk.ToArray());
        this.Execute(8);
        this.StartByte+=chunk._kDC();
        return;
    }

    /// <summary>
    /// Clears only the outputs the operation will set, so a failed request leaves them empty
    /// instead of holding a previous result; operations without a case change nothing here.
    /// </summary>
    private void PrepareOperation(int operation) {
        switch (operation) {
            case OpCopy:
            case OpCreateFolder:
            // Every chunk request clears resultId, so after an upload it holds the id read from
            // the reply to the last chunk sent.
            case OpUploadChunk:
            case OpCreateUser: {
                this.resultId.Clear();
                break;
            }

            case OpUploadInit: {
                this.uploadUri.Clear();
                this.chunkUri.Clear();
                break;
            }

            case OpDownload: {
                this.fileData.Clear();
                break;
            }

            case OpCreateSendShare:
            case OpCreateRequestShare:
            case OpSendShareWithEmails:
            case OpRequestShareWithEmails: {
                this.shareUri.Clear();
                break;
            }

            case OpGetFileSize: {
                this.downloadSize=0;
                break;
            }

        }
        return;
    }

   /// <summary>
   /// Builds the request URL into url and rebuilds OptionalHeaders, which it then writes into the
   /// same URL as the query string.
   /// </summary>
   private void BuildUrl(int operation,TextBuffer url) { 
      // Emptied first so parameters from the previous request are never sent again.
      this.OptionalHeaders.Clear();
      int queryStart;

      // Chunk requests go to the URL from the upload-init reply, with no template, subdomain or
      // query filters.
      if (operation == 8) {
         // upload chunk
         if (this._44A(this.chunkUri.ToText()) != 0) {
            url.Set(this.chunkUri.ToText());
         } else {
            url.Set(this.uploadUri.ToText());
         }
      } else {
         // Query filters go in before the operation's own parameters, for every request except
         // chunk uploads.
         url.Set(BaseUrlTemplate);
         for (int i = 0; i < this.queryFilters._SiA(); i++) {
            StringPair filter;

            filter=(StringPair)this.queryFilters._IjB(i);
            this.SetOptionalHeader(filter.GetFirst(), filter.GetSecond());
         }
      }
      // A query string already in the URL, as in a chunk URL, is cut off and split on '&' into
      // OptionalHeaders, so it is rebuilt together with the parameters added below.
      queryStart=url._ntB('?');
      if (queryStart > -1) {
         StringList pairs;

         pairs=new StringList();
         this.ExtractPathSegments(url._m8b(queryStart + 1), "&", pairs);
         url._x0(0,queryStart);
         TextBuffer name;
         TextBuffer value;

         name=new TextBuffer();
         value=new TextBuffer();
         for (int i = 0; i < pairs._lBb(); i++) {
            int separator;

            name.Set(pairs._X6A(i));
            separator=name._ntB('=');
            // A value is taken only when '=' is neither the first nor the last character; for a
            // pair such as "x=" the value is left empty.
            if ((separator > 0) && (separator < (name.ByteLength() - 1))) {
               value.Set(name._m8b((separator + 1)));
            } else {
               value.Clear();
            }
            name._x0(0, separator);
            this.SetOptionalHeader(name.ToText(), value.ToText());
         }
      }
        switch (operation) {
            case OpCopy: {
                url.Append("/Items([ITEMID])/Copy");
                this.SetOptionalHeader("targetid", this.targetId.ToText());
                break;
            }

            case OpCreateFolder: {
                url.Append("/Items([ITEMID])/Folder");
                break;
            }

            case OpDeleteItem:
            case OpRenameItem: {
                url.Append("/Items([ITEMID])");
                this.SetOptionalHeader("forceSync", this.forceSync ? "true" : "false");
                break;
            }

            // A non-empty itemId wins; GetItemByIdOrPath fills only one of itemId and itemPath.
            case OpGetItem: {
                if (this.itemId.ByteLength() != 0) {
                    url.Append("/Items([ITEMID])");
                    this.SetOptionalHeader("includeDeleted", this.includeDeletedItems ? "true" : "false");
                } else {
                    url.Append("/Items/ByPath");
                    this.SetOptionalHeader(PathParameter, this.itemPath.ToText());
                }

                break;
            }

            case OpListChildren: {
                url.Append("/Items([ITEMID])/Children");
                this.SetOptionalHeader("includeDeleted", this.includeDeletedItems ? "true" : "false");
                break;
            }

            case OpUploadInit: {
                url.Append("/Items([ITEMID])/Upload");
                this.SetOptionalHeader("method", this.GetUploadMethod());
                this.SetOptionalHeader("canResume", this.FireEventsEnabled ? "true" : "false");
                this.SetOptionalHeader("fileName", this.fileName.ToText());
                this.SetOptionalHeaderLong("fileSize", this.uploadFileSize);
                this.SetOptionalHeader("raw", "true");
                this.SetOptionalHeader("overwrite", this.Overwrite ? "true" : "false");
                break;
            }

            // Chunk parameters are added only in streaming mode; a single-request upload sends
            // just fmt=json plus whatever its upload URL carried.
            case OpUploadChunk: {
                this.SetOptionalHeader("fmt", "json");
                if (this.FireEventsEnabled == true) {
                    this.SetOptionalHeaderInt("index", this.chunkIndex);
                    this.SetOptionalHeaderLong("byteOffset", this.StartByte);
                    this.SetOptionalHeader("hash", this.chunkHash.ToText());
                    this.SetOptionalHeader("finish", this.isLastChunk ? "true" : "false");
                    // Earlier chunks pass an empty value here, and SetHeaderIfNotEmpty adds the
                    // parameter only when its value is non-empty.
                    this.SetHeaderIfNotEmpty("filehash", this.isLastChunk ? this.fileHash.ToText() : "");
                }

                break;
            }

            case OpDownload: {
                url.Append("/Items([ITEMID])/Download");
                break;
            }

            case OpCreateSendShare:
            case OpCreateRequestShare: {
                url.Append("/Shares");
                this.SetOptionalHeader("notify", this.shareDraft._YoA()?"true":"false");
                break;
            }

            case OpGetLink: {
                url.Append("/Shares([LINKID])");
                this.SetOptionalHeader("includeExpired", this.includeExpiredLinks ? "true" : "false");
                this.SetOptionalHeader("$expand", "Settings");
                break;
            }

            case OpDeleteLink: {
                url.Append("/Shares([LINKID])");
                break;
            }

            case OpListLinks: {
                url.Append("/Shares");
                this.SetOptionalHeader("includeExpired", this.includeExpiredLinks ? "true" : "false");
                this.SetOptionalHeader("$expand", "Settings");
                break;
            }

            case OpListLinkItems: {
                url.Append("/Shares([LINKID])/items");
                break;
            }

            case OpUpdateLink: {
                url.Append("/Shares([LINKID])");
                break;
            }

            case OpCreateUser: {
                url.Append("/Users");
                break;
            }

            case OpDeleteUser: {
                url.Append("/Users([USERID])");
                this.SetOptionalHeader("completely", this.deleteUserCompletely ? "true" : "false");
                break;
            }

            case OpUpdateUser: {
                url.Append("/Users([USERID])");
                break;
            }

            case OpFindUser: {
                if (this._44A(this.userEmail.ToText()) == 0) {
                    url.Append("/Users([USERID])");
                } else {
                    url.Append("/Users");
                    this.SetOptionalHeader("emailaddress", this.userEmail.ToText());
                }

                break;
            }

            case OpGetAddressBook: {
                url.Append("/Accounts/AddressBook");
                this.SetHeaderIfNotEmpty(TypeParameter, this.listUsersType.ToText());
                break;
            }

            case OpCreatePermission:
            case OpUpdatePermission: {
                url.Append("/Items([ITEMID])/AccessControls");
                this.SetOptionalHeader(RecursiveParameter, this.recursive ? "true" : "false");
                break;
            }

            // The principal and item ids are written into the path itself, and both placeholders
            // are filled by the replacements below.
            case OpGetPermission:
            case OpDeletePermission: {
                url.Append("/AccessControls(principalid=[USERID],itemid=[ITEMID])");
                break;
            }

            case OpListPermissions: {
                url.Append("/Items([ITEMID])/AccessControls");
                break;
            }

            case OpSearch: {
                url.Append("/Items/Search");
                this.SetOptionalHeader(QueryParameter, this.searchQuery.ToText());
                this.SetOptionalHeaderInt("skip", this.skipCount);
                if (this.maxResults > 0) {
                    this.SetOptionalHeaderInt("maxResults", this.maxResults);
                }

                break;
            }

            case OpRawRequest: {
                url.Append(this.requestPath.ToText());
                break;
            }

            case OpUpdateItem: {
                url.Append("/Items([ITEMID])");
                break;
            }

            case OpGetFileSize: {
                url.Append("/Items([ITEMID])");
                break;
            }

            case OpSendShareWithEmails: {
                url.Append("/Shares/Send");
                this.SetOptionalHeader("notify", this.shareDraft._YoA()?"true":"false");
                break;
            }

            case OpRequestShareWithEmails: {
                url.Append("/Shares/Request");
                this.SetOptionalHeader("notify", this.shareDraft._YoA()?"true":"false");
                break;
            }

            case OpBulkDelete: {
                url.Append("/Items([ITEMID])/BulkDelete");
                this.SetOptionalHeader("deletePermanently", this.deleteChildItemsPermanently ? "true" : "false");
                this.SetOptionalHeader("forceSync", this.forceSync ? "true" : "false");
                break;
            }

        }
      // Placeholders are replaced after every segment is appended, so any case's template gets the
      // current subdomain, itemId, linkId and userId; a field whose placeholder is absent has no
      // effect.
      url.Replace("[SUBDOMAIN]", this.accountSubdomain.ToText());
      url.Replace("[ITEMID]", this.itemId.ToText());
      url.Replace("[LINKID]", this.linkId.ToText());
      url.Replace("[USERID]", this.userId.ToText());
      // Parameters are appended in insertion order, the first after '?' and the rest after '&'.
      // Names always pass through _jNb; values do too, except on chunk requests, where they are
      // appended as taken from the chunk URL and set above.
      for (int i = 0; i < this.OptionalHeaders._SiA(); i++) {
         StringPair header;

         header=(StringPair)this.OptionalHeaders._IjB(i);
         url._HGC((i > 0)?'&':'?');
         url._jNb(header.GetFirst());
         url._HGC('=');
        if (operation == OpUploadChunk) {
            url.Append(header.GetSecond());
        } else {
            url._jNb(header.GetSecond());
        }

      }
   }

    /// <summary>
    /// Every operation ends with a body set through _JgC, an empty one for operations without a
    /// case; the upload, share and raw cases pass requestBody only when it has bytes. Text bodies
    /// are built by appending strings, with the values inserted as they are.
    /// </summary>
    private void BuildBody(int operation) {
        TextBuffer body = new TextBuffer();
        ItemInfo2 item = null;
        NativeLinkOptions share = null;
        NativePermissionOptions permission = null;
        switch (operation) {
            case OpCreateFolder: {
                body.Append("{\r\n");
                body.Append("\"name\":\"");
                body.Append(this.folderName.ToText());
                body.Append("\"\r\n}");
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            case OpBulkDelete: {
                body.Append("[");
                // Ids are quoted and joined with ListSeparator, and the closing bracket follows
                // the last one, so two ids a and b give ["a","b"].
                for (int i = 0; i < this.itemIds._lBb(); i++) {
                    body.Append("\"");
                    body.Append(this.itemIds._X6A(i));
                    body.Append("\"");
                    if (i != (this.itemIds._lBb() - 1)) {
                        body.Append(ListSeparator);
                    } else {
                        body.Append("]");
                    }

                }
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            case OpUploadChunk: {
                this.LoadChunk(this.uploadFileSize, this.tempFilePath.ToText());
                if (this.requestBody._kDC() > 0) {
                    this._JgC(this.requestBody.ToArray());
                }

                break;
            }

            // FindItem returns a non-null entry here because RenameItem's EnsureCached check has
            // already passed.
            case OpRenameItem: {
                item=this.FindItem(this.itemId.ToText());
                body.Append("{\r\n");
                body.Append("\"Name\":\"");
                body.Append(item._jab());
                body.Append("\",\r\n\"Description\":\"");
                body.Append(item._r2B());
                body.Append("\",\r\n\"ExpirationDate\":\"");
                body.Append(item._KRc());
                body.Append("\",\r\n\"Parent\":{\r\n \"Id\":\"");
                body.Append(item._6yA());
                body.Append("\"\r\n}\r\n}");
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            case OpCreateSendShare: {
                share=this.shareDraft;
                this.BuildShareBody(ShareKindSend, false, share);
                if (this.requestBody._kDC() > 0) {
                    this._JgC(this.requestBody.ToArray());
                }

                break;
            }

            case OpSendShareWithEmails: {
                share=this.shareDraft;
                this.BuildShareBody(ShareKindSend, true, share);
                if (this.requestBody._kDC() > 0) {
                    this._JgC(this.requestBody.ToArray());
                }

                break;
            }

            case OpCreateRequestShare: {
                share=this.shareDraft;
                this.BuildShareBody(ShareKindRequest, false, share);
                if (this.requestBody._kDC() > 0) {
                    this._JgC(this.requestBody.ToArray());
                }

                break;
            }

            case OpRequestShareWithEmails: {
                share=this.shareDraft;
                this.BuildShareBody(ShareKindRequest, true, share);
                if (this.requestBody._kDC() > 0) {
                    this._JgC(this.requestBody.ToArray());
                }

                break;
            }

            // FindShare returns a non-null entry because UpdateLink checked it first;
            // ShareAccessLevel is written as the stored number through AppendNumber, for example 2
            // for RequireLoginEmployeesAndClients.
            case OpUpdateLink: {
                share=this.FindShare(this.linkId.ToText());
                body.Append("{\r\n");
                body.Append("\"Title\":\"");
                body.Append(share._fpb());
                body.Append("\",\r\n\"ShareAccessLevel\":\"");
                body.AppendNumber(share._fqB());
                body.Append("\",\r\n\"ExpirationDate\":\"");
                body.Append(share._lPB());
                body.Append("\",\r\n\"IsViewOnly\":\"");
                body.Append(share._zVc()?"true":"false");
                body.Append("\",\r\n\"NotifyOnUse\":\"");
                body.Append(share._YoA()?"true":"false");
                body.Append("\",\r\n\"MaxDownloads\":\"");
                body.AppendNumber(share._yJB());
                body.Append("\"\r\n}");
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            case OpCreateUser: {
                body._e4A("{\r\n\"FirstName\":\"%s\",\r\n\"LastName\":\"%s\",\r\n\"Email\":\"%s\",\r\n\"Company\":\"%s\"}", this.userDraft._6Vc(), this.userDraft._50B(), this.userDraft._VaB(), this.userDraft._NU());
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            // The body writer gets only the non-empty fields, so an empty argument to UpdateUser
            // leaves that property out of the JSON.
            case OpUpdateUser: {
                this.BeginRoot();
                this.bodyWriter._Hgb();
                if (this.userFirstName.ByteLength() != 0) {
                    this.WriteProperty("FirstName", this.userFirstName.ToText());
                }

                if (this.userLastName.ByteLength() != 0) {
                    this.WriteProperty("LastName", this.userLastName.ToText());
                }

                if (this.userEmail.ByteLength() != 0) {
                    this.WriteProperty("Email", this.userEmail.ToText());
                }

                if (this.userCompany.ByteLength() != 0) {
                    this.WriteProperty("Company", this.userCompany.ToText());
                }

                this.bodyWriter._srB();
                body.Append(this.bodyWriter._jLA());
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            case OpCreatePermission: {
                permission=this.permissionDraft;
                this.BuildPermissionBody(body, permission, true);
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            // UpdatePermission has already checked permissionIndex against the list count.
            case OpUpdatePermission: {
                permission=(NativePermissionOptions)this.permissionResults._IjB(this.permissionIndex);
                this.BuildPermissionBody(body, permission, false);
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            case OpRawRequest: {
                if (this.requestBody._kDC() > 0) {
                    this._JgC(this.requestBody.ToArray());
                }

                break;
            }

            // Name is written only when non-empty; Parent.Id is always written from targetId.
            case OpUpdateItem: {
                body.Append("{\r\n");
                if (this.fileName.ByteLength() > 0) {
                    body.Append("\"Name\":\"");
                    body.Append(this.fileName.ToText());
                    body.Append("\",");
                }

                body.Append("\r\n\"Parent\":{\r\n \"Id\":\"");
                body.Append(this.targetId.ToText());
                body.Append("\"\r\n}\r\n}");
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

            default: {
                this._JgC(EncodingHelper._yhB(body.ToText()));
                break;
            }

        }
      return;
   }

    /// <summary>
    /// Operations with no case get GET.
    /// </summary>
    private void GetHttpMethod(int operation,TextBuffer method) {
      switch (operation) {
        case OpCopy: {
             method.Set("POST");
             break;
        }

        case OpCreateFolder: {
             method.Set("POST");
             break;
        }

        case OpDeleteItem: {
             method.Set("DELETE");
             break;
        }

        case OpRenameItem: {
             method.Set("PATCH");
             break;
        }

        case OpGetItem: {
             method.Set("GET");
             break;
        }

        case OpListChildren: {
             method.Set("GET");
             break;
        }

        case OpUploadInit: {
             method.Set("POST");
             break;
        }

        case OpUploadChunk: {
             method.Set("POST");
             break;
        }

        case OpDownload: {
             method.Set("GET");
             break;
        }

        case OpCreateSendShare: {
             method.Set("POST");
             break;
        }

        case OpGetLink: {
             method.Set("GET");
             break;
        }

        case OpDeleteLink: {
             method.Set("DELETE");
             break;
        }

        case OpUpdateLink: {
             method.Set("PATCH");
             break;
        }

        case OpListLinks: {
             method.Set("GET");
             break;
        }

        case OpListLinkItems: {
             method.Set("GET");
             break;
        }

        case OpCreateUser: {
             method.Set("POST");
             break;
        }

        case OpDeleteUser: {
             method.Set("DELETE");
             break;
        }

        case OpUpdateUser: {
             method.Set("PATCH");
             break;
        }

        case OpFindUser: {
             method.Set("GET");
             break;
        }

        case OpGetAddressBook: {
             method.Set("GET");
             break;
        }

        case OpCreatePermission: {
             method.Set("POST");
             break;
        }

        case OpUpdatePermission: {
             method.Set("PATCH");
             break;
        }

        case OpGetPermission: {
             method.Set("GET");
             break;
        }

        case OpDeletePermission: {
             method.Set("DELETE");
             break;
        }

        case OpListPermissions: {
             method.Set("GET");
             break;
        }

        case OpSearch: {
             method.Set("GET");
             break;
        }

        case OpRawRequest: {
             method.Set(this.httpMethod.ToText());
             break;
        }

        case OpUpdateItem: {
             method.Set("PATCH");
             break;
        }

        case OpGetFileSize: {
             method.Set("GET");
             break;
        }

        case OpCreateRequestShare: {
             method.Set("POST");
             break;
        }

        case OpSendShareWithEmails: {
             method.Set("POST");
             break;
        }

        case OpRequestShareWithEmails: {
             method.Set("POST");
             break;
        }

        case OpBulkDelete: {
             method.Set("POST");
             break;
        }

        default: {
             method.Set("GET");
             break;
        }

      }
   }

    /// <summary>
    /// Sends the request with the matching base call, turns a failing request into an exception
    /// carrying the reply text, and on success delivers JSON replies and logs the exchange.
    /// </summary>
    private void SendRequest(TextBuffer method,String url) {
        TextBuffer contentType = new TextBuffer();
        TextBuffer response = new TextBuffer();

        try {
            // A verb with no branch here sends nothing; RequestRaw limits the verbs to the six
            // handled.
            if (method.EqualsIgnoreCase("GET") == true) {
                this._dfc(url);
            } else if (method.EqualsIgnoreCase("POST") == true) {
                this._QMb(url);
            } else if (method.EqualsIgnoreCase("PUT") == true) {
                this._jGC(url);
            } else if (method.EqualsIgnoreCase("DELETE") == true) {
                this._0bA(url);
            } else if (method.EqualsIgnoreCase("HEAD") == true) {
                this._PfC(url);
            } else if (method.EqualsIgnoreCase("PATCH") == true) {
                // PATCH goes through _jGC, the same call PUT uses, after _hNc("PATCH").
                this._hNc("PATCH");
                this._jGC(url);
            }
        } catch (EngineException error) {
            TextBuffer message = new TextBuffer();

            this.BeginWriteBody();
            this.ReadResponseText(response);
            if (response.ByteLength() != 0) {
                if (contentType._KO(JsonMimeType)) {
                    this.rootWriter._NHb(response.ToText());
                    this.rootWriter._eSc();
                    TextBuffer code = new TextBuffer();

                    this.rootWriter._fyc("/json/code");
                    code.Set(this.rootWriter._Hcc());
                    if (code.ByteLength() > 0) {
                        message.Set(code.ToText());
                        message._HGC(':');
                    }

                    code.Clear();
                    this.rootWriter._fyc("/json/message");
                    message.Append(this.rootWriter._Hcc());
                } else {
                    message.Set(response.ToText());
                }
            }

            // With no text to report, the original exception is rethrown; otherwise a new
            // EngineException with ErrorGeneral carries the message built from the reply.
            if (message.ByteLength() == 0) {
                throw error;
            }

            throw new EngineException(ErrorGeneral, message.ToText());
        } finally {
            // _hNc("") runs after every request, so the PATCH value never carries into the next
            // verb.
            this._hNc("");
        }
        // Only a reply whose content type passes _KO against JsonMimeType is read and delivered.
        contentType.Set(this._oKA());
        if (contentType._KO(JsonMimeType)) {
            this.ReadResponseText(response);
            this.DeliverResponse(response);
        }

        // Log buffers are kept across requests while DebugLogging is on, as DownloadItem and
        // Upload set it; otherwise they are cleared before LogRequestResponse.
        if (!this.DebugLogging) {
            this.ClearLogBuffers();
        }

        this.LogRequestResponse();
        return;
    }

    /// <summary>
    /// Fills requestBody for an upload request: in streaming mode chunkData already holds the chunk
    /// from OnChunk; otherwise BeginProgress starts with the full length and, when ResolveTarget
    /// accepts the path, the body becomes fileData.
    /// </summary>
    private void LoadChunk(long length,String path) {
        this.requestBody.Clear();
      if (this.chunkData._kDC() > 0) {
         this.requestBody.Set(this.chunkData.ToArray());
         return;
      }
      this.BeginProgress(length);
      if (this.ResolveTarget(path)) {
         this.requestBody.Set(this.fileData.ToArray());
      }
      return;
   }

    /// <summary>
    /// Writes the share JSON into requestBody for all four share-creation operations, taking the
    /// item or folder ids from fields and the options from share.
    /// </summary>
    private void BuildShareBody(int shareKind, bool withEmails, NativeLinkOptions share) {
        this.requestBody.Clear();
        this.requestBody._lXA("{\r\n");
        this.requestBody._lXA("\"ShareType\":\"");
        this.requestBody._lXA((shareKind==ShareKindSend)?"Send":"Request");
        this.requestBody._lXA("\",\r\n");
        // Send shares list their items: with emails as plain strings, ["a","b"], without them as
        // objects, [{"Id":"a"},{"Id":"b"}]. Request shares name the folder instead, as FolderId
        // when emailing and as Parent.Id otherwise.
        if (shareKind == ShareKindSend) {
            this.requestBody._lXA("\"Items\":[");
            for (int i = 0; i < this.itemIds._lBb(); i++) {
                this.requestBody._lXA(withEmails ? "\"" : "{\"Id\":\"");
                this.requestBody._lXA(this.itemIds._X6A(i));
                if (i != (this.itemIds._lBb() - 1)) {
                    this.requestBody._lXA(withEmails ? "\"," : "\"},\r\n");
                } else {
                    this.requestBody._lXA(withEmails ? "\"],\r\n" : "\"}],\r\n");
                }

            }

        } else if (shareKind == ShareKindRequest) {
            if (withEmails == true) {
                this.requestBody._lXA("\"FolderId\":\"");
                this.requestBody._lXA(this.targetId.ToText());
                this.requestBody._lXA("\",\r\n");
            } else {
                this.requestBody._lXA("\"Parent\":{\"Id\":\"");
                this.requestBody._lXA(this.targetId.ToText());
                this.requestBody._lXA("\"},\r\n");
            }

        }

        // Only the emailing variants get the Emails array followed by Subject and Body.
        if (withEmails == true) {
            this.requestBody._lXA("\"Emails\":[");
            for (int i = 0; i < this.emails._lBb(); i++) {
                this.requestBody._lXA("\"");
                this.requestBody._lXA(this.emails._X6A(i));
                this.requestBody._lXA("\"");
                if (i != (this.emails._lBb() - 1)) {
                    this.requestBody._lXA(",");
                } else {
                    this.requestBody._lXA("],\r\n");
                }

            }

            this.requestBody._lXA("\"Subject\":\"");
            this.requestBody._lXA(this.shareSubject.ToText());
            this.requestBody._lXA("\",\r\n\"Body\":\"");
            this.requestBody._lXA(this.shareBody.ToText());
            this.requestBody._lXA("\",\r\n");
        }

        // Title and ExpirationDate are written only when non-empty; ShareAccessLevel is always
        // written, and a value outside the four known levels leaves it as an empty string.
        if (this._44A(share._fpb()) != 0) {
            this.requestBody._lXA("\"Title\":\"");
            this.requestBody._lXA(share._fpb());
            this.requestBody._lXA("\",\r\n");
        }

        if (this._44A(share._lPB()) != 0) {
            this.requestBody._lXA("\"ExpirationDate\":\"");
            this.requestBody._lXA(share._lPB());
            this.requestBody._lXA("\",\r\n");
        }

        this.requestBody._lXA("\"ShareAccessLevel\":\"");
        switch (share._fqB()) {
            case AccessLevelAnonymous: {
                this.requestBody._lXA(AnonymousAccessName);
                break;
            }

            case AccessLevelRequireUserInfo: {
                this.requestBody._lXA(RequireUserInfoAccessName);
                break;
            }

            case AccessLevelRequireLoginEmployeesAndClients: {
                this.requestBody._lXA(RequireLoginEmployeesAndClientsName);
                break;
            }

            case AccessLevelRequireLoginEmployeesOnly: {
                this.requestBody._lXA(RequireLoginEmployeesOnlyName);
                break;
            }

        }

        this.requestBody._lXA("\",\r\n");
        // A view-only share adds the ShareAccessRight object with type ViewOnline.
        if (share._zVc()) {
            this.requestBody._lXA("\"ShareAccessRight\":{\"ShareAccessRightType\":\"ViewOnline\"},\r\n");
        }

        this.requestBody._lXA("\"MaxDownloads\":\"");
        this.requestBody._ni(share._yJB());
        this.requestBody._lXA("\"\r\n}");
        return;
    }

    /// <summary>
    /// Writes a permission body into body; isNew chooses where the ids come from, and the flags
    /// always come from permission.
    /// </summary>
    private void BuildPermissionBody(TextBuffer body, NativePermissionOptions permission, bool isNew) {
        body.Clear();
        // For a new permission the ids come from userId and itemId; for an update they come from
        // the cached entry. The principal id appears twice, as Principal.Id and inside the
        // composite Id that ReadPermission later splits.
        body._e4A("{\r\n\"Principal\":{\"Id\":\"%s\"},\r\n\"Id\":\"principalid=%s,itemid=%s\",\r\n", isNew ? this.userId.ToText() : permission._im(), isNew ? this.userId.ToText() : permission._im(), isNew ? this.itemId.ToText() : permission._DCC());
        body._e4A("\"CanUpload\":\"%s\",\r\n\"CanDownload\":\"%s\",\r\n\"CanView\":\"%s\",\r\n\"CanDelete\":\"%s\",\r\n\"CanManagePermissions\":\"%s\"", permission._KkB() ? "true" : "false", permission._TWA() ? "true" : "false", permission._a3() ? "true" : "false", permission._b8A() ? "true" : "false", permission._uRA() ? "true" : "false");
        body._e4A(",\r\n\"NotifyOnUpload\":\"%s\",\r\n\"NotifyOnDownload\":\"%s\"", permission._KWA() ? "true" : "false", permission._Sl() ? "true" : "false");
        // The Message property is added only when CreatePermissionNotify is set, using the
        // CreatePermissionNotifyMessage text.
        if (this.notifyOnPermission == true) {
            body.Append(",\r\n\"Message\":\"");
            body.Append(this.notifyMessage.ToText());
            body.Append("\"");
        }

        body.Append("}");
        return;
    }

    /// <summary>
    /// Joins prefix and name with no separator, so prefix has to end in '/'; "/json/" and
    /// "odata.count" read "/json/odata.count".
    /// </summary>
    private void ReadValueAt(String prefix, String name, TextBuffer output) {
        TextBuffer path = new TextBuffer();

        path.Append(prefix);
        path.Append(name);
        this.ReadValue(path.ToText(), output);
        return;
    }

    /// <summary>
    /// output is cleared first, so a missing path yields empty text rather than the previous value.
    /// </summary>
    private void ReadValue(String path, TextBuffer output) {
        output.Clear();
        if (this.ExistsAt(path)) {
            output.Set(this.GetText());
        }

        return;
    }

   /// <summary>
   /// Runs one request through prepare, URL, body, verb and send, then parses the reply for the
   /// operation. A request that throws in SendRequest skips the parsing and ClearSession, leaving
   /// the outputs as PrepareOperation cleared them.
   /// </summary>
   private void Execute(int operation) { 
      TextBuffer url = new TextBuffer();
      TextBuffer method = new TextBuffer();

      this.PrepareOperation(operation);
      this.BuildUrl(operation,url);
      this.BuildBody(operation);
      this.GetHttpMethod(operation,method);
      this.SendRequest(method,url.ToText());
      switch (operation) {
        case OpCopy: {
             this.ReadValue(JsonIdPath, this.resultId);
             break;
        }

        case OpCreateFolder: {
             this.ReadValue(JsonIdPath, this.resultId);
             break;
        }

        case OpGetItem: {
             this.itemResults.Clear();
             this.AddItem("/json/");
             break;
        }

        case OpListChildren: {
             this.ReadItemList("/json/");
             break;
        }

        // uploadUri is always filled from ChunkUri, chunkUri only in streaming mode, so a
        // single-request upload is sent to uploadUri.
        case OpUploadInit: {
             this.ReadValue("/json/ChunkUri", this.uploadUri);
             if (this.FireEventsEnabled == true) {
                 this.ReadValue("/json/ChunkUri", this.chunkUri);
             }

             break;
        }

        case OpUploadChunk: {
             this.ReadValue("/json/value/[1]/id", this.resultId);
             break;
        }

        case OpCreateSendShare:
        case OpCreateRequestShare:
        case OpSendShareWithEmails:
        case OpRequestShareWithEmails: {
             this.shareResults.Clear();
             this.AddShare("/json/", false);
             this.ReadValue("/json/Uri", this.shareUri);
             break;
        }

        case OpGetLink: {
             this.shareResults.Clear();
             this.AddShare("/json/", true);
             break;
        }

        // Code 14 is OpListLinks.
        case 14: {
             this.ReadShareList("/json/");
             break;
        }

        case OpListLinkItems: {
             this.ReadItemList("/json/");
             break;
        }

        case OpCreateUser: {
             this.ReadValue(JsonIdPath, this.resultId);
             break;
        }

        case OpFindUser: {
             this.userResults.Clear();
             this.AddUser("/json/");
             break;
        }

        case OpGetAddressBook: {
             this.ReadUserList("/json/");
             break;
        }

        case OpGetPermission: {
             this.permissionResults.Clear();
             this.AddPermission("/json/");
             break;
        }

        case OpListPermissions: {
             this.ReadPermissionList("/json/");
             break;
        }

        case OpSearch: {
             this.ReadSearchResults();
             break;
        }

        // A missing FileSizeBytes leaves ScratchBuffer empty after ReadValue; downloadSize takes
        // the value _hEc gives for it.
        case OpGetFileSize: {
             this.ReadValue("/json/FileSizeBytes", this.ScratchBuffer);
             this.downloadSize=this.ScratchBuffer._hEc();
             break;
        }

    }
      // ClearSession is skipped for downloads and chunk requests: DownloadItem still calls
      // CompleteTransfer after the request, and Upload sends several chunks before calling
      // ClearSession itself.
      if (operation != OpDownload && operation != OpUploadChunk) {
         this.ClearSession();
      }
      return;
   }

    /// <summary>
    /// This override does nothing; requests from this class are sent through SendRequest with
    /// bodies from BuildBody and LoadChunk.
    /// </summary>
    protected internal override void TransmitData(String url,int offset,byte[] data,int length,bool isLast) {
        return;
    }

    /// <summary>
    /// This override does nothing.
    /// </summary>
    protected internal override void HandleErrorBody(TextBuffer body) {
        return;
    }

    /// <summary>
    /// Passes fragment progress and the interrupt array to the owner; with no event sink the array
    /// is left as the caller gave it.
    /// </summary>
    public override void CheckAbort(int fragmentNumber,int fragmentCount,bool[] interrupt) {
        if (this.eventSink != null) {
            this.eventSink.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
        }

        return;
    }

    /// <summary>
    /// The interface form routes into CheckAbort, so both entry points reach the same owner
    /// callback.
    /// </summary>
    void IClientEvents2.FireFragmentComplete(int fragmentNumber,int fragmentCount,bool[] interrupt) {
        this.CheckAbort(fragmentNumber, fragmentCount, interrupt);
    }

    /// <summary>
    /// The Fire methods forward to the owner when it implements IClientEvents2 and do nothing
    /// otherwise; AddItem, AddSearchItem, AddShare, AddUser and AddPermission call them with the
    /// parsed fields.
    /// </summary>
    public void FireItemList(String id, String name, String path, String creatorFirstName, String creatorLastName, int itemType, String parentId, String description, String expirationDate, String creationDate, long size) {
        if (this.eventSink != null) {
            this.eventSink.FireItemList(id, name, path, creatorFirstName, creatorLastName, itemType, parentId, description, expirationDate, creationDate, size);
        }

        return;
    }

    public void FireLinkList(String id, String title, String url, int linkType, int accessLevel, String expirationDate, String creationDate, bool isViewOnly, int maxDownloads, int totalDownloads, bool notifyOnAccess) {
        if (this.eventSink != null) {
            this.eventSink.FireLinkList(id, title, url, linkType, accessLevel, expirationDate, creationDate, isViewOnly, maxDownloads, totalDownloads, notifyOnAccess);
        }

        return;
    }

    public void FirePermissionList(String folderId, String userId, bool canDelete, bool canDownload, bool canManagePermissions, bool canUpload, bool canView, bool isOwner, bool notifyOnDownload, bool notifyOnUpload) {
        if (this.eventSink != null) {
            this.eventSink.FirePermissionList(folderId, userId, canDelete, canDownload, canManagePermissions, canUpload, canView, isOwner, notifyOnDownload, notifyOnUpload);
        }

        return;
    }

    public void FireUserList(String id, String firstName, String lastName, String Company, String Email, String creationDate) {
        if (this.eventSink != null) {
            this.eventSink.FireUserList(id, firstName, lastName, Company, Email, creationDate);
        }

        return;
    }
}
}
