/*
 * Acts as a client for Azure Files shares over REST: it builds request URLs from the account,
 * endpoint, share and path, and fills per-request query values and headers. Every request goes
 * through TransmitData, which signs it with SharedKeySigner and sends it. Responses come back as
 * XML listings and headers, which are parsed into the resource, share, range, metadata and
 * copy-status fields and reported through the owner's events. ScratchBuffer is shared by many
 * methods, so anything left in it is overwritten by the next call. The marker fields carry paging
 * state between listing calls. Uploads run ResolvePath, then UploadFile and CreateFile, and write
 * each chunk through OnChunk and PutRange to uploadUrl.
 */
namespace App.Crypto {
using System;
using SharedCore;

internal class FileServiceClient:XPathNavigatorBase, IComponentCore, IAsyncComponent, IComponentConfig {

    // Private variables.
    private const string ApiVersion="2018-03-28";
    private const string DefaultEndpoint=".core.windows.net";
    private const int DefaultFragmentSize=4194304;
    private const string XMsContentLengthHeader="x-ms-content-length";
    private const string XMsWriteHeader="x-ms-write";
    private const string DirectoryResType="directory";
    private const string ShareResType="share";
    /// <summary>
    /// Same value that SetMetadata treats as "the share itself" and that selects the share restype
    /// there.
    /// </summary>
    private const int ShareResourceType=2;
    private const string EntriesPath="/EnumerationResults/Entries";
    private const string SharesPath="/EnumerationResults/Shares";
    /// <summary>
    /// Zero or less means CreateShare sends no x-ms-share-quota header, leaving the quota to the
    /// service.
    /// </summary>
    private int createShareQuota;
    private bool deleteShareSnapshots;
    /// <summary>
    /// -1 means "no maxresults query value"; ListFilesAndDirectories and ListShares only send it
    /// when it is above 0.
    /// </summary>
    private int maxResults;
    private bool sendMetadata;
    private bool sendMetadataOnCopy;
    private bool useHttps;
    /// <summary>
    /// Set only when the owner implements IComponentCore; every Fire method and CheckAbort become
    /// no-ops while it is null.
    /// </summary>
    private IComponentCore events;
    private SharedKeySigner signer; // authorization helper
    /// <summary>
    /// Two-way list: AddMetadata fills it for the next create/copy/SetMetadata call, and
    /// ReadMetadataHeaders clears and refills it from a properties response, so values added
    /// earlier are lost after any properties call.
    /// </summary>
    private ObjectList metadata = new ObjectList(); // metadata from the last action
    /// <summary>
    /// Name/value pairs merged into the query of every request by ApplyQueryParameters and
    /// BuildSignedUrl, and into the signed SAS fields.
    /// </summary>
    private ObjectList queryParameters = new ObjectList(); // SAS parameters
    private ObjectList ranges = new ObjectList(); // range list
    /// <summary>
    /// Filled by ParseResourceList and FetchProperties; listing pages either replace it or add to
    /// it, as set out in ListFilesAndDirectories.
    /// </summary>
    private ObjectList resources = new ObjectList(); // list of files and directories
    private ObjectList shares = new ObjectList(); // list of shares
    private TextBuffer accessKey = new TextBuffer();
    private TextBuffer accountName = new TextBuffer();
    /// <summary>
    /// The four copy buffers are set together by ReadCopyHeaders after CopyFile and
    /// GetFileProperties, and are only readable through ReadConfiguration queries.
    /// </summary>
    private TextBuffer copyId = new TextBuffer();
    private TextBuffer copyProgress = new TextBuffer();
    private TextBuffer copyStatus = new TextBuffer();
    private TextBuffer copyStatusDesc = new TextBuffer();
    private TextBuffer endpoint = new TextBuffer();
    private TextBuffer prefix = new TextBuffer();
    private ByteBuffer content = new ByteBuffer();
    /// <summary>
    /// Continuation token for ListFilesAndDirectories; an empty value means start from the first
    /// page, and after a call it holds the next page's token or is empty on the last page.
    /// </summary>
    private TextBuffer marker = new TextBuffer();
    private TextBuffer shareName = new TextBuffer();
    private TextBuffer sasToken = new TextBuffer();
    /// <summary>
    /// Separate continuation token for ListShares, so share paging and directory paging do not
    /// disturb each other.
    /// </summary>
    private TextBuffer shareListMarker = new TextBuffer();
    /// <summary>
    /// Raw header text exposed through GetFilePath/SetFilePath and parsed line by line into extra
    /// request headers by BuildRequestHeaders.
    /// </summary>
    private TextBuffer extraHeaders = new TextBuffer();
    /// <summary>
    /// Written by UploadFile before chunk transfer starts, and read by OnChunk so each chunk goes
    /// to the same file URL.
    /// </summary>
    private TextBuffer uploadUrl = new TextBuffer();

