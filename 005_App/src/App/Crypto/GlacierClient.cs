/*
 * Implements a client for the Amazon Glacier REST API on top of TransferSession. Each public
 * operation stores its inputs in fields, sets `operation`, and calls ExecuteRequest.
 * ExecuteRequest runs the same fixed pipeline every time: clear old results, build the URL and
 * query parameters, build the headers, build the body and its hashes, sign, send, then parse the
 * JSON or XML reply into lists, markers and ids. Multipart uploads keep running state across
 * calls. Each part's size and raw tree hash are added to `archiveSize` and `partHashes`, and
 * CompleteMultipartUpload turns those into the archive-size and tree-hash headers.
 */
using System;
using System.Data;
using System.ComponentModel;

namespace App.Crypto
{
	class GlacierClient : TransferSession
	{
		/// <summary>
		/// Operation codes stored in `operation`. Every builder and parser switches on this value
		/// to choose the method, path, headers, body and response handling.
		/// </summary>
		private const int OpNone  = 0;
		private const int OpCreateVault = 1;
		private const int OpDeleteVault = 2;
		private const int OpGetVault  = 3;
		private const int OpListVaults = 4;
		private const int OpSetNotifications = 5;
		private const int OpGetNotifications = 6;
		private const int OpDeleteNotifications  = 7;
		private const int OpUploadArchive  = 8;
		private const int OpDeleteArchive  = 9;
		private const int OpInitiateJob  = 10;
		private const int OpDescribeJob  = 11;
		private const int OpGetJobOutput  = 12;
		private const int OpListJobs   = 13;
		private const int OpInitiateUpload = 14;
		private const int OpCompleteUpload = 15;
		private const int OpAbortUpload  = 16;
		private const int OpListParts  = 17;
		private const int OpListUploads  = 18;
		private const int OpUploadPart  = 19;
		/// <summary>
		/// Numeric option values exposed through ReadConfiguration. The Get*Text and Parse* helpers
		/// below map them to and from the strings sent or received on the wire.
		/// </summary>
		private const int FormatJson  = 0;
		private const int FormatCsv  = 1;
		private const int JobArchiveRetrieval   = 0;
		private const int JobInventoryRetrieval  = 1;
		private const int EventsAll  = 0;
		private const int EventsArchiveRetrieval   = 1;
		private const int EventsInventoryRetrieval  = 2;
		private const int StatusAll  = 0;
		private const int StatusInProgress  = 1;
		private const int StatusSucceeded  = 2;
		private const int StatusFailed  = 3;
		private const int CompletionAll  = 0;
		private const int CompletionCompleted = 1;
		private const int CompletionIncomplete = 2;
		/// <summary>
		/// Byte length of one SHA-256 digest. ReduceTreeHash stops combining once a single digest
		/// of this length remains.
		/// </summary>
		private const int HashLength  = 32;

		/// <summary>
		/// Sent as the x-amz-glacier-version header on every request.
		/// </summary>
		private const string ApiVersion = "2012-06-01";
		private const string DefaultRegion = "us-east-1";
		private const string ServiceName = "glacier";

		/// <summary>
		/// Job list filters. 0 means no filter, so GetCompletionFilterText and GetStatusFilterText
		/// return empty and no query parameter is added.
		/// </summary>
		private int jobCompletionFilter    = 0;
		private int jobStatusFilter = 0;
		private int operation   = 0;
		private int jobType = 0;
		private int partNumber     = 0;
		/// <summary>
		/// Page-size limits. They default to MaxCount, and a limit parameter is only sent when the
		/// value is above 0 and below MaxCount.
		/// </summary>
		private int maxVaultResults  = 0;
		private int maxJobResults    = 0;
		private int maxPartResults   = 0;
		private int maxUploadResults  = 0;
		private int inventoryFormat = 0;
		/// <summary>
		/// Part size in megabytes, used for the x-amz-part-size header and for part byte offsets.
		/// ParsePartList overwrites it with the listed upload's part size.
		/// </summary>
		private int partSizeMb = 0;

		/// <summary>
		/// Running total of uploaded part sizes. It is sent as x-amz-archive-size when a multipart
		/// upload completes.
		/// </summary>
		private long archiveSize = 0;
		/// <summary>
		/// Size and raw tree hash of the part currently being sent. They are only added to
		/// archiveSize and partHashes after SendRequest returns, so a part whose request throws is
		/// never counted.
		/// </summary>
		private long pendingPartSize = 0;
		private TextBuffer pendingPartHash = new TextBuffer();

		private bool useHttps    = false;

		/// <summary>
		/// Set only when the owner implements GlacierEventSink. Otherwise the Notify* methods do
		/// nothing.
		/// </summary>
		private GlacierEventSink eventSink = null;

		private RequestSigner signer = null;
		private XmlNodeNavigator xmlReader = null;
		private JsonResponseReader jsonReader = null;

		private bool isJson = false;

		/// <summary>
		/// Result lists filled by the parsers. In paged list calls with AccumulatePages they can
		/// keep rows from earlier pages.
		/// </summary>
		private SharedCore.ObjectList jobs = new SharedCore.ObjectList();
		private SharedCore.ObjectList uploads = new SharedCore.ObjectList();
		private SharedCore.ObjectList parts = new SharedCore.ObjectList();
		private SharedCore.ObjectList vaults = new SharedCore.ObjectList();

		/// <summary>
		/// Notification settings: the label text holds the SNS topic and the code number holds an
		/// Events* value. SetVaultNotifications sends it, GetVaultNotifications fills it.
		/// </summary>
		private CodeRecord notifications = new CodeRecord();

		private TextBuffer requestId = new TextBuffer();
		private ByteBuffer body = new ByteBuffer();
		private TextBuffer responseText = new TextBuffer();
		private TextBuffer vaultMarker = new TextBuffer();
		private TextBuffer jobMarker = new TextBuffer();
		private TextBuffer partMarker = new TextBuffer();
		private TextBuffer uploadMarker = new TextBuffer();
		private TextBuffer archiveId = new TextBuffer();
		private TextBuffer snsTopic = new TextBuffer();
		private TextBuffer vaultName = new TextBuffer();
		private TextBuffer archiveDescription = new TextBuffer();
		/// <summary>
		/// Tree hash from the x-amz-sha256-tree-hash response header of job output and part
		/// uploads.
		/// </summary>
		private TextBuffer treeHash = new TextBuffer();
		private TextBuffer uploadId = new TextBuffer();
		private TextBuffer jobId = new TextBuffer();
		private TextBuffer retrievalByteRange = new TextBuffer();
		private TextBuffer outputByteRange = new TextBuffer();
		private TextBuffer jobDescription = new TextBuffer();
		/// <summary>
		/// Hex SHA-256 of the request body, computed in BuildRequestBody and passed to the signer.
		/// Every request gets one, even with an empty body.
		/// </summary>
		private TextBuffer contentHash = new TextBuffer();
		private TextBuffer locationUri = new TextBuffer();
		/// <summary>
		/// Raw 32-byte part hashes in the order parts were uploaded or listed, combined by
		/// ComputeArchiveTreeHash.
		/// </summary>
		private StringList partHashes = new StringList();
		private TextBuffer endpointUrl = new TextBuffer();
		/// <summary>
		/// Raw header lines exposed through Get/SetRequestPath. BuildRequestHeaders parses them
		/// into extra request headers.
		/// </summary>
		private TextBuffer extraHeaders = new TextBuffer();
		private TextBuffer region = new TextBuffer();
		private TextBuffer accessKeyId = new TextBuffer();
		private TextBuffer secretAccessKey = new TextBuffer();
		/// <summary>
		/// The signer and both readers are created before InitializeDefaults, because defaults call
		/// SetRegion and ConfigureSigner, and these need the signer to exist.
		/// </summary>
		public GlacierClient( object owner, object config) : base(owner, config) {			
			if(owner is GlacierEventSink) {
				eventSink = (GlacierEventSink)owner;
			}

			signer = new RequestSigner(config);
			xmlReader = new XmlNodeNavigator(null, this);
			jsonReader = new JsonResponseReader(null, this);

			InitializeDefaults();
		}

		/// <summary>
		/// Restores every setting and result to its starting value. SetRegion also rebuilds
		/// endpointUrl from the default region with HTTPS, so any custom URL is replaced.
		/// </summary>
		private void InitializeDefaults() {
			jobStatusFilter   = 0;
			jobCompletionFilter    = 0;
			operation   = 0;
			jobType = 0;
			partNumber     = 0;
			maxVaultResults  = MaxCount;
			maxJobResults    = MaxCount;
			maxPartResults   = MaxCount;
			maxUploadResults  = MaxCount;
			inventoryFormat = 0;
			partSizeMb = 1;		// 1mb
			archiveSize = 0;

			useHttps    = true;

			isJson = false;

			jobs.Clear();
			uploads.Clear();
			parts.Clear();
			vaults.Clear();

			notifications.ResetCode();

			requestId.Clear();
			body.Clear();
			responseText.Clear();				
			vaultMarker.Clear();
			jobMarker.Clear();
			partMarker.Clear();
			uploadMarker.Clear();
			archiveId.Clear();
			snsTopic.Clear();
			vaultName.Clear();
			archiveDescription.Clear();
			treeHash.Clear();
			uploadId.Clear();
			jobId.Clear();
			retrievalByteRange.Clear();
			outputByteRange.Clear();
			jobDescription.Clear();
			locationUri.Clear();
			extraHeaders.Clear();
			accessKeyId.Clear();			
			secretAccessKey.Clear();

			SetRegion(DefaultRegion);

			SetReadTimeout(64000);
			SetRequestMode(1);

			// Loads the now empty credentials into the signer. SignRequest reloads them before
			// each request, so keys set later still apply.
			ConfigureSigner();
		}
			
