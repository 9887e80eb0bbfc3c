/*
 * Client for the WebHDFS REST interface. Each public operation builds a URL under rootPath, queues
 * the op and its arguments as optional headers, sends the request, and reads the JSON reply
 * through the inherited path navigator. BuildRequestUrl moves the queued values, custom headers,
 * user.name and any query already on the URL into the query string; data-node requests skip that
 * step and use the URL as given. Uploads first ask the name node for a data-node Location with
 * noredirect=true, then send the data there. Listing and status calls fill resources with
 * FileStatus records and raise ResourceList on an IFolderLister owner.
 */
using System;
using System.IO;
using System.Runtime;
using SharedCore;
using App.Crypto;

namespace App.Crypto
{
  internal class WebHdfsClient : JsonPathNode, IFolderLister, IAsyncComponent, IComponentConfig
  {
    // Constants

    private const int MaxReplication = 32767; // maximum replication value allowed by the API

    /// <summary>
    /// Put in front of the root by SetRootPath, so request URLs built from rootPath include the API
    /// path.
    /// </summary>
    private const string ApiPathPrefix = "/webhdfs/v1";

    /// <summary>
    /// Method codes given to SendMethodRequest and TransmitData; ExecuteOperation accepts only
    /// these four.
    /// </summary>
    private const int MethodGet = 1;
    private const int MethodPost = 2;
    private const int MethodPut = 5;
    private const int MethodDelete = 6;

    /// <summary>
    /// Values accepted by SetAuthMechanism, 0 to 5; ApplyAuthentication maps each one to a scheme
    /// code below.
    /// </summary>
    private const int AuthMechanismNone = 0;
    private const int AuthMechanismUserName = 1;
    private const int AuthMechanismBasic = 2;
    private const int AuthMechanismDigest = 3;
    private const int AuthMechanismNegotiate = 4;
    private const int AuthMechanismToken = 5;

    /// <summary>
    /// Scheme codes passed to _DP; None and UserName both use SchemeCustom, and user.name is added
    /// separately in BuildRequestUrl.
    /// </summary>
    private const int SchemeBasic = 0;
    private const int SchemeCustom = 3;
    private const int SchemeDigest = 4;
    private const int SchemeNegotiate = 5;
    private const int SchemeToken = 6;

    private int authMechanism;
    /// <summary>
    /// Sent as the length parameter of a download when it is not -1; -1 asks for the rest of the
    /// file from the start byte.
    /// </summary>
    private long requestLength;
    /// <summary>
    /// Sent by Delete as recursive=true or false; it defaults to true and is changed through the
    /// RecursiveDelete config entry.
    /// </summary>
    private bool recursiveDelete;

    private IFolderLister folderLister; // reference to the owning component
    /// <summary>
    /// Set by UploadData just before the data-node request and cleared by ClearSession; while it is
    /// true, BuildRequestUrl leaves the URL as received and adds no parameters.
    /// </summary>
    private bool dataNodeRequest;

    private ContentSummary contentSummary = new ContentSummary();

    private SharedCore.ObjectList customHeaders = new SharedCore.ObjectList();
    /// <summary>
    /// FileStatus records from the last GetFileStatus or ListStatus call; LookupResource searches
    /// them before asking the server.
    /// </summary>
    private SharedCore.ObjectList resources = new SharedCore.ObjectList();
    private TextBuffer createPermission = new TextBuffer();
    private TextBuffer delegationToken = new TextBuffer();
    private TextBuffer principal = new TextBuffer();
    private TextBuffer rootPath = new TextBuffer();
    private TextBuffer userName = new TextBuffer();
    private ByteBuffer payload = new ByteBuffer();

    public WebHdfsClient(Object owner, Object config) : base(owner, config)
    {
      if (owner is IFolderLister)
        folderLister = (IFolderLister)owner; // keep a reference to the owning component
      else
        folderLister = null;

      // Sets every field to its default; Reset calls the same method after base.Reset.
      Initialize();
    }

    private void Initialize()
    {
      // Restores the defaults: no authentication under the custom scheme, whole-file downloads,
      // recursive deletes, and empty buffers and lists.
      dataNodeRequest = false;

      authMechanism = AuthMechanismNone;
      requestLength = -1;
      recursiveDelete = true;

      _DP(SchemeCustom);

      createPermission.Clear();
      contentSummary.Reset();
      delegationToken.Clear();
      principal.Clear();
      rootPath.Clear();
      userName.Clear();
      payload.Clear();

      customHeaders.Clear();
      resources.Clear();
    }

    // Properties

    public string GetDelegationToken()
    {
      return delegationToken.ToText();
    }

    public void SetDelegationToken(string value)
    {
      // ApplyAuthentication runs only when the value differs from the stored one, compared without
      // regard to case.
      if (!delegationToken.EqualsIgnoreCase(value))
      {
        delegationToken.Set(value);
        ApplyAuthentication();
      }
    }

    public int GetAuthMechanism()
    {
      return authMechanism;
    }

