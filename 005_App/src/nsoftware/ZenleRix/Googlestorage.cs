/*
 * Wraps an internal cloud-storage engine (CloudStorageConfiguration, held in obj) as a
 * designer-friendly Component for bucket and object operations. Engine-backed properties and
 * operations forward to that engine and turn any EngineException into
 * ZenleRixGooglestorageException, so callers deal with one error type. The public Fire methods
 * take callback arguments, pack them into event-args objects stamped with the engine's current
 * charset, and raise the matching event; if a handler throws, the error is reported through
 * OnError and then handed to the engine's RaiseError. Before the first operation, each instance
 * runs a one-time license check. Every Async variant does the same engine call inside Task.Run,
 * rejects a second async call while one is running, and raises a per-operation Completed event
 * that carries any engine error. Callers normally set properties such as Authorization, ProjectId
 * and Bucket first, then call an operation, then read results from properties or list events.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using App.Crypto;
using LicenseManager = App.Crypto.LicenseManager;
using LicenseException = App.Crypto.LicenseException;
using SharedCore;
namespace nsoftware.ZenleRix{
/// <summary>
/// Deriving from Component lets the class sit on a design surface and be released through the
/// standard Dispose(bool) override below. Every storage setting lives in the engine. The class
/// keeps only the license key and flag, the async reentry guard and an optional context object.
/// </summary>
public class Googlestorage : Component, IGooglestorageEvents, IAsyncOperations, IAsyncComponent, IComponentConfig {
  
    /// <summary>
    /// This is the single engine instance that holds every setting and performs every request. The
    /// string constructor creates it and MyDispose releases it, so nothing here may touch it after
    /// Dispose.
    /// </summary>
    private CloudStorageConfiguration obj;
    /// <summary>
    /// This lock object must exist before the engine, because the engine's constructor receives it.
    /// The SyncRoot property reads and replaces the engine's own sync root through the engine's
    /// getter and setter, not through this field.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Holds the runtime license key. The string constructor or the RuntimeLicense setter can fill
    /// it, and the RuntimeLicense getter can fill it lazily. DoLicenseCheck and
    /// Config("LicenseInfo") pass it to LicenseManager. It may be null.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Set to true once the first license check has run, so later calls skip it. It becomes true
    /// whether or not the check raised a LicenseException, because DoLicenseCheck catches that
    /// exception instead of rethrowing it.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// Only the object-context constructor assigns this field, after the engine and its defaults
    /// already exist.
    /// </summary>
    private object uiContext;
    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;

  /// <summary>
  /// Chains to the string constructor with an empty key. That skips the immediate license check, so
  /// the check waits until the first licensed call.
  /// </summary>
  public Googlestorage() : this("") {}

  /// <summary>
  /// Uses the same chaining as the parameterless constructor, then stores the supplied context
  /// after the engine is built and configured.
  /// </summary>
  public Googlestorage(object context) : this("") {
    uiContext = context;
  }

  // A variable used to detect reentrant calls to async methods.

  private string asyncMethodName = "";

  /// <summary>
  /// Builds the engine and writes its starting values. A non-empty key is checked here at once; an
  /// empty or null key leaves the check to the first operation or to a Config call whose key is not
  /// one of the built-in ones.
  /// </summary>
  public Googlestorage(string rtk) {
    // Any EngineException raised while creating or configuring the engine is caught and ignored,
    // so the constructor still returns and the license step below still runs.
    try {
      syncObj = new object();
      // Passing this component gives the engine a back reference. syncObj is passed too, so the
      // engine shares the lock created on the line above.
      obj = new CloudStorageConfiguration(this, syncObj);
      // The defaults are written explicitly. Region "us", Timeout 60, Overwrite false and the
      // empty strings match the DefaultValue attributes on those properties, so a designer sees a
      // fresh component as unchanged.
      obj.SetAccessPolicy(0);
      obj.SetAuthorization("");
      obj.SetBucket("");
      obj.SetEncryptionAlgorithm(0);
      obj.SetFollowRedirects(0);
      obj.SetLocalFile("");
      obj.SetOverwrite(false);
      obj.SetProjectId("");
      obj.SetRegion("us");
      obj.SetTimeout(60);
    }
    catch (EngineException) { }

    // Only a non-empty key triggers a check here. After it, rtk_pass is set to true, so later
    // calls do not check again with the same key.
    if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  }

  /// <summary>
  /// Disposes the engine. Dispose(bool) calls it no matter whether disposing is true or false.
  /// </summary>
  private void MyDispose() {
    obj.Dispose();
  }

  /// <summary>
  /// The finally block makes sure the base Component is disposed even if the engine's Dispose
  /// throws. That exception still propagates once base disposal has run.
  /// </summary>
  protected override void Dispose(bool disposing) {
    try {
      MyDispose();
    }
    finally {
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Asks LicenseManager to validate rtk for this type. A LicenseException is not rethrown: its
  /// message and a fixed caption go to ShowTrialDialog and rtk_pass is set, so no licensing
  /// exception reaches the caller of an operation.
  /// </summary>
  private void DoLicenseCheck() {
    try {
      LicenseManager.CheckLicense(48, typeof(Googlestorage), rtk);
    }
    catch (LicenseException ce) {
      String caption = "ZenleRix 2020 (Googlestorage)";
      String msg = ce.Message;
      ShowTrialDialog(msg, caption);
      rtk_pass = true;
    }
  }

  private void ShowTrialDialog(String error, String title) {
  }

  #region Properties

  [DefaultValue("")]
  [Category("GoogleStorage")]
  [Description("Runtime license key (derived automatically from the development license).")]

  public string RuntimeLicense {
    // A stored non-empty key is returned at once. Otherwise the getter asks LicenseManager to
    // derive one and stores the result in rtk, so later reads reuse it.
    get {
      if (rtk != null && rtk.Length > 0) {
        return rtk;
      }
      try {
        // ci must be definitely assigned before being passed by ref. The value LicenseManager
        // writes back into it is not used here.
        int ci = 0;
        rtk = LicenseManager.GetRuntimeLicense(48, typeof(Googlestorage), ref ci);
      }
      catch (System.Exception) {
      }
      if (rtk != null) {
        return rtk;
      }
      return "";
    }

    // A null or empty value leaves the current key unchanged. Any other value replaces it.
    set {
      if (value != null && value.Length > 0) {
        rtk = value;
      }
      // "-" clears the key. It first passes the non-empty test above and is stored, then this
      // branch resets rtk to null. The next read of RuntimeLicense asks LicenseManager again.
      if (value == "-") {
        rtk = null;
      }
    }
  }

  [DefaultValue("ZenleRix 2020 - www.nsoftware.example")]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About {
    // The getter returns a fixed build string. The setter discards whatever it is given, so a
    // value persisted by a designer has no effect.
    get { return "ZenleRix 2020 [Build 8223]"; }
    set { }
  }
  #endregion



  #region Events

  [Description("Fires once for each bucket returned when listing buckets.")]
  public event OnBucketListHandler OnBucketList;
  public delegate void OnBucketListHandler(object sender, GooglestorageBucketListEventArgs e);
  /// <summary>
  /// Shared pattern for every Fire method: when no handler is subscribed, it returns without
  /// building args. Otherwise it copies the engine's charset and the arguments into a fresh args
  /// object and invokes the event. A handler exception is wrapped with code -1 and the event name,
  /// sent to OnError, then passed to the engine.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
    if (OnBucketList != null) {
      GooglestorageBucketListEventArgs e = new GooglestorageBucketListEventArgs();

      // The charset is read from the engine on every raise, so each args object reflects the
      // setting in effect when the event fires, not when the handler was attached.
      e.Charset = obj.GetCharset();
      e._BucketName = bucketName;
      e._CreationDate = creationDate;
      e._OwnerId = ownerId;
      e._OwnerName = ownerName;
      try {
        OnBucketList(this, e);
      }
      catch(System.Exception iee) {
        // Code -1 marks a failure in user handler code, not one coming from the engine. The
        // message names the event so the source can be told apart in OnError.
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the BucketList event handler: " + iee.Message);
        // OnError is raised before RaiseError, so subscribers see the handler failure before the
        // engine receives it.
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fired when a document finishes transferring.")]
  public event OnEndTransferHandler OnEndTransfer;
  public delegate void OnEndTransferHandler(object sender, GooglestorageEndTransferEventArgs e);
  /// <summary>
  /// Raises OnEndTransfer with the direction value passed in unchanged. This method does not
  /// interpret the integer; it only copies it into the args.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndTransfer(int direction) {
    if (OnEndTransfer != null) {
      GooglestorageEndTransferEventArgs e = new GooglestorageEndTransferEventArgs();

      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        OnEndTransfer(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the EndTransfer event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, GooglestorageErrorEventArgs e);
  /// <summary>
  /// Raises OnError with the code and description as given. Unlike the other Fire methods, a
  /// failing handler here is not passed to ReportEventError, because that would raise OnError again
  /// from inside a failing OnError handler. The wrapped exception goes only to the engine.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      GooglestorageErrorEventArgs e = new GooglestorageErrorEventArgs();

      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the Error event handler: " + iee.Message);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fired every time a header line comes in.")]
  public event OnHeaderHandler OnHeader;
  public delegate void OnHeaderHandler(object sender, GooglestorageHeaderEventArgs e);
  /// <summary>
  /// Raises OnHeader once per call with a single field and value pair. A response with several
  /// headers needs one call per header.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireHeader(string field, string value) {
    if (OnHeader != null) {
      GooglestorageHeaderEventArgs e = new GooglestorageHeaderEventArgs();

      e.Charset = obj.GetCharset();
      e._Field = field;
      e._Value = value;
      try {
        OnHeader(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the Header event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fires once for each log message.")]
  public event OnLogHandler OnLog;
  public delegate void OnLogHandler(object sender, GooglestorageLogEventArgs e);
  /// <summary>
  /// Raises OnLog. The log level and the type string are copied through untouched, so any filtering
  /// by level is up to the handler.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireLog(int logLevel, string message, string logType) {
    if (OnLog != null) {
      GooglestorageLogEventArgs e = new GooglestorageLogEventArgs();

      e.Charset = obj.GetCharset();
      e._LogLevel = logLevel;
      e._Message = message;
      e._LogType = logType;
      try {
        OnLog(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the Log event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
  public event OnMetadataListHandler OnMetadataList;
  public delegate void OnMetadataListHandler(object sender, GooglestorageMetadataListEventArgs e);
  /// <summary>
  /// Raises OnMetadataList with one name and value pair per call, using the same charset stamping
  /// and handler-error wrapping as the other events.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireMetadataList(string name, string value) {
    if (OnMetadataList != null) {
      GooglestorageMetadataListEventArgs e = new GooglestorageMetadataListEventArgs();

      e.Charset = obj.GetCharset();
      e._Name = name;
      e._Value = value;
      try {
        OnMetadataList(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the MetadataList event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
  public event OnObjectListHandler OnObjectList;
  public delegate void OnObjectListHandler(object sender, GooglestorageObjectListEventArgs e);
  /// <summary>
  /// Raises OnObjectList with every attribute of one listed entry. The same signature covers plain
  /// objects, versions and uploads, so fields that do not apply to an entry arrive as whatever
  /// values the caller passed. The two booleans and the size are copied without any checks.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireObjectList(string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
    if (OnObjectList != null) {
      GooglestorageObjectListEventArgs e = new GooglestorageObjectListEventArgs();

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
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the ObjectList event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fires once for each common prefix returned when listing objects.")]
  public event OnPrefixListHandler OnPrefixList;
  public delegate void OnPrefixListHandler(object sender, GooglestoragePrefixListEventArgs e);
  /// <summary>
  /// Raises OnPrefixList with a single prefix string per call.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePrefixList(string prefix) {
    if (OnPrefixList != null) {
      GooglestoragePrefixListEventArgs e = new GooglestoragePrefixListEventArgs();

      e.Charset = obj.GetCharset();
      e._Prefix = prefix;
      try {
        OnPrefixList(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the PrefixList event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fires during an upload or download to indicate transfer progress.")]
  public event OnProgressHandler OnProgress;
  public delegate void OnProgressHandler(object sender, GooglestorageProgressEventArgs e);
  /// <summary>
  /// Raises OnProgress. percentDone arrives already computed, and this method does no arithmetic,
  /// so it is not checked against the other two values. For example, 512 of 2048 bytes with
  /// percentDone 30 is passed on exactly as given.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
    if (OnProgress != null) {
      GooglestorageProgressEventArgs e = new GooglestorageProgressEventArgs();

      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._TotalBytes = totalBytes;
      e._PercentDone = percentDone;
      try {
        OnProgress(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the Progress event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLServerAuthenticationHandler(object sender, GooglestorageSSLServerAuthenticationEventArgs e);
  /// <summary>
  /// Raises OnSSLServerAuthentication. accept works as an in/out cell: element 0 carries the
  /// current decision in and the handler's decision back out, so the caller must pass an array with
  /// at least one element. The encoded certificate bytes are handed over as the same array
  /// reference.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      GooglestorageSSLServerAuthenticationEventArgs e = new GooglestorageSSLServerAuthenticationEventArgs();

      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      // The handler starts from the caller's current decision, so leaving Accept untouched keeps
      // that decision.
      e._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
      // The result is written back after the try/catch, so it is copied even when the handler
      // threw. In that case it holds whatever Accept was set to before the exception.
      accept[0] = e._Accept;
    }
  }

  [Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSSLStatusHandler(object sender, GooglestorageSSLStatusEventArgs e);
  /// <summary>
  /// Raises OnSSLStatus with one message per call.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      GooglestorageSSLStatusEventArgs e = new GooglestorageSSLStatusEventArgs();

      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        OnSSLStatus(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the SSLStatus event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fired when a document starts transferring (after the headers).")]
  public event OnStartTransferHandler OnStartTransfer;
  public delegate void OnStartTransferHandler(object sender, GooglestorageStartTransferEventArgs e);
  /// <summary>
  /// Raises OnStartTransfer with the direction value unchanged. It is the counterpart of
  /// FireEndTransfer.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartTransfer(int direction) {
    if (OnStartTransfer != null) {
      GooglestorageStartTransferEventArgs e = new GooglestorageStartTransferEventArgs();

      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        OnStartTransfer(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the StartTransfer event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  [Description("Fired while a document transfers (delivers document).")]
  public event OnTransferHandler OnTransfer;
  public delegate void OnTransferHandler(object sender, GooglestorageTransferEventArgs e);
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
    if (OnTransfer != null) {
      GooglestorageTransferEventArgs e = new GooglestorageTransferEventArgs();

      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
      try {
        OnTransfer(this, e);
      }
      catch(System.Exception iee) {
        EngineException ex = new EngineException(iee, -1, "An unhandled error occurred in the Transfer event handler: " + iee.Message);
        ReportEventError(ex);
        obj.RaiseError(ex);
      }
    }
  }

  /// <summary>
  /// Turns a wrapped handler exception into an OnError raise using the exception's code and
  /// description. Unlike FireError, this call is not inside a try, so an exception from the OnError
  /// handler leaves the calling Fire method before RaiseError runs.
  /// </summary>
  private void ReportEventError(EngineException ce) {
    if (OnError != null) {
      GooglestorageErrorEventArgs e = new GooglestorageErrorEventArgs();
      e._ErrorCode = ce.GetCode();
      e._Description = ce.GetDescription();
      OnError(this, e);
    }
  }

  #endregion

  #region Async Event Handlers

  /// <summary>
  /// Completed events for the Async methods, one per operation, all using
  /// GooglestorageAsyncCompletedEventArgs. They fire on the thread-pool thread that runs the Task,
  /// not on the thread that started the call.
  /// </summary>
  public delegate void OnAddMetadataCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnAddMetadataCompletedHandler AddMetadataCompleted;
  public delegate void OnAddQueryParamCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
  public delegate void OnBucketExistsCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnBucketExistsCompletedHandler BucketExistsCompleted;
  public delegate void OnComposeObjectsCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnComposeObjectsCompletedHandler ComposeObjectsCompleted;
  public delegate void OnCopyObjectCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnCopyObjectCompletedHandler CopyObjectCompleted;
  public delegate void OnCreateBucketCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnCreateBucketCompletedHandler CreateBucketCompleted;
  public delegate void OnCreateObjectCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnCreateObjectCompletedHandler CreateObjectCompleted;
  public delegate void OnDeleteBucketCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnDeleteBucketCompletedHandler DeleteBucketCompleted;
  public delegate void OnDeleteObjectCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnDeleteObjectCompletedHandler DeleteObjectCompleted;
  public delegate void OnGetBucketLocationCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnGetBucketLocationCompletedHandler GetBucketLocationCompleted;
  public delegate void OnGetObjectCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnGetObjectCompletedHandler GetObjectCompleted;
  public delegate void OnGetObjectInfoCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnGetObjectInfoCompletedHandler GetObjectInfoCompleted;
  public delegate void OnListBucketsCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnListBucketsCompletedHandler ListBucketsCompleted;
  public delegate void OnListObjectsCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnListObjectsCompletedHandler ListObjectsCompleted;
  public delegate void OnListVersionsCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnListVersionsCompletedHandler ListVersionsCompleted;
  public delegate void OnSendCustomRequestCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
  public delegate void OnUpdateBucketACLCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnUpdateBucketACLCompletedHandler UpdateBucketACLCompleted;
  public delegate void OnUpdateObjectACLCompletedHandler(object sender, GooglestorageAsyncCompletedEventArgs e);
  public event OnUpdateObjectACLCompletedHandler UpdateObjectACLCompleted;

  #endregion

  #region Public Methods

  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
    // SyncRoot is forwarded straight to the engine, with none of the EngineException wrapping that
    // the other properties use.
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }
  [Category("GoogleStorage")]
  [Description("The canned access policy to apply to a bucket or object.")]
  [DefaultValue(GooglestorageAccessPolicies.ptPrivate)]
  public GooglestorageAccessPolicies AccessPolicy  {
    get {
      try {
        // The engine stores the policy as an int and the enum is cast both ways. Neither the
        // getter nor the setter checks the range here; any limits are up to the engine.
        return (GooglestorageAccessPolicies) obj.GetAccessPolicy();
      }
      catch (EngineException ex){
        // Every accessor and method turns EngineException into ZenleRixGooglestorageException,
        // so callers catch a single type. Other exception types pass through unwrapped.
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetAccessPolicy((int) value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("OAuth 2.0 Authorization Token.")]
  [DefaultValue("")]
  public string Authorization  {
    get {
      try {
        // The token is passed through unchanged, with no trimming or null handling in this
        // wrapper.
        return obj.GetAuthorization();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetAuthorization(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Selects a bucket.")]
  [DefaultValue("")]
  public string Bucket  {
    get {
      try {
        // Holds the current bucket name. Bucket operations that take no bucket parameter, such as
        // CreateBucket or DeleteBucket, get their target from engine state like this.
        return obj.GetBucket();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetBucket(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A collection of buckets.")]
  public GStorageBucketList Buckets  {
    get {
      try {
        // A new GStorageBucketList wrapper is built on every read, so two reads return two
        // distinct wrapper instances over the engine's list.
        return new GStorageBucketList(obj.GetBuckets(), true);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Content disposition to send for an object.")]
  [DefaultValue("")]
  public string ContentDisposition  {
    get {
      try {
        // Forwarded unchanged, like ContentType below.
        return obj.GetContentDisposition();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetContentDisposition(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Content type to send for an object.")]
  [DefaultValue("")]
  public string ContentType  {
    get {
      try {
        return obj.GetContentType();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetContentType(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The encryption algorithm.")]
  [DefaultValue(GooglestorageEncryptionAlgorithms.eaAES)]
  public GooglestorageEncryptionAlgorithms EncryptionAlgorithm  {
    get {
      try {
        // Same int and enum cast scheme as AccessPolicy. No validation happens in this wrapper.
        return (GooglestorageEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetEncryptionAlgorithm((int) value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The encryption password.")]
  [DefaultValue("")]
  public string EncryptionPassword  {
    get {
      try {
        // The password is stored and read back through the engine as plain string values. This
        // wrapper does not transform them.
        return obj.GetEncryptionPassword();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetEncryptionPassword(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A set of properties related to firewall access.")]
  public Firewall Firewall  {
    get {
      try {
        // The engine's FirewallSettings is wrapped in a new Firewall on each read. A null from the
        // engine becomes null here, not an empty wrapper.
        FirewallSettings result = obj.GetFirewall();
        return (result != null) ? new Firewall(result) : null;
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        // The setter unwraps the Firewall back to engine settings, and null clears the value in
        // the engine.
        obj.SetFirewall((value != null) ? value.Unwrap() : null);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  /// <summary>
  /// A designer calls ShouldSerialize methods by naming convention to decide whether to persist a
  /// property. This one persists Firewall only when it is not null. It reads the Firewall getter,
  /// so it can throw the wrapped exception.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {
    return (this.Firewall != null);
  }

  [Category("GoogleStorage")]
  [Description("Determines what happens when the server issues a redirect.")]
  [DefaultValue(GooglestorageFollowRedirects.frNever)]
  public GooglestorageFollowRedirects FollowRedirects  {
    get {
      try {
        // Same enum cast scheme as the other enum properties.
        return (GooglestorageFollowRedirects) obj.GetFollowRedirects();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetFollowRedirects((int) value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The current status of the component.")]
  [DefaultValue(true)]
  public bool Idle  {
    get {
      try {
        // This property is read-only; only the engine changes its value, as operations start and
        // finish.
        return obj.GetIdle();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The location of the local file.")]
  [DefaultValue("")]
  public string LocalFile  {
    get {
      try {
        // The local file path is forwarded unchanged; whether an existing file may be replaced is
        // governed by the separate Overwrite property.
        return obj.GetLocalFile();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetLocalFile(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  [DefaultValue("")]
  public string LocalHost  {
    get {
      try {
        // Forwarded unchanged to the engine.
        return obj.GetLocalHost();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetLocalHost(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A collection of metadata items.")]
  public S3MetadataList Metadata  {
    get {
      try {
        // A new S3MetadataList wrapper is built on each read. AddMetadata is the method form for
        // adding an entry.
        return new S3MetadataList(obj.GetMetadata(), false);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The data that was downloaded, or that should be uploaded.")]
  public byte[] ObjectDataB  {
    get {
      try {
        // The getter returns whatever array the engine hands back.
        return obj.GetObjectData();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        // The setter stores a clone of the caller's array, so later edits to that array do not
        // change the data held by the engine. Null passes through as null.
        obj.SetObjectData((value != null) ?  (byte[]) value.Clone() : null);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Description("The data that was downloaded, or that should be uploaded.")]
  [Category("GoogleStorage")]
  [DefaultValue("")]
  public string ObjectData  {
    get {
      try {
        // This is the string view of the same buffer as ObjectDataB. It is converted with the
        // charset the engine reports at each call, so changing the charset between a set and a get
        // changes the decoded text.
        return TextEncoding.GetString(obj.GetObjectData(), obj.GetCharset());
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetObjectData(TextEncoding.GetBytes(value, obj.GetCharset()));
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }
  /// <summary>
  /// Stores a copy of just a slice of the buffer. For example, offset 2 and length 4 on a 10-byte
  /// array store the bytes at indices 2 to 5. Bounds handling belongs to ByteArrayHelper.CopyRange.
  /// </summary>
  public void SetObjectData(byte[] value, int offset, int length) {
    try {
      obj.SetObjectData(ByteArrayHelper.CopyRange(value, offset, length));
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }


  [Category("GoogleStorage")]
  [Description("The delimiter string to use when listing objects.")]
  [DefaultValue("")]
  public string ObjectDelimiter  {
    get {
      try {
        // Forwarded unchanged. The delimiter, marker and prefix below are separate engine settings
        // that each hold their last assigned value.
        return obj.GetObjectDelimiter();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetObjectDelimiter(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A marker indicating what page of objects to return next.")]
  [DefaultValue("")]
  public string ObjectMarker  {
    get {
      try {
        // The page marker is a plain string held by the engine. This wrapper neither advances nor
        // clears it.
        return obj.GetObjectMarker();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetObjectMarker(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A prefix used to restrict the results returned when listing objects.")]
  [DefaultValue("")]
  public string ObjectPrefix  {
    get {
      try {
        // The prefix is forwarded unchanged to the engine.
        return obj.GetObjectPrefix();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetObjectPrefix(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A collection of objects.")]
  public GStorageObjectList Objects  {
    get {
      try {
        // Like Buckets, each read builds a new GStorageObjectList wrapper over the engine's list.
        return new GStorageObjectList(obj.GetObjects(), false);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Other headers as determined by the user (optional).")]
  [DefaultValue("")]
  public string OtherHeaders  {
    get {
      try {
        // The headers text is passed through as one string without parsing. ResetHeaders is the
        // method that asks the engine to reset header state.
        return obj.GetOtherHeaders();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetOtherHeaders(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Determines if local files are overwritten.")]
  [DefaultValue(false)]
  public bool Overwrite  {
    get {
      try {
        // Forwarded to the engine; the default set in the constructor is false.
        return obj.GetOverwrite();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetOverwrite(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Collection of headers returned from the last request.")]
  public HeaderList ParsedHeaders  {
    get {
      try {
        // Each read returns a new HeaderList wrapper over the headers the engine holds.
        return new HeaderList(obj.GetParsedHeaders(), true);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The Id of the project.")]
  [DefaultValue("")]
  public string ProjectId  {
    get {
      try {
        // Forwarded unchanged; the constructor starts it as an empty string.
        return obj.GetProjectId();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetProjectId(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A set of properties related to proxy access.")]
  public Proxy Proxy  {
    get {
      try {
        // Same null-preserving wrap and unwrap as Firewall, here between ProxyCredential and
        // Proxy.
        ProxyCredential result = obj.GetProxy();
        return (result != null) ? new Proxy(result) : null;
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetProxy((value != null) ? value.Unwrap() : null);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  /// <summary>
  /// The designer persists Proxy only when it is set. The check goes through the getter, so an
  /// engine error surfaces as the wrapped exception.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeProxy() {
    return (this.Proxy != null);
  }

  [Category("GoogleStorage")]
  [Description("Additional query parameters to be included in the request.")]
  public QueryParamList QueryParams  {
    get {
      try {
        // Each read builds a new QueryParamList wrapper. AddQueryParam is the method form for
        // adding one pair.
        return new QueryParamList(obj.GetQueryParams(), false);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The range of bytes to request.")]
  [DefaultValue("")]
  public string Range  {
    get {
      try {
        // The range text is not parsed or validated here; it is passed to the engine exactly as
        // given.
        return obj.GetRange();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetRange(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The location the component will create buckets in.")]
  [DefaultValue("us")]
  public string Region  {
    get {
      try {
        // Starts as "us" from the constructor, matching the DefaultValue attribute.
        return obj.GetRegion();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetRegion(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert  {
    get {
      try {
        // Same wrap and unwrap pattern as the other settings objects, here between CertificateData
        // and Certificate. Null is preserved in both directions.
        CertificateData result = obj.GetSSLAcceptServerCert();
        return (result != null) ? new Certificate(result) : null;
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetSSLAcceptServerCert((value != null) ? value.Unwrap() : null);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {
    // Persisted by a designer only when a certificate is set.
    return (SSLAcceptServerCert != null);
  }

  [Category("GoogleStorage")]
  [Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert  {
    get {
      try {
        // The client certificate uses the same null-preserving wrap and unwrap as
        // SSLAcceptServerCert.
        CertificateData result = obj.GetSSLCert();
        return (result != null) ? new Certificate(result) : null;
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetSSLCert((value != null) ? value.Unwrap() : null);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
    return (SSLCert != null);
  }

  [Category("GoogleStorage")]
  [Description("The server certificate for the last established connection.")]
  public Certificate SSLServerCert  {
    get {
      try {
        // This certificate is read-only here; it is wrapped fresh on each read, and null stays
        // null.
        CertificateData result = obj.GetSSLServerCert();
        return (result != null) ? new Certificate(result) : null;
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {
    // Returns false so a designer never persists this read-only value.
    return false;
  }

  [Category("GoogleStorage")]
  [Description("The byte offset from which to resume the download.")]
  [DefaultValue(0L)]
  public long StartByte  {
    get {
      try {
        // This wrapper keeps the full long range and does no clamping.
        return obj.GetStartByte();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetStartByte(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A timeout for the component.")]
  [DefaultValue(60)]
  public int Timeout  {
    get {
      try {
        // Starts at 60 from the constructor. The setter does no range check; any limits are up to
        // the engine.
        return obj.GetTimeout();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetTimeout(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Whether to use SSL/TLS when connecting.")]
  [DefaultValue(true)]
  public bool UseSSL  {
    get {
      try {
        // Forwarded to the engine without changes.
        return obj.GetUseSSL();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetUseSSL(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Determines which style request to use.")]
  [DefaultValue(false)]
  public bool UseVirtualHosting  {
    get {
      try {
        // Forwarded unchanged; the setting is a boolean held by the engine.
        return obj.GetUseVirtualHosting();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetUseVirtualHosting(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("The object version to make requests against.")]
  [DefaultValue("")]
  public string VersionId  {
    get {
      try {
        // Forwarded unchanged to the engine.
        return obj.GetVersionId();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetVersionId(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("Controls whether versioning is enabled for the currently selected bucket.")]
  [DefaultValue(false)]
  public bool VersioningEnabled  {
    get {
      try {
        // Reads and writes go straight to the engine.
        return obj.GetVersioningEnabled();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetVersioningEnabled(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  [Category("GoogleStorage")]
  [Description("A marker indicating what page of object versions to return next.")]
  [DefaultValue("")]
  public string VersionMarker  {
    get {
      try {
        // The marker is a plain string, like ObjectMarker, but a separate setting held by the
        // engine.
        return obj.GetVersionMarker();
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }

    set {
      try {
        obj.SetVersionMarker(value);
      }
      catch (EngineException ex){
        throw new ZenleRixGooglestorageException(ex);
      }
    }
  }

  public void AddMetadata(string name, string value) {
    // Lazy license gate shared by every operation below: the first call on an instance runs
    // DoLicenseCheck, and rtk_pass then lets every later call go straight to the engine.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AddMetadata(name, value);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Template for every Async method. The license gate and the reentry guard run on the caller's
  /// thread before any Task exists. The engine call then runs on Task.Run. Only EngineException is
  /// caught inside it, and that error goes into the Completed event args instead of faulting the
  /// returned task.
  /// </summary>
  public Task AddMetadataAsync(string name, string value) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // A guard hit throws InvalidOperationException synchronously instead of returning a faulted
    // task. For example, calling AddMetadataAsync while ListObjectsAsync is running throws "The
    // previous call to 'ListObjectsAsync' has not yet completed."
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    // The name is recorded before the task starts, so a second async call made right after this
    // one returns sees the guard as taken.
    this.asyncMethodName = "AddMetadataAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.AddMetadata(name, value);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        // The guard is cleared before the Completed handler runs, so the handler can start the
        // next async call without being rejected.
        this.asyncMethodName = "";  
        if (AddMetadataCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          // On success the args keep their default error fields. Only a caught EngineException
          // fills in the code and description.
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.AddMetadataCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Adds a single query parameter pair through the engine. The QueryParams collection is the other
  /// way to reach the same list.
  /// </summary>
  public void AddQueryParam(string name, string value) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AddQueryParam(name, value);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern as AddMetadataAsync, with "AddQueryParamAsync" held in the guard while the
  /// task runs.
  /// </summary>
  public Task AddQueryParamAsync(string name, string value) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "AddQueryParamAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.AddQueryParam(name, value);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (AddQueryParamCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.AddQueryParamCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Returns the engine's answer directly. Engine failures surface as the wrapped exception, never
  /// as a false result.
  /// </summary>
  public bool BucketExists() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.BucketExists();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }
  /// <summary>
  /// Unlike the synchronous version, engine errors do not throw here.
  /// </summary>
  public Task<bool> BucketExistsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "BucketExistsAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      // R starts as false and is returned after the finally block. After an engine error the task
      // result is false, and only the Completed event's error code tells that case apart from a
      // bucket that does not exist.
      bool R = false;
      try {
        R = obj.BucketExists();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (BucketExistsCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.BucketExistsCompleted(this, e);
        }
      }
      return R;
    });    
  }

  /// <summary>
  /// Forwards the name of the object to be composed to the engine. The sources to combine are not
  /// passed here, so they must already be set in the engine.
  /// </summary>
  public void ComposeObjects(string composedObjectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ComposeObjects(composedObjectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "ComposeObjectsAsync" in the guard.
  /// </summary>
  public Task ComposeObjectsAsync(string composedObjectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "ComposeObjectsAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.ComposeObjects(composedObjectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (ComposeObjectsCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.ComposeObjectsCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// A few keys are answered here before the license gate and without touching the engine. For
  /// example, Config("BuildInfo") returns "20.0.8223" and Config("MajorVersion") returns "20". The
  /// match is an exact, case-sensitive ==, so "buildinfo" falls through to the engine.
  /// </summary>
  public string Config(string configurationString) {
    if (configurationString == "NodeID")
      return NodeInfo.GetNodeId();
    if (configurationString == "BuildInfo")
      return "20.0.8223";
    if (configurationString == "MajorVersion")
      return "20";

    // LicenseInfo passes the current rtk, which may still be null if no key was ever set or
    // derived.
    if (configurationString == "LicenseInfo") {
      return LicenseManager.GetLicenseInfo(48, typeof(Googlestorage), rtk, "");
    }
    // Any other key runs the license gate first, then goes to the engine's own Config, which
    // interprets the string.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      return obj.Config(configurationString);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Takes the source name plus an explicit destination bucket and name. The source bucket is not a
  /// parameter, so it comes from the engine's current settings.
  /// </summary>
  public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CopyObject(srcObjectName, destBucket, destObjectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "CopyObjectAsync" in the guard. The three arguments are captured by
  /// the lambda when the task starts.
  /// </summary>
  public Task CopyObjectAsync(string srcObjectName, string destBucket, string destObjectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "CopyObjectAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.CopyObject(srcObjectName, destBucket, destObjectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (CopyObjectCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.CopyObjectCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Takes no parameters, so the bucket it creates comes from state already held by the engine.
  /// </summary>
  public void CreateBucket() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CreateBucket();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "CreateBucketAsync" in the guard.
  /// </summary>
  public Task CreateBucketAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "CreateBucketAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.CreateBucket();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (CreateBucketCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.CreateBucketCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Forwards the object name to the engine. The content comes from whatever upload source is
  /// already set in the engine.
  /// </summary>
  public void CreateObject(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CreateObject(objectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "CreateObjectAsync" in the guard.
  /// </summary>
  public Task CreateObjectAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "CreateObjectAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.CreateObject(objectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (CreateObjectCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.CreateObjectCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Takes no parameters and acts on the bucket held in engine state.
  /// </summary>
  public void DeleteBucket() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DeleteBucket();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "DeleteBucketAsync" in the guard.
  /// </summary>
  public Task DeleteBucketAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "DeleteBucketAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.DeleteBucket();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (DeleteBucketCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.DeleteBucketCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Forwards the object name unchanged to the engine.
  /// </summary>
  public void DeleteObject(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DeleteObject(objectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "DeleteObjectAsync" in the guard.
  /// </summary>
  public Task DeleteObjectAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "DeleteObjectAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.DeleteObject(objectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (DeleteObjectCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.DeleteObjectCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Has no async variant and does not check the async guard, so it can be called while an async
  /// operation is running.
  /// </summary>
  public void DoEvents() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DoEvents();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Returns the engine's string result. Engine errors throw the wrapped exception rather than
  /// returning a value.
  /// </summary>
  public string GetBucketLocation() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.GetBucketLocation();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// R starts as null and is returned after the finally block, so an engine error yields a null
  /// task result. The error details appear only in the GetBucketLocationCompleted args.
  /// </summary>
  public Task<string> GetBucketLocationAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "GetBucketLocationAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      // The initial null here is the value the task reports whenever the engine call fails.
      string R = null;
      try {
        R = obj.GetBucketLocation();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (GetBucketLocationCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.GetBucketLocationCompleted(this, e);
        }
      }
      return R;
    });    
  }

  /// <summary>
  /// Forwards the object name to the engine. Where the downloaded data goes is decided by state
  /// already set in the engine, such as a stream given to SetDownloadStream.
  /// </summary>
  public void GetObject(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.GetObject(objectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "GetObjectAsync" in the guard.
  /// </summary>
  public Task GetObjectAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "GetObjectAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.GetObject(objectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (GetObjectCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.GetObjectCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Forwards the object name to the engine. Like the other operations, it raises no Completed
  /// event; only the Async variants do.
  /// </summary>
  public void GetObjectInfo(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.GetObjectInfo(objectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "GetObjectInfoAsync" in the guard.
  /// </summary>
  public Task GetObjectInfoAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "GetObjectInfoAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.GetObjectInfo(objectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (GetObjectInfoCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.GetObjectInfoCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Does not look at asyncMethodName, so it can be called while an async operation holds the
  /// guard. Its effect on that operation is up to the engine.
  /// </summary>
  public void Interrupt() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Interrupt();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Forwards the call with no arguments. Whether results come back through OnBucketList or the
  /// Buckets property is up to the engine.
  /// </summary>
  public void ListBuckets() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListBuckets();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "ListBucketsAsync" in the guard.
  /// </summary>
  public Task ListBucketsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "ListBucketsAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.ListBuckets();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (ListBucketsCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.ListBucketsCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Takes no arguments, so filtering and paging come from the delimiter, marker and prefix already
  /// stored in the engine.
  /// </summary>
  public void ListObjects() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListObjects();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "ListObjectsAsync" in the guard.
  /// </summary>
  public Task ListObjectsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "ListObjectsAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.ListObjects();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (ListObjectsCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.ListObjectsCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Takes no arguments; paging through versions uses VersionMarker, which is already stored in the
  /// engine.
  /// </summary>
  public void ListVersions() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListVersions();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "ListVersionsAsync" in the guard.
  /// </summary>
  public Task ListVersionsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "ListVersionsAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.ListVersions();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (ListVersionsCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.ListVersionsCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Synchronous only; it goes through the license gate before handing the call to the engine.
  /// </summary>
  public void Reset() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Reset();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// This method is separate from Reset and, like it, has no async form or guard check.
  /// </summary>
  public void ResetHeaders() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ResetHeaders();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Passes the HTTP method, object name and body through unchanged. No check is made here on the
  /// method string.
  /// </summary>
  public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SendCustomRequest(httpMethod, objectName, requestBody);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "SendCustomRequestAsync" in the guard. All three strings are captured
  /// when the task starts.
  /// </summary>
  public Task SendCustomRequestAsync(string httpMethod, string objectName, string requestBody) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "SendCustomRequestAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.SendCustomRequest(httpMethod, objectName, requestBody);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (SendCustomRequestCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.SendCustomRequestCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// The .NET Stream is wrapped by StreamAdapter before the engine sees it, so the engine works
  /// through that adapter and not the raw Stream.
  /// </summary>
  public void SetDownloadStream(System.IO.Stream downloadStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// The upload source is wrapped the same way as the download target in SetDownloadStream.
  /// </summary>
  public void SetUploadStream(System.IO.Stream uploadStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Takes no parameters and acts on the bucket held in engine state.
  /// </summary>
  public void UpdateBucketACL() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.UpdateBucketACL();
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern, with "UpdateBucketACLAsync" in the guard.
  /// </summary>
  public Task UpdateBucketACLAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "UpdateBucketACLAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.UpdateBucketACL();
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (UpdateBucketACLCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.UpdateBucketACLCompleted(this, e);
        }
      }
    });    
  }

  /// <summary>
  /// Forwards the object name unchanged to the engine.
  /// </summary>
  public void UpdateObjectACL(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.UpdateObjectACL(objectName);
    }
    catch (EngineException ex){
      throw new ZenleRixGooglestorageException(ex);
    }
  }

  /// <summary>
  /// Same async pattern as the others: the guard is taken with "UpdateObjectACLAsync", engine
  /// errors go to the Completed args, and the task itself completes normally after an
  /// EngineException.
  /// </summary>
  public Task UpdateObjectACLAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0)
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

    this.asyncMethodName = "UpdateObjectACLAsync";
    return Task.Run(() => {
      EngineException Ex = null;
      try {
        obj.UpdateObjectACL(objectName);
      }
      catch (EngineException ex) {
        Ex = ex;
      }
      finally { 
        this.asyncMethodName = "";  
        if (UpdateObjectACLCompleted != null) {
          GooglestorageAsyncCompletedEventArgs e = new GooglestorageAsyncCompletedEventArgs();
          if (Ex != null) {
            e._ErrorCode = Ex.GetCode();
            e._Description = Ex.GetDescription();
          }
          this.UpdateObjectACLCompleted(this, e);
        }
      }
    });    
  }
  #endregion

  
}

}