		public string GetAccessKeyId() {
			return accessKeyId.GetText();
		}
		/// <summary>
		/// Leading and trailing whitespace is trimmed, so copied keys with stray spaces still sign
		/// correctly.
		/// </summary>
		public void SetAccessKeyId(string value) {
			accessKeyId.SetText(value);
			accessKeyId.Trim();
		}

		public byte[] GetBodyBytes() {
			return body.ToArray();
		}
		/// <summary>
		/// These bytes are the upload source when no pending data, upload stream or local file is
		/// set. For text job output they are cleared and the text goes to responseText.
		/// </summary>
		public void SetBodyBytes(byte[] value) {
			body.SetBytes(value);
		}

		public string GetEndpointUrl() {
			return endpointUrl.GetText();
		}
		public void SetEndpointUrl(string value) {
			endpointUrl.SetText(value);
			endpointUrl.TrimSpaces();
			if(endpointUrl.EndsWith("/")) {
				endpointUrl.Keep(0, endpointUrl.Length() - 1);
			}
		}
			
		/// <summary>
		/// Returns the text form of job output, which ExecuteRequest stores in responseText when
		/// the output is not an octet stream.
		/// </summary>
		public byte[] GetResponseBytes() {
			return ByteArrayHelper.GetBytes(responseText.GetText());
		}

		public SharedCore.ObjectList GetJobList() {
			return jobs;
		}

		public string GetJobMarker() {
			return jobMarker.GetText();
		}
		public void SetJobMarker(string value) {
			jobMarker.SetText(value);
		}
		public string GetMultipartUploadMarker() {
			return uploadMarker.GetText();
		}
		public void SetMultipartUploadMarker(string value) {
			uploadMarker.SetText(value);
		}
		public SharedCore.ObjectList GetUploadList() {
			return uploads;
		}

		public CodeRecord GetNotifications() {
			return notifications;
		}
		public void SetNotifications(CodeRecord value) {
			notifications = value;
		}

		public string GetRequestPath() {
			return extraHeaders.GetText();
		}
		/// <summary>
		/// Header text in "Name: value" lines, split by LineBreak. BuildRequestHeaders adds these
		/// after its own headers.
		/// </summary>
		public void SetRequestPath(string value) {
			extraHeaders.SetText(value);
		}

		public string GetPartMarker() {
			return partMarker.GetText();
		}
		public void SetPartMarker(string value) {
			partMarker.SetText(value);
		}
		public SharedCore.ObjectList GetPartList() {
			return parts;
		}

		public string GetRegion() {
			return region.GetText();
		}
		/// <summary>
		/// The region is lowercased; empty becomes DefaultRegion and the short form "eu" becomes
		/// "eu-west-1". Rebuilding the endpoint replaces any URL set earlier, so SetEndpointUrl
		/// must be called after SetRegion or SetUseHttps for a custom URL to stay.
		/// </summary>
		public void SetRegion(string value) {
			region.SetText(value);
			region.ToLower();
			if(region.Length() == 0) {
				region.SetText(DefaultRegion);
			} else
			if(region.EqualsText("eu")) {
				region.SetText("eu-west-1");
			}

			UpdateEndpointUrl();
		}
			
		public string GetSecretAccessKey() {
			return secretAccessKey.GetText();
		}
		public void SetSecretAccessKey(string value) {
			secretAccessKey.SetText(value);
			secretAccessKey.Trim();
		}

		public bool GetUseHttps() {
			return useHttps;
		}
		/// <summary>
		/// Also rebuilds endpointUrl from the current region, overwriting any custom endpoint.
		/// </summary>
		public void SetUseHttps(bool value) {
			useHttps = value;
			UpdateEndpointUrl();
		}
		public SharedCore.ObjectList GetVaultList() {
			return vaults;
		}
		public string GetVaultMarker() {
			return vaultMarker.GetText();
		}
		public void SetVaultMarker(string value) {
			vaultMarker.SetText(value);
		}

		/// <summary>
		/// Resets the base session state first and then this client's fields, endpoint and signer.
		/// </summary>
		public override void Reset() {
			base.Reset();
			InitializeDefaults();
		}
		/// <summary>
		/// Handles named settings. A get returns the current value as text, a set stores the parsed
		/// value and returns "". Flags come back as "True" or "False", and names not matched here
		/// go to the base class.
		/// </summary>
		protected internal override string ReadConfiguration(ArgumentReader request) {
			if(request.IsName("RequestId") && request.IsGet()) {
				return requestId.GetText();
			}
			if(request.IsName("LocationURI") && request.IsGet()) {
				return locationUri.GetText();
			}
			if(request.IsName("IsVaultPaged") && request.IsGet()) {
				if(!IsVaultPaged()) {
					return "False";
				}
				return "True";
			}
			if(request.IsName("IsJobPaged") && request.IsGet()) {
				if(!IsJobPaged()) {
					return "False";
				}
				return "True";
			}
			if(request.IsName("IsPartPaged") && request.IsGet()) {
				if(!IsPartPaged()) {
					return "False";
				}
				return "True";
			}
			if(request.IsName("IsMultipartUploadPaged") && request.IsGet()) {
				if(!IsMultipartUploadPaged()) {
					return "False";
				}
				return "True";
			}

			// The stored limit is only sent when it is above 0 and below MaxCount, so setting 0 or
			// MaxCount means no limit parameter.
			if(request.IsName("MaxListVaultResults")) {
				if(request.IsGet()) {
					return maxVaultResults.ToString();
				}

				maxVaultResults = request.GetInt();
				return "";
			}
			if(request.IsName("MaxListJobResults")) {
				if(request.IsGet()) {
					return maxJobResults.ToString();
				}

				maxJobResults = request.GetInt();
				return "";
			}
			if(request.IsName("MaxListPartResults")) {
				if(request.IsGet()) {
					return maxPartResults.ToString();
				}

				maxPartResults = request.GetInt();
				return "";
			}
			if(request.IsName("MaxListMultipartUploadResults")) {
				if(request.IsGet()) {
					return maxUploadResults.ToString();
				}

				maxUploadResults = request.GetInt();
				return "";
			}

			if(request.IsName("JobRetrievalByteRange")) {
				if(request.IsGet()) {
					return retrievalByteRange.GetText();
				}

				retrievalByteRange.SetText(request.GetValue());
				return "";
			}
			if(request.IsName("JobOutputByteRange")) {
				if(request.IsGet()) {
					return outputByteRange.GetText();
				}

				outputByteRange.SetText(request.GetValue());
				return "";
			}

			if(request.IsName("JobDescription")) {
				if(request.IsGet()) {
					return jobDescription.GetText();
				}

				jobDescription.SetText(request.GetValue());
				return "";
			}
			if(request.IsName("JobInventoryFormat")) {
				if(request.IsGet()) {
					return inventoryFormat.ToString();
				}

				inventoryFormat = request.GetInt();
				return "";
			}

			if(request.IsName("PartSize")) {
				if(request.IsGet()) {
					return partSizeMb.ToString();
				}

				partSizeMb = request.GetInt();
				return "";
			}
			
			if(request.IsName("JobCompletionFilter")) {
				if(request.IsGet()) {
					return jobCompletionFilter.ToString();
				}

				jobCompletionFilter = request.GetInt();
				return "";
			}
			if(request.IsName("JobStatusFilter")) {
				if(request.IsGet()) {
					return jobStatusFilter.ToString();
				}

				jobStatusFilter = request.GetInt();
				return "";
			}

			if(request.IsName("URL")) {
				if(request.IsGet()) {
					return GetEndpointUrl();
				}

				SetEndpointUrl(request.GetValue());
				return "";
			} else
			if(request.IsName("RawRequest") || request.IsName("FullRequest")) {
				// Raw request text exists only while TransferredRequest is on. Reading it
				// otherwise throws, and setting it stores nothing.
				if(!TransferredRequestEnabled()) {
					throw new EngineException(ErrorTransferredRequestRequired, "You must set TransferredRequest to On first.");
				}

				if(request.IsGet()) {
					return ByteArrayHelper.ToText(TransferredRequest) + ByteArrayHelper.ToText(AgentInfo.GetRequestBody());
				}

				return "";
			} else
			if(request.IsName("RawResponse") || request.IsName("FullResponse")) {
				if(request.IsGet()) {
					// The full response is the status line, the headers and the body, joined by
					// LineBreak.
					return GetStatusLine() + LineBreak + GetResponseHeaders() + LineBreak + ByteArrayHelper.GetString(GetResponseBody());
				}

				return "";
			}

			// These expose the last canonical request and string to sign built by the signer,
			// which helps when comparing signature mismatches.
			if(request.IsName("LastCanonicalRequest") && request.IsGet()) {
				return signer.GetCanonicalRequest();
			}
			if(request.IsName("LastStringToSign") && request.IsGet()) {
				return signer.GetStringToSign();
			}

			return base.ReadConfiguration(request);
		}

		/// <summary>
		/// Like the other operations, this stores the inputs, sets `operation`, validates the vault
		/// name, and lets ExecuteRequest build, sign and send the request.
		/// </summary>
		public void AbortMultipartUpload(string vault, string upload) {
			operation = OpAbortUpload;

			vaultName.SetText(vault);
			uploadId.SetText(upload);

			ValidateVaultName(vault);

			ExecuteRequest();
		}