    /**********************************************
    * Constructor.
    **********************************************/
    public FileServiceClient(Object owner,Object config):base(owner, config){
        // Any other owner type leaves events null, and then no callbacks are raised.
        if (owner is IComponentCore) {
            this.events = (IComponentCore) owner;
        }
        // The signer is built from config before InitializeState runs, because InitializeState
        // calls into it.
        this.signer = new SharedKeySigner(config);
        this.InitializeState();
    }
    /***********************************************
    * Public methods.
    ***********************************************/
    private void InitializeState() {
        // Shared by the constructor and Reset, so both leave the same defaults: HTTPS on, the
        // default endpoint suffix, no page limit, and every buffer and list empty.
        this.createShareQuota = 0;
        this.deleteShareSnapshots = false;
        this.FragmentSize = DefaultFragmentSize;
        this.maxResults = -1;
        this.sendMetadata = false;
        this.sendMetadataOnCopy = false;
        this.useHttps = true;
        this.accessKey.Clear();
        this.accountName.Clear();
        this.signer._psc();
        this.copyId.Clear();
        this.copyProgress.Clear();
        this.copyStatus.Clear();
        this.copyStatusDesc.Clear();
        // Empty is not allowed for the endpoint; BuildUrl appends it directly after the account
        // name and ".file".
        this.endpoint.Set(DefaultEndpoint);
        this.metadata.Clear();
        this.prefix.Clear();
        this.queryParameters.Clear();
        this.ranges.Clear();
        this.resources.Clear();
        this.content.Clear();
        this.marker.Clear();
        this.shareName.Clear();
        this.sasToken.Clear();
        this.shares.Clear();
        this.shareListMarker.Clear();
        this.uploadUrl.Clear();
        this.extraHeaders.Clear();
    }
    public String GetAccessKey() {
        return this.accessKey.ToText();
    }
    public void SetAccessKey(String value) {
        this.accessKey.Set(value);
    }
    public String GetAccountName() {
        return this.accountName.ToText();
    }
    public void SetAccountName(String value) {
        this.accountName.Set(value);
    }
    public String GetEndpoint() {
        return this.endpoint.ToText();
    }
    /// <summary>
    /// Stores the value and applies _lhc. An empty result falls back to the default suffix. When
    /// the "/" check matches, the value is cut to one byte shorter, so BuildUrl does not produce a
    /// doubled slash before the share.
    /// </summary>
    public void SetEndpoint(String value) {
        this.endpoint.Set(value);
        this.endpoint._lhc();
        if (this.endpoint.ByteLength() == 0) {
            this.endpoint.Set("" + ".core.windows.net");
        } else if (this.endpoint._ElA("" + "/")) {
            this.endpoint._x0(0, this.endpoint.ByteLength() - 1);
        }
    }
    private int GetMaxResults() {
        return this.maxResults;
    }
    private void SetMaxResults(int value) {
        // Accepts exactly -1 or 1 through 5000; for example 0 or 5001 throw error 202, while 5000
        // is stored.
        if (((value != -1) && (value < 1)) || (value > 5000)) {
            throw new EngineException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
        }
        this.maxResults = value;
    }
    /// <summary>
    /// Returns the live list, so changes by the caller affect the next request that sends metadata.
    /// </summary>
    public ObjectList GetMetadata() {
        return this.metadata;
    }
    /// <summary>
    /// Despite the name, this text is what BuildRequestHeaders parses as "Name: value" header
    /// lines.
    /// </summary>
    public String GetFilePath() {
        return this.extraHeaders.ToText();
    }
    public void SetFilePath(String value) {
        this.extraHeaders.Set(value);
    }
    public String GetPrefix() {
        return this.prefix.ToText();
    }
    public void SetPrefix(String value) {
        this.prefix.Set(value);
    }
    public ObjectList GetQueryParameters() {
        return this.queryParameters;
    }
    /// <summary>
    /// Shares RangeBuffer with GetFile, which only adds its own resume Range header while this
    /// buffer is empty.
    /// </summary>
    public String GetDirectoryName() {
        return this.RangeBuffer.ToText();
    }
    public void SetDirectoryName(String value) {
        this.RangeBuffer.Set(value);
    }
    public ObjectList GetPageRanges() {
        return this.ranges;
    }
    public byte[] GetContent() {
        return this.content.ToArray();
    }
    /// <summary>
    /// Content is the in-memory payload: uploads measure and send it, and GetFile hands it to
    /// CompleteTransfer.
    /// </summary>
    public void SetContent(byte[] value) {
        this.content.Set(value);
    }
    public String GetMarker() {
        return this.marker.ToText();
    }
    /// <summary>
    /// Setting a token here makes the next ListFilesAndDirectories continue from it rather than
    /// from the first page.
    /// </summary>
    public void SetMarker(String value) {
        this.marker.Set(value);
    }
    public ObjectList GetResourceList() {
        return this.resources;
    }
    public String GetShareName() {
        return this.shareName.ToText();
    }
    /// <summary>
    /// All '/' characters are removed, then _vlA is applied, so "a/b" is stored as "ab" before
    /// _vlA.
    /// </summary>
    public void SetShareName(String value) {
        this.shareName.Set(value);
        this.shareName.Replace("/", "");
        this.shareName._vlA();
    }
    public String GetSasToken() {
        return this.sasToken.ToText();
    }
    public void SetSasToken(String value) {
        this.sasToken.Set(value);
    }
    public String GetShareListMarker() {
        return this.shareListMarker.ToText();
    }
    public void SetShareListMarkerValue(String value) {
        this.shareListMarker.Set(value);
    }
    public ObjectList GetShareList() {
        return this.shares;
    }
    public bool GetUseHttps() {
        return this.useHttps;
    }
    public void SetUseHttps(bool value) {
        this.useHttps = value;
    }