    public void SetAuthMechanism(int value)
    {
      // Values outside 0 to 5 throw error 202 before anything changes; setting the current value
      // skips ApplyAuthentication.
      if (value < 0 || value > AuthMechanismToken)
        throw new EngineException(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");

      if (authMechanism != value)
      {
        authMechanism = value;
        ApplyAuthentication();
      }
    }

    public ContentSummary GetContentSummary()
    {
      return contentSummary;
    }

    public string GetPrincipal()
    {
      return principal.ToText();
    }

    public void SetPrincipal(string value)
    {
      // Passed as the password in ApplyAuthentication under Basic, Digest and Negotiate.
      if (!principal.EqualsIgnoreCase(value))
      {
        principal.Set(value);
        ApplyAuthentication();
      }
    }

    public SharedCore.ObjectList GetCustomHeaders()
    {
      return customHeaders;
    }

    public long GetOffset()
    {
      return requestLength;
    }

    public void SetOffset(long value)
    {
      // Stores the value sent as the length parameter of the next download; -1 omits it.
      requestLength = value;
    }

    public byte[] GetPayload()
    {
      return payload.ToArray();
    }

    public void SetPayload(byte[] value)
    {
      // Held in payload, which UploadData sends and DownloadFile passes to CompleteTransfer.
      payload.Set(value);
    }

    public SharedCore.ObjectList GetResourceList()
    {
      return resources;
    }

    public string GetRootPath()
    {
      return rootPath.ToText();
    }

    public void SetRootPath(string value)
    {
      // An empty root is stored unchanged. A non-empty root may lose its last character, depending
      // on the first check, and gets ApiPathPrefix in front when the second check fails.
      rootPath.Set(value);

      if (rootPath.ByteLength() > 0)
      {
        if (rootPath._ElA("/"))
          rootPath._x0(0, rootPath.ByteLength() - 1);

        if (!rootPath._KO(ApiPathPrefix))
          rootPath.Set(ApiPathPrefix + rootPath.ToText());
      }
    }

    public string GetUserName()
    {
      return userName.ToText();
    }

    public void SetUserName(string value)
    {
      // Sent as user.name under the UserName mechanism and passed as the user under Basic, Digest
      // and Negotiate.
      if (!userName.EqualsIgnoreCase(value))
      {
        userName.Set(value);
        ApplyAuthentication();
      }
    }

    // Methods

    public override void Reset()
    {
      base.Reset();

      Initialize();
    }

    protected internal override string ReadConfiguration(ArgumentReader reader)
    {
      // Handles CreatePermission, HomeDir and RecursiveDelete and returns an empty string after a
      // set. HomeDir is only handled for queries; setting it falls through to the base class.
      if (reader.IsName("CreatePermission"))
      {
        if (reader.IsQuery())
          return createPermission.ToText();

        createPermission.Set(reader.GetString());
      }
      else if (reader.IsName("HomeDir") && reader.IsQuery())
      {
        // A query sends a GETHOMEDIRECTORY request at that moment and returns the server's answer
        // through the shared ScratchBuffer.
        QueryHomeDirectory(ScratchBuffer);
        return ScratchBuffer.ToText();
      }
      else if (reader.IsName("RecursiveDelete"))
      {
        if (reader.IsQuery())
          return (recursiveDelete ? "True" : "False");

        recursiveDelete = reader.GetBool();
      }
      else
      {
        return base.ReadConfiguration(reader);
      }

      return "";
    }

    public void AddHeader(string name, string value)
    {
      AddHeaderValue(customHeaders, name, value, false);
    }

    public void Append(string filePath)
    {
      ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);

      // Runs UploadData with append set and no temp-file step, so the APPEND op and POST are used.
      UploadData(filePath, true, false);
    }

    public void Delete(string path)
    {
      ValidateRequired(path, "Path must be specified when calling this method.", true);

      TextBuffer url = new TextBuffer();
      BuildOperationUrl("DELETE", path, url);
      // The recursive flag is queued after BuildOperationUrl has queued the DELETE op, so both go
      // out in the query string.
      SetOptionalHeader(RecursiveParameter, recursiveDelete ? "true" : "false");

      SendMethodRequest(url.ToText(), MethodDelete, "");
    }

    public void Open(string filePath)
    {
      // Uses a cached listing entry when one matches the path exactly and otherwise asks for
      // GETFILESTATUS. A folder is refused with ErrorTransferStopped before any download starts.
      ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);

      FileStatus status = new FileStatus();
      LookupResource(filePath, status);

      if (status.GetFileType() == FileStatus.TypeDirectory)
        throw new EngineException(ErrorTransferStopped, "The specified resource is a folder and cannot be downloaded");

      DownloadFile(filePath);
    }

    public void ExecuteOperation(string httpMethod, string path, string op)
    {
      // Sends any WebHDFS op. httpMethod falls back to GET during parsing, and only GET, POST, PUT
      // and DELETE are allowed.
      RequireNonEmpty(op, "Op must be specified when calling this method.");

      int method;

      method = ParseHttpMethod(httpMethod, MethodGet);

      if (method != MethodGet && method != MethodPost && method != MethodPut && method != MethodDelete)
        throw new EngineException(202, "HttpMethod must be GET, POST, PUT, or DELETE.");

      TextBuffer url = new TextBuffer();

      BuildOperationUrl(op, path, url);

      SendMethodRequest(url.ToText(), method, "");

      // The response text is read and passed to DeliverResponse only when IsPredicateMatch holds
      // after the request.
      if (IsPredicateMatch())
      {
        TextBuffer response = new TextBuffer();

        ReadResponseText(response);
        DeliverResponse(response);
      }
    }

    public void FetchContentSummary(string path)
    {
      // The summary is reset only after the request returns, so a failed request leaves the
      // previous values in place. Fields absent from the reply keep the Reset defaults, e.g. quota
      // -1.
      TextBuffer url = new TextBuffer();
      BuildOperationUrl("GETCONTENTSUMMARY", path, url);

      SendMethodRequest(url.ToText(), MethodGet, "");
      contentSummary.Reset();

      ParseContentSummary(contentSummary);
    }