		/// <summary>
		/// Returns the archive id read from the x-amz-archive-id header. Before sending, the size
		/// and tree-hash headers are built from the parts list or from parts uploaded in this
		/// session.
		/// </summary>
		public string CompleteMultipartUpload(string vault, string upload) {
			operation = OpCompleteUpload;

			vaultName.SetText(vault);
			uploadId.SetText(upload);

			ValidateVaultName(vault);

			// Must run before ExecuteRequest, since BuildRequestHeaders reads archiveSize and
			// partHashes for the completion headers.
			CollectPartHashes();

			ExecuteRequest();

			return archiveId.GetText();
		}
		/// <summary>
		/// type selects the body: JobArchiveRetrieval sends ArchiveId and the optional byte range,
		/// JobInventoryRetrieval sends the inventory format. Any other value leaves the body empty.
		/// Returns the id from x-amz-job-id.
		/// </summary>
		public string InitiateJob(string vault, int type, string archive, string topic) {
			operation = OpInitiateJob;
			jobType = type;

			vaultName.SetText(vault);
			archiveId.SetText(archive);
			snsTopic.SetText(topic);

			ValidateVaultName(vault);

			ExecuteRequest();

			return jobId.GetText();
		}
		public void CreateVault(string vault) {
			operation = OpCreateVault;

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void DeleteArchive(string vault, string archive) {
			operation = OpDeleteArchive;

			vaultName.SetText(vault);
			archiveId.SetText(archive);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void DeleteVaultNotifications(string vault) {
			operation = OpDeleteNotifications;

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void DeleteVault(string vault) {
			operation = OpDeleteVault;

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void DescribeJob(string vault, string job) {
			operation = OpDescribeJob;

			vaultName.SetText(vault);
			jobId.SetText(job);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void GetJobOutput(string vault, string job) {
			operation = OpGetJobOutput;

			vaultName.SetText(vault);
			jobId.SetText(job);

			ValidateVaultName(vault);

			// Transfer mode is switched on only for this download, and the finally block resets it
			// even when the request throws.
			StartTransfer(true);
			body.Clear();
			try {
				ExecuteRequest();
			} finally {
				ResetTransfer();
			}

			// After the request, the response Content-Type decides whether the output was text or
			// binary. Only binary output carries a tree hash header to keep.
			TextBuffer contentType = new TextBuffer();
			contentType.SetText(FindHeaderValue("Content-Type"));
			bool isText = !contentType.Contains(OctetStreamMimeType);

			if(!isText) {
				treeHash.SetText(FindHeaderValue("x-amz-sha256-tree-hash"));
			}

			// With no temporary file buffer, no download stream and a local file larger than zero,
			// DeleteEmptyLocalFile is called and the text or binary result is cleared.
			if(DownloadTempFileBuffer.Length() == 0 && DownloadStream == null && LocalFile.Size() > 0) {
				DeleteEmptyLocalFile();

				if(isText) {
					responseText.Clear();
				} else {
					body.Clear();
				}
			}

			// When the download went to a temporary file, that file is passed through
			// ProcessCrypto into body and then deleted, so body holds the final output.
			if(DownloadTempFileBuffer.Length() > 0) {
				body.Clear();
				responseText.Clear();
				ProcessCrypto(DownloadTempFileBuffer.GetText(), false, body, null);
				DeleteFileQuietly(DownloadTempFileBuffer.GetText());
				DownloadTempFileBuffer.Clear();
			}
		}
		public void GetVaultNotifications(string vault) {
			operation = OpGetNotifications; 

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		/// <summary>
		/// Reads one vault description from the JSON root "/json/" and replaces the contents of the
		/// vault list.
		/// </summary>
		public void GetVault(string vault) {
			operation = OpGetVault;

			vaultName.SetText(vault);

			ExecuteRequest();
		}

		/// <summary>
		/// The response fills the job list, and its Marker is kept for the next page.
		/// </summary>
		public void ListJobs(string vault) {
			operation = OpListJobs;

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void ListMultipartUploads(string vault) {
			operation = OpListUploads;

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		public void ListParts(string vault, string upload) {
			operation = OpListParts;

			vaultName.SetText(vault);
			uploadId.SetText(upload);

			ValidateVaultName(vault);

			ExecuteRequest();
		}
		/// <summary>
		/// Lists the account's vaults and needs no vault name. The response Marker is stored in
		/// vaultMarker for paging.
		/// </summary>
		public void ListVaults() {
			operation = OpListVaults;

			ExecuteRequest();
		}
		/// <summary>
		/// Sends the topic and events from the notifications record. The topic must begin with
		/// "arn:aws:sns", ignoring case, or the call throws before any request.
		/// </summary>
		public void SetVaultNotifications(string vault) {
			operation = OpSetNotifications;

			vaultName.SetText(vault);

			ValidateVaultName(vault);

			ValidateSnsTopic();

			ExecuteRequest();
		}

		/// <summary>
		/// Starts a new multipart upload and returns the id from x-amz-multipart-upload-id.
		/// </summary>
		public string InitiateMultipartUpload(string vault, string description) {
			operation = OpInitiateUpload;
			// The size total and hash list are reset here, so parts uploaded afterward add up from
			// zero.
			archiveSize = 0;
			partHashes.Clear();

			vaultName.SetText(vault);
			archiveDescription.SetText(description);

			ValidateVaultName(vault);

			ExecuteRequest();

			return uploadId.GetText();
		}
		public string UploadArchive(string vault, string description) {
			operation = OpUploadArchive;

			vaultName.SetText(vault);
			archiveDescription.SetText(description);

			ValidateVaultName(vault);

			ExecuteRequest();

			return archiveId.GetText();
		}
		/// <summary>
		/// Sends one part. Its size and raw hash are added to the running totals in call order, and
		/// the completion tree hash combines them in that order.
		/// </summary>
		public void UploadMultipartPart(string vault, string upload, int part) {
			if(HasPendingData()) {
				throw new EngineException(ErrorOperationNotAllowed, "Encryption is not supported for multipart uploads.");
			}

			operation = OpUploadPart;
			partNumber     = part;

			vaultName.SetText(vault);
			uploadId.SetText(upload);

			ValidateVaultName(vault);

			ExecuteRequest();
		}

		/// <summary>
		/// Escapes backslashes before quotes, so the backslashes added for quotes are not doubled.
		/// For example, a"b\c becomes a\"b\\c. A null value gives "".
		/// </summary>
		private string EscapeJsonText(string value) {
			if(value == null) {
				return "";
			}
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// URL-encodes one path value through the shared ScratchBuffer. The buffer is cleared first
		/// and its text is returned before any later reuse.
		/// </summary>
		private string EncodePathPart(string value) {
			ScratchBuffer.Clear();
			RequestSigner.UrlEncode(value, ScratchBuffer);
			return ScratchBuffer.GetText();
		}

		/// <summary>
		/// Joins the raw part hashes in list order and reduces them to one hex tree hash for the
		/// whole archive.
		/// </summary>
		private void ComputeArchiveTreeHash(TextBuffer result) {
			TextBuffer hashes = new TextBuffer();
			for(int i = 0; i < partHashes.Count(); i++) {
				hashes.AppendRange(partHashes.Get(i), partHashes.LengthAt(i));
			}
			ReduceTreeHash(hashes, result, true);
		}
		/// <summary>
		/// Computes the SHA-256 tree hash: the data is cut into HashChunkSize pieces, each is
		/// hashed, and the digests are reduced pairwise. `result` also serves as scratch for each
		/// chunk digest, and its earlier contents are lost.
		/// </summary>
		private void ComputeTreeHash(TextBuffer data, TextBuffer result, bool asHex) {
			TextBuffer remaining = new TextBuffer(), hashes = new TextBuffer(), chunk = new TextBuffer();
			int chunkSize = HashChunkSize;
			remaining.SetRange(data.GetText(), data.Length());

			// Empty data produces no chunk digests, so ReduceTreeHash receives an empty list and
			// its combining loop never runs.
			while(remaining.Length() > 0) {
				int size = remaining.Length() > chunkSize ? chunkSize : remaining.Length();
				chunk.SetRange(remaining.GetText(), size);
				RequestSigner.Sha256(chunk, result);
				hashes.AppendRange(result.GetText(), result.Length());
				if(size == remaining.Length()) {
					remaining.Clear();
				} else {
					remaining.RemoveFirst(size);
				}
			}

			ReduceTreeHash(hashes, result, asHex);
		}
		/// <summary>
		/// Combines concatenated 32-byte digests level by level. Each 64-byte pair becomes one
		/// digest, and an odd digest left at the end moves up unchanged. With three digests (96
		/// bytes), the first level gives 32+32 bytes, and the next gives 32. A single digest is
		/// returned as is.
		/// </summary>
		private void ReduceTreeHash(TextBuffer hashes, TextBuffer result, bool asHex) {
			TextBuffer level = new TextBuffer(), current = new TextBuffer(), pair = new TextBuffer();

			result.Clear();
			current.SetRange(hashes.GetText(), hashes.Length());
			while(current.Length() > HashLength) {
				level.SetRange(current.GetText(), current.Length());
				current.Clear();
				while(level.Length() >= 64) {
					pair.SetRange(level.GetText(), 64);
					RequestSigner.Sha256(pair, result);
					current.AppendRange(result.GetText(), result.Length());
					if(64 == level.Length()) {
						level.Clear();
					} else {
						level.RemoveFirst(64);
					}
				}
				// Appends the unpaired last digest, if any, so it joins the next level.
				current.AppendRange(level.GetText(), level.Length());
			}

			// asHex gives the lowercase-hex header form. Otherwise the raw 32 bytes are kept, as
			// part hashes need for the archive hash later.
			if(asHex) {
				RequestSigner.ToHex(current, result);
			} else {
				result.SetRange(current.GetText(), current.Length());
			}
		}

		/// <summary>
		/// When a parts list was loaded by ListParts, the size total and hash list are rebuilt from
		/// it in list order. With an empty list, the values collected by UploadMultipartPart are
		/// kept.
		/// </summary>
		private void CollectPartHashes() {
			if(parts.Count() == 0) {
				return;
			}

			archiveSize = 0;
			partHashes.Clear();	

			for(int i = 0; i < parts.Count(); i++) {
				TransferRecord part = (TransferRecord)parts.Get(i);
				TextBuffer rawHash = new TextBuffer(), hexHash = new TextBuffer();

				// Each part's balance holds its byte length and its memo holds the hex tree hash.
				// That hash is decoded to raw bytes, since ComputeArchiveTreeHash works on raw
				// digests.
				archiveSize += part.GetBalanceValue();
				hexHash.SetText(part.GetMemoText());
				RequestSigner.FromHex(hexHash, rawHash);
				partHashes.AddRange(rawHash.GetText(), rawHash.Length());
			}
		}

		private void ValidateSnsTopic() {
			TextBuffer topic = new TextBuffer();
			topic.SetText(notifications.GetLabelText());
			topic.ToLower();

			if(!topic.StartsWith("arn:aws:sns")) {
				throw new EngineException(202, "A valid SNS Topic must be set before attempting this operation.");
			}
		}
		/// <summary>
		/// A vault name must be 1 to 255 characters of ASCII letters, digits, '.', '-' or '_'. The
		/// first other character is named in the exception message.
		/// </summary>
		private void ValidateVaultName(string vault) {
			if(vault == null) {
				throw new EngineException(202, "Vault name cannot be empty.");
			}

			if(LengthOf(vault) == 0) {
				throw new EngineException(202, "Vault name cannot be empty.");
			}

			if(LengthOf(vault) > 255) {
				throw new EngineException(202, "Vault name is too long (must be <= 255).");
			}

			TextBuffer name = new TextBuffer();
			name.SetText(vault);

			for(int i = 0; i < name.Length(); i++) {
				char c = name.CharAt(i);
				bool isDigit = c >= '0' && c <= '9';
				bool isLetter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

				if(c != '.' && c != '-' && c != '_' && !isDigit && !isLetter) {
					TextBuffer message = new TextBuffer();
					message.Append("Invalid character '");
					message.AppendChar(c);
					message.Append("' present in vault name.");

					throw new EngineException(202, message.GetText());
				}
			}
		}

		/// <summary>
		/// Builds "http" or "https" + "://glacier." + region + ".amazonaws.com" and stores it
		/// through SetEndpointUrl. An empty region is first set to the default.
		/// </summary>
		private void UpdateEndpointUrl() {
			// depends on UseHttps/Region
			TextBuffer url = new TextBuffer();
			url.SetText("http");
			if(useHttps) {
				url.AppendChar('s');
			}

			url.Append("://glacier.");
			if(region.Length() == 0) {
				region.SetText(DefaultRegion);
			}
			url.Append(region.GetText());
			url.Append(".amazonaws.com");

			SetEndpointUrl(url.GetText());
		}

		/// <summary>
		/// CompletionCompleted maps to "true" and CompletionIncomplete to "false". Anything else
		/// gives "", so no "completed" parameter is sent.
		/// </summary>
		private string GetCompletionFilterText() {
			// Job completion filter
			if(jobCompletionFilter == CompletionCompleted) {
				return "true";
			} else
			if(jobCompletionFilter == CompletionIncomplete) {
				return "false";
			}

			return "";
		}
		private string GetInventoryFormatText() {
			// Job inventory format
			if(inventoryFormat == FormatJson) {
				return "JSON";
			} else
			if(inventoryFormat == FormatCsv) {
				return "CSV";
			}

			return "";
		}

		/// <summary>
		/// Matches the job StatusCode text. An unrecognized value maps to StatusAll (0).
		/// </summary>
		private int ParseStatusCode(string status) {
			if(CompareText(status, "InProgress") == 0) {
				return StatusInProgress;
			} else
			if(CompareText(status, "Succeeded") == 0) {
				return StatusSucceeded;
			} else
			if(CompareText(status, "Failed") == 0) {
				return StatusFailed;
			}

			return StatusAll;
		}

		private string GetStatusFilterText() {
			// Job status filter
			if(jobStatusFilter == StatusInProgress) {
				return "InProgress";
			} else
			if(jobStatusFilter == StatusSucceeded) {
				return "Succeeded";
			} else
			if(jobStatusFilter == StatusFailed) {
				return "Failed";
			}

			return "";
		}
		/// <summary>
		/// An unrecognized Action value is treated as archive retrieval.
		/// </summary>
		private int ParseJobAction(string action) {
			// archive retrieval or inventory retrieval.
			if(CompareText(action, "ArchiveRetrieval") == 0) {
				return JobArchiveRetrieval;
			} else
			if(CompareText(action, "InventoryRetrieval") == 0) {
				return JobInventoryRetrieval;
			}

			return JobArchiveRetrieval;
		}
 
		/// <summary>
		/// Searches the events text for each event name, ignoring case. Only one of the two gives
		/// that single value, and both or neither give EventsAll, so an empty Events array reads
		/// back as all events.
		/// </summary>
		private int ParseNotificationEvents(string events) {
			TextBuffer text = new TextBuffer();
			text.SetText(events);
			text.ToLower();

			bool hasArchive = text.Contains("archiveretrievalcompleted");
			bool hasInventory = text.Contains("inventoryretrievalcompleted");

			if(hasArchive && !hasInventory) {
				return EventsArchiveRetrieval;
			} else
			if(!hasArchive && hasInventory) {
				return EventsInventoryRetrieval;
			}

			return EventsAll;
		}

		/// <summary>
		/// Builds the JSON Events array for a notification body. EventsAll and any other value list
		/// both events.
		/// </summary>
		private string GetNotificationEventsJson(int events) {
			// Get json string for queue events
			switch(events) {
			case EventsArchiveRetrieval:
				return "[\"ArchiveRetrievalCompleted\"]";
			case EventsInventoryRetrieval:
				return "[\"InventoryRetrievalCompleted\"]";
			}

			return "[\"ArchiveRetrievalCompleted\", \"InventoryRetrievalCompleted\"]";
		}

		/// <summary>
		/// Parses a range "start-end" into an inclusive length, so "0-1048575" gives 1048576. With
		/// no '-' after the first character, the whole text is used as both end and start.
		/// </summary>
		private long GetRangeLength(string range) {
			TextBuffer text = new TextBuffer();
			text.SetText(range);
			int dash = text.IndexOf("-");
			if(dash > 0) {
				text.RemoveFirst(dash + 1);
			}

			long end = text.ToLong();
			long start = GetRangeStart(range);
			return end - start + 1;
		}
		/// <summary>
		/// Returns the number before the first '-', such as 0 for "0-1048575".
		/// </summary>
		private long GetRangeStart(string range) {
			TextBuffer text = new TextBuffer();
			text.SetText(range);
			int dash = text.IndexOf("-");
			if(dash > 0) {
				text.Keep(0, dash);
			}

			return text.ToLong();
		}

		/// <summary>
		/// Resets the signer and loads the current key pair and the service name used in the
		/// signing scope.
		/// </summary>
		private void ConfigureSigner() {
			signer.Reset();

			signer.SetCredentials(GetAccessKeyId(), GetSecretAccessKey(), ServiceName);
		}

		/// <summary>
		/// A non-empty marker left by the last list call means the service has more results.
		/// Calling the same list method again sends that marker and fetches the next page.
		/// </summary>
		public bool IsJobPaged() {
			return jobMarker.Length() > 0;
		}
		public bool IsMultipartUploadPaged() {
			return uploadMarker.Length() > 0;
		}
		public bool IsPartPaged() {
			return partMarker.Length() > 0;
		}
		public bool IsVaultPaged() {
			return vaultMarker.Length() > 0;
		}

		/// <summary>
		/// Reads the page marker and adds each JobList element to the list, firing a job event for
		/// each one.
		/// </summary>
		private void ParseJobList() {
			TextBuffer path = new TextBuffer();
			ReadValue("/json/Marker", jobMarker);

			int count = CountChildren("/json/JobList");
			for(int i = 0; i < count; i++) {
				path.SetText("/json/JobList/");
				path.Append("[");
				// Reader paths index array elements from 1, so the first job is
				// "/json/JobList/[1]/".
				path.AppendInt(i + 1);
				path.Append("]/");

				ParseJob(path.GetText(), false, true);
			}
		}
		/// <summary>
		/// Reads every job attribute below `path` into an OrderRecord. clear empties the job list
		/// first, which DescribeJob uses to keep exactly one job.
		/// </summary>
		private void ParseJob(string path, bool clear, bool fireEvent) {
			if(clear) {
				jobs.Clear();
			}

			OrderRecord job = new OrderRecord();

			TextBuffer action = new TextBuffer();
			TextBuffer archive = new TextBuffer();
			TextBuffer archiveSizeText = new TextBuffer();
			TextBuffer archiveHash = new TextBuffer();
			TextBuffer completed = new TextBuffer();
			TextBuffer completionDate = new TextBuffer();
			TextBuffer creationDate = new TextBuffer();
			TextBuffer inventorySize = new TextBuffer();
			TextBuffer description = new TextBuffer();
			TextBuffer job_Id = new TextBuffer();
			TextBuffer byteRange = new TextBuffer();
			TextBuffer hash = new TextBuffer();
			TextBuffer topic = new TextBuffer();
			TextBuffer statusCode = new TextBuffer();
			TextBuffer statusMessage = new TextBuffer();
			TextBuffer vaultArn = new TextBuffer();

			ReadChildValue(path, "Action", action);
			ReadChildValue(path, "ArchiveId", archive);
			ReadChildValue(path, "ArchiveSizeInBytes", archiveSizeText);
			ReadChildValue(path, "ArchiveSHA256TreeHash", archiveHash);
			ReadChildValue(path, "Completed", completed);
			ReadChildValue(path, "CompletionDate", completionDate);
			ReadChildValue(path, "CreationDate", creationDate);
			ReadChildValue(path, "InventorySizeInBytes", inventorySize);
			ReadChildValue(path, "JobDescription", description);
			ReadChildValue(path, "JobId", job_Id);
			ReadChildValue(path, "RetrievalByteRange", byteRange);
			ReadChildValue(path, "SHA256TreeHash", hash);
			ReadChildValue(path, "SNSTopic", topic);
			ReadChildValue(path, "StatusCode", statusCode);
			ReadChildValue(path, "StatusMessage", statusMessage);
			ReadChildValue(path, "VaultARN", vaultArn);

			// The OrderRecord setters store job attributes under unrelated property names. This
			// mapping is the only key to which field holds what, and NotifyJobList reads them back
			// in the event's parameter order.
			job.SetLineNumber(ParseJobAction(action.GetText()));
			job.SetSku(archive.GetText());
			job.SetPriceValue(archiveSizeText.ToLong());
			job.SetBuyer(archiveHash.GetText());
			job.SetIsExpedited(completed.EqualsIgnoreCase("true"));
			job.SetRegionCode(completionDate.GetText());
			job.SetReferenceId(creationDate.GetText());
			job.SetWeightValue(inventorySize.ToLong());
			job.SetChannel(description.GetText());
			job.SetBatch(job_Id.GetText());
			job.SetNote(hash.GetText());
			job.SetStatus(topic.GetText());
			job.SetQuantityValue(ParseStatusCode(statusCode.GetText()));
			job.SetRoute(statusMessage.GetText());
			job.SetCarrier(vaultArn.GetText());

			jobs.Add(job);
			if(fireEvent) {
				NotifyJobList(job.GetLineNumber(), job.GetSku(), job.GetPriceValue(), job.GetBuyer(), job.GetIsExpedited(), job.GetRegionCode(), job.GetReferenceId(), job.GetChannel(), job.GetBatch(), job.GetStatus(), job.GetNote(), job.GetQuantityValue(), job.GetRoute(), job.GetCarrier(), job.GetWeightValue());
			}
		}

		/// <summary>
		/// Reads each element of the array at `path` and rebuilds a JSON-style text "[a,b]" into
		/// result. result also serves as the per-item scratch buffer.
		/// </summary>
		private void ReadJsonArray(string path, TextBuffer result) {
			StringList items = new StringList();
			TextBuffer itemPath = new TextBuffer();
			int count = CountChildren(path);
			for(int i = 1; i <= count; i++) {
				itemPath.SetText(path);
				itemPath.AppendChar('/');
				itemPath.AppendChar('[');
				itemPath.AppendInt(i);
				itemPath.AppendChar(']');
				itemPath.AppendChar('/');
				ReadValue(itemPath.GetText(), result);
				items.Add(result.GetText());
			}

			TextBuffer joined = new TextBuffer();
			JoinStrings(items, ",", joined);
			result.SetText("[");
			result.Append(joined.GetText());
			result.Append("]");
		}

		/// <summary>
		/// One ItemRecord per upload, using the same pattern as the job list. The buffers are
		/// reused across iterations, and ReadValue clears each one first, so a field missing from
		/// the reply is read as empty rather than carried over.
		/// </summary>
		private void ParseUploadList() {
			TextBuffer description = new TextBuffer(), creationDate = new TextBuffer(), upload = new TextBuffer(), partSize = new TextBuffer(), vaultArn = new TextBuffer(), path = new TextBuffer();

			ReadValue("/json/Marker", uploadMarker);

			int count = CountChildren("/json/UploadsList");
			for(int i = 0; i < count; i++) {
				ItemRecord item = new ItemRecord();
				path.SetText("/json/UploadsList/");
				path.Append("[");
				path.AppendInt(i + 1);
				path.Append("]/");

				ReadChildValue(path.GetText(), "ArchiveDescription", description);
				ReadChildValue(path.GetText(), "CreationDate", creationDate);
				ReadChildValue(path.GetText(), "MultipartUploadId", upload);
				ReadChildValue(path.GetText(), "PartSizeInBytes", partSize);
				ReadChildValue(path.GetText(), "VaultARN", vaultArn);

				item.SetCodeText(description.GetText());
				item.SetNameText(creationDate.GetText());
				item.SetDetailText(upload.GetText());
				item.SetUnitText(vaultArn.GetText());
				// Part size is converted from bytes to whole megabytes by integer division, so
				// 8388608 becomes 8.
				item.SetRowNumber((int) (partSize.ToLong() / 1024 / 1024));

				uploads.Add(item);
				NotifyMultipartUploadList(item.GetCodeText(), item.GetNameText(), item.GetDetailText(), item.GetUnitText(), item.GetRowNumber());
			}
		}
		/// <summary>
		/// Fills the notifications record from the response: the topic text and the events array
		/// turned into an Events* code.
		/// </summary>
		private void ParseNotifications() {
			TextBuffer events = new TextBuffer(), topic = new TextBuffer();
			ReadValue("/json/SNSTopic", topic);
			ReadJsonArray("/json/Events", events);
			notifications.SetLabelText(topic.GetText());
			notifications.SetCodeNumber(ParseNotificationEvents(events.GetText()));
		}
		/// <summary>
		/// The description, date, upload id and ARN are read once from the top level and copied
		/// onto every part record. Each part adds only its own range and hash.
		/// </summary>
		private void ParsePartList() {
			TextBuffer description = new TextBuffer(), creationDate = new TextBuffer(), upload = new TextBuffer(), partSize = new TextBuffer(), range = new TextBuffer(), hash = new TextBuffer(), vaultArn = new TextBuffer(), path = new TextBuffer();

			ReadValue("/json/ArchiveDescription", description);
			ReadValue("/json/CreationDate", creationDate);
			ReadValue("/json/MultipartUploadId", upload);
			ReadValue("/json/Marker", partMarker);
			ReadValue("/json/PartSizeInBytes", partSize);
			ReadValue("/json/VaultARN", vaultArn);

			// The listed part size replaces the configured PartSize, so later part uploads use the
			// upload's own size.
			partSizeMb = (int) (partSize.ToLong() / 1024 / 1024);

			int count = CountChildren("/json/Parts");
			for(int i = 0; i < count; i++) {
				TransferRecord part = new TransferRecord();
				path.SetText("/json/Parts/");
				path.Append("[");
				path.AppendInt(i + 1);
				path.Append("]/");

				ReadChildValue(path.GetText(), "RangeInBytes", range);
				ReadChildValue(path.GetText(), "SHA256TreeHash", hash);

				part.SetSourceAccount(description.GetText());
				part.SetTargetAccount(creationDate.GetText());
				part.SetReferenceText(upload.GetText());
				// The part length goes into the balance and the start offset into the amount.
				// CollectPartHashes later sums the balance values into the archive size.
				part.SetBalanceValue(GetRangeLength(range.GetText()));
				part.SetAmountValue(GetRangeStart(range.GetText()));
				part.SetDateText(vaultArn.GetText());
				part.SetMemoText(hash.GetText());

				parts.Add(part);
				NotifyPartList(part.GetSourceAccount(), part.GetTargetAccount(), part.GetReferenceText(), part.GetAmountValue(), part.GetBalanceValue(), part.GetMemoText(), part.GetDateText());
			}
		}

		/// <summary>
		/// Adds each VaultList element and fires a vault event per vault. The marker is stored for
		/// the next page.
		/// </summary>
		private void ParseVaultList() {
			TextBuffer path = new TextBuffer();
			ReadValue("/json/Marker", vaultMarker);

			int count = CountChildren("/json/VaultList");
			for(int i = 0; i < count; i++) {
				path.SetText("/json/VaultList/");
				path.Append("[");
				path.AppendInt(i + 1);
				path.Append("]/");

				ParseVault(path.GetText(), false, true);
			}
		}
		/// <summary>
		/// Copies one vault's fields into a LedgerRecord. NumberOfArchives is parsed as int and
		/// SizeInBytes as long.
		/// </summary>
		private void ParseVault(string path, bool clear, bool fireEvent) {
			if(clear) {
				vaults.Clear();
			}

			LedgerRecord vault = new LedgerRecord();
			TextBuffer creationDate = new TextBuffer();
			TextBuffer lastInventoryDate = new TextBuffer();
			TextBuffer archiveCount = new TextBuffer();
			TextBuffer size = new TextBuffer();
			TextBuffer vaultArn = new TextBuffer();
			TextBuffer name = new TextBuffer();
			
			ReadChildValue(path, "CreationDate", creationDate);
			ReadChildValue(path, "LastInventoryDate", lastInventoryDate);
			ReadChildValue(path, "NumberOfArchives", archiveCount);
			ReadChildValue(path, "SizeInBytes", size);
			ReadChildValue(path, "VaultARN", vaultArn);
			ReadChildValue(path, "VaultName", name);

			vault.SetFooterText(creationDate.GetText());
			vault.SetLinkText(lastInventoryDate.GetText());
			vault.SetEntryCount(archiveCount.ToInt());
			vault.SetEntryStamp(size.ToLong());
			vault.SetTitleText(vaultArn.GetText());
			vault.SetBodyText(name.GetText());

			vaults.Add(vault);
			if(fireEvent) {
				NotifyVaultList(vault.GetFooterText(), vault.GetLinkText(), vault.GetTitleText(), vault.GetBodyText(), vault.GetEntryCount(), vault.GetEntryStamp());
			}
		}

		/// <summary>
		/// Reads all upload bytes into output in 64 KB chunks. The source is, in order: a given
		/// path, else UploadStream, else the local file. Only sources opened here are closed. Any
		/// read failure becomes EngineException 2801, and errors while closing are ignored.
		/// </summary>
		private int ReadUploadData(TextBuffer output, string path) {
			SharedCore.StreamAdapter source = UploadStream;

			bool ownsSource = false;
			try
			{
				if(LengthOf(path) > 0) {
					source = new SharedCore.FileDataSource(path);
					ownsSource = true;
				} else
				if(source == null && LocalFile.Size() > 0) {
					source = new SharedCore.FileDataSource(GetLocalFileText());
					ownsSource = true;
				}

				byte[] chunk = new byte[65536];
				int read = 0;
				while((read = source.Read(chunk)) > 0) {
					output.AppendBytes(chunk, read);
				}
			} catch(Exception) {
				throw new EngineException(2801, "Error encrypting object.");
			} finally {
				if(ownsSource && source != null) {
					try {
						source.Close();
					} catch(Exception) {
					}
				}
			}

			return 0;
		}
		
		/// <summary>
		/// Clears RequestHeaders and adds the version header, the headers specific to the
		/// operation, and the extra header lines. BuildRequestBody adds hash headers afterwards, so
		/// this must run first or those headers would be erased.
		/// </summary>
		private void BuildRequestHeaders() {
			TextBuffer text = new TextBuffer();
			RequestHeaders.Clear();

			// Any request
			SetRequestHeader("x-amz-glacier-version", ApiVersion);

			if(operation == OpUploadArchive) {
				SetRequestHeader("x-amz-archive-description", archiveDescription.GetText());
			}
			else if(operation == OpGetJobOutput) {
				// The output range is sent as "bytes=" + text, so "0-1048575" becomes
				// "bytes=0-1048575".
				if(outputByteRange.Length() > 0) {
					text.SetText("bytes=");
					text.Append(outputByteRange.GetText());
					SetRequestHeader(RangeHeader, text.GetText());
				}
			} 
			else if(operation == OpInitiateUpload) {
				// Cast to long before multiplying, so large megabyte values such as 4096
				// (4294967296 bytes) do not overflow int.
				text.AppendLong((long)partSizeMb * 1024 * 1024);
				SetRequestHeader("x-amz-archive-description", archiveDescription.GetText());
				SetRequestHeader("x-amz-part-size", text.GetText());
			} 
			else if(operation == OpUploadPart) {
				SetRequestHeader("Content-Type", OctetStreamMimeType);
			}else if(operation == OpCompleteUpload) {
				TextBuffer hash = new TextBuffer();
				text.AppendLong(archiveSize);
				ComputeArchiveTreeHash(hash);
				SetRequestHeader("x-amz-sha256-tree-hash", hash.GetText());
				SetRequestHeader("x-amz-archive-size", text.GetText());
			}

			// A line with a colon starts a new header, split at the first colon and trimmed. A
			// line without one is appended, after a space, to the previous header. For example,
			// "X-A: 1" followed by "  more" gives X-A = "1 more". Continuation text before any
			// header is dropped.
			HeaderReader reader = new HeaderReader();
			StringPair header = null;
			reader.SetInput(extraHeaders.GetText(), LineBreak);
			reader.SetSkipEmpty(true);
			while(reader.MoveNext()) {
				text.SetText(reader.Current());

				int colon = text.IndexOfChar(':');
				if(colon >= 0) {
					header = new StringPair();
					header.SetFirstWithCount(text.GetText(), colon);
					text.SkipTo(colon + 1);
					text.Trim();
					header.SetSecond(text.GetText());
					RequestHeaders.Add(header);
				} else
				if(header != null) {
					text.Trim();
					header.AppendToSecond(" ");
					header.AppendToSecond(text.GetText());
				}
			}
		}

		/// <summary>
		/// Maps the current operation to its HTTP method. Unknown codes use GET.
		/// </summary>
		private void GetHttpMethod(TextBuffer method) {
			switch(operation) {
			case OpCreateVault:
				method.SetText("PUT");
				break;
			case OpDeleteVault:
				method.SetText("DELETE");
				break;
			case OpGetVault:
				method.SetText("GET");
				break;
			case OpListVaults:
				method.SetText("GET");
				break;	
			case OpSetNotifications:
				method.SetText("PUT");
				break;
			case OpGetNotifications:
				method.SetText("GET");
				break;
			case OpDeleteNotifications:
				method.SetText("DELETE");
				break;
			case OpUploadArchive:
				method.SetText("POST");
				break;
			case OpDeleteArchive:
				method.SetText("DELETE");
				break;
			case OpInitiateJob:
				method.SetText("POST");
				break;
			case OpDescribeJob:
				method.SetText("GET");
				break;
			case OpGetJobOutput:
				method.SetText("GET");
				break;
			case OpListJobs:
				method.SetText("GET");
				break;
			case OpInitiateUpload:
				method.SetText("POST");
				break;
			case OpCompleteUpload:
				method.SetText("POST");
				break;
			case OpAbortUpload:
				method.SetText("DELETE");
				break;
			case OpListParts:
				method.SetText("GET");
				break;
			case OpListUploads:
				method.SetText("GET");
				break;
			case OpUploadPart:
				method.SetText("PUT");
				break;
			default:
				method.SetText("GET");
				break;
			}
		}

		/// <summary>
		/// Serializes RequestHeaders as "Name: value" lines for the base session. It runs after
		/// signing so the authorization set by SignRequest is part of the request.
		/// </summary>
		private void ApplyRequestHeaders() {
			TextBuffer text = new TextBuffer();
			StringPair header = null;
			for(int i = 0; i < RequestHeaders.Count(); i++) {
				header = (StringPair)RequestHeaders.Get(i);
				text.Append(header.GetFirst());
				text.Append(": ");
				text.Append(header.GetSecond());
				text.Append(LineBreak);
			}

			base.SetHeaderText(text.GetText());
		}

		/// <summary>
		/// Builds the body for operations that have one. Every other operation sends an empty body,
		/// which still gets a content hash for signing.
		/// </summary>
		private void BuildRequestBody() {
			TextBuffer content = new TextBuffer();
			TextBuffer hash = new TextBuffer();
			TextBuffer partHash = new TextBuffer();

			switch(operation) {
			case OpSetNotifications:
				content.Append("{\r\n");
				content.Append("\"SNSTopic\":\"");
				content.Append(notifications.GetLabelText());
				content.Append("\",\r\n\"Events\":");
				content.Append(GetNotificationEventsJson(notifications.GetCodeNumber()));
				content.Append("\r\n}");
				break;
			// The tree hash is computed over the whole loaded archive before sending, since the
			// header must go out with the request.
			case OpUploadArchive:
				LoadUploadData(content);
				ComputeTreeHash(content, hash, true);
				SetRequestHeader("x-amz-sha256-tree-hash", hash.GetText());
				break;
			case OpInitiateJob:
				if(jobType == JobArchiveRetrieval) {
					content.Append("{\r\n");
					content.Append("\"Type\":\"archive-retrieval\",\r\n");
					content.Append("\"ArchiveId\":\"");
					content.Append(EscapeJsonText(archiveId.GetText()));
					content.Append("\",\r\n\"Description\":\"");
					content.Append(EscapeJsonText(jobDescription.GetText()));
					content.Append("\",\r\n");
					if(retrievalByteRange.Length() > 0) {
						content.Append("\"RetrievalByteRange\":\"");
						content.Append(retrievalByteRange.GetText());
						content.Append("\",\r\n");
					}
					content.Append("\"SNSTopic\":\"");
					content.Append(snsTopic.GetText());
					content.Append("\"\r\n}");
				}
				else if(jobType == JobInventoryRetrieval) {
					content.Append("{\r\n");
					content.Append("\"Type\":\"inventory-retrieval\",\r\n");
					content.Append("\"Description\":\"");
					content.Append(EscapeJsonText(jobDescription.GetText()));
					content.Append("\",\r\n\"Format\":\"");
					content.Append(GetInventoryFormatText());
					content.Append("\",\r\n\"SNSTopic\":\"");
					content.Append(snsTopic.GetText());
					content.Append("\"\r\n}");
				}
				break;
			case OpUploadPart:
				LoadUploadData(content);
				// Both the part size and the range start are computed in long. Example: with
				// partSizeMb 1 and part 2, rangeStart is 2097152 and a
				// 1048576-byte body ends at 3145727. partNumber is used as a zero-based index
				// here.
				long partSize = (long)partSizeMb * 1024 * 1024;
				long rangeStart = partNumber * partSize;
				long rangeEnd = content.Length() + rangeStart - 1;
				// Added to archiveSize once the part is sent, so the completion header carries the
				// total size. InitiateMultipartUpload resets it, and so does CollectPartHashes.
				pendingPartSize = content.Length();

				// The raw hash is kept for the archive tree hash once the part is sent; only the
				// hex form goes into the header.
				ComputeTreeHash(content, partHash, false);
				pendingPartHash.SetRange(partHash.GetText(), partHash.Length());
				RequestSigner.ToHex(partHash, hash);
				SetRequestHeader("x-amz-sha256-tree-hash", hash.GetText());

				partHash.SetText("bytes ");
				partHash.AppendLong(rangeStart);
				partHash.Append("-");
				partHash.AppendLong(rangeEnd);
				partHash.Append("/*");
				SetRequestHeader("Content-Range", partHash.GetText());
				break;
			}

			// The SHA-256 of the body is taken after it is final, because the signer includes this
			// hash and a later change would break the signature.
			SetRequestBody(ByteArrayHelper.GetBytes(content.GetText()));
			RequestSigner.Sha256Hex(content, contentHash);

			// Only the two upload operations send the content hash header. The signer receives the
			// hash for every request.
			if(operation == OpUploadArchive || operation ==  OpUploadPart) {
				SetRequestHeader("x-amz-content-sha256", contentHash.GetText());
			}
		}

		/// <summary>
		/// Query parameters already present in the endpoint URL become optional headers and are
		/// sent again with the operation's own parameters. A value is taken only when '=' is
		/// neither first nor last in a pair.
		/// </summary>
		private void BuildRequestUrl(TextBuffer url) {
			OptionalHeaders.Clear();

			url.SetText(GetEndpointUrl());

			int queryStart = url.IndexOfChar('?');

			if(queryStart > -1) {
				StringList pairs = new StringList();
				ExtractPathSegments(url.SubstringFrom(queryStart + 1), "&", pairs);
				url.Keep(0, queryStart);

				TextBuffer name = new TextBuffer(), value = new TextBuffer();
				for(int i = 0; i < pairs.Count(); i++) {
					// name = value
					name.SetText(pairs.Get(i));
					int equalsAt = name.IndexOfChar('=');
					if(equalsAt > 0 && equalsAt < name.Length() - 1) {
						value.SetText(name.SubstringFrom(equalsAt + 1));
					} else {
						value.Clear();
					}
					name.Keep(0, equalsAt);
					SetOptionalHeader(name.GetText(), value.GetText());
				}
			}

			switch(operation) {
			case OpCreateVault:
			case OpDeleteVault:
			case OpGetVault:
				url.Append("/-/vaults/[VAULTNAME]");
				break;
			case OpListVaults:
				url.Append("/-/vaults");
				SetHeaderIfNotEmpty(MarkerParameter, vaultMarker.GetText());
				// MaxCount is the default, so with no change no limit is sent and the service uses
				// its own page size.
				if(maxVaultResults > 0 && maxVaultResults < MaxCount) {
					SetOptionalHeaderInt(LimitParameter, maxVaultResults);
				}
				break;
			case OpSetNotifications:
			case OpGetNotifications:
			case OpDeleteNotifications:
				url.Append("/-/vaults/[VAULTNAME]/notification-configuration");
				break;
			case OpUploadArchive:
				url.Append("/-/vaults/[VAULTNAME]/archives");
				break;
			case OpDeleteArchive:
				url.Append("/-/vaults/[VAULTNAME]/archives/[ARCHIVEID]");
				break;
			case OpInitiateJob:
				url.Append("/-/vaults/[VAULTNAME]/jobs");
				break;
			case OpListJobs:
				url.Append("/-/vaults/[VAULTNAME]/jobs");
				SetHeaderIfNotEmpty("completed", GetCompletionFilterText());
				SetHeaderIfNotEmpty(MarkerParameter, jobMarker.GetText());
				SetHeaderIfNotEmpty("statuscode", GetStatusFilterText());
				if(maxJobResults > 0 && maxJobResults < MaxCount) {
					SetOptionalHeaderInt(LimitParameter, maxJobResults);
				}
				break;
			case OpDescribeJob:
				url.Append("/-/vaults/[VAULTNAME]/jobs/[JOBID]");
				break;
			case OpGetJobOutput:
				url.Append("/-/vaults/[VAULTNAME]/jobs/[JOBID]/output");
				break;
			case OpInitiateUpload:
				url.Append("/-/vaults/[VAULTNAME]/multipart-uploads");
				break;
			case OpListUploads:
				url.Append("/-/vaults/[VAULTNAME]/multipart-uploads");
				SetHeaderIfNotEmpty(MarkerParameter, uploadMarker.GetText());
				if(maxUploadResults > 0 && maxUploadResults < MaxCount) {
					SetOptionalHeaderInt(LimitParameter, maxUploadResults);
				}
				break;
			case OpCompleteUpload:
			case OpAbortUpload:
			case OpUploadPart:
				url.Append("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
				break;
			case OpListParts:
				url.Append("/-/vaults/[VAULTNAME]/multipart-uploads/[MULUPLOADID]");
				SetHeaderIfNotEmpty(MarkerParameter, partMarker.GetText());
				if(maxPartResults > 0 && maxPartResults < MaxCount) {
					SetOptionalHeaderInt(LimitParameter, maxPartResults);
				}
				break;
			}

			// Placeholders are replaced by URL-encoded values. Replacing a placeholder that is not
			// in the path changes nothing.
			url.Replace("[VAULTNAME]", EncodePathPart(vaultName.GetText()));
			url.Replace("[ARCHIVEID]", EncodePathPart(archiveId.GetText()));
			url.Replace("[JOBID]", EncodePathPart(jobId.GetText()));
			url.Replace("[MULUPLOADID]", EncodePathPart(uploadId.GetText()));

			// Optional headers become the query string: the first pair starts with '?' and later
			// ones with '&', with names and values encoded. For example, a marker and a limit give
			// "?name1=v1&name2=v2".
			for(int i = 0; i < OptionalHeaders.Count(); i++) {
				StringPair pair = (StringPair)OptionalHeaders.Get(i);
				url.AppendChar(i > 0 ? '&' : '?');
				url.AppendEncoded(pair.GetFirst());
				url.AppendChar('=');
				url.AppendEncoded(pair.GetSecond());
			}
		}

		/// <summary>
		/// Loads the whole upload into memory. Pending data is first passed through ProcessCrypto
		/// into a temporary file, which is read and deleted. Otherwise the upload stream, then a
		/// readable local file, then the bytes from SetBodyBytes are used. Progress starts with the
		/// loaded length.
		/// </summary>
		private void LoadUploadData(TextBuffer content) {

			TextBuffer tempPath = new TextBuffer();
			if(HasPendingData()) {
				ReadTempPath(tempPath);
				ProcessCrypto(tempPath.GetText(), true, body, UploadStream);
				ReadUploadData(content, tempPath.GetText());
				DeleteFileQuietly(tempPath.GetText());
			} else 
			if(UploadStream != null) {
				ReadUploadData(content, "");
			} else
			if(LocalFile.Size() > 0) {
				// A local file that cannot be read fails here with a file-access error naming the
				// path, before any request is built.
				if(!new SharedCore.FileHandle(GetLocalFileText()).CanRead()) {
					throw new EngineException(ErrorFileAccess, "Cannot open file \"" + GetLocalFileText() + "\" for reading.");
				}
				ReadUploadData(content, "");
			} else {
				content.LoadBytes(body.ToArray());
			}

			BeginProgress(content.Length());
		}

		/// <summary>
		/// Clears the results the current operation will produce. For list operations under
		/// AccumulatePages, a non-empty marker means a next page is being fetched, so earlier rows
		/// are kept.
		/// </summary>
		private void ClearResults() {
			switch(operation) {
			case OpCreateVault:
				locationUri.Clear();
				break;
			case OpListVaults:
				if(!AccumulatePages || vaultMarker.Length() == 0) {
					vaults.Clear();
				}
				break;
			case OpGetVault:
				vaults.Clear();
				break;
			case OpGetNotifications:
			case OpDeleteNotifications:
				notifications.ResetCode();
				break;
			case OpUploadArchive:
				locationUri.Clear();
				archiveId.Clear();
				break;
			case OpInitiateJob:
				locationUri.Clear();
				jobId.Clear();
				break;
			case OpDescribeJob:
				jobs.Clear();
				break;
			case OpListJobs:
				if(!AccumulatePages  || jobMarker.Length() == 0) {
					jobs.Clear();
				}
				break;
			case OpInitiateUpload:
				locationUri.Clear();
				uploadId.Clear();
				parts.Clear();
				break;
			case OpCompleteUpload:
				locationUri.Clear();
				archiveId.Clear();
				break;
			case OpListParts:
				if(!AccumulatePages  || partMarker.Length() == 0) {
					parts.Clear();
				}
				break;
			case OpListUploads:
				if(!AccumulatePages  || uploadMarker.Length() == 0) {
					uploads.Clear();
				}
				break;
			}

			requestId.Clear();
		}

		private void CopyResponseBody(TextBuffer target) {
			target.LoadBytes(GetResponseBody());
		}

		/// <summary>
		/// Takes the signing region from the host part between "glacier." and ".amazonaws.com". If
		/// that extraction throws, it falls back to the configured region or the default.
		/// </summary>
		private void ExtractRegion(string url, TextBuffer result) {
			try {
				result.SetText(url);
				result.ToLower();
				result.Keep(result.IndexOf("glacier.") + 8, result.IndexOf(".amazonaws.com"));
			} catch(Exception) {
				result.SetText(region.Length() > 0 ? region.GetText() : DefaultRegion);
			}
		}
		/// <summary>
		/// Reloads credentials, then signs the method, URL, query pairs, headers and body hash, and
		/// stores the resulting Authorization value.
		/// </summary>
		private void SignRequest(string method, string url) {
			TextBuffer requestRegion = new TextBuffer(), authorization = new TextBuffer();
			ExtractRegion(url, requestRegion);
			ConfigureSigner();
			signer.Sign(false, method, requestRegion.GetText(), url, OptionalHeaders, RequestHeaders, contentHash.GetText(), authorization);
			SetAuthorization(authorization.GetText());
		}

		/// <summary>
		/// Runs the fixed request pipeline. Each builder depends on the one before it: the URL
		/// fills OptionalHeaders, the headers clear and fill RequestHeaders, and the body adds hash
		/// headers and contentHash. Signing reads all of these.
		/// </summary>
		private void ExecuteRequest() {
			TextBuffer contentType = new TextBuffer();
			TextBuffer url = new TextBuffer();
			TextBuffer method = new TextBuffer();

			ClearResults();

			BuildRequestUrl(url);

			BuildRequestHeaders();

			BuildRequestBody();

			// Progress state is reset even when signing or sending throws. On a throw, none of the
			// response handling below runs.
			try {
				GetHttpMethod(method);
				SignRequest(method.GetText(), url.GetText());
				ApplyRequestHeaders();
				SendRequest(method, url.GetText());
			} finally {
				ResetProgressState();
			}

			// Each response's request id is kept, and ReadConfiguration exposes it as "RequestId".
			requestId.SetText(FindHeaderValue("x-amzn-RequestId"));

			switch(operation) {
			case OpCreateVault:
				locationUri.SetText(FindHeaderValue(LocationHeader));
				break;
			case OpGetVault:
				ParseVault("/json/", true, false);
				break;
			case OpListVaults:
				ParseVaultList();
				break;
			case OpGetNotifications:
				ParseNotifications();
				break;
			case OpUploadArchive:
				locationUri.SetText(FindHeaderValue(LocationHeader));
				archiveId.SetText(FindHeaderValue("x-amz-archive-id"));
				break;
			case OpInitiateJob:
				locationUri.SetText(FindHeaderValue(LocationHeader));
				jobId.SetText(FindHeaderValue("x-amz-job-id"));
				break;
			case OpDescribeJob:
				ParseJob("/json/", true, false);
				break;
			case OpGetJobOutput:
				// The returned data in THIS case is NOT JSON, so be sure to interpret it as using
				// the correct charset.
				contentType.SetText(FindHeaderValue("Content-Type"));
				// Octet-stream output is written to body only when no pending data is active.
				// Otherwise GetJobOutput handles the temporary file after this returns.
				if(contentType.Contains(OctetStreamMimeType)) {
					// Request made to xfer file, but the response is non-xml, so write it
					// to the file
					if(!HasPendingData()) {
						WriteResponseTo(body);
						responseText.Clear();
						treeHash.SetText(FindHeaderValue("x-amz-sha256-tree-hash"));
					}
				} else {
					CopyResponseBody(responseText);
					body.Clear();
				}
				break;
			case OpListJobs:
				ParseJobList();
				break;
			case OpInitiateUpload:
				locationUri.SetText(FindHeaderValue(LocationHeader));
				uploadId.SetText(FindHeaderValue("x-amz-multipart-upload-id"));
				break;
			case OpCompleteUpload:
				locationUri.SetText(FindHeaderValue(LocationHeader));
				archiveId.SetText(FindHeaderValue("x-amz-archive-id"));
				break;
			case OpListParts:
				ParsePartList();
				break;
			case OpListUploads:
				ParseUploadList();
				break;
			case OpUploadPart:
				// header contains the file tree hash
				treeHash.SetText(FindHeaderValue("x-amz-sha256-tree-hash"));
				// Reached only after a successful send, so only accepted parts add to the archive
				// size and hash list.
				archiveSize += pendingPartSize;
				partHashes.AddRange(pendingPartHash.GetText(), pendingPartHash.Length());
				break;
			}
		}


		/// <summary>
		/// Resets both readers before sending, so a stale parse from an earlier call is never read.
		/// The response is then parsed with the reader chosen by its Content-Type.
		/// </summary>
		private void SendRequest(TextBuffer method, string url) {
			isJson = false;

			jsonReader.Reset();
			jsonReader.SetStrict(true);
			xmlReader.Reset();
			xmlReader.SetStrict(true);

			try {
				if(method.EqualsText("GET")) {
					SendGet(url);
				} else
				if(method.EqualsText("POST")) {
					SendPost(url);
				} else
				if(method.EqualsText("PUT")) {
					SendPut(url);
				} else
				if(method.EqualsText("DELETE")) {
					SendDelete(url);
				} else
				if(method.EqualsText("HEAD")) {
					SendHead(url);
				}
			} catch(EngineException) {
				TextBuffer errorBody = new TextBuffer();
				TextBuffer message = new TextBuffer();
				errorBody.LoadBytes(GetResponseBody());
				if(errorBody.Length() != 0) {
					isJson = IsJsonResponse();
					if(isJson) {
						jsonReader.Parse(errorBody.GetText());
						TextBuffer value = new TextBuffer();
						ReadValue("/json/code", value);
						if(value.Length() > 0) {
							message.SetText(value.GetText());
							message.AppendChar(':');
						}

						value.Clear();
						ReadValue("/json/message", value);
						message.Append(value.GetText());
					} else
					if(IsXmlResponse()) {
						xmlReader.Parse(errorBody.GetText());
						if(xmlReader.HasPath("/Code")) {
							xmlReader.SelectPath("/Code");
							message.SetText(xmlReader.GetValue());
							message.AppendChar(':');
						}

						if(xmlReader.HasPath("/Message")) {
							xmlReader.SelectPath("/Message");
							message.Append(xmlReader.GetValue());
						}
					}
				}

				// When no message could be extracted, the original exception is rethrown
				// unchanged.
				if(message.Length() == 0) {
					throw;
				}

				throw new EngineException(ErrorGeneral, message.GetText());
			}

			isJson = IsJsonResponse();
			if(isJson) {
				jsonReader.Parse(ByteArrayHelper.GetString(GetResponseBody()));
			} else
			if(IsXmlResponse()){
				xmlReader.Parse(ByteArrayHelper.GetString(GetResponseBody()));
			}
		}

		/// <summary>
		/// Content types are matched by substring, so "application/json" counts as JSON and
		/// "application/xml" as XML.
		/// </summary>
		private bool IsJsonResponse() {
			TextBuffer contentType = new TextBuffer();
			contentType.SetText(FindHeaderValue("Content-Type"));

			return contentType.Contains("/json");
		}
		private bool IsXmlResponse() {
			TextBuffer contentType = new TextBuffer();
			contentType.SetText(FindHeaderValue("Content-Type"));

			return contentType.Contains("/xml");
		}

		private void ReadChildValue(string path, string name, TextBuffer result) {
			TextBuffer fullPath = new TextBuffer();
			fullPath.Append(path);
			fullPath.Append(name);

			ReadValue(fullPath.GetText(), result);
		}
		/// <summary>
		/// Clears result, then reads the value at path from whichever reader parsed the last
		/// response. For JSON, a literal null becomes empty and quote characters are removed. A
		/// missing path leaves result empty.
		/// </summary>
		private void ReadValue(string path, TextBuffer result) {
			result.Clear();
			if(isJson) {
				if(jsonReader.HasPath(path)) {
					jsonReader.SelectPath(path);
					result.SetText(jsonReader.GetValue());
					if(result.EqualsText("null")) {
						result.Clear();
					}

					result.StripChar('"');
				}
			} else
			if(xmlReader.HasPath(path)) {
				xmlReader.SelectPath(path);
				result.SetText(xmlReader.GetValue());
			}
		}
		private int CountChildren(string path) {
			if(isJson) {
				jsonReader.SelectPath(path);
				return jsonReader.GetChildCount();
			}

			xmlReader.SelectPath(path);
			return xmlReader.GetChildCount();
		}

		/// <summary>
		/// Empty overrides; these base callbacks do nothing for this client, and responses are
		/// handled after SendRequest returns.
		/// </summary>
		protected internal override void TransmitData(string name, int kind, byte[] data, int length, bool final)
		{
		}
	
		protected internal override void HandleErrorBody(TextBuffer text)
		{
		}
		protected internal override void DeliverResponse(TextBuffer text)
		{
		}
	
		/// <summary>
		/// Each Notify method forwards one parsed row to the event sink, and does nothing when the
		/// owner is not a GlacierEventSink.
		/// </summary>
		public void NotifyJobList(int action, string archive, long archiveSizeValue, string archiveHash, bool completed, string completionDate, string creationDate, string description, string job, string topic, string hash, int statusCode, string statusMessage, string vaultArn, long inventorySize) {
			if(eventSink != null) {
				eventSink.FireJobList(action, archive, archiveSizeValue, archiveHash, completed, completionDate, creationDate, description, job, topic, hash, statusCode, statusMessage, vaultArn, inventorySize);
			}
		}
		public void NotifyPartList(string description, string creationDate, string upload, long rangeStart, long rangeLength, string hash, string vaultArn) {
			if(eventSink != null) {
				eventSink.FirePartList(description, creationDate, upload, rangeStart, rangeLength, hash, vaultArn);
			}
		}
		public void NotifyVaultList(string creationDate, string lastInventoryDate, string vaultArn, string name, int archiveCount, long size) {
			if(eventSink != null) {
				eventSink.FireVaultList(creationDate, lastInventoryDate, vaultArn, name, archiveCount, size);
			}
		}
		public void NotifyMultipartUploadList(string description, string creationDate, string upload, string vaultArn, int partSize) {
			if(eventSink != null) {
				eventSink.FireMultipartUploadList(description, creationDate, upload, vaultArn, partSize);
			}
		}
	}
}
