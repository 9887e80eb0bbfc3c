using System;
using SharedCore;

namespace App.Crypto {
	/// <summary>The Onedrive component's own events.</summary>
	internal interface ICloudComponent2 : IAsyncComponent {
		void FireDriveList(string id, string name, string description, int driveType, string ownerId, string ownerName);
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireResourceList(string id, string name, string path, string description, int resourceType, string createdTime, string modifiedTime, long size, string ETag, bool deleted);
	}

	/// <summary>A OneDrive file or folder as Graph reports it (the OneDriveResource record).</summary>
	internal class ItemInfo : ICloneable {
		internal string Id = "", Name = "", Path = "", Description = "", ParentId = "", ETag = "";
		internal string CreatedTime = "", ModifiedTime = "", ClientCreatedTime = "", ClientModifiedTime = "";
		/// <summary>0 file, 1 folder.</summary>
		internal int Type;
		internal long Size;
		internal bool Deleted;
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>A drive as Graph reports it (the OneDriveDrive record).</summary>
	internal class OneDriveDriveCore : ICloneable {
		internal string Id = "", Name = "", Description = "", OwnerId = "", OwnerName = "";
		internal int DriveType, State;
		internal long TotalSpace, UsedSpace, RemainingSpace, DeletedSpace;
		public string GetId() { return Id; }
		public string GetName() { return Name; }
		public string GetDescription() { return Description; }
		public string GetOwnerId() { return OwnerId; }
		public string GetOwnerName() { return OwnerName; }
		public int GetDriveType() { return DriveType; }
		public int GetState() { return State; }
		public long GetTotalSpace() { return TotalSpace; }
		public long GetUsedSpace() { return UsedSpace; }
		public long GetRemainingSpace() { return RemainingSpace; }
		public long GetDeletedSpace() { return DeletedSpace; }
		public object Clone() { return MemberwiseClone(); }
	}

	/// <summary>
	/// The Onedrive component's engine: Microsoft Graph's drive API (Endpoint + "/v1.0"). The item
	/// worked on is RemoteId, else RemotePath, else the root, in Drive ("/drives/{Drive}"), else in
	/// the site SiteId ("/sites/{SiteId}/drive"), else in the user's drive ("/me/drive"). Lists
	/// page through the markers Graph returns (@odata.nextLink); changes come from delta, whose
	/// @odata.deltaLink is the NextChangeMarker.
	/// </summary>
	internal class CloudEngine : JsonPathNode {
		private const string DefaultEndpoint = "https://graph.microsoft.com";
		private const string ApiVersion = "/v1.0";

		private ICloudComponent2 events;
		private string endpoint = DefaultEndpoint;
		private string drive = "", remoteId = "", remotePath = "", siteId = "", copyToDrive = "";
		private string resourceMarker = "", changeMarker = "", nextChangeMarker = "", driveMarker = "", searchMarker = "";
		private string resumeUrl = "", copyMonitorUrl = "", copiedResourceId = "", copyStatus = "", copyPercentDone = "";
		private string clientCreatedTime = "", clientModifiedTime = "";
		private int listDrivesScope;
		private bool useResumableUpload, omitAuthorization;
		private ByteBuffer resourceData = new ByteBuffer();
		private ObjectList resources = new ObjectList();
		private ObjectList drives = new ObjectList();
		private ObjectList queryParams = new ObjectList();

		public CloudEngine(object owner, object context) : base(owner, context) {
			events = owner as ICloudComponent2;
		}

