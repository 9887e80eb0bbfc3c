/*
 * Wraps a native storage engine in a component-model class. Most properties read or write a
 * setting on the one NativeEngine held in obj, and the operations forward to the engine method of
 * the same name, rethrowing EngineException as ZenleRixWasabiException. The engine calls back
 * through the public Fire methods. Each one builds an event-argument object that carries the
 * engine's charset, raises the matching On event, and routes any handler exception to OnError and
 * back to the engine. The operations first run a license check that rtk_pass limits to one pass
 * per instance. Many operations also have an Async variant that runs the engine call on the thread
 * pool, allows one such call at a time through asyncMethodName, and reports failure through a
 * Completed event instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Crypto;
using SharedCore;
namespace nsoftware.ZenleRix {
  ///<summary>The Wasabi component is used to store and retrieve objects in Wasabi-hosted S3-compatible storage.</summary>
  public class Wasabi : System.ComponentModel.Component , ILicensedComponent, IAsyncOperations, IAsyncComponent, IComponentConfig {
    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;
    ///<summary>Creates an instance of Wasabi.</summary>
    public Wasabi() : this("") {}

    ///<summary>Creates an instance of Wasabi. Specifies a context for accessing the Java app or Android activity.</summary>
    public Wasabi(object context) : this("") {
      // Runs after the chained constructor has built the engine with an empty key, so no license
      // check happens here; it is deferred to the first operation. The context object is only
      // stored in uiContext.
      uiContext = context; 
    }
    
    /// <summary>
    /// Name of the Async method whose task is still running, or empty when none is. Each Async
    /// method throws InvalidOperationException while it is non-empty, sets it on the caller's
    /// thread before starting its task, and clears it in the task's finally block before raising
    /// its Completed event. Synchronous methods and properties do not consult it.
    /// </summary>
    private string asyncMethodName = "";
    ///<summary>Creates an instance of Wasabi with the specified runtime license.</summary>
    public Wasabi(string rtk) {
      // Engine setup. The lock object is created first because NativeEngine receives it, then each
      // setting gets its starting value: region us-east-1, timeout 60, empty credentials, bucket
      // and local file, overwrite off, and zero for access policy, encryption algorithm and
      // redirects. An EngineException here is swallowed. If a setter throws, obj is already
      // assigned and the settings after it are skipped. If the NativeEngine constructor throws,
      // obj stays null, and any later member that touches it fails with NullReferenceException.
      try  {
        syncObj = new Object();
        
        obj = new NativeEngine(this, syncObj);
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
      } catch (EngineException) {
        
      } 
      // A non-empty key runs the license check at once and marks it done. The parameterless and
      // context constructors pass an empty string, so for them the check waits until the first
      // operation is called.
      if(rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        
        DoLicenseCheck();
        rtk_pass = true;
      }
    }
    
    /// <summary>
    /// Releases the native engine. Dispose reaches this for both disposing true and false, so
    /// disposal started by the component-model finalizer also reaches the engine.
    /// </summary>
    private void MyDispose() {
      obj.Dispose();
    }
    /// <summary>Clean up any resources being used by the component.</summary>
    protected override void Dispose(bool disposing) {
      // MyDispose sits inside try so that base.Dispose still runs if releasing the engine throws;
      // that exception then continues on to the caller.
      try { MyDispose(); }
      finally { base.Dispose(disposing); }
    }
    /// <summary>
    /// Checks rtk with LicenseManager, passing the same numeric code and type that RuntimeLicense
    /// and Config use. A LicenseException is not rethrown: its message and a fixed title go to
    /// ShowTrialDialog, rtk_pass is set, and the component carries on. Any other exception escapes
    /// to the caller. Callers set rtk_pass only after this returns, so in that case the check is
    /// tried again on the next operation.
    /// </summary>
    private void DoLicenseCheck() {
      try { LicenseManager.CheckLicense(51, typeof(Wasabi), this.rtk); }
      catch (LicenseException ex) {
        string appName = "ZenleRix 2020 (Wasabi)";
        string errorText = ex.Message;
        ShowTrialDialog(errorText, appName);
        rtk_pass = true;
      }
    }
    
    /// <summary>
    /// Receives the license error text and the title from DoLicenseCheck; its body does nothing
    /// with them.
    /// </summary>
    private void ShowTrialDialog(string error, string title) {
    }
    
    /// <summary>
    /// Key used by DoLicenseCheck and by the LicenseInfo branch of Config. It is null or empty
    /// until it comes from the constructor, the RuntimeLicense setter, or the lazy lookup in the
    /// RuntimeLicense getter.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Set once a license check has finished, either by passing or by handling a LicenseException.
    /// The operation methods test it first, so the check runs at most once per instance unless it
    /// throws something other than LicenseException.
    /// </summary>
    private bool rtk_pass;
    /// <summary>
    ///   Gets or sets the runtime key used to license the component.
    /// </summary>
    /// <remarks>
    ///   <para>This property should be set at design time (in the Properties Window).
    ///   If this is not possible (the component is being dynamically loaded at runtime),
    ///   this property needs to be set before any other property or method is accessed.</para>
    /// </remarks>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("Wasabi")]
    [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // A key already held is returned as it is. Otherwise LicenseManager is asked for a runtime
      // key, which is cached in rtk; any exception from that lookup is swallowed. A null result
      // becomes an empty string, so this getter never returns null.
      get {
        if(rtk != null && rtk.Length > 0) { return rtk; }
        // GetRuntimeKey writes a value into s by reference; this getter does not read that value.
        try {int s = 0;
          rtk = LicenseManager.GetRuntimeKey(51, typeof(Wasabi), ref s);
        }
        catch (System.Exception) { }
        if(rtk != null) { return rtk; }
        return "";
      }
      set {
        // Null and empty values leave the key unchanged. Any other text, for example "ABC",
        // becomes rtk. The value "-" clears the key: it is first stored because its length is 1,
        // then the next test replaces it with null, so the next getter call looks up a fresh
        // runtime key.
        if(value != null && value.Length > 0) {
          rtk = value;
        }
        if(value == "-") {
          rtk = null;
        }
      }
    }
    ///<summary>Information about the component. Click to visit the product web page.</summary>
    [System.ComponentModel.DefaultValue("ZenleRix 2020 - www.cloudstorage-vendor.example")]
    [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
    public string About {
      // Returns a fixed string whatever the component's state; the setter discards any assignment,
      // so designers can show the property without being able to change it.
      get { 
        return "ZenleRix 2020 [Build 8223]";
      }
      set {
      }
    }
    /// <summary>Fires once for each bucket returned when listing buckets.</summary>
    [System.ComponentModel.Description("Fires once for each bucket returned when listing buckets.")]
    public event OnBucketListHandler OnBucketList;
    /// <summary>Fires the OnBucketList event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
      // Engine callback for one bucket in a listing. It returns before allocating anything when no
      // handler is attached. The args get the engine's current charset before the raw values are
      // copied in. A throwing handler does not propagate to the engine. Its exception is wrapped
      // in an EngineException with code -1 and a message naming the event, sent to OnError
      // subscribers through ReportEventError, and then passed to the engine through
      // obj.ReportEventError. The other Fire methods follow the same steps unless noted.
      if (OnBucketList == null) return;
      WasabiBucketListEventArgs args = new WasabiBucketListEventArgs();
      args.Charset = obj.GetCharset();
        args._BucketName = bucketName; args._CreationDate = creationDate; args._OwnerId = ownerId; args._OwnerName = ownerName;
      try {
        OnBucketList(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fired when a document finishes transferring.</summary>
    [System.ComponentModel.Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    /// <summary>Fires the OnEndTransfer event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      // Signals the end of a transfer. direction reaches handlers as the same integer the engine
      // passed, with no mapping or check here, so it matches what FireStartTransfer and
      // FireTransfer hand out.
      if (OnEndTransfer == null) return;
      WasabiEndTransferEventArgs args = new WasabiEndTransferEventArgs();
      args.Charset = obj.GetCharset();
        args._Direction = direction;
      try {
        OnEndTransfer(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Information about errors during data delivery.</summary>
    [System.ComponentModel.Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    /// <summary>Fires the OnError event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // Raises OnError for errors the engine reports. A handler exception here goes only to the
      // engine through obj.ReportEventError. Sending it through ReportEventError would invoke the
      // same OnError handler that just threw, and that handler could throw again from inside this
      // catch block.
      if (OnError == null) return;
      WasabiErrorEventArgs args = new WasabiErrorEventArgs();
      args.Charset = obj.GetCharset();
        args._ErrorCode = errorCode; args._Description = description;
      try {
        OnError(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires after each part in an automatic multipart upload is complete.</summary>
    [System.ComponentModel.Description("Fires after each part in an automatic multipart upload is complete.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;
    /// <summary>Fires the OnFragmentComplete event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      // interrupt is a one-element array used as an in-out flag shared with the engine. Its first
      // element seeds args._Interrupt, and after the handlers run the possibly changed value is
      // written back, so a handler can stop an automatic multipart upload between parts. With no
      // handler, the early return leaves interrupt[0] as the engine set it. An empty array would
      // throw IndexOutOfRangeException when the args are filled.
      if (OnFragmentComplete == null) return;
      WasabiFragmentCompleteEventArgs args = new WasabiFragmentCompleteEventArgs();
      args.Charset = obj.GetCharset();
        args._FragmentNumber = fragmentNumber; args._FragmentCount = fragmentCount; args._Interrupt = interrupt[0];
      try {
        OnFragmentComplete(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    // Placed after the catch block, so a handler that set Interrupt to true and then threw still
    // has true written back to the engine.
    interrupt[0] = args._Interrupt;
    }
    ///<summary>Fired every time a header line comes in.</summary>
    [System.ComponentModel.Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    /// <summary>Fires the OnHeader event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      // Called once per incoming header line. field and value are copied to the args as received,
      // with no trimming or case changes here.
      if (OnHeader == null) return;
      WasabiHeaderEventArgs args = new WasabiHeaderEventArgs();
      args.Charset = obj.GetCharset();
        args._Field = field; args._Value = value;
      try {
        OnHeader(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires once for each log message.</summary>
    [System.ComponentModel.Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    /// <summary>Fires the OnLog event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      // Forwards engine log messages with their level and type. Nothing here filters by logLevel,
      // so every message the engine sends reaches each OnLog handler.
      if (OnLog == null) return;
      WasabiLogEventArgs args = new WasabiLogEventArgs();
      args.Charset = obj.GetCharset();
        args._LogLevel = logLevel; args._Message = message; args._LogType = logType;
      try {
        OnLog(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires once for each metadata item returned when object information and metadata is retrieved.</summary>
    [System.ComponentModel.Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
    public event OnMetadataListHandler OnMetadataList;
    /// <summary>Fires the OnMetadataList event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireMetadataList(string name, string value) {
      // Called once per metadata item when object information is retrieved, as in GetObjectInfo.
      // Each name and value pair arrives in its own call, so a handler that wants the whole set
      // has to collect the pairs itself.
      if (OnMetadataList == null) return;
      WasabiMetadataListEventArgs args = new WasabiMetadataListEventArgs();
      args.Charset = obj.GetCharset();
        args._Name = name; args._Value = value;
      try {
        OnMetadataList(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires once for each object, object version, or multipart upload returned when listing such items.</summary>
    [System.ComponentModel.Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
    public event OnObjectListHandler OnObjectList;
    /// <summary>Fires the OnObjectList event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireObjectList(string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
      // All ten values are copied into the args whichever listing produced the call, so handlers
      // get the same shape from ListObjects, ListVersions and ListMultipartUploads. size is a
      // long, so objects larger than int.MaxValue bytes are reported without overflow.
      if (OnObjectList == null) return;
      WasabiObjectListEventArgs args = new WasabiObjectListEventArgs();
      args.Charset = obj.GetCharset();
        args._ObjectName = objectName; args._LastModified = lastModified; args._Size = size; args._ETag = ETag; args._OwnerId = ownerId; args._OwnerName = ownerName; args._UploadId = uploadId; args._VersionId = versionId; args._LatestVersion = latestVersion; args._Deleted = deleted;
      try {
        OnObjectList(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires once for every part returned when listing a multipart upload's parts.</summary>
    [System.ComponentModel.Description("Fires once for every part returned when listing a multipart upload's parts.")]
    public event OnPartListHandler OnPartList;
    /// <summary>Fires the OnPartList event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
      // One call per part when a multipart upload's parts are listed. partNumber and the other
      // values are copied into the args unchanged. size is a long, like the object size in
      // FireObjectList.
      if (OnPartList == null) return;
      WasabiPartListEventArgs args = new WasabiPartListEventArgs();
      args.Charset = obj.GetCharset();
        args._PartNumber = partNumber; args._ObjectName = objectName; args._LastModified = lastModified; args._Size = size; args._ETag = ETag; args._OwnerId = ownerId; args._OwnerName = ownerName;
      try {
        OnPartList(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires once for each common prefix returned when listing objects.</summary>
    [System.ComponentModel.Description("Fires once for each common prefix returned when listing objects.")]
    public event OnPrefixListHandler OnPrefixList;
    /// <summary>Fires the OnPrefixList event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FirePrefixList(string prefix) {
      // Called once for each common prefix found while listing objects. It carries only the prefix
      // string; the objects themselves come through FireObjectList.
      if (OnPrefixList == null) return;
      WasabiPrefixListEventArgs args = new WasabiPrefixListEventArgs();
      args.Charset = obj.GetCharset();
        args._Prefix = prefix;
      try {
        OnPrefixList(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fires during an upload or download to indicate transfer progress.</summary>
    [System.ComponentModel.Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;
    /// <summary>Fires the OnProgress event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      // percentDone is passed through as the engine computed it; it is not derived here from
      // bytesTransferred and totalBytes. For 512 of 2048 bytes, a handler could compute 25 itself,
      // but the args hold whatever the engine sent.
      if (OnProgress == null) return;
      WasabiProgressEventArgs args = new WasabiProgressEventArgs();
      args.Charset = obj.GetCharset();
        args._Direction = direction; args._BytesTransferred = bytesTransferred; args._TotalBytes = totalBytes; args._PercentDone = percentDone;
      try {
        OnProgress(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fired after the server presents its certificate to the client.</summary>
    [System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    /// <summary>Fires the OnSSLServerAuthentication event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      // accept works like interrupt in FireFragmentComplete: accept[0] seeds args._Accept, and the
      // value a handler leaves there is written back for the engine to read. certEncoded is kept
      // in the args' B-suffixed field as raw bytes, next to the subject, issuer and status text.
      // With no handler, the early return leaves accept[0] as the engine set it.
      if (OnSSLServerAuthentication == null) return;
      WasabiSSLServerAuthenticationEventArgs args = new WasabiSSLServerAuthenticationEventArgs();
      args.Charset = obj.GetCharset();
        args._CertEncodedB = certEncoded; args._CertSubject = certSubject; args._CertIssuer = certIssuer; args._Status = status; args._Accept = accept[0];
      try {
        OnSSLServerAuthentication(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    // Placed after the catch block, so a handler that changed Accept before throwing still has its
    // choice returned to the engine.
    accept[0] = args._Accept;
    }
    ///<summary>Shows the progress of the secure connection.</summary>
    [System.ComponentModel.Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    /// <summary>Fires the OnSSLStatus event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      // Relays progress messages from the secure connection setup. Each message is one string,
      // raised once per call with no buffering here.
      if (OnSSLStatus == null) return;
      WasabiSSLStatusEventArgs args = new WasabiSSLStatusEventArgs();
      args.Charset = obj.GetCharset();
        args._Message = message;
      try {
        OnSSLStatus(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fired when a document starts transferring (after the headers).</summary>
    [System.ComponentModel.Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    /// <summary>Fires the OnStartTransfer event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      // Marks the start of a transfer, after the headers. direction is the same integer later
      // passed to FireTransfer, FireProgress and FireEndTransfer.
      if (OnStartTransfer == null) return;
      WasabiStartTransferEventArgs args = new WasabiStartTransferEventArgs();
      args.Charset = obj.GetCharset();
        args._Direction = direction;
      try {
        OnStartTransfer(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }
    ///<summary>Fired while a document transfers (delivers document).</summary>
    [System.ComponentModel.Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    /// <summary>Fires the OnTransfer event and reports any exception thrown by a handler.</summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      // text holds the raw bytes delivered with this notification and is stored in the args'
      // B-suffixed field. bytesTransferred and percentDone come from the engine as given.
      if (OnTransfer == null) return;
      WasabiTransferEventArgs args = new WasabiTransferEventArgs();
      args.Charset = obj.GetCharset();
        args._Direction = direction; args._BytesTransferred = bytesTransferred; args._PercentDone = percentDone; args._TextB = text;
      try {
        OnTransfer(this, args);
      }
      catch (Exception ex) { 
        EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
        ReportEventError(err);
        obj.ReportEventError(err);
      }
    }

    
    
    /// <summary>
    /// Turns an EngineException into an OnError notification with its code and description, so a
    /// failing handler looks to subscribers like any other error. OnError is invoked directly, not
    /// through FireError, so nothing here catches what the OnError handler throws. Such an
    /// exception leaves the calling Fire method's catch block, and the obj.ReportEventError call
    /// after it is not reached. Nothing is raised when OnError has no subscribers.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if (OnError != null) {
        WasabiErrorEventArgs errArgs = new WasabiErrorEventArgs();
        errArgs._ErrorCode = ce.GetCode();
        errArgs._Description = ce.GetDescription();
        OnError(this, errArgs);
      }
    }

    /// <summary>
    /// Completion events for the Async methods, one per operation. Each is raised on the
    /// thread-pool thread that ran the task, after asyncMethodName has been cleared. The args carry
    /// an error code and description only when the engine threw, and never a result value, so
    /// results have to be read from the returned Task.
    /// </summary>
    public event OnAbortMultipartUploadCompletedHandler AbortMultipartUploadCompleted;
    public event OnAddMetadataCompletedHandler AddMetadataCompleted;
    public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
    public event OnAppendObjectCompletedHandler AppendObjectCompleted;
    public event OnBucketExistsCompletedHandler BucketExistsCompleted;
    public event OnCompleteMultipartUploadCompletedHandler CompleteMultipartUploadCompleted;
    public event OnComposeObjectsCompletedHandler ComposeObjectsCompleted;
    public event OnCopyObjectCompletedHandler CopyObjectCompleted;
    public event OnCopyPartCompletedHandler CopyPartCompleted;
    public event OnCreateBucketCompletedHandler CreateBucketCompleted;
    public event OnCreateObjectCompletedHandler CreateObjectCompleted;
    public event OnDeleteBucketCompletedHandler DeleteBucketCompleted;
    public event OnDeleteObjectCompletedHandler DeleteObjectCompleted;
    public event OnGetBucketLocationCompletedHandler GetBucketLocationCompleted;
    public event OnGetComplianceCompletedHandler GetComplianceCompleted;
    public event OnGetLinkCompletedHandler GetLinkCompleted;
    public event OnGetObjectCompletedHandler GetObjectCompleted;
    public event OnGetObjectInfoCompletedHandler GetObjectInfoCompleted;
    public event OnListBucketsCompletedHandler ListBucketsCompleted;
    public event OnListMultipartUploadsCompletedHandler ListMultipartUploadsCompleted;
    public event OnListObjectsCompletedHandler ListObjectsCompleted;
    public event OnListPartsCompletedHandler ListPartsCompleted;
    public event OnListVersionsCompletedHandler ListVersionsCompleted;
    public event OnRenameBucketCompletedHandler RenameBucketCompleted;
    public event OnRenameFolderCompletedHandler RenameFolderCompleted;
    public event OnRenameObjectCompletedHandler RenameObjectCompleted;
    public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
    public event OnStartMultipartUploadCompletedHandler StartMultipartUploadCompleted;
    public event OnUpdateBucketACLCompletedHandler UpdateBucketACLCompleted;
    public event OnUpdateComplianceCompletedHandler UpdateComplianceCompleted;
    public event OnUpdateObjectACLCompletedHandler UpdateObjectACLCompleted;
    public event OnUploadPartCompletedHandler UploadPartCompleted;
    /// <summary>
    /// Handler signatures. Every Completed handler takes WasabiAsyncCompletedEventArgs, while each
    /// engine event has its own args type, built by the matching Fire method.
    /// </summary>
    public delegate void OnAbortMultipartUploadCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnAddMetadataCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnAddQueryParamCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnAppendObjectCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnBucketExistsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnBucketListHandler(object sender, WasabiBucketListEventArgs e);
    public delegate void OnCompleteMultipartUploadCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnComposeObjectsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnCopyObjectCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnCopyPartCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnCreateBucketCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnCreateObjectCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnDeleteBucketCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnDeleteObjectCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnEndTransferHandler(object sender, WasabiEndTransferEventArgs e);
    public delegate void OnErrorHandler(object sender, WasabiErrorEventArgs e);
    public delegate void OnFragmentCompleteHandler(object sender, WasabiFragmentCompleteEventArgs e);
    public delegate void OnGetBucketLocationCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnGetComplianceCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnGetLinkCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnGetObjectCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnGetObjectInfoCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnHeaderHandler(object sender, WasabiHeaderEventArgs e);
    public delegate void OnListBucketsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnListMultipartUploadsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnListObjectsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnListPartsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnListVersionsCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnLogHandler(object sender, WasabiLogEventArgs e);
    public delegate void OnMetadataListHandler(object sender, WasabiMetadataListEventArgs e);
    public delegate void OnObjectListHandler(object sender, WasabiObjectListEventArgs e);
    public delegate void OnPartListHandler(object sender, WasabiPartListEventArgs e);
    public delegate void OnPrefixListHandler(object sender, WasabiPrefixListEventArgs e);
    public delegate void OnProgressHandler(object sender, WasabiProgressEventArgs e);
    public delegate void OnRenameBucketCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnRenameFolderCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnRenameObjectCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, WasabiSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, WasabiSSLStatusEventArgs e);
    public delegate void OnSendCustomRequestCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnStartMultipartUploadCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnStartTransferHandler(object sender, WasabiStartTransferEventArgs e);
    public delegate void OnTransferHandler(object sender, WasabiTransferEventArgs e);
    public delegate void OnUpdateBucketACLCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnUpdateComplianceCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnUpdateObjectACLCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    public delegate void OnUploadPartCompletedHandler(object sender, WasabiAsyncCompletedEventArgs e);
    [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      // Reads and replaces the lock object held by the engine, which was constructed with syncObj.
      // The setter does not update the syncObj field of this class.
      get {
        return obj.GetSyncRoot();
      }
      set {
        obj.SetSyncRoot(value);
      }
    }
    /// <summary>
    /// The native engine that holds the settings, the data and the network work. The settings
    /// properties read their values from it; this class itself keeps only licensing and async
    /// bookkeeping.
    /// </summary>
    private NativeEngine obj;


    /// <summary>
    /// Lock object created in the constructor and passed to NativeEngine; SyncRoot reads the
    /// engine's lock object rather than this field.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Context given to the context constructor; it stays null when another constructor was used.
    /// </summary>
    private object uiContext;




        ///<summary>The access key to use for authentication.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The access key to use for authentication.")]
        [System.ComponentModel.DefaultValue("")]
    public string AccessKey {
    // Properties follow one pattern: forward to the engine and rethrow EngineException as
    // ZenleRixWasabiException, which wraps the original, while other exception types pass through
    // unchanged. Properties do not run the license check, so settings can be prepared before the
    // first operation.
    get {
      try {
        return obj.GetAccessKey();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetAccessKey(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The canned access policy to apply to a bucket or object.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The canned access policy to apply to a bucket or object.")]
        [System.ComponentModel.DefaultValue(WasabiAccessPolicies.ptPrivate)]
    public WasabiAccessPolicies AccessPolicy {
    // The engine stores the policy as an int, which is cast back to WasabiAccessPolicies without a
    // range check. An engine value with no matching member still comes through as an unnamed enum
    // value.
    get {
      try {
        return (WasabiAccessPolicies) obj.GetAccessPolicy();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Sends the enum's underlying int. Nothing is validated here, so any rejection has to come
        // back from the engine as an EngineException.
        obj.SetAccessPolicy((int) value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Selects a bucket.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Selects a bucket.")]
        [System.ComponentModel.DefaultValue("")]
    public string Bucket {
    // Operations without a bucket parameter, such as DeleteBucket and ListObjects, whose remarks
    // speak of the current bucket, depend on the value set here.
    get {
      try {
        return obj.GetBucket();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetBucket(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Represents a bucket's compliance settings.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Represents a bucket's compliance settings.")]
    public WasabiBucketCompliance BucketCompliance {
    // Each read wraps the engine's current settings in a new WasabiBucketCompliance, so two reads
    // return different wrapper instances; compare their contents, not the references. A null from
    // the engine stays null.
    get {
      try {
        NativeBucketCompliance val = obj.GetBucketCompliance();
        return val == null ? null : new WasabiBucketCompliance(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Passes the native object behind the wrapper to the engine; null goes through as null.
        obj.SetBucketCompliance(value == null ? null : value.Unwrap());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// Designer hook found by its name: the property is written to designer code only when the
    /// engine reports non-null settings. It goes through the getter, so every call reaches the
    /// engine and builds a wrapper that is then discarded.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeBucketCompliance() {
      return this.BucketCompliance != null;
    }

        ///<summary>A collection of buckets.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A collection of buckets.")]
    public WasabiBucketList Buckets {
    // A new view over the engine's bucket collection is built on each read. The second constructor
    // argument is true here, as for ParsedHeaders and Parts, and false for Metadata, Objects and
    // QueryParams.
    get {
      try {
        return new WasabiBucketList(obj.GetBuckets(), true);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Content disposition to send for an object.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Content disposition to send for an object.")]
        [System.ComponentModel.DefaultValue("")]
    public string ContentDisposition {
    // Plain string passed to the engine as given; the empty default matches the DefaultValue
    // attribute.
    get {
      try {
        return obj.GetContentDisposition();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetContentDisposition(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Content type to send for an object.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Content type to send for an object.")]
        [System.ComponentModel.DefaultValue("")]
    public string ContentType {
    // Forwarded unchanged. Nothing here checks that the string looks like a media type, so any
    // format rule is left to the engine or the server.
    get {
      try {
        return obj.GetContentType();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetContentType(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The encryption algorithm.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The encryption algorithm.")]
        [System.ComponentModel.DefaultValue(WasabiEncryptionAlgorithms.eaAES)]
    public WasabiEncryptionAlgorithms EncryptionAlgorithm {
    // Uses the same int cast as AccessPolicy. The designer compares the value read back with the
    // eaAES default to decide whether to show the property as changed.
    get {
      try {
        return (WasabiEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetEncryptionAlgorithm((int) value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The encryption password.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The encryption password.")]
        [System.ComponentModel.DefaultValue("")]
    public string EncryptionPassword {
    // Forwarded as given, with no length or content check here. It is read back from the engine
    // through the getter as plain text.
    get {
      try {
        return obj.GetEncryptionPassword();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetEncryptionPassword(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A set of properties related to firewall access.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
    // Follows the same wrapping rule as BucketCompliance: a new Firewall wrapper on each read, and
    // null kept as null.
    get {
      try {
        FirewallSettings val = obj.GetFirewall();
        return val == null ? null : new Firewall(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // The setter passes the native settings behind the wrapper; assigning null passes null to
        // the engine.
        obj.SetFirewall(value == null ? null : value.Unwrap());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// The firewall settings appear in designer code only when the engine reports a non-null
    /// object; the test calls the getter and therefore the engine.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }

        ///<summary>Determines what happens when the server issues a redirect.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Determines what happens when the server issues a redirect.")]
        [System.ComponentModel.DefaultValue(WasabiFollowRedirects.frNever)]
    public WasabiFollowRedirects FollowRedirects {
    // Cast the same way as AccessPolicy; the constructor sets 0 on the engine.
    get {
      try {
        return (WasabiFollowRedirects) obj.GetFollowRedirects();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetFollowRedirects((int) value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The current status of the component.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The current status of the component.")]
        [System.ComponentModel.DefaultValue(true)]
    public bool Idle {
    // Read-only engine status. The Async methods do not consult it and use asyncMethodName
    // instead, so Idle and the async guard are tracked separately.
    get {
      try {
        return obj.GetIdle();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The location of the local file.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The location of the local file.")]
        [System.ComponentModel.DefaultValue("")]
    public string LocalFile {
    // Path of the local file, stored by the engine. Overwrite, whose summary concerns overwriting
    // local files, is the setting that goes with it.
    get {
      try {
        return obj.GetLocalFile();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetLocalFile(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
        [System.ComponentModel.DefaultValue("")]
    public string LocalHost {
    // Forwarded unchanged; an empty string is the default set by the engine, since the constructor
    // does not assign it.
    get {
      try {
        return obj.GetLocalHost();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetLocalHost(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A collection of metadata items.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A collection of metadata items.")]
    public S3MetadataList Metadata {
    // A new view over the engine's metadata items is built on each read. AddMetadata adds items
    // through the engine, not through this view.
    get {
      try {
        return new S3MetadataList(obj.GetMetadata(), false);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Represents an object's compliance settings.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Represents an object's compliance settings.")]
    public WasabiObjectCompliance ObjectCompliance {
    get {
      try {
        // Same wrapping rule as BucketCompliance; the designer hook below calls this getter.
        NativeObjectCompliance val = obj.GetObjectCompliance();
        return val == null ? null : new WasabiObjectCompliance(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Passes the unwrapped settings, or null, to the engine. UpdateCompliance takes only an
        // object name, so the settings it sends are engine state such as this.
        obj.SetObjectCompliance(value == null ? null : value.Unwrap());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// Serialized only when the engine reports non-null settings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeObjectCompliance() {
      return this.ObjectCompliance != null;
    }

        ///<summary>The data that was downloaded, or that should be uploaded.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
    public byte[] ObjectDataB {
    // Returns the engine's buffer cast to byte[]; this getter adds no copy of its own, unlike the
    // setter.
    get {
      try {
        return (byte[]) obj.GetObjectData();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Clone gives the engine its own array, so a caller that reuses its buffer after assigning
        // it cannot change the stored data. null is passed through as null.
        obj.SetObjectData(value == null ? null : (byte[]) value.Clone());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The data that was downloaded, or that should be uploaded.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
        [System.ComponentModel.DefaultValue("")]
    public string ObjectData {
    // Decodes the bytes through ObjectDataB with the charset the engine reports at the time of the
    // read. If the charset changes later, the same bytes read back as different text.
    get {
      try {
        return TextEncoding.GetString(this.ObjectDataB, obj.GetCharset());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Encodes with the engine charset and assigns through ObjectDataB, so the encoded bytes
        // are cloned before they reach the engine.
        this.ObjectDataB = TextEncoding.GetBytes(value, obj.GetCharset());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  public void SetObjectData(byte[] value, int offset, int length) {
    // Sets the data from part of a buffer. The result of ByteArrayHelper.Slice for value, offset
    // and length goes to the engine without the Clone that ObjectDataB applies. Like the
    // properties, this method runs no license check.
    try{
      obj.SetObjectData(ByteArrayHelper.Slice(value, offset, length));
    }  catch (EngineException e) {
      throw new ZenleRixWasabiException(e);
    } finally { }
  }

        ///<summary>The delimiter string to use when listing objects.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The delimiter string to use when listing objects.")]
        [System.ComponentModel.DefaultValue("")]
    public string ObjectDelimiter {
    // Listing setting forwarded unchanged; ListObjects reports the common prefixes through
    // FirePrefixList.
    get {
      try {
        return obj.GetObjectDelimiter();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetObjectDelimiter(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A marker indicating what page of objects to return next.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A marker indicating what page of objects to return next.")]
        [System.ComponentModel.DefaultValue("")]
    public string ObjectMarker {
    // Paging position kept by the engine between ListObjects calls; an empty string is the
    // default.
    get {
      try {
        return obj.GetObjectMarker();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetObjectMarker(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A prefix used to restrict the results returned when listing objects.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A prefix used to restrict the results returned when listing objects.")]
        [System.ComponentModel.DefaultValue("")]
    public string ObjectPrefix {
    // Forwarded unchanged; it narrows the names a listing returns, per its summary.
    get {
      try {
        return obj.GetObjectPrefix();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetObjectPrefix(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A collection of objects.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A collection of objects.")]
    public WasabiObjectList Objects {
    // A new view over the engine's object collection on each read. Reading it again after another
    // ListObjects call shows whatever the engine holds then.
    get {
      try {
        return new WasabiObjectList(obj.GetObjects(), false);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Other headers as determined by the user (optional).</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Other headers as determined by the user (optional).")]
        [System.ComponentModel.DefaultValue("")]
    public string OtherHeaders {
    // Raw header text forwarded unchanged. Nothing here checks its format or splits it into lines.
    get {
      try {
        return obj.GetOtherHeaders();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetOtherHeaders(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Determines if local files are overwritten.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Determines if local files are overwritten.")]
        [System.ComponentModel.DefaultValue(false)]
    public bool Overwrite {
    // Boolean forwarded to the engine; the constructor sets false, which matches the DefaultValue
    // attribute.
    get {
      try {
        return obj.GetOverwrite();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetOverwrite(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Collection of headers returned from the last request.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders {
    // Read-only view of the headers from the last request. It is built with the flag true, like
    // Buckets and Parts.
    get {
      try {
        return new HeaderList(obj.GetParsedHeaders(), true);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A marker indicating what page of parts to return next.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A marker indicating what page of parts to return next.")]
        [System.ComponentModel.DefaultValue("")]
    public string PartMarker {
    // Paging position for ListParts, kept by the engine; it is separate from ObjectMarker and
    // VersionMarker.
    get {
      try {
        return obj.GetPartMarker();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetPartMarker(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A collection of multipart upload parts.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A collection of multipart upload parts.")]
    public WasabiPartList Parts {
    // Read-only view over the parts the engine holds. A new wrapper is built on each read.
    get {
      try {
        return new WasabiPartList(obj.GetParts(), true);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A set of properties related to proxy access.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A set of properties related to proxy access.")]
    public Proxy Proxy {
    // Same wrapping rule as Firewall: a new Proxy on each read, and null kept as null.
    get {
      try {
        ProxyCredential val = obj.GetProxy();
        return val == null ? null : new Proxy(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Passes the native credential object behind the wrapper, or null.
        obj.SetProxy(value == null ? null : value.Unwrap());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// Serialized only when the engine reports non-null proxy settings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return this.Proxy != null;
    }

        ///<summary>Additional query parameters to be included in the request.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Additional query parameters to be included in the request.")]
    public QueryParamList QueryParams {
    // View over the parameters added with AddQueryParam. ComposeObjects takes its part list from
    // these entries.
    get {
      try {
        return new QueryParamList(obj.GetQueryParams(), false);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The range of bytes to request.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The range of bytes to request.")]
        [System.ComponentModel.DefaultValue("")]
    public string Range {
    // Byte range text passed to the engine without parsing; nothing here checks the format.
    get {
      try {
        return obj.GetRange();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetRange(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The region the component will make requests against.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The region the component will make requests against.")]
        [System.ComponentModel.DefaultValue("us-east-1")]
    public string Region {
    // The constructor sets us-east-1, matching the DefaultValue attribute, so designers treat that
    // region as unchanged.
    get {
      try {
        return obj.GetRegion();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetRegion(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The secret key to use for authentication.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The secret key to use for authentication.")]
        [System.ComponentModel.DefaultValue("")]
    public string SecretKey {
    // Returned from the engine as plain text through this getter, in the same way it was set.
    get {
      try {
        return obj.GetSecretKey();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetSecretKey(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
    // Same wrapping rule as Firewall: a new Certificate on each read, and null kept as null.
    get {
      try {
        CertificateData val = obj.GetSSLAcceptServerCert();
        return val == null ? null : new Certificate(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Passes the native certificate data, or null, to the engine.
        obj.SetSSLAcceptServerCert(value == null ? null : value.Unwrap());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// Serialized only when the engine holds a non-null certificate.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return this.SSLAcceptServerCert != null;
    }

        ///<summary>The certificate to be used during SSL negotiation.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
    // The client certificate, wrapped the same way as SSLAcceptServerCert.
    get {
      try {
        CertificateData val = obj.GetSSLCert();
        return val == null ? null : new Certificate(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        // Passes the unwrapped certificate, or null, to the engine.
        obj.SetSSLCert(value == null ? null : value.Unwrap());
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// Serialized only when the engine holds a non-null client certificate.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return this.SSLCert != null;
    }

        ///<summary>The server certificate for the last established connection.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
    // Read-only certificate from the last connection; it is null until the engine has one.
    get {
      try {
        CertificateData val = obj.GetSSLServerCert();
        return val == null ? null : new Certificate(val);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }
  
    /// <summary>
    /// Always false: the property has no setter, so designer code must not try to assign it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      return false;
    }

        ///<summary>The byte offset from which to resume the upload or download.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The byte offset from which to resume the upload or download.")]
        [System.ComponentModel.DefaultValue(0L)]
    public long StartByte {
    // A long, so offsets beyond int.MaxValue bytes are accepted; no sign check is made here.
    get {
      try {
        return obj.GetStartByte();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetStartByte(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A timeout for the component.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A timeout for the component.")]
        [System.ComponentModel.DefaultValue(60)]
    public int Timeout {
    // The constructor sets 60, matching the DefaultValue attribute. Other values are forwarded
    // without a range check.
    get {
      try {
        return obj.GetTimeout();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetTimeout(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Whether to use SSL/TLS when connecting.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Whether to use SSL/TLS when connecting.")]
        [System.ComponentModel.DefaultValue(true)]
    public bool UseSSL {
    // Not set by the constructor, so its first value is whatever the engine starts with; the
    // designer default is true.
    get {
      try {
        return obj.GetUseSSL();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetUseSSL(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Determines which style request to use.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Determines which style request to use.")]
        [System.ComponentModel.DefaultValue(false)]
    public bool UseVirtualHosting {
    // Not set by the constructor either; its first value comes from the engine, and the designer
    // default is false.
    get {
      try {
        return obj.GetUseVirtualHosting();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetUseVirtualHosting(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>The object version to make requests against.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("The object version to make requests against.")]
        [System.ComponentModel.DefaultValue("")]
    public string VersionId {
    // Forwarded unchanged; an empty string is the designer default.
    get {
      try {
        return obj.GetVersionId();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetVersionId(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>Controls whether versioning is enabled for the currently selected bucket.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("Controls whether versioning is enabled for the currently selected bucket.")]
        [System.ComponentModel.DefaultValue(false)]
    public bool VersioningEnabled {
    // Both reading and writing go straight to the engine; this class keeps no copy of the flag.
    get {
      try {
        return obj.GetVersioningEnabled();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetVersioningEnabled(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

        ///<summary>A marker indicating what page of object versions to return next.</summary>
        [System.ComponentModel.Category("Wasabi")]
        [System.ComponentModel.Description("A marker indicating what page of object versions to return next.")]
        [System.ComponentModel.DefaultValue("")]
    public string VersionMarker {
    // Paging position for ListVersions, kept separately from ObjectMarker.
    get {
      try {
        return obj.GetVersionMarker();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
    set {
      try {
        obj.SetVersionMarker(value);
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }
  }

  
    /// <summary>Cancel an in-progress multipart upload.</summary>
    ///<remarks>
    ///Cancels a multipart upload that is in-progress.
    ///</remarks>
    public void AbortMultipartUpload(string objectName, string uploadId) {
      // Opening step shared by the operations: run the license check once per instance, then mark
      // it done even when DoLicenseCheck handled a LicenseException, so later calls go straight to
      // the engine.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        // objectName and uploadId are passed on without any check, so a null or empty value is
        // left for the engine to reject. Engine failures surface as ZenleRixWasabiException.
        obj.AbortMultipartUpload(objectName, uploadId);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Layout shared by every Async method below: license check, then the one-at-a-time guard, then
    /// Task.Run. The guard is set on the caller's thread before the task starts. A second Async
    /// call made right after this one returns is therefore refused, even if the task has not begun.
    /// </summary>
    public System.Threading.Tasks.Task AbortMultipartUploadAsync(string objectName, string uploadId) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "AbortMultipartUploadAsync";
      // The task catches EngineException instead of letting it fault. The returned Task completes
      // normally even when the engine call failed, and the failure shows only in
      // AbortMultipartUploadCompleted. Exceptions of other types skip the catch, still run the
      // finally, and fault the task.
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.AbortMultipartUpload(objectName, uploadId);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          // Cleared before the event is raised, so a Completed handler may start another Async
          // call; in the opposite order that call would still see this name and throw.
          asyncMethodName = "";
          // With no subscriber, no args are built, and an engine failure is not reported anywhere.
          if(AbortMultipartUploadCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            // ErrorCode and Description are filled only on failure; on success the args keep their
            // defaults.
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            AbortMultipartUploadCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Add a custom metadata item.</summary>
    ///<remarks>
    ///Use this method to add a custom metadata item.  The items will sent along with a request.
    ///</remarks>
    /// <param name="name">The name of the metadata item.</param>
    /// <param name="value">The value of the metadata item.</param>
    public void AddMetadata(string name, string value) {
      // Hands the pair to the engine's metadata collection; per the remarks, the items go out with
      // a later request, not with this call.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.AddMetadata(name, value);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Even this call takes the async guard, so until its task clears asyncMethodName any other
    /// Async method throws InvalidOperationException.
    /// </summary>
    public System.Threading.Tasks.Task AddMetadataAsync(string name, string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "AddMetadataAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.AddMetadata(name, value);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(AddMetadataCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            AddMetadataCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Add a custom query parameter.</summary>
    ///<remarks>
    ///Use this method to add a custom query parameter.  The query parameters will be sent along with the next request.
    ///</remarks>
    /// <param name="name">The name of the query parameter.</param>
    /// <param name="value">The value of the query parameter.</param>
    public void AddQueryParam(string name, string value) {
      // Passes the pair to the engine; per the remarks, it goes out with the next request.
      // ComposeObjects reads its part list from these parameters, so they have to be added before
      // it is called.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.AddQueryParam(name, value);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Uses the same guard and completion pattern as AbortMultipartUploadAsync; failure is reported
    /// only through AddQueryParamCompleted.
    /// </summary>
    public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "AddQueryParamAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.AddQueryParam(name, value);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(AddQueryParamCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            AddQueryParamCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Appends data to the end of an existing Wasabi object.</summary>
    ///<remarks>
    ///Use this method to append data to the end of an existing Wasabi object.
    ///</remarks>
    /// <param name="objectName">The name of the object to append data to.</param>
    public void AppendObject(string objectName) {
      // Takes no data argument; whatever the engine appends comes from the engine's own state, set
      // before this call.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.AppendObject(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Runs the append on the thread pool. Setting ObjectDataB or calling SetUploadStream while
    /// this task runs changes engine state that the task may be reading.
    /// </summary>
    public System.Threading.Tasks.Task AppendObjectAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "AppendObjectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.AppendObject(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(AppendObjectCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            AppendObjectCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Checks for the existence of a bucket.</summary>
    ///<remarks>
    ///Call this method to determine if a bucket exists.  The return value will be true if the bucket exists and false if it does not.
    ///</remarks>
    public bool BucketExists() {
      // Takes no bucket argument, so the engine decides which bucket to test from its own state.
      // An engine failure throws instead of returning false, so a false result means the engine
      // reported no such bucket.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        return obj.BucketExists();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// _retVal starts as default(bool), which is false, and stays false when the engine throws.
    /// Awaiting the task therefore cannot tell a missing bucket from a failed call; the error code
    /// in BucketExistsCompleted can.
    /// </summary>
    public System.Threading.Tasks.Task<bool> BucketExistsAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "BucketExistsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        bool _retVal = default(bool);
        try {
          _retVal = obj.BucketExists();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(BucketExistsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            BucketExistsCompleted(this, _retEvent);
          }
        }
        // Returned after the finally block, so the Completed event has already fired when the
        // task's result becomes available.
        return _retVal;
      });
    }


  
    /// <summary>Complete a multipart upload.</summary>
    ///<remarks>
    ///Use this method to complete an in-progress multipart upload.
    ///</remarks>
    /// <param name="objectName">The name of the object for the multipart upload.</param>
    /// <param name="uploadId">The ID of the in-progress multipart upload.</param>
    public void CompleteMultipartUpload(string objectName, string uploadId) {
      // Ends an upload begun with StartMultipartUpload. uploadId has to be the ID that
      // StartMultipartUpload returned, or one found by ListMultipartUploads.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.CompleteMultipartUpload(objectName, uploadId);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; a failure to complete is visible only through
    /// CompleteMultipartUploadCompleted.
    /// </summary>
    public System.Threading.Tasks.Task CompleteMultipartUploadAsync(string objectName, string uploadId) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CompleteMultipartUploadAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.CompleteMultipartUpload(objectName, uploadId);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(CompleteMultipartUploadCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            CompleteMultipartUploadCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Combine multiple objects into a composed object.</summary>
    ///<remarks>
    ///Use this method to combine multiple objects into a composed object.  The list of objects to combine is defined by using the <b>QueryParams</b> collection.  The query parameters should be added before using this method.  For each part the paramater name should be "parts", and the value the object name with an optional leading forward slash.
    ///</remarks>
    /// <param name="composedObjectName">The name of the combined object.</param>
    public void ComposeObjects(string composedObjectName) {
      // composedObjectName is the only argument; the sources come from the query parameters the
      // engine holds when this runs.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.ComposeObjects(composedObjectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// The task reads the query parameters when it runs, not when this method is called. Parameters
    /// added before the call are included; a change made after it may or may not be seen.
    /// </summary>
    public System.Threading.Tasks.Task ComposeObjectsAsync(string composedObjectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ComposeObjectsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.ComposeObjects(composedObjectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(ComposeObjectsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            ComposeObjectsCompleted(this, _retEvent);
          }
        }
      });
    }
    /// <summary>Returns run-time configuration settings.</summary>
    public string Config(string configurationString) {
      // Four keys are answered before any license check or engine call, so they work without a
      // license. NodeID comes from NodeInfo, build and major version are fixed strings, and
      // LicenseInfo comes from LicenseManager with the current rtk. Matching uses string ==, so it
      // is case-sensitive: "nodeid" falls through to the engine. A null argument matches none of
      // the four and reaches obj.Config.
      if (configurationString == ("NodeID")) return NodeInfo.GetNodeId();
      if (configurationString == ("BuildInfo")) return "20.0.8223";
      if (configurationString == ("MajorVersion")) return "20";
      if (configurationString == ("LicenseInfo")) return LicenseManager.GetLicenseInfo(51, typeof(Wasabi), rtk, "");
      // Every other string goes through the license check and on to the engine, whose answer is
      // returned as text.
      if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
      try {
        return obj.Config(configurationString);
      } catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally  {
      }
    }




  
    /// <summary>Copy an object to a new location.</summary>
    ///<remarks>
    ///Use this method to copy an object to a new location. Either the bucket or the object name can differ and can only contain characters from the safe (alphanumeric) characters set.
    ///</remarks>
    /// <param name="srcObjectName">The name of the source object.</param>
    /// <param name="destBucket">The name of the destination bucket.</param>
    /// <param name="destObjectName">The name of the destination object.</param>
    public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
      // The three strings go to the engine in the order given. Both destination values are plain
      // strings, so passing them in swapped order is not detected here.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.CopyObject(srcObjectName, destBucket, destObjectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; copy failures appear only in CopyObjectCompleted.
    /// </summary>
    public System.Threading.Tasks.Task CopyObjectAsync(string srcObjectName, string destBucket, string destObjectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CopyObjectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.CopyObject(srcObjectName, destBucket, destObjectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(CopyObjectCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            CopyObjectCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Copies a part from an existing object.</summary>
    ///<remarks>
    ///Use this method to copy a part from an existing object as a part of an existing multipart upload.
    ///</remarks>
    /// <param name="srcObjectName">The name of the source object.</param>
    /// <param name="destBucket">The name of the destination bucket.</param>
    /// <param name="destObjectName">The name of the destination object.</param>
    /// <param name="destPartNumber">The number of the destination part.  Parts are numbered from 1 through 10,000.</param>
    /// <param name="destUploadId">The ID of the destination multipart upload.</param>
    public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
      // destPartNumber is passed on without a check against the range in its description; a value
      // such as 0 reaches the engine, which decides whether to reject it.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Runs the part copy on the thread pool. Because the guard allows one Async call per instance,
    /// parts cannot be copied in parallel through one component.
    /// </summary>
    public System.Threading.Tasks.Task CopyPartAsync(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CopyPartAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(CopyPartCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            CopyPartCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Create a bucket.</summary>
    ///<remarks>
    ///Use this method to create a bucket.
    ///</remarks>
    public void CreateBucket() {
      // Takes no name argument; the engine creates the bucket from its own state, such as the
      // Bucket setting.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.CreateBucket();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; creation failures appear only in
    /// CreateBucketCompleted.
    /// </summary>
    public System.Threading.Tasks.Task CreateBucketAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CreateBucketAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.CreateBucket();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(CreateBucketCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            CreateBucketCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Create a folder object, which can act as a virtual folder, or an empty object.</summary>
    ///<remarks>
    ///Use this method to create a folder object, which can act as a virtual folder, or an empty object.
    ///</remarks>
    /// <param name="objectName">The name of the folder to create.</param>
    public void CreateObject(string objectName) {
      // Passes objectName to the engine unchanged, with no check or trailing-character handling
      // here.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.CreateObject(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in CreateObjectCompleted.
    /// </summary>
    public System.Threading.Tasks.Task CreateObjectAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CreateObjectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.CreateObject(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(CreateObjectCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            CreateObjectCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Delete a bucket.</summary>
    ///<remarks>
    ///Use this method to delete the currently selected bucket.  The bucket must be empty before being deleted.
    ///</remarks>
    public void DeleteBucket() {
      // Takes no bucket argument. Per the remarks, the bucket must be empty, and an engine
      // rejection arrives as ZenleRixWasabiException.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.DeleteBucket();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; a refused deletion appears only in
    /// DeleteBucketCompleted.
    /// </summary>
    public System.Threading.Tasks.Task DeleteBucketAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "DeleteBucketAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.DeleteBucket();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(DeleteBucketCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            DeleteBucketCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Delete an object.</summary>
    ///<remarks>
    ///Use this method to delete an object.
    ///</remarks>
    /// <param name="objectName">The name of the object to delete.</param>
    public void DeleteObject(string objectName) {
      // Blocks the calling thread until the engine returns; DeleteObjectAsync moves that wait to
      // the thread pool.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.DeleteObject(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in DeleteObjectCompleted.
    /// </summary>
    public System.Threading.Tasks.Task DeleteObjectAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "DeleteObjectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.DeleteObject(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(DeleteObjectCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            DeleteObjectCompleted(this, _retEvent);
          }
        }
      });
    }

    /// <summary>Processes events from the internal message queue.</summary>
    public void DoEvents() {
      // Has no Async variant and does not check asyncMethodName, so it can be called while an
      // Async task is running.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try  {
        obj.DoEvents();
      }  catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally { }
    }




  
    /// <summary>Retrieve the region that a bucket is located in.</summary>
    ///<remarks>
    ///Use this method to retrieve the region that a bucket is located in.
    ///</remarks>
    public string GetBucketLocation() {
      // Returns the engine's string as it is, with no mapping or default applied here.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        return obj.GetBucketLocation();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// _retVal stays null, the default for string, when the engine throws, so the task's result is
    /// null after a failed call.
    /// </summary>
    public System.Threading.Tasks.Task<string> GetBucketLocationAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "GetBucketLocationAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        string _retVal = default(string);
        try {
          _retVal = obj.GetBucketLocation();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(GetBucketLocationCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            GetBucketLocationCompleted(this, _retEvent);
          }
        }
        return _retVal;
      });
    }


  
    /// <summary>Retrieve the compliance settings for an object.</summary>
    ///<remarks>
    ///Use this method to retrieve the compliance settings for an object.
    ///</remarks>
    /// <param name="objectName">The name of the object whose compliance settings will be retrieved.</param>
    public void GetCompliance(string objectName) {
      // Returns nothing; whatever it retrieves stays in the engine, and ObjectCompliance is the
      // property that exposes an object's compliance settings.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.GetCompliance(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in GetComplianceCompleted.
    /// </summary>
    public System.Threading.Tasks.Task GetComplianceAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "GetComplianceAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.GetCompliance(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(GetComplianceCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            GetComplianceCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Retrieves a tamporary URL to access an object.</summary>
    ///<remarks>
    ///Use this method to retrieve a link to access an object. The link will be valid for the number of seconds specified by the <i>Expires</i> parameter.
    ///</remarks>
    /// <param name="objectName">The object to retrieve the link for.</param>
    /// <param name="expires">The amount of seconds the link will be valid for.</param>
    public string GetLink(string objectName, int expires) {
      // Per its parameter description, expires is in seconds: 3600 asks for a link that stays
      // valid for one hour. No range check is made here, so zero or negative values reach the
      // engine.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        return obj.GetLink(objectName, expires);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// The task's result is null when the engine throws, so a null link means the call failed;
    /// GetLinkCompleted holds the error code.
    /// </summary>
    public System.Threading.Tasks.Task<string> GetLinkAsync(string objectName, int expires) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "GetLinkAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        string _retVal = default(string);
        try {
          _retVal = obj.GetLink(objectName, expires);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(GetLinkCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            GetLinkCompleted(this, _retEvent);
          }
        }
        return _retVal;
      });
    }


  
    /// <summary>Download an object.</summary>
    ///<remarks>
    ///Use this method to download an object.
    ///</remarks>
    /// <param name="objectName">The name of the object to download.</param>
    public void GetObject(string objectName) {
      // The download goes wherever the engine is set up to put it. SetDownloadStream, LocalFile
      // and ObjectDataB are the members whose descriptions cover downloaded data or the local
      // file.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.GetObject(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync. The engine's transfer events for this download go
    /// through the Fire methods while the task runs.
    /// </summary>
    public System.Threading.Tasks.Task GetObjectAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "GetObjectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.GetObject(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(GetObjectCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            GetObjectCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Retrieve information about the specified object.</summary>
    ///<remarks>
    ///Use this method to retrieve basic information and metadata for the specified object.
    ///</remarks>
    /// <param name="objectName">The object to retrieve information for.</param>
    public void GetObjectInfo(string objectName) {
      // Metadata items come back through FireMetadataList, one call per item, while the engine
      // call runs.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.GetObjectInfo(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in GetObjectInfoCompleted.
    /// </summary>
    public System.Threading.Tasks.Task GetObjectInfoAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "GetObjectInfoAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.GetObjectInfo(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(GetObjectInfoCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            GetObjectInfoCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Interrupt the current method.</summary>
    ///<remarks>
    ///This method interrupts the current method.  This will cause any file transfers to terminate.
    ///</remarks>
    public void Interrupt() {
      // Has no Async variant and does not check asyncMethodName, so it can be called from another
      // thread while an Async task holds the guard.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.Interrupt();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }




  
    /// <summary>List the buckets in your account.</summary>
    ///<remarks>
    ///Use this method to list the buckets on your account.  Fo each bucket returned the <b>OnBucketList</b> event will fire.
    ///</remarks>
    public void ListBuckets() {
      // Each bucket reaches handlers through FireBucketList while the call runs, before this
      // method returns.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.ListBuckets();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync. ListBucketsCompleted fires after every
    /// OnBucketList call made during the listing.
    /// </summary>
    public System.Threading.Tasks.Task ListBucketsAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ListBucketsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.ListBuckets();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(ListBucketsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            ListBucketsCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>List the in-progress multipart uploads for the current bucket.</summary>
    ///<remarks>
    ///Use this method to list the in-progress multipart uploads for the current bucket.  The <b>OnObjectList</b> event is fired once for each multipart upload retrieved.
    ///</remarks>
    public void ListMultipartUploads() {
      // Each upload arrives through FireObjectList. The IDs found this way are the ones
      // UploadPart, ListParts, CompleteMultipartUpload and AbortMultipartUpload take.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.ListMultipartUploads();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in
    /// ListMultipartUploadsCompleted.
    /// </summary>
    public System.Threading.Tasks.Task ListMultipartUploadsAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ListMultipartUploadsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.ListMultipartUploads();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(ListMultipartUploadsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            ListMultipartUploadsCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Lists the objects in the current bucket.</summary>
    ///<remarks>
    ///<para>
    ///Use this method to list the objects in the current bucket.  The <b>OnObjectList</b> event is fired once for each object.
    ///</para><para>
    ///The <b>Objects</b> collection is also filled with information about the objects returned when the method is called.
    ///</para>
    ///</remarks>
    public void ListObjects() {
      // ObjectPrefix, ObjectDelimiter and ObjectMarker are engine state at call time. Common
      // prefixes come back through FirePrefixList, separately from the objects.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.ListObjects();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync. Objects reflects the listing only after the task
    /// has finished.
    /// </summary>
    public System.Threading.Tasks.Task ListObjectsAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ListObjectsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.ListObjects();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(ListObjectsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            ListObjectsCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>List the parts for the specified multipart upload.</summary>
    ///<remarks>
    ///Use this method to a list the parts of an in-progress multipart upload.  The <b>OnPartList</b> event is fired once for each part.
    ///</remarks>
    /// <param name="objectName">The name of the object with the in-progress multipart upload.</param>
    /// <param name="uploadId">The ID of the in-progress multipart upload.</param>
    public void ListParts(string objectName, string uploadId) {
      // PartMarker is engine state read when this runs; each part is reported through
      // FirePartList.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.ListParts(objectName, uploadId);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in ListPartsCompleted.
    /// </summary>
    public System.Threading.Tasks.Task ListPartsAsync(string objectName, string uploadId) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ListPartsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.ListParts(objectName, uploadId);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(ListPartsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            ListPartsCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>List the versions of the objects in the current bucket.</summary>
    ///<remarks>
    ///Use this method to list the versions of the objects in the current bucket.  The <b>OnObjectList</b> event is fired once for each object version.
    ///</remarks>
    public void ListVersions() {
      // VersionMarker is engine state read when this runs; each version is reported through
      // FireObjectList.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.ListVersions();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in ListVersionsCompleted.
    /// </summary>
    public System.Threading.Tasks.Task ListVersionsAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "ListVersionsAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.ListVersions();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(ListVersionsCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            ListVersionsCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Renames an existing bucket.</summary>
    ///<remarks>
    ///Use this method to rename a bucket.
    ///</remarks>
    /// <param name="bucketName">The name of the bucket to rename.</param>
    /// <param name="newName">The new name for the bucket.</param>
    public void RenameBucket(string bucketName, string newName) {
      // Both names are passed to the engine unchanged; nothing here compares them or checks for
      // empty values.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.RenameBucket(bucketName, newName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in RenameBucketCompleted.
    /// </summary>
    public System.Threading.Tasks.Task RenameBucketAsync(string bucketName, string newName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "RenameBucketAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.RenameBucket(bucketName, newName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(RenameBucketCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            RenameBucketCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Renames an existing folder.</summary>
    ///<remarks>
    ///Use this method to rename a folder.
    ///</remarks>
    /// <param name="folderName">The name of the folder to rename.</param>
    /// <param name="newName">The new name for the folder.</param>
    public void RenameFolder(string folderName, string newName) {
      // folderName and newName go to the engine as given, with no separator handling here.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.RenameFolder(folderName, newName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in RenameFolderCompleted.
    /// </summary>
    public System.Threading.Tasks.Task RenameFolderAsync(string folderName, string newName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "RenameFolderAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.RenameFolder(folderName, newName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(RenameFolderCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            RenameFolderCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Renames an existing object.</summary>
    ///<remarks>
    ///Use this method to rename an existing object.
    ///</remarks>
    /// <param name="objectName">The name of the object to rename.</param>
    /// <param name="newName">The new name for the object.</param>
    public void RenameObject(string objectName, string newName) {
      // objectName and newName go to the engine unchanged.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.RenameObject(objectName, newName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in RenameObjectCompleted.
    /// </summary>
    public System.Threading.Tasks.Task RenameObjectAsync(string objectName, string newName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "RenameObjectAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.RenameObject(objectName, newName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(RenameObjectCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            RenameObjectCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Reset the object.</summary>
    ///<remarks>
    ///Returns the object to an idle state, wiping all set properties.
    ///</remarks>
    public void Reset() {
      // Has no Async variant. It resets only the engine; rtk, rtk_pass and asyncMethodName live in
      // this class and are not touched, so the license state survives a reset.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.Reset();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

        /// <summary>Resets the headers to their default values.</summary>
        public void ResetHeaders() {
          // Forwards to the engine's header reset; it does not touch ParsedHeaders wrappers
          // already handed out, which were built before the call.
          if(!rtk_pass) {
            this.DoLicenseCheck();
            rtk_pass = true;
          }
          
          try{
            obj.ResetHeaders();
          }catch (EngineException ex) {
            throw new ZenleRixWasabiException(ex);
          } finally { }
        }

  
    /// <summary>Send a custom request.</summary>
    ///<remarks>
    ///This method allows to send requests other then GET, HEAD, PUT, POST or DELETE.
    ///</remarks>
    /// <param name="httpMethod">The custom HTTP method.</param>
    /// <param name="objectName">The name of the object.</param>
    /// <param name="requestBody">The body of the request.</param>
    public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
      // The three strings go to the engine as given; httpMethod is not compared with the methods
      // named in the remarks.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.SendCustomRequest(httpMethod, objectName, requestBody);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in
    /// SendCustomRequestCompleted.
    /// </summary>
    public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string objectName, string requestBody) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SendCustomRequestAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.SendCustomRequest(httpMethod, objectName, requestBody);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(SendCustomRequestCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            SendCustomRequestCompleted(this, _retEvent);
          }
        }
      });
    }
    /// <summary>Accepts a Stream object to store downloaded data in.</summary>
    public void SetDownloadStream(System.IO.Stream downloadStream) {
      // The Stream is wrapped by StreamAdapter.Wrap for the engine. Nothing in this class closes
      // it, so the caller keeps ownership.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
      } catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally  {
      }
    }
    /// <summary>Accepts a Stream object containing data to upload.</summary>
    public void SetUploadStream(System.IO.Stream uploadStream) {
      // Wrapped the same way as the download stream. The caller still owns the stream and has to
      // keep it open until the upload finishes.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
      } catch (EngineException e) {
        throw new ZenleRixWasabiException(e);
      } finally  {
      }
    }


  
    /// <summary>Start a new multipart upload.</summary>
    ///<remarks>
    ///Use this method to start a new multipart upload.  The upload id (which is used to refer to the multipart upload) is returned from the method.
    ///</remarks>
    /// <param name="objectName">The name of the object to start the multipart upload for.</param>
    public string StartMultipartUpload(string objectName) {
      // Returns the upload ID that the later multipart calls need; it is the value to keep for
      // UploadPart, CopyPart and CompleteMultipartUpload.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        return obj.StartMultipartUpload(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// The task's result is null when the engine throws; check for that before passing the ID to
    /// UploadPart or CompleteMultipartUpload.
    /// </summary>
    public System.Threading.Tasks.Task<string> StartMultipartUploadAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "StartMultipartUploadAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        string _retVal = default(string);
        try {
          _retVal = obj.StartMultipartUpload(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(StartMultipartUploadCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            StartMultipartUploadCompleted(this, _retEvent);
          }
        }
        return _retVal;
      });
    }


  
    /// <summary>Updates the access control settings of the current bucket.</summary>
    ///<remarks>
    ///Use this method to change the permission settings of the current bucket.
    ///</remarks>
    public void UpdateBucketACL() {
      // No policy is passed, so the settings applied come from engine state. AccessPolicy, whose
      // summary describes the policy applied to a bucket or object, has to be set before this
      // call.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.UpdateBucketACL();
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in UpdateBucketACLCompleted.
    /// </summary>
    public System.Threading.Tasks.Task UpdateBucketACLAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "UpdateBucketACLAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.UpdateBucketACL();
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(UpdateBucketACLCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            UpdateBucketACLCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Set the specified compliance settings for an object.</summary>
    ///<remarks>
    ///Use this method to set the compliance settings for an object.
    ///</remarks>
    /// <param name="objectName">The name of the object whose compliance settings are to be updated.</param>
    public void UpdateCompliance(string objectName) {
      // Only the object name is passed; the settings sent come from engine state, such as the
      // value assigned through ObjectCompliance.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.UpdateCompliance(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in
    /// UpdateComplianceCompleted.
    /// </summary>
    public System.Threading.Tasks.Task UpdateComplianceAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "UpdateComplianceAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.UpdateCompliance(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(UpdateComplianceCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            UpdateComplianceCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Updates the access control settings of an object.</summary>
    ///<remarks>
    ///Use this method to change the permission settings of an object.
    ///</remarks>
    /// <param name="objectName">The name of the object to be modified.</param>
    public void UpdateObjectACL(string objectName) {
      // Only the object name is passed; the permission settings come from engine state, as for
      // UpdateBucketACL.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.UpdateObjectACL(objectName);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// Same pattern as AbortMultipartUploadAsync; failures appear only in UpdateObjectACLCompleted.
    /// </summary>
    public System.Threading.Tasks.Task UpdateObjectACLAsync(string objectName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "UpdateObjectACLAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.UpdateObjectACL(objectName);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(UpdateObjectACLCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            UpdateObjectACLCompleted(this, _retEvent);
          }
        }
      });
    }


  
    /// <summary>Upload a part as a part of a multipart upload.</summary>
    ///<remarks>
    ///<para>
    ///Upload a part as a part of a multipart upload.
    ///</para><para>
    ///The upload id of an in-progress multipart upload can be obtained from the <b>StartMultipartUpload</b> method or by listing the in-progress multipart uploads with the <b>ListMultipartUploads</b> method.
    ///</para>
    ///</remarks>
    /// <param name="objectName">The name of the object for the upload.</param>
    /// <param name="partNumber">The part number for the part.  Part numbers can range from 1 to 10,000.</param>
    /// <param name="uploadId">The ID of the in-progress multipart upload.</param>
    public void UploadPart(string objectName, int partNumber, string uploadId) {
      // partNumber goes to the engine without a range check here. The part's data is not an
      // argument and comes from engine state set before the call.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 

      try {
        obj.UploadPart(objectName, partNumber, uploadId);
      } catch (EngineException ex) {
        throw new ZenleRixWasabiException(ex);
      } finally { 
      }
    }

    /// <summary>
    /// The guard allows one Async call per instance, so uploading parts in parallel needs separate
    /// Wasabi instances. A second UploadPartAsync on the same instance throws until the first task
    /// has finished.
    /// </summary>
    public System.Threading.Tasks.Task UploadPartAsync(string objectName, int partNumber, string uploadId) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      } 
      if (asyncMethodName.Length > 0) 
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "UploadPartAsync";
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try {
          obj.UploadPart(objectName, partNumber, uploadId);
        } catch (EngineException _ex) {
          ex = _ex;
        }
        finally {
          asyncMethodName = "";
          if(UploadPartCompleted != null) {
            WasabiAsyncCompletedEventArgs _retEvent = new WasabiAsyncCompletedEventArgs();
            if (ex != null) {
              _retEvent._ErrorCode = ex.GetCode();
              _retEvent._Description = ex.GetDescription();
            }
            UploadPartCompleted(this, _retEvent);
          }
        }
      });
    }
  }





  }
