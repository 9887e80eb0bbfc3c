/*
 * Wraps a TransferConfigNode held in obj as a designer-friendly component for an object-storage
 * service. Nearly every property and method forwards to obj and rethrows any EngineException as
 * ZenleRixDigitaloceanException. Calls from the engine come back through the public Fire methods,
 * which fill an event-args object, raise the matching event and send handler exceptions to OnError
 * and obj.ReportError. Methods and most Async variants first pass a lazy license gate driven by
 * rtk and rtk_pass. Each Async variant runs the same engine call on a thread-pool task, allows one
 * pending call at a time through asyncMethodName, and reports failure through its Completed event
 * rather than by faulting the task.
 */
using System;
using System.Text;
using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
	/// <include file='..\doc\cs\Digitalocean_s.xml' path='docs/class[1]/summary/*'/>
	public class Digitalocean : System.ComponentModel.Component , IRuntimeComponent , IAsyncOperations , ISyncRootProvider , IComponentConfig  {
		/// <summary>
		/// The one engine instance behind this component. Every property getter and setter reads or
		/// writes its state, so a setting stays in force across later calls until it is changed or
		/// Reset runs. It is created in the key constructor and released by MyDispose.
		/// </summary>
		private TransferConfigNode obj;
		/// <summary>
		/// Lock object created in the constructor and handed to TransferConfigNode together with
		/// this component; no other member here reads it.
		/// </summary>
		private Object syncObj;
		/// <summary>
		/// Runtime key. Null or empty means none is held. It is set by the key constructor, by the
		/// RuntimeLicense setter, or cached by the RuntimeLicense getter, and it is passed to
		/// CheckLicense and GetLicenseInfo.
		/// </summary>
		private String rtk;
		/// <summary>
		/// False until a license check has returned. Each gated method tests it before doing work,
		/// so the check runs at most once per instance once it has completed.
		/// </summary>
		private bool rtk_pass;
		/// <summary>
		/// Stored by the context constructor and not read by any shown member.
		/// </summary>
		private Object uiContext;
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

			/// <summary>Creates a new Digitalocean object.</summary>
			public Digitalocean() : this("") {}
			/// <summary>
			/// this("") runs first and builds obj with all defaults, so the context is stored only
			/// after the engine already exists.
			/// </summary>
			public Digitalocean(Object context) : this("") {
				this.uiContext = context;
			}

		/// <summary>
		/// Name of the Async method whose task is still running, or empty when none is pending. It
		/// is set before Task.Run and cleared in that task's finally block. Synchronous methods do
		/// not read it, so they can run while an Async task is in progress.
		/// </summary>
		private String asyncMethodName = "";
		/// <summary>Creates a new Digitalocean object with the specified runtime license key.</summary>
		public Digitalocean(String rtKey) {
			// Applies the starting values in order. An EngineException from TransferConfigNode or
			// any setter is swallowed, so construction still succeeds, but every default after the
			// failing step is skipped.
			try {
				this.syncObj = new Object();
				// The engine receives this component and the shared lock object when it is
				// created; every default below is applied to it.
				this.obj = new TransferConfigNode(this, syncObj );
				obj.SetAccessKey("");
				obj.SetAccessPolicy((int) 0);
				obj.SetBucket("");
				obj.SetEncryptionAlgorithm((int) 0);
				obj.SetFollowRedirects((int) 0);
				obj.SetLocalFile("");
				obj.SetOverwrite(false);
				// "nyc3" and the timeout of 60 below match the DefaultValue attributes on Region
				// and Timeout. The designer compares a value with that attribute to decide whether
				// to serialize it, so change both places together.
				obj.SetRegion("nyc3");
				obj.SetSecretKey("");
				obj.SetTimeout((int) 60);
			}
			catch(EngineException _e) {
			}

			// A null or empty key skips the check, leaving it to the first gated call. A non-empty
			// key is stored and checked now, so a LicenseException is handled inside the
			// constructor. Any other exception from the check escapes the constructor.
			if (rtKey != null && rtKey.Length > 0) {
				this.rtk = rtKey;
				this.DoLicenseCheck();
				this.rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine instance; called only from Dispose(bool).
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary> 
		/// This method cleans up the object when it is released
		/// </summary>
		protected override void Dispose(bool disposing) {
			// The finally block makes base.Dispose run even if obj.Dispose throws.
			// Component.Dispose is what removes the component from its container and raises
			// Disposed, so those steps are not lost when the engine fails to close.
			try {
				MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Checks for and locks the license. This method only needs to be called once. License checking will happen automatically.
		/// </summary>
		private void DoLicenseCheck() {
			// The constant 21 is also passed to GetRuntimeKey and GetLicenseInfo; the three calls
			// must stay in step. A null rtk is passed through as is.
			try {
				LicenseManager.CheckLicense (21, typeof(Digitalocean), rtk );
			}
			catch(LicenseException c) {
				// Reached only on LicenseException. The message and a fixed title go to
				// ShowTrialDialog, then rtk_pass is set, so a failed check does not stop the
				// calling method. Any other exception type leaves this method with rtk_pass
				// unchanged, so the caller's gate will try again on the next call.
				String distPlatform = "ZenleRix 2020 (Digitalocean)";
				String trialMsg = c.Message;
				ShowTrialDialog(trialMsg,distPlatform);
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Empty body: calling it has no visible effect and both arguments are discarded.
		/// </summary>
		private void ShowTrialDialog(String error, String title) {
		}

		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				// A stored non-empty key wins. LicenseManager is asked only when nothing has been
				// stored yet.
				if (this.rtk != null && this.rtk.Length > 0)
					return this.rtk;
        // Derives a key from the installed license. Any exception is swallowed, so this getter
        // never throws. The result is written into rtk, so later reads and later license checks
        // use it. _si is passed by reference and its returned value is ignored.
        try {
          int _si=0;
          rtk = LicenseManager.GetRuntimeKey(21,typeof(Digitalocean), ref _si );
        } catch (Exception) {
        }
				// GetRuntimeKey may leave rtk null; in that case the caller gets an empty string
				// rather than null.
				if (this.rtk != null)
					return this.rtk;
				return "";
			}
			set {
				// A null or empty value changes nothing. For example, setting "ABC" stores "ABC",
				// and then setting "" still leaves "ABC".
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				// "-" first passes the non-empty test above and is stored, and this branch then
				// replaces it with null. Because rtk is then empty, the next get derives a key
				// from LicenseManager again.
				if (value == "-") {
				  rtk = null;
				}
			}
		}

		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[System.ComponentModel.DefaultValue("ZenleRix 2020 - www.nsoftware.example")]
		[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Returns a fixed string. The setter discards any value, so assignments from a
			// designer or from code have no effect.
			get { return "ZenleRix 2020 [Build 8223]"; }
			set {}
		}
		/// <summary>
		/// Each event below follows the same shape: a delegate type, the event, and a public Fire
		/// method that the engine can invoke.
		/// </summary>
		public delegate void OnBucketListHandler(object sender, DigitaloceanBucketListEventArgs e);
		/// <summary>Fires once for each bucket returned when listing buckets.</summary>
		[System.ComponentModel.Description("Fires once for each bucket returned when listing buckets.")]
		public event OnBucketListHandler OnBucketList;
		/// <summary>
		/// Hidden from IntelliSense but public so it can be called from outside this class. When
		/// nobody is subscribed, nothing is allocated and the arguments are dropped. The charset is
		/// copied into the args so they can convert between text and bytes the same way obj does.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
			if (OnBucketList != null) {
				DigitaloceanBucketListEventArgs e = new DigitaloceanBucketListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._BucketName = bucketName;
				e._CreationDate = creationDate;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				// A handler exception is not allowed to leave the method. It is wrapped as an
				// EngineException with code -1 and the handler's message, raised to OnError
				// subscribers through ReportEventError, and then passed to obj.ReportError.
				try
				{
					OnBucketList(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnEndTransferHandler(object sender, DigitaloceanEndTransferEventArgs e);
		/// <summary>Fired when a document finishes transferring.</summary>
		[System.ComponentModel.Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			// The direction value is handed on as the raw int received, with no check or mapping
			// here.
			if (OnEndTransfer != null) {
				DigitaloceanEndTransferEventArgs e = new DigitaloceanEndTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try
				{
					OnEndTransfer(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnErrorHandler(object sender, DigitaloceanErrorEventArgs e);
		/// <summary>Information about errors during data delivery.</summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Raised for errors the engine reports. ReportEventError builds the same args type for
			// failures inside other handlers.
			if (OnError != null) {
				DigitaloceanErrorEventArgs e = new DigitaloceanErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try
				{
					OnError(this, e);
				}
				catch (System.Exception ex)
				{
					// ReportEventError is not called here because it would raise OnError again
					// from inside a failed OnError handler. Only obj.ReportError receives the
					// wrapped exception.
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.ReportError(ctlEx); ;
				}
			}
		}
		public delegate void OnFragmentCompleteHandler(object sender, DigitaloceanFragmentCompleteEventArgs e);
		/// <summary>Fires after each part in an automatic multipart upload is complete.</summary>
		[System.ComponentModel.Description("Fires after each part in an automatic multipart upload is complete.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (OnFragmentComplete != null) {
				DigitaloceanFragmentCompleteEventArgs e = new DigitaloceanFragmentCompleteEventArgs();
				e.Charset = this.obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				e._Interrupt = (bool)interrupt[0];
				try
				{
					OnFragmentComplete(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
				// The write-back sits after the catch, so a change a handler made before throwing
				// is still returned to the caller.
				interrupt[0] = e._Interrupt;
			}
		}
		public delegate void OnHeaderHandler(object sender, DigitaloceanHeaderEventArgs e);
		/// <summary>Fired every time a header line comes in.</summary>
		[System.ComponentModel.Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				DigitaloceanHeaderEventArgs e = new DigitaloceanHeaderEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try
				{
					OnHeader(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnLogHandler(object sender, DigitaloceanLogEventArgs e);
		/// <summary>Fires once for each log message.</summary>
		[System.ComponentModel.Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				DigitaloceanLogEventArgs e = new DigitaloceanLogEventArgs();
				e.Charset = this.obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try
				{
					OnLog(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnMetadataListHandler(object sender, DigitaloceanMetadataListEventArgs e);
		/// <summary>Fires once for each metadata item returned when object information and metadata is retrieved.</summary>
		[System.ComponentModel.Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
		public event OnMetadataListHandler OnMetadataList;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireMetadataList(string name, string value) {
			if (OnMetadataList != null) {
				DigitaloceanMetadataListEventArgs e = new DigitaloceanMetadataListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Name = name;
				e._Value = value;
				try
				{
					OnMetadataList(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnObjectListHandler(object sender, DigitaloceanObjectListEventArgs e);
		/// <summary>Fires once for each object, object version, or multipart upload returned when listing such items.</summary>
		[System.ComponentModel.Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
		public event OnObjectListHandler OnObjectList;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireObjectList(string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
			if (OnObjectList != null) {
				DigitaloceanObjectListEventArgs e = new DigitaloceanObjectListEventArgs();
				e.Charset = this.obj.GetCharset();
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
				try
				{
					OnObjectList(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnPartListHandler(object sender, DigitaloceanPartListEventArgs e);
		/// <summary>Fires once for every part returned when listing a multipart upload's parts.</summary>
		[System.ComponentModel.Description("Fires once for every part returned when listing a multipart upload's parts.")]
		public event OnPartListHandler OnPartList;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
			if (OnPartList != null) {
				DigitaloceanPartListEventArgs e = new DigitaloceanPartListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._PartNumber = partNumber;
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try
				{
					OnPartList(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnPrefixListHandler(object sender, DigitaloceanPrefixListEventArgs e);
		/// <summary>Fires once for each common prefix returned when listing objects.</summary>
		[System.ComponentModel.Description("Fires once for each common prefix returned when listing objects.")]
		public event OnPrefixListHandler OnPrefixList;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FirePrefixList(string prefix) {
			if (OnPrefixList != null) {
				DigitaloceanPrefixListEventArgs e = new DigitaloceanPrefixListEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Prefix = prefix;
				try
				{
					OnPrefixList(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnProgressHandler(object sender, DigitaloceanProgressEventArgs e);
		/// <summary>Fires during an upload or download to indicate transfer progress.</summary>
		[System.ComponentModel.Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (OnProgress != null) {
				DigitaloceanProgressEventArgs e = new DigitaloceanProgressEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try
				{
					OnProgress(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnSSLServerAuthenticationHandler(object sender, DigitaloceanSSLServerAuthenticationEventArgs e);
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				DigitaloceanSSLServerAuthenticationEventArgs e = new DigitaloceanSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = (bool)accept[0];
				try
				{
					OnSSLServerAuthentication(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
				// The handler's decision is copied back even when the handler threw, since this
				// line runs after the catch.
				accept[0] = e._Accept;
			}
		}
		public delegate void OnSSLStatusHandler(object sender, DigitaloceanSSLStatusEventArgs e);
		/// <summary>Shows the progress of the secure connection.</summary>
		[System.ComponentModel.Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				DigitaloceanSSLStatusEventArgs e = new DigitaloceanSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Message = message;
				try
				{
					OnSSLStatus(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnStartTransferHandler(object sender, DigitaloceanStartTransferEventArgs e);
		/// <summary>Fired when a document starts transferring (after the headers).</summary>
		[System.ComponentModel.Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				DigitaloceanStartTransferEventArgs e = new DigitaloceanStartTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try
				{
					OnStartTransfer(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		public delegate void OnTransferHandler(object sender, DigitaloceanTransferEventArgs e);
		/// <summary>Fired while a document transfers (delivers document).</summary>
		[System.ComponentModel.Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				DigitaloceanTransferEventArgs e = new DigitaloceanTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try
				{
					OnTransfer(this, e);
				}
				catch (System.Exception ex)
				{
					EngineException ctlEx = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(ctlEx);
					obj.ReportError(ctlEx);
				}
			}
		}
		
		/// <summary>
		/// Raises OnError directly and without a try block, so an exception thrown by an OnError
		/// handler here leaves the calling Fire method's catch block and its obj.ReportError call
		/// does not run. Unlike the Fire methods, it does not set the Charset on the args.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				DigitaloceanErrorEventArgs e = new DigitaloceanErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}
		
		/// <summary>
		/// Every Completed event uses DigitaloceanAsyncCompletedEventArgs and is raised from the
		/// thread-pool task, not from the caller's thread. Error code and description are filled
		/// only when an EngineException occurred.
		/// </summary>
		public delegate void OnAbortMultipartUploadCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnAbortMultipartUploadCompletedHandler AbortMultipartUploadCompleted;
		public delegate void OnAddMetadataCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnAddMetadataCompletedHandler AddMetadataCompleted;
		public delegate void OnAddQueryParamCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
		public delegate void OnBucketExistsCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnBucketExistsCompletedHandler BucketExistsCompleted;
		public delegate void OnCompleteMultipartUploadCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnCompleteMultipartUploadCompletedHandler CompleteMultipartUploadCompleted;
		public delegate void OnCopyObjectCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnCopyObjectCompletedHandler CopyObjectCompleted;
		public delegate void OnCopyPartCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnCopyPartCompletedHandler CopyPartCompleted;
		public delegate void OnCreateBucketCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnCreateBucketCompletedHandler CreateBucketCompleted;
		public delegate void OnCreateObjectCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnCreateObjectCompletedHandler CreateObjectCompleted;
		public delegate void OnDeleteBucketCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnDeleteBucketCompletedHandler DeleteBucketCompleted;
		public delegate void OnDeleteObjectCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnDeleteObjectCompletedHandler DeleteObjectCompleted;
		public delegate void OnGetBucketLocationCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnGetBucketLocationCompletedHandler GetBucketLocationCompleted;
		public delegate void OnGetLinkCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnGetLinkCompletedHandler GetLinkCompleted;
		public delegate void OnGetObjectCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnGetObjectCompletedHandler GetObjectCompleted;
		public delegate void OnGetObjectInfoCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnGetObjectInfoCompletedHandler GetObjectInfoCompleted;
		public delegate void OnListBucketsCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnListBucketsCompletedHandler ListBucketsCompleted;
		public delegate void OnListMultipartUploadsCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnListMultipartUploadsCompletedHandler ListMultipartUploadsCompleted;
		public delegate void OnListObjectsCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnListObjectsCompletedHandler ListObjectsCompleted;
		public delegate void OnListPartsCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnListPartsCompletedHandler ListPartsCompleted;
		public delegate void OnListVersionsCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnListVersionsCompletedHandler ListVersionsCompleted;
		public delegate void OnSendCustomRequestCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
		public delegate void OnStartMultipartUploadCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnStartMultipartUploadCompletedHandler StartMultipartUploadCompleted;
		public delegate void OnUpdateBucketACLCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnUpdateBucketACLCompletedHandler UpdateBucketACLCompleted;
		public delegate void OnUpdateObjectACLCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnUpdateObjectACLCompletedHandler UpdateObjectACLCompleted;
		public delegate void OnUploadPartCompletedHandler(object sender, DigitaloceanAsyncCompletedEventArgs e);
		public event OnUploadPartCompletedHandler UploadPartCompleted;

		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Both accessors delegate to obj; this class keeps no copy of the sync root.
			get {
				return obj.GetSyncRoot();
			}
			set {
				obj.SetSyncRoot(value);
			}
		}


		/// <summary>The access key to use for authentication.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The access key to use for authentication.")]
		[System.ComponentModel.DefaultValue("")]
		public String AccessKey {
			// Each property below follows this wrapper pattern: call obj, and turn an
			// EngineException into ZenleRixDigitaloceanException with the original as its
			// argument. Other exception types pass through unchanged.
			get {
				try {
					return obj.GetAccessKey();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetAccessKey(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The canned access policy to apply to a bucket or object.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The canned access policy to apply to a bucket or object.")]
		[System.ComponentModel.DefaultValue(DigitaloceanAccessPolicies.ptPrivate)]
		public DigitaloceanAccessPolicies AccessPolicy {
			// The engine stores the policy as an int. The enum is cast both ways without a range
			// check, so an int with no named member still comes back as an enum value.
			get {
				try {
					return (DigitaloceanAccessPolicies) obj.GetAccessPolicy();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetAccessPolicy((int) value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Selects a bucket.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Selects a bucket.")]
		[System.ComponentModel.DefaultValue("")]
		public String Bucket {
			get {
				try {
					return obj.GetBucket();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetBucket(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A collection of buckets.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A collection of buckets.")]
		public S3BucketList Buckets {
			// Builds a new S3BucketList around the engine's list on every read, passing true as
			// the second argument.
			get {
				try {
					return new S3BucketList(this.obj.GetBuckets(), true);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Content disposition to send for an object.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Content disposition to send for an object.")]
		[System.ComponentModel.DefaultValue("")]
		public String ContentDisposition {
			// Plain pass-through; the string is not checked or reformatted here.
			get {
				try {
					return obj.GetContentDisposition();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetContentDisposition(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Content type to send for an object.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Content type to send for an object.")]
		[System.ComponentModel.DefaultValue("")]
		public String ContentType {
			// Plain pass-through; no default type is filled in here when the value is empty.
			get {
				try {
					return obj.GetContentType();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetContentType(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The encryption algorithm.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The encryption algorithm.")]
		[System.ComponentModel.DefaultValue(DigitaloceanEncryptionAlgorithms.eaAES)]
		public DigitaloceanEncryptionAlgorithms EncryptionAlgorithm {
			// Cast to and from int like AccessPolicy, with the same lack of a range check.
			get {
				try {
					return (DigitaloceanEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetEncryptionAlgorithm((int) value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The encryption password.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The encryption password.")]
		[System.ComponentModel.DefaultValue("")]
		public String EncryptionPassword {
			// The password is passed to obj and read back from obj, not cached in this class.
			get {
				try {
					return obj.GetEncryptionPassword();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetEncryptionPassword(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A set of properties related to firewall access.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			// Each read wraps the engine's FirewallSettings in a new Firewall, so two reads give
			// different wrapper objects. A null from obj is returned as null.
			get {
				try {
					FirewallSettings ret = this.obj.GetFirewall();
					return ret == null ? null : new Firewall(ret);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					// Unwrap hands the inner settings object to obj; null clears the setting.
					obj.SetFirewall(value == null ? null : value.Unwrap());
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}
		/// <summary>
		/// Found by the designer through the ShouldSerialize naming convention. It calls the
		/// getter, which builds a wrapper just to test for null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/// <summary>Determines what happens when the server issues a redirect.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Determines what happens when the server issues a redirect.")]
		[System.ComponentModel.DefaultValue(DigitaloceanFollowRedirects.frNever)]
		public DigitaloceanFollowRedirects FollowRedirects {
			// Stored as an int in the engine; cast the same way as AccessPolicy.
			get {
				try {
					return (DigitaloceanFollowRedirects) obj.GetFollowRedirects();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetFollowRedirects((int) value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The current status of the component.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The current status of the component.")]
		[System.ComponentModel.DefaultValue(true)]
		public bool Idle {
			// Read-only. It reports the engine's state and not asyncMethodName, so the two can
			// disagree while an Async task is starting or finishing.
			get {
				try {
					return obj.IsIdle();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The location of the local file.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The location of the local file.")]
		[System.ComponentModel.DefaultValue("")]
		public String LocalFile {
			// The path is stored as given; nothing here checks whether the file exists.
			get {
				try {
					return obj.GetLocalFile();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetLocalFile(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[System.ComponentModel.DefaultValue("")]
		public String LocalHost {
			// Pass-through, with no parsing or lookup of the host name here.
			get {
				try {
					return obj.GetLocalHost();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A collection of metadata items.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A collection of metadata items.")]
		public S3MetadataList Metadata {
			// Passes false as the second argument, where Buckets, Objects, Parts and ParsedHeaders
			// pass true; QueryParams also passes false.
			get {
				try {
					return new S3MetadataList(this.obj.GetMetadata(), false);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The data that was downloaded, or that should be uploaded.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ObjectDataB {
			// Returns whatever array obj returns; this getter does not clone it.
			get {
				try {
					return obj.GetObjectData();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					// The setter clones the array, so later changes to the caller's array do not
					// reach the engine. Null is passed through as null.
					obj.SetObjectData(value == null ? null : (byte[]) value.Clone() );
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The data that was downloaded, or that should be uploaded.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
		[System.ComponentModel.DefaultValue("")]
		public String ObjectData {
			// Decodes with the charset obj reports at read time. Changing the charset between
			// setting and reading the data changes the text that comes back.
			get {
				try {
					return TextEncoding.GetString( obj.GetObjectData() , obj.GetCharset() );
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					// Encodes with the current charset before storing, so the text form and
					// ObjectDataB share one buffer inside obj.
					obj.SetObjectData( TextEncoding.GetBytes( value , obj.GetCharset() ) );
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}
		/// <summary>
		/// Stores only the slice chosen by offset and length, as cut by ByteArrayHelper.CopyRange,
		/// instead of the whole array.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try {
				obj.SetObjectData( ByteArrayHelper.CopyRange( value , offset , length ) );
			}
			catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>The delimiter string to use when listing objects.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The delimiter string to use when listing objects.")]
		[System.ComponentModel.DefaultValue("")]
		public String ObjectDelimiter {
			// Pass-through string; an empty value is stored like any other.
			get {
				try {
					return obj.GetObjectDelimiter();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetObjectDelimiter(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A marker indicating what page of objects to return next.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A marker indicating what page of objects to return next.")]
		[System.ComponentModel.DefaultValue("")]
		public String ObjectMarker {
			// Pass-through; this class does not advance the marker between pages.
			get {
				try {
					return obj.GetObjectMarker();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetObjectMarker(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A prefix used to restrict the results returned when listing objects.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A prefix used to restrict the results returned when listing objects.")]
		[System.ComponentModel.DefaultValue("")]
		public String ObjectPrefix {
			// Pass-through string used when objects are listed.
			get {
				try {
					return obj.GetObjectPrefix();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetObjectPrefix(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A collection of objects.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A collection of objects.")]
		public S3ObjectList Objects {
			get {
				try {
					// A new S3ObjectList wrapper is built on each read, with the flag set to true.
					return new S3ObjectList(this.obj.GetObjects(), true);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Other headers as determined by the user (optional).</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Other headers as determined by the user (optional).")]
		[System.ComponentModel.DefaultValue("")]
		public String OtherHeaders {
			// The header text is stored exactly as given; nothing here splits or validates it.
			get {
				try {
					return obj.GetOtherHeaders();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetOtherHeaders(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Determines if local files are overwritten.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Determines if local files are overwritten.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool Overwrite {
			// Pass-through bool; false matches the default set in the constructor.
			get {
				try {
					return obj.GetOverwrite();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetOverwrite(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Collection of headers returned from the last request.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					// A new HeaderList is built on each read from the engine's parsed headers,
					// with the flag set to true.
					return new HeaderList(this.obj.GetParsedHeaders(), true);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A marker indicating what page of parts to return next.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A marker indicating what page of parts to return next.")]
		[System.ComponentModel.DefaultValue("")]
		public String PartMarker {
			// Pass-through paging marker for parts.
			get {
				try {
					return obj.GetPartMarker();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetPartMarker(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A collection of multipart upload parts.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A collection of multipart upload parts.")]
		public S3PartList Parts {
			get {
				try {
					// A new S3PartList is built on each read, with the flag set to true.
					return new S3PartList(this.obj.GetParts(), true);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A set of properties related to proxy access.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			// Same wrap and unwrap pattern as Firewall: a new Proxy on each read, and null kept as
			// null both ways.
			get {
				try {
					ProxyCredential ret = this.obj.GetProxy();
					return ret == null ? null : new Proxy(ret);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetProxy(value == null ? null : value.Unwrap());
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}
		/// <summary>
		/// Designer hook like ShouldSerializeFirewall; reading Proxy builds a wrapper only to
		/// compare it with null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }

		/// <summary>Additional query parameters to be included in the request.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
			get {
				try {
					// Passes false as the second argument, like Metadata.
					return new QueryParamList(this.obj.GetQueryParams(), false);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The range of bytes to request.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The range of bytes to request.")]
		[System.ComponentModel.DefaultValue("")]
		public String Range {
			// The range string is stored unparsed; its format is not checked here.
			get {
				try {
					return obj.GetRange();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetRange(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The region the component will make requests against.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The region the component will make requests against.")]
		[System.ComponentModel.DefaultValue("nyc3")]
		public String Region {
			// Pass-through; the constructor seeds it with "nyc3".
			get {
				try {
					return obj.GetRegion();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetRegion(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The secret key to use for authentication.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The secret key to use for authentication.")]
		[System.ComponentModel.DefaultValue("")]
		public String SecretKey {
			// The secret is stored in obj and read back from obj; this class keeps no copy.
			get {
				try {
					return obj.GetSecretKey();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetSecretKey(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			// Each read wraps the engine's CertificateData in a new Certificate. The setter
			// unwraps, and null clears the value.
			get {
				try {
					CertificateData ret = this.obj.GetSSLAcceptServerCert();
					return ret == null ? null : new Certificate(ret);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetSSLAcceptServerCert(value == null ? null : value.Unwrap());
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}
		/// <summary>
		/// Designer hook; reading the property builds a Certificate just to test for null.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>The certificate to be used during SSL negotiation.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			// Same wrap and unwrap pattern as SSLAcceptServerCert, applied to the client
			// certificate.
			get {
				try {
					CertificateData ret = this.obj.GetSSLCert();
					return ret == null ? null : new Certificate(ret);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetSSLCert(value == null ? null : value.Unwrap());
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}
		/// <summary>
		/// Designer hook for SSLCert, same null test.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>The server certificate for the last established connection.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			// Read-only, with a new wrapper on each read; null when the engine holds no server
			// certificate.
			get {
				try {
					CertificateData ret = this.obj.GetSSLServerCert();
					return ret == null ? null : new Certificate(ret);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}
		/// <summary>
		/// Always returns false, so the designer never writes this read-only certificate.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>The byte offset from which to resume the upload or download.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The byte offset from which to resume the upload or download.")]
		[System.ComponentModel.DefaultValue(0L)]
		public long StartByte {
			// A long, so offsets beyond 2 GB can be set; the value is not range-checked here.
			get {
				try {
					return obj.GetStartByte();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetStartByte(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A timeout for the component.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A timeout for the component.")]
		[System.ComponentModel.DefaultValue(60)]
		public int Timeout {
			// Passed straight to obj with no range check here; the constructor seeds 60.
			get {
				try {
					return obj.GetTimeout();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Determines which style request to use.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Determines which style request to use.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool UseVirtualHosting {
			// Pass-through bool; the constructor does not set it.
			get {
				try {
					return obj.GetUseVirtualHosting();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetUseVirtualHosting(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>The object version to make requests against.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("The object version to make requests against.")]
		[System.ComponentModel.DefaultValue("")]
		public String VersionId {
			// Pass-through; an empty string is stored like any other value.
			get {
				try {
					return obj.GetVersionId();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetVersionId(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>Controls whether versioning is enabled for the currently selected bucket.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("Controls whether versioning is enabled for the currently selected bucket.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool VersioningEnabled {
			// Reads and writes go straight to obj, so each access may involve the engine.
			get {
				try {
					return obj.GetVersioningEnabled();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetVersioningEnabled(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>A marker indicating what page of object versions to return next.</summary>
		[System.ComponentModel.Category("DigitalOcean")]
		[System.ComponentModel.Description("A marker indicating what page of object versions to return next.")]
		[System.ComponentModel.DefaultValue("")]
		public String VersionMarker {
			// Pass-through paging marker for versions.
			get {
				try {
					return obj.GetVersionMarker();
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
			set {
				try {
					obj.SetVersionMarker(value);
				}
				catch(EngineException _e) {
					throw new ZenleRixDigitaloceanException(_e);
				}
			}
		}

		/// <summary>
		/// Aborts a multipart upload.
		/// </summary>
		public void AbortMultipartUpload(string objectName, string uploadId) {
			// License gate used by the methods below. The first call runs DoLicenseCheck and marks
			// the instance as passed. If the check throws something other than LicenseException,
			// the flag stays false and the next call checks again.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.AbortMultipartUpload(objectName, uploadId);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Async pattern shared by the Async methods below: license gate, single-call guard, then
		/// the engine call on a pool thread. The arguments are captured by the lambda, but
		/// component properties are read by obj only when the task runs, so changes made in between
		/// can take effect.
		/// </summary>
		public System.Threading.Tasks.Task AbortMultipartUploadAsync(string objectName, string uploadId) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			// Rejects a second Async call on this instance while one is pending, naming the
			// pending method. Synchronous methods skip this check.
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// Set before the task starts, so an immediate second call from the same thread already
			// sees it.
			asyncMethodName = "AbortMultipartUploadAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			// Only EngineException is captured. Any other exception faults the task, although the
			// finally block below still clears the name and raises the event.
			EngineException ex = null;
			try
			{
				obj.AbortMultipartUpload(objectName, uploadId);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			// Cleared before the Completed event is raised, so a handler can start the next Async
			// call without being rejected.
			asyncMethodName = "";
			// The task completes normally even when the engine failed. The error is visible only
			// in the event args, and only if someone is subscribed.
			if (AbortMultipartUploadCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AbortMultipartUploadCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Provides an additional metadata item to send when CreateObject is called.
		/// </summary>
		public void AddMetadata(string name, string value) {
			// Adds the item in the engine; nothing is kept in this class.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.AddMetadata(name, value);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Runs on a pool thread like the others even though it makes no request itself, and it
		/// blocks any other Async call until it finishes.
		/// </summary>
		public System.Threading.Tasks.Task AddMetadataAsync(string name, string value) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "AddMetadataAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.AddMetadata(name, value);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (AddMetadataCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AddMetadataCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Adds a custom query parameter.
		/// </summary>
		public void AddQueryParam(string name, string value) {
			// Adds to the engine's query-parameter list, which QueryParams exposes.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.AddQueryParam(name, value);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same pattern; the name and value are captured when the method is called.
		/// </summary>
		public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "AddQueryParamAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.AddQueryParam(name, value);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (AddQueryParamCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AddQueryParamCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Returns whether the currently selected bucket exists.
		/// </summary>
		public bool BucketExists() {
			// Returns the engine's answer directly; a failure arrives as an exception, not as
			// false.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				return obj.BucketExists();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		public System.Threading.Tasks.Task<bool> BucketExistsAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "BucketExistsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			// Starts false, so a failed call makes the task return false just as "does not exist"
			// would. Only BucketExistsCompleted can tell the two cases apart.
			bool result = false;
			try
			{
				result = obj.BucketExists();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (BucketExistsCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				BucketExistsCompleted(this, e);
			}
			}
			// Runs after the finally block, so the task's result is available only after the
			// Completed event has been raised.
			return result;
			});
		}


		/// <summary>
		/// Completes a multipart upload.
		/// </summary>
		public void CompleteMultipartUpload(string objectName, string uploadId) {
			// Passes objectName and uploadId to the engine unchanged.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.CompleteMultipartUpload(objectName, uploadId);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern; objectName and uploadId are captured as passed.
		/// </summary>
		public System.Threading.Tasks.Task CompleteMultipartUploadAsync(string objectName, string uploadId) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CompleteMultipartUploadAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.CompleteMultipartUpload(objectName, uploadId);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (CompleteMultipartUploadCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CompleteMultipartUploadCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// This method is primarily used for debugging purposes.
		/// </summary>
		public string Config(string configurationString) {
			// Four keys are answered here before the license gate, so querying them never triggers
			// a license check.
			if (configurationString == "NodeID") {
				return NodeInfo.GetNodeId();
			} else if (configurationString == "BuildInfo") {
				// BuildInfo and MajorVersion return fixed strings; no engine call is made.
				return "20.0.8223";
			} else if (configurationString == "MajorVersion") {
				return "20";
			} else if (configurationString == "LicenseInfo") {
				// Uses the current rtk even when it is null; the empty final argument is passed as
				// is.
				return LicenseManager.GetLicenseInfo(21,typeof(Digitalocean), rtk, "");
			}
			// Every other key goes through the gate and then to obj, and an EngineException is
			// translated like everywhere else.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				return obj.Config(configurationString);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Copies an object.
		/// </summary>
		public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
			// The source is named only by object name; the destination bucket and name are passed
			// explicitly.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.CopyObject(srcObjectName, destBucket, destObjectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern; the three names are captured when the method is called.
		/// </summary>
		public System.Threading.Tasks.Task CopyObjectAsync(string srcObjectName, string destBucket, string destObjectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.CopyObject(srcObjectName, destBucket, destObjectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (CopyObjectCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CopyObjectCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Copies a part.
		/// </summary>
		public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			// destPartNumber is passed unchanged; this class does not number parts.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern with all five arguments captured.
		/// </summary>
		public System.Threading.Tasks.Task CopyPartAsync(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyPartAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (CopyPartCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CopyPartCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Creates the currently selected bucket.
		/// </summary>
		public void CreateBucket() {
			// Takes no arguments; the engine acts on its own bucket state.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.CreateBucket();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// The bucket is read by obj only when the task runs, so changing Bucket right after this
		/// call can change which bucket is created.
		/// </summary>
		public System.Threading.Tasks.Task CreateBucketAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateBucketAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.CreateBucket();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (CreateBucketCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CreateBucketCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Creates an object.
		/// </summary>
		public void CreateObject(string objectName) {
			// The object data and metadata already set on obj are used; nothing is passed here
			// except the name.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.CreateObject(objectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Data, stream and metadata are read when the task runs, not when this method is called.
		/// </summary>
		public System.Threading.Tasks.Task CreateObjectAsync(string objectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.CreateObject(objectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (CreateObjectCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CreateObjectCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Deletes the currently selected bucket.
		/// </summary>
		public void DeleteBucket() {
			// Acts on the bucket state held in obj, like CreateBucket.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.DeleteBucket();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same timing rule as CreateBucketAsync for the bucket that is deleted.
		/// </summary>
		public System.Threading.Tasks.Task DeleteBucketAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteBucketAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.DeleteBucket();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (DeleteBucketCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				DeleteBucketCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Deletes an object.
		/// </summary>
		public void DeleteObject(string objectName) {
			// Forwards the name unchanged to the engine.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.DeleteObject(objectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern with objectName captured.
		/// </summary>
		public System.Threading.Tasks.Task DeleteObjectAsync(string objectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.DeleteObject(objectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (DeleteObjectCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				DeleteObjectCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// This method processes events that are already in the queue. For example, calling DoEvents will cause the object to fire
		/// any events that may be pending. Calling DoEvents will not block. 
		/// </summary>
		public void DoEvents() {
			// Has no Async variant and ignores asyncMethodName.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.DoEvents();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Returns the location of the current bucket.
		/// </summary>
		public string GetBucketLocation() {
			// Returns the engine's string; errors are thrown, not returned.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				return obj.GetBucketLocation();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		public System.Threading.Tasks.Task<string> GetBucketLocationAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetBucketLocationAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			// Stays null when the call fails, so the task yields null and the error appears only
			// in GetBucketLocationCompleted.
			string result = null;
			try
			{
				result = obj.GetBucketLocation();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (GetBucketLocationCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetBucketLocationCompleted(this, e);
			}
			}
			return result;
			});
		}

		/// <summary>
		/// Gets a link for a pre-authenticated object.
		/// </summary>
		public string GetLink(string objectName, int expires) {
			// expires is passed unchanged as an int; this class does not check its sign or size.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				return obj.GetLink(objectName, expires);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		public System.Threading.Tasks.Task<string> GetLinkAsync(string objectName, int expires) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetLinkAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			// Null on failure, like GetBucketLocationAsync.
			string result = null;
			try
			{
				result = obj.GetLink(objectName, expires);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (GetLinkCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetLinkCompleted(this, e);
			}
			}
			return result;
			});
		}

		/// <summary>
		/// Downloads an object and its metadata.
		/// </summary>
		public void GetObject(string objectName) {
			// The downloaded data is not returned here; it is left in the engine's state.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.GetObject(objectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// The task carries no result, so callers read the downloaded data from the component after
		/// completion.
		/// </summary>
		public System.Threading.Tasks.Task GetObjectAsync(string objectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetObjectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.GetObject(objectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (GetObjectCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetObjectCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Used to retrieve information about an object and its metadata.
		/// </summary>
		public void GetObjectInfo(string objectName) {
			// Returns nothing; results reach callers through engine state and events such as
			// MetadataList.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.GetObjectInfo(objectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern with objectName captured.
		/// </summary>
		public System.Threading.Tasks.Task GetObjectInfoAsync(string objectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetObjectInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.GetObjectInfo(objectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (GetObjectInfoCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetObjectInfoCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Interrupt the current method.
		/// </summary>
		public void Interrupt() {
			// Has no Async variant and does not check asyncMethodName, so it can be called from
			// another thread while an Async task is running.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.Interrupt();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Lists the buckets in the current namespace.
		/// </summary>
		public void ListBuckets() {
			// Results are not returned here; they come through BucketList events and the Buckets
			// collection.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.ListBuckets();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern; BucketList events are raised on the pool thread during the call.
		/// </summary>
		public System.Threading.Tasks.Task ListBucketsAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListBucketsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.ListBuckets();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (ListBucketsCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListBucketsCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Lists the multipart uploads currently in progress to the currently selected bucket.
		/// </summary>
		public void ListMultipartUploads() {
			// Forwards to the engine with no arguments.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.ListMultipartUploads();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern; ObjectList events fire on the pool thread.
		/// </summary>
		public System.Threading.Tasks.Task ListMultipartUploadsAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListMultipartUploadsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.ListMultipartUploads();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (ListMultipartUploadsCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListMultipartUploadsCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Lists the objects currently in the current bucket.
		/// </summary>
		public void ListObjects() {
			// Paging and filtering come from the Object properties held in obj, not from
			// arguments.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.ListObjects();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Those properties are read when the task runs, not when this method is called.
		/// </summary>
		public System.Threading.Tasks.Task ListObjectsAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListObjectsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.ListObjects();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (ListObjectsCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListObjectsCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Lists the parts for a given upload and currently in progress to the currently selected bucket.
		/// </summary>
		public void ListParts(string objectName, string uploadId) {
			// objectName and uploadId are forwarded unchanged.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.ListParts(objectName, uploadId);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// PartList events fire on the pool thread while the task runs.
		/// </summary>
		public System.Threading.Tasks.Task ListPartsAsync(string objectName, string uploadId) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListPartsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.ListParts(objectName, uploadId);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (ListPartsCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListPartsCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Lists all the current versions of objects in a bucket.
		/// </summary>
		public void ListVersions() {
			// Forwards to the engine with no arguments.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.ListVersions();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern.
		/// </summary>
		public System.Threading.Tasks.Task ListVersionsAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListVersionsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.ListVersions();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (ListVersionsCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListVersionsCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Reset the component.
		/// </summary>
		public void Reset() {
			// Resets only the engine. asyncMethodName, rtk and rtk_pass here are left untouched.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.Reset();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Resets the header-related properties of the component.
		/// </summary>
		public void ResetHeaders() {
			// Forwards to the engine's own ResetHeaders.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.ResetHeaders();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Sends a custom request. Useful for operations not supported by the component (e.g., hosting control operations).
		/// </summary>
		public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
			// The three strings are passed unchanged; this class does not validate the HTTP
			// method.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.SendCustomRequest(httpMethod, objectName, requestBody);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern with all three arguments captured.
		/// </summary>
		public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string objectName, string requestBody) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SendCustomRequestAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.SendCustomRequest(httpMethod, objectName, requestBody);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (SendCustomRequestCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				SendCustomRequestCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Provides a stream to which the component can write an incoming document.
		/// </summary>
		public void SetDownloadStream(System.IO.Stream downloadStream) {
			// The stream is wrapped by StreamAdapter before obj receives it.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Specifies a stream from which the component will read document data to be sent.
		/// </summary>
		public void SetUploadStream(System.IO.Stream uploadStream) {
			// Wrapped the same way as the download stream.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}

		/// <summary>
		/// Starts a multipart upload.
		/// </summary>
		public string StartMultipartUpload(string objectName) {
			// Returns the string produced by the engine.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				return obj.StartMultipartUpload(objectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		public System.Threading.Tasks.Task<string> StartMultipartUploadAsync(string objectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartMultipartUploadAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			// Stays null on failure, so the error is visible only through
			// StartMultipartUploadCompleted.
			string result = null;
			try
			{
				result = obj.StartMultipartUpload(objectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (StartMultipartUploadCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				StartMultipartUploadCompleted(this, e);
			}
			}
			return result;
			});
		}

		/// <summary>
		/// Updates the permissions on the currently selected bucket.
		/// </summary>
		public void UpdateBucketACL() {
			// Acts on the bucket and policy state held in obj.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.UpdateBucketACL();
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern; AccessPolicy is read when the task runs.
		/// </summary>
		public System.Threading.Tasks.Task UpdateBucketACLAsync() {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateBucketACLAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.UpdateBucketACL();
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (UpdateBucketACLCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UpdateBucketACLCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Updates the permissions on an object.
		/// </summary>
		public void UpdateObjectACL(string objectName) {
			// Only the name is passed; other settings come from obj's state.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.UpdateObjectACL(objectName);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// Same Async pattern with objectName captured.
		/// </summary>
		public System.Threading.Tasks.Task UpdateObjectACLAsync(string objectName) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateObjectACLAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.UpdateObjectACL(objectName);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (UpdateObjectACLCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UpdateObjectACLCompleted(this, e);
			}
			}
			});
		}

		/// <summary>
		/// Uploads a part for a multipart upload.
		/// </summary>
		public void UploadPart(string objectName, int partNumber, string uploadId) {
			// partNumber and uploadId are passed unchanged; the part data comes from obj's state.
			if (rtk_pass == false) { this.DoLicenseCheck(); this.rtk_pass = true; }
			try {
				obj.UploadPart(objectName, partNumber, uploadId);
			} catch(EngineException _e) {
				throw new ZenleRixDigitaloceanException(_e);
			}
		}
		/// <summary>
		/// The part data is read when the task runs, so it must not be changed until the task
		/// completes.
		/// </summary>
		public System.Threading.Tasks.Task UploadPartAsync(string objectName, int partNumber, string uploadId) {
			if (rtk_pass == false) { this.DoLicenseCheck(); rtk_pass = true; }
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UploadPartAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
			EngineException ex = null;
			try
			{
				obj.UploadPart(objectName, partNumber, uploadId);
			}
			catch(EngineException __ex) {
				ex = __ex;
			} finally {
			asyncMethodName = "";
			if (UploadPartCompleted != null) {
				DigitaloceanAsyncCompletedEventArgs e = new DigitaloceanAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UploadPartCompleted(this, e);
			}
			}
			});
		}
		/// <summary>
		/// An explicit static constructor, even an empty one, makes the runtime run type
		/// initialization just before the first use of the type.
		/// </summary>
		static Digitalocean() {
		}
	}
}