		// ---- properties ----
		public string GetDrive() { return drive; }
		public void SetDrive(string value) { drive = value ?? ""; }
		public string GetRemoteId() { return remoteId; }
		public void SetRemoteId(string value) { remoteId = value ?? ""; }
		public string GetRemotePath() { return remotePath; }
		public void SetRemotePath(string value) { remotePath = value ?? ""; }
		public string GetResourceMarker() { return resourceMarker; }
		public void SetResourceMarker(string value) { resourceMarker = value ?? ""; }
		public string GetChangeMarker() { return changeMarker; }
		public void SetChangeMarker(string value) { changeMarker = value ?? ""; }
		public string GetNextChangeMarker() { return nextChangeMarker; }
		public void SetNextChangeMarker(string value) { nextChangeMarker = value ?? ""; }
		public string GetDriveMarker() { return driveMarker; }
		public void SetDriveMarker(string value) { driveMarker = value ?? ""; }
		public string GetSearchMarker() { return searchMarker; }
		public void SetSearchMarker(string value) { searchMarker = value ?? ""; }
		public string GetResumeURL() { return resumeUrl; }
		public void SetResumeURL(string value) { resumeUrl = value ?? ""; }
		public bool GetUseResumableUpload() { return useResumableUpload; }
		public void SetUseResumableUpload(bool value) { useResumableUpload = value; }
		public string GetCopiedResourceId() { return copiedResourceId; }
		public string GetCopyStatus() { return copyStatus; }
		public string GetCopyPercentDone() { return copyPercentDone; }
		public byte[] GetResourceData() { return resourceData.GetBytes(); }
		public void SetResourceData(byte[] value) { resourceData.Set(value); }
		public ObjectList GetResources() { return resources; }
		public ObjectList GetDrives() { return drives; }
		public ObjectList GetQueryParams() { return queryParams; }
		public void AddQueryParam(string name, string value) { queryParams.Add(new StringPair(name, value)); }

		protected internal override string ReadConfiguration(ArgumentReader r) {
			if (r.Is("Endpoint")) {
				if (r.IsQuery()) return endpoint;
				endpoint = r.GetString().Trim().TrimEnd('/');
				if (endpoint.Length == 0) endpoint = DefaultEndpoint;
			} else if (r.Is("SiteId")) {
				if (r.IsQuery()) return siteId;
				siteId = r.GetString();
			} else if (r.Is("CopyToDrive")) {
				if (r.IsQuery()) return copyToDrive;
				copyToDrive = r.GetString();
			} else if (r.Is("ListDrivesScope")) {
				if (r.IsQuery()) return listDrivesScope + "";
				listDrivesScope = r.GetInt();
			} else if (r.Is("ClientCreatedTime")) {
				if (r.IsQuery()) return clientCreatedTime;
				clientCreatedTime = r.GetString();
			} else if (r.Is("ClientModifiedTime")) {
				if (r.IsQuery()) return clientModifiedTime;
				clientModifiedTime = r.GetString();
			} else if (r.Is("ResourceClientCreatedTime") && r.IsQuery()) {
				return ResourceAt(r.GetIndex()).ClientCreatedTime;
			} else if (r.Is("ResourceClientModifiedTime") && r.IsQuery()) {
				return ResourceAt(r.GetIndex()).ClientModifiedTime;
			} else {
				return base.ReadConfiguration(r);
			}
			return "";
		}

		private ItemInfo ResourceAt(int index) {
			if (index < 0 || index >= resources.Size()) throw new EngineException(ErrorAuxiliary, "Invalid index.");
			return (ItemInfo) resources.Get(index);
		}

		public override void Reset() {
			base.Reset();
			endpoint = DefaultEndpoint;
			drive = remoteId = remotePath = siteId = copyToDrive = "";
			resourceMarker = changeMarker = nextChangeMarker = driveMarker = searchMarker = "";
			resumeUrl = copyMonitorUrl = copiedResourceId = copyStatus = copyPercentDone = "";
			clientCreatedTime = clientModifiedTime = "";
			listDrivesScope = 0;
			useResumableUpload = false;
			resourceData.Clear();
			resources.Clear();
			drives.Clear();
			queryParams.Clear();
		}

		// ---- addressing ----
		/// <summary>A path such as "/me/drive/root" or "sites?search=x" under the API; a full URL as it is. QueryParams are added.</summary>
		private string ApiUrl(string path) {
			string url = path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				? path : endpoint + ApiVersion + (path.StartsWith("/") ? "" : "/") + path;
			for (int i = 0; i < queryParams.Size(); i++) {
				StringPair p = (StringPair) queryParams.Get(i);
				url = WithQuery(url, Uri.EscapeDataString(p.GetFirst()) + "=" + Uri.EscapeDataString(p.GetSecond() ?? ""));
			}
			return url;
		}