    /// <summary>
    /// The base resets first, then this class's own defaults are restored on top.
    /// </summary>
    public override void Reset() {
        base.Reset();
        this.InitializeState();
    }
    /// <summary>
    /// Handles named settings. A query returns the current value as text; a set reads the value
    /// from the reader and returns "". Names not handled here go to the base class.
    /// </summary>
    protected internal override String ReadConfiguration(ArgumentReader reader) {
        // The first five names are read-only. A non-query use of them falls through the else-if
        // chain to the base class.
        if (reader.IsName("APIVersion") && reader.IsQuery()) {
            return "" + "2018-03-28";
        }
        if (reader.IsName("CopyId") && reader.IsQuery()) {
            return this.copyId.ToText();
        }
        if (reader.IsName("CopyProgress") && reader.IsQuery()) {
            return this.copyProgress.ToText();
        }
        if (reader.IsName("CopyStatus") && reader.IsQuery()) {
            return this.copyStatus.ToText();
        }
        if (reader.IsName("CopyStatusDesc") && reader.IsQuery()) {
            return this.copyStatusDesc.ToText();
        }
        // From here on, each branch either answers a query with an early return or stores the
        // value and reaches the final return "".
        if (reader.IsName("CreateShareQuota")) {
            if (reader.IsQuery()) {
                return "" + (this.createShareQuota);
            }
            this.createShareQuota = reader.GetInt();
        } else if (reader.IsName("DeleteShareSnapshots")) {
            if (reader.IsQuery()) {
                if (!this.deleteShareSnapshots) {
                    return "False";
                }
                return "True";
            }
            this.deleteShareSnapshots = reader.GetBool();
        } else if (reader.IsName("Endpoint")) {
            if (reader.IsQuery()) {
                return this.GetEndpoint();
            }
            this.SetEndpoint(reader.GetString());
        } else if (reader.IsName("FragmentSize") && !reader.IsQuery()) {
            return "";
        } else if (reader.IsName("LastStringToSign") && reader.IsQuery()) {
            return this.signer._8Ab();
        } else if (reader.IsName("MaxResults")) {
            if (reader.IsQuery()) {
                return "" + (this.GetMaxResults());
            }
            this.SetMaxResults(reader.GetInt());
        } else if (reader.IsName("SendMetadata")) {
            if (reader.IsQuery()) {
                if (!this.sendMetadata) {
                    return "False";
                }
                return "True";
            }
            this.sendMetadata = reader.GetBool();
        } else if (reader.IsName("SendMetadataOnCopy")) {
            if (reader.IsQuery()) {
                if (!this.sendMetadataOnCopy) {
                    return "False";
                }
                return "True";
            }
            this.sendMetadataOnCopy = reader.GetBool();
        } else if (reader.IsName("SharedAccessSignature")) {
            if (reader.IsQuery()) {
                return this.sasToken.ToText();
            }
            this.sasToken.Set(reader.GetString());
        } else {
            // Every name not matched above, including non-query forms of the read-only names, is
            // left to the base class.
            return base.ReadConfiguration(reader);
        }
        return "";
    }
    /// <summary>
    /// Requires a share, a destination path and a copy id. It sends the copy id as a query value
    /// together with an abort copy-action header.
    /// </summary>
    public void AbortCopyFile(String destFilePath, string copyIdValue) {
        this.RequireShare();
        this.ValidateRequired(destFilePath, "DestFilePath must be specified when calling this method.", true);
        this.RequireNonEmpty(copyIdValue, "CopyId must be specified when calling this method.");
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), destFilePath, url);
        // CompParameter "copy" plus "copyid" select the copy operation on the destination file's
        // URL.
        this.SetOptionalHeader(CompParameter, "copy");
        this.SetOptionalHeader("copyid", copyIdValue);
        this.SetRequestHeader("" + "x-ms-copy-action", "" + "abort");
        this.SendMethodRequest(url.ToText(), 5, "");
    }
    /// <summary>
    /// Only queues a name/value pair; nothing is sent until a later call reads the metadata list.
    /// </summary>
    public void AddMetadata(String name, string value) {
        NativeMetadata entry = new NativeMetadata();
        entry._X3b(name);
        entry._VXc(value);
        this.metadata.Add(entry);
    }
    public void AddQueryParameter(String name, string value) {
        this.AddHeaderValue(this.queryParameters, name, value, false);
    }
    /// <summary>
    /// All three checks use error 202. first == last is allowed and clears a single byte; first 5,
    /// last 4 is rejected.
    /// </summary>
    public void ClearRange(String destFilePath, long first, long last){
        this.RequireShare();
        this.ValidateRequired(destFilePath, "DestFilePath must be specified when calling this method.", true);
        if (first < 0) {
            throw new EngineException(202, "First must be greater than or equal to 0.");
        }
        if (last < 0) {
            throw new EngineException(202, "Last must be greater than or equal to 0.");
        }
        if (last < first) {
            throw new EngineException(202, "Last must be greater than or equal to First.");
        }
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), destFilePath, url);
        this.SetOptionalHeader(CompParameter, "range");
        this.SetRequestHeader("" + "x-ms-write", "" + "clear");
        // Both bounds are inclusive; for example first 0 and last 511 produce "bytes=0-511",
        // clearing 512 bytes.
        this.ScratchBuffer._sN("bytes=%lld-%lld", first, last);
        this.SetRequestHeader(XMsRangeHeader, this.ScratchBuffer.ToText());
        this.SendMethodRequest(url.ToText(), 5, "");
    }
    /// <summary>
    /// The destination share is destShare when its _44A check is positive, otherwise the current
    /// share. The source is always taken from the current share.
    /// </summary>
    public string CopyFile(String fromFilePath, String toFilePath, string destShare) {
        this.RequireShare();
        this.ValidateRequired(fromFilePath, "FromFilePath must be specified when calling this method.", true);
        this.ValidateRequired(toFilePath, "ToFilePath must be specified when calling this method.", true);
        TextBuffer targetShare = new TextBuffer();
        targetShare.Set(this._44A(destShare) > 0 ? destShare : this.shareName.ToText());
        targetShare._vlA();
        TextBuffer url = new TextBuffer();
        this.BuildUrl(targetShare.ToText(), toFilePath, url);
        // The source URL goes through BuildUrl, so it carries the same scheme, endpoint and any
        // SAS token as the destination.
        this.BuildUrl(this.shareName.ToText(), fromFilePath, this.ScratchBuffer);
        this.SetRequestHeader("" + "x-ms-copy-source", this.ScratchBuffer.ToText());
        // Metadata is only sent with a copy when SendMetadataOnCopy is on; otherwise the metadata
        // list is left unused.
        if (this.sendMetadataOnCopy) {
            this.AddMetadataHeaders();
        }
        this.SendMethodRequest(url.ToText(), 5, "");
        this.ReadCopyHeaders();
        // Only a "pending" status (compared without case) returns the copy id, which is what
        // AbortCopyFile needs; any other status returns "".
        if (!this.copyStatus.EqualsIgnoreCase("" + "pending")) {
            return "";
        }
        return this.copyId.ToText();
    }
    /// <summary>
    /// Creates an empty file of the given size. Its content is written later by WriteRange or the
    /// upload path.
    /// </summary>
    public String CreateFile(String newFilePath, long fileLength) {
        this.RequireShare();
        this.ValidateRequired(newFilePath, "NewFilePath must be specified when calling this method.", true);
        if (fileLength < 0) {
            throw new EngineException(202, "FileLength must be greater than or equal to 0.");
        }
        // The normalized path ends up in ScratchBuffer. The URL is built from it and it is also
        // returned, so callers see the path that was actually used.
        this.NormalizePath(newFilePath, this.ScratchBuffer);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), this.ScratchBuffer.ToText(), url);
        this.SetRequestHeader("" + "x-ms-type", FileParameter);
        // A length of 0 is valid and creates an empty file; negative lengths were rejected above.
        this.SetRequestHeaderLong("" + "x-ms-content-length", fileLength);
        if (this.sendMetadata) {
            this.AddMetadataHeaders();
        }
        this.SendMethodRequest(url.ToText(), 5, "");
        return this.ScratchBuffer.ToText();
    }
    /// <summary>
    /// Works like CreateFile but with the directory restype and no type or length headers; it
    /// returns the normalized path.
    /// </summary>
    public String CreateDirectory(String newFolderPath) {
        this.RequireShare();
        this.ValidateRequired(newFolderPath, "NewFolderPath must be specified when calling this method.", true);
        this.NormalizePath(newFolderPath, this.ScratchBuffer);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), this.ScratchBuffer.ToText(), url);
        this.SetOptionalHeader(ResTypeParameter, DirectoryResType);
        if (this.sendMetadata) {
            this.AddMetadataHeaders();
        }
        this.SendMethodRequest(url.ToText(), 5, "");
        return this.ScratchBuffer.ToText();
    }
    public void CreateShare(){
        this.RequireShare();
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), "", url);
        this.SetOptionalHeader(ResTypeParameter, ShareResType);
        // A quota header is added only for a positive CreateShareQuota.
        if (this.createShareQuota > 0) {
            this.SetRequestHeaderInt("" + "x-ms-share-quota", this.createShareQuota);
        }
        if (this.sendMetadata) {
            this.AddMetadataHeaders();
        }
        this.SendMethodRequest(url.ToText(), 5, "");
    }
    /// <summary>
    /// Uses method code 6, the same as DeleteDirectory and DeleteShare; unlike DeleteDirectory it
    /// adds no restype.
    /// </summary>
    public void DeleteFile(String filePath) {
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), filePath, url);
        this.SendMethodRequest(url.ToText(), 6, "");
    }
    public void DeleteDirectory(String filePath) {
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), filePath, url);
        this.SetOptionalHeader(ResTypeParameter, DirectoryResType);
        this.SendMethodRequest(url.ToText(), 6, "");
    }
    public void DeleteShare() {
        this.RequireShare();
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), "", url);
        this.SetOptionalHeader(ResTypeParameter, ShareResType);
        // With DeleteShareSnapshots on, "include" asks the service to remove the share's snapshots
        // along with it.
        if (this.deleteShareSnapshots) {
            this.SetRequestHeader("" + "x-ms-delete-snapshots", "" + "include");
        }
        this.SendMethodRequest(url.ToText(), 6, "");
    }
    /// <summary>
    /// Downloads a file. The body goes to the transfer machinery started by StartTransfer, and
    /// CompleteTransfer then finishes into the content buffer.
    /// </summary>
    public void GetFile(String filePath){
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), filePath, url);
        try {
            // ResumeOrRestart decides StartByte before the Range header is built, so the order of
            // these two steps matters.
            this.ResumeOrRestart(true);
            // A resume header is added only when no value is held in RangeBuffer and StartByte is
            // positive. For example, StartByte 1000 sends "bytes=1000-", which asks for everything
            // from byte 1000 on.
            if (((this.RangeBuffer.ByteLength() == 0) && (this.StartByte > 0))) {
                TextBuffer range = new TextBuffer();
                range.Set("" + "bytes=");
                range._BnA(this.StartByte);
                range._HGC('-');
                this.SetRequestHeader(XMsRangeHeader, range.ToText());
            }
            this.StartTransfer(true);
            this.SendRequestWithData(url.ToText(), 1, "", false);
        } finally {
            // Transfer state is reset whether or not the request failed.
            this.ResetTransfer();
        }
        // Runs only when the request succeeded, because any exception leaves the method before
        // this line.
        this.CompleteTransfer(this.content, true);
    }
    /// <summary>
    /// Resource type 0 makes FetchProperties treat the path as a file and also read copy status.
    /// </summary>
    public void GetFileProperties(String filePath){
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        this.FetchProperties(filePath, 0);
    }
    /// <summary>
    /// Resource type 1 adds the directory restype and skips copy headers.
    /// </summary>
    public void GetDirectoryProperties(String filePath){
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        this.FetchProperties(filePath, 1);
    }
    /// <summary>
    /// Builds a service SAS URL. The sv, sp, st, se and sr fields are placed in OptionalHeaders,
    /// signed with the account key, and the result is added as "sig". The full URL ends up in
    /// ScratchBuffer, which is also what is returned.
    /// </summary>
    public String GetSharedAccessSignature(String path, String permissions, string startTime, string expiryTime){
        this.RequireShare();
        this.RequireNonEmpty(this.accountName.ToText(), "The Account property must be set before calling this method.");
        this.RequireNonEmpty(this.accessKey.ToText(), "The AccessKey property must be set before calling this method.");
        // As the error messages state, permissions and expiry time may be omitted only when an
        // "si" query parameter is present and its value passes the _44A check.
        int index = this.IndexOfHeader(this.queryParameters, "" + "si");
        if ((index < 0) || (this._44A(((StringPair) this.queryParameters._IjB(index)).GetSecond()) == 0)) {
            this.RequireNonEmpty(permissions, "Permissions must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
            this.RequireNonEmpty(expiryTime, "ExpiryTime must be specified when calling this method unless a non-empty \"si\" query parameter is present.");
        }
        TextBuffer resourcePath = new TextBuffer();
        this.NormalizePath(path, resourcePath);
        // A path that normalizes to "/" means the share itself, so it is treated as empty and
        // signed as a share resource.
        if (resourcePath.EqualsIgnoreCase("" + "/")) {
            resourcePath.Clear();
        }
        // ScratchBuffer first receives the signature from the signer, then is overwritten with the
        // final URL.
        this.ScratchBuffer.Clear();
        try {
            TextBuffer url = new TextBuffer();
            this.SetOptionalHeader("" + "sv", "" + "2018-03-28");
            this.SetHeaderIfNotEmpty("" + "sp", permissions);
            this.SetHeaderIfNotEmpty("" + "st", startTime);
            this.SetHeaderIfNotEmpty("" + "se", expiryTime);
            // "f" signs one file when a path is present; "s" signs the whole share when it is not.
            this.SetOptionalHeader("" + "sr", resourcePath.ByteLength() > 0 ? "f" : "s");
            // The string to sign uses the share plus path (for example "docs" plus "/a.txt" gives
            // "docs/a.txt"), not the full URL built later.
            url.Set(this.shareName.ToText());
            if (resourcePath.ByteLength() > 0) {
                url.Append(resourcePath.ToText());
            }
            // Passing true keeps the sv/sp/st/se/sr values just set even if a query parameter uses
            // the same name.
            this.ApplyQueryParameters(true);
            this.signer._MYc(this.accountName.ToText(), this.accessKey.ToText());
            this.signer._wnA(FileParameter, url.ToText(), this.OptionalHeaders, this.ScratchBuffer);
            this.SetOptionalHeader("" + "sig", this.ScratchBuffer.ToText());
            // The url buffer is reused: its share-plus-path text is replaced by the full request
            // URL.
            this.BuildUrl(this.shareName.ToText(), resourcePath.ToText(), url);
            // Adds every OptionalHeaders entry, now including "sig", as the URL's query.
            this.BuildSignedUrl(url.ToText(), this.ScratchBuffer);
        } finally {
            // Clears the per-request state so the SAS fields are not sent with the next real
            // request.
            this.ClearSession();
        }
        return this.ScratchBuffer.ToText();
    }
    /// <summary>
    /// Fetches the range list of a file and rebuilds the ranges list from the /Ranges XML, one
    /// entry per child with its Start and End.
    /// </summary>
    public void GetFileRanges(String filePath){
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), filePath, url);
        this.SetOptionalHeader(CompParameter, "" + "rangelist");
        this.SendMethodRequest(url.ToText(), 1, "");
        this.SetXPath("" + "/Ranges");
        // Cleared only after the request returned, so a failed call leaves the previous ranges in
        // place.
        this.ranges.Clear();
        int count = this.GetChildCount();
        if (count > 0) {
            // XPath children are numbered from 1, so the loop runs 1..count inclusive.
            for (int i = 1; i <= count; i++) {
                NativeRange range = new NativeRange();
                this.SelectIndexedPath("" + "/Ranges", i, "" + "/Start");
                range._K4A(this.ToLong());
                this.SelectIndexedPath("" + "/Ranges", i, "" + "/End");
                range._vGC(this.ToLong());
                this.ranges.Add(range);
            }
        }
    }
    /// <summary>
    /// Makes two requests on the same URL: the first reads ETag, Last-Modified, quota and metadata
    /// from headers, and the second (comp=stats) reads usage from XML. The share list is then
    /// replaced with this single share.
    /// </summary>
    public void GetShareProperties() {
        this.RequireShare();
        NativeFileShare share = new NativeFileShare();
        try {
            // Keeps TransmitData from clearing the log buffers between the two requests, so logs
            // from both stay together.
            this.DebugLogging = true;
            this.ClearLogBuffers();
            TextBuffer url = new TextBuffer();
            this.BuildUrl(this.shareName.ToText(), "", url);
            this.SetOptionalHeader(ResTypeParameter, ShareResType);
            this.SendMethodRequest(url.ToText(), 3, "");
            this.ParseShareHeaders(this.shareName.ToText(), share);
            this.ReadMetadataHeaders();
            // The restype is set again because each request clears the per-request values after it
            // is sent.
            this.SetOptionalHeader(ResTypeParameter, ShareResType);
            this.SetOptionalHeader(CompParameter, "" + "stats");
            this.SendMethodRequest(url.ToText(), 1, "");
            this.SetXPath("" + "/ShareStats/ShareUsage");
            share._BuB(this.ToInt());
            this.shares.Clear();
            this.shares.Add(share);
        } finally {
            this.DebugLogging = false;
        }
        // The event fires only after both requests succeeded, since a failure leaves the method
        // earlier.
        this.FireShareList(share._GgB(), share._qSc(), share._mnB(), share._Ql());
    }
    /// <summary>
    /// Lists one page of a directory. Marker, prefix and maxResults go into the query, the Entries
    /// are parsed into resources, and the next page token is stored in marker.
    /// </summary>
    public void ListFilesAndDirectories(String path) {
        this.RequireShare();
        TextBuffer directory = new TextBuffer();
        TextBuffer url = new TextBuffer();
        // The normalized directory is reused by ParseResourceList to build each entry's full path.
        this.NormalizePath(path, directory);
        this.BuildUrl(this.shareName.ToText(), directory.ToText(), url);
        this.SetOptionalHeader(ResTypeParameter, DirectoryResType);
        this.SetOptionalHeader(CompParameter, "" + "list");
        this.SetHeaderIfNotEmpty(MarkerParameter, this.marker.ToText());
        this.SetHeaderIfNotEmpty(PrefixParameter, this.prefix.ToText());
        if (this.maxResults > 0) {
            this.SetOptionalHeaderInt(MaxResultsParameter, this.maxResults);
        }
        this.SendMethodRequest(url.ToText(), 1, "");
        // The list is kept only when AccumulatePages is on and a marker was sent (a follow-up
        // page); a first page or non-accumulating mode starts a new list.
        if (!this.AccumulatePages || (this.marker.ByteLength() == 0)) {
            this.resources.Clear();
        }
        this.ParseResourceList(this.shareName.ToText(), directory.ToText());
        // An empty marker after this call means the listing is complete, so callers can loop until
        // GetMarker returns "".
        if (!this.TryReadText("" + "/EnumerationResults/NextMarker", this.marker)) {
            this.marker.Clear();
        }
    }
    /// <summary>
    /// Lists shares at the account root. It needs no share name and pages with shareListMarker in
    /// the same way ListFilesAndDirectories pages with marker.
    /// </summary>
    public void ListShares() {
        TextBuffer url = new TextBuffer();
        // Empty share and path give just the account root URL with any SAS token.
        this.BuildUrl("" + "", "" + "", url);
        this.SetOptionalHeader(CompParameter, "" + "list");
        this.SetHeaderIfNotEmpty(MarkerParameter, this.shareListMarker.ToText());
        this.SetHeaderIfNotEmpty(PrefixParameter, this.prefix.ToText());
        if (this.maxResults > 0) {
            this.SetOptionalHeaderInt(MaxResultsParameter, this.maxResults);
        }
        this.SendMethodRequest(url.ToText(), 1, "");
        if (!this.AccumulatePages || (this.shareListMarker.ByteLength() == 0)) {
            this.shares.Clear();
        }
        this.ParseShareList();
        if (!this.TryReadText("" + "/EnumerationResults/NextMarker", this.shareListMarker)) {
            this.shareListMarker.Clear();
        }
    }
    /// <summary>
    /// Writes the whole content buffer to the file starting at writeOffset. Passing null data makes
    /// PutRange measure and send the content buffer itself.
    /// </summary>
    public void WriteRange(String filePath, long writeOffset){
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        if (writeOffset < 0) {
            throw new EngineException(202, "WriteOffset must be greater than or equal to 0.");
        }
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), filePath, url);
        this.PutRange(url.ToText(), writeOffset, (ByteBuffer) null);
    }
    /// <summary>
    /// Sends comp=properties with a new x-ms-content-length, which sets the file's size without
    /// sending data.
    /// </summary>
    public void ResizeFile(String filePath, long newSize) {
        this.RequireShare();
        this.ValidateRequired(filePath, "FilePath must be specified when calling this method.", true);
        if (newSize < 0) {
            throw new EngineException(202, "NewSize must be greater than or equal to 0.");
        }
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), filePath, url);
        this.SetOptionalHeader(CompParameter, "" + "properties");
        this.SetRequestHeaderLong("" + "x-ms-content-length", newSize);
        this.SendMethodRequest(url.ToText(), 5, "");
    }
    /// <summary>
    /// Quotas below 1 are rejected; CreateShare, by contrast, treats 0 as "no quota header".
    /// </summary>
    public void SetShareQuota(int quota){
        this.RequireShare();
        if (quota < 1) {
            throw new EngineException(202, "Quota must be greater than or equal to 1.");
        }
        TextBuffer url = new TextBuffer();
        this.BuildUrl(this.shareName.ToText(), "", url);
        this.SetOptionalHeader(ResTypeParameter, ShareResType);
        this.SetOptionalHeader(CompParameter, "" + "properties");
        this.SetRequestHeaderInt("" + "x-ms-share-quota", quota);
        this.SendMethodRequest(url.ToText(), 5, "");
    }
    /// <summary>
    /// Sends the current metadata list to a file (0), directory (1) or share (2). Types 0 and 1
    /// need a path, while type 2 uses the share URL and ignores the path.
    /// </summary>
    public void SetMetadata(String path, int resourceType){
        this.RequireShare();
        if ((resourceType < 0) || (resourceType > 2)) {
            throw new EngineException(202, "ResourceType must be 0, 1, or 2.");
        }
        // For example, resourceType 1 with an empty path throws with the message "... a
        // ResourceType of 1."
        if (resourceType < 2) {
            if (path == null || this._44A(path) == 0) {
                TextBuffer message = new TextBuffer();
                message._sN("Path must be specified when calling this method with a " + "ResourceType" + " of %d.", resourceType);
                throw new EngineException(ErrorMissingValue, message.ToText());
            }
        }
        TextBuffer url = new TextBuffer();
        // For a share the path argument is ignored and the URL stops at the share name.
        this.BuildUrl(this.shareName.ToText(), resourceType < 2 ? path : "", url);
        // The whole metadata list is sent regardless of the SendMetadata setting.
        this.AddMetadataHeaders();
        this.SetOptionalHeader(CompParameter, "" + "metadata");
        if (resourceType == 1) {
            this.SetOptionalHeader(ResTypeParameter, DirectoryResType);
        } else if (resourceType == 2) {
            this.SetOptionalHeader(ResTypeParameter, ShareResType);
        }
        this.SendMethodRequest(url.ToText(), 5, "");
    }
    /// <summary>
    /// Normalizes the target path and uploads the current content or upload stream there.
    /// </summary>
    public string ResolvePath(String newFilePath){
        this.RequireShare();
        this.ValidateRequired(newFilePath, "NewFilePath must be specified when calling this method.", true);
        TextBuffer path = new TextBuffer();
        this.NormalizePath(newFilePath, path);
        this.UploadFile(path.ToText());
        // UploadFile overwrites ScratchBuffer via CreateFile and BuildUrl, so the path is copied
        // back into it with _wS before it is returned.
        this.ScratchBuffer._wS(path);
        return this.ScratchBuffer.ToText();
    }

    /////////////////////////////////////////////////////////////////////////////
    // Azure Files Utility Methods

    private void AddMetadataHeaders() {
        // Sends each metadata pair as a request header. Names are prefixed with "x-ms-meta-"
        // unless they already start with it, so "owner" becomes "x-ms-meta-owner" and
        // "x-ms-meta-owner" is left as it is.
        NativeMetadata entry;
        TextBuffer name = new TextBuffer();
        for (int i = 0; i < this.metadata._SiA(); i++) {
            entry = (NativeMetadata) this.metadata._IjB(i);
            name.Set(entry._iOb());
            if (!name.StartsWith("" + "x-ms-meta-")) {
                name.Set("" + "x-ms-meta-");
                name.Append(entry._iOb());
            }
            this.SetRequestHeader(name.ToText(), entry._beB());
        }
    }

    private void BuildUrl(String share, String path, TextBuffer url) {
        url.Set(this.useHttps ? "" + "https://" : "" + "http://");
        url.Append(this.accountName.ToText());
        url.Append("" + ".file");
        url.Append(this.endpoint.ToText());
        url._HGC('/');
        // With no share (ListShares) the path is ignored and the URL ends at the root slash.
        if (this._44A(share) > 0) {
            url.Append(share);
            if (this._44A(path) > 0) {
                // A '/' goes between share and path only when the _gXb check on path is nonzero.
                if (this._gXb("" + "/", path, 1) != 0) {
                    url._HGC('/');
                }
                // The path is added by the signer's static _fTb helper rather than appended
                // directly.
                SharedKeySigner._fTb(path, url);
                if (url._ElA("" + "/")) {
                    url._x0(0, url.ByteLength() - 1);
                }
            }
        }
        // Applies to every URL this method builds, including copy sources and the SAS result.
        this.AppendSasToken(url);
    }
    /// <summary>
    /// Produces the path with the same leading-slash rule as BuildUrl. It drops one final byte when
    /// the "/" check matches and the text is longer than one byte, so a lone "/" survives as the
    /// share root.
    /// </summary>
    private void NormalizePath(String path, TextBuffer result) {
        result.Clear();
        if (this._gXb("" + "/", path, 1) != 0) {
            result._HGC('/');
        }
        result.Append(path);
        if (result.ByteLength() > 1 && result._ElA("" + "/")) {
            result._x0(0, result.ByteLength() - 1);
        }
    }
    /// <summary>
    /// Shared by GetFileProperties (0) and GetDirectoryProperties (1). It sends method code 3,
    /// builds one resource from the response headers, replaces the resources list with it and
    /// raises one ResourceList event.
    /// </summary>
    private void FetchProperties(String path, int resourceType) {
        TextBuffer url = new TextBuffer();
        this.NormalizePath(path, this.ScratchBuffer);
        this.BuildUrl(this.shareName.ToText(), this.ScratchBuffer.ToText(), url);
        if (resourceType == 1) {
            this.SetOptionalHeader(ResTypeParameter, DirectoryResType);
        }
        NativeFileResource resource = new NativeFileResource();
        this.SendMethodRequest(url.ToText(), 3, "");
        // ScratchBuffer still holds the normalized path here, and it becomes the resource's full
        // path.
        this.ParseResourceHeaders(this.shareName.ToText(), this.ScratchBuffer.ToText(), resourceType, resource);
        this.ReadMetadataHeaders();
        // Only file responses are read for copy status; directories leave the copy fields as they
        // were.
        if (resourceType == 0) {
            this.ReadCopyHeaders();
        }
        this.resources.Clear();
        this.resources.Add(resource);
        this.FireResourceList(resource._Bob(), resource._8Jc(), resource._7WA(), resource._BHc(), resource._59c(), resource._1fb(), resource._xnb());
    }
    /// <summary>
    /// Missing headers are stored as whatever FindHeaderValue returns for them, so values from an
    /// earlier copy are overwritten, not kept.
    /// </summary>
    private void ReadCopyHeaders() {
        this.copyId.Set(this.FindHeaderValue("" + "x-ms-copy-id"));
        this.copyProgress.Set(this.FindHeaderValue("" + "x-ms-copy-progress"));
        this.copyStatus.Set(this.FindHeaderValue("" + "x-ms-copy-status"));
        this.copyStatusDesc.Set(this.FindHeaderValue("" + "x-ms-copy-status-description"));
    }
    /// <summary>
    /// Rebuilds the metadata list from every response header whose name starts with "x-ms-meta-".
    /// Ten bytes, the length of that prefix, are passed to _7fb before the name is stored.
    /// </summary>
    private void ReadMetadataHeaders() {
        this.metadata.Clear();
        TextBuffer name = new TextBuffer();
        ObjectList headers = this.GetParsedHeaders();
        for (int i = 0; i < headers._SiA(); i++) {
            NamedHeader header = (NamedHeader) headers._IjB(i);
            name.Set(header._Qub());
            if (name.StartsWith("" + "x-ms-meta-")) {
                name._7fb(10);
                this.AddMetadata(name.ToText(), header._F9A());
            }
        }
    }
    /// <summary>
    /// Fills a resource only from response headers. A missing or empty Content-Length gives size 0
    /// rather than a parse error.
    /// </summary>
    private void ParseResourceHeaders(String share, String path, int resourceType, NativeFileResource resource) {
        TextBuffer value = new TextBuffer();
        resource._lFB(this.FindHeaderValue(ContentMd5Header));
        resource._ZSb(this.FindHeaderValue("" + "Content-Type"));
        resource._Veb(this.FindHeaderValue(ETagHeader));
        resource._Mxb(this.FindHeaderValue(LastModifiedHeader));
        value.Set(path);
        // The short name is what remains after the position from _BFA('/') plus one, while the
        // full path is stored separately.
        value._7fb(value._BFA('/') + 1);
        resource._buB(value.ToText());
        resource._k6c(path);
        resource._UB(share);
        value.Set(this.FindHeaderValue(ContentLengthHeader));
        resource._uhB(value.ByteLength() > 0 ? value._hEc() : 0);
        resource._quA(resourceType);
    }
    /// <summary>
    /// Walks /EnumerationResults/Entries from index 1. Each child becomes a resource, added to the
    /// list and reported through an event as it is parsed.
    /// </summary>
    private void ParseResourceList(String share, String directory) {
        this.SetXPath("" + "/EnumerationResults/Entries");
        int count = this.GetChildCount();
        int resourceType;
        TextBuffer path = new TextBuffer();
        for (int i = 1; i <= count; i++) {
            this.SelectIndex("" + "/EnumerationResults/Entries", i);
            // Element name "File" gives type 0; any other element is treated as a directory (1).
            resourceType = (this._fEA("" + "File", this.GetElementName()) == 0) ? 0 : 1;
            // Full path is the listed directory, a '/' unless the "/" check on it matches, and the
            // entry name; for example "/docs" and "a.txt" give "/docs/a.txt".
            path.Set(directory);
            if (!path._ElA("" + "/")) {
                path._HGC('/');
            }
            this.SelectIndexedPath("" + "/EnumerationResults/Entries", i, "" + "/Name");
            path.Append(this.GetText());
            NativeFileResource resource = new NativeFileResource();
            resource._buB(this.GetText());
            resource._k6c(path.ToText());
            resource._UB(share);
            resource._quA(resourceType);
            // Only files carry a size here; directories keep the resource's default size.
            if (resourceType == 0) {
                this.SelectIndexedPath("" + "/EnumerationResults/Entries", i, "" + "/Properties/Content-Length");
                resource._uhB(this.ToLong());
            }
            this.resources.Add(resource);
            this.FireResourceList(resource._Bob(), resource._8Jc(), resource._7WA(), resource._BHc(), resource._59c(), resource._1fb(), resource._xnb());
        }
    }
    /// <summary>
    /// Reads ETag, Last-Modified and quota from a share properties response; the usage value is set
    /// separately by GetShareProperties.
    /// </summary>
    private void ParseShareHeaders(String name, NativeFileShare share) {
        TextBuffer quota = new TextBuffer();
        share._v0c(this.FindHeaderValue(ETagHeader));
        share._juB(this.FindHeaderValue(LastModifiedHeader));
        share._Nnc(name);
        quota.Set(this.FindHeaderValue("" + "x-ms-share-quota"));
        share._VtB(quota._XtB());
    }
    /// <summary>
    /// Same pattern as ParseResourceList but over /EnumerationResults/Shares. Each share's ETag,
    /// Last-Modified, name and quota come from XML, and an event fires per share.
    /// </summary>
    private void ParseShareList() {
        this.SetXPath("" + "/EnumerationResults/Shares");
        for (int count = this.GetChildCount(), i = 1; i <= count; i++) {
            NativeFileShare share = new NativeFileShare();
            this.SelectIndexedPath("" + "/EnumerationResults/Shares", i, "" + "/Properties/Etag");
            share._v0c(this.GetText());
            this.SelectIndexedPath("" + "/EnumerationResults/Shares", i, "" + "/Properties/Last-Modified");
            share._juB(this.GetText());
            this.SelectIndexedPath("" + "/EnumerationResults/Shares", i, "" + "/Name");
            share._Nnc(this.GetText());
            this.SelectIndexedPath("" + "/EnumerationResults/Shares", i, "" + "/Properties/Quota");
            share._VtB(this.ToInt());
            this.shares.Add(share);
            this.FireShareList(share._GgB(), share._qSc(), share._mnB(), share._Ql());
        }
    }
    /// <summary>
    /// Sends one update range. The data is either the chunk passed in, or, when data is null, the
    /// remaining content buffer. The Range header covers exactly those bytes from offset.
    /// </summary>
    private void PutRange(string url, long offset, ByteBuffer data){
        TextBuffer range = new TextBuffer();
        // A null data argument means the content buffer is sent, which is how WriteRange calls
        // this.
        long length = data != null ? data._kDC() : this.GetRemainingLength(this.content);
        // The end is inclusive: offset 100 with 4096 bytes gives "bytes=100-4195". Zero bytes give
        // "bytes=100-100", because the decrement is skipped.
        long last = length;
        if (last > 0) {
            last--;
        }
        last += offset;
        this.SetOptionalHeader(CompParameter, "" + "range");
        this.SetRequestHeader("" + "x-ms-write", "" + "update");
        range.Set("" + "bytes=");
        range._BnA(offset);
        range._HGC('-');
        range._BnA(last);
        this.SetRequestHeader(XMsRangeHeader, range.ToText());
        try {
            // Progress is started with the byte count and always reset in the finally block, even
            // when a send fails.
            this.BeginProgress(length);
            if (data != null) {
                this.TransmitData(url, 5, data.ToArray(), data._kDC(), false);
                return;
            }
            // When ResolveTarget("") is false, the body is not passed as an array. The signer
            // receives the length and the plain request path sends it.
            if (this.ResolveTarget("")) {
                this.TransmitData(url, 5, this.content.ToArray(), this.content._kDC(), false);
                return;
            }
            this.signer._YrA(length);
            this.SendMethodRequest(url, 5, "");
        } finally {
            this.ResetProgressState();
        }
    }
    /// <summary>
    /// Uploads the content buffer or UploadStream to path. When HasPendingData is true,
    /// ProcessCrypto first writes the data to a temporary file, and that file's size becomes the
    /// upload length.
    /// </summary>
    private void UploadFile(string path) {
        this.ValidateLocalFileReadable();
        TextBuffer tempPath = new TextBuffer();
        bool tempCreated = false;
        long length = this.GetRemainingLength(this.content);
        if ((length > 0) || (this.UploadStream != null)) {
            // The temp-file step only happens when there is something to upload: a positive
            // remaining length or a non-null stream.
            if (this.HasPendingData()) {
                this.ReadTempPath(tempPath);
                this.ProcessCrypto(tempPath.ToText(), true, this.content, this.UploadStream);
                tempCreated = true;
                length = this.GetFileLength(tempPath.ToText());
            }
        }
        try {
            this.DebugLogging = true;
            this.ClearLogBuffers();
            // A StartByte above zero means an upload is being resumed, so the existing file is not
            // recreated and truncated.
            if (this.StartByte == 0) {
                this.CreateFile(path, length);
            }
            // Must be set before TransferChunks, because OnChunk reads uploadUrl for every chunk.
            this.BuildUrl(this.shareName.ToText(), path, this.uploadUrl);
            this.TransferChunks(length, this.content, tempPath.ToText());
        } finally {
            this.DebugLogging = false;
            if (tempCreated) {
                // The temp file is removed only if this call created it, whether the transfer
                // succeeded or not.
                this.DeleteFileQuietly(tempPath.ToText());
            }
            this.ClearSession();
        }
    }
    /// <summary>
    /// Almost every operation calls this first; ListShares is the one public request method that
    /// does not.
    /// </summary>
    private void RequireShare() {
        if (this.shareName.ByteLength() == 0) {
            throw new EngineException(ErrorMissingValue, "Share must be set before calling this method.");
        }
    }

    /// <summary>
    /// Writes each chunk at the current StartByte and then advances it by the chunk length. For
    /// example, two 4194304-byte chunks from 0 land at 0 and 4194304, leaving StartByte at 8388608
    /// for a resume.
    /// </summary>
    protected internal override void OnChunk(ByteBuffer chunk, long offset) {
        this.PutRange(this.uploadUrl.ToText(), this.StartByte, chunk);
        this.StartByte += chunk._kDC();
    }
    /// <summary>
    /// Adds the SAS token to a URL. Anything up to and including a '?' in the token is dropped, and
    /// the token is joined with '?' or '&amp;' depending on whether the URL already has a query.
    /// For example, "?sv=x&amp;sig=y" becomes "sv=x&amp;sig=y".
    /// </summary>
    private void AppendSasToken(TextBuffer url) {
        if (this._44A(this.GetSasToken()) > 0) {
            TextBuffer token = new TextBuffer();
            token.Set(this.GetSasToken());
            int index = token._ntB('?');
            if (index > -1) {
                token._7fb(index + 1);
            }
            index = url._ntB('?');
            if (index == -1) {
                url.Append("" + "?");
            } else {
                url.Append("" + "&");
            }
            url.Append(token.ToText());
        }
    }
    /// <summary>
    /// Copies query parameters into OptionalHeaders. With skipExisting true, names already present
    /// are left alone; with false, every parameter is set again.
    /// </summary>
    private void ApplyQueryParameters(bool skipExisting) {
        for (int i = 0; i < this.queryParameters._SiA(); i++) {
            StringPair parameter = (StringPair) this.queryParameters._IjB(i);
            if (skipExisting && this.ContainsHeader(this.OptionalHeaders, parameter.GetFirst())) {
                continue;
            }
            this.SetOptionalHeader(parameter.GetFirst(), parameter.GetSecond());
        }
    }

    /// <summary>
    /// Rebuilds the URL so all query values come from OptionalHeaders. User query parameters are
    /// added first, then any query already on the URL (such as an appended SAS token) is split on
    /// '&amp;' and added. The URL is then cut at '?' and every OptionalHeaders pair is written back
    /// with '?' before the first and '&amp;' before the rest.
    /// </summary>
    private void BuildSignedUrl(String url, TextBuffer result) {
        result.Set(url);
        result.TrimStart();
        int index;
        for (int i = 0; i < this.queryParameters._SiA(); i++) {
            StringPair parameter = (StringPair) this.queryParameters._IjB(i);
            this.SetOptionalHeader(parameter.GetFirst(), parameter.GetSecond());
        }
        index = result._ntB('?');
        if (index > -1) {
            StringList pairs = new StringList();
            this.ExtractPathSegments(result._m8b(index + 1), "" + "&", pairs);
            result._x0(0, index);
            TextBuffer name = new TextBuffer();
            TextBuffer value = new TextBuffer();
            for (int i = 0; i < pairs._lBb(); i++) {
                name.Set(pairs._X6A(i));
                int separator = name._ntB('=');
                // A piece with no '=' or with '=' as its last byte is added with an empty value.
                if ((separator < 0) || (separator >= name.ByteLength() - 1)) {
                    value.Clear();
                } else {
                    // A piece starting with '=' has no name and is skipped.
                    if (separator <= 0) {
                        continue;
                    }
                    value.Set(name._m8b(separator + 1));
                    value._AvB();
                    name._x0(0, separator);
                }
                this.SetOptionalHeader(name.ToText(), value.ToText());
            }
        }
        // The query is written from OptionalHeaders in list order, each name and value passed
        // through _jNb.
        for (int i = 0; i < this.OptionalHeaders._SiA(); i++) {
            StringPair header = (StringPair) this.OptionalHeaders._IjB(i);
            result._HGC(i > 0 ? '&' : '?');
            result._jNb(header.GetFirst());
            result._HGC('=');
            result._jNb(header.GetSecond());
        }
    }

    /// <summary>
    /// Adds x-ms-version, then parses extraHeaders into request headers. A line with a colon starts
    /// a new header (name before the colon, value after it, passed through _lhc). A line without a
    /// colon is joined to the previous header's value with a space.
    /// </summary>
    private void BuildRequestHeaders(){
        TextBuffer line = new TextBuffer();
        this.SetRequestHeader("" + "x-ms-version", "" + "2018-03-28");
        HeaderReader reader = new HeaderReader();
        StringPair header = null;
        reader._uo(this.extraHeaders.ToText(), this._TRB);
        reader._5K(true);
        while (reader._PnB()) {
            line.Set(reader._ZO());
            int colon = line._ntB(':');
            if (colon >= 0) {
                header = new StringPair();
                header.SetFirstWithCount(line.ToText(), colon);
                line.RemoveLeadingBytes(colon + 1);
                line._lhc();
                header.SetSecond(line.ToText());
                this.RequestHeaders.Add(header);
                continue;
            }
            // Lines without a colon before any header has started are ignored.
            if (header == null) {
                continue;
            }
            line._lhc();
            header.AppendToSecond("" + " ");
            header.AppendToSecond(line.ToText());
        }
    }

    /// <summary>
    /// Computes the Authorization value from the method name, the full URL, the query values and
    /// the request headers, so every header has to be in place before this runs.
    /// </summary>
    private void SignRequest(int method, String url) {
        TextBuffer methodName = new TextBuffer();
        TextBuffer authorization = new TextBuffer();
        this.WriteHttpMethod(method, methodName);
        this.signer._MYc(this.accountName.ToText(), this.accessKey.ToText());
        this.signer._0xb(methodName.ToText(), url, this.OptionalHeaders, this.RequestHeaders, authorization);
        this._6dA(authorization.ToText());
    }
    /// <summary>
    /// Writes each request header as "Name: value" followed by the _TRB separator and hands the
    /// whole text to the base class.
    /// </summary>
    private void SetHeaderText() {
        TextBuffer text = new TextBuffer();
        StringPair header = null;
        for (int i = 0; i < this.RequestHeaders._SiA(); i++) {
            header = (StringPair) this.RequestHeaders._IjB(i);
            text.Append(header.GetFirst());
            text.Append("" + ": ");
            text.Append(header.GetSecond());
            text.Append(this._TRB);
        }
        base._Fgc(text.ToText());
    }

    /// <summary>
    /// Sends every request in a fixed order: query values, the final URL, request headers, the
    /// signer's length, the signature, the header text, then the body. Changing the order would
    /// sign a request that differs from the one sent.
    /// </summary>
    protected internal override void TransmitData(String url, int method, byte[] data, int length, bool keepAlive){
        // A negative length means "send the whole array".
        if (length < 0) {
            length = data.Length;
        }
        try {
            TextBuffer fullUrl = new TextBuffer();
            // Passing false overwrites any same-named value set by the calling method with the
            // user's query parameters.
            this.ApplyQueryParameters(false);
            this.BuildSignedUrl(url, fullUrl);
            this.BuildRequestHeaders();
            // The signer is given the body length only when there is a body.
            if (length > 0) {
                this.signer._YrA(length);
            }
            this.SignRequest(method, fullUrl.ToText());
            this.SetHeaderText();
            base._Zeb(fullUrl.ToText());
            this._wDb(data, 0, length);
            this.PerformRequest(method, keepAlive);
        } finally {
            // With DebugLogging on, logs from earlier requests of the same operation are kept and
            // added to.
            if (!this.DebugLogging) {
                this.ClearLogBuffers();
            }
            this.LogRequestResponse();
            // Per-request values are cleared even on failure, so the next request starts from
            // empty query and header lists.
            this.ClearSession();
        }
    }
    /// <summary>
    /// Extends the base cleanup by resetting this class's request-scoped values to empty strings.
    /// </summary>
    protected internal override void ClearSession() {
        base.ClearSession();
        this._6dA("" + "");
        base._OA("");
        base._Fgc("" + "");
        this._P3("" + "");
    }
    /// <summary>
    /// Without a body, the error comes only from the x-ms-error-code header. If that header is
    /// missing or fails the _44A check, the method returns without throwing.
    /// </summary>
    protected internal override void OnHeadFailed(){
        string errorCode = this.FindHeaderValue("" + "x-ms-error-code");
        if (this._44A(errorCode) <= 0) {
            return;
        }
        TextBuffer message = new TextBuffer();
        // If building the message throws, the exception is swallowed and whatever text was built
        // so far is used.
        try {
            message._sN("" + "Server Error [%s]: ", errorCode);
            message.Append(this._Pq(this._0M()));
        } catch (System.Exception) {
        }
        if (message.ByteLength() == 0) {
            return;
        }
        // Messages containing "AuthenticationFailed" throw with ErrorStreamUnsupported; every
        // other server error uses ErrorGeneral.
        if (message._KO("" + "AuthenticationFailed")) {
            throw new EngineException(ErrorStreamUnsupported, message.ToText());
        }
        throw new EngineException(ErrorGeneral, message.ToText());
    }
    /// <summary>
    /// Always throws. It parses the XML error body into "Server Error [Code]: Message (Reason: ...)
    /// (HeaderName: ...)", adding each part only when its element exists.
    /// </summary>
    protected internal override void HandleErrorBody(TextBuffer body){
        TextBuffer message = new TextBuffer();
        this.ApplyOptions();
        try {
            // The body is loaded into the same Document that the XPath methods read, replacing any
            // earlier response document.
            this.Document._GTA(body.ToText());
            this.Document._Woc();
            this.SetXPath("" + "/Error/Code");
            message._sN("" + "Server Error [%s]", this.GetText());
            if (this.PathExists("" + "/Error/Message")) {
                message.Append("" + ": ");
                message.Append(this.GetText());
            }
            if (this.PathExists("" + "/Error/Reason")) {
                message.Append("" + " (Reason: ");
                message.Append(this.GetText());
                message._HGC(')');
            }
            if (this.PathExists("" + "/Error/HeaderName")) {
                message.Append("" + " (HeaderName: ");
                message.Append(this.GetText());
                message._HGC(')');
            }
        } catch (System.Exception) {
            // If the body is not parseable XML, the raw body bytes become the message.
            message.SetBytes(body.ToBytes());
        }
        // Same AuthenticationFailed rule as OnHeadFailed, so both error paths raise the same
        // codes.
        if (message._KO("" + "AuthenticationFailed")) {
            throw new EngineException(ErrorStreamUnsupported, message.ToText());
        }
        throw new EngineException(ErrorGeneral, message.ToText());
    }
    /// <summary>
    /// Forwards fragment progress to the owner, which can set interrupt[0]-style flags in the array
    /// to stop the transfer; without an owner nothing happens.
    /// </summary>
    public override void CheckAbort(int fragmentNumber, int fragmentCount, bool[] interrupt) {
        if (this.events != null) {
            this.events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
        }
    }
    /// <summary>
    /// The interface call is routed back through TransferSession.CheckAbort, which forwards to the
    /// owner's events.
    /// </summary>
    void IComponentCore.FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
        ((TransferSession) this).CheckAbort(fragmentNumber, fragmentCount, interrupt);
    }

    /*
     * Fired for each file or directory returned by a listing or properties request.
     */
    public void FireResourceList(string name, string path, string share, int resourceType, string modifiedTime, long size, string eTag) {
        // Without an owner implementing IComponentCore, listing and properties results are still
        // stored but no event is raised.
        if (this.events != null) {
            this.events.FireResourceList(name, path, share, resourceType, modifiedTime, size, eTag);
        }
    }
    /*
     * Fired for each file share returned by a share listing or properties request.
     */
    public void FireShareList(string name, string modifiedTime, string eTag, int quota) {
        // Raised once per share by ParseShareList and once by GetShareProperties, only when an
        // owner is attached.
        if (this.events != null) {
            this.events.FireShareList(name, modifiedTime, eTag, quota);
        }
    }

}
}
