/*
 * Presents the TransferEventRelay engine as a designer component. The string constructor builds
 * the engine around a private lock and seeds its starting values. It may run a license check at
 * once; otherwise the first gated method call runs it through the rtk_pass flag. Calls flow inward
 * through forwarding properties and methods, and the engine calls outward through the public Fire*
 * methods, which wrap each callback's data in an args object and invoke the matching event.
 * Handler exceptions become EngineException and reach the engine, and in every Fire method but
 * FireError they also reach the Error event. The async methods share one busy slot,
 * asyncMethodName, which must be empty before a new async call starts and is cleared when that
 * call's task finishes.
 */
using App.Crypto;
using SharedCore;
using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
namespace nsoftware.ZenleRix{
/// <summary>
/// Public wrapper around a TransferEventRelay engine. Every property and method forwards to that
/// engine and rethrows any EngineException as ZenleRixLinodeException, so callers only ever see
/// the component's own exception type. Async variants run the same engine call on a thread-pool
/// task and report the outcome through a matching *Completed event.
/// </summary>
public class Linode : System.ComponentModel.Component, ICloudComponent4, IAsyncOperations, ISyncRootProvider, IComponentConfig  {

/// <summary>
/// The engine holds all request state and performs all work. It is assigned only in the string
/// constructor and released by MyDispose, so it is never replaced during the component's lifetime.
/// </summary>
private TransferEventRelay obj;
/// <summary>
/// Lock object given to the engine when it is created. The SyncRoot property reads and writes
/// through the engine's get_SyncRoot and set_SyncRoot, not through this field.
/// </summary>
private object syncObj;
static Linode(){}

// rtk
private string rtk;
		/// <summary>
		/// Stays false until a license check has run for this instance. The string constructor sets
		/// it when given a key; otherwise the first gated method call does. It is set to true
		/// whatever the check's outcome, so later calls skip the check.
		/// </summary>
		private bool rtk_pass;

	private object uiContext;

	static bool IsAndroid;
	static Assembly UIAssembly;

	/// <summary>
	/// Passing the empty string skips the constructor's license check and leaves rtk_pass false, so
	/// the check happens on the first gated method call instead.
	/// </summary>
	public Linode() : this("") {}

	/// <summary>
	/// The chained constructor has fully built and seeded the engine before the context object is
	/// stored.
	/// </summary>
	public Linode(Object context) : this("") {
		uiContext = context;
	}

	/// <summary>
	/// Holds the name of the async method whose task is still running, or the empty string when
	/// none is. Each *Async method tests it before starting, and its task clears it in a finally
	/// block. Synchronous methods never read it.
	/// </summary>
	private string asyncMethodName = "";

	/// <summary>
	/// Builds the engine, then seeds its starting values inside one try block. The first setter
	/// that throws an EngineException ends the block, so the setters after it are skipped, but
	/// construction still completes because the exception is swallowed.
	/// </summary>
	public Linode(string rtk) {
		try {
			syncObj = new object();
			// The engine receives this component, which exposes the public Fire* methods, together
			// with the lock object created just above.
			obj = new TransferEventRelay(this,syncObj);
			obj.set_AccessKey("");
			obj.set_AccessPolicy(0);
			obj.set_Bucket("");
			obj.set_EncryptionAlgorithm(0);
			obj.set_FollowRedirects(0);
			obj.set_LocalFile("");
			obj.set_Overwrite(false);
			// The region and timeout seeded here equal the DefaultValue attributes on Region
			// ("us-east-1") and Timeout (60), so a designer treats the freshly built component as
			// unchanged and does not write these values out.
			obj.set_Region("us-east-1");
			obj.set_SecretKey("");
			obj.set_Timeout(60);
		}
		catch (EngineException) {
		}
		// A null or empty key leaves rtk unset and rtk_pass false, so the check is deferred to the
		// first gated call, and RuntimeLicense can still look up a key lazily.
		if (rtk != null && !rtk.Equals("")) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}

	#region Component code
	#region Dispose
	/// <summary>
	/// Releases the engine; only Dispose calls it.
	/// </summary>
	private void MyDispose() {
		obj.Dispose();
	}

	/// <summary>
	/// The finally block makes sure Component's own disposal runs even when the engine's Dispose
	/// throws. A second Dispose call reaches obj.Dispose again, because no flag guards it.
	/// </summary>
	protected override void Dispose(bool disposing) {
		try {
			MyDispose();
		} finally {
			base.Dispose(disposing);
		}
	}
	#endregion




	#endregion


	/// <summary>
	/// Validates rtk through LicenseManager.CheckLicense with product code 80 and this type, the
	/// same pair that RuntimeLicense and Config pass to LicenseManager. A LicenseException is not
	/// propagated: its message and the about string go to ShowTrialDialog, and rtk_pass is set. Any
	/// other exception type leaves this method and reaches the caller.
	/// </summary>
	void DoLicenseCheck(){
		string aboutInfo = "ZenleRix 2020 (Linode)";
		try {
			App.Crypto.LicenseManager.CheckLicense(80, typeof(Linode), rtk);
		} catch (App.Crypto.LicenseException e) {
			string error = e.Message;
			ShowTrialDialog(error, aboutInfo);
			rtk_pass = true;
		}
	}

	private void ShowTrialDialog(string error, string title) {
		}

