using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace App.Crypto {
	/// <summary>
	/// The S3-style storage engine behind Amazons3 (ComponentCore2), Googlestorage
	/// (CloudStorageConfiguration) and Ibmstorage (MultipartTransferConfiguration), over CoreTransfer.
	/// Requests go to the provider's host (or to Config("URL=...")), virtual-hosted or path-style, and
	/// are signed with the access and secret keys: AWS Signature V4 for Amazon and IBM, the HMAC
	/// (V2) form for Google's interoperable XML API; with no secret key the Authorization value is
	/// sent as it is (Google OAuth). Listings come back as XML and are read with System.Xml into the
	/// bucket (TBucket), object (TObject) and part (TPart) lists, each entry also told to the owner
	/// through its events. The subclass makes the records and holds the three lists.
	/// </summary>
	internal abstract partial class TransferHandlerBase<TBucket, TObject, TPart> : CoreTransfer
		where TBucket : UploadPart where TObject : FragmentState where TPart : PartState {
		public const int ErrorMissingValue = 602;
		public const int ErrorOperationNotAllowed = 603;
		public const int ErrorOverwriteDenied = 610;
		public const int ProviderAmazonS3 = 0;
		public const int ProviderGoogleStorage = 2;
		public const int ProviderIbmStorage = 7;
		/// <summary>The canned ACLs by AccessPolicy number.</summary>
		private static readonly string[] AclNames = { "private", "public-read", "public-read-write", "authenticated-read", "bucket-owner-read", "bucket-owner-full-control" };

		private int provider;
		private IGooglestorageEvents events;
		private string accessKey = "", secretKey = "", bucket = "", region = "", signingRegion = "", url = "", projectId = "";
		private string userAuthorization = "", userContentType = "", userOtherHeaders = "", contentDisposition = "";
		private string localFile = "", objectPrefix = "", objectDelimiter = "", objectMarker = "", versionMarker = "", partMarker = "", versionId = "", range = "";
		private string encryptionPassword = "";
		private int accessPolicy, encryptionAlgorithm, followRedirects;
		private bool overwrite, useSSL = true, useVirtualHosting = true, versioningEnabled, autoDetectSigningRegion = true, encodeSlash = true, sendObjectACLs = true, keepAlive = true;
		private long startByte;
		private byte[] objectData = new byte[0];
		private SharedCore.StreamAdapter downloadStream, uploadStream;
		private SharedCore.ObjectList metadata = new SharedCore.ObjectList();
		private SharedCore.ObjectList queryParams = new SharedCore.ObjectList();
		private bool interrupted;
		/// <summary>The storage class name sent with new objects and buckets ("" for the default).</summary>
		protected internal TextBuffer storageClassName = new TextBuffer();

		protected TransferHandlerBase(object owner, object context, int provider) : base(owner, context) {
			this.provider = provider;
			// Google Storage addresses buckets by path unless told otherwise; the others by host name
			useVirtualHosting = provider != ProviderGoogleStorage;
			events = owner as IGooglestorageEvents;
		}

		// ---- what the subclass supplies: the records and the bucket, object and part lists ----
		protected internal abstract TBucket CreateSettings();
		protected internal abstract TObject CreateEntry();
		protected internal abstract TPart CreateItem();
		protected internal abstract SharedCore.ObjectList GetAccessOptions();
		protected internal abstract SharedCore.ObjectList GetTransferOptions();
		protected internal abstract SharedCore.ObjectList GetUploadOptions();
		public virtual void OnFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }
		public virtual void OnPartList(int partNumber, string objectName, string lastModified, long size, string etag, string ownerId, string ownerName) { }

		// ---- settings ----
		protected internal override string ReadConfiguration(ArgumentReader r) { return GetPropertyValue(r); }

		protected internal virtual string GetPropertyValue(ArgumentReader r) {
			if (r.Is("URL")) {
				if (r.IsQuery()) return url;
				url = r.GetString().Trim();
			} else if (r.Is("AccessKey")) {
				if (r.IsQuery()) return accessKey;
				SetAccessKey(r.GetString());
			} else if (r.Is("SecretKey")) {
				if (r.IsQuery()) return secretKey;
				SetSecretKey(r.GetString());
			} else if (r.Is("AutoDetectSigningRegion")) {
				if (r.IsQuery()) return autoDetectSigningRegion ? "True" : "False";
				autoDetectSigningRegion = r.GetBool();
			} else if (r.Is("EncodeSlashInObjectName")) {
				if (r.IsQuery()) return encodeSlash ? "True" : "False";
				encodeSlash = r.GetBool();
			} else if (r.Is("SendObjectACLs")) {
				if (r.IsQuery()) return sendObjectACLs ? "True" : "False";
				sendObjectACLs = r.GetBool();
			} else if (r.Is("KeepAlive")) {
				if (r.IsQuery()) return keepAlive ? "True" : "False";
				keepAlive = r.GetBool();
			} else if (r.Is("StorageClass")) {
				if (r.IsQuery()) return storageClassName.ToText();
				storageClassName.Set(r.GetString());
			} else {
				return base.ReadConfiguration(r);
			}
			return "";
		}

		public string GetAccessKey() { return accessKey; }
		public void SetAccessKey(string value) { accessKey = value ?? ""; }
		public string GetSecretKey() { return secretKey; }
		public void SetSecretKey(string value) { secretKey = value ?? ""; }
		public int GetAccessPolicy() { return accessPolicy; }
		public void SetAccessPolicy(int value) { if (value < 0 || value >= AclNames.Length) throw new EngineException(202, "Invalid AccessPolicy value."); accessPolicy = value; }
		public string GetBucket() { return bucket; }
		public void SetBucket(string value) { bucket = value ?? ""; }
		public string GetRegion() { return region; }
		public void SetRegion(string value) { region = value ?? ""; signingRegion = ""; }
		public string GetProjectId() { return projectId; }
		public void SetProjectId(string value) { projectId = value ?? ""; }
		public new string GetAuthorization() { return userAuthorization; }
		public new void SetAuthorization(string value) { userAuthorization = value ?? ""; }
		public new string GetContentType() { return userContentType; }
		public new void SetContentType(string value) { userContentType = value ?? ""; }
		public new string GetOtherHeaders() { return userOtherHeaders; }
		public new void SetOtherHeaders(string value) { userOtherHeaders = value ?? ""; }
		public string GetContentDisposition() { return contentDisposition; }
		public void SetContentDisposition(string value) { contentDisposition = value ?? ""; }
		public int GetEncryptionAlgorithm() { return encryptionAlgorithm; }
		public void SetEncryptionAlgorithm(int value) { encryptionAlgorithm = value; }
		public string GetEncryptionPassword() { return encryptionPassword; }
		public void SetEncryptionPassword(string value) { encryptionPassword = value ?? ""; }
		public int GetFollowRedirects() { return followRedirects; }
		public void SetFollowRedirects(int value) { followRedirects = value; }
		public string GetLocalFile() { return localFile; }
		public void SetLocalFile(string value) { localFile = value ?? ""; }
		public bool GetOverwrite() { return overwrite; }
		public void SetOverwrite(bool value) { overwrite = value; }
		public byte[] GetObjectData() { return objectData; }
		public void SetObjectData(byte[] value) { objectData = value ?? new byte[0]; }
		public string GetObjectPrefix() { return objectPrefix; }
		public void SetObjectPrefix(string value) { objectPrefix = value ?? ""; }
		public string GetObjectDelimiter() { return objectDelimiter; }
		public void SetObjectDelimiter(string value) { objectDelimiter = value ?? ""; }
		public string GetObjectMarker() { return objectMarker; }
		public void SetObjectMarker(string value) { objectMarker = value ?? ""; }
		public string GetVersionMarker() { return versionMarker; }
		public void SetVersionMarker(string value) { versionMarker = value ?? ""; }
		public string GetPartMarker() { return partMarker; }
		public void SetPartMarker(string value) { partMarker = value ?? ""; }
		public string GetVersionId() { return versionId; }
		public void SetVersionId(string value) { versionId = value ?? ""; }
		public bool GetVersioningEnabled() { return versioningEnabled; }
		public void SetVersioningEnabled(bool value) { versioningEnabled = value; }
		public string GetRange() { return range; }
		public void SetRange(string value) { range = value ?? ""; }
		public long GetStartByte() { return startByte; }
		public void SetStartByte(long value) { startByte = value; }
		public bool GetUseSSL() { return useSSL; }
		public void SetUseSSL(bool value) { useSSL = value; }
		public bool GetUseVirtualHosting() { return useVirtualHosting; }
		public void SetUseVirtualHosting(bool value) { useVirtualHosting = value; }
		public void SetDownloadStream(SharedCore.StreamAdapter value) { downloadStream = value; }
		public void SetUploadStream(SharedCore.StreamAdapter value) { uploadStream = value; }
		public SharedCore.ObjectList GetBuckets() { return GetAccessOptions(); }
		public SharedCore.ObjectList GetObjects() { return GetTransferOptions(); }
		public SharedCore.ObjectList GetParts() { return GetUploadOptions(); }
		public SharedCore.ObjectList GetMetadata() { return metadata; }
		public SharedCore.ObjectList GetQueryParams() { return queryParams; }

		public void AddMetadata(string name, string value) { metadata.Add(new StringPair(name, value)); }
		public void AddQueryParam(string name, string value) { queryParams.Add(new StringPair(name, value)); }
		/// <summary>An error from a user's event handler stops the running request with it.</summary>
		public void ReportError(EngineException e) { RaiseEventError(e); }
		public void RaiseError(EngineException e) { RaiseEventError(e); }
		/// <summary>Requests run synchronously on the caller's thread: there are no queued events to dispatch.</summary>
		public void DoEvents() { }

		public override void Interrupt() { interrupted = true; base.Interrupt(); }

		/// <summary>Clears the per-request settings, the added query parameters too: the connectors add
		/// one (e.g. "acl") for a request and rely on ResetHeaders to stop it going with the next.</summary>
		public void ResetHeaders() {
			userContentType = contentDisposition = userOtherHeaders = range = "";
			queryParams.Clear();
		}

		public override void Reset() {
			base.Reset();
			ResetHeaders();
			userAuthorization = localFile = objectPrefix = objectDelimiter = objectMarker = versionMarker = partMarker = versionId = "";
			startByte = 0;
			objectData = new byte[0];
			downloadStream = uploadStream = null;
			metadata.Clear();
			queryParams.Clear();
			GetAccessOptions().Clear();
			GetTransferOptions().Clear();
			GetUploadOptions().Clear();
		}

		// ---- events to the owner ----
		public override void EndTransfer(int direction) { if (events != null) events.FireEndTransfer(direction); }
		public override void OnError(int code, string description) { if (events != null) events.FireError(code, description); }
		public override void OnHeader(string field, string value) { if (events != null) events.FireHeader(field, value); }
		public override void OnLog(int logLevel, string message, string logType) { if (events != null) events.FireLog(logLevel, message, logType); }
		public override void OnStartTransfer(int direction) { if (events != null) events.FireStartTransfer(direction); }
		public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (events == null) return;
			events.FireTransfer(direction, bytesTransferred, percentDone, text);
			events.FireProgress(direction, bytesTransferred, TransferInfo[direction].ContentLength, percentDone);
		}

		// ---- buckets ----
		public void ListBuckets() {
			SharedCore.ObjectList list = GetAccessOptions();
			list.Clear();
			XmlDocument doc = SendXml("GET", "", "", null, null, null);
			XmlElement owner = Child(doc.DocumentElement, "Owner");
			string ownerId = Text(owner, "ID"), ownerName = Text(owner, "DisplayName");
			foreach (XmlElement b in Children(Child(doc.DocumentElement, "Buckets"), "Bucket")) {
				TBucket rec = NewBucket(Text(b, "Name"), Text(b, "CreationDate"), ownerId, ownerName);
				list.Add(rec);
				if (events != null) events.FireBucketList(rec.GetName(), rec.GetCreationDate(), ownerId, ownerName);
			}
		}

		private TBucket NewBucket(string name, string creationDate, string ownerId, string ownerName) {
			TBucket rec = CreateSettings();
			rec.Assign(name, creationDate, ownerId, ownerName);
			return rec;
		}

		public void CreateBucket() {
			RequireBucket();
			string body = "";
			string location = provider == ProviderAmazonS3 && region.Length > 0 && region != "us-east-1" ? region : provider == ProviderGoogleStorage ? region : "";
			if (location.Length > 0 || (provider == ProviderGoogleStorage && storageClassName.Length() > 0)) {
				body = "<CreateBucketConfiguration>" + (location.Length > 0 ? "<LocationConstraint>" + XmlEscape(location) + "</LocationConstraint>" : "")
					+ (provider == ProviderGoogleStorage && storageClassName.Length() > 0 ? "<StorageClass>" + XmlEscape(storageClassName.ToText()) + "</StorageClass>" : "") + "</CreateBucketConfiguration>";
			}
			List<string> h = new List<string>();
			if (sendObjectACLs) h.Add(HeaderPrefix() + "acl: " + AclNames[accessPolicy]);
			Send("PUT", bucket, "", null, h, body.Length > 0 ? Encoding.UTF8.GetBytes(body) : null, Target.Memory);
		}

		public void DeleteBucket() { RequireBucket(); Send("DELETE", bucket, "", null, null, null, Target.Memory); }

		/// <summary>True when the bucket answers, false when it does not exist; other errors throw.</summary>
		public bool BucketExists() {
			RequireBucket();
			try {
				Send("HEAD", bucket, "", null, null, null, Target.Memory);
				return true;
			} catch (EngineException e) {
				if (e.GetCode() == 404) return false;
				throw;
			}
		}

		/// <summary>The bucket's region; Amazon's empty answer is us-east-1 and "EU" is eu-west-1.</summary>
		public string GetBucketLocation() {
			RequireBucket();
			XmlDocument doc = SendXml("GET", bucket, "", Q("location", ""), null, null);
			string loc = doc.DocumentElement.InnerText.Trim();
			if (provider == ProviderAmazonS3) {
				if (loc.Length == 0) loc = "us-east-1";
				else if (loc == "EU") loc = "eu-west-1";
			}
			return loc;
		}

		public void UpdateBucketACL() {
			RequireBucket();
			Send("PUT", bucket, "", Q("acl", ""), new List<string> { HeaderPrefix() + "acl: " + AclNames[accessPolicy] }, null, Target.Memory);
		}

		// ---- listings ----
		/// <summary>
		/// One page of the bucket's objects under ObjectPrefix, grouped by ObjectDelimiter, from
		/// ObjectMarker on; ObjectMarker is left at the next page's marker, or empty after the last.
		/// </summary>
		public void ListObjects() {
			RequireBucket();
			SharedCore.ObjectList list = GetTransferOptions();
			list.Clear();
			List<KeyValuePair<string, string>> q = new List<KeyValuePair<string, string>>();
			if (objectPrefix.Length > 0) q.Add(new KeyValuePair<string, string>("prefix", objectPrefix));
			if (objectDelimiter.Length > 0) q.Add(new KeyValuePair<string, string>("delimiter", objectDelimiter));
			if (objectMarker.Length > 0) q.Add(new KeyValuePair<string, string>("marker", objectMarker));
			XmlDocument doc = SendXml("GET", bucket, "", q, null, null);
			interrupted = false;
			string last = "";
			foreach (XmlElement c in Children(doc.DocumentElement, "Contents")) {
				XmlElement owner = Child(c, "Owner");
				TObject rec = NewObject(Text(c, "Key"), Text(c, "ETag"), ParseLong(Text(c, "Size")), Text(c, "LastModified"), Text(owner, "ID"), Text(owner, "DisplayName"), Text(c, "StorageClass"), "");
				last = rec.GetName();
				list.Add(rec);
				TellObject(rec);
				if (interrupted) break;
			}
			foreach (XmlElement p in Children(doc.DocumentElement, "CommonPrefixes")) {
				if (interrupted) break;
				if (events != null) events.FirePrefixList(Text(p, "Prefix"));
			}
			bool truncated = Text(doc.DocumentElement, "IsTruncated") == "true";
			string next = Text(doc.DocumentElement, "NextMarker");
			objectMarker = truncated ? (next.Length > 0 ? next : last) : "";
		}

		/// <summary>One page of object versions and delete markers, from ObjectMarker and VersionMarker on.</summary>
		public void ListVersions() {
			RequireBucket();
			SharedCore.ObjectList list = GetTransferOptions();
			list.Clear();
			List<KeyValuePair<string, string>> q = Q("versions", "");
			if (objectPrefix.Length > 0) q.Add(new KeyValuePair<string, string>("prefix", objectPrefix));
			if (objectDelimiter.Length > 0) q.Add(new KeyValuePair<string, string>("delimiter", objectDelimiter));
			if (objectMarker.Length > 0) q.Add(new KeyValuePair<string, string>("key-marker", objectMarker));
			if (versionMarker.Length > 0) q.Add(new KeyValuePair<string, string>("version-id-marker", versionMarker));
			XmlDocument doc = SendXml("GET", bucket, "", q, null, null);
			interrupted = false;
			foreach (XmlNode n in doc.DocumentElement.ChildNodes) {
				XmlElement v = n as XmlElement;
				if (v == null || (v.LocalName != "Version" && v.LocalName != "DeleteMarker")) continue;
				XmlElement owner = Child(v, "Owner");
				TObject rec = NewObject(Text(v, "Key"), Text(v, "ETag"), ParseLong(Text(v, "Size")), Text(v, "LastModified"), Text(owner, "ID"), Text(owner, "DisplayName"), Text(v, "StorageClass"), Text(v, "VersionId"));
				rec.SetLatestVersion(Text(v, "IsLatest") == "true");
				rec.SetDeleted(v.LocalName == "DeleteMarker");
				list.Add(rec);
				TellObject(rec);
				if (interrupted) break;
			}
			foreach (XmlElement p in Children(doc.DocumentElement, "CommonPrefixes")) if (events != null && !interrupted) events.FirePrefixList(Text(p, "Prefix"));
			bool truncated = Text(doc.DocumentElement, "IsTruncated") == "true";
			objectMarker = truncated ? Text(doc.DocumentElement, "NextKeyMarker") : "";
			versionMarker = truncated ? Text(doc.DocumentElement, "NextVersionIdMarker") : "";
		}

		/// <summary>The multipart uploads in progress in the bucket, as objects with their upload id.</summary>
		public void ListMultipartUploads() {
			RequireBucket();
			SharedCore.ObjectList list = GetTransferOptions();
			list.Clear();
			List<KeyValuePair<string, string>> q = Q("uploads", "");
			if (objectPrefix.Length > 0) q.Add(new KeyValuePair<string, string>("prefix", objectPrefix));
			if (objectMarker.Length > 0) q.Add(new KeyValuePair<string, string>("key-marker", objectMarker));
			XmlDocument doc = SendXml("GET", bucket, "", q, null, null);
			foreach (XmlElement u in Children(doc.DocumentElement, "Upload")) {
				XmlElement owner = Child(u, "Owner");
				TObject rec = NewObject(Text(u, "Key"), "", 0, Text(u, "Initiated"), Text(owner, "ID"), Text(owner, "DisplayName"), Text(u, "StorageClass"), "");
				rec.SetUploadId(Text(u, "UploadId"));
				list.Add(rec);
				TellObject(rec);
			}
			objectMarker = Text(doc.DocumentElement, "IsTruncated") == "true" ? Text(doc.DocumentElement, "NextKeyMarker") : "";
		}

		private TObject NewObject(string name, string etag, long size, string lastModified, string ownerId, string ownerName, string storageClass, string version) {
			TObject rec = CreateEntry();
			rec.Assign(name, etag, size, lastModified, ownerId, storageClass, "", version);
			rec.SetOwnerName(ownerName);
			return rec;
		}

		private void TellObject(FragmentState o) {
			if (events != null) events.FireObjectList(o.GetName(), o.GetLastModified(), o.GetSize(), o.GetETag(), o.GetOwnerId(), o.GetOwnerName(), o.GetUploadId(), o.GetVersionId(), o.GetLatestVersion(), o.GetDeleted());
		}

		// ---- objects ----
		/// <summary>Downloads the object (or the VersionId version) to the download stream, LocalFile or ObjectData.</summary>
		public void GetObject(string objectName) {
			RequireBucket();
			List<KeyValuePair<string, string>> q = versionId.Length > 0 ? Q("versionId", versionId) : null;
			Send("GET", bucket, objectName, q, RangeHeader(), null, Target.Download);
		}

		public void GetTorrent(string objectName) {
			RequireBucket();
			Send("GET", bucket, objectName, Q("torrent", ""), null, null, Target.Download);
		}

		/// <summary>
		/// The object's size, date, ETag and content type into Objects (one entry) and its
		/// user metadata into Metadata, each entry also told by an event.
		/// </summary>
		public void GetObjectInfo(string objectName) {
			RequireBucket();
			List<KeyValuePair<string, string>> q = versionId.Length > 0 ? Q("versionId", versionId) : null;
			Send("HEAD", bucket, objectName, q, null, null, Target.Memory);
			string etag = "", modified = "", type = "", version = "", storage = "";
			long size = 0;
			metadata.Clear();
			string meta = HeaderPrefix() + "meta-";
			foreach (NamedHeader h in GetResponseHeaderList()) {
				string name = h.GetName().ToLowerInvariant();
				if (name == "etag") etag = h.GetValue();
				else if (name == "content-length") size = ParseLong(h.GetValue());
				else if (name == "last-modified") modified = IsoDate(h.GetValue());
				else if (name == "content-type") type = h.GetValue();
				else if (name == HeaderPrefix() + "version-id") version = h.GetValue();
				else if (name == HeaderPrefix() + "storage-class") storage = h.GetValue();
				else if (name.StartsWith(meta)) {
					metadata.Add(new StringPair(name.Substring(meta.Length), h.GetValue()));
					if (events != null) events.FireMetadataList(name.Substring(meta.Length), h.GetValue());
				}
			}
			SharedCore.ObjectList list = GetTransferOptions();
			list.Clear();
			TObject rec = CreateEntry();
			rec.Assign(objectName, etag, size, modified, "", storage, type, version);
			list.Add(rec);
			TellObject(rec);
		}

		/// <summary>Uploads the upload stream, LocalFile or ObjectData as the object, with ContentType, ContentDisposition, the ACL, storage class and Metadata.</summary>
		public void CreateObject(string objectName) {
			RequireBucket();
			Send("PUT", bucket, objectName, null, ObjectHeaders(true), null, Target.Upload);
		}

		public void DeleteObject(string objectName) {
			RequireBucket();
			List<KeyValuePair<string, string>> q = versionId.Length > 0 ? Q("versionId", versionId) : null;
			Send("DELETE", bucket, objectName, q, null, null, Target.Memory);
		}

		/// <summary>A server-side copy of the object in Bucket to destBucket/destObjectName; Metadata, when given, replaces the source's.</summary>
		public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
			RequireBucket();
			List<string> h = ObjectHeaders(false);
			h.Add(HeaderPrefix() + "copy-source: " + CopySource(srcObjectName));
			if (metadata.Size() > 0) h.Add(HeaderPrefix() + "metadata-directive: REPLACE");
			Send("PUT", string.IsNullOrEmpty(destBucket) ? bucket : destBucket, destObjectName, null, h, null, Target.Memory);
		}

		/// <summary>Google: joins the objects listed in Objects, in order, into one object.</summary>
		public void ComposeObjects(string composedObjectName) {
			RequireBucket();
			StringBuilder sb = new StringBuilder("<ComposeRequest>");
			foreach (FragmentState o in GetTransferOptions()) sb.Append("<Component><Name>").Append(XmlEscape(o.GetName())).Append("</Name></Component>");
			sb.Append("</ComposeRequest>");
			Send("PUT", bucket, composedObjectName, Q("compose", ""), ObjectHeaders(false), Encoding.UTF8.GetBytes(sb.ToString()), Target.Memory);
		}

		public void UpdateObjectACL(string objectName) {
			RequireBucket();
			Send("PUT", bucket, objectName, Q("acl", ""), new List<string> { HeaderPrefix() + "acl: " + AclNames[accessPolicy] }, null, Target.Memory);
		}

		/// <summary>Any request to the bucket (and object): the query parameters are sent, the reply goes to ObjectData.</summary>
		public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
			byte[] body = string.IsNullOrEmpty(requestBody) ? null : SharedCore.TextEncoding.GetBytes(requestBody, GetCharset());
			Send(string.IsNullOrEmpty(httpMethod) ? "GET" : httpMethod.ToUpperInvariant(), bucket, objectName ?? "", null, ObjectHeaders(false), body, Target.Memory);
			objectData = GetResponseBody();
		}

		/// <summary>A pre-signed URL for a GET of the object, valid for the given seconds.</summary>
		public string GetLink(string objectName, int expires) {
			RequireBucket();
			return Presign("GET", bucket, objectName, expires);
		}

		// ---- multipart upload ----
		public string StartMultipartUpload(string objectName) {
			RequireBucket();
			XmlDocument doc = SendXml("POST", bucket, objectName, Q("uploads", ""), ObjectHeaders(true), null);
			return Text(doc.DocumentElement, "UploadId");
		}

		/// <summary>Uploads one part from the upload stream, LocalFile or ObjectData.</summary>
		public void UploadPart(string objectName, int partNumber, string uploadId) {
			RequireBucket();
			List<KeyValuePair<string, string>> q = Q("partNumber", partNumber.ToString(CultureInfo.InvariantCulture));
			q.Add(new KeyValuePair<string, string>("uploadId", uploadId));
			Send("PUT", bucket, objectName, q, null, null, Target.Upload);
		}

		/// <summary>A part copied from an object of Bucket into destBucket's upload; Range, when set, limits the bytes copied.</summary>
		public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			RequireBucket();
			List<KeyValuePair<string, string>> q = Q("partNumber", destPartNumber.ToString(CultureInfo.InvariantCulture));
			q.Add(new KeyValuePair<string, string>("uploadId", destUploadId));
			List<string> h = new List<string> { HeaderPrefix() + "copy-source: " + CopySource(srcObjectName) };
			if (range.Length > 0) h.Add(HeaderPrefix() + "copy-source-range: bytes=" + range);
			Send("PUT", string.IsNullOrEmpty(destBucket) ? bucket : destBucket, destObjectName, q, h, null, Target.Memory);
		}

		/// <summary>The parts uploaded so far, from PartMarker on; PartMarker is left at the next page's marker.</summary>
		public void ListParts(string objectName, string uploadId) {
			RequireBucket();
			SharedCore.ObjectList list = GetUploadOptions();
			list.Clear();
			List<KeyValuePair<string, string>> q = Q("uploadId", uploadId);
			if (partMarker.Length > 0) q.Add(new KeyValuePair<string, string>("part-number-marker", partMarker));
			XmlDocument doc = SendXml("GET", bucket, objectName, q, null, null);
			XmlElement owner = Child(doc.DocumentElement, "Owner");
			foreach (XmlElement p in Children(doc.DocumentElement, "Part")) {
				TPart rec = CreateItem();
				rec.Assign((int) ParseLong(Text(p, "PartNumber")), objectName, Text(p, "ETag"), ParseLong(Text(p, "Size")), Text(p, "LastModified"));
				list.Add(rec);
				OnPartList(rec.GetPartNumber(), objectName, rec.GetLastModified(), rec.GetSize(), rec.GetETag(), Text(owner, "ID"), Text(owner, "DisplayName"));
			}
			partMarker = Text(doc.DocumentElement, "IsTruncated") == "true" ? Text(doc.DocumentElement, "NextPartNumberMarker") : "";
		}

		/// <summary>Lists the upload's parts (all pages) and asks the server to join them into the object.</summary>
		public void CompleteMultipartUpload(string objectName, string uploadId) {
			RequireBucket();
			StringBuilder sb = new StringBuilder("<CompleteMultipartUpload>");
			partMarker = "";
			do {
				ListParts(objectName, uploadId);
				foreach (PartState p in GetUploadOptions())
					sb.Append("<Part><PartNumber>").Append(p.GetPartNumber()).Append("</PartNumber><ETag>").Append(XmlEscape(p.GetETag())).Append("</ETag></Part>");
			} while (partMarker.Length > 0);
			sb.Append("</CompleteMultipartUpload>");
			XmlDocument doc = SendXml("POST", bucket, objectName, Q("uploadId", uploadId), null, Encoding.UTF8.GetBytes(sb.ToString()));
			if (doc.DocumentElement.LocalName == "Error") throw ServerError(200, doc);
		}

		public void AbortMultipartUpload(string objectName, string uploadId) {
			RequireBucket();
			Send("DELETE", bucket, objectName, Q("uploadId", uploadId), null, null, Target.Memory);
		}

		// ---- requests ----
		private enum Target { Memory, Download, Upload }

		private void RequireBucket() {
			if (bucket.Length == 0) throw new EngineException(ErrorMissingValue, "No bucket specified.");
		}

		private bool IsGoogle() { return provider == ProviderGoogleStorage; }
		private string HeaderPrefix() { return IsGoogle() ? "x-goog-" : "x-amz-"; }

		private static List<KeyValuePair<string, string>> Q(string name, string value) {
			return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(name, value) };
		}

		private List<string> RangeHeader() {
			List<string> h = new List<string>();
			if (range.Length > 0) h.Add("Range: bytes=" + range);
			else if (startByte > 0) h.Add("Range: bytes=" + startByte + "-");
			return h;
		}

		private List<string> ObjectHeaders(bool withAcl) {
			List<string> h = new List<string>();
			if (contentDisposition.Length > 0) h.Add("Content-Disposition: " + contentDisposition);
			if (withAcl && sendObjectACLs) h.Add(HeaderPrefix() + "acl: " + AclNames[accessPolicy]);
			if (withAcl && storageClassName.Length() > 0) h.Add(HeaderPrefix() + "storage-class: " + storageClassName.ToText());
			foreach (StringPair m in metadata) h.Add(HeaderPrefix() + "meta-" + m.GetFirst() + ": " + m.GetSecond());
			return h;
		}

		private string CopySource(string srcObjectName) {
			string s = "/" + bucket + "/" + EncodeKey(srcObjectName, false);
			return versionId.Length > 0 ? s + "?versionId=" + Uri.EscapeDataString(versionId) : s;
		}

		private XmlDocument SendXml(string method, string bucketName, string objectName, List<KeyValuePair<string, string>> query, List<string> headers, byte[] body) {
			Send(method, bucketName, objectName, query, headers, body, Target.Memory);
			return ParseXml(GetResponseBody());
		}

		private static XmlDocument ParseXml(byte[] data) {
			XmlDocument doc = new XmlDocument();
			try {
				doc.LoadXml(Encoding.UTF8.GetString(data ?? new byte[0]).TrimStart('\uFEFF'));
			} catch (XmlException e) {
				throw new EngineException(e, 507, "Invalid XML in the server's response: " + e.Message);
			}
			return doc;
		}

		/// <summary>The error code and message of an S3 error reply, added to the HTTP error.</summary>
		private static EngineException ServerError(int status, XmlDocument doc) {
			return new EngineException(status, "HTTP protocol error. " + status + " " + Text(doc.DocumentElement, "Code") + ": " + Text(doc.DocumentElement, "Message"));
		}

		/// <summary>
		/// Builds, signs and sends one request. The body is the given bytes, or for uploads the
		/// upload stream, LocalFile or ObjectData. A download goes to the download stream, LocalFile
		/// (refused when it exists and Overwrite is off, appended when StartByte is set) or ObjectData.
		/// When Amazon answers that the bucket lives in another region, the request is signed again
		/// for that region once (AutoDetectSigningRegion).
		/// </summary>
		private void Send(string method, string bucketName, string objectName, List<KeyValuePair<string, string>> query, List<string> headers, byte[] body, Target target) {
			for (int attempt = 0; ; attempt++) {
				try {
					SendOnce(method, bucketName, objectName, query, headers, body, target);
					return;
				} catch (EngineException e) {
					string detected = attempt == 0 && autoDetectSigningRegion && !IsGoogle() && (e.GetCode() == 301 || e.GetCode() == 400) ? ResponseHeader("x-amz-bucket-region") : "";
					if (detected.Length > 0 && detected != SigningRegion()) {
						signingRegion = detected;
						continue;
					}
					byte[] reply = GetResponseBody();
					if (e.GetCode() >= 300 && e.GetCode() < 600 && reply != null && reply.Length > 0) {
						XmlDocument doc;
						try { doc = ParseXml(reply); } catch (EngineException) { throw e; }
						if (doc.DocumentElement != null && doc.DocumentElement.LocalName == "Error") throw ServerError(e.GetCode(), doc);
					}
					throw;
				}
			}
		}

		private void SendOnce(string method, string bucketName, string objectName, List<KeyValuePair<string, string>> query, List<string> headers, byte[] body, Target target) {
			List<KeyValuePair<string, string>> q = new List<KeyValuePair<string, string>>();
			foreach (StringPair p in queryParams) q.Add(new KeyValuePair<string, string>(p.GetFirst(), p.GetSecond()));
			if (query != null) foreach (KeyValuePair<string, string> p in query) if (!q.Exists(x => x.Key == p.Key)) q.Add(p);
			string host, path;
			Endpoint(bucketName, objectName, out host, out path);
			string scheme = url.Length > 0 ? new Uri(url).Scheme : (useSSL ? "https" : "http");
			string queryText = CanonicalQuery(q);
			SetRequestUrl(scheme + "://" + host + path + (queryText.Length > 0 ? "?" + queryText : ""));

			// the body
			base.SetInputFile("");
			base.SetInputStream(null);
			base.SetRequestBody(new byte[0], 0, 0);
			base.SetOutputFile("");
			base.SetOutputStream(null);
			SetAppendMode(false);
			byte[] hashed = body;
			if (body != null) base.SetRequestBody(body, 0, body.Length);
			else if (target == Target.Upload) {
				if (uploadStream != null) { if (startByte > 0 && uploadStream.CanSeek()) uploadStream.Seek(startByte); base.SetInputStream(uploadStream); hashed = null; }
				else if (localFile.Length > 0) { base.SetInputFile(localFile); hashed = null; }
				else { base.SetRequestBody(objectData, 0, objectData.Length); hashed = objectData; }
			} else if (method == "PUT" || method == "POST") hashed = new byte[0];
			if (target == Target.Download) {
				if (downloadStream != null) base.SetOutputStream(downloadStream);
				else if (localFile.Length > 0) {
					if (System.IO.File.Exists(localFile) && !overwrite && startByte == 0) throw new EngineException(ErrorOverwriteDenied, "Local file already exists: " + localFile);
					base.SetOutputFile(localFile);
					SetAppendMode(startByte > 0);
				}
			}
			string requestType = body != null ? "application/xml" : target == Target.Upload ? (userContentType.Length > 0 ? userContentType : "application/octet-stream") : "";
			base.SetContentType(requestType);

			// the headers: the request's own, the user's OtherHeaders, then the signature's
			List<string> lines = new List<string>();
			if (headers != null) lines.AddRange(headers);
			if (projectId.Length > 0 && IsGoogle()) lines.Add("x-goog-project-id: " + projectId);
			if (!keepAlive) lines.Add("Connection: close");
			foreach (string l in userOtherHeaders.Split('\n')) if (l.Trim().Length > 0) lines.Add(l.Trim());
			string authorization = userAuthorization;
			if (secretKey.Length > 0) authorization = IsGoogle() ? SignV2(method, bucketName, objectName, q, requestType, lines) : SignV4(method, host, path, queryText, hashed, lines);
			base.SetAuthorization(authorization);
			base.SetOtherHeaders(string.Join("\r\n", lines));
			SendRequest(MethodCode(method));
			if (target == Target.Download && downloadStream == null && localFile.Length == 0) objectData = GetResponseBody();
		}

		private int MethodCode(string method) {
			SetCustomMethod("");
			switch (method) {
				case "GET": return 1;
				case "POST": return 2;
				case "HEAD": return 3;
				case "PUT": return 5;
				case "DELETE": return 6;
			}
			SetCustomMethod(method);
			return 1;
		}

		private string ResponseHeader(string name) {
			foreach (NamedHeader h in GetResponseHeaderList()) if (string.Equals(h.GetName(), name, StringComparison.OrdinalIgnoreCase)) return h.GetValue();
			return "";
		}

		/// <summary>The region the requests are signed for: the detected one, else Region, else the provider's default.</summary>
		private string SigningRegion() {
			if (signingRegion.Length > 0) return signingRegion;
			if (region.Length > 0) return region;
			return provider == ProviderIbmStorage ? "us" : "us-east-1";
		}

		/// <summary>
		/// The host and path of a request. With Config("URL=...") the bucket is the first path
		/// segment of that URL's path; otherwise the provider's host, with the bucket as a
		/// sub-domain when UseVirtualHosting is on and the name allows it.
		/// </summary>
		private void Endpoint(string bucketName, string objectName, out string host, out string path) {
			string key = objectName.Length > 0 ? "/" + EncodeKey(objectName, encodeSlash) : "";
			if (url.Length > 0) {
				Uri u = new Uri(url);
				host = u.Authority;
				string basePath = u.AbsolutePath.TrimEnd('/');
				path = basePath + (bucketName.Length > 0 ? "/" + bucketName + key : "/");
				return;
			}
			string r = region;
			if (provider == ProviderGoogleStorage) host = "storage.googleapis.com";
			else if (provider == ProviderIbmStorage) host = "s3." + (r.Length > 0 ? r : "us") + ".cloud-object-storage.appdomain.cloud";
			else host = r.Length == 0 || r == "us-east-1" ? "s3.amazonaws.com" : "s3." + r + ".amazonaws.com";
			bool virtualHost = useVirtualHosting && bucketName.Length > 0 && bucketName == bucketName.ToLowerInvariant() && bucketName.IndexOf('_') < 0 && !(useSSL && bucketName.IndexOf('.') >= 0);
			if (virtualHost) { host = bucketName + "." + host; path = key.Length > 0 ? key : "/"; }
			else path = bucketName.Length > 0 ? "/" + bucketName + key : "/";
		}

		/// <summary>RFC 3986 encoding of an object name; '/' is kept unless encodeSlash.</summary>
		private static string EncodeKey(string name, bool encodeSlash) {
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(name)) {
				char c = (char) b;
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~' || (c == '/' && !encodeSlash)) sb.Append(c);
				else sb.Append('%').Append(((int) b).ToString("X2"));
			}
			return sb.ToString();
		}

		private static string CanonicalQuery(List<KeyValuePair<string, string>> q) {
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, string> p in q) parts.Add(EncodeKey(p.Key, true) + "=" + EncodeKey(p.Value ?? "", true));
			parts.Sort(string.CompareOrdinal);
			return string.Join("&", parts);
		}

		private static string Hex(byte[] data) { return Convert.ToHexString(data).ToLowerInvariant(); }
		private static byte[] Hmac256(byte[] key, string text) { return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(text)); }

		/// <summary>
		/// AWS Signature V4: adds x-amz-date and x-amz-content-sha256 to the headers and returns the
		/// Authorization value over host and every x-amz- header.
		/// </summary>
		private string SignV4(string method, string host, string path, string queryText, byte[] body, List<string> lines) {
			DateTime now = DateTime.UtcNow;
			string amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
			string date = amzDate.Substring(0, 8);
			string payload = body == null ? "UNSIGNED-PAYLOAD" : Hex(SHA256.HashData(body));
			lines.Add("x-amz-date: " + amzDate);
			lines.Add("x-amz-content-sha256: " + payload);
			SortedDictionary<string, string> signed = new SortedDictionary<string, string>(StringComparer.Ordinal);
			signed["host"] = host;
			foreach (string l in lines) {
				int colon = l.IndexOf(':');
				string name = l.Substring(0, colon).Trim().ToLowerInvariant();
				if (name.StartsWith("x-amz-")) signed[name] = signed.ContainsKey(name) ? signed[name] + "," + l.Substring(colon + 1).Trim() : l.Substring(colon + 1).Trim();
			}
			StringBuilder canonicalHeaders = new StringBuilder();
			foreach (KeyValuePair<string, string> h in signed) canonicalHeaders.Append(h.Key).Append(':').Append(h.Value).Append('\n');
			string signedHeaders = string.Join(";", signed.Keys);
			string canonical = method + "\n" + path + "\n" + queryText + "\n" + canonicalHeaders + "\n" + signedHeaders + "\n" + payload;
			string scope = date + "/" + SigningRegion() + "/s3/aws4_request";
			string toSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
			return "AWS4-HMAC-SHA256 Credential=" + accessKey + "/" + scope + ", SignedHeaders=" + signedHeaders + ", Signature=" + Hex(Hmac256(SigningKey(date), toSign));
		}

		private byte[] SigningKey(string date) {
			byte[] k = Hmac256(Encoding.UTF8.GetBytes("AWS4" + secretKey), date);
			k = Hmac256(k, SigningRegion());
			k = Hmac256(k, "s3");
			return Hmac256(k, "aws4_request");
		}

		/// <summary>The sub-resources that the V2 signature covers.</summary>
		private static readonly string[] SubResources = { "acl", "compose", "location", "logging", "partNumber", "torrent", "uploadId", "uploads", "versionId", "versioning", "versions", "website", "cors", "lifecycle", "storageClass", "billing", "encryption" };

		/// <summary>
		/// The HMAC-SHA1 (V2) signature, as Google's interoperable XML API takes it ("GOOG1 key:sig",
		/// x-goog- headers) and S3 ("AWS key:sig", x-amz- headers). Adds the date header.
		/// </summary>
		private string SignV2(string method, string bucketName, string objectName, List<KeyValuePair<string, string>> q, string contentType, List<string> lines) {
			string prefix = HeaderPrefix();
			lines.Add(prefix + "date: " + DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture));
			SortedDictionary<string, string> ext = new SortedDictionary<string, string>(StringComparer.Ordinal);
			string md5 = "";
			foreach (string l in lines) {
				int colon = l.IndexOf(':');
				string name = l.Substring(0, colon).Trim().ToLowerInvariant(), value = l.Substring(colon + 1).Trim();
				if (name == "content-md5") md5 = value;
				if (name.StartsWith(prefix)) ext[name] = ext.ContainsKey(name) ? ext[name] + "," + value : value;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append(method).Append('\n').Append(md5).Append('\n').Append(contentType).Append('\n').Append('\n');
			foreach (KeyValuePair<string, string> h in ext) sb.Append(h.Key).Append(':').Append(h.Value).Append('\n');
			sb.Append('/');
			if (bucketName.Length > 0) sb.Append(bucketName).Append('/').Append(EncodeKey(objectName, encodeSlash));
			List<string> subs = new List<string>();
			foreach (KeyValuePair<string, string> p in q) if (Array.IndexOf(SubResources, p.Key) >= 0) subs.Add(p.Value.Length > 0 ? p.Key + "=" + p.Value : p.Key);
			subs.Sort(string.CompareOrdinal);
			if (subs.Count > 0) sb.Append('?').Append(string.Join("&", subs));
			string signature = Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(sb.ToString())));
			return (IsGoogle() ? "GOOG1 " : "AWS ") + accessKey + ":" + signature;
		}

		/// <summary>A query-string signed URL: V4 for Amazon and IBM, V2 (GoogleAccessId) for Google.</summary>
		private string Presign(string method, string bucketName, string objectName, int expires) {
			string host, path;
			Endpoint(bucketName, objectName, out host, out path);
			string scheme = url.Length > 0 ? new Uri(url).Scheme : (useSSL ? "https" : "http");
			List<KeyValuePair<string, string>> q = new List<KeyValuePair<string, string>>();
			if (IsGoogle()) {
				long until = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + expires;
				string toSign = method + "\n\n\n" + until + "\n/" + bucketName + "/" + EncodeKey(objectName, encodeSlash);
				q.Add(new KeyValuePair<string, string>("GoogleAccessId", accessKey));
				q.Add(new KeyValuePair<string, string>("Expires", until.ToString(CultureInfo.InvariantCulture)));
				q.Add(new KeyValuePair<string, string>("Signature", Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(toSign)))));
				return scheme + "://" + host + path + "?" + CanonicalQuery(q);
			}
			string amzDate = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
			string date = amzDate.Substring(0, 8);
			string scope = date + "/" + SigningRegion() + "/s3/aws4_request";
			q.Add(new KeyValuePair<string, string>("X-Amz-Algorithm", "AWS4-HMAC-SHA256"));
			q.Add(new KeyValuePair<string, string>("X-Amz-Credential", accessKey + "/" + scope));
			q.Add(new KeyValuePair<string, string>("X-Amz-Date", amzDate));
			q.Add(new KeyValuePair<string, string>("X-Amz-Expires", expires.ToString(CultureInfo.InvariantCulture)));
			q.Add(new KeyValuePair<string, string>("X-Amz-SignedHeaders", "host"));
			string queryText = CanonicalQuery(q);
			string canonical = method + "\n" + path + "\n" + queryText + "\nhost:" + host + "\n\nhost\nUNSIGNED-PAYLOAD";
			string toSignV4 = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
			return scheme + "://" + host + path + "?" + queryText + "&X-Amz-Signature=" + Hex(Hmac256(SigningKey(date), toSignV4));
		}

		// ---- XML and text helpers ----
		private static XmlElement Child(XmlNode parent, string localName) {
			if (parent == null) return null;
			foreach (XmlNode n in parent.ChildNodes) if (n is XmlElement && n.LocalName == localName) return (XmlElement) n;
			return null;
		}

		private static List<XmlElement> Children(XmlNode parent, string localName) {
			List<XmlElement> list = new List<XmlElement>();
			if (parent != null) foreach (XmlNode n in parent.ChildNodes) if (n is XmlElement && n.LocalName == localName) list.Add((XmlElement) n);
			return list;
		}

		private static string Text(XmlNode parent, string localName) {
			XmlElement e = Child(parent, localName);
			return e == null ? "" : e.InnerText;
		}

		private static long ParseLong(string s) {
			long l;
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : 0;
		}

		/// <summary>An HTTP date as ISO 8601 (the form listings give), or the text as it is.</summary>
		private static string IsoDate(string httpDate) {
			DateTime d;
			if (DateTime.TryParse(httpDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d)) return d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
			return httpDate;
		}

		private static string XmlEscape(string s) { return System.Security.SecurityElement.Escape(s ?? ""); }
	}
}