		private static string WithQuery(string url, string query) {
			return url + (url.IndexOf('?') < 0 ? "?" : "&") + query;
		}

		private string DriveBase() {
			if (drive.Length > 0) return "/drives/" + Uri.EscapeDataString(drive);
			if (siteId.Length > 0) return "/sites/" + siteId + "/drive";
			return "/me/drive";
		}

		private static string EscapePath(string path) {
			string[] parts = path.Trim('/').Split('/');
			for (int i = 0; i < parts.Length; i++) parts[i] = Uri.EscapeDataString(parts[i]);
			return "/" + string.Join("/", parts);
		}

		/// <summary>The selected item followed by an action such as "/children".</summary>
		private string ItemUrl(string action) {
			if (remoteId.Length > 0) return ApiUrl(DriveBase() + "/items/" + Uri.EscapeDataString(remoteId) + action);
			if (remotePath.Trim('/').Length > 0) return ApiUrl(DriveBase() + "/root:" + EscapePath(remotePath) + ":" + action);
			return ApiUrl(DriveBase() + "/root" + action);
		}

		/// <summary>A child of the selected item by name, followed by an action.</summary>
		private string ChildUrl(string name, string action) {
			if (remoteId.Length > 0) return ApiUrl(DriveBase() + "/items/" + Uri.EscapeDataString(remoteId) + ":" + EscapePath(name) + ":" + action);
			return ApiUrl(DriveBase() + "/root:" + EscapePath(remotePath.Trim('/') + "/" + name) + ":" + action);
		}

		// ---- requests ----
		protected internal override void TransmitData(string url, int method, byte[] data, int length, bool readResponse) {
			if (length < 0) length = data.Length;
			string savedAuthorization = GetAuthorization();
			try {
				if (omitAuthorization) SetAuthorization("");
				SetRequestUrl(url);
				SetRequestBody(data, 0, length);
				PerformRequest(method, readResponse);
			} finally {
				if (omitAuthorization) SetAuthorization(savedAuthorization);
				omitAuthorization = false;
				if (!DebugLogging) ClearLogBuffers();
				LogRequestResponse();
				ClearSession();
			}
		}

		/// <summary>Sends a JSON body (or none) and parses the JSON reply.</summary>
		private void SendJson(string url, int method, string json) {
			string savedType = GetContentType();
			SetContentType(json.Length > 0 ? JsonMimeType : "");
			try {
				SendMethodRequest(url, method, json);
			} finally {
				SetContentType(savedType);
			}
		}

		/// <summary>Graph's error body {"error":{"code","message"}} becomes the error's description.</summary>
		protected internal override void HandleErrorBody(TextBuffer body) {
			string status = GetStatusLine();
			string[] parts = status.Split(new char[] { ' ' }, 3);
			int code = 0;
			if (parts.Length > 1) int.TryParse(parts[1], out code);
			string text = "HTTP protocol error. " + (parts.Length > 1 ? status.Substring(parts[0].Length + 1) : status);
			BeginWriteBody();
			try {
				rootWriter.SetInput(body.GetValue());
				rootWriter.Parse();
				text += ". [" + Text("/json/error/code") + "] " + Text("/json/error/message");
			} catch (EngineException) {
				text += ". " + body.GetValue();
			}
			throw new EngineException(code, text);
		}

		private string Text(string path) {
			TextBuffer t = new TextBuffer();
			return TryGetTextInternal(path, true, t) ? t.GetValue() : "";
		}

		private long Number(string path) {
			string s = Text(path);
			long n;
			return long.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out n) ? n : 0L;
		}