    public void GetFileStatus(string path)
    {
      // Replaces the resource list with the single entry for path and raises one ResourceList
      // event for it.
      resources.Clear();

      FileStatus status = new FileStatus();
      FetchFileStatus(path, status);

      resources.Add(status);
      FireResourceList(status.GetPathSuffix(), status.GetFullPath(), status.GetFileType(), status.GetModificationTime(), status.GetAccessTime(), status.GetLength(), status.GetPermission(), status.GetOwner(), status.GetGroup(), status.GetReplication());
    }

    public void ConcatenateFiles(string targetFilePath, string sourceFilePaths)
    {
      // The target and each source get a leading slash when _gXb returns nonzero for "/" and the
      // path. Sources are split on commas; if none remain, error 202 is thrown. The sources are
      // then rejoined with commas and sent as the sources parameter of a POST CONCAT on the
      // target.
      ValidateRequired(targetFilePath, "TargetFilePath must be specified when calling this method", true);
      ValidateRequired(sourceFilePaths, "SourceFilePaths must be specified when calling this method", true);

      TextBuffer target = new TextBuffer();
      StringList sources = new StringList();
      TextBuffer url;

      if (_gXb("/", targetFilePath, 1) != 0)
        target._HGC('/');

      target.Append(targetFilePath);

      SplitPathSegments(sourceFilePaths, ",", sources, true, false, true);

      if (sources._lBb() == 0)
        throw new EngineException(202, "Invalid SourceFilePaths value; must contain at least one non-empty path.");

      for (int i = 0; i < sources._lBb(); i++)
      {
        if (_gXb("/", sources._X6A(i), 1) != 0)
        {
          ScratchBuffer.Set("/");
          ScratchBuffer.Append(sources._X6A(i));
          sources._erc(i, ScratchBuffer.ToText());
        }
      }

      // ScratchBuffer is shared scratch space, so it must not be reused between the join and the
      // SetOptionalHeader call that reads it.
      JoinStrings(sources, ",", ScratchBuffer);

      url = new TextBuffer();
      BuildOperationUrl("CONCAT", target.ToText(), url);
      SetOptionalHeader("sources", ScratchBuffer.ToText());
      SendMethodRequest(url.ToText(), MethodPost, "");
    }

    public void ListStatus(string path)
    {
      TextBuffer url = new TextBuffer();
      BuildOperationUrl("LISTSTATUS", path, url);

      SendMethodRequest(url.ToText(), MethodGet, "");

      resources.Clear();
      ParseDirectoryListing(path);
    }

    public string CreateDirectory(string newDirPath)
    {
      // Returns the normalized path that was created, e.g. "a/b/" comes back as "/a/b".
      ValidateRequired(newDirPath, "NewDirPath must be specified when calling this method.", true);

      NormalizePath(newDirPath, ScratchBuffer);

      TextBuffer url = new TextBuffer();
      BuildOperationUrl("MKDIRS", ScratchBuffer.ToText(), url);
      SetHeaderIfNotEmpty("permission", createPermission.ToText());
      SendMethodRequest(url.ToText(), MethodPut, "");

      // MKDIRS answers with a JSON boolean; CheckBooleanResult turns false into ErrorGeneral.
      CheckBooleanResult();

      return ScratchBuffer.ToText();
    }

    public void RenamePath(string fromPath, string toPath)
    {
      ValidateRequired(fromPath, "FromPath must be specified when calling this method.", true);
      ValidateRequired(toPath, "ToPath must be specified when calling this method.", true);

      TextBuffer url = new TextBuffer();

      BuildOperationUrl("RENAME", fromPath, url);
      // The target is sent as the destination parameter, and a false reply throws.
      SetOptionalHeader("destination", toPath);

      SendMethodRequest(url.ToText(), MethodPut, "");

      CheckBooleanResult();
    }

    public void SetReplication(string filePath, int replication)
    {
      ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);

      // Replication 0 passes the range check but sends the request without a replication
      // parameter; values above 32767 throw error 202.
      if (replication < 0 || replication > MaxReplication)
        throw new EngineException(202, "Replication must be a value in the range 0-32767 (inclusive).");

      TextBuffer url = new TextBuffer();

      BuildOperationUrl("SETREPLICATION", filePath, url);

      if (replication > 0)
        SetOptionalHeaderInt("replication", replication);

      SendMethodRequest(url.ToText(), MethodPut, "");

