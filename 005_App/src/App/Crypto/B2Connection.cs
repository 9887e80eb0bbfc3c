/*
 * Wraps the B2 cloud storage HTTP API. It authorizes with an application key id and key, then
 * builds versioned API URLs from the returned apiUrl and sends JSON bodies or query parameters for
 * key, bucket, file, part and download operations. Responses are read through the inherited JSON
 * path reader into KeyInfo, BucketInfo, FileInfo, PartInfo and FileMetadata lists, and list items
 * are also reported to the owner through IClientEvents. Uploads longer than SimpleUploadLimitBytes
 * become multi-part uploads whose progress can be saved and restored as a resumable state string.
 * authMode records which token the current request carries, so HandleErrorBody can turn token
 * errors into codes 700, 701 or 702; EnsureAuthorized and OnChunk act on those codes.
 */
using System;

namespace App.Crypto
{
	/// <summary>
	/// State lasts between calls: the account token, paging markers and resumable-upload fields
	/// persist until Reset, and the list getters return the live list objects, so a caller's
	/// reference sees later refills.
	/// </summary>
	internal class B2Connection : JsonPathNode, IClientEvents, IAsyncComponent, IComponentConfig
	{
		private const string ApiVersion = "v2";

		private const string AuthorizeUrl = "https://api.backblazeb2.com/b2api/v2/b2_authorize_account";

		private const string DefaultBucketType = "allPrivate";

		/// <summary>
		/// Lower bound checked by SetFragmentSize; the upper bound equals int.MaxValue.
		/// </summary>
		private const int MinFragmentSize = 5242880;

		private const int MaxFragmentSize = 2147483647;

		/// <summary>
		/// The literal -1 serves as the unset value for FragmentSize, the Max*Results limits,
		/// SimpleUploadLimitBytes and lastListMode; Authorize also sets authMode to it.
		/// </summary>
		private const int NotSet = -1;

		/// <summary>
		/// authMode takes these four values to record which token the request in flight uses, so
		/// HandleErrorBody knows which token to drop and which error code to raise.
		/// </summary>
		private const int AuthAccount = 0;

		private const int AuthDownload = 1;

		private const int AuthUpload = 2;

		private const int AuthPartUpload = 3;

		/// <summary>
		/// ListFiles and lastListMode use these numbers: 0 calls b2_list_file_names, 1
		/// b2_list_unfinished_large_files, 2 b2_list_file_versions.
		/// </summary>
		private const int ListModeFileNames = 0;

		private const int ListModeUnfinished = 1;

		private const int ListModeVersions = 2;

		/// <summary>
		/// Sent as contentType when the caller left it empty: on simple uploads, StartLargeFile and
		/// replacing copies.
		/// </summary>
		private const string AutoContentType = "b2/x-auto";

		/// <summary>
		/// HandleErrorBody throws these codes for bad or expired tokens; 702 is also thrown for
		/// busy upload endpoints, and OnChunk retries a part on it.
		/// </summary>
		private const int ErrorAuthExpired = 700;

		private const int ErrorDownloadAuthExpired = 701;

		private const int ErrorUploadAuthExpired = 702;

		private const string AccountIdParameter = "accountId";

		private const string BucketIdParameter = "bucketId";

		private const string FileIdParameter = "fileId";

		private const string FileNameParameter = "fileName";

		private const string KeysPath = "/json/keys";

		private const string BucketsPath = "/json/buckets";

		private const string FileIdPath = "/json/fileId";

		private const string FilesPath = "/json/files";

		private const string NextFileIdPath = "/json/nextFileId";

		private const string NextFileNamePath = "/json/nextFileName";

		private const string PartsPath = "/json/parts";

		/// <summary>
		/// Filled by ParseAuthorization; its account id is sent by the key, bucket and list calls.
		/// </summary>
		private AccountInfo accountInfo = new AccountInfo();

		private SharedCore.ObjectList appKeys = new SharedCore.ObjectList();

		private SharedCore.ObjectList buckets = new SharedCore.ObjectList();

		private SharedCore.ObjectList files = new SharedCore.ObjectList();

		/// <summary>
		/// Serves as input (added by AddMetadata and written on uploads, copies, bucket creation
		/// and updates) and as output (GetFileInfo and GetBucket refill it).
		/// </summary>
		private SharedCore.ObjectList metadata = new SharedCore.ObjectList();

		private SharedCore.ObjectList parts = new SharedCore.ObjectList();

		/// <summary>
		/// Pairs added by AddQueryParam. BuildRequestUrl appends them to every request URL. Within
		/// this class only ResetState and ClearSession during a part retry empty the list, so they
		/// persist across calls.
		/// </summary>
		private SharedCore.ObjectList queryParams = new SharedCore.ObjectList();

		private TextBuffer apiUrl = new TextBuffer();

		/// <summary>
		/// appKeyMarker, fileMarker, partMarker and versionMarker each hold the start value for the
		/// next page from the previous list response, and are empty once the last page has been
		/// read.
		/// </summary>
		private TextBuffer appKeyMarker = new TextBuffer();

		private TextBuffer applicationKey = new TextBuffer();

		private TextBuffer applicationKeyId = new TextBuffer();

		private TextBuffer clientModifiedTime = new TextBuffer();

		private TextBuffer contentType = new TextBuffer();

		private TextBuffer delimiter = new TextBuffer();

		private TextBuffer downloadAuthToken = new TextBuffer();

		private TextBuffer downloadUrl = new TextBuffer();

		private ByteBuffer data = new ByteBuffer();

		private TextBuffer fileMarker = new TextBuffer();

		private TextBuffer ifRevision = new TextBuffer();

		private TextBuffer partMarker = new TextBuffer();

		private TextBuffer prefix = new TextBuffer();

		/// <summary>
		/// Raw "Name: value" lines that ParseOtherHeaders adds to RequestHeaders before each
		/// transmit.
		/// </summary>
		private TextBuffer otherHeaders = new TextBuffer();

		private TextBuffer versionMarker = new TextBuffer();

		/// <summary>
		/// partUploadToken, partUploadUrl and largeFileId, together with nextPartNumber, make up
		/// the large-upload state that GetResumableUploadState serializes.
		/// </summary>
		private TextBuffer partUploadToken = new TextBuffer();

		private TextBuffer largeFileId = new TextBuffer();

		private TextBuffer partUploadUrl = new TextBuffer();

		/// <summary>
		/// Account token from ParseAuthorization. When it is empty, EnsureAuthorized calls
		/// Authorize, and HandleErrorBody empties it when the token has expired.
		/// </summary>
		private TextBuffer authorizationToken = new TextBuffer();

		private bool listWithMetadata;

		private int maxAppKeyResults;

		private int maxPartResults;

		private int maxResults;

		private bool sendMetadataOnCopy;

		/// <summary>
		/// An upload whose remaining length is larger than this is sent as a large file; -1
		/// disables the switch.
		/// </summary>
		protected internal long SimpleUploadLimitBytes;

		/// <summary>
		/// Part number for the next SendPart; 0 means no large upload is in progress.
		/// </summary>
		private int nextPartNumber;

		private IClientEvents events;

		private HashStream hasher;

		private int authMode;

		/// <summary>
		/// Makes the next ParseAuthorization recompute FragmentSize and SimpleUploadLimitBytes even
		/// though FragmentSize is already set.
		/// </summary>
		private bool credentialsChanged;

		/// <summary>
		/// True only while OnChunk retries a part, so ClearSession keeps the base session state.
		/// </summary>
		private bool retryingPart;

		/// <summary>
		/// Mode of the last ListFiles call; a different mode restarts paging and clears the files
		/// list.
		/// </summary>
		private int lastListMode;

		public B2Connection(object owner, object config)
			: base(owner, config)
		{
			// Owner events are forwarded only when the owner implements IClientEvents; otherwise
			// the Fire* methods do nothing.
			if (owner is IClientEvents)
			{
				events = (IClientEvents)owner;
			}
			hasher = new HashStream(owner, config);
			ResetState();
		}

		private void ResetState()
		{
			credentialsChanged = false;
			authMode = 0;
			// Leaving FragmentSize at -1 lets the next ParseAuthorization fill it from
			// recommendedPartSize.
			FragmentSize = -1;
			lastListMode = -1;
			listWithMetadata = false;
			maxAppKeyResults = -1;
			maxPartResults = -1;
			maxResults = -1;
			nextPartNumber = 0;
			DisableResume = true;
			sendMetadataOnCopy = false;
			// -1 keeps UploadFile on single-request uploads until ParseAuthorization supplies a
			// limit.
			SimpleUploadLimitBytes = -1L;
			retryingPart = false;
			accountInfo.Clear();
			apiUrl.Clear();
			appKeyMarker.Clear();
			appKeys.Clear();
			applicationKey.Clear();
			applicationKeyId.Clear();
			authorizationToken.Clear();
			partUploadToken.Clear();
			largeFileId.Clear();
			partUploadUrl.Clear();
			buckets.Clear();
			clientModifiedTime.Clear();
			contentType.Clear();
			delimiter.Clear();
			downloadAuthToken.Clear();
			downloadUrl.Clear();
			data.Clear();
			fileMarker.Clear();
			files.Clear();
			hasher.Reset();
			ifRevision.Clear();
			metadata.Clear();
			partMarker.Clear();
			parts.Clear();
			prefix.Clear();
			queryParams.Clear();
			otherHeaders.Clear();
			versionMarker.Clear();
		}