		private void ReadItem(string p, ItemInfo item) {
			item.Id = Text(p + "/id");
			item.Name = Text(p + "/name");
			item.Description = Text(p + "/description");
			item.ETag = Text(p + "/eTag");
			item.CreatedTime = Text(p + "/createdDateTime");
			item.ModifiedTime = Text(p + "/lastModifiedDateTime");
			item.ClientCreatedTime = Text(p + "/fileSystemInfo/createdDateTime");
			item.ClientModifiedTime = Text(p + "/fileSystemInfo/lastModifiedDateTime");
			item.Size = Number(p + "/size");
			item.Type = HasPath(p + "/folder") || HasPath(p + "/remoteItem/folder") ? 1 : 0;
			item.Deleted = HasPath(p + "/deleted");
			item.ParentId = Text(p + "/parentReference/id");
			// parentReference.path is "/drive/root:" followed by the parent's path.
			string parent = Text(p + "/parentReference/path");
			int colon = parent.IndexOf(':');
			parent = colon >= 0 ? parent.Substring(colon + 1) : "";
			item.Path = HasPath(p + "/root") ? "/" : parent.TrimEnd('/') + "/" + item.Name;
		}

		/// <summary>Reads "/json/value" into the resources, telling each through ResourceList.</summary>
		private void ReadItems(bool clear) {
			if (clear) resources.Clear();
			for (int i = 1; HasPath("/json/value/[" + i + "]"); i++) {
				ItemInfo item = new ItemInfo();
				ReadItem("/json/value/[" + i + "]", item);
				resources.Add(item);
				if (events != null) events.FireResourceList(item.Id, item.Name, item.Path, item.Description, item.Type, item.CreatedTime, item.ModifiedTime, item.Size, item.ETag, item.Deleted);
			}
		}

		private void ReadDrive(string p, OneDriveDriveCore d) {
			d.Id = Text(p + "/id");
			d.Name = Text(p + "/name");
			d.Description = Text(p + "/description");
			string type = Text(p + "/driveType");
			d.DriveType = type == "business" ? 1 : type == "documentLibrary" ? 2 : 0;
			string owner = HasPath(p + "/owner/user") ? "/owner/user" : HasPath(p + "/owner/group") ? "/owner/group" : "/owner/application";
			d.OwnerId = Text(p + owner + "/id");
			d.OwnerName = Text(p + owner + "/displayName");
			d.TotalSpace = Number(p + "/quota/total");
			d.UsedSpace = Number(p + "/quota/used");
			d.RemainingSpace = Number(p + "/quota/remaining");
			d.DeletedSpace = Number(p + "/quota/deleted");
			string state = Text(p + "/quota/state");
			d.State = state == "nearing" ? 1 : state == "critical" ? 2 : state == "exceeded" ? 3 : 0;
		}

		// ---- operations ----
		public void ListResources() {
			bool paging = resourceMarker.Length > 0;
			SendJson(paging ? resourceMarker : ItemUrl("/children"), 1, "");
			ReadItems(!paging || !AccumulatePages);
			resourceMarker = Text("/json/@odata.nextLink");
		}

		public void GetResourceInfo() {
			SendJson(ItemUrl(""), 1, "");
			ItemInfo item = new ItemInfo();
			ReadItem("/json", item);
			resources.Clear();
			resources.Add(item);
		}

		public void Search(string query) {
			bool paging = searchMarker.Length > 0;
			SendJson(paging ? searchMarker : ApiUrl(DriveBase() + "/root/search(q='" + Uri.EscapeDataString((query ?? "").Replace("'", "''")) + "')"), 1, "");
			ReadItems(!paging || !AccumulatePages);
			searchMarker = Text("/json/@odata.nextLink");
		}

		/// <summary>
		/// A page of changes under the selected item: from ChangeMarker (the next page), else from
		/// NextChangeMarker (the delta link of an earlier round), else from the start.
		/// </summary>
		public void ListChanges() {
			bool paging = changeMarker.Length > 0;
			SendJson(paging ? changeMarker : nextChangeMarker.Length > 0 ? nextChangeMarker : ItemUrl("/delta"), 1, "");
			ReadItems(!paging || !AccumulatePages);
			changeMarker = Text("/json/@odata.nextLink");
			if (HasPath("/json/@odata.deltaLink")) nextChangeMarker = Text("/json/@odata.deltaLink");
		}