      CheckBooleanResult();
    }

    public void SetOwner(string path, string owner, string group)
    {
      ValidateRequired(path, "Path must be specified when calling this method.", true);

      // No request is made when _44A returns 0 for both owner and group; otherwise each one is
      // added through SetHeaderIfNotEmpty.
      if (_44A(owner) == 0 && _44A(group) == 0)
        return; // calling SETOWNER without owner and group fails

      TextBuffer url = new TextBuffer();

      BuildOperationUrl("SETOWNER", path, url);
      SetHeaderIfNotEmpty("owner", owner);
      SetHeaderIfNotEmpty("group", group);

      SendMethodRequest(url.ToText(), MethodPut, "");
    }

    public void SetPermission(string path, string permission)
    {
      ValidateRequired(path, "Path must be specified when calling this method.", true);

      TextBuffer url = new TextBuffer();

      BuildOperationUrl("SETPERMISSION", path, url);
      SetHeaderIfNotEmpty("permission", permission);

      SendMethodRequest(url.ToText(), MethodPut, "");
    }

    public void SetTimes(string path, long modificationTime, long accessTime)
    {
      ValidateRequired(path, "Path must be specified when calling this method.", true);

      // A negative time means the value is not given, e.g. (path, 1000, -1) sends only
      // modificationtime=1000, and two negatives send nothing.
      if (modificationTime < 0 && accessTime < 0)
        return; // neither modificationTime nor accessTime specified, do nothing

      TextBuffer url = new TextBuffer();

      BuildOperationUrl("SETTIMES", path, url);

      if (modificationTime >= 0)
        SetOptionalHeaderLong("modificationtime", modificationTime);

      if (accessTime >= 0)
        SetOptionalHeaderLong("accesstime", accessTime);

      SendMethodRequest(url.ToText(), MethodPut, "");
    }

    public bool Truncate(string filePath, long newSize)
    {
      // Returns the server's boolean instead of throwing on false as CheckBooleanResult does; a
      // negative size throws error 202 before any request.
      ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);

      if (newSize < 0)
        throw new EngineException(202, "NewSize must be greater than or equal to 0.");

      TextBuffer url = new TextBuffer();

      BuildOperationUrl("TRUNCATE", filePath, url);
      SetOptionalHeaderLong("newlength", newSize);

      SendMethodRequest(url.ToText(), MethodPost, "");

      AppendPath("/json/boolean");

      return IsTrue();
    }

    public string CreateFile(string newFilePath)
    {
      // Uploads to the normalized path with the temp-file step enabled and returns that path.
      ValidateRequired(newFilePath, "NewFilePath must be specified when calling this method.", true);

      NormalizePath(newFilePath, ScratchBuffer);
      UploadData(ScratchBuffer.ToText(), false, true);

      return ScratchBuffer.ToText();
    }

    // Protected Methods

    private void BuildOperationUrl(string op, string path, TextBuffer url)
    {
      // Joins rootPath and path, inserting a slash when _gXb returns nonzero, e.g. "/webhdfs/v1"
      // and "dir/f" give "/webhdfs/v1/dir/f". The op goes into the optional headers, which
      // BuildRequestUrl later puts into the query string.
      TextBuffer pathBuffer = new TextBuffer();

      pathBuffer.Set(path);
      url.Set(rootPath.ToText());

      if (_gXb("/", path, 1) != 0)
        url._HGC('/');

      url._jNb(pathBuffer.ToText());
      url.Replace("%2F", "/"); // the WebHDFS API requires forward slashes in the path to stay unencoded
      SetOptionalHeader(OpParameter, op);
    }

    private void NormalizePath(string path, TextBuffer result) // strips the trailing forward slash here (if any)
    {
      // For example "dir/" becomes "/dir", while "/" stays "/" because a one-character result is
      // never trimmed.
      result.Clear();

      if (_gXb("/", path, 1) != 0)
        result._HGC('/');

      result.Append(path);

      if (result.ByteLength() > 1 && result._ElA("/"))
        result._x0(0, result.ByteLength() - 1);
    }

    private void DownloadFile(string path)
    {
      // ResumeOrRestart sets StartByte, and a nonzero StartByte is sent as the offset. Redirects
      // are followed only for this request, because ClearSession sets them back to 0.
      try
      {
        TextBuffer url = new TextBuffer();

        BuildOperationUrl("OPEN", path, url);
        ResumeOrRestart(true);

        if (StartByte > 0)
          SetOptionalHeaderLong(OffsetParameter, StartByte);

        if (requestLength > -1)
          SetOptionalHeaderLong("length", requestLength);

        StartTransfer(true);

        SetFollowRedirects(1); // Download
        SendRequestWithData(url.ToText(), MethodGet, "", false);
      }

      finally
      {
        // ResetTransfer runs even when the request fails, but CompleteTransfer below is reached
        // only after a successful request.
        ResetTransfer();
      }

      CompleteTransfer(payload, true);
    }

    private FileStatus FindCachedResource(string path)
    {
      // Linear search for a full path on which _fEA returns 0; it returns null when nothing
      // matches, including after resources has been cleared.
      FileStatus status;

      for (int i = 0; i < resources._SiA(); i++)
      {
        status = (FileStatus)resources._IjB(i);

        if (_fEA(path, status.GetFullPath()) == 0)
          return status;
      }

      return null;
    }

    private void LookupResource(string path, FileStatus status)
    {
      FileStatus cached = FindCachedResource(path);

      if (cached != null)
        status.CopyFrom(cached);
      else
        FetchFileStatus(path, status);
    }

    private void QueryHomeDirectory(TextBuffer result)
    {
      TextBuffer url = new TextBuffer();

      // Uses an empty path, so the URL is the root path plus a slash, and reads the answer from
      // /json/Path.
      BuildOperationUrl("GETHOMEDIRECTORY", "", url);
      SendMethodRequest(url.ToText(), MethodGet, "");

      AppendPath("/json/Path");
      result.Set(GetText());
    }

    protected internal void FetchFileStatus(string path, FileStatus status)
    {
      // The path is normalized first, so the stored full path has the same leading-slash,
      // no-trailing-slash form that CreateDirectory returns.
      TextBuffer fullPath = new TextBuffer();
      TextBuffer url = new TextBuffer();

      NormalizePath(path, fullPath);
      BuildOperationUrl("GETFILESTATUS", fullPath.ToText(), url);
      SendMethodRequest(url.ToText(), MethodGet, "");

      ParseFileStatus("/json/FileStatus", status); // set the generic resource properties

      status.SetFullPath(fullPath.ToText());

      // For any path longer than "/", the suffix is replaced by the text that _7fb keeps after the
      // slash found by _BFA; for "/" the suffix from the reply is kept.
      if (fullPath.ByteLength() > 1)
      {
        int slash;

        if ((slash = fullPath._BFA('/')) > -1)
        {
          fullPath._7fb(slash + 1);
          status.SetPathSuffix(fullPath.ToText());
        }
      }
    }

    private void ParseContentSummary(ContentSummary summary)
    {
      // Each field is set only if it is present, so missing ones keep the Reset defaults: counts
      // 0, quota and spaceQuota -1. typeQuota children are visited 1-based, and each child's name,
      // quota and consumed values are added together.
      if (ExistsAt("/json/ContentSummary/directoryCount"))
        summary.SetDirectoryCount(ReadLong());

      if (ExistsAt("/json/ContentSummary/fileCount"))
        summary.SetFileCount(ReadLong());

      if (ExistsAt("/json/ContentSummary/quota"))
        summary.SetQuota(ReadLong());

      if (ExistsAt("/json/ContentSummary/length"))
        summary.SetLength(ReadLong());

      if (ExistsAt("/json/ContentSummary/spaceQuota"))
        summary.SetSpaceQuota(ReadLong());

      if (ExistsAt("/json/ContentSummary/spaceConsumed"))
        summary.SetSpaceConsumed(ReadLong());

      if (ExistsAt("/json/ContentSummary/typeQuota"))
      {
        for (int count = GetChildCount(), i = 1; i <= count; i++)
        {
          TextBuffer typeName = new TextBuffer();

          AppendIndex("/json/ContentSummary/typeQuota", i);
          typeName.Set(GetText());

          AppendIndexed("/json/ContentSummary/typeQuota", i, "/quota");
          long quota = ReadLong();

          AppendIndexed("/json/ContentSummary/typeQuota", i, "/consumed");
          long consumed = ReadLong();

          summary.AddTypeQuota(quota, typeName.ToText(), consumed);
        }
      }
    }

    private void ParseDirectoryListing(string path)
    {
      // The parent is given a leading and a trailing slash so ResolveFullPath can append each
      // suffix, e.g. listing "data" gives "/data/" and entry "x" becomes "/data/x". Entries are
      // 1-based, and each one is stored and announced as soon as it is parsed.
      TextBuffer parent = new TextBuffer();
      TextBuffer entryPath = new TextBuffer();

      if (_gXb("/", path, 1) != 0)
        parent._HGC('/');

      parent.Append(path);

      if (!parent._ElA("/"))
        parent._HGC('/');

      AppendPath("/json/FileStatuses/FileStatus");

      for (int count = GetChildCount(), i = 1; i <= count; i++)
      {
        FileStatus status = new FileStatus();

        entryPath._sN("/json/FileStatuses/FileStatus/[%d]", i);
        ParseFileStatus(entryPath.ToText(), status);

        status.ResolveFullPath(parent.ToText());
        resources.Add(status);

        FireResourceList(status.GetPathSuffix(), status.GetFullPath(), status.GetFileType(), status.GetModificationTime(), status.GetAccessTime(), status.GetLength(), status.GetPermission(), status.GetOwner(), status.GetGroup(), status.GetReplication());
      }
    }

    private void ParseFileStatus(string prefix, FileStatus status)
    {
      // The prefix selects one FileStatus object in the reply, and missing fields keep whatever
      // status already holds. Type values that _SnB does not match to DIRECTORY or SYMLINK are
      // counted as files.
      if (ExistsAtSuffix(prefix, "/accessTime"))
        status.SetAccessTime(ReadLong());

      if (ExistsAtSuffix(prefix, "/blockSize"))
        status.SetBlockSize(ReadLong());

      if (ExistsAtSuffix(prefix, "/childrenNum"))
        status.SetChildrenNum(ReadLong());

      if (ExistsAtSuffix(prefix, "/group"))
        status.SetGroup(GetText());

      if (ExistsAtSuffix(prefix, "/modificationTime"))
        status.SetModificationTime(ReadLong());

      if (ExistsAtSuffix(prefix, "/pathSuffix"))
      {
        TextBuffer suffix = new TextBuffer();

        suffix.Set(GetText());
        status.SetPathSuffix(suffix.ToText());
      }

      if (ExistsAtSuffix(prefix, "/owner"))
        status.SetOwner(GetText());

      if (ExistsAtSuffix(prefix, "/permission"))
        status.SetPermission(GetText());

      if (ExistsAtSuffix(prefix, "/replication"))
        status.SetReplication(ReadInt());

      if (ExistsAtSuffix(prefix, "/length"))
        status.SetLength(ReadLong());

      if (ExistsAtSuffix(prefix, "/symlink"))
        status.SetSymlink(GetText());

      if (ExistsAtSuffix(prefix, "/type"))
      {
        if (_SnB("DIRECTORY", GetText()) == 0)
          status.SetFileType(FileStatus.TypeDirectory);
        else if (_SnB("SYMLINK", GetText()) == 0)
          status.SetFileType(FileStatus.TypeSymlink);
        else
          status.SetFileType(FileStatus.TypeFile);
      }
    }

    protected internal void SendCreateRequest(string path, string op, TextBuffer location)
    {
      // Asks the name node for a data-node address: CREATE uses PUT, OPEN uses GET, and any other
      // op, such as APPEND, uses POST. The URL built here is then replaced in location by the
      // /json/Location value from the reply.
      int method = MethodPut;

      if (_fEA(op, "CREATE") == 0)
        method = MethodPut;
      else if (_fEA(op, "OPEN") == 0)
        method = MethodGet;
      else
        method = MethodPost;

      BuildOperationUrl(op, path, location);

      if (_fEA(op, "CREATE") == 0)
      {
        // overwrite and permission apply only to CREATE.
        SetOptionalHeader("overwrite", Overwrite ? "true" : "false");
        SetHeaderIfNotEmpty("permission", createPermission.ToText());
      }

      // With noredirect=true the server answers with a JSON Location instead of an HTTP redirect;
      // a missing or empty Location throws ErrorGeneral.
      SetOptionalHeader("noredirect", "true");

      SendMethodRequest(location.ToText(), method, "");

      if (!TryGetText("/json/Location", location) || location.ByteLength() == 0)
        throw new EngineException(ErrorGeneral, "Server didn't redirect to a data node.");
    }

    private void UploadData(string path, bool append, bool useTempFile)
    {
      // With useTempFile, when payload or UploadStream has data and HasPendingData is true,
      // ProcessCrypto writes the data to a temp file. That file's length replaces the progress
      // length, and the finally block deletes the file.
      ValidateLocalFileReadable();

      TextBuffer tempPath = new TextBuffer();
      bool tempCreated = false;
      long length = GetRemainingLength(payload);

      if (useTempFile)
      {
        if (length > 0 || UploadStream != null)
        {
          if (HasPendingData())
          {
            ReadTempPath(tempPath);
            ProcessCrypto(tempPath.ToText(), true, payload, UploadStream);
            tempCreated = true;
            length = GetFileLength(tempPath.ToText());
          }
        }
      }
      try
      {
        // Keeping DebugLogging on stops TransmitData from clearing the log buffers between the
        // name-node and data-node requests, so they are cleared once here instead.
        DebugLogging = true;

        TextBuffer location = new TextBuffer();
        bool hasData;
        int method = (append ? MethodPost : MethodPut);

        ClearLogBuffers();
        SendCreateRequest(path, (append ? "APPEND" : "CREATE"), location);

        // ResolveTarget decides whether a body is sent; without one, the data-node request goes
        // out empty.
        hasData = ResolveTarget(tempPath.ToText());

        // Set only after the name-node call, so only the data-node request skips BuildRequestUrl's
        // rewriting.
        dataNodeRequest = true;
        BeginProgress(length);

        if (hasData)
          TransmitData(location.ToText(), method, payload.ToArray(), payload._kDC(), true);
        else
          SendMethodRequest(location.ToText(), method, "");
      }

      finally
      {
        DebugLogging = false;

        ResetProgressState();

        if (tempCreated)
          DeleteFileQuietly(tempPath.ToText());

        ClearSession();
      }
    }

    private void CheckBooleanResult()
    {
      // Operations that answer with a JSON boolean call this, and a false answer becomes
      // ErrorGeneral.
      AppendPath("/json/boolean");

      if (!IsTrue())
        throw new EngineException(ErrorGeneral, "The operation failed for an unspecified reason (the server returned 'false')");
    }

    private void ApplyAuthentication()
    {
      // None and UserName send no credentials through the base class. Token passes the delegation
      // token to _6dA and stops. Basic, Digest and Negotiate also pass userName and principal.
      // Each setter of these values calls this again, so credentials follow the latest change.
      if (authMechanism == AuthMechanismNone || authMechanism == AuthMechanismUserName)
      {
        _DP(SchemeCustom);
        return;
      }

      if (authMechanism == AuthMechanismToken)
      {
        _DP(SchemeToken);
        _6dA(delegationToken.ToText());
        return;
      }

      if (authMechanism == AuthMechanismBasic)
        _DP(SchemeBasic);
      else if (authMechanism == AuthMechanismDigest)
        _DP(SchemeDigest);
      else if (authMechanism == AuthMechanismNegotiate)
        _DP(SchemeNegotiate);
      else
        throw new EngineException(202, "Unknown AuthMechanism.");

      base._pGc(userName.ToText()); // User
      base._NPc(principal.ToText()); // Password
    }

    private void ApplyCustomHeaders(bool skipExisting)
    {
      // With skipExisting true, a custom header whose name is already in OptionalHeaders is left
      // alone; BuildRequestUrl passes false, so every custom header is passed to
      // SetOptionalHeader.
      for (int i = 0; i < customHeaders._SiA(); i++)
      {
        StringPair header;
        header = (StringPair)customHeaders._IjB(i);

        if (!skipExisting || !ContainsHeader(OptionalHeaders, header.GetFirst()))
          SetOptionalHeader(header.GetFirst(), header.GetSecond());
      }
    }

    private void BuildRequestUrl(string url, TextBuffer result)
    {
      // Any query already on the URL is split on & and each pair is queued, e.g. "a=1" queues a
      // with 1, "a" queues a with an empty value, and "=1" is dropped. The URL is then cut at '?'.
      result.Set(url);
      result.TrimStart();

      if (dataNodeRequest)
        return;

      if (authMechanism == AuthMechanismUserName && userName.ByteLength() > 0)
        SetOptionalHeader("user.name", userName.ToText());

      ApplyCustomHeaders(false);

      int queryStart = result._ntB('?');

      if (queryStart > -1)
      {
        var pairs = new StringList();
        ExtractPathSegments(result._m8b(queryStart + 1), "&", pairs);

        result._x0(0, queryStart);

        var name = new TextBuffer();
        var value = new TextBuffer();

        for (int i = 0; i < pairs._lBb(); i++)
        {
          name.Set(pairs._X6A(i));
          int equals = name._ntB('=');

          if (equals < 0 || equals >= name.ByteLength() - 1)
            value.Clear();
          else if (equals > 0)
          {
            value.Set(name._m8b(equals + 1));
            name._x0(0, equals);
          }
          else
            continue;

          SetOptionalHeader(name.ToText(), value.ToText());
        }
      }

      // Every queued parameter is appended in list order as ?name=value&name=value, with no
      // encoding at this point.
      for (int i = 0; i < OptionalHeaders._SiA(); i++)
      {
        StringPair parameter;
        parameter = (StringPair)OptionalHeaders._IjB(i);
        result._HGC((i > 0 ? '&' : '?'));
        result._jNb(parameter.GetFirst());
        result._HGC('=');
        result._jNb(parameter.GetSecond());
      }
    }

    protected internal override void TransmitData(string url, int method, byte[] data, int length, bool complete)
    {
      // A negative length means the whole array is sent.
      if (length < 0)
        length = data.Length;

      var requestUrl = new TextBuffer();

      try
      {
        BuildRequestUrl(url, requestUrl);
        // The EncodeURL setting is chosen from ByteArrayHelper._M2c on the built URL before the
        // request is sent.
        Config(ByteArrayHelper._M2c(requestUrl.ToText()) ? "EncodeURL=FALSE" : "EncodeURL=TRUE");

        _Zeb(requestUrl.ToText());

        _wDb(data, 0, length);

        PerformRequest(method, complete);
      }
      finally
      {
        // Logs are kept while UploadData holds DebugLogging on. ClearSession runs even when the
        // request throws.
        if (!DebugLogging)
          ClearLogBuffers();

        LogRequestResponse();
        ClearSession();
      }
    }

    protected internal override void ClearSession()
    {
      // Ends a request by turning off data-node mode and the redirect following enabled by
      // DownloadFile, then runs the base cleanup.
      dataNodeRequest = false;
      SetFollowRedirects(0);

      base.ClearSession();
    }

    protected internal override void HandleErrorBody(TextBuffer body)
    {
      var message = new TextBuffer();

      // Parses the body as JSON to build a message such as "Server Error [FileNotFoundException]:
      // File does not exist". If parsing throws, the raw body becomes the message. Messages that
      // _KO matches to SecurityException or AccessControlException raise ErrorStreamUnsupported,
      // and all others raise ErrorGeneral.
      BeginWriteBody();

      try
      {
        rootWriter._NHb(body.ToText());
        rootWriter._eSc();
        rootWriter._fyc("/json/RemoteException/exception");

        message._sN("Server Error [%s]", GetText());

        if (ExistsAt("/json/RemoteException/message"))
        {
          message.Append(": ");
          message.Append(GetText());
        }
      }
      catch (Exception)
      {
        message.SetBytes(body.ToBytes());
      }

      if (message._KO("SecurityException") || message._KO("AccessControlException"))
        throw new EngineException(ErrorStreamUnsupported, message.ToText());
      else
        throw new EngineException(ErrorGeneral, message.ToText());
    }

    public void FireResourceList(string name, string path, int resourceType, long modifiedTime, long accessTime, long size, string permission, string owner, string group, int replication)
    {
      // The event is dropped when the owner is not an IFolderLister.
      if (folderLister != null)
        folderLister.FireResourceList(name, path, resourceType, modifiedTime, accessTime, size, permission, owner, group, replication);
    }
  }

  /// <summary>
  /// Holds GETCONTENTSUMMARY results, where -1 means no quota. Per-type quotas are kept in three
  /// parallel lists, and typeIndex selects the entry that the type getters report.
  /// </summary>
  internal class ContentSummary : System.ICloneable
  {
    private long directoryCount;
    private long fileCount;
    private long quota;
    private long length;
    private long spaceQuota;
    private long spaceConsumed;

    /// <summary>
    /// -1 means no type is selected; the type getters then return -1, "" and 0.
    /// </summary>
    private int typeIndex;

    private LongList typeQuotas = new LongList();
    private StringList typeNames = new StringList();
    private LongList typeConsumed = new LongList();

    public ContentSummary()
    {
      Reset();
    }

    public void Reset()
    {
      directoryCount = 0;
      fileCount = 0;
      quota = -1;
      length = 0;
      spaceQuota = -1;
      spaceConsumed = 0;

      typeIndex = -1;

      typeNames._pDb();
      typeQuotas.Reset();
      typeConsumed.Reset();
    }

    /// <summary>
    /// Adds to all three lists together, so they stay the same length and line up by index.
    /// </summary>
    internal void AddTypeQuota(long quota, string typeName, long consumed)
    {
      typeQuotas.Add(quota);
      typeNames._BfA(typeName);
      typeConsumed.Add(consumed);
    }

    public long GetDirectoryCount()
    {
      return directoryCount;
    }

    public void SetDirectoryCount(long value)
    {
      directoryCount = value;
    }

    public long GetFileCount()
    {
      return fileCount;
    }

    public void SetFileCount(long value)
    {
      fileCount = value;
    }

    public long GetQuota()
    {
      return quota;
    }

    public void SetQuota(long value)
    {
      quota = value;
    }

    public long GetLength()
    {
      return length;
    }

    public void SetLength(long value)
    {
      length = value;
    }

    public long GetSpaceQuota()
    {
      return spaceQuota;
    }

    public void SetSpaceQuota(long value)
    {
      spaceQuota = value;
    }

    public long GetSpaceConsumed()
    {
      return spaceConsumed;
    }

    public void SetSpaceConsumed(long value)
    {
      spaceConsumed = value;
    }

    public long GetTypeQuota()
    {
      if (typeIndex <= -1)
        return -1;

      return typeQuotas.GetAt(typeIndex);
    }

    public int GetTypeCount()
    {
      return typeQuotas.GetCount();
    }

    public int GetTypeIndex()
    {
      return typeIndex;
    }

    public void SetTypeIndex(int value)
    {
      // Values outside -1 to count-1 are ignored without error, e.g. with two types, 2 is ignored
      // and 1 selects the second.
      if (value >= -1 && value < GetTypeCount())
        typeIndex = value;
    }

    public string GetTypeName()
    {
      if (typeIndex <= -1)
        return "";

      return typeNames._X6A(typeIndex);
    }

    public long GetTypeConsumed()
    {
      if (typeIndex <= -1)
        return 0;

      return typeConsumed.GetAt(typeIndex);
    }

    public virtual object Clone()
    {
      return this.MemberwiseClone();
    }
  }

  /// <summary>
  /// One GETFILESTATUS or LISTSTATUS entry. fileType holds TypeFile, TypeDirectory or TypeSymlink,
  /// and fullPath is set by the client, not read from the reply.
  /// </summary>
  internal class FileStatus : System.ICloneable
  {
    internal const int TypeFile = 0;
    internal const int TypeDirectory = 1;
    internal const int TypeSymlink = 2;

    private long accessTime;
    private long blockSize;
    private long childrenNum;
    private long modificationTime;

    private int replication;
    private long length;
    private int fileType;

    private TextBuffer group = new TextBuffer();
    private TextBuffer pathSuffix = new TextBuffer();
    private TextBuffer owner = new TextBuffer();
    private TextBuffer fullPath = new TextBuffer();
    private TextBuffer permission = new TextBuffer();
    private TextBuffer symlink = new TextBuffer();

    public FileStatus()
    {
      Reset();
    }

    public void Reset()
    {
      accessTime = 0;
      blockSize = 0;
      childrenNum = 0;
      modificationTime = 0;

      replication = 0;
      length = 0;
      fileType = 0;

      group.Clear();
      pathSuffix.Clear();
      owner.Clear();
      fullPath.Clear();
      permission.Clear();
      symlink.Clear();
    }

    public long GetAccessTime()
    {
      return accessTime;
    }

    public void SetAccessTime(long value)
    {
      accessTime = value;
    }

    public long GetBlockSize()
    {
      return blockSize;
    }

    public void SetBlockSize(long value)
    {
      blockSize = value;
    }

    public long GetChildrenNum()
    {
      return childrenNum;
    }

    public void SetChildrenNum(long value)
    {
      childrenNum = value;
    }

    public string GetGroup()
    {
      return group.ToText();
    }

    public void SetGroup(string value)
    {
      group.Set(value);
    }

    public long GetModificationTime()
    {
      return modificationTime;
    }

    public void SetModificationTime(long value)
    {
      modificationTime = value;
    }

    public string GetPathSuffix()
    {
      return pathSuffix.ToText();
    }

    public void SetPathSuffix(string value)
    {
      pathSuffix.Set(value);
    }

    public string GetOwner()
    {
      return owner.ToText();
    }

    public void SetOwner(string value)
    {
      owner.Set(value);
    }

    public string GetFullPath()
    {
      return fullPath.ToText();
    }

    public void SetFullPath(string value)
    {
      fullPath.Set(value);
    }

    internal void ResolveFullPath(string parentPath)
    {
      // An entry without a suffix keeps its current full path; otherwise parentPath, which should
      // end in a slash, is joined directly with the suffix.
      if (pathSuffix.ByteLength() == 0)
        return;

      fullPath.Set(parentPath);

      fullPath.Append(pathSuffix.ToText());
    }

    public string GetPermission()
    {
      return permission.ToText();
    }

    public void SetPermission(string value)
    {
      permission.Set(value);
    }

    public int GetReplication()
    {
      return replication;
    }

    public void SetReplication(int value)
    {
      replication = value;
    }

    public long GetLength()
    {
      return length;
    }

    public void SetLength(long value)
    {
      length = value;
    }

    public string GetSymlink()
    {
      return symlink.ToText();
    }

    public void SetSymlink(string value)
    {
      symlink.Set(value);
    }

    public int GetFileType()
    {
      return fileType;
    }

    public void SetFileType(int value)
    {
      fileType = value;
    }

    public bool IsDirectory()
    {
      return fileType == TypeDirectory;
    }

    public bool IsSymlink()
    {
      return fileType == TypeSymlink;
    }

    public virtual object Clone()
    {
      // Numeric fields come from MemberwiseClone, and each text field gets a new buffer holding
      // the same text.
      FileStatus copy = (FileStatus)this.MemberwiseClone();
      copy.group = new TextBuffer();
      copy.group.Set(group.ToText());
      copy.pathSuffix = new TextBuffer();
      copy.pathSuffix.Set(pathSuffix.ToText());
      copy.owner = new TextBuffer();
      copy.owner.Set(owner.ToText());
      copy.fullPath = new TextBuffer();
      copy.fullPath.Set(fullPath.ToText());
      copy.permission = new TextBuffer();
      copy.permission.Set(permission.ToText());
      copy.symlink = new TextBuffer();
      copy.symlink.Set(symlink.ToText());
      return copy;
    }

    /// <summary>
    /// Copies every field one by one, so the text buffers are not shared, as with Clone.
    /// </summary>
    public void CopyFrom(FileStatus other)
    {
      SetAccessTime(other.GetAccessTime());
      SetBlockSize(other.GetBlockSize());
      SetChildrenNum(other.GetChildrenNum());
      SetGroup(other.GetGroup());
      SetModificationTime(other.GetModificationTime());
      SetPathSuffix(other.GetPathSuffix());
      SetOwner(other.GetOwner());
      SetFullPath(other.GetFullPath());
      SetPermission(other.GetPermission());
      SetReplication(other.GetReplication());
      SetLength(other.GetLength());
      SetSymlink(other.GetSymlink());
      SetFileType(other.GetFileType());
    }
  }
}