	#region Properties
	/// <summary>
	/// The getter returns the stored key if there is one. Otherwise it asks
	/// LicenseManager.GetRuntimeLicense and caches the answer in rtk. Any exception from that
	/// lookup is swallowed, and a null result becomes the empty string, so the getter never returns
	/// null.
	/// </summary>
	[DefaultValue("")]
	[Category("Linode")]
	[Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		get{
			if (rtk != null && !rtk.Equals("")) {
				return rtk;
			}
			try {
				int lictype = 0;
				rtk = App.Crypto.LicenseManager.GetRuntimeLicense(80, typeof(Linode), ref lictype);
			}
			catch (Exception) {}
			if (rtk != null) {
				return rtk;
			}
			return "";
		}
		// Null and empty values are ignored, so the current key is kept. The value "-" first
		// passes the non-empty test and is stored, then is replaced with null, so the next get
		// goes back to LicenseManager for a key.
		set {
			if (value != null && !value.Equals("")) rtk = value;
			if (value == "-") rtk = null; // special case to null out RTK on the component
		}
	}

	/// <summary>
	/// The getter returns a fixed build string. The setter discards its value, so a later get
	/// returns the same string whatever was assigned.
	/// </summary>
	[Description("Information about the component. Click to visit the product web page.")]
	[DefaultValue("ZenleRix 2020 - www.nsoftware.com")]
	public string About {
		get {
			return "ZenleRix 2020 [Build 8223]";
		}
		set { }
	}

	#endregion

	#region Events