		/// <summary>Makes NextChangeMarker the delta link of the present state (delta?token=latest).</summary>
		public void GetCurrentChangeMarker() {
			SendJson(WithQuery(ItemUrl("/delta"), "token=latest"), 1, "");
			changeMarker = "";
			nextChangeMarker = Text("/json/@odata.deltaLink");
		}

		/// <summary>ListDrivesScope 0: the user's drives; 1: the drives Graph lists at /drives; 2: the drives of SiteId (or the root site).</summary>
		public void ListDrives() {
			bool paging = driveMarker.Length > 0;
			string path = listDrivesScope == 2 ? "/sites/" + (siteId.Length > 0 ? siteId : "root") + "/drives" : listDrivesScope == 1 ? "/drives" : "/me/drives";
			SendJson(paging ? driveMarker : ApiUrl(path), 1, "");
			if (!paging || !AccumulatePages) drives.Clear();
			for (int i = 1; HasPath("/json/value/[" + i + "]"); i++) {
				OneDriveDriveCore d = new OneDriveDriveCore();
				ReadDrive("/json/value/[" + i + "]", d);
				drives.Add(d);
				if (events != null) events.FireDriveList(d.Id, d.Name, d.Description, d.DriveType, d.OwnerId, d.OwnerName);
			}
			driveMarker = Text("/json/@odata.nextLink");
		}

		/// <summary>The selected drive (with its quota) becomes the only entry of Drives.</summary>
		public void GetDriveInfo() {
			SendJson(ApiUrl(DriveBase()), 1, "");
			OneDriveDriveCore d = new OneDriveDriveCore();
			ReadDrive("/json", d);
			drives.Clear();
			drives.Add(d);
		}

		public string CreateFolder(string folderName) {
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("name", folderName);
			bodyWriter.WriteName("folder");
			bodyWriter.StartObject();
			bodyWriter.EndObject();
			WriteProperty("@microsoft.graph.conflictBehavior", "fail");
			bodyWriter.EndObject();
			SendJson(ItemUrl("/children"), 2, bodyWriter.ToJson());
			return Text("/json/id");
		}

		public void DeleteResource() {
			SendJson(ItemUrl(""), 6, "");
		}

		private void WriteFileSystemInfo() {
			if (clientCreatedTime.Length == 0 && clientModifiedTime.Length == 0) return;
			bodyWriter.WriteName("fileSystemInfo");
			bodyWriter.StartObject();
			WriteNonEmpty("createdDateTime", clientCreatedTime, 2);
			WriteNonEmpty("lastModifiedDateTime", clientModifiedTime, 2);
			bodyWriter.EndObject();
		}

		/// <summary>
		/// Sends the selected item's new content when LocalFile, an upload stream or ResourceData
		/// gives one, then the name and parent of the first resource and ClientCreatedTime /
		/// ClientModifiedTime. The reply becomes the only resource.
		/// </summary>
		public void UpdateResource() {
			if (UploadStream != null || LocalFile.Length() > 0 || resourceData.Length() > 0) {
				UploadData(ItemUrl("/content"), ItemUrl("/createUploadSession"), "replace");
			}
			ItemInfo item = resources.Size() > 0 ? (ItemInfo) resources.Get(0) : new ItemInfo();
			BeginRoot();
			bodyWriter.StartObject();
			WriteNonEmpty("name", item.Name, 2);
			if (item.ParentId.Length > 0) {
				bodyWriter.WriteName("parentReference");
				bodyWriter.StartObject();
				WriteProperty("id", item.ParentId);
				bodyWriter.EndObject();
			}
			WriteFileSystemInfo();
			bodyWriter.EndObject();
			SendJson(ItemUrl(""), PatchAction, bodyWriter.ToJson());
			ItemInfo updated = new ItemInfo();
			ReadItem("/json", updated);
			resources.Clear();
			resources.Add(updated);
		}

		public void MoveResource(string parentId) {
			BeginRoot();
			bodyWriter.StartObject();
			bodyWriter.WriteName("parentReference");
			bodyWriter.StartObject();
			WriteProperty("id", parentId);
			bodyWriter.EndObject();
			bodyWriter.EndObject();
			SendJson(ItemUrl(""), PatchAction, bodyWriter.ToJson());
		}

