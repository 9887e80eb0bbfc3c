using System;
using SharedCore;

namespace App.Crypto {
	/// <summary>The Google Drive component's own events.</summary>
	internal interface ICloudComponent5 : IAsyncComponent {
		void FireChangeList(string resourceId, string sharedDriveId, bool removed, string time, int changeType);
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowFileDiscovery);
		void FireResourceList(string id, string name, string extension, string description, int resourceType, string sharedDriveId, string createdTime, string modifiedTime, long size, bool trashed);
		void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions);
	}

	/// <summary>
	/// The Google Drive engine: the Drive v3 REST API over the JSON session. Records kept:
	/// account = ScheduleRecord (StartTick quota limit, -1 when unlimited; EndTick usage; IntervalTicks
	/// usage in Drive; NextTick usage in trash; Header/Body/FooterText user name, e-mail, permission id);
	/// resource = ContactRecord (PrefixName id, JobTitle name, GivenName description, FamilyName extension,
	/// MiddleName MIME type, NickName parent ids joined by ',', SuffixName shared drive id, CompanyName
	/// created time, DepartmentName modified time, WebsiteUrl view link, StampValue size, PriorityLevel
	/// resource type 0 file 1 folder, IsArchived trashed); change = NoteRecord (SubjectText resource id,
	/// ContentText shared drive id, SignatureText time, IsPinned removed, NoteLevel 0 file 1 drive);
	/// permission = MeasureRecord (UnitText id, FormatText e-mail, CaptionText domain, WidthValue role,
	/// HeightValue type, IsEnabled allowFileDiscovery); shared drive = SummaryRecord (LabelText id,
	/// DetailText name, ShortText created time, IsReady hidden, TotalCount capabilities, RankValue
	/// restrictions, as bits in the order of the name tables below).
	/// </summary>
	internal class ComponentCore : JsonPathNode {
		private const string ApiUrl = "https://www.googleapis.com/drive/v3";
		private const string UploadApiUrl = "https://www.googleapis.com/upload/drive/v3";
		private const string FolderMimeType = "application/vnd.google-apps.folder";
		private const string FileFields = "id,name,description,fileExtension,mimeType,parents,driveId,createdTime,modifiedTime,size,trashed,webViewLink";
		private const int ResumeIncomplete = 308;
		private static readonly string[] Roles = { "owner", "organizer", "fileOrganizer", "writer", "commenter", "reader" };
		private static readonly string[] PermissionTypes = { "user", "group", "domain", "anyone" };
		private static readonly string[] Restrictions = { "adminManagedRestrictions", "copyRequiresWriterPermission", "domainUsersOnly", "driveMembersOnly" };
		private static readonly string[] Capabilities = { "canAddChildren", "canChangeCopyRequiresWriterPermissionRestriction", "canChangeDomainUsersOnlyRestriction",
			"canChangeDriveBackground", "canChangeDriveMembersOnlyRestriction", "canComment", "canCopy", "canDeleteChildren", "canDeleteDrive", "canDownload",
			"canEdit", "canListChildren", "canManageMembers", "canReadRevisions", "canRename", "canRenameDrive", "canShare", "canTrashChildren" };

		private ICloudComponent5 eventTarget;
		private EngineException eventError;
		private ScheduleRecord account;
		private ObjectList resources = new ObjectList(), children = new ObjectList(), changes = new ObjectList();
		private ObjectList permissions = new ObjectList(), sharedDrives = new ObjectList(), queryParams = new ObjectList();
		private TextBuffer changeMarker = new TextBuffer(), childMarker = new TextBuffer(), nextChangeMarker = new TextBuffer(), permissionMarker = new TextBuffer();
		private TextBuffer resourceMarker = new TextBuffer(), sharedDriveMarker = new TextBuffer(), resumeUrl = new TextBuffer(), sharedDrive = new TextBuffer();
		private ByteBuffer resourceData = new ByteBuffer();
		private int listResourcesScope;
		private bool useResumableUpload;

		public ComponentCore(object owner, object context) : base(owner, context) {
			eventTarget = owner as ICloudComponent5;
		}

		public override void Reset() {
			base.Reset();
			account = null;
			resources.Clear(); children.Clear(); changes.Clear(); permissions.Clear(); sharedDrives.Clear(); queryParams.Clear();
			changeMarker.Clear(); childMarker.Clear(); nextChangeMarker.Clear(); permissionMarker.Clear();
			resourceMarker.Clear(); sharedDriveMarker.Clear(); resumeUrl.Clear(); sharedDrive.Clear();
			resourceData.Clear();
			listResourcesScope = 0;
			useResumableUpload = false;
		}

		// ---- properties ----
		public ScheduleRecord GetAccount() { return account; }
		public ObjectList GetResources() { return resources; }
		/// <summary>The resources of the last ListChildren (hides the JSON node's children).</summary>
		public new ObjectList GetChildren() { return children; }
		public ObjectList GetChanges() { return changes; }
		public ObjectList GetPermissions() { return permissions; }
		public ObjectList GetSharedDrives() { return sharedDrives; }
		public ObjectList GetQueryParams() { return queryParams; }
		public string GetChangeMarker() { return changeMarker.ToText(); }
		public void SetChangeMarker(string value) { changeMarker.Set(value); }
		public string GetChildMarker() { return childMarker.ToText(); }
		public void SetChildMarker(string value) { childMarker.Set(value); }
		public string GetNextChangeMarker() { return nextChangeMarker.ToText(); }
		public void SetNextChangeMarker(string value) { nextChangeMarker.Set(value); }
		public string GetPermissionMarker() { return permissionMarker.ToText(); }
		public void SetPermissionMarker(string value) { permissionMarker.Set(value); }
		public string GetResourceMarker() { return resourceMarker.ToText(); }
		public void SetResourceMarker(string value) { resourceMarker.Set(value); }
		public string GetSharedDriveMarker() { return sharedDriveMarker.ToText(); }
		public void SetSharedDriveMarker(string value) { sharedDriveMarker.Set(value); }
		public string GetResumeURL() { return resumeUrl.ToText(); }
		public void SetResumeURL(string value) { resumeUrl.Set(value); }
		public string GetSharedDrive() { return sharedDrive.ToText(); }
		public void SetSharedDrive(string value) { sharedDrive.Set(value); }
		/// <summary>0 user, 1 domain, 2 the SharedDrive, 3 all drives (Drive's "corpora").</summary>
		public int GetListResourcesScope() { return listResourcesScope; }
		public void SetListResourcesScope(int value) {
			if (value < 0 || value > 3) throw new EngineException(202, "ListResourcesScope must be 0 to 3.");
			listResourcesScope = value;
		}
		public bool GetUseResumableUpload() { return useResumableUpload; }
		public void SetUseResumableUpload(bool value) { useResumableUpload = value; }
		public byte[] GetResourceData() { return resourceData.GetBytes(); }
		public void SetResourceData(byte[] value) { resourceData.SetBytes(value); }
		public string GetLocalFile() { return GetLocalFilePath(); }
		public void SetLocalFile(string value) { SetLocalFilePath(value); }
		public string GetEncryptionPassword() { return GetEncryptionData(); }
		public void SetEncryptionPassword(string value) { SetEncryptionData(value); }

		public void AddQueryParam(string name, string value) { queryParams.Add(new StringPair(name, value)); }

		/// <summary>An error in a user's event handler: the running request, or the listing, stops with it.</summary>
		public void SetEventError(EngineException error) {
			eventError = error;
			RaiseEventError(error);
		}

		private void AfterEvent() {
			ThrowIfInterrupted();
			EngineException e = eventError;
			if (e != null) {
				eventError = null;
				RaiseEventError(null);
				throw e;
			}
		}

		public override void CheckAbort(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (eventTarget != null) eventTarget.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
		}

		// ---- requests ----
		private static void AddParam(TextBuffer url, string name, string value) {
			url.AppendChar(url.IndexOf('?') < 0 ? '?' : '&');
			url.AppendUrlEncoded(name);
			url.AppendChar('=');
			url.AppendUrlEncoded(value);
		}

		private static string Clause(string q) {
			return q.IndexOf(" or ", StringComparison.OrdinalIgnoreCase) >= 0 ? "(" + q + ")" : q;
		}

		/// <summary>
		/// The URL of an API path with the given "name=value&amp;..." parameters (values not yet
		/// encoded), supportsAllDrives, and the QueryParams; a "q" among them is joined to the
		/// engine's own query with "and".
		/// </summary>
		private string BuildUrl(string baseUrl, string path, string query, string q, params string[] parameters) {
			TextBuffer url = new TextBuffer(baseUrl + path);
			if (SafeLength(query) > 0) url.Append((url.IndexOf('?') < 0 ? "?" : "&") + query);
			for (int i = 0; i + 1 < parameters.Length; i += 2) {
				if (SafeLength(parameters[i + 1]) > 0) AddParam(url, parameters[i], parameters[i + 1]);
			}
			if (baseUrl != null && url.IndexOfText("supportsAllDrives=") < 0) AddParam(url, "supportsAllDrives", "true");
			string query2 = q == null ? "" : Clause(q);
			for (int i = 0; i < queryParams.Count(); i++) {
				StringPair p = (StringPair) queryParams[i];
				if (q != null && CompareText(p.GetFirst(), "q") == 0) {
					query2 = query2.Length > 0 ? query2 + " and " + Clause(p.GetSecond()) : Clause(p.GetSecond());
				} else {
					AddParam(url, p.GetFirst(), p.GetSecond());
				}
			}
			if (query2.Length > 0) AddParam(url, "q", query2);
			return url.ToText();
		}

		private string Api(string path, params string[] parameters) {
			return BuildUrl(ApiUrl, path, "", null, parameters);
		}

		private static string Id(string id) { return Uri.EscapeDataString(id ?? ""); }

		/// <summary>Sends a request with a JSON body (none when empty); a JSON answer is parsed.</summary>
		private void Send(string url, int method, string body) {
			SetContentType(SafeLength(body) > 0 ? JsonMimeType : "");
			SendMethodRequest(url, method, body ?? "");
		}

		protected internal override void TransmitData(string url, int method, byte[] data, int length, bool readResponse) {
			if (length < 0) length = data.Length;
			eventError = null;
			try {
				SetRequestUrl(url);
				SetRequestBody(data, 0, length);
				PerformRequest(method, readResponse);
			} finally {
				ClearLogBuffers();
				LogRequestResponse();
				ClearSession();
			}
		}

		/// <summary>The Drive error ("error": {"code", "message"}) as the engine's error, with the HTTP status as its code.</summary>
		protected internal override void HandleErrorBody(TextBuffer body) {
			int status;
			if (!int.TryParse(Config("StatusCode"), out status) || status == 0) status = ErrorGeneral;
			string message;
			BeginWriteBody();
			try {
				rootWriter.Load(body.Value());
				rootWriter.Parse();
				if (ExistsAt("/json/error/message")) message = "Server Error [" + status + "]: " + GetText();
				else if (ExistsAt("/json/error_description")) message = "Server Error [" + status + "]: " + GetText();
				else message = "Server Error [" + status + "]: " + body.Value();
			} catch (Exception) {
				message = "Server Error [" + status + "]: " + body.Value();
			}
			throw new EngineException(status, message);
		}

		private void WithHeaders(string lines, Action send) {
			string saved = GetOtherHeaders();
			try {
				SetOtherHeaders(saved + (saved.Length > 0 && !saved.EndsWith(HeaderLineEnd) ? HeaderLineEnd : "") + lines);
				send();
			} finally {
				SetOtherHeaders(saved);
			}
		}

		// ---- JSON ----
		private string Field(string path) {
			TextBuffer t = new TextBuffer();
			return TryGetTextInternal(path, true, t) ? t.ToText() : "";
		}

		private int Count(string path) {
			if (!ExistsAt(path)) return 0;
			return rootWriter.GetChildCount();
		}

		private string Joined(string path) {
			StringList items = new StringList();
			if (!ExistsAt(path)) return "";
			ReadChildrenInto(items);
			TextBuffer t = new TextBuffer();
			JoinStrings(items, ",", t);
			return t.ToText();
		}

		private int Bits(string path, string[] names) {
			int bits = 0;
			for (int i = 0; i < names.Length; i++) {
				if (CompareText(Field(path + "/" + names[i]), "true") == 0) bits |= 1 << i;
			}
			return bits;
		}

		private static int IndexIn(string[] names, string value) {
			for (int i = 0; i < names.Length; i++) if (CompareText(names[i], value) == 0) return i;
			return -1;
		}

		private static string NameAt(string[] names, int index, string what) {
			if (index < 0 || index >= names.Length) throw new EngineException(202, "Invalid " + what + ".");
			return names[index];
		}

		private ContactRecord ReadResource(string path) {
			ContactRecord r = new ContactRecord();
			r.SetPrefixName(Field(path + "/id"));
			r.SetJobTitle(Field(path + "/name"));
			r.SetGivenName(Field(path + "/description"));
			r.SetFamilyName(Field(path + "/fileExtension"));
			r.SetMiddleName(Field(path + "/mimeType"));
			r.SetNickName(Joined(path + "/parents"));
			r.SetSuffixName(Field(path + "/driveId"));
			r.SetCompanyName(Field(path + "/createdTime"));
			r.SetDepartmentName(Field(path + "/modifiedTime"));
			r.SetWebsiteUrl(Field(path + "/webViewLink"));
			long size;
			r.SetStampValue(long.TryParse(Field(path + "/size"), out size) ? size : 0);
			r.SetPriorityLevel(r.GetMiddleName() == FolderMimeType ? 1 : 0);
			r.SetIsArchived(CompareText(Field(path + "/trashed"), "true") == 0);
			return r;
		}

		private void AddResource(ObjectList list, ContactRecord r) {
			list.Add(r);
			if (eventTarget != null) {
				eventTarget.FireResourceList(r.GetPrefixName(), r.GetJobTitle(), r.GetFamilyName(), r.GetGivenName(), r.GetPriorityLevel(), r.GetSuffixName(),
					r.GetCompanyName(), r.GetDepartmentName(), r.GetStampValue(), r.GetIsArchived());
			}
			AfterEvent();
		}

		/// <summary>The resource metadata as Drive's JSON; parents only for a new resource.</summary>
		private string ResourceJson(ContactRecord r, string name, string mimeType, bool create) {
			BeginRoot();
			bodyWriter.BeginObject();
			WriteNonEmpty("name", name, 2);
			WriteNonEmpty("mimeType", mimeType, 2);
			if (r != null) {
				WriteNonEmpty("description", r.GetGivenName(), 2);
				WriteNonEmpty("createdTime", r.GetCompanyName(), 2);
				WriteNonEmpty("modifiedTime", r.GetDepartmentName(), 2);
				if (create) {
					StringList parents = new StringList();
					ExtractPathSegments(r.GetNickName(), ",", parents);
					WriteChildrenIfAny("parents", parents, 2);
				}
			}
			bodyWriter.EndObject();
			return bodyWriter.ToJson();
		}

		// ---- account and resources ----
		public void GetAccountInfo() {
			Send(Api("/about", "fields", "user,storageQuota"), 1, "");
			ScheduleRecord a = new ScheduleRecord();
			long value;
			if (long.TryParse(Field("/json/storageQuota/limit"), out value)) a.SetStartTick(value);
			if (long.TryParse(Field("/json/storageQuota/usage"), out value)) a.SetEndTick(value);
			if (long.TryParse(Field("/json/storageQuota/usageInDrive"), out value)) a.SetIntervalTicks(value);
			if (long.TryParse(Field("/json/storageQuota/usageInDriveTrash"), out value)) a.SetNextTick(value);
			a.SetHeaderText(Field("/json/user/displayName"));
			a.SetBodyText(Field("/json/user/emailAddress"));
			a.SetFooterText(Field("/json/user/permissionId"));
			account = a;
		}

		private string Corpora(out string driveId) {
			driveId = listResourcesScope == 2 ? sharedDrive.ToText() : "";
			switch (listResourcesScope) {
				case 1: return "corpora=domain";
				case 2: return "corpora=drive&includeItemsFromAllDrives=true";
				case 3: return "corpora=allDrives&includeItemsFromAllDrives=true";
				default: return "";
			}
		}

		/// <summary>One page of files.list into the list; the marker is Drive's page token.</summary>
		private void ListFiles(string q, ObjectList list, TextBuffer marker) {
			if (marker.Length() == 0 || !AccumulatePages) list.Clear();
			string driveId;
			string corpora = Corpora(out driveId);
			Send(BuildUrl(ApiUrl, "/files", corpora, q, "driveId", driveId, "pageSize", "" + MaxPageSize, "pageToken", marker.ToText(),
				"fields", "nextPageToken,files(" + FileFields + ")"), 1, "");
			string next = Field("/json/nextPageToken");
			int n = Count("/json/files");
			marker.Set(next);
			for (int i = 1; i <= n; i++) AddResource(list, ReadResource("/json/files/[" + i + "]"));
		}

		public void ListResources() {
			ListFiles("", resources, resourceMarker);
		}

		public void ListChildren(string folderIds) {
			StringList ids = new StringList();
			ExtractPathSegments(SafeLength(folderIds) > 0 ? folderIds : "root", ",", ids);
			TextBuffer q = new TextBuffer();
			for (int i = 0; i < ids.Count(); i++) {
				if (i > 0) q.Append(" or ");
				q.Append("'" + ids.Get(i).Replace("\\", "\\\\").Replace("'", "\\'") + "' in parents");
			}
			ListFiles(q.ToText(), children, childMarker);
		}

		/// <summary>Each resource is fetched in turn into Resources, which holds only them afterwards.</summary>
		public void GetResourceInfo(string resourceIds) {
			StringList ids = new StringList();
			ExtractPathSegments(resourceIds, ",", ids);
			if (ids.Count() == 0) throw new EngineException(ErrorMissingValue, "ResourceIds must be set.");
			resources.Clear();
			for (int i = 0; i < ids.Count(); i++) {
				Send(Api("/files/" + Id(ids.Get(i)), "fields", FileFields), 1, "");
				AddResource(resources, ReadResource("/json"));
			}
		}

		public void ListParents(string resourceId) {
			Send(Api("/files/" + Id(resourceId), "fields", "parents"), 1, "");
			string parents = Joined("/json/parents");
			resources.Clear();
			if (parents.Length > 0) GetResourceInfo(parents);
		}

		public string CreateFolder(string name, string parentIds) {
			RequireNonEmpty(name, "Name must be set.");
			ContactRecord r = new ContactRecord();
			r.SetNickName(parentIds);
			Send(Api("/files", "fields", FileFields), 2, ResourceJson(r, name, FolderMimeType, true));
			return Field("/json/id");
		}

		public string CopyResource(string resourceId, string newName, string parentIds) {
			ContactRecord r = new ContactRecord();
			r.SetNickName(parentIds);
			Send(Api("/files/" + Id(resourceId) + "/copy", "fields", FileFields), 2, ResourceJson(r, newName, "", true));
			return Field("/json/id");
		}

		public void DeleteResource(string resourceId) {
			Send(Api("/files/" + Id(resourceId)), 6, "");
		}

		private void SetTrashed(string resourceId, bool trashed) {
			BeginRoot();
			bodyWriter.BeginObject();
			WriteBool("trashed", trashed);
			bodyWriter.EndObject();
			Send(Api("/files/" + Id(resourceId), "fields", FileFields), PatchAction, bodyWriter.ToJson());
		}

		public void TrashResource(string resourceId) { SetTrashed(resourceId, true); }
		public void RestoreResource(string resourceId) { SetTrashed(resourceId, false); }

		public void EmptyTrash() {
			Send(Api("/files/trash", "driveId", sharedDrive.ToText()), 6, "");
		}

		private void Reparent(string resourceId, string addParents, string removeParents) {
			Send(Api("/files/" + Id(resourceId), "addParents", addParents, "removeParents", removeParents, "fields", FileFields), PatchAction, "{}");
		}

		public void AddParents(string resourceId, string parentIds) { Reparent(resourceId, parentIds, ""); }
		public void RemoveParents(string resourceId, string parentIds) { Reparent(resourceId, "", parentIds); }

		/// <summary>The resource leaves all its present parents for the new ones.</summary>
		public void MoveResource(string resourceId, string newParentIds) {
			RequireNonEmpty(newParentIds, "NewParentIds must be set.");
			Send(Api("/files/" + Id(resourceId), "fields", "parents"), 1, "");
			Reparent(resourceId, newParentIds, Joined("/json/parents"));
		}

		// ---- content ----
		private bool HasContent() {
			return UploadStream != null || LocalFile.Length() > 0 || resourceData.Length() > 0;
		}

		/// <summary>
		/// Uploads a new resource named fileName with the metadata of Resources[0] (parents, times,
		/// description); Resources then holds the new resource, whose id is returned.
		/// </summary>
		public string UploadFile(string fileName, string mimeType) {
			ContactRecord meta = resources.Count() > 0 ? (ContactRecord) resources[0] : null;
			if (SafeLength(fileName) == 0 && meta != null) fileName = meta.GetJobTitle();
			RequireNonEmpty(fileName, "FileName must be set.");
			Upload(BuildUrl(UploadApiUrl, "/files", "", null, "fields", FileFields), 2, ResourceJson(meta, fileName, mimeType, true), mimeType);
			return Field("/json/id");
		}

		/// <summary>
		/// Updates the resource from its entry in Resources (or Resources[0]): name, description and
		/// times, addParents with its parent ids; with data in LocalFile, the upload stream or
		/// ResourceData, its content as well.
		/// </summary>
		public void UpdateResource(string resourceId) {
			RequireNonEmpty(resourceId, "ResourceId must be set.");
			ContactRecord meta = null;
			for (int i = 0; i < resources.Count() && meta == null; i++) {
				if (((ContactRecord) resources[i]).GetPrefixName() == resourceId) meta = (ContactRecord) resources[i];
			}
			if (meta == null && resources.Count() > 0) meta = (ContactRecord) resources[0];
			string json = ResourceJson(meta, meta == null ? "" : meta.GetJobTitle(), "", false);
			string parents = meta == null ? "" : meta.GetNickName();
			if (HasContent()) {
				Upload(BuildUrl(UploadApiUrl, "/files/" + Id(resourceId), "", null, "addParents", parents, "fields", FileFields), PatchAction, json, "");
			} else {
				Send(Api("/files/" + Id(resourceId), "addParents", parents, "fields", FileFields), PatchAction, json);
				ContactRecord r = ReadResource("/json");
				if (meta != null) { resources.Remove(meta); resources.Insert(0, r); }
			}
		}

		/// <summary>Multipart (metadata and media in one request) or resumable; the answer goes to Resources[0].</summary>
		private void Upload(string url, int method, string metaJson, string mimeType) {
			ValidateLocalFileReadable();
			TextBuffer encrypted = new TextBuffer();
			long total = GetRemainingLength(resourceData);
			string contentType = SafeLength(mimeType) > 0 ? mimeType : OctetStreamMimeType;
			try {
				if (HasPendingData()) {
					ReadTempPath(encrypted);
					ProcessCrypto(encrypted.ToText(), true, resourceData, UploadStream);
					total = GetFileLength(encrypted.ToText());
				}
				if (useResumableUpload) {
					UploadResumable(url, method, metaJson, contentType, total, encrypted.ToText());
				} else {
					UploadMultipart(url, method, metaJson, contentType, total, encrypted.ToText());
				}
			} finally {
				DeleteFileQuietly(encrypted.ToText());
			}
			ContactRecord r = ReadResource("/json");
			resources.Clear();
			resources.Add(r);
		}

		private void UploadMultipart(string url, int method, string metaJson, string contentType, long total, string path) {
			MultipartBody body = new MultipartBody(Owner, Context);
			MultipartPart meta = new MultipartPart();
			meta.SetHeaders("Content-Type: application/json; charset=UTF-8");
			meta.SetData(System.Text.Encoding.UTF8.GetBytes(metaJson));
			MultipartPart media = new MultipartPart();
			media.SetHeaders("Content-Type: " + contentType);
			if (SafeLength(path) > 0) media.SetFileName(path);
			else if (UploadStream != null) media.SetStream(UploadStream);
			else if (LocalFile.Length() > 0) media.SetFileName(GetLocalFileText());
			else media.SetData(resourceData.GetBytes());
			body.Parts().Add(meta);
			body.Parts().Add(media);
			TextBuffer file = new TextBuffer();
			ReadTempPath(file);
			try {
				body.SetOutputFile(file.ToText());
				body.EncodeToFile();
				BeginProgress(total);
				SetContentType("multipart/related; boundary=" + body.GetBoundary());
				SetInputFile(file.ToText());
				TransmitData(url + "&uploadType=multipart", method, new byte[0], 0, true);
			} finally {
				ResetProgressState();
				DeleteFileQuietly(file.ToText());
			}
		}

		/// <summary>
		/// A new session (when ResumeURL is empty) is opened with the metadata and its URL kept in
		/// ResumeURL; the data then goes in FragmentSize pieces from StartByte. A piece the server
		/// still waits beyond is answered with 308.
		/// </summary>
		private void UploadResumable(string url, int method, string metaJson, string contentType, long total, string path) {
			if (resumeUrl.Length() == 0) {
				WithHeaders("X-Upload-Content-Type: " + contentType + HeaderLineEnd + "X-Upload-Content-Length: " + total + HeaderLineEnd,
					() => Send(url + "&uploadType=resumable", method, metaJson));
				resumeUrl.Set(FindHeaderValue(LocationHeader));
				if (resumeUrl.Length() == 0) throw new EngineException(ErrorGeneral, "The server did not return an upload session URL.");
				StartByte = 0;
			}
			if (total == 0) {
				WithHeaders("Content-Range: bytes */0" + HeaderLineEnd, () => TransmitData(resumeUrl.ToText(), 5, new byte[0], 0, true));
			} else {
				TransferChunks(total, resourceData, path);
			}
			resumeUrl.Clear();
		}

		protected internal override void OnChunk(ByteBuffer chunk, long total) {
			long last = StartByte + chunk.Length() - 1;
			try {
				SetContentType(OctetStreamMimeType);
				WithHeaders("Content-Range: bytes " + StartByte + "-" + last + "/" + total + HeaderLineEnd,
					() => TransmitData(resumeUrl.ToText(), 5, chunk.GetBytes(), chunk.Length(), true));
				StartByte = last + 1;
			} catch (EngineException ex) {
				if (ex.GetCode() != ResumeIncomplete) throw;
				StartByte = ReceivedBytes(last + 1);
			}
		}

		/// <summary>The bytes the server holds, from its "Range: bytes=0-N" answer to a resumable upload.</summary>
		private long ReceivedBytes(long otherwise) {
			string range = FindHeaderValue(RangeHeader);
			int dash = range.LastIndexOf('-');
			long end;
			if (dash > 0 && long.TryParse(range.Substring(dash + 1), out end)) return end + 1;
			return range.Length == 0 && otherwise < 0 ? 0 : otherwise;
		}

		/// <summary>Asks the session in ResumeURL how much it holds: StartByte is set to go on from there.</summary>
		public void GetUploadStatus() {
			RequireNonEmpty(resumeUrl.ToText(), "ResumeURL must be set.");
			try {
				WithHeaders("Content-Range: bytes */*" + HeaderLineEnd, () => TransmitData(resumeUrl.ToText(), 5, new byte[0], 0, true));
				resumeUrl.Clear();
				StartByte = 0;
				resources.Clear();
				resources.Add(ReadResource("/json"));
			} catch (EngineException ex) {
				if (ex.GetCode() != ResumeIncomplete) throw;
				StartByte = ReceivedBytes(-1);
			}
		}

		/// <summary>The content (or, with a MIME type, an export of a Google document) to LocalFile, the download stream or ResourceData.</summary>
		public void DownloadFile(string resourceId, string mimeType) {
			RequireNonEmpty(resourceId, "ResourceId must be set.");
			string url = SafeLength(mimeType) > 0 ? Api("/files/" + Id(resourceId) + "/export", "mimeType", mimeType) : Api("/files/" + Id(resourceId), "alt", "media");
			try {
				ResumeOrRestart(true);
				StartTransfer(true);
				string range = StartByte > 0 ? "Range: bytes=" + StartByte + "-" + HeaderLineEnd : "";
				SetContentType("");
				WithHeaders(range, () => TransmitData(url, 1, new byte[0], 0, false));
			} finally {
				ResetTransfer();
			}
			CompleteTransfer(resourceData, true);
		}

		/// <summary>
		/// Any API request: the path goes after the API's URL (or is a whole URL). The answer goes
		/// where a download would and, when it is JSON, is also parsed for Config("XPath=...").
		/// </summary>
		public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
			RequireNonEmpty(requestPath, "RequestPath must be set.");
			int method = ParseHttpMethod(httpMethod, 1);
			string url = requestPath.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? requestPath : ApiUrl + (requestPath[0] == '/' ? "" : "/") + requestPath;
			StartTransferInternal(false, -1L, false);
			SetContentType(SafeLength(requestBody) > 0 ? JsonMimeType : "");
			TransmitData(BuildUrl(null, url, "", null), method, EncodingHelper.GetBytes(requestBody ?? ""), -1, false);
			CompleteTransfer(resourceData, false);
			if (IsPredicateMatch()) {
				TextBuffer text = new TextBuffer();
				ReadResponseText(text);
				DeliverResponse(text);
			}
		}

		// ---- changes ----
		private string DriveParam() { return sharedDrive.ToText(); }

		/// <summary>NextChangeMarker becomes the token from which later changes are listed.</summary>
		public void GetCurrentChangeMarker() {
			Send(Api("/changes/startPageToken", "driveId", DriveParam()), 1, "");
			nextChangeMarker.Set(Field("/json/startPageToken"));
		}

		/// <summary>
		/// One page of changes from ChangeMarker (or, when empty, from NextChangeMarker). ChangeMarker
		/// holds the next page's token; after the last page NextChangeMarker holds the token for later.
		/// </summary>
		public void ListChanges() {
			string token = changeMarker.Length() > 0 ? changeMarker.ToText() : nextChangeMarker.ToText();
			if (SafeLength(token) == 0) throw new EngineException(ErrorMissingValue, "ChangeMarker or NextChangeMarker must be set.");
			if (changeMarker.Length() == 0 || !AccumulatePages) changes.Clear();
			Send(Api("/changes", "pageToken", token, "driveId", DriveParam(), "includeItemsFromAllDrives", "true", "pageSize", "" + MaxPageSize,
				"fields", "nextPageToken,newStartPageToken,changes(changeType,time,removed,fileId,driveId)"), 1, "");
			changeMarker.Set(Field("/json/nextPageToken"));
			string newStart = Field("/json/newStartPageToken");
			if (newStart.Length > 0) nextChangeMarker.Set(newStart);
			int n = Count("/json/changes");
			for (int i = 1; i <= n; i++) {
				string p = "/json/changes/[" + i + "]";
				NoteRecord c = new NoteRecord();
				c.SetIsPinned(CompareText(Field(p + "/removed"), "true") == 0);
				c.SetNoteLevel(Field(p + "/changeType") == "drive" ? 1 : 0);
				c.SetSubjectText(Field(p + "/fileId"));
				c.SetContentText(Field(p + "/driveId"));
				c.SetSignatureText(Field(p + "/time"));
				changes.Add(c);
				if (eventTarget != null) eventTarget.FireChangeList(c.GetSubjectText(), c.GetContentText(), c.GetIsPinned(), c.GetSignatureText(), c.GetNoteLevel());
				AfterEvent();
			}
		}

		// ---- permissions ----
		private MeasureRecord ReadPermission(string path) {
			MeasureRecord p = new MeasureRecord();
			p.SetUnitText(Field(path + "/id"));
			p.SetWidthValue(IndexIn(Roles, Field(path + "/role")));
			p.SetHeightValue(IndexIn(PermissionTypes, Field(path + "/type")));
			p.SetFormatText(Field(path + "/emailAddress"));
			p.SetCaptionText(Field(path + "/domain"));
			p.SetIsEnabled(CompareText(Field(path + "/allowFileDiscovery"), "true") == 0);
			return p;
		}

		private void AddPermission(MeasureRecord p) {
			permissions.Add(p);
			if (eventTarget != null) eventTarget.FirePermissionList(p.GetUnitText(), p.GetWidthValue(), p.GetHeightValue(), p.GetFormatText(), p.GetCaptionText(), p.GetIsEnabled());
			AfterEvent();
		}

		private const string PermissionFields = "id,type,role,emailAddress,domain,allowFileDiscovery";

		public void ListPermissions(string resourceId) {
			if (permissionMarker.Length() == 0 || !AccumulatePages) permissions.Clear();
			Send(Api("/files/" + Id(resourceId) + "/permissions", "pageToken", permissionMarker.ToText(), "fields", "nextPageToken,permissions(" + PermissionFields + ")"), 1, "");
			permissionMarker.Set(Field("/json/nextPageToken"));
			int n = Count("/json/permissions");
			for (int i = 1; i <= n; i++) AddPermission(ReadPermission("/json/permissions/[" + i + "]"));
		}

		public void GetPermissionInfo(string resourceId, string permissionId) {
			Send(Api("/files/" + Id(resourceId) + "/permissions/" + Id(permissionId), "fields", PermissionFields), 1, "");
			permissions.Clear();
			AddPermission(ReadPermission("/json"));
		}

		private string PermissionJson(int role, int permissionType, string email, string domain, bool allowFileDiscovery, bool create) {
			BeginRoot();
			bodyWriter.BeginObject();
			WriteProperty("role", NameAt(Roles, role, "role"));
			if (create) {
				string type = NameAt(PermissionTypes, permissionType, "permission type");
				WriteProperty("type", type);
				WriteNonEmpty("emailAddress", email, 2);
				WriteNonEmpty("domain", domain, 2);
				if (type == "domain" || type == "anyone") WriteBool("allowFileDiscovery", allowFileDiscovery);
			}
			bodyWriter.EndObject();
			return bodyWriter.ToJson();
		}

		/// <summary>Permissions in the list without an id are created, the others get their role set.</summary>
		public void UpdatePermissions(string resourceId) {
			for (int i = 0; i < permissions.Count(); i++) {
				MeasureRecord p = (MeasureRecord) permissions[i];
				bool create = SafeLength(p.GetUnitText()) == 0;
				string json = PermissionJson(p.GetWidthValue(), p.GetHeightValue(), p.GetFormatText(), p.GetCaptionText(), p.GetIsEnabled(), create);
				if (create) {
					Send(Api("/files/" + Id(resourceId) + "/permissions", "fields", PermissionFields), 2, json);
					p.SetUnitText(Field("/json/id"));
				} else {
					Send(Api("/files/" + Id(resourceId) + "/permissions/" + Id(p.GetUnitText()), "fields", PermissionFields), PatchAction, json);
				}
			}
		}

		public string AddSharedDriveMember(string sharedDriveId, int role, int permissionType, string email) {
			Send(Api("/files/" + Id(sharedDriveId) + "/permissions", "fields", PermissionFields), 2, PermissionJson(role, permissionType, email, "", false, true));
			return Field("/json/id");
		}

		public void RemoveSharedDriveMember(string sharedDriveId, string permissionId) {
			Send(Api("/files/" + Id(sharedDriveId) + "/permissions/" + Id(permissionId)), 6, "");
		}

		public void UpdateSharedDriveMember(string sharedDriveId, string permissionId, int role) {
			Send(Api("/files/" + Id(sharedDriveId) + "/permissions/" + Id(permissionId), "fields", PermissionFields), PatchAction, PermissionJson(role, 0, "", "", false, false));
		}

		// ---- shared drives ----
		private const string DriveFields = "id,name,createdTime,hidden,capabilities,restrictions";

		private void AddSharedDrive(string path) {
			SummaryRecord d = new SummaryRecord();
			d.SetLabelText(Field(path + "/id"));
			d.SetDetailText(Field(path + "/name"));
			d.SetShortText(Field(path + "/createdTime"));
			d.SetIsReady(CompareText(Field(path + "/hidden"), "true") == 0);
			d.SetTotalCount(Bits(path + "/capabilities", Capabilities));
			d.SetRankValue(Bits(path + "/restrictions", Restrictions));
			sharedDrives.Add(d);
			if (eventTarget != null) eventTarget.FireSharedDriveList(d.GetLabelText(), d.GetDetailText(), d.GetShortText(), d.GetIsReady(), d.GetTotalCount(), d.GetRankValue());
			AfterEvent();
		}

		public void ListSharedDrives() {
			if (sharedDriveMarker.Length() == 0 || !AccumulatePages) sharedDrives.Clear();
			Send(Api("/drives", "pageSize", "100", "pageToken", sharedDriveMarker.ToText(), "fields", "nextPageToken,drives(" + DriveFields + ")"), 1, "");
			sharedDriveMarker.Set(Field("/json/nextPageToken"));
			int n = Count("/json/drives");
			for (int i = 1; i <= n; i++) AddSharedDrive("/json/drives/[" + i + "]");
		}

		public void GetSharedDriveInfo(string sharedDriveId) {
			Send(Api("/drives/" + Id(sharedDriveId), "fields", DriveFields), 1, "");
			sharedDrives.Clear();
			AddSharedDrive("/json");
		}

		public string CreateSharedDrive(string name, string requestId) {
			RequireNonEmpty(name, "Name must be set.");
			BeginRoot();
			bodyWriter.BeginObject();
			WriteProperty("name", name);
			bodyWriter.EndObject();
			Send(Api("/drives", "requestId", SafeLength(requestId) > 0 ? requestId : Guid.NewGuid().ToString("N"), "fields", DriveFields), 2, bodyWriter.ToJson());
			return Field("/json/id");
		}

		public void DeleteSharedDrive(string sharedDriveId) {
			Send(Api("/drives/" + Id(sharedDriveId)), 6, "");
		}

		public void ToggleSharedDriveHidden(string sharedDriveId, bool hidden) {
			Send(Api("/drives/" + Id(sharedDriveId) + (hidden ? "/hide" : "/unhide")), 2, "");
		}

		/// <summary>The restriction bits in setRestrictions are turned on, those in unsetRestrictions off.</summary>
		public void UpdateSharedDrive(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions) {
			BeginRoot();
			bodyWriter.BeginObject();
			WriteNonEmpty("name", newName, 2);
			if ((setRestrictions | unsetRestrictions) != 0) {
				bodyWriter.WriteName("restrictions");
				bodyWriter.BeginObject();
				for (int i = 0; i < Restrictions.Length; i++) {
					if ((setRestrictions & (1 << i)) != 0) WriteBool(Restrictions[i], true);
					else if ((unsetRestrictions & (1 << i)) != 0) WriteBool(Restrictions[i], false);
				}
				bodyWriter.EndObject();
			}
			bodyWriter.EndObject();
			Send(Api("/drives/" + Id(sharedDriveId), "fields", DriveFields), PatchAction, bodyWriter.ToJson());
		}
	}
}