		public AccountInfo GetAccount()
		{
			return accountInfo;
		}

		public string GetAppKeyMarker()
		{
			return appKeyMarker.GetString();
		}

		public void SetAppKeyMarker(string value)
		{
			appKeyMarker.Set(value);
		}

		public SharedCore.ObjectList GetAppKeys()
		{
			return appKeys;
		}

		public string GetApplicationKey()
		{
			return applicationKey.GetString();
		}

		public void SetApplicationKey(string value)
		{
			// Flags a change only when a non-empty key is replaced by a different value: setting
			// "a" on an empty key does not flag, changing "a" to "b" does, and setting "a" again
			// does not.
			if (applicationKey.Length() > 0 && !applicationKey.EqualsText(value))
			{
				credentialsChanged = true;
			}
			applicationKey.Set(value);
		}

		public string GetApplicationKeyId()
		{
			return applicationKeyId.GetString();
		}

		public void SetApplicationKeyId(string value)
		{
			if (applicationKeyId.Length() > 0 && !applicationKeyId.EqualsText(value))
			{
				credentialsChanged = true;
			}
			applicationKeyId.Set(value);
		}

		public SharedCore.ObjectList GetBuckets()
		{
			return buckets;
		}

		public string GetContentType()
		{
			return contentType.GetString();
		}

		public void SetContentTypeValue(string value)
		{
			contentType.Set(value);
		}

		public string GetDelimiter()
		{
			return delimiter.GetString();
		}

		public void SetDelimiter(string value)
		{
			delimiter.Set(value);
		}

		public byte[] GetData()
		{
			return data.GetBytes();
		}

		public void SetData(byte[] value)
		{
			data.SetBytes(value);
		}

		public string GetFileMarker()
		{
			return fileMarker.GetString();
		}

		public void SetFileMarker(string value)
		{
			fileMarker.Set(value);
		}

		public SharedCore.ObjectList GetFiles()
		{
			return files;
		}

		public int GetFragmentSize()
		{
			return FragmentSize;
		}