		/// <summary>
		/// Starts a copy into parentId (in CopyToDrive when set, else in Drive); Graph answers with
		/// the address of a monitor, which PollCopyStatus reads.
		/// </summary>
		public void CopyResource(string parentId, string newName) {
			string toDrive = copyToDrive.Length > 0 ? copyToDrive : drive;
			BeginRoot();
			bodyWriter.StartObject();
			bodyWriter.WriteName("parentReference");
			bodyWriter.StartObject();
			WriteNonEmpty("driveId", toDrive, 2);
			WriteProperty("id", parentId);
			bodyWriter.EndObject();
			WriteNonEmpty("name", newName, 2);
			bodyWriter.EndObject();
			copyMonitorUrl = copiedResourceId = copyStatus = copyPercentDone = "";
			SendJson(ItemUrl("/copy"), 2, bodyWriter.ToJson());
			copyMonitorUrl = FindHeaderValue(LocationHeader);
			if (copyMonitorUrl.Length == 0) throw new EngineException(ErrorGeneral, "The server did not return the copy operation's monitor URL.");
		}

		/// <summary>The monitor is read without the Authorization header, as Graph asks.</summary>
		public void PollCopyStatus() {
			if (copyMonitorUrl.Length == 0) throw new EngineException(ErrorInvalidState, "CopyResource must be called before PollCopyStatus.");
			omitAuthorization = true;
			SendJson(copyMonitorUrl, 1, "");
			copyStatus = Text("/json/status");
			copyPercentDone = Text("/json/percentageComplete");
			copiedResourceId = Text("/json/resourceId");
		}

		/// <summary>StartByte becomes the first byte that the upload session at ResumeURL still expects.</summary>
		public void PollUploadStatus() {
			if (resumeUrl.Length == 0) throw new EngineException(ErrorInvalidState, "ResumeURL must be set before PollUploadStatus.");
			omitAuthorization = true;
			SendJson(resumeUrl, 1, "");
			string range = Text("/json/nextExpectedRanges/[1]");
			int dash = range.IndexOf('-');
			long start;
			if (dash > 0 && long.TryParse(range.Substring(0, dash), out start)) StartByte = start;
		}

		public void AbortUpload() {
			if (resumeUrl.Length == 0) throw new EngineException(ErrorInvalidState, "ResumeURL must be set before AbortUpload.");
			omitAuthorization = true;
			SendJson(resumeUrl, 6, "");
			resumeUrl = "";
			StartByte = 0L;
		}

		public string CreateLink(bool readOnly) {
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("type", readOnly ? "view" : "edit");
			bodyWriter.EndObject();
			SendJson(ItemUrl("/createLink"), 2, bodyWriter.ToJson());
			return Text("/json/link/webUrl");
		}

		/// <summary>
		/// Sends the request to a path under the API (or a full URL); the reply's body is kept in
		/// ResourceData and, when it is JSON, parsed for XPath.
		/// </summary>
		public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
			int method = ParseHttpMethod(httpMethod, -1);
			if (method < 0) throw new EngineException(202, "Invalid HTTP method: " + httpMethod);
			string savedType = GetContentType();
			SetContentType(SafeLength(requestBody) > 0 ? JsonMimeType : "");
			try {
				SendRequestWithData(ApiUrl(requestPath ?? ""), method, requestBody ?? "", false);
			} finally {
				SetContentType(savedType);
			}
			TextBuffer body = new TextBuffer();
			ReadResponseText(body);
			resourceData.Set(GetResponseBody());
			if (IsPredicateMatch()) DeliverResponse(body);
			else BeginWriteBody();
		}

		/// <summary>To LocalFile, the download stream or ResourceData, from StartByte on.</summary>
		public void DownloadFile() {
			bool decrypt = HasPendingData();
			string savedHeaders = GetOtherHeaders();
			try {
				ResumeOrRestart(decrypt);
				if (StartByte > 0) SetOtherHeaders(savedHeaders + (savedHeaders.Length > 0 && !savedHeaders.EndsWith(HeaderLineEnd) ? HeaderLineEnd : "") + "Range: bytes=" + StartByte + "-" + HeaderLineEnd);
				StartTransfer(decrypt);
				SendRequestWithData(ItemUrl("/content"), 1, "", false);
			} finally {
				SetOtherHeaders(savedHeaders);
				ResetTransfer();
			}
			CompleteTransfer(resourceData, decrypt);
		}

