using System;
using System.Reflection;
using System.ComponentModel;
using SharedCore;
using App.Crypto;
using LicenseManager = App.Crypto.LicenseManager;
using LicenseException = App.Crypto.LicenseException;

namespace nsoftware.ZenleRix {
	/// <summary>
	/// Wraps the storage engine. Every property and method forwards to obj, and engine errors are
	/// rethrown as ZenleRixAmazons3Exception. Async variants run the same engine calls on a
	/// thread-pool task.
	/// </summary>
	public class Amazons3 : Component, IComponentSettings, IAsyncOperations, IAsyncComponent, IComponentConfig {
		private ComponentCore2 obj;
		private object syncObj;
		private string rtk;
		private bool rtk_pass;
		private object uiContext;
		static bool IsAndroid = false;
		static Assembly UIAssembly;	
		public Amazons3() : this("") {
		}
		/// <summary>
		/// Chains with an empty key, so this overload never checks the licence at construction. The
		/// context is stored after the engine has been built.
		/// </summary>
		public Amazons3(object context) : this("")
		{
			uiContext = context;
		}
		private string asyncMethodName = "";
		public Amazons3(string rtk) : base() {
			// Engine errors while applying defaults are swallowed, so construction itself never
			// fails on them. The values set here should match the DefaultValue attributes on the
			// matching properties. For example, Region is set to "us-east-1" and Timeout to 60
			// here, and the attributes declare the same values.
			try {
				syncObj = new object();
				obj = new ComponentCore2(this, syncObj);
				obj.SetAccessKey("");
				obj.SetAccessPolicy(0);
				obj.SetBucket("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetFollowRedirects(0);
				obj.SetLocalFile("");
				obj.SetOverwrite(false);
				obj.SetRegion("us-east-1");
				obj.SetSecretKey("");
				obj.SetTimeout(60);
			}
			catch(EngineException) {
			}
			// A licence check runs in the constructor only when a non-empty key is supplied.
			// Otherwise it is deferred to the first method call that tests rtk_pass.
			if((rtk != null) && (!rtk.Equals(""))) {
				this.rtk = rtk;
				DoLicenseCheck();				
				this.rtk_pass = true;	
			}
		}
		private void MyDispose()
		{
			obj.Dispose();
		}
		protected override void Dispose(bool disposing)
		{
			// The finally block makes sure the base Component is disposed even if disposing the
			// engine throws.
			try
			{
				MyDispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// The licence product code 16 and the component type identify what is checked. A
		/// LicenseException is handled here and not passed to the caller.
		/// </summary>
		private void DoLicenseCheck() {
			try
			{
				LicenseManager.CheckLicense(16, typeof(Amazons3), rtk);
			}
			catch(LicenseException e) {
				string data = "ZenleRix 2020 (Amazons3)";
				string message = e.Message;
				ShowTrialDialog(message, data);
				// After a failed check the flag is still set, so the check is not repeated on
				// later calls.
				rtk_pass = true;
			}				
		}
		private void ShowTrialDialog(string error, string title) {
		}
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			// The getter returns a key that was set explicitly. Otherwise it asks the licence
			// manager once and caches the result in rtk.
			get
			{				
				if(rtk != null && !rtk.Equals("")) {
					return rtk;
				}	
				try
				{
					int size = 0;
					rtk = LicenseManager.GetRuntimeLicense(16, typeof(Amazons3), ref size);
				}
				catch (Exception) {
				}
				if(rtk != null)
					return rtk;
				return "";
			}
			set
			{			
				// Null or empty values are ignored and leave the current key in place. The single
				// value "-" is the only way to clear a stored key.
				if(value != null && !value.Equals(""))
					rtk = value;
				if(value == "-")
					rtk = null;
			}
		}
		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("ZenleRix 2020 - www.nsoftware.com")]
		public string About { 
			get { 
				// The getter always returns a fixed build string, and the setter ignores
				// assignments. The DefaultValue attribute differs from this string.
				return "ZenleRix 2020 [Build 8223]";
			} set { } 
		}
		#region Events
		/// <summary>Fires once for each bucket returned when listing buckets.</summary>
		[Description("Fires once for each bucket returned when listing buckets.")]
		public event OnBucketListHandler OnBucketList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
			if(OnBucketList != null) {
				Amazons3BucketListEventArgs e = new Amazons3BucketListEventArgs();
				// Event arguments carry the engine's current charset so their string and byte
				// forms decode consistently.
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;
				e._CreationDate = creationDate;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try {
					OnBucketList(this, e);
				}
				catch (Exception ex) {
					// A handler exception is wrapped with code -1 and reported twice: first to the
					// user's Error event, then to the engine.
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fired when a document finishes transferring.</summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if(OnEndTransfer != null) {
				Amazons3EndTransferEventArgs e = new Amazons3EndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if(OnError != null) {
				Amazons3ErrorEventArgs e = new Amazons3ErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				}
				catch (Exception ex) {
					// Unlike the other events, a failing Error handler is not routed through
					// ReportEventError. Doing so would raise Error again from inside its own
					// handler. The failure goes to the engine only.
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires after each part in an automatic multipart upload is complete.</summary>
		[Description("Fires after each part in an automatic multipart upload is complete.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if(OnFragmentComplete != null) {
				Amazons3FragmentCompleteEventArgs e = new Amazons3FragmentCompleteEventArgs();
				e.Charset = obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				// The interrupt flag travels in a one-element array so the engine can read back
				// the handler's choice. Element 0 is both the value passed in and the value
				// returned.
				e._Interrupt = interrupt[ 0 ];
				try {
					OnFragmentComplete(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
				// The handler's choice is copied back even when the handler threw. Whatever it set
				// before failing still takes effect.
				interrupt[0] = e._Interrupt;
			}
		}
		/// <summary>Fired every time a header line comes in.</summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if(OnHeader != null) {
				Amazons3HeaderEventArgs e = new Amazons3HeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires once for each log message.</summary>
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if(OnLog != null) {
				Amazons3LogEventArgs e = new Amazons3LogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					OnLog(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires once for each metadata item returned when object information and metadata is retrieved.</summary>
		[Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
		public event OnMetadataListHandler OnMetadataList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMetadataList(string name, string value) {
			if(OnMetadataList != null) {
				Amazons3MetadataListEventArgs e = new Amazons3MetadataListEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;
				e._Value = value;
				try {
					OnMetadataList(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires once for each object, object version, or multipart upload returned when listing such items.</summary>
		[Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
		public event OnObjectListHandler OnObjectList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireObjectList(string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
			if(OnObjectList != null) {
				Amazons3ObjectListEventArgs e = new Amazons3ObjectListEventArgs();
				e.Charset = obj.GetCharset();
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				e._UploadId = uploadId;
				e._VersionId = versionId;
				e._LatestVersion = latestVersion;
				e._Deleted = deleted;
				try {
					OnObjectList(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires once for every part returned when listing a multipart upload's parts.</summary>
		[Description("Fires once for every part returned when listing a multipart upload's parts.")]
		public event OnPartListHandler OnPartList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
			if(OnPartList != null) {
				Amazons3PartListEventArgs e = new Amazons3PartListEventArgs();
				e.Charset = obj.GetCharset();
				e._PartNumber = partNumber;
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try {
					OnPartList(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires once for each common prefix returned when listing objects.</summary>
		[Description("Fires once for each common prefix returned when listing objects.")]
		public event OnPrefixListHandler OnPrefixList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string prefix) {
			if(OnPrefixList != null) {
				Amazons3PrefixListEventArgs e = new Amazons3PrefixListEventArgs();
				e.Charset = obj.GetCharset();
				e._Prefix = prefix;
				try {
					OnPrefixList(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fires during an upload or download to indicate transfer progress.</summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if(OnProgress != null) {
				Amazons3ProgressEventArgs e = new Amazons3ProgressEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					OnProgress(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if(OnSSLServerAuthentication != null) {
				Amazons3SSLServerAuthenticationEventArgs e = new Amazons3SSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Like the interrupt flag, acceptance is passed in and out through element 0 of a
				// one-element array.
				e._Accept = accept[ 0 ];
				try {
					OnSSLServerAuthentication(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
				// The handler's decision is written back after the call, including when the
				// handler threw partway through.
				accept[0] = e._Accept;
			}
		}
		/// <summary>Shows the progress of the secure connection.</summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if(OnSSLStatus != null) {
				Amazons3SSLStatusEventArgs e = new Amazons3SSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fired when a document starts transferring (after the headers).</summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if(OnStartTransfer != null) {
				Amazons3StartTransferEventArgs e = new Amazons3StartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>Fired while a document transfers (delivers document).</summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if(OnTransfer != null) {
				Amazons3TransferEventArgs e = new Amazons3TransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				}
				catch (Exception ex) {
					EngineException _ex = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(_ex);
					obj.ReportError(_ex);
				}
			}
		}
		/// <summary>
		/// Turns a handler failure into an Error event for the user. It calls the Error handlers
		/// directly, without the try/catch wrapper the Fire methods use.
		/// </summary>
		private void ReportEventError(EngineException ce)
		{
			if(OnError != null) {
				Amazons3ErrorEventArgs e = new Amazons3ErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnAbortMultipartUploadCompletedHandler AbortMultipartUploadCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnAddMetadataCompletedHandler AddMetadataCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnBucketExistsCompletedHandler BucketExistsCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnCompleteMultipartUploadCompletedHandler CompleteMultipartUploadCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnCopyObjectCompletedHandler CopyObjectCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnCopyPartCompletedHandler CopyPartCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnCreateBucketCompletedHandler CreateBucketCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnCreateObjectCompletedHandler CreateObjectCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnDeleteBucketCompletedHandler DeleteBucketCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnDeleteObjectCompletedHandler DeleteObjectCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnGetBucketLocationCompletedHandler GetBucketLocationCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnGetLinkCompletedHandler GetLinkCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnGetObjectCompletedHandler GetObjectCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnGetObjectInfoCompletedHandler GetObjectInfoCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnGetTorrentCompletedHandler GetTorrentCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnListBucketsCompletedHandler ListBucketsCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnListMultipartUploadsCompletedHandler ListMultipartUploadsCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnListObjectsCompletedHandler ListObjectsCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnListPartsCompletedHandler ListPartsCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnListVersionsCompletedHandler ListVersionsCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnStartMultipartUploadCompletedHandler StartMultipartUploadCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnUpdateBucketACLCompletedHandler UpdateBucketACLCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnUpdateObjectACLCompletedHandler UpdateObjectACLCompleted;
		/// <summary>Fires when an async operation has completed.</summary>
		public event OnUploadPartCompletedHandler UploadPartCompleted;
		#endregion
		
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// The sync root belongs to the engine. Reading and replacing it go straight through to
			// the engine.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}
		/// <summary>The access key to use for authentication.</summary>
		[Category("AmazonS3")]
		[Description("The access key to use for authentication.")]
		[DefaultValue("")]
		public string AccessKey {
			get {
				try {
					return obj.GetAccessKey();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetAccessKey(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The canned access policy to apply to a bucket or object.</summary>
		[Category("AmazonS3")]
		[Description("The canned access policy to apply to a bucket or object.")]
		[DefaultValue(Amazons3AccessPolicies.ptPrivate)]
		public Amazons3AccessPolicies AccessPolicy {
			get {
				try {
					return (Amazons3AccessPolicies) obj.GetAccessPolicy();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetAccessPolicy((int) value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Selects a bucket.</summary>
		[Category("AmazonS3")]
		[Description("Selects a bucket.")]
		[DefaultValue("")]
		public string Bucket {
			get {
				try {
					return obj.GetBucket();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetBucket(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A collection of buckets.</summary>
		[Category("AmazonS3")]
		[Description("A collection of buckets.")]
		public S3BucketList Buckets {
			get {
				try {
					// A new wrapper is built around the engine's collection on every read.
					return (new S3BucketList (obj.GetBuckets(), true));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Content disposition to send for an object.</summary>
		[Category("AmazonS3")]
		[Description("Content disposition to send for an object.")]
		[DefaultValue("")]
		public string ContentDisposition {
			get {
				try {
					return obj.GetContentDisposition();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetContentDisposition(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Content type to send for an object.</summary>
		[Category("AmazonS3")]
		[Description("Content type to send for an object.")]
		[DefaultValue("")]
		public string ContentType {
			get {
				try {
					return obj.GetContentType();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetContentType(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The encryption algorithm.</summary>
		[Category("AmazonS3")]
		[Description("The encryption algorithm.")]
		[DefaultValue(Amazons3EncryptionAlgorithms.eaAES)]
		public Amazons3EncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
					return (Amazons3EncryptionAlgorithms) obj.GetEncryptionAlgorithm();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetEncryptionAlgorithm((int) value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The encryption password.</summary>
		[Category("AmazonS3")]
		[Description("The encryption password.")]
		[DefaultValue("")]
		public string EncryptionPassword {
			get {
				try {
					return obj.GetEncryptionPassword();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetEncryptionPassword(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A set of properties related to firewall access.</summary>
		[Category("AmazonS3")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					FirewallSettings _firewall = obj.GetFirewall();
					// A null firewall from the engine maps to a null property, not to an empty
					// wrapper.
					return (_firewall != null) ? new Firewall(_firewall) : null;
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					// Assigning null passes null to the engine instead of unwrapping.
					obj.SetFirewall((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return (this.Firewall != null); }
		/// <summary>Determines what happens when the server issues a redirect.</summary>
		[Category("AmazonS3")]
		[Description("Determines what happens when the server issues a redirect.")]
		[DefaultValue(Amazons3FollowRedirects.frNever)]
		public Amazons3FollowRedirects FollowRedirects {
			get {
				try {
					return (Amazons3FollowRedirects) obj.GetFollowRedirects();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetFollowRedirects((int) value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The current status of the component.</summary>
		[Category("AmazonS3")]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		public bool Idle {
			get {
				try {
					return obj.GetIdle();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The location of the local file.</summary>
		[Category("AmazonS3")]
		[Description("The location of the local file.")]
		[DefaultValue("")]
		public string LocalFile {
			get {
				try {
					return obj.GetLocalFile();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetLocalFile(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
		[Category("AmazonS3")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return obj.GetLocalHost();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A collection of metadata items.</summary>
		[Category("AmazonS3")]
		[Description("A collection of metadata items.")]
		public S3MetadataList Metadata {
			get {
				try {
					// Like Buckets, each read creates a new wrapper over the engine's metadata
					// collection.
					return (new S3MetadataList (obj.GetMetadata(), false));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}

		/// <summary>The data that was downloaded, or that should be uploaded.</summary>
		[Category("AmazonS3")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ObjectDataB {
			get {
				try {
					return obj.GetObjectData();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					// The array is cloned, so changing the caller's array after assignment does
					// not alter the data to upload. Null is passed through as null.
					obj.SetObjectData((value != null) ? ((byte[])value.Clone()) : null);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The data that was downloaded, or that should be uploaded.</summary>
		[Category("AmazonS3")]
		[DefaultValue("")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		public string ObjectData {
			get {
				try {
					// The text form decodes the same bytes as ObjectDataB using the engine's
					// charset. Changing the charset between setting and reading can therefore
					// change the string.
					return TextEncoding.GetString(obj.GetObjectData(), obj.GetCharset());
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetObjectData(TextEncoding.GetBytes(value, obj.GetCharset()));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>
		/// Stores a copy of value[offset .. offset+length). For example, offset 2 and length 3 on a
		/// 10-byte array stores bytes 2, 3 and 4.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try {
				obj.SetObjectData(ByteArrayHelper.CopyRange(value, offset, length));
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>The delimiter string to use when listing objects.</summary>
		[Category("AmazonS3")]
		[Description("The delimiter string to use when listing objects.")]
		[DefaultValue("")]
		public string ObjectDelimiter {
			get {
				try {
					return obj.GetObjectDelimiter();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetObjectDelimiter(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A marker indicating what page of objects to return next.</summary>
		[Category("AmazonS3")]
		[Description("A marker indicating what page of objects to return next.")]
		[DefaultValue("")]
		public string ObjectMarker {
			get {
				try {
					return obj.GetObjectMarker();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetObjectMarker(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A prefix used to restrict the results returned when listing objects.</summary>
		[Category("AmazonS3")]
		[Description("A prefix used to restrict the results returned when listing objects.")]
		[DefaultValue("")]
		public string ObjectPrefix {
			get {
				try {
					return obj.GetObjectPrefix();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetObjectPrefix(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A collection of objects.</summary>
		[Category("AmazonS3")]
		[Description("A collection of objects.")]
		public S3ObjectList Objects {
			get {
				try {
					return (new S3ObjectList (obj.GetObjects(), true));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Other headers as determined by the user (optional).</summary>
		[Category("AmazonS3")]
		[Description("Other headers as determined by the user (optional).")]
		[DefaultValue("")]
		public string OtherHeaders {
			get {
				try {
					return obj.GetOtherHeaders();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetOtherHeaders(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Determines if local files are overwritten.</summary>
		[Category("AmazonS3")]
		[Description("Determines if local files are overwritten.")]
		[DefaultValue(false)]
		public bool Overwrite {
			get {
				try {
					return obj.GetOverwrite();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetOverwrite(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Collection of headers returned from the last request.</summary>
		[Category("AmazonS3")]
		[Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					return (new HeaderList (obj.GetParsedHeaders(), true));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A marker indicating what page of parts to return next.</summary>
		[Category("AmazonS3")]
		[Description("A marker indicating what page of parts to return next.")]
		[DefaultValue("")]
		public string PartMarker {
			get {
				try {
					return obj.GetPartMarker();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetPartMarker(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A collection of multipart upload parts.</summary>
		[Category("AmazonS3")]
		[Description("A collection of multipart upload parts.")]
		public S3PartList Parts {
			get {
				try {
					return (new S3PartList (obj.GetParts(), true));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A set of properties related to proxy access.</summary>
		[Category("AmazonS3")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					ProxyCredential _proxy = obj.GetProxy();
					// A null proxy from the engine is returned as null.
					return (_proxy != null) ? new Proxy(_proxy) : null;
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetProxy((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return (this.Proxy != null); }
		/// <summary>Additional query parameters to be included in the request.</summary>
		[Category("AmazonS3")]
		[Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
			get {
				try {
					return (new QueryParamList (obj.GetQueryParams(), false));
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The range of bytes to request.</summary>
		[Category("AmazonS3")]
		[Description("The range of bytes to request.")]
		[DefaultValue("")]
		public string Range {
			get {
				try {
					return obj.GetRange();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetRange(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The region the component will make requests against.</summary>
		[Category("AmazonS3")]
		[Description("The region the component will make requests against.")]
		[DefaultValue("us-east-1")]
		public string Region {
			get {
				try {
					return obj.GetRegion();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetRegion(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The secret key to use for authentication.</summary>
		[Category("AmazonS3")]
		[Description("The secret key to use for authentication.")]
		[DefaultValue("")]
		public string SecretKey {
			get {
				try {
					return obj.GetSecretKey();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetSecretKey(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		[Category("AmazonS3")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					CertificateData _sslAcceptServerCert = obj.GetSSLAcceptServerCert();
					// A null certificate is returned as null. Setting null clears the accepted
					// certificate.
					return (_sslAcceptServerCert != null) ? new Certificate(_sslAcceptServerCert) : null;
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetSSLAcceptServerCert((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
		/// <summary>The certificate to be used during SSL negotiation.</summary>
		[Category("AmazonS3")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					CertificateData _sslCert = obj.GetSSLCert();
					return (_sslCert != null) ? new Certificate(_sslCert) : null;
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetSSLCert((value != null) ? value.Unwrap() : null);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }
		/// <summary>The server certificate for the last established connection.</summary>
		[Category("AmazonS3")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					CertificateData _sslServerCert = obj.GetSSLServerCert();
					return (_sslServerCert != null) ? new Certificate(_sslServerCert) : null;
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
		/// <summary>The byte offset from which to resume the upload or download.</summary>
		[Category("AmazonS3")]
		[Description("The byte offset from which to resume the upload or download.")]
		[DefaultValue(0L)]
		public long StartByte {
			get {
				try {
					return obj.GetStartByte();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetStartByte(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A timeout for the component.</summary>
		[Category("AmazonS3")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					return obj.GetTimeout();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetTimeout(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Whether to use SSL/TLS when connecting.</summary>
		[Category("AmazonS3")]
		[Description("Whether to use SSL/TLS when connecting.")]
		[DefaultValue(true)]
		public bool UseSSL {
			get {
				try {
					return obj.GetUseSSL();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetUseSSL(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Determines which URL style to use when making requests.</summary>
		[Category("AmazonS3")]
		[Description("Determines which URL style to use when making requests.")]
		[DefaultValue(true)]
		public bool UseVirtualHosting {
			get {
				try {
					return obj.GetUseVirtualHosting();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetUseVirtualHosting(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>The object version to make requests against.</summary>
		[Category("AmazonS3")]
		[Description("The object version to make requests against.")]
		[DefaultValue("")]
		public string VersionId {
			get {
				try {
					return obj.GetVersionId();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetVersionId(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Controls whether versioning is enabled for the currently selected bucket.</summary>
		[Category("AmazonS3")]
		[Description("Controls whether versioning is enabled for the currently selected bucket.")]
		[DefaultValue(false)]
		public bool VersioningEnabled {
			get {
				try {
					return obj.GetVersioningEnabled();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetVersioningEnabled(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>A marker indicating what page of object versions to return next.</summary>
		[Category("AmazonS3")]
		[Description("A marker indicating what page of object versions to return next.")]
		[DefaultValue("")]
		public string VersionMarker {
			get {
				try {
					return obj.GetVersionMarker();
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
			set {
				try {
					obj.SetVersionMarker(value);
				}
				catch (EngineException _ex) {
					throw new ZenleRixAmazons3Exception(_ex);
				}
			} 
		}
		/// <summary>Aborts the specified multipart upload.</summary>
		public void AbortMultipartUpload(string objectName, string uploadId) {
			// The first operational call runs the licence check once. rtk_pass is then set
			// whatever the outcome, so later calls skip the check.
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.AbortMultipartUpload(objectName, uploadId);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Aborts the specified multipart upload.
		/// This is the asynchronous version of AbortMultipartUpload.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task AbortMultipartUploadAsync(string objectName, string uploadId) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			// Only one asynchronous call may run per instance at a time. The name of the pending
			// method doubles as the busy flag, and an empty string means idle. A second async call
			// made before the first finishes throws here, before any work is queued.
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AbortMultipartUploadAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    // Engine errors are captured rather than rethrown. The returned Task completes
			    // normally even when the operation failed, so callers learn of failure only
			    // through the error code and description in the Completed event arguments.
			    EngineException ex = null;
			    try {
			        obj.AbortMultipartUpload(objectName, uploadId);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        // The busy flag is cleared before the Completed event is raised. A Completed
			        // handler can therefore start the next async call without hitting the guard
			        // above.
			        asyncMethodName = "";
			        // The Completed event is raised on the worker thread that ran the operation,
			        // not on the caller's thread. When no error occurred, the arguments are left
			        // at their defaults.
			        if(AbortMultipartUploadCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            AbortMultipartUploadCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Adds a metadata key-value pair to the collection of Metadata.</summary>
		public void AddMetadata(string name, string value) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.AddMetadata(name, value);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Adds a metadata key-value pair to the collection of Metadata.
		/// This is the asynchronous version of AddMetadata.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task AddMetadataAsync(string name, string value) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AddMetadataAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.AddMetadata(name, value);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(AddMetadataCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            AddMetadataCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Adds a request query param to the collection of QueryParams.</summary>
		public void AddQueryParam(string name, string value) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.AddQueryParam(name, value);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Adds a request query param to the collection of QueryParams.
		/// This is the asynchronous version of AddQueryParam.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AddQueryParamAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.AddQueryParam(name, value);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(AddQueryParamCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            AddQueryParamCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Determines whether the selected bucket exists.</summary>
		public bool BucketExists() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				return obj.BucketExists();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Determines whether the selected bucket exists.
		/// This is the asynchronous version of BucketExists.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task<bool> BucketExistsAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "BucketExistsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    // If the engine call fails, the task still returns this default of false. That
			    // result cannot be told apart from "bucket does not exist" without the Completed
			    // event.
			    bool __ret = false;
			    try {
			        __ret = obj.BucketExists();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(BucketExistsCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            BucketExistsCompleted(this, args);
			        }
			    }
			    // The result is returned after the Completed event has run, so the task finishes
			    // only once handlers return.
			    return __ret;
			});
		}
		/// <summary>Completes the specified multipart upload.</summary>
		public void CompleteMultipartUpload(string objectName, string uploadId) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.CompleteMultipartUpload(objectName, uploadId);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Completes the specified multipart upload.
		/// This is the asynchronous version of CompleteMultipartUpload.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task CompleteMultipartUploadAsync(string objectName, string uploadId) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "CompleteMultipartUploadAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.CompleteMultipartUpload(objectName, uploadId);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(CompleteMultipartUploadCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            CompleteMultipartUploadCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>This method is provided for configuration purposes.</summary>
		public string Config(string configurationString) {
			// These configuration keys are answered before the licence check and without involving
			// the engine. Every other key is passed to the engine after the check.
			if (configurationString == "NodeID")
			{
			    return NodeInfo.GetNodeId();
			}
			if (configurationString == "BuildInfo")
			{
				return "20.0.8223";
			}
			if (configurationString == "MajorVersion")
			{
				return "20";
			}
			// LicenseInfo is reported using the current rtk, which may still be null if neither a
			// key nor RuntimeLicense has been set.
			if(configurationString == "LicenseInfo")
				return LicenseManager.GetLicenseInfo(16, typeof(Amazons3), rtk, "");
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				return obj.Config(configurationString);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Copies the source object to the destination bucket and object.</summary>
		public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.CopyObject(srcObjectName, destBucket, destObjectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Copies the source object to the destination bucket and object.
		/// This is the asynchronous version of CopyObject.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task CopyObjectAsync(string srcObjectName, string destBucket, string destObjectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "CopyObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.CopyObject(srcObjectName, destBucket, destObjectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(CopyObjectCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            CopyObjectCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Copies a part of an object to the destination multipart upload.</summary>
		public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Copies a part of an object to the destination multipart upload.
		/// This is the asynchronous version of CopyPart.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task CopyPartAsync(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "CopyPartAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(CopyPartCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            CopyPartCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Creates the selected bucket.</summary>
		public void CreateBucket() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.CreateBucket();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Creates the selected bucket.
		/// This is the asynchronous version of CreateBucket.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task CreateBucketAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "CreateBucketAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.CreateBucket();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(CreateBucketCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            CreateBucketCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Creates an object in the currently selected bucket.</summary>
		public void CreateObject(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.CreateObject(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Creates an object in the currently selected bucket.
		/// This is the asynchronous version of CreateObject.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task CreateObjectAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "CreateObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.CreateObject(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(CreateObjectCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            CreateObjectCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Deletes the selected bucket.</summary>
		public void DeleteBucket() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.DeleteBucket();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Deletes the selected bucket.
		/// This is the asynchronous version of DeleteBucket.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task DeleteBucketAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DeleteBucketAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.DeleteBucket();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(DeleteBucketCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            DeleteBucketCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Deletes the specified object in the currently selected bucket.</summary>
		public void DeleteObject(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.DeleteObject(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Deletes the specified object in the currently selected bucket.
		/// This is the asynchronous version of DeleteObject.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task DeleteObjectAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DeleteObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.DeleteObject(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(DeleteObjectCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            DeleteObjectCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Processes events from the internal message queue.</summary>
		public void DoEvents() {
			// DoEvents runs synchronously only and passes queued engine events through to the Fire
			// methods.
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.DoEvents();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Retrieves the location (region) constraint of the selected bucket.</summary>
		public string GetBucketLocation() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				return obj.GetBucketLocation();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the location (region) constraint of the selected bucket.
		/// This is the asynchronous version of GetBucketLocation.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task<string> GetBucketLocationAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetBucketLocationAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    // On failure the task's result stays null.
			    string __ret = null;
			    try {
			        __ret = obj.GetBucketLocation();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(GetBucketLocationCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            GetBucketLocationCompleted(this, args);
			        }
			    }
			    return __ret;
			});
		}
		/// <summary>Retrieves a link to the specified object.</summary>
		public string GetLink(string objectName, int expires) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				return obj.GetLink(objectName, expires);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves a link to the specified object.
		/// This is the asynchronous version of GetLink.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task<string> GetLinkAsync(string objectName, int expires) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetLinkAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    string __ret = null;
			    try {
			        __ret = obj.GetLink(objectName, expires);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(GetLinkCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            GetLinkCompleted(this, args);
			        }
			    }
			    return __ret;
			});
		}
		/// <summary>Retrieves the specified object from the currently selected bucket.</summary>
		public void GetObject(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.GetObject(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the specified object from the currently selected bucket.
		/// This is the asynchronous version of GetObject.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task GetObjectAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.GetObject(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(GetObjectCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            GetObjectCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Retrieves information and metadata about the selected object.</summary>
		public void GetObjectInfo(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.GetObjectInfo(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves information and metadata about the selected object.
		/// This is the asynchronous version of GetObjectInfo.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task GetObjectInfoAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetObjectInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.GetObjectInfo(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(GetObjectInfoCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            GetObjectInfoCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Retrieves a BitTorrent file for the specified object.</summary>
		public void GetTorrent(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.GetTorrent(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves a BitTorrent file for the specified object.
		/// This is the asynchronous version of GetTorrent.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task GetTorrentAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "GetTorrentAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.GetTorrent(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(GetTorrentCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            GetTorrentCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Interrupt the current action.</summary>
		public void Interrupt() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				// Interrupt has no async variant. It is meant to be called while another
				// operation, possibly an async one, is in progress.
				obj.Interrupt();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Retrieves the list of buckets.</summary>
		public void ListBuckets() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.ListBuckets();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the list of buckets.
		/// This is the asynchronous version of ListBuckets.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task ListBucketsAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListBucketsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.ListBuckets();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(ListBucketsCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            ListBucketsCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Retrieves the information of the multipart uploads in progress in the currently selected bucket.</summary>
		public void ListMultipartUploads() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.ListMultipartUploads();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the information of the multipart uploads in progress in the currently selected bucket.
		/// This is the asynchronous version of ListMultipartUploads.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task ListMultipartUploadsAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListMultipartUploadsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.ListMultipartUploads();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(ListMultipartUploadsCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            ListMultipartUploadsCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Retrieves the list of objects in the currently selected bucket.</summary>
		public void ListObjects() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.ListObjects();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the list of objects in the currently selected bucket.
		/// This is the asynchronous version of ListObjects.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task ListObjectsAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListObjectsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.ListObjects();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(ListObjectsCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            ListObjectsCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Retrieves the list of parts uploaded in the specified multipart upload.</summary>
		public void ListParts(string objectName, string uploadId) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.ListParts(objectName, uploadId);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the list of parts uploaded in the specified multipart upload.
		/// This is the asynchronous version of ListParts.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task ListPartsAsync(string objectName, string uploadId) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListPartsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.ListParts(objectName, uploadId);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(ListPartsCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            ListPartsCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Retrieves the object versions of the currently selected bucket.</summary>
		public void ListVersions() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.ListVersions();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Retrieves the object versions of the currently selected bucket.
		/// This is the asynchronous version of ListVersions.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task ListVersionsAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListVersionsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.ListVersions();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(ListVersionsCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            ListVersionsCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Reset the component.</summary>
		public void Reset() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				// Reset goes straight to the engine and does not clear the async busy flag, so a
				// pending async call still blocks new ones.
				obj.Reset();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Reset headers to their default values.</summary>
		public void ResetHeaders() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.ResetHeaders();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Sends the specified HTTP method and request body to the configured endpoint.</summary>
		public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.SendCustomRequest(httpMethod, objectName, requestBody);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Sends the specified HTTP method and request body to the configured endpoint.
		/// This is the asynchronous version of SendCustomRequest.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string objectName, string requestBody) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SendCustomRequestAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.SendCustomRequest(httpMethod, objectName, requestBody);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(SendCustomRequestCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            SendCustomRequestCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Stream in which to deliver the downloaded document.</summary>
		public void SetDownloadStream(System.IO.Stream downloadStream) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				// The caller's stream is wrapped and handed to the engine. The caller keeps the
				// stream and must keep it open while the transfer runs.
				obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Stream from which to read the document to upload.</summary>
		public void SetUploadStream(System.IO.Stream uploadStream) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>Starts a new multipart upload.</summary>
		public string StartMultipartUpload(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				return obj.StartMultipartUpload(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Starts a new multipart upload.
		/// This is the asynchronous version of StartMultipartUpload.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task<string> StartMultipartUploadAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "StartMultipartUploadAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    string __ret = null;
			    try {
			        __ret = obj.StartMultipartUpload(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(StartMultipartUploadCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            StartMultipartUploadCompleted(this, args);
			        }
			    }
			    return __ret;
			});
		}
		/// <summary>Sets the ACL for the selected bucket using one of the canned access policies.</summary>
		public void UpdateBucketACL() {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.UpdateBucketACL();
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Sets the ACL for the selected bucket using one of the canned access policies.
		/// This is the asynchronous version of UpdateBucketACL.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task UpdateBucketACLAsync() {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "UpdateBucketACLAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.UpdateBucketACL();
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(UpdateBucketACLCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            UpdateBucketACLCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Sets the ACL for the selected object using one of the canned access policies.</summary>
		public void UpdateObjectACL(string objectName) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.UpdateObjectACL(objectName);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Sets the ACL for the selected object using one of the canned access policies.
		/// This is the asynchronous version of UpdateObjectACL.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task UpdateObjectACLAsync(string objectName) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "UpdateObjectACLAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.UpdateObjectACL(objectName);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(UpdateObjectACLCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            UpdateObjectACLCompleted(this, args);
			        }
			    }
			});
		}
		/// <summary>Uploads an individual part to the specified multipart upload.</summary>
		public void UploadPart(string objectName, int partNumber, string uploadId) {
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;				
			}
			try {
				obj.UploadPart(objectName, partNumber, uploadId);
			}
			catch (EngineException _ex) {
				throw new ZenleRixAmazons3Exception(_ex);
			}
		}
		/// <summary>
		/// Uploads an individual part to the specified multipart upload.
		/// This is the asynchronous version of UploadPart.
		/// Unlike the synchronous version this method will return immediately and not block,
		/// and must be run via Task or some other async design pattern.
		/// </summary>
		public System.Threading.Tasks.Task UploadPartAsync(string objectName, int partNumber, string uploadId) {
			if (!rtk_pass) {
			    DoLicenseCheck();
			    rtk_pass = true;
			}
			if(asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "UploadPartAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			    EngineException ex = null;
			    try {
			        obj.UploadPart(objectName, partNumber, uploadId);
			    }
			    catch (EngineException _ex) { ex = _ex; }
			    finally {
			        asyncMethodName = "";
			        if(UploadPartCompleted != null) {
			            Amazons3AsyncCompletedEventArgs args = new Amazons3AsyncCompletedEventArgs();
			            if(ex != null) {
			                args._ErrorCode = ex.GetCode();
			                args._Description = ex.GetDescription();
			            }
			            UploadPartCompleted(this, args);
			        }
			    }
			});
		}

		/// <summary>
		/// Every async Completed event shares one argument type, which carries only an error code
		/// and description. Results come from the returned Task.
		/// </summary>
		public delegate void OnAbortMultipartUploadCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnAddMetadataCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnAddQueryParamCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnBucketExistsCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnCompleteMultipartUploadCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnCopyObjectCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnCopyPartCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnCreateBucketCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnCreateObjectCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnDeleteBucketCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnDeleteObjectCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnGetBucketLocationCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnGetLinkCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnGetObjectCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnGetObjectInfoCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnGetTorrentCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnListBucketsCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnListMultipartUploadsCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnListObjectsCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnListPartsCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnListVersionsCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnSendCustomRequestCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnStartMultipartUploadCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnUpdateBucketACLCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnUpdateObjectACLCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);
		public delegate void OnUploadPartCompletedHandler(object sender, Amazons3AsyncCompletedEventArgs e);

		/// <summary>
		/// Each engine event has its own argument type. The Fire methods fill these in before
		/// invoking the handlers.
		/// </summary>
		public delegate void OnBucketListHandler(object sender, Amazons3BucketListEventArgs e);
		public delegate void OnEndTransferHandler(object sender, Amazons3EndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, Amazons3ErrorEventArgs e);
		public delegate void OnFragmentCompleteHandler(object sender, Amazons3FragmentCompleteEventArgs e);
		public delegate void OnHeaderHandler(object sender, Amazons3HeaderEventArgs e);
		public delegate void OnLogHandler(object sender, Amazons3LogEventArgs e);
		public delegate void OnMetadataListHandler(object sender, Amazons3MetadataListEventArgs e);
		public delegate void OnObjectListHandler(object sender, Amazons3ObjectListEventArgs e);
		public delegate void OnPartListHandler(object sender, Amazons3PartListEventArgs e);
		public delegate void OnPrefixListHandler(object sender, Amazons3PrefixListEventArgs e);
		public delegate void OnProgressHandler(object sender, Amazons3ProgressEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, Amazons3SSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, Amazons3SSLStatusEventArgs e);
		public delegate void OnStartTransferHandler(object sender, Amazons3StartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, Amazons3TransferEventArgs e);
	}
}