	[Description("Fires once for each bucket returned when listing buckets.")]
	public event Linode.OnBucketListHandler OnBucketList;
	/// <summary>
	/// Engine callback for one listed bucket. Every Fire* method below has this shape: build args
	/// only when a handler is subscribed, copy the engine's Charset into them, call the handlers
	/// synchronously, and turn any handler exception into an EngineException with code -1.
	/// EditorBrowsable(Never) hides these methods from IntelliSense even though they must stay
	/// public.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireBucketList(string bucketName,string creationDate,string ownerId,string ownerName){
		if (OnBucketList != null) {
			LinodeBucketListEventArgs e = new LinodeBucketListEventArgs();
			e.Charset = obj.get_Charset();
			e._BucketName = bucketName;
			e._CreationDate = creationDate;
			e._OwnerId = ownerId;
			e._OwnerName = ownerName;
			try{
				OnBucketList( this, e );
			}catch( System.Exception ex ) {
				// Example: a BucketList handler that throws with the message "boom" produces code
				// -1 and the description "An unhandled error occurred in the BucketList event
				// handler: boom". The original exception object is passed along as the first
				// constructor argument.
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message );
				// Error subscribers see the wrapped exception first, and then the engine receives
				// the same instance through FireErrorInternal.
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fired when a document finishes transferring.")]
	public event Linode.OnEndTransferHandler OnEndTransfer;
	/// <summary>
	/// Passes the engine's direction integer through untranslated; StartTransfer, Progress and
	/// Transfer forward their direction the same way.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndTransfer(int direction){
		if (OnEndTransfer != null) {
			LinodeEndTransferEventArgs e = new LinodeEndTransferEventArgs();
			e.Charset = obj.get_Charset();
			e._Direction = direction;
			try{
				OnEndTransfer( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Information about errors during data delivery.")]
	public event Linode.OnErrorHandler OnError;
	/// <summary>
	/// Engine callback for errors. When one of its own handlers throws, it skips ReportEventError,
	/// which would invoke the same Error handlers that just failed, and hands the wrapped exception
	/// straight to the engine.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode,string description){
		if (OnError != null) {
			LinodeErrorEventArgs e = new LinodeErrorEventArgs();
			e.Charset = obj.get_Charset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try{
				OnError( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message );
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires after each part in an automatic multipart upload is complete.")]
	public event Linode.OnFragmentCompleteHandler OnFragmentComplete;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireFragmentComplete(int fragmentNumber,int fragmentCount,bool[] interrupt){
		if (OnFragmentComplete != null) {
			LinodeFragmentCompleteEventArgs e = new LinodeFragmentCompleteEventArgs();
			e.Charset = obj.get_Charset();
			e._FragmentNumber = fragmentNumber;
			e._FragmentCount = fragmentCount;
			e._Interrupt = interrupt[0];
			try{
				OnFragmentComplete( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
			// The copy-back runs after the try/catch, so a handler that changes the flag and then
			// throws still has its choice returned. Example: the engine passes {false}, the
			// handler leaves e._Interrupt true, and the array becomes {true}.
			interrupt[0] = e._Interrupt;
		}
	}

	[Description("Fired every time a header line comes in.")]
	public event Linode.OnHeaderHandler OnHeader;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireHeader(string field,string value){
		if (OnHeader != null) {
			LinodeHeaderEventArgs e = new LinodeHeaderEventArgs();
			e.Charset = obj.get_Charset();
			e._Field = field;
			e._Value = value;
			try{
				OnHeader( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires once for each log message.")]
	public event Linode.OnLogHandler OnLog;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireLog(int logLevel,string message,string logType){
		if (OnLog != null) {
			LinodeLogEventArgs e = new LinodeLogEventArgs();
			e.Charset = obj.get_Charset();
			e._LogLevel = logLevel;
			e._Message = message;
			e._LogType = logType;
			try{
				OnLog( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
	public event Linode.OnMetadataListHandler OnMetadataList;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireMetadataList(string name,string value){
		if (OnMetadataList != null) {
			LinodeMetadataListEventArgs e = new LinodeMetadataListEventArgs();
			e.Charset = obj.get_Charset();
			e._Name = name;
			e._Value = value;
			try{
				OnMetadataList( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
	public event Linode.OnObjectListHandler OnObjectList;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireObjectList(string objectName,string lastModified,long size,string ETag,string ownerId,string ownerName,string uploadId,string versionId,bool latestVersion,bool deleted){
		if (OnObjectList != null) {
			LinodeObjectListEventArgs e = new LinodeObjectListEventArgs();
			e.Charset = obj.get_Charset();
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
			try{
				OnObjectList( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires once for every part returned when listing a multipart upload's parts.")]
	public event Linode.OnPartListHandler OnPartList;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePartList(int partNumber,string objectName,string lastModified,long size,string ETag,string ownerId,string ownerName){
		if (OnPartList != null) {
			LinodePartListEventArgs e = new LinodePartListEventArgs();
			e.Charset = obj.get_Charset();
			e._PartNumber = partNumber;
			e._ObjectName = objectName;
			e._LastModified = lastModified;
			e._Size = size;
			e._ETag = ETag;
			e._OwnerId = ownerId;
			e._OwnerName = ownerName;
			try{
				OnPartList( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires once for each common prefix returned when listing objects.")]
	public event Linode.OnPrefixListHandler OnPrefixList;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePrefixList(string prefix){
		if (OnPrefixList != null) {
			LinodePrefixListEventArgs e = new LinodePrefixListEventArgs();
			e.Charset = obj.get_Charset();
			e._Prefix = prefix;
			try{
				OnPrefixList( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fires during an upload or download to indicate transfer progress.")]
	public event Linode.OnProgressHandler OnProgress;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireProgress(int direction,long bytesTransferred,long totalBytes,int percentDone){
		if (OnProgress != null) {
			LinodeProgressEventArgs e = new LinodeProgressEventArgs();
			e.Charset = obj.get_Charset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._TotalBytes = totalBytes;
			e._PercentDone = percentDone;
			try{
				OnProgress( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fired after the server presents its certificate to the client.")]
	public event Linode.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded,string certSubject,string certIssuer,string status,bool[] accept){
		if (OnSSLServerAuthentication != null) {
			LinodeSSLServerAuthenticationEventArgs e = new LinodeSSLServerAuthenticationEventArgs();
			e.Charset = obj.get_Charset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try{
				OnSSLServerAuthentication( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
			// Example: accept[0] starts false; a handler that leaves e._Accept true makes
			// accept[0] true when the engine reads it back.
			accept[0] = e._Accept;
		}
	}

	[Description("Shows the progress of the secure connection.")]
	public event Linode.OnSSLStatusHandler OnSSLStatus;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message){
		if (OnSSLStatus != null) {
			LinodeSSLStatusEventArgs e = new LinodeSSLStatusEventArgs();
			e.Charset = obj.get_Charset();
			e._Message = message;
			try{
				OnSSLStatus( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fired when a document starts transferring (after the headers).")]
	public event Linode.OnStartTransferHandler OnStartTransfer;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransfer(int direction){
		if (OnStartTransfer != null) {
			LinodeStartTransferEventArgs e = new LinodeStartTransferEventArgs();
			e.Charset = obj.get_Charset();
			e._Direction = direction;
			try{
				OnStartTransfer( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}

	[Description("Fired while a document transfers (delivers document).")]
	public event Linode.OnTransferHandler OnTransfer;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireTransfer(int direction,long bytesTransferred,int percentDone,byte[] text){
		if (OnTransfer != null) {
			LinodeTransferEventArgs e = new LinodeTransferEventArgs();
			e.Charset = obj.get_Charset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = text;
			try{
				OnTransfer( this, e );
			}catch( System.Exception ex ) {
				EngineException exception = new EngineException( ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message );
				ReportEventError(exception);
				obj.FireErrorInternal(exception);
			}
		}
	}


	/// <summary>
	/// Raises Error directly from a wrapped handler failure, taking the code (-1 from the Fire
	/// methods) and the message from the EngineException. It runs inside the calling Fire method's
	/// catch block, before the exception is handed to the engine.
	/// </summary>
	private void ReportEventError(EngineException ce){
		if (OnError != null) {
			LinodeErrorEventArgs ee = new LinodeErrorEventArgs();
			ee._ErrorCode = ce.GetCode();
			ee._Description = ce.GetMessage();
			OnError(this, ee);
		}
	}

	/// <summary>
	/// Each *Completed event is raised inside its Task.Run delegate, so its handlers run on a
	/// thread-pool thread before the returned task completes. Nothing here marshals the call to
	/// another thread.
	/// </summary>
	public event Linode.OnAbortMultipartUploadCompletedHandler AbortMultipartUploadCompleted;
	public event Linode.OnAddMetadataCompletedHandler AddMetadataCompleted;
	public event Linode.OnAddQueryParamCompletedHandler AddQueryParamCompleted;
	public event Linode.OnBucketExistsCompletedHandler BucketExistsCompleted;
	public event Linode.OnCompleteMultipartUploadCompletedHandler CompleteMultipartUploadCompleted;
	public event Linode.OnCopyObjectCompletedHandler CopyObjectCompleted;
	public event Linode.OnCopyPartCompletedHandler CopyPartCompleted;
	public event Linode.OnCreateBucketCompletedHandler CreateBucketCompleted;
	public event Linode.OnCreateObjectCompletedHandler CreateObjectCompleted;
	public event Linode.OnDeleteBucketCompletedHandler DeleteBucketCompleted;
	public event Linode.OnDeleteObjectCompletedHandler DeleteObjectCompleted;
	public event Linode.OnGetBucketLocationCompletedHandler GetBucketLocationCompleted;
	public event Linode.OnGetLinkCompletedHandler GetLinkCompleted;
	public event Linode.OnGetObjectCompletedHandler GetObjectCompleted;
	public event Linode.OnGetObjectInfoCompletedHandler GetObjectInfoCompleted;
	public event Linode.OnListBucketsCompletedHandler ListBucketsCompleted;
	public event Linode.OnListMultipartUploadsCompletedHandler ListMultipartUploadsCompleted;
	public event Linode.OnListObjectsCompletedHandler ListObjectsCompleted;
	public event Linode.OnListPartsCompletedHandler ListPartsCompleted;
	public event Linode.OnListVersionsCompletedHandler ListVersionsCompleted;
	public event Linode.OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
	public event Linode.OnStartMultipartUploadCompletedHandler StartMultipartUploadCompleted;
	public event Linode.OnUpdateBucketACLCompletedHandler UpdateBucketACLCompleted;
	public event Linode.OnUpdateObjectACLCompletedHandler UpdateObjectACLCompleted;
	public event Linode.OnUploadPartCompletedHandler UploadPartCompleted;

	#endregion




	#region Linode Properties

	/// <summary>
	/// Forwards to the engine's sync root rather than to the syncObj field. Unlike the other
	/// properties, it lets an EngineException escape without wrapping it.
	/// </summary>
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		get { return obj.get_SyncRoot(); }
		set { obj.set_SyncRoot(value); }
	}

	/// <summary>
	/// Typical forwarding property: no validation or caching happens here, so each read returns the
	/// engine's current value and the engine alone decides which values it accepts. Later
	/// properties differ only where noted.
	/// </summary>
	[Category("Linode")]
	[Description("The access key to use for authentication.")]
	[DefaultValue("")]
	public string AccessKey {
		get {
			try {
				return obj.get_AccessKey();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_AccessKey(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// The enum travels as its underlying int in both directions, so the enum's numeric values must
	/// match the engine's integer codes. An int from the engine that no enum member defines is
	/// still cast without error.
	/// </summary>
	[Category("Linode")]
	[Description("The canned access policy to apply to a bucket or object.")]
	[DefaultValue(LinodeAccessPolicies.ptPrivate)]
	public LinodeAccessPolicies AccessPolicy {
		get {
			try {
				return (LinodeAccessPolicies) obj.get_AccessPolicy();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_AccessPolicy((int) value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Selects a bucket.")]
	[DefaultValue("")]
	public string Bucket {
		get {
			try {
				return obj.get_Bucket();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Bucket(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Read-only, and each read builds a new S3BucketList over what the engine returns, so two
	/// reads give two distinct wrapper objects. The second argument is true here, as for Objects,
	/// Parts and ParsedHeaders, and false for Metadata and QueryParams.
	/// </summary>
	[Category("Linode")]
	[Description("A collection of buckets.")]
	public S3BucketList Buckets {
		get {
			try {
				return new S3BucketList(obj.get_Buckets(), true);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Content disposition to send for an object.")]
	[DefaultValue("")]
	public string ContentDisposition {
		get {
			try {
				return obj.get_ContentDisposition();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ContentDisposition(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Content type to send for an object.")]
	[DefaultValue("")]
	public string ContentType {
		get {
			try {
				return obj.get_ContentType();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ContentType(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Converted to and from int in the same way as AccessPolicy; the constructor seeds 0.
	/// </summary>
	[Category("Linode")]
	[Description("The encryption algorithm.")]
	[DefaultValue(LinodeEncryptionAlgorithms.eaAES)]
	public LinodeEncryptionAlgorithms EncryptionAlgorithm {
		get {
			try {
				return (LinodeEncryptionAlgorithms) obj.get_EncryptionAlgorithm();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_EncryptionAlgorithm((int) value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The encryption password.")]
	[DefaultValue("")]
	public string EncryptionPassword {
		get {
			try {
				return obj.get_EncryptionPassword();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_EncryptionPassword(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Each non-null read wraps the engine's FirewallSettings in a new Firewall, and each write
	/// unwraps the value. Null maps to null in both directions, so assigning null passes null to
	/// the engine.
	/// </summary>
	[Category("Linode")]
	[Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get {
			try {
				FirewallSettings val = obj.get_Firewall();
				return val != null ? new Firewall(val) : null;
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Firewall(value != null ? value.Unwrap() : null);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}
	/// <summary>
	/// Designer serialization finds this hook by the ShouldSerialize&lt;Property&gt; naming
	/// convention and writes Firewall to generated code only when the hook returns true. Because it
	/// calls the getter, it builds a fresh wrapper just to test for null.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() {
		return this.Firewall != null;
	}

	/// <summary>
	/// Converted to and from int in the same way as AccessPolicy.
	/// </summary>
	[Category("Linode")]
	[Description("Determines what happens when the server issues a redirect.")]
	[DefaultValue(LinodeFollowRedirects.frNever)]
	public LinodeFollowRedirects FollowRedirects {
		get {
			try {
				return (LinodeFollowRedirects) obj.get_FollowRedirects();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_FollowRedirects((int) value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Read-only. DefaultValue(true) only informs the designer; the value itself always comes from
	/// the engine.
	/// </summary>
	[Category("Linode")]
	[Description("The current status of the component.")]
	[DefaultValue(true)]
	public bool Idle {
		get {
			try {
				return obj.get_Idle();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The location of the local file.")]
	[DefaultValue("")]
	public string LocalFile {
		get {
			try {
				return obj.get_LocalFile();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_LocalFile(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[DefaultValue("")]
	public string LocalHost {
		get {
			try {
				return obj.get_LocalHost();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_LocalHost(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Built with false as the second argument, like QueryParams and unlike the other list
	/// properties.
	/// </summary>
	[Category("Linode")]
	[Description("A collection of metadata items.")]
	public S3MetadataList Metadata {
		get {
			try {
				return new S3MetadataList(obj.get_Metadata(), false);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Byte view of the same engine buffer that ObjectData reads as text. The setter clones the
	/// array, so later changes to the caller's array do not reach the engine, and null is passed on
	/// as null.
	/// </summary>
	[Category("Linode")]
	[Description("The data that was downloaded, or that should be uploaded.")]
	public byte[] ObjectDataB {
		get {
			try {
				return obj.get_ObjectData();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ObjectData(value != null ? (byte[])value.Clone() : null);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Text view of the engine's byte buffer, converted by TextEncoding with the engine's current
	/// Charset on every get and set. Example: if the charset is UTF-8, setting "é" stores two
	/// bytes, and ObjectDataB then returns those two bytes. Changing Charset between the set and
	/// the get changes how the bytes are read back.
	/// </summary>
	[Description("The data that was downloaded, or that should be uploaded.")]
	[Category("Linode")]
	[DefaultValue("")]
	public string ObjectData {
		get {
			try {
				return TextEncoding.GetString(obj.get_ObjectData(), obj.get_Charset());
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ObjectData(TextEncoding.GetBytes(value, obj.get_Charset()));
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

		
	/// <summary>
	/// Stores the part of value that ByteArrayHelper.CopyRange selects by offset and length, and
	/// leaves range checking to CopyRange. Unlike the methods below, it does not run the license
	/// check.
	/// </summary>
	public void SetObjectData(byte[] value, int offset, int length) {
		try {
			obj.set_ObjectData(ByteArrayHelper.CopyRange(value, offset, length));
		} catch (EngineException e) {
			throw new ZenleRixLinodeException(e);
		}
	}
	[Category("Linode")]
	[Description("The delimiter string to use when listing objects.")]
	[DefaultValue("")]
	public string ObjectDelimiter {
		get {
			try {
				return obj.get_ObjectDelimiter();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ObjectDelimiter(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// ObjectMarker, PartMarker and VersionMarker are plain strings forwarded to the engine. Their
	/// designer default is the empty string, which the constructor leaves to the engine.
	/// </summary>
	[Category("Linode")]
	[Description("A marker indicating what page of objects to return next.")]
	[DefaultValue("")]
	public string ObjectMarker {
		get {
			try {
				return obj.get_ObjectMarker();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ObjectMarker(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("A prefix used to restrict the results returned when listing objects.")]
	[DefaultValue("")]
	public string ObjectPrefix {
		get {
			try {
				return obj.get_ObjectPrefix();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_ObjectPrefix(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("A collection of objects.")]
	public S3ObjectList Objects {
		get {
			try {
				return new S3ObjectList(obj.get_Objects(), true);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Other headers as determined by the user (optional).")]
	[DefaultValue("")]
	public string OtherHeaders {
		get {
			try {
				return obj.get_OtherHeaders();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_OtherHeaders(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Determines if local files are overwritten.")]
	[DefaultValue(false)]
	public bool Overwrite {
		get {
			try {
				return obj.get_Overwrite();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Overwrite(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Read-only; each read wraps the engine's current header collection in a new HeaderList.
	/// </summary>
	[Category("Linode")]
	[Description("Collection of headers returned from the last request.")]
	public HeaderList ParsedHeaders {
		get {
			try {
				return new HeaderList(obj.get_ParsedHeaders(), true);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("A marker indicating what page of parts to return next.")]
	[DefaultValue("")]
	public string PartMarker {
		get {
			try {
				return obj.get_PartMarker();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_PartMarker(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("A collection of multipart upload parts.")]
	public S3PartList Parts {
		get {
			try {
				return new S3PartList(obj.get_Parts(), true);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Follows the Firewall pattern: a new Proxy for each non-null read, Unwrap on write, and null
	/// kept as null.
	/// </summary>
	[Category("Linode")]
	[Description("A set of properties related to proxy access.")]
	public Proxy Proxy {
		get {
			try {
				ProxyCredential val = obj.get_Proxy();
				return val != null ? new Proxy(val) : null;
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Proxy(value != null ? value.Unwrap() : null);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}
	/// <summary>
	/// Same null test as ShouldSerializeFirewall, so a designer writes Proxy out only while one is
	/// set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeProxy() {
		return this.Proxy != null;
	}

	[Category("Linode")]
	[Description("Additional query parameters to be included in the request.")]
	public QueryParamList QueryParams {
		get {
			try {
				return new QueryParamList(obj.get_QueryParams(), false);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The range of bytes to request.")]
	[DefaultValue("")]
	public string Range {
		get {
			try {
				return obj.get_Range();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Range(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The region the component will make requests against.")]
	[DefaultValue("us-east-1")]
	public string Region {
		get {
			try {
				return obj.get_Region();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Region(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The secret key to use for authentication.")]
	[DefaultValue("")]
	public string SecretKey {
		get {
			try {
				return obj.get_SecretKey();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_SecretKey(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// The certificate properties follow the Firewall pattern: a new Certificate for each non-null
	/// read, Unwrap on write, and null kept as null.
	/// </summary>
	[Category("Linode")]
	[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		get {
			try {
				CertificateData val = obj.get_SSLAcceptServerCert();
				return val != null ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_SSLAcceptServerCert(value != null ? value.Unwrap() : null);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}
	/// <summary>
	/// Lets a designer persist an accepted server certificate only while one is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() {
		return SSLAcceptServerCert != null;
	}

	[Category("Linode")]
	[Description("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		get {
			try {
				CertificateData val = obj.get_SSLCert();
				return val != null ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_SSLCert(value != null ? value.Unwrap() : null);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() {
		return SSLCert != null;
	}

	[Category("Linode")]
	[Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
			try {
				CertificateData val = obj.get_SSLServerCert();
				return val != null ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}
	/// <summary>
	/// Always returns false. SSLServerCert has no setter, so a certificate taken from the last
	/// connection must never be written into designer code.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() {
		return false;
	}

	/// <summary>
	/// The literal 0L is needed because DefaultValueAttribute compares values with Equals. A boxed
	/// int 0 would not equal the property's boxed long 0, and the designer would then treat every
	/// value as changed.
	/// </summary>
	[Category("Linode")]
	[Description("The byte offset from which to resume the upload or download.")]
	[DefaultValue(0L)]
	public long StartByte {
		get {
			try {
				return obj.get_StartByte();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_StartByte(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	/// <summary>
	/// Forwarded as given with no range check here, so zero or negative values reach the engine
	/// unchanged. The constructor seeds 60, matching this DefaultValue.
	/// </summary>
	[Category("Linode")]
	[Description("A timeout for the component.")]
	[DefaultValue(60)]
	public int Timeout {
		get {
			try {
				return obj.get_Timeout();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_Timeout(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Determines which style request to use.")]
	[DefaultValue(true)]
	public bool UseVirtualHosting {
		get {
			try {
				return obj.get_UseVirtualHosting();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_UseVirtualHosting(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("The object version to make requests against.")]
	[DefaultValue("")]
	public string VersionId {
		get {
			try {
				return obj.get_VersionId();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_VersionId(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("Controls whether versioning is enabled for the currently selected bucket.")]
	[DefaultValue(false)]
	public bool VersioningEnabled {
		get {
			try {
				return obj.get_VersioningEnabled();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_VersioningEnabled(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}

	[Category("Linode")]
	[Description("A marker indicating what page of object versions to return next.")]
	[DefaultValue("")]
	public string VersionMarker {
		get {
			try {
				return obj.get_VersionMarker();
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
		set {
			try {
				obj.set_VersionMarker(value);
			}
			catch (EngineException e) {
				throw new ZenleRixLinodeException(e);
			}
		}
	}
	#endregion
	#region Linode Methods

	/// <summary>
	/// Typical synchronous method: on the calling thread it runs the license check once per
	/// instance, guarded by rtk_pass, and then calls the engine directly. It neither reads nor
	/// changes asyncMethodName, so it can run while an async task is still outstanding.
	/// </summary>
	public void AbortMultipartUpload(string objectName, string uploadId) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.AbortMultipartUpload(objectName, uploadId);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	/// <summary>
	/// Typical async method: the license check and the busy test run synchronously on the caller's
	/// thread, so the InvalidOperationException is thrown directly and not through the task.
	/// Example: calling CreateBucketAsync while this task runs throws with a message naming
	/// 'AbortMultipartUploadAsync'.
	/// </summary>
	public System.Threading.Tasks.Task AbortMultipartUploadAsync(string objectName, string uploadId)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		// The slot is claimed before Task.Run schedules the work, so a second async call made
		// right after this one already sees it as busy.
		asyncMethodName = "AbortMultipartUploadAsync";
		return System.Threading.Tasks.Task.Run(() => {
			// The EngineException is captured instead of rethrown, so the returned task completes
			// successfully even when the request fails. Any other exception type escapes the
			// delegate and faults the task, but the finally block still clears the slot.
			EngineException ex = null;
			try {
				obj.AbortMultipartUpload(objectName, uploadId);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				// Cleared before the Completed event is raised, so a Completed handler can start
				// the next async call without hitting the busy test.
				asyncMethodName = "";
				// With no Completed subscriber, a caller awaiting the task cannot tell success
				// from an EngineException failure.
				if (AbortMultipartUploadCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					// On success the args keep their default error fields; only a captured
					// exception fills them in.
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					AbortMultipartUploadCompleted( this, er );
				}
			}
		});
	}

	public void AddMetadata(string name, string value) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.AddMetadata(name, value);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task AddMetadataAsync(string name, string value)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "AddMetadataAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.AddMetadata(name, value);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (AddMetadataCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					AddMetadataCompleted( this, er );
				}
			}
		});
	}

	public void AddQueryParam(string name, string value) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.AddQueryParam(name, value);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "AddQueryParamAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.AddQueryParam(name, value);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (AddQueryParamCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					AddQueryParamCompleted( this, er );
				}
			}
		});
	}

	/// <summary>
	/// Returns the engine's answer directly; an EngineException becomes ZenleRixLinodeException
	/// instead of false.
	/// </summary>
	public Boolean BucketExists() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.BucketExists();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task<Boolean> BucketExistsAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "BucketExistsAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			// Starts as false and is replaced only on success, so a failed request also yields
			// false. The Completed event's error fields are the only way to tell a failure from a
			// bucket that does not exist.
			bool returnValue = false;
			try {
				returnValue = obj.BucketExists();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (BucketExistsCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					BucketExistsCompleted( this, er );
				}
			}
			// Returned after the finally block has run, so the Completed event fires before the
			// task's result becomes available.
			return returnValue;
		});
	}

	public void CompleteMultipartUpload(string objectName, string uploadId) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.CompleteMultipartUpload(objectName, uploadId);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task CompleteMultipartUploadAsync(string objectName, string uploadId)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CompleteMultipartUploadAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.CompleteMultipartUpload(objectName, uploadId);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (CompleteMultipartUploadCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					CompleteMultipartUploadCompleted( this, er );
				}
			}
		});
	}

		/// <summary>
		/// Four exact, case-sensitive keys are answered before the license gate: NodeID from
		/// NodeInfo, two fixed build strings, and LicenseInfo from LicenseManager. Every other key
		/// requires the license check and goes to the engine. Example: Config("MajorVersion")
		/// returns "20" without touching the engine, while Config("majorversion") is forwarded.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") {
				return NodeInfo.get_InstanceID();
			} else if (configurationString == "BuildInfo") {
				return "20.0.8223";
			} else if (configurationString == "MajorVersion") {
				return "20";
			} else if (configurationString == "LicenseInfo") {
				// Uses the rtk field, not the RuntimeLicense getter, so no runtime key is looked
				// up here and rtk may be null.
				return App.Crypto.LicenseManager.GetLicenseInfo(80, typeof(Linode), rtk, "");
			}
	    if (!rtk_pass) {
			DoLicenseCheck();	
			rtk_pass = true;	
		}

		try {
		    return obj.Config(configurationString);
	    }
	    catch (EngineException ex) {
		throw new ZenleRixLinodeException(ex);
	    }
	}
	public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.CopyObject(srcObjectName, destBucket, destObjectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task CopyObjectAsync(string srcObjectName, string destBucket, string destObjectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CopyObjectAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.CopyObject(srcObjectName, destBucket, destObjectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (CopyObjectCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					CopyObjectCompleted( this, er );
				}
			}
		});
	}

	public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task CopyPartAsync(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CopyPartAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (CopyPartCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					CopyPartCompleted( this, er );
				}
			}
		});
	}

	public void CreateBucket() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.CreateBucket();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task CreateBucketAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CreateBucketAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.CreateBucket();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (CreateBucketCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					CreateBucketCompleted( this, er );
				}
			}
		});
	}

	public void CreateObject(string objectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.CreateObject(objectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task CreateObjectAsync(string objectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CreateObjectAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.CreateObject(objectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (CreateObjectCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					CreateObjectCompleted( this, er );
				}
			}
		});
	}

	public void DeleteBucket() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.DeleteBucket();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task DeleteBucketAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DeleteBucketAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.DeleteBucket();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (DeleteBucketCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					DeleteBucketCompleted( this, er );
				}
			}
		});
	}

	public void DeleteObject(string objectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.DeleteObject(objectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task DeleteObjectAsync(string objectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DeleteObjectAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.DeleteObject(objectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (DeleteObjectCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					DeleteObjectCompleted( this, er );
				}
			}
		});
	}

	/// <summary>
	/// Has no async counterpart; this wrapper adds only the license gate and the exception
	/// translation.
	/// </summary>
	public void DoEvents() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.DoEvents();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public String GetBucketLocation() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.GetBucketLocation();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task<String> GetBucketLocationAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetBucketLocationAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			// Starts as null and stays null when the request fails, so code awaiting the task must
			// handle a null location. GetLinkAsync and StartMultipartUploadAsync follow the same
			// rule.
			string returnValue = null;
			try {
				returnValue = obj.GetBucketLocation();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (GetBucketLocationCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					GetBucketLocationCompleted( this, er );
				}
			}
			return returnValue;
		});
	}

	/// <summary>
	/// expires is forwarded as an int with no range check here, so its unit and valid range are set
	/// by the engine.
	/// </summary>
	public String GetLink(string objectName, int expires) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.GetLink(objectName, expires);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task<String> GetLinkAsync(string objectName, int expires)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetLinkAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			string returnValue = null;
			try {
				returnValue = obj.GetLink(objectName, expires);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (GetLinkCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					GetLinkCompleted( this, er );
				}
			}
			return returnValue;
		});
	}

	public void GetObject(string objectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.GetObject(objectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task GetObjectAsync(string objectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetObjectAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.GetObject(objectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (GetObjectCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					GetObjectCompleted( this, er );
				}
			}
		});
	}

	public void GetObjectInfo(string objectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.GetObjectInfo(objectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task GetObjectInfoAsync(string objectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetObjectInfoAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.GetObjectInfo(objectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (GetObjectInfoCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					GetObjectInfoCompleted( this, er );
				}
			}
		});
	}

	/// <summary>
	/// Also license-gated, so the first Interrupt on an instance may run the check before anything
	/// is forwarded. It does not touch asyncMethodName; an interrupted async call frees the slot in
	/// its own finally block.
	/// </summary>
	public void Interrupt() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.Interrupt();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public void ListBuckets() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.ListBuckets();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task ListBucketsAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListBucketsAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ListBuckets();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (ListBucketsCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					ListBucketsCompleted( this, er );
				}
			}
		});
	}

	public void ListMultipartUploads() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.ListMultipartUploads();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task ListMultipartUploadsAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListMultipartUploadsAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ListMultipartUploads();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (ListMultipartUploadsCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					ListMultipartUploadsCompleted( this, er );
				}
			}
		});
	}

	public void ListObjects() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.ListObjects();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task ListObjectsAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListObjectsAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ListObjects();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (ListObjectsCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					ListObjectsCompleted( this, er );
				}
			}
		});
	}

	public void ListParts(string objectName, string uploadId) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.ListParts(objectName, uploadId);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task ListPartsAsync(string objectName, string uploadId)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListPartsAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ListParts(objectName, uploadId);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (ListPartsCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					ListPartsCompleted( this, er );
				}
			}
		});
	}

	public void ListVersions() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.ListVersions();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task ListVersionsAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListVersionsAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ListVersions();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (ListVersionsCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					ListVersionsCompleted( this, er );
				}
			}
		});
	}

	/// <summary>
	/// Affects only engine state: rtk, rtk_pass and asyncMethodName keep their values across a
	/// Reset.
	/// </summary>
	public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.Reset();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public void ResetHeaders() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.ResetHeaders();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	/// <summary>
	/// httpMethod, objectName and requestBody are forwarded without checks, so a null requestBody
	/// reaches the engine as null.
	/// </summary>
	public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.SendCustomRequest(httpMethod, objectName, requestBody);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string objectName, string requestBody)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "SendCustomRequestAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.SendCustomRequest(httpMethod, objectName, requestBody);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (SendCustomRequestCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					SendCustomRequestCompleted( this, er );
				}
			}
		});
	}

	/// <summary>
	/// The caller's stream is adapted by StreamAdapter.Wrap before the engine sees it. Nothing in
	/// this class disposes the caller's stream, including MyDispose, which releases only the
	/// engine.
	/// </summary>
	public void SetDownloadStream(System.IO.Stream downloadStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	/// <summary>
	/// Adapted in the same way as SetDownloadStream before it is handed to the engine.
	/// </summary>
	public void SetUploadStream(System.IO.Stream uploadStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	/// <summary>
	/// Returns the engine's string result unchanged; the async variant returns null instead when
	/// the request fails.
	/// </summary>
	public String StartMultipartUpload(string objectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.StartMultipartUpload(objectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task<String> StartMultipartUploadAsync(string objectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "StartMultipartUploadAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			string returnValue = null;
			try {
				returnValue = obj.StartMultipartUpload(objectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (StartMultipartUploadCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					StartMultipartUploadCompleted( this, er );
				}
			}
			return returnValue;
		});
	}

	public void UpdateBucketACL() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.UpdateBucketACL();
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task UpdateBucketACLAsync()  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UpdateBucketACLAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.UpdateBucketACL();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (UpdateBucketACLCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					UpdateBucketACLCompleted( this, er );
				}
			}
		});
	}

	public void UpdateObjectACL(string objectName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.UpdateObjectACL(objectName);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task UpdateObjectACLAsync(string objectName)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UpdateObjectACLAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.UpdateObjectACL(objectName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (UpdateObjectACLCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					UpdateObjectACLCompleted( this, er );
				}
			}
		});
	}

	/// <summary>
	/// partNumber and uploadId are forwarded without checks; the engine decides whether the part
	/// number is acceptable.
	/// </summary>
	public void UploadPart(string objectName, int partNumber, string uploadId) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			obj.UploadPart(objectName, partNumber, uploadId);
		}
		catch (EngineException ex) {
			throw new ZenleRixLinodeException(ex);
		}
	}

	public System.Threading.Tasks.Task UploadPartAsync(string objectName, int partNumber, string uploadId)  {
		if (!rtk_pass) {
		  DoLicenseCheck();
		  rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UploadPartAsync";
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.UploadPart(objectName, partNumber, uploadId);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";
				if (UploadPartCompleted != null) {
					LinodeAsyncCompletedEventArgs er = new LinodeAsyncCompletedEventArgs();
					if (ex != null) {
						er._ErrorCode = ex.GetCode();
						er._Description = ex.GetMessage();
					}
					UploadPartCompleted( this, er );
				}
			}
		});
	}
	#endregion

	#region Linode Event Args
	/// <summary>
	/// Every *Completed delegate uses LinodeAsyncCompletedEventArgs, so one handler method can be
	/// attached to several Completed events and read the same error fields.
	/// </summary>
	public delegate void OnAbortMultipartUploadCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnAddMetadataCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnAddQueryParamCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnBucketExistsCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	/// <summary>
	/// The Fire* methods always pass this component as sender, together with an args type specific
	/// to the event.
	/// </summary>
	public delegate void OnBucketListHandler(object sender, LinodeBucketListEventArgs e);
	public delegate void OnCompleteMultipartUploadCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnCopyObjectCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnCopyPartCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnCreateBucketCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnCreateObjectCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnDeleteBucketCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnDeleteObjectCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnEndTransferHandler(object sender, LinodeEndTransferEventArgs e);
	public delegate void OnErrorHandler(object sender, LinodeErrorEventArgs e);
	public delegate void OnFragmentCompleteHandler(object sender, LinodeFragmentCompleteEventArgs e);
	public delegate void OnGetBucketLocationCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnGetLinkCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnGetObjectCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnGetObjectInfoCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnHeaderHandler(object sender, LinodeHeaderEventArgs e);
	public delegate void OnListBucketsCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnListMultipartUploadsCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnListObjectsCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnListPartsCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnListVersionsCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnLogHandler(object sender, LinodeLogEventArgs e);
	public delegate void OnMetadataListHandler(object sender, LinodeMetadataListEventArgs e);
	public delegate void OnObjectListHandler(object sender, LinodeObjectListEventArgs e);
	public delegate void OnPartListHandler(object sender, LinodePartListEventArgs e);
	public delegate void OnPrefixListHandler(object sender, LinodePrefixListEventArgs e);
	public delegate void OnProgressHandler(object sender, LinodeProgressEventArgs e);
	public delegate void OnSSLServerAuthenticationHandler(object sender, LinodeSSLServerAuthenticationEventArgs e);
	public delegate void OnSSLStatusHandler(object sender, LinodeSSLStatusEventArgs e);
	public delegate void OnSendCustomRequestCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnStartMultipartUploadCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnStartTransferHandler(object sender, LinodeStartTransferEventArgs e);
	public delegate void OnTransferHandler(object sender, LinodeTransferEventArgs e);
	public delegate void OnUpdateBucketACLCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnUpdateObjectACLCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	public delegate void OnUploadPartCompletedHandler(object sender, LinodeAsyncCompletedEventArgs e);
	#endregion
}
}