		/// <summary>
		/// Uploads LocalFile, the upload stream or ResourceData as fileName into the selected
		/// folder and returns the new item's id. Overwrite replaces an item of that name.
		/// </summary>
		public string UploadFile(string fileName) {
			string behavior = Overwrite ? "replace" : "fail";
			return UploadData(WithQuery(ChildUrl(fileName, "/content"), "@microsoft.graph.conflictBehavior=" + behavior), ChildUrl(fileName, "/createUploadSession"), behavior);
		}

		/// <summary>
		/// With UseResumableUpload the data goes in fragments of FragmentSize to an upload session
		/// made at sessionUrl (ResumeURL; a set ResumeURL goes on from StartByte), else in one PUT
		/// to contentUrl. Returns the id of the item written.
		/// </summary>
		private string UploadData(string contentUrl, string sessionUrl, string behavior) {
			ValidateLocalFileReadable();
			TextBuffer temp = new TextBuffer();
			long total = GetRemainingLength(resourceData);
			try {
				if ((total > 0 || UploadStream != null) && HasPendingData()) {
					ReadTempPath(temp);
					ProcessCrypto(temp.GetValue(), true, resourceData, UploadStream);
					total = GetFileLength(temp.GetValue());
				}
				if (!useResumableUpload || total == 0) {
					SendContent(contentUrl, total, temp.GetValue());
					return Text("/json/id");
				}
				if (resumeUrl.Length == 0) {
					BeginRoot();
					bodyWriter.StartObject();
					bodyWriter.WriteName("item");
					bodyWriter.StartObject();
					WriteProperty("@microsoft.graph.conflictBehavior", behavior);
					WriteFileSystemInfo();
					bodyWriter.EndObject();
					bodyWriter.EndObject();
					SendJson(sessionUrl, 2, bodyWriter.ToJson());
					resumeUrl = Text("/json/uploadUrl");
					if (resumeUrl.Length == 0) throw new EngineException(ErrorGeneral, "Failed to create upload session.");
					StartByte = 0L;
				}
				TransferChunks(total, resourceData, temp.GetValue());
				resumeUrl = "";
				return Text("/json/id");
			} finally {
				if (temp.Length() > 0) DeleteFileQuietly(temp.GetValue());
			}
		}

		private void SendContent(string url, long total, string path) {
			string savedType = GetContentType();
			try {
				SetContentType(OctetStreamMimeType);
				BeginProgress(total);
				if (ResolveTarget(path)) TransmitData(url, 5, resourceData.GetBytes(), resourceData.Count(), true);
				else SendMethodRequest(url, 5, "");
			} finally {
				ResetProgressState();
				SetContentType(savedType);
			}
		}

		/// <summary>One fragment of a resumable upload, PUT to ResumeURL with its Content-Range.</summary>
		protected internal override void OnChunk(ByteBuffer chunk, long total) {
			string savedHeaders = GetOtherHeaders();
			string savedType = GetContentType();
			try {
				SetContentType(OctetStreamMimeType);
				SetOtherHeaders(savedHeaders + (savedHeaders.Length > 0 && !savedHeaders.EndsWith(HeaderLineEnd) ? HeaderLineEnd : "")
					+ "Content-Range: bytes " + StartByte + "-" + (StartByte + chunk.Count() - 1) + "/" + total + HeaderLineEnd);
				omitAuthorization = true;
				TransmitData(resumeUrl, 5, chunk.GetBytes(), chunk.Count(), true);
			} finally {
				SetOtherHeaders(savedHeaders);
				SetContentType(savedType);
			}
			StartByte += chunk.Count();
		}

		/// <summary>After each fragment: the FragmentComplete event, which may stop the upload.</summary>
		public override void CheckAbort(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (events != null) events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
		}
	}
}