		public void SetFragmentSize(int value)
		{
			if (value < 5242880 || value > int.MaxValue)
			{
				throw new EngineException(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
			}
			FragmentSize = value;
		}

		private int GetMaxAppKeyResults()
		{
			return maxAppKeyResults;
		}

		private void SetMaxAppKeyResults(int value)
		{
			// Evaluates as (value != -1 && value < 1) || value > 10000, so -1 and 1 to 10000 pass,
			// while 0 or -5 throw.
			if (value != -1 && value < 1 || value > 10000)
			{
				throw new EngineException(202, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
			}
			maxAppKeyResults = value;
		}

		private int GetMaxPartResults()
		{
			return maxPartResults;
		}

		private void SetMaxPartResults(int value)
		{
			// The upper bound here is MaxPartCount, the same page size FinishLargeFile requests.
			if (value != -1 && value < 1 || value > MaxPartCount)
			{
				throw new EngineException(202, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
			}
			maxPartResults = value;
		}

		private int GetMaxResults()
		{
			return maxResults;
		}

		private void SetMaxResults(int value)
		{
			if (value != -1 && value < 1 || value > 10000)
			{
				throw new EngineException(202, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
			}
			maxResults = value;
		}

		public SharedCore.ObjectList GetMetadata()
		{
			return metadata;
		}

		public string GetOtherHeaders()
		{
			return otherHeaders.GetString();
		}

		public void SetOtherHeaders(string value)
		{
			otherHeaders.Set(value);
		}

		public string GetPartMarker()
		{
			return partMarker.GetString();
		}

		public void SetPartMarker(string value)
		{
			partMarker.Set(value);
		}

		public SharedCore.ObjectList GetParts()
		{
			return parts;
		}

		public string GetPrefix()
		{
			return prefix.GetString();
		}

		public void SetPrefix(string value)
		{
			prefix.Set(value);
		}

		public SharedCore.ObjectList GetQueryParams()
		{
			return queryParams;
		}

		public string GetRange()
		{
			return RangeBuffer.GetString();
		}

		public void SetRange(string value)
		{
			RangeBuffer.Set(value);
		}

		public string GetResumableUploadState()
		{
			// An empty string means there is no large upload to resume: no id yet, or
			// nextPartNumber was reset to 0 after finishing.
			if (nextPartNumber <= 0 || largeFileId.Length() == 0)
			{
				return "";
			}
			// Segments are joined with MarkerTemplate: id, next part number and, when both are
			// known, part URL and token. For example, id F, part 3 and no URL give F, separator,
			// 3. SetResumableUploadState splits the same layout.
			ScratchBuffer.SetFrom(largeFileId);
			ScratchBuffer.Append(MarkerTemplate);
			ScratchBuffer.AppendInt(nextPartNumber);
			if (partUploadUrl.Length() > 0 && partUploadToken.Length() > 0)
			{
				ScratchBuffer.Append(MarkerTemplate);
				ScratchBuffer.Append(partUploadUrl.GetString());
				ScratchBuffer.Append(MarkerTemplate);
				ScratchBuffer.Append(partUploadToken.GetString());
			}
			return ScratchBuffer.GetString();
		}

		public void SetResumableUploadState(string value)
		{
			StringList segments = new StringList();
			// Two segments restore the id and part number; four also restore the part URL and
			// token, which lets UploadLargeFile skip fetching a new URL.
			ExtractPathSegments(value, MarkerTemplate, segments);
			if (segments.Size() != 2 && segments.Size() != 4)
			{
				throw new EngineException(202, "Invalid ResumableUploadState value.");
			}
			largeFileId.Set(segments.ItemAt(0));
			nextPartNumber = segments.IntAt(1);
			if (nextPartNumber <= 0)
			{
				throw new EngineException(202, "Invalid ResumableUploadState value.");
			}
			if (segments.Size() == 4)
			{
				partUploadUrl.Set(segments.ItemAt(2));
				partUploadToken.Set(segments.ItemAt(3));
			}
		}

		public long GetSimpleUploadLimit()
		{
			return SimpleUploadLimitBytes;
		}

		public void SetSimpleUploadLimit(long value)
		{
			// -1 disables large uploads; the upper bound is MaxFileSize.
			if (value < -1 || value > MaxFileSize)
			{
				throw new EngineException(202, "SimpleUploadLimit must be a value in the range -1 to 5368709120, inclusive.");
			}
			SimpleUploadLimitBytes = value;
		}

		public string GetVersionMarker()
		{
			return versionMarker.GetString();
		}

		public void SetVersionMarker(string value)
		{
			versionMarker.Set(value);
		}

		public override void Reset()
		{
			base.Reset();
			// The base reset runs first, then this class's fields are returned to their
			// constructor state, including credentials and the account token.
			ResetState();
		}

		protected internal override string ReadConfiguration(ArgumentReader setting)
		{
			// A get returns the current value as text and a set stores it and returns "". APIURL
			// and APIVersion answer only gets, so a set of either falls through the chain to
			// base.ReadConfiguration, as does any unknown name.
			if (setting.IsName("APIURL") && setting.IsGet())
			{
				return apiUrl.GetString();
			}
			if (setting.IsName("APIVersion") && setting.IsGet())
			{
				return "v2";
			}
			if (setting.IsName("ClientModifiedTime"))
			{
				if (setting.IsGet())
				{
					return clientModifiedTime.GetString();
				}
				clientModifiedTime.Set(setting.GetString());
			}
			else if (setting.IsName("DownloadAuthToken"))
			{
				if (setting.IsGet())
				{
					return downloadAuthToken.GetString();
				}
				downloadAuthToken.Set(setting.GetString());
			}
			else if (setting.IsName("DownloadURL"))
			{
				if (setting.IsGet())
				{
					return downloadUrl.GetString();
				}
				downloadUrl.Set(setting.GetString());
			}
			else if (setting.IsName("FragmentSize"))
			{
				if (setting.IsGet())
				{
					return GetFragmentSize().ToString();
				}
				// Sets go through the same setters as the API, so their range checks also apply to
				// config strings.
				SetFragmentSize(setting.GetInt());
			}
			else if (setting.IsName("IfRevision"))
			{
				if (setting.IsGet())
				{
					return ifRevision.GetString();
				}
				ifRevision.Set(setting.GetString());
			}
			else if (setting.IsName("ListWithMetadata"))
			{
				if (setting.IsGet())
				{
					if (!listWithMetadata)
					{
						return "False";
					}
					return "True";
				}
				listWithMetadata = setting.GetBool();
			}
			else if (setting.IsName("MaxAppKeyResults"))
			{
				if (setting.IsGet())
				{
					return GetMaxAppKeyResults().ToString();
				}
				SetMaxAppKeyResults(setting.GetInt());
			}
			else if (setting.IsName("MaxPartResults"))
			{
				if (setting.IsGet())
				{
					return GetMaxPartResults().ToString();
				}
				SetMaxPartResults(setting.GetInt());
			}
			else if (setting.IsName("MaxResults"))
			{
				if (setting.IsGet())
				{
					return GetMaxResults().ToString();
				}
				SetMaxResults(setting.GetInt());
			}
			else if (setting.IsName("ResumableUploadState"))
			{
				if (setting.IsGet())
				{
					return GetResumableUploadState();
				}
				SetResumableUploadState(setting.GetString());
			}
			else if (setting.IsName("SendMetadataOnCopy"))
			{
				if (setting.IsGet())
				{
					if (!sendMetadataOnCopy)
					{
						return "False";
					}
					return "True";
				}
				sendMetadataOnCopy = setting.GetBool();
			}
			else
			{
				if (!setting.IsName("SimpleUploadLimit"))
				{
					return base.ReadConfiguration(setting);
				}
				if (setting.IsGet())
				{
					return GetSimpleUploadLimit().ToString();
				}
				SetSimpleUploadLimit(setting.GetLong());
			}
			return "";
		}

		public void CancelLargeFile(string multipartFileId)
		{
			EnsureAuthorized();
			ValidateRequired(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_cancel_large_file", url);
			// For a method-1 request this fileId pair is appended to the URL by BuildRequestUrl as
			// a query parameter.
			SetOptionalHeader("fileId", multipartFileId);
			SendMethodRequest(url.GetString(), 1, "");
		}

		public void AddMetadata(string name, string value)
		{
			RequireNonEmpty(name, "Name must be specified when calling this method.");
			FileMetadata item = new FileMetadata();
			item.SetName(name);
			item.SetValue(value);
			metadata.Add(item);
		}

		public void AddQueryParam(string name, string value)
		{
			// Pairs stored here become query parameters on every later request (see
			// BuildRequestUrl).
			AddHeaderValue(queryParams, name, value, false);
		}

		public void Authorize()
		{
			RequireNonEmpty(applicationKeyId.GetString(), "The ApplicationKeyId property must be set before calling this method.");
			RequireNonEmpty(applicationKey.GetString(), "The ApplicationKey property must be set before calling this method.");
			// Key id and key are sent as user and password on this single call; ClearSession
			// blanks them again.
			SetAuthScheme(0);
			base.SetUser(applicationKeyId.GetString());
			base.SetPassword(applicationKey.GetString());
			// -1 keeps TransmitData from attaching a stale account token. If authorization fails
			// with a token error, HandleErrorBody clears nothing and raises 700.
			authMode = -1;
			SendMethodRequest(AuthorizeUrl, 1, "");
			// Refreshes the API URL, download URL, account token and part sizes from the response.
			ParseAuthorization();
		}

		public void FinishLargeFile(string multipartFileId)
		{
			EnsureAuthorized();
			ValidateRequired(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			try
			{
				// With DebugLogging on, TransmitData does not clear the log buffers per request,
				// so the log covers the whole multi-request operation; the finally block turns it
				// off and clears the session.
				DebugLogging = true;
				ClearLogBuffers();
				SharedCore.ObjectList partList = new SharedCore.ObjectList();
				ScratchBuffer.Clear();
				do
				{
					// Reads every page. ScratchBuffer starts empty, so the first page clears
					// partList and later pages append. The loop stops when the response has no
					// nextPartNumber.
					ListPartsPage(multipartFileId, MaxPartCount, false, partList, ScratchBuffer);
				}
				while (ScratchBuffer.Length() > 0);
				TextBuffer url = new TextBuffer();
				BuildApiUrl("b2_finish_large_file", url);
				BeginRoot();
				bodyWriter.StartObject();
				WriteProperty("fileId", multipartFileId);
				bodyWriter.WriteName("partSha1Array");
				bodyWriter.StartArray();
				PartInfo part = null;
				// SHA1 values are sent in the order the server listed the parts.
				for (int i = 0; i < partList.Size(); i++)
				{
					part = (PartInfo)partList.ItemAt(i);
					bodyWriter.WriteValue(part.GetSha1Hash(), 2);
				}
				bodyWriter.EndArray();
				bodyWriter.EndObject();
				SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
			}
			finally
			{
				DebugLogging = false;
				ClearSession();
			}
		}

		public string CopyFile(string sourceFileId, string destinationBucketId, string destinationFileName)
		{
			EnsureAuthorized();
			ValidateRequired(sourceFileId, "SrcFileId must be specified when calling this method.", true);
			ValidateRequired(destinationFileName, "DestFileName must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_copy_file", url);
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("sourceFileId", sourceFileId);
			WriteNonEmpty("destinationBucketId", destinationBucketId, 2);
			WriteProperty("fileName", destinationFileName);
			WriteNonEmpty("range", RangeBuffer.GetString(), 2);
			// REPLACE is sent only when enabled and there is a content type, modified time or
			// metadata to send; otherwise the source file's metadata is kept with COPY.
			if (sendMetadataOnCopy && (contentType.Length() > 0 || clientModifiedTime.Length() > 0 || metadata.Size() > 0))
			{
				WriteProperty("metadataDirective", "REPLACE");
				WriteProperty("contentType", (contentType.Length() > 0) ? contentType.GetString() : "b2/x-auto");
				WriteMetadataObject("fileInfo", false);
			}
			else
			{
				WriteProperty("metadataDirective", "COPY");
			}
			bodyWriter.EndObject();
			SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
			AppendPath("/json/fileId");
			// Returns the fileId of the new copy, read from the response.
			return GetText();
		}

		public void CopyPart(string sourceFileId, string multipartFileId, int partNumber)
		{
			EnsureAuthorized();
			ValidateRequired(sourceFileId, "SrcFileId must be specified when calling this method.", true);
			ValidateRequired(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_copy_part", url);
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("sourceFileId", sourceFileId);
			WriteProperty("largeFileId", multipartFileId);
			WriteInt("partNumber", partNumber);
			// An empty range is omitted, so the whole source is copied as this part.
			WriteNonEmpty("range", RangeBuffer.GetString(), 2);
			bodyWriter.EndObject();
			SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
		}

		public string CreateKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validDuration)
		{
			EnsureAuthorized();
			RequireNonEmpty(keyName, "KeyName must be specified when calling this method.");
			RequireNonEmpty(capabilities, "Capabilities cannot be empty.");
			// A prefix restriction needs a bucket, but a bucket may be given without a prefix.
			if (LengthOf(allowedBucketId) == 0 && LengthOf(allowedPrefix) > 0)
			{
				throw new EngineException(202, "A value must be specified for AllowedBucketId in order to specify a value for AllowedPrefix.");
			}
			TextBuffer url = new TextBuffer();
			StringList capabilityList = new StringList();
			BuildApiUrl("b2_create_key", url);
			ExtractPathSegments(capabilities, ",", capabilityList);
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("accountId", accountInfo.GetAccountId());
			WriteChildren("capabilities", capabilityList, 2);
			WriteProperty("keyName", keyName);
			// Zero or a negative duration omits validDurationInSeconds from the request.
			if (validDuration > 0)
			{
				WriteLong("validDurationInSeconds", validDuration);
			}
			WriteNonEmpty("bucketId", allowedBucketId, 2);
			WriteNonEmpty("namePrefix", allowedPrefix, 2);
			bodyWriter.EndObject();
			SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
			AppendPath("/json/applicationKeyId");
			// The result is key id, newline, key, e.g. "id1\nkeyvalue"; split on the first newline
			// to get both.
			ScratchBuffer.Set(GetText());
			ScratchBuffer.AppendChar('\n');
			AppendPath("/json/applicationKey");
			ScratchBuffer.Append(GetText());
			return ScratchBuffer.GetString();
		}

		public string CreateBucket(string bucketName, string bucketType)
		{
			EnsureAuthorized();
			ValidateRequired(bucketName, "BucketName must be specified when calling this method.", true);
			// An empty or null bucket type falls back to allPrivate.
			if (LengthOf(bucketType) == 0)
			{
				bucketType = "allPrivate";
			}
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_create_bucket", url);
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("accountId", accountInfo.GetAccountId());
			WriteProperty("bucketName", bucketName);
			WriteProperty("bucketType", bucketType);
			WriteMetadataObject("bucketInfo", false);
			bodyWriter.EndObject();
			SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
			AppendPath("/json/bucketId");
			return GetText();
		}

		public void DeleteKey(string keyId)
		{
			EnsureAuthorized();
			ValidateRequired(keyId, "KeyId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_delete_key", url);
			SetOptionalHeader("applicationKeyId", keyId);
			SendMethodRequest(url.GetString(), 1, "");
		}

		public void DeleteBucket(string bucketId)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_delete_bucket", url);
			SetOptionalHeader("accountId", accountInfo.GetAccountId());
			SetOptionalHeader("bucketId", bucketId);
			SendMethodRequest(url.GetString(), 1, "");
		}

		public void DeleteAllFileVersions(string bucketId, string fileName)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ValidateRequired(fileName, "FileName must be specified when calling this method.", true);
			try
			{
				DebugLogging = true;
				ClearLogBuffers();
				StringList fileIds = new StringList();
				TextBuffer url = new TextBuffer();
				// Every version whose name equals fileName is collected across all pages first,
				// then deleted from the last collected id to the first, each request naming both
				// file and id.
				CollectFileVersionIds(bucketId, fileName, fileIds);
				BuildApiUrl("b2_delete_file_version", url);
				for (int index = fileIds.Size() - 1; index >= 0; index--)
				{
					// The file name and id are set again on each pass.
					SetOptionalHeader("fileName", fileName);
					SetOptionalHeader("fileId", fileIds.ItemAt(index));
					SendMethodRequest(url.GetString(), 1, "");
				}
			}
			finally
			{
				DebugLogging = false;
				ClearSession();
			}
		}

		public void DeleteFileVersion(string fileId)
		{
			EnsureAuthorized();
			ValidateRequired(fileId, "FileId must be specified when calling this method.", true);
			try
			{
				DebugLogging = true;
				ClearLogBuffers();
				FileInfo info = new FileInfo();
				TextBuffer url = new TextBuffer();
				// b2_delete_file_version needs the file name as well as the id, so the name is
				// first looked up through b2_get_file_info.
				FetchFileInfo(fileId, info);
				BuildApiUrl("b2_delete_file_version", url);
				SetOptionalHeader("fileName", info.GetName());
				SetOptionalHeader("fileId", fileId);
				SendMethodRequest(url.GetString(), 1, "");
			}
			finally
			{
				DebugLogging = false;
				ClearSession();
			}
		}

		public void DownloadFileByName(string bucketName, string fileName)
		{
			// Without an account token, a DownloadAuthToken needs a DownloadURL. A DownloadURL
			// alone needs key credentials, and Authorize then replaces it with the one from the
			// response. Neither set means authorize normally.
			if (authorizationToken.Length() == 0)
			{
				if (downloadAuthToken.Length() > 0 && downloadUrl.Length() == 0)
				{
					throw new EngineException(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
				}
				if (downloadAuthToken.Length() == 0 && downloadUrl.Length() > 0)
				{
					if (applicationKeyId.Length() == 0 && applicationKey.Length() == 0)
					{
						throw new EngineException(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
					}
					Authorize();
				}
				if (downloadAuthToken.Length() == 0 && downloadUrl.Length() == 0)
				{
					Authorize();
				}
			}
			else if (downloadUrl.Length() == 0)
			{
				// With an account token present, the download host must be known from Authorize or
				// set by config.
				throw new EngineException(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
			}
			ValidateRequired(bucketName, "BucketName must be specified when calling this method.", true);
			ValidateRequired(fileName, "FileName must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			// Builds <downloadUrl>/file/<bucket>/<name> with both parts URL-encoded, e.g. bucket
			// photos and name cat.jpg give <downloadUrl>/file/photos/cat.jpg.
			url.Set(downloadUrl.GetString());
			url.Append("/file/");
			url.AppendUrlEncoded(bucketName);
			url.AppendChar('/');
			url.AppendUrlEncoded(fileName);
			if (downloadAuthToken.Length() > 0)
			{
				// authMode 1 makes an expired download token raise 701 and leaves the account
				// token in place.
				authMode = 1;
			}
			// A configured download token wins over the account token.
			Download(url.GetString(), (downloadAuthToken.Length() > 0) ? downloadAuthToken.GetString() : authorizationToken.GetString());
		}

		public void DownloadFileById(string fileId)
		{
			EnsureAuthorized();
			ValidateRequired(fileId, "FileId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_download_file_by_id", url);
			SetOptionalHeader("fileId", fileId);
			// The fileId goes on the URL as a query parameter, and the account token authorizes
			// the download.
			Download(url.GetString(), authorizationToken.GetString());
		}

		public void GetBucket(string bucketId)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_buckets", url);
			SetOptionalHeader("accountId", accountInfo.GetAccountId());
			SetOptionalHeader("bucketId", bucketId);
			SendMethodRequest(url.GetString(), 1, "");
			AppendPath("/json/buckets");
			// The list is filtered by bucketId, so an empty list means the bucket does not exist
			// or is not visible to this key.
			if (GetChildCount() == 0)
			{
				throw new EngineException(ErrorGeneral, "Server Error [not_found]: Bucket not found.");
			}
			// Metadata and buckets are replaced, and ParseBuckets stores the bucket's info entries
			// into metadata as well as firing events.
			metadata.Clear();
			buckets.Clear();
			ParseBuckets(true, true);
		}

		public string GetDownloadAuthorization(string bucketId, string fileNamePrefix, int validDuration)
		{
			EnsureAuthorized();
			RequireNonEmpty(bucketId, "AllowedBucketId must be specified when calling this method.");
			RequireNonEmpty(fileNamePrefix, "AllowedPrefix must be specified when calling this method.");
			// Durations outside 1 to 604800 seconds are rejected before any request is sent.
			if (validDuration < 1 || validDuration > 604800)
			{
				throw new EngineException(202, "ValidityDuration must be a value in the range 1 to 604800, inclusive");
			}
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_get_download_authorization", url);
			SetOptionalHeader("bucketId", bucketId);
			SetOptionalHeader("fileNamePrefix", fileNamePrefix);
			SetOptionalHeaderInt("validDurationInSeconds", validDuration);
			SendMethodRequest(url.GetString(), 1, "");
			AppendPath("/json/authorizationToken");
			return GetText();
		}

		public void GetFileInfo(string fileId)
		{
			EnsureAuthorized();
			ValidateRequired(fileId, "FileId must be specified when calling this method.", true);
			FileInfo info = new FileInfo();
			FetchFileInfo(fileId, info);
			// files is replaced by this single entry.
			files.Clear();
			files.Add(info);
			metadata.Clear();
			FireFileList(info.GetId(), info.GetName(), info.GetBucketId(), info.GetSize(), info.GetContentType(), info.GetCreatedTime(), info.GetModifiedTime(), info.GetKind(), info.GetSha1Hash());
			// Metadata events fire because the bucket id is non-empty, and the entries are also
			// stored into metadata.
			ParseMetadata("/json/fileInfo", info.GetBucketId(), info.GetId(), metadata);
		}

		public string HideFile(string bucketId, string fileName)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ValidateRequired(fileName, "FileName must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_hide_file", url);
			SetOptionalHeader("bucketId", bucketId);
			SetOptionalHeader("fileName", fileName);
			SendMethodRequest(url.GetString(), 1, "");
			AppendPath("/json/fileId");
			return GetText();
		}

		public void ListKeys()
		{
			EnsureAuthorized();
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_keys", url);
			SetOptionalHeader("accountId", accountInfo.GetAccountId());
			// maxKeyCount is sent only when MaxAppKeyResults is not -1.
			SetOptionalHeaderIntIf(maxAppKeyResults != -1, "maxKeyCount", maxAppKeyResults);
			SetHeaderIfNotEmpty("startApplicationKeyId", appKeyMarker.GetString());
			SendMethodRequest(url.GetString(), 1, "");
			// The list is cleared on a first page, and on every page unless AccumulatePages is
			// set.
			if (!AccumulatePages || appKeyMarker.Length() == 0)
			{
				appKeys.Clear();
			}
			ParseKeys();
			// The marker becomes the next start id, or empty when no further page exists.
			if (!TryGetTextInternal("/json/nextApplicationKeyId", true, appKeyMarker))
			{
				appKeyMarker.Clear();
			}
		}

		public void ListBuckets()
		{
			EnsureAuthorized();
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_buckets", url);
			SetOptionalHeader("accountId", accountInfo.GetAccountId());
			// Keys limited to one bucket only ask about that bucket.
			SetHeaderIfNotEmpty("bucketId", accountInfo.GetAllowedBucketId());
			SendMethodRequest(url.GetString(), 1, "");
			buckets.Clear();
			ParseBuckets(listWithMetadata, false);
		}

		public void ListFileNames(string bucketId)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ListFiles(0, bucketId);
		}

		public void ListFileVersions(string bucketId)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ListFiles(2, bucketId);
		}

		public void ListUnfinishedLargeFiles(string bucketId)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ListFiles(1, bucketId);
		}

		public void ListParts(string multipartFileId)
		{
			EnsureAuthorized();
			ValidateRequired(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			// Uses the caller-visible partMarker and parts list and fires events, unlike the
			// paging in FinishLargeFile.
			ListPartsPage(multipartFileId, maxPartResults, true, parts, partMarker);
		}

		public void SendCustomRequest(string httpMethod, string operation, string body)
		{
			// ParseHttpMethod, with default 1, must yield method 1, 2 or 3; any other value
			// throws.
			int method = ParseHttpMethod(httpMethod, 1);
			switch (method)
			{
			default:
				if (method != 2)
				{
					throw new EngineException(202, "HttpMethod must be GET, HEAD, or POST.");
				}
				break;
			case 1:
			case 3:
				break;
			}
			RequireNonEmpty(operation, "Operation must be specified when calling this method.");
			TextBuffer url = new TextBuffer();
			// The operation name is used as given, e.g. "b2_list_buckets" becomes
			// <apiUrl>/b2api/v2/b2_list_buckets.
			BuildApiUrl(operation, url);
			StartTransferInternal(false, -1L, false);
			SendRequestWithData(url.GetString(), method, body, false);
			CompleteTransfer(data, false);
			if (IsPredicateMatch())
			{
				TextBuffer response = new TextBuffer();
				ReadResponseText(response);
				DeliverResponse(response);
			}
		}

		public string StartLargeFile(string bucketId, string fileName)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ValidateRequired(fileName, "FileName must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_start_large_file", url);
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("bucketId", bucketId);
			WriteProperty("fileName", fileName);
			// Content type falls back to b2/x-auto, and metadata plus any modified time go in
			// fileInfo.
			WriteProperty("contentType", (contentType.Length() > 0) ? contentType.GetString() : "b2/x-auto");
			WriteMetadataObject("fileInfo", false);
			bodyWriter.EndObject();
			SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
			AppendPath("/json/fileId");
			// The returned fileId identifies the large file for UploadPart, ListParts and
			// FinishLargeFile.
			return GetText();
		}

		public void UpdateBucket(string bucketId, string bucketType, bool updateInfo)
		{
			// Returns without a request when there is neither a new type nor info to send.
			if (LengthOf(bucketType) == 0 && !updateInfo)
			{
				return;
			}
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_update_bucket", url);
			BeginRoot();
			bodyWriter.StartObject();
			WriteProperty("accountId", accountInfo.GetAccountId());
			WriteProperty("bucketId", bucketId);
			WriteNonEmpty("bucketType", bucketType, 2);
			if (updateInfo)
			{
				// always=true writes bucketInfo even when metadata is empty, as an empty object.
				WriteMetadataObject("bucketInfo", true);
			}
			if (ifRevision.Length() > 0)
			{
				// ifRevisionIs is sent only when IfRevision is configured; its text is parsed as a
				// long.
				WriteLong("ifRevisionIs", ifRevision.ToLong());
			}
			bodyWriter.EndObject();
			SendMethodRequest(url.GetString(), 2, bodyWriter.GetContent());
		}

		public string UploadFile(string bucketId, string fileName)
		{
			EnsureAuthorized();
			ValidateRequired(bucketId, "BucketId must be specified when calling this method.", true);
			ValidateRequired(fileName, "FileName must be specified when calling this method.", true);
			// The large-upload check needs the remaining length of the local source, so it is
			// checked for readability first.
			if (SimpleUploadLimitBytes != -1L)
			{
				ValidateLocalFileReadable();
				long length = GetRemainingLength(data);
				if (length > SimpleUploadLimitBytes)
				{
					// For example, with a limit of 200 and 250 bytes remaining, the upload goes
					// through UploadLargeFile and returns the large file's id.
					return UploadLargeFile(bucketId, fileName, length);
				}
			}
			try
			{
				DebugLogging = true;
				ClearLogBuffers();
				TextBuffer uploadUrl = new TextBuffer();
				TextBuffer uploadToken = new TextBuffer();
				TextBuffer encoded = new TextBuffer();
				GetUploadUrl(bucketId, false, uploadUrl, uploadToken);
				// The file name is URL-encoded into X-Bz-File-Name, and each metadata entry
				// becomes an X-Bz-Info-<name> header with a URL-encoded value.
				encoded.AppendUrlEncoded(fileName);
				SetRequestHeader("X-Bz-File-Name", encoded.GetString());
				base.SetContentType((contentType.Length() > 0) ? contentType.GetString() : "b2/x-auto");
				SetRequestHeaderIfPresent("X-Bz-Info-src_last_modified_millis", clientModifiedTime.GetString());
				FileMetadata item = null;
				for (int i = 0; i < metadata.Size(); i++)
				{
					item = (FileMetadata)metadata.ItemAt(i);
					ScratchBuffer.Set("X-Bz-Info-");
					ScratchBuffer.Append(item.GetName());
					encoded.Clear();
					encoded.AppendUrlEncoded(item.GetValue());
					SetRequestHeader(ScratchBuffer.GetString(), encoded.GetString());
				}
				// authMode 2 makes a token error raise 702 and leaves the account token in place.
				authMode = 2;
				UploadContent(uploadUrl.GetString(), uploadToken.GetString(), true);
			}
			finally
			{
				DebugLogging = false;
				ClearSession();
			}
			// The fileId is read after the finally block from the response kept by the inherited
			// reader.
			AppendPath("/json/fileId");
			return GetText();
		}

		public void UploadPart(string multipartFileId, int partNumber)
		{
			EnsureAuthorized();
			ValidateRequired(multipartFileId, "MultipartFileId must be specified when calling this method.", true);
			try
			{
				DebugLogging = true;
				ClearLogBuffers();
				TextBuffer uploadUrl = new TextBuffer();
				TextBuffer uploadToken = new TextBuffer();
				GetUploadUrl(multipartFileId, true, uploadUrl, uploadToken);
				// The caller picks the part number; unlike SendPart, nextPartNumber is not used or
				// advanced here.
				SetRequestHeaderInt("X-Bz-Part-Number", partNumber);
				authMode = 2;
				// allowTransform=false sends the data as it is, without the temp-file step used by
				// whole-file uploads.
				UploadContent(uploadUrl.GetString(), uploadToken.GetString(), false);
			}
			finally
			{
				DebugLogging = false;
				ClearSession();
			}
		}

		private void WriteMetadataObject(string name, bool always)
		{
			// Only a "fileInfo" object gets src_last_modified_millis. For "bucketInfo" with no
			// metadata and always=false, nothing at all is written.
			bool includeModifiedTime = CompareStrings("fileInfo", name) == 0 && clientModifiedTime.Length() > 0;
			if (!always && metadata.Size() == 0 && !includeModifiedTime)
			{
				return;
			}
			bodyWriter.WriteName(name);
			bodyWriter.StartObject();
			if (includeModifiedTime)
			{
				WriteProperty("src_last_modified_millis", clientModifiedTime.GetString());
			}
			FileMetadata item = null;
			for (int i = 0; i < metadata.Size(); i++)
			{
				item = (FileMetadata)metadata.ItemAt(i);
				WriteProperty(item.GetName(), item.GetValue());
			}
			bodyWriter.EndObject();
		}

		private void EnsureAuthorized()
		{
			// Authorizes lazily, so the first call on a new or reset object, or the first call
			// after HandleErrorBody cleared an expired token, triggers Authorize.
			if (authorizationToken.Length() == 0)
			{
				Authorize();
			}
		}

		private void BuildApiUrl(string operation, TextBuffer url)
		{
			// For example, apiUrl X and operation b2_list_buckets give X/b2api/v2/b2_list_buckets.
			url.Set(apiUrl.GetString());
			url.Append("/b2api/");
			url.Append("v2");
			url.AppendChar('/');
			url.Append(operation);
		}

		private void Download(string url, string token)
		{
			// A Range header is added only when RangeBuffer produces a non-empty value.
			BuildRangeHeader(ScratchBuffer);
			SetRequestHeaderIfPresent(RangeHeader, ScratchBuffer.GetString());
			try
			{
				ResumeOrRestart(true);
				StartTransfer(true);
				SetAuthorization(token);
				SendRequestWithData(url, 1, "", false);
			}
			finally
			{
				ResetTransfer();
			}
			// Runs after ResetTransfer, so the received body is moved into data only when the
			// request did not throw.
			CompleteTransfer(data, true);
		}

		protected internal bool FileExists(string bucketName, string fileName)
		{
			TextBuffer url = new TextBuffer();
			url.Set(downloadUrl.GetString());
			url.Append("/file/");
			url.AppendUrlEncoded(bucketName);
			url.AppendChar('/');
			url.AppendUrlEncoded(fileName);
			try
			{
				// Method 3 with no body; any EngineException, whether not-found or otherwise,
				// yields false.
				SendMethodRequest(url.GetString(), 3, "");
				return true;
			}
			catch (EngineException)
			{
			}
			return false;
		}

		private void ComputeHash(string path, ByteBuffer bytes, TextBuffer result)
		{
			// The hasher is reset and reconfigured on each call, and its input stream is left open
			// so the upload can still read it.
			hasher.Reset();
			hasher.SetUsePlatformHash(UsePlatformHash);
			hasher.SetAlgorithm(0);
			hasher.Config("CloseInputStreamAfterProcessing=False");
			long position = -1L;
			// Source priority: explicit bytes, then a temp path, then UploadStream, then
			// LocalFile, then the data buffer.
			if (bytes != null)
			{
				hasher.SetInputBytes(bytes.GetBytes());
			}
			else if (LengthOf(path) > 0)
			{
				hasher.SetInputPath(path);
			}
			else if (UploadStream != null)
			{
				// The stream position is saved so SeekUploadStream can rewind after hashing, and
				// the upload then reads the same bytes.
				position = GetUploadStreamPosition();
				hasher.SetInputStream(UploadStream);
			}
			else if (LocalFile.Size() > 0)
			{
				hasher.SetInputPath(GetLocalFileText());
			}
			else
			{
				hasher.SetInputBytes(data.GetBytes());
			}
			hasher.ProcessStream();
			SeekUploadStream(position);
			result.SetBytes(hasher.GetOutputBytes());
			// The digest is sent as hex text in X-Bz-Content-Sha1.
			result.EncodeHex();
		}

		private void FetchFileInfo(string fileId, FileInfo info)
		{
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_get_file_info", url);
			SetOptionalHeader("fileId", fileId);
			SendMethodRequest(url.GetString(), 1, "");
			ReadFileInfo("/json", info);
		}

		private void ListFiles(int mode, string bucketId)
		{
			TextBuffer url = new TextBuffer();
			// A call continues paging only when the mode matches the previous call and a marker is
			// pending; switching modes starts from the first page.
			bool continuing = lastListMode == mode && ((mode == 2 && versionMarker.Length() > 0) || fileMarker.Length() > 0);
			// Keys limited to a prefix get that prefix by default. It is written into the prefix
			// field, so it persists for later calls.
			if (LengthOf(accountInfo.GetAllowedPrefix()) > 0 && prefix.Length() == 0)
			{
				prefix.Set(accountInfo.GetAllowedPrefix());
			}
			SetOptionalHeader("bucketId", bucketId);
			// Unfinished large files take the prefix as namePrefix; the other modes use
			// PrefixParameter.
			SetHeaderIfNotEmpty((mode == 1) ? "namePrefix" : PrefixParameter, prefix.GetString());
			switch (mode)
			{
			case 0:
				BuildApiUrl("b2_list_file_names", url);
				SetHeaderIfNotEmpty(DelimiterParameter, delimiter.GetString());
				SetOptionalHeaderIntIf(maxResults != -1, "maxFileCount", maxResults);
				if (continuing)
				{
					SetOptionalHeader("startFileName", fileMarker.GetString());
				}
				break;
			case 1:
				BuildApiUrl("b2_list_unfinished_large_files", url);
				if (continuing)
				{
					SetOptionalHeader("startFileId", fileMarker.GetString());
				}
				break;
			case 2:
			{
				BuildApiUrl("b2_list_file_versions", url);
				SetHeaderIfNotEmpty(DelimiterParameter, delimiter.GetString());
				SetOptionalHeaderIntIf(maxResults != -1, "maxFileCount", maxResults);
				if (!continuing)
				{
					break;
				}
				// versionMarker holds the next file name, optionally followed by MarkerTemplate
				// and the next file id; these become startFileName and startFileId.
				StringList markers = new StringList();
				ExtractPathSegments(versionMarker.GetString(), MarkerTemplate, markers);
				SetOptionalHeader("startFileName", markers.ItemAt(0));
				SetOptionalHeaderIf(markers.Size() == 2, "startFileId", markers.ItemAt(1));
				break;
			}
			}
			SendMethodRequest(url.GetString(), 1, "");
			// Results are kept only when AccumulatePages is set and this call continued the
			// previous page in the same mode.
			if (!AccumulatePages || lastListMode != mode || !continuing)
			{
				files.Clear();
			}
			ParseFiles();
			switch (mode)
			{
			case 0:
				if (!TryGetTextInternal("/json/nextFileName", true, fileMarker))
				{
					fileMarker.Clear();
				}
				break;
			case 1:
				if (!TryGetTextInternal("/json/nextFileId", true, fileMarker))
				{
					fileMarker.Clear();
				}
				break;
			case 2:
				// Stores nextFileName, then appends the separator and nextFileId when that id is
				// present and not null.
				if (TryGetTextInternal("/json/nextFileName", true, versionMarker))
				{
					if (ExistsAt("/json/nextFileId") && !IsNull())
					{
						versionMarker.Append(MarkerTemplate);
						versionMarker.Append(GetText());
					}
				}
				else
				{
					versionMarker.Clear();
				}
				break;
			}
			lastListMode = mode;
		}

		private void CollectFileVersionIds(string bucketId, string fileName, StringList fileIds)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer nextFileName = new TextBuffer();
			TextBuffer nextFileId = new TextBuffer();
			BuildApiUrl("b2_list_file_versions", url);
			do
			{
				SetOptionalHeader("bucketId", bucketId);
				// Pages of up to 10000 entries are requested, filtered by the file name as a
				// prefix.
				SetOptionalHeaderInt("maxFileCount", 10000);
				SetOptionalHeader(PrefixParameter, fileName);
				SetHeaderIfNotEmpty("startFileName", nextFileName.GetString());
				SetHeaderIfNotEmpty("startFileId", nextFileId.GetString());
				SendMethodRequest(url.GetString(), 1, "");
				AppendPath("/json/files");
				// Response child indexes are 1-based.
				for (int count = GetChildCount(), index = 1; index <= count; index++)
				{
					AppendIndexed("/json/files", index, "/fileName");
					// Prefix matching also returns longer names such as "a.txt.bak" for "a.txt",
					// so only exact name matches are kept.
					if (CompareStrings(fileName, GetText()) == 0)
					{
						AppendIndexed("/json/files", index, "/fileId");
						fileIds.AddItem(GetText());
					}
				}
				if (!TryGetTextInternal("/json/nextFileName", true, nextFileName))
				{
					nextFileName.Clear();
				}
				if (!TryGetTextInternal("/json/nextFileId", true, nextFileId))
				{
					nextFileId.Clear();
				}
			}
			while (nextFileName.Length() > 0 || nextFileId.Length() > 0);
		}

		private void ListPartsPage(string fileId, int maxCount, bool fireEvents, SharedCore.ObjectList target, TextBuffer marker)
		{
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_parts", url);
			SetOptionalHeader("fileId", fileId);
			// startPartNumber is the previous page's nextPartNumber, sent only after the first
			// page.
			SetOptionalHeaderIntIf(marker.Length() > 0, "startPartNumber", marker.ToInt());
			SetOptionalHeaderIntIf(maxCount != -1, "maxPartCount", maxCount);
			SendMethodRequest(url.GetString(), 1, "");
			// The target is always cleared on a first page; with events on, it is also cleared on
			// later pages unless AccumulatePages is set.
			if ((fireEvents && !AccumulatePages) || marker.Length() == 0)
			{
				target.Clear();
			}
			ParseParts(fireEvents, target);
			if (!TryGetTextInternal("/json/nextPartNumber", true, marker))
			{
				marker.Clear();
			}
		}

		private void ParseAuthorization()
		{
			// Both URLs are needed for every later call, so a response without them fails the
			// authorization.
			if (!TryGetText("/json/apiUrl", apiUrl) || !TryGetText("/json/downloadUrl", downloadUrl))
			{
				throw new EngineException(ErrorGeneral, "The server's response did not include the required information.");
			}
			if (ExistsAt("/json/accountId"))
			{
				accountInfo.SetAccountId(GetText());
			}
			// Allowed bucket, name and prefix stay unset when the key is unrestricted and the JSON
			// value is null.
			if (ExistsAt("/json/allowed/bucketId") && !IsNull())
			{
				accountInfo.SetAllowedBucketId(GetText());
			}
			if (ExistsAt("/json/allowed/bucketName") && !IsNull())
			{
				accountInfo.SetAllowedBucketName(GetText());
			}
			if (ExistsAt("/json/allowed/namePrefix") && !IsNull())
			{
				accountInfo.SetAllowedPrefix(GetText());
			}
			if (ExistsAt("/json/authorizationToken"))
			{
				accountInfo.SetAuthorizationToken(GetText());
				authorizationToken.Set(GetText());
			}
			if (ExistsAt("/json/allowed/capabilities"))
			{
				StringList capabilities = new StringList();
				ReadChildrenInto(capabilities);
				// Capabilities are stored joined with commas, the same form CreateKey accepts.
				JoinStrings(capabilities, ",", ScratchBuffer);
				accountInfo.SetCapabilities(ScratchBuffer.GetString());
			}
			if (ExistsAt("/json/absoluteMinimumPartSize"))
			{
				accountInfo.SetAbsoluteMinimumPartSize(ReadLong());
			}
			if (ExistsAt("/json/recommendedPartSize"))
			{
				long recommended = ReadLong();
				accountInfo.SetRecommendedPartSize(recommended);
				// Part sizing is taken from the server only when unset or after credentials
				// changed, so a FragmentSize set by the caller survives reauthorization.
				if (FragmentSize == -1 || credentialsChanged)
				{
					// For example, recommended 100000000 gives FragmentSize 100000000 and
					// SimpleUploadLimitBytes 200000000; values above int.MaxValue are capped for
					// FragmentSize but not doubled with the cap.
					FragmentSize = ((recommended <= 2147483647) ? ((int)recommended) : int.MaxValue);
					SimpleUploadLimitBytes = 2 * recommended;
					credentialsChanged = false;
				}
			}
		}

		private void ParseKeys()
		{
			StringList capabilities = new StringList();
			AppendPath("/json/keys");
			TextBuffer path = new TextBuffer();
			for (int count = GetChildCount(), index = 1; index <= count; index++)
			{
				// Each field is read relative to this key's own path, and a missing field leaves
				// the KeyInfo default.
				AppendIndex("/json/keys", index);
				path.Set(GetPath());
				KeyInfo key = new KeyInfo();
				if (ExistsAtSuffix(path.GetString(), "/bucketId"))
				{
					key.SetAllowedBucketId(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/namePrefix"))
				{
					key.SetAllowedPrefix(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/capabilities"))
				{
					ReadChildrenInto(capabilities);
					JoinStrings(capabilities, ",", ScratchBuffer);
					key.SetCapabilities(ScratchBuffer.GetString());
				}
				if (ExistsAtSuffix(path.GetString(), "/expirationTimestamp"))
				{
					key.SetExpirationTime(ReadLong());
				}
				if (ExistsAtSuffix(path.GetString(), "/applicationKeyId"))
				{
					key.SetKeyId(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/keyName"))
				{
					key.SetKeyName(GetText());
				}
				appKeys.Add(key);
				FireAppKeyList(key.GetKeyId(), key.GetKeyName(), key.GetCapabilities(), key.GetAllowedBucketId(), key.GetAllowedPrefix(), key.GetExpirationTime());
			}
		}

		private void ParseBuckets(bool withMetadata, bool storeMetadata)
		{
			AppendPath("/json/buckets");
			TextBuffer path = new TextBuffer();
			for (int count = GetChildCount(), index = 1; index <= count; index++)
			{
				AppendIndex("/json/buckets", index);
				path.Set(GetPath());
				BucketInfo bucket = new BucketInfo();
				if (ExistsAtSuffix(path.GetString(), "/bucketId"))
				{
					bucket.SetId(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/bucketType"))
				{
					bucket.SetKind(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/bucketName"))
				{
					bucket.SetName(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/revision"))
				{
					bucket.SetRevision(ReadLong());
				}
				buckets.Add(bucket);
				FireBucketList(bucket.GetId(), bucket.GetName(), bucket.GetKind(), bucket.GetRevision());
				// Bucket info is read only when requested and non-empty; GetBucket also stores it
				// into metadata.
				if (withMetadata && ExistsAtSuffix(path.GetString(), "/bucketInfo") && GetChildCount() > 0)
				{
					path.Set(GetPath());
					ParseMetadata(path.GetString(), bucket.GetId(), "", storeMetadata ? metadata : null);
				}
			}
		}

		private void ParseFiles()
		{
			AppendPath("/json/files");
			TextBuffer path = new TextBuffer();
			for (int count = GetChildCount(), index = 1; index <= count; index++)
			{
				AppendIndex("/json/files", index);
				path.Set(GetPath());
				FileInfo info = new FileInfo();
				ReadFileInfo(path.GetString(), info);
				files.Add(info);
				FireFileList(info.GetId(), info.GetName(), info.GetBucketId(), info.GetSize(), info.GetContentType(), info.GetCreatedTime(), info.GetModifiedTime(), info.GetKind(), info.GetSha1Hash());
				// File metadata is only reported through events here, never stored.
				if (listWithMetadata && ExistsAtSuffix(path.GetString(), "/fileInfo") && GetChildCount() > 0)
				{
					path.Set(GetPath());
					ParseMetadata(path.GetString(), info.GetBucketId(), info.GetId(), null);
				}
			}
		}

		private void ReadFileInfo(string path, FileInfo info)
		{
			if (ExistsAtSuffix(path, "/bucketId"))
			{
				info.SetBucketId(GetText());
			}
			if (ExistsAtSuffix(path, "/contentType") && !IsNull())
			{
				info.SetContentType(GetText());
			}
			if (ExistsAtSuffix(path, "/uploadTimestamp"))
			{
				info.SetCreatedTime(ReadLong());
			}
			if (ExistsAtSuffix(path, "/fileId") && !IsNull())
			{
				info.SetId(GetText());
			}
			if (ExistsAtSuffix(path, "/action"))
			{
				info.SetKind(GetText());
			}
			if (ExistsAtSuffix(path, "/contentMd5") && !IsNull())
			{
				info.SetMd5Hash(GetText());
			}
			if (ExistsAtSuffix(path, "/fileInfo/src_last_modified_millis") && !IsNull())
			{
				info.SetModifiedTime(ReadLong());
			}
			if (ExistsAtSuffix(path, "/fileName"))
			{
				info.SetName(GetText());
			}
			// A contentSha1 of "none", compared without regard to case, leaves the hash unset.
			if (ExistsAtSuffix(path, "/contentSha1") && !IsNull() && CompareIgnoreCase("none", GetText()) != 0)
			{
				info.SetSha1Hash(GetText());
			}
			if (ExistsAtSuffix(path, "/contentLength"))
			{
				info.SetSize(ReadLong());
			}
		}

		private void ParseMetadata(string path, string bucketId, string fileId, SharedCore.ObjectList target)
		{
			// Events fire only when a bucket id is known; entry names come from the JSON element
			// names.
			bool fireEvents = LengthOf(bucketId) > 0;
			AppendPath(path);
			for (int count = GetChildCount(), index = 1; index <= count; index++)
			{
				AppendIndex(path, index);
				if (target != null)
				{
					FileMetadata item = new FileMetadata();
					item.SetName(GetElement());
					item.SetValue(GetText());
					target.Add(item);
				}
				if (fireEvents)
				{
					FireMetadataList(bucketId, fileId, GetElement(), GetText());
				}
			}
		}

		private void ParseParts(bool fireEvents, SharedCore.ObjectList target)
		{
			AppendPath("/json/parts");
			TextBuffer path = new TextBuffer();
			for (int count = GetChildCount(), index = 1; index <= count; index++)
			{
				AppendIndex("/json/parts", index);
				path.Set(GetPath());
				PartInfo part = new PartInfo();
				if (ExistsAtSuffix(path.GetString(), "/uploadTimestamp"))
				{
					part.SetCreatedTime(ReadLong());
				}
				if (ExistsAtSuffix(path.GetString(), "/contentMd5") && !IsNull())
				{
					part.SetMd5Hash(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/partNumber"))
				{
					part.SetPartNumber(ReadInt());
				}
				if (ExistsAtSuffix(path.GetString(), "/contentSha1"))
				{
					part.SetSha1Hash(GetText());
				}
				if (ExistsAtSuffix(path.GetString(), "/contentLength"))
				{
					part.SetSize(ReadLong());
				}
				target.Add(part);
				// Parts are always added to the target, but events fire only for ListParts.
				if (fireEvents)
				{
					FirePartList(part.GetPartNumber(), part.GetFileId(), part.GetSize(), part.GetCreatedTime(), part.GetSha1Hash());
				}
			}
		}

		private void GetUploadUrl(string id, bool forPart, TextBuffer uploadUrl, TextBuffer uploadToken)
		{
			// Part URLs are requested by large file id and simple upload URLs by bucket id; both
			// responses carry uploadUrl and authorizationToken.
			BuildApiUrl(forPart ? "b2_get_upload_part_url" : "b2_get_upload_url", uploadUrl);
			SetOptionalHeader(forPart ? "fileId" : "bucketId", id);
			SendMethodRequest(uploadUrl.GetString(), 1, "");
			AppendPath("/json/uploadUrl");
			uploadUrl.Set(GetText());
			AppendPath("/json/authorizationToken");
			uploadToken.Set(GetText());
		}

		private string UploadLargeFile(string bucketId, string fileName, long length)
		{
			TextBuffer tempPath = new TextBuffer();
			bool tempCreated = false;
			try
			{
				DebugLogging = true;
				ClearLogBuffers();
				// A restored resume state keeps its largeFileId and skips starting a new large
				// file; otherwise a new one starts at part 1.
				if (largeFileId.Length() == 0)
				{
					largeFileId.Set(StartLargeFile(bucketId, fileName));
					nextPartNumber = 1;
				}
				// StartByte at or past the length means every part is already sent and only
				// finishing remains.
				if (StartByte < length)
				{
					// When data needs processing, it is written to a temp file first, and the
					// length becomes that file's length.
					if ((length > 0 || UploadStream != null) && HasPendingData())
					{
						ReadTempPath(tempPath);
						ProcessCrypto(tempPath.GetString(), true, data, UploadStream);
						tempCreated = true;
						length = GetFileLength(tempPath.GetString());
					}
					// A part URL and token restored from resume state or kept from earlier parts
					// are reused; a new pair is fetched only when one is missing.
					if (partUploadUrl.Length() == 0 || partUploadToken.Length() == 0)
					{
						GetUploadUrl(largeFileId.GetString(), true, partUploadUrl, partUploadToken);
					}
					TransferChunks(length, data, tempPath.GetString());
				}
				// Resume fields are cleared only after the finish call succeeds, so a failure
				// leaves them in place for GetResumableUploadState.
				FinishLargeFile(largeFileId.GetString());
				ScratchBuffer.Set(largeFileId.GetString());
				StartByte = 0L;
				nextPartNumber = 0;
				partUploadUrl.Clear();
				partUploadToken.Clear();
				largeFileId.Clear();
				return ScratchBuffer.GetString();
			}
			finally
			{
				DebugLogging = false;
				if (tempCreated)
				{
					DeleteFileQuietly(tempPath.GetString());
				}
				ClearSession();
			}
		}

		private void UploadContent(string uploadUrl, string uploadToken, bool allowTransform)
		{
			ValidateLocalFileReadable();
			TextBuffer tempPath = new TextBuffer();
			bool tempCreated = false;
			long length = GetRemainingLength(data);
			// Only whole-file uploads may be routed through a processed temp file; parts are sent
			// as they are.
			if (allowTransform)
			{
				if (length > 0 || UploadStream != null)
				{
					if (HasPendingData())
					{
						ReadTempPath(tempPath);
						ProcessCrypto(tempPath.GetString(), true, data, UploadStream);
						tempCreated = true;
						length = GetFileLength(tempPath.GetString());
					}
				}
			}
			try
			{
				BeginProgress(length);
				// The hash is computed over the temp file when one exists, so it matches the bytes
				// actually sent.
				ComputeHash(tempPath.GetString(), null, ScratchBuffer);
				SetRequestHeader("X-Bz-Content-Sha1", ScratchBuffer.GetString());
				SetAuthorization(uploadToken);
				// ResolveTarget chooses between sending the data buffer directly and a method-2
				// request with no inline body.
				if (ResolveTarget(tempPath.GetString()))
				{
					TransmitData(uploadUrl, 2, data.GetBytes(), data.Length(), true);
				}
				else
				{
					SendMethodRequest(uploadUrl, 2, "");
				}
			}
			finally
			{
				// Progress state is reset and the temp file removed even when the send fails.
				ResetProgressState();
				if (tempCreated)
				{
					DeleteFileQuietly(tempPath.GetString());
				}
			}
		}

		/// <summary>
		/// Sends one chunk as the next part. On code 702, which covers an expired part token and
		/// busy endpoints, it fetches a fresh part URL and token and retries once; a second failure
		/// propagates.
		/// </summary>
		protected internal override void OnChunk(ByteBuffer chunk, long position)
		{
			TextBuffer hash = new TextBuffer();
			try
			{
				ComputeHash("", chunk, hash);
				SendPart(chunk, hash.GetString());
			}
			catch (EngineException ex) when (ex.GetCode() == 702)
			{
				retryingPart = true;
				// retryingPart makes ClearSession skip the base clear while the new URL is
				// fetched.
				ClearSession();
				GetUploadUrl(largeFileId.GetString(), true, partUploadUrl, partUploadToken);
				SendPart(chunk, hash.GetString());
			}
			finally
			{
				retryingPart = false;
				ClearSession();
			}
		}

		private void SendPart(ByteBuffer chunk, string hash)
		{
			authMode = 3;
			SetAuthorization(partUploadToken.GetString());
			SetRequestHeaderInt("X-Bz-Part-Number", nextPartNumber);
			SetRequestHeader("X-Bz-Content-Sha1", hash);
			TransmitData(partUploadUrl.GetString(), 2, chunk.GetBytes(), chunk.Length(), true);
			// StartByte and nextPartNumber advance only after a successful send, so a failed part
			// keeps its number for the retry or a resumed upload.
			StartByte += chunk.Length();
			nextPartNumber++;
		}

		private void BuildRequestUrl(string url, TextBuffer result)
		{
			result.Set(url);
			result.Normalize();
			// Query parameters here, and also the caller's SetOptionalHeader pairs, are gathered
			// into OptionalHeaders and written out as one query string.
			for (int i = 0; i < queryParams.Size(); i++)
			{
				StringPair param = (StringPair)queryParams.ItemAt(i);
				SetOptionalHeader(param.GetFirst(), param.GetSecond());
			}
			// Any query string already in the URL is removed and its pairs re-added, e.g. "op?a=1"
			// becomes "op" plus a pair named a with value 1.
			int queryStart = result.IndexOf('?');
			if (queryStart > -1)
			{
				StringList pairs = new StringList();
				ExtractPathSegments(result.Substring(queryStart + 1), "&", pairs);
				result.Keep(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int j = 0; j < pairs.Size(); j++)
				{
					name.Set(pairs.ItemAt(j));
					int equals = name.IndexOf('=');
					if (equals < 0 || equals >= name.Length() - 1)
					{
						value.Clear();
					}
					else
					{
						// A pair with nothing before "=", such as "=x", is dropped.
						if (equals <= 0)
						{
							continue;
						}
						value.Set(name.Substring(equals + 1));
						name.Keep(0, equals);
					}
					SetOptionalHeader(name.GetString(), value.GetString());
				}
			}
			for (int k = 0; k < OptionalHeaders.Size(); k++)
			{
				StringPair header = (StringPair)OptionalHeaders.ItemAt(k);
				// The first pair is joined with '?' and the rest with '&', each name and value
				// URL-encoded, giving e.g. "op?fileId=F&a=1".
				result.AppendChar((k > 0) ? '&' : '?');
				result.AppendUrlEncoded(header.GetFirst());
				result.AppendChar('=');
				result.AppendUrlEncoded(header.GetSecond());
			}
		}

		protected internal void ParseOtherHeaders()
		{
			TextBuffer line = new TextBuffer();
			HeaderReader reader = new HeaderReader();
			StringPair header = null;
			reader.Init(otherHeaders.GetString(), LineBreak);
			reader.SetSkipEmpty(true);
			while (reader.MoveNext())
			{
				line.Set(reader.Current());
				int colon = line.IndexOf(':');
				// A line without a colon continues the previous header with a space, so "X-A: 1"
				// followed by "more" gives "X-A: 1 more"; such lines before any header are
				// ignored.
				if (colon >= 0)
				{
					header = new StringPair();
					header.SetFirstWithCount(line.GetString(), colon);
					line.DropStart(colon + 1);
					line.Trim();
					header.SetSecond(line.GetString());
					RequestHeaders.Add(header);
				}
				else if (header != null)
				{
					line.Trim();
					header.AppendToSecond(" ");
					header.AppendToSecond(line.GetString());
				}
			}
		}

		private void ApplyRequestHeaders()
		{
			TextBuffer headers = new TextBuffer();
			StringPair header = null;
			for (int i = 0; i < RequestHeaders.Size(); i++)
			{
				header = (StringPair)RequestHeaders.ItemAt(i);
				headers.Append(header.GetFirst());
				headers.Append(": ");
				headers.Append(header.GetSecond());
				headers.Append(LineBreak);
			}
			// RequestHeaders is written back as raw "Name: value" lines, each ended with
			// LineBreak.
			base.SetRawHeaders(headers.GetString());
		}

		protected internal override void TransmitData(string url, int method, byte[] body, int length, bool readResponse)
		{
			// A negative length means the whole body array is sent.
			if (length < 0)
			{
				length = body.Length;
			}
			TextBuffer requestUrl = new TextBuffer();
			try
			{
				// Only account-token requests attach the token here; download, upload and part
				// requests set their own token, and Authorize uses -1 to attach none.
				if (authMode == 0)
				{
					SetAuthorization(authorizationToken.GetString());
				}
				BuildRequestUrl(url, requestUrl);
				ParseOtherHeaders();
				ApplyRequestHeaders();
				SetUrl(requestUrl.GetString());
				SetPostData(body, 0, length);
				PerformRequest(method, readResponse);
			}
			finally
			{
				// Logs are always written, but in a DebugLogging operation they are not cleared
				// first, so entries from earlier requests remain.
				if (!DebugLogging)
				{
					ClearLogBuffers();
				}
				LogRequestResponse();
				ClearSession();
			}
		}

		protected internal override void ClearSession()
		{
			// authMode returns to 0, so the next request defaults to the account token.
			authMode = 0;
			if (retryingPart)
			{
				RequestHeaders.Clear();
				queryParams.Clear();
			}
			else
			{
				base.ClearSession();
			}
			base.SetUser("");
			base.SetPassword("");
			SetAuthorization("");
			base.SetContentType("");
			base.SetRawHeaders("");
			SetRequestData("");
		}

		protected internal override void HandleErrorBody(TextBuffer body)
		{
			TextBuffer message = new TextBuffer();
			BeginWriteBody();
			try
			{
				// An error body like {"code":"c","message":"m"} becomes "Server Error [c]: m"; a
				// body that fails to parse is used as the message unchanged.
				rootWriter.SetInput(body.GetString());
				rootWriter.Parse();
				rootWriter.SetXPath("/json/code");
				message.Format("Server Error [%s]", new object[1]
				{
					GetText()
				});
				if (ExistsAt("/json/message") && !IsNull())
				{
					message.AppendFormat(": %s", new object[1]
					{
						GetText()
					});
				}
			}
			catch (Exception)
			{
				message.SetBytes(body.GetBytes());
			}
			// Which token failed depends on authMode: the account token is cleared so
			// EnsureAuthorized reauthorizes (700), a download token raises 701, and part tokens
			// are cleared along with their URL and raise 702, as upload tokens do.
			if (message.Contains("bad_auth_token") || message.Contains("expired_auth_token"))
			{
				int code = 700;
				switch (authMode)
				{
				case 0:
					authorizationToken.Clear();
					break;
				case 1:
					code = 701;
					break;
				case 3:
					partUploadToken.Clear();
					partUploadUrl.Clear();
					code = 702;
					break;
				case 2:
					code = 702;
					break;
				}
				throw new EngineException(code, message.GetString());
			}
			// A busy upload endpoint is reported as 702 as well, so OnChunk fetches a new part URL
			// and retries.
			if (message.Contains("service_unavailable") && message.Contains("busy"))
			{
				throw new EngineException(702, message.GetString());
			}
			if (message.Contains("unauthorized") || message.Contains("unsupported"))
			{
				throw new EngineException(ErrorStreamUnsupported, message.GetString());
			}
			throw new EngineException(ErrorGeneral, message.GetString());
		}

		public void FireAppKeyList(string keyId, string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long expirationTime)
		{
			// Each Fire* method forwards to the owner only when the owner implements
			// IClientEvents.
			if (events != null)
			{
				events.FireAppKeyList(keyId, keyName, capabilities, allowedBucketId, allowedPrefix, expirationTime);
			}
		}

		public void FireBucketList(string id, string name, string kind, long revision)
		{
			if (events != null)
			{
				events.FireBucketList(id, name, kind, revision);
			}
		}

		public void FireFileList(string id, string name, string bucketId, long size, string contentType, long createdTime, long modifiedTime, string kind, string sha1Hash)
		{
			if (events != null)
			{
				events.FireFileList(id, name, bucketId, size, contentType, createdTime, modifiedTime, kind, sha1Hash);
			}
		}

		public override void CheckAbort(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			// Fragment progress and the interrupt flag array are passed to the owner, which can
			// set the flag to request an abort.
			if (events != null)
			{
				events.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
			}
		}

		void IClientEvents.FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			// Calls arriving through this object's IClientEvents interface are routed through
			// CheckAbort to the owner.
			CheckAbort(fragmentNumber, fragmentCount, interrupt);
		}

		public void FireMetadataList(string bucketId, string fileId, string name, string value)
		{
			if (events != null)
			{
				events.FireMetadataList(bucketId, fileId, name, value);
			}
		}

		public void FirePartList(int partNumber, string fileId, long size, long createdTime, string sha1Hash)
		{
			if (events != null)
			{
				events.FirePartList(partNumber, fileId, size, createdTime, sha1Hash);
			}
		}
	}
}
