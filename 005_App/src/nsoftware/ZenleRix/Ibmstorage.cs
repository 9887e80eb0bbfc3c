/*
 * Wraps one MultipartTransferConfiguration engine object in a designer-visible
 * System.ComponentModel.Component and routes every public member through it. The constructor
 * creates the engine, passes it this component and a private lock object, and seeds default
 * property values. Property accessors read or write engine state and convert EngineException. The
 * public Fire methods turn positional arguments into event-args objects, raise the matching event,
 * and keep handler exceptions from reaching the caller. Public methods first pass a license check
 * that runs once per instance, then call the engine either directly or on a thread-pool task. The
 * Async forms share a single in-flight guard and report through per-method Completed events.
 */
namespace nsoftware.ZenleRix {
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Crypto;
using LicenseManager = App.Crypto.LicenseManager;
using LicenseException = App.Crypto.LicenseException;
using SharedCore;

/// <summary>
/// Wrapper component that forwards every property, method and event to one
/// MultipartTransferConfiguration instance. Engine failures reach callers as
/// ZenleRixIbmstorageException from synchronous calls, or only through the matching Completed
/// event from the Async forms.
/// </summary>
public class Ibmstorage : System.ComponentModel.Component, IStorageComponent, IAsyncOperations, ISyncRootProvider, IComponentConfig {
  /// <summary>
  /// The engine that holds all state this component exposes. It is created once in the constructor
  /// and released only through Dispose. Every property, method and Fire helper below dereferences
  /// it without a null check.
  /// </summary>
  private MultipartTransferConfiguration obj;
  /// <summary>
  /// A fresh lock object made per instance and handed to the engine at construction. The SyncRoot
  /// property does not read this field; it asks the engine, so a value set through SyncRoot can
  /// replace what callers see.
  /// </summary>
  private object syncObj;

  /// <summary>
  /// Key text used by the license check. It is filled from the string constructor argument, from
  /// the RuntimeLicense setter, or lazily by the RuntimeLicense getter. Setting RuntimeLicense to
  /// "-" makes it null again.
  /// </summary>
  private string rtk;
  /// <summary>
  /// Becomes true once DoLicenseCheck has run for this instance. Each licensed method tests it
  /// first, so the check runs at most once unless two threads race past the test. Nothing in this
  /// class sets it back to false.
  /// </summary>
  private bool rtk_pass = false;
  private object uiContext;

            private static bool IsAndroid = false;
            private static System.Reflection.Assembly UIAssembly = null;
  /// <summary>
  /// Chains to the string constructor with an empty key, so no license check happens during
  /// construction; the first licensed method call runs it instead.
  /// </summary>
  public Ibmstorage() : this("") {}

  /// <summary>
  /// Runs the full string constructor with an empty key first, then stores the supplied context
  /// object in uiContext.
  /// </summary>
  public Ibmstorage(object context) : this("") {
    uiContext = context;
  }
  /// <summary>
  /// Name of the Async method currently running, or "" when none is. All Async methods share this
  /// one field, so only one of them can be pending per instance. For example, while
  /// ListObjectsAsync runs, a call to GetObjectAsync throws InvalidOperationException. Synchronous
  /// methods never look at it.
  /// </summary>
  string asyncMethodName = "";

  /// <summary>
  /// Builds the engine, applies starting values, and runs the license check at once when a
  /// non-empty key is given. With null or "" the check is left for the first licensed call.
  /// </summary>
  public Ibmstorage(string rtk) {
    try {
      syncObj = new object();
      // The engine receives this component and syncObj. It must exist before any setter below, and
      // before any property or method on this class is used.
      obj = new MultipartTransferConfiguration(this, syncObj);
      // Each setter call here is the same one the matching public property setter uses. For
      // example, SetAccessKey is the AccessKey setter and SetTimeout is the Timeout setter.
      obj.SetAccessKey("");
      obj.SetAccessPolicy(0);
      obj.SetBucket("");
      obj.SetEncryptionAlgorithm(0);
      obj.SetFollowRedirects(0);
      obj.SetLocalFile("");
      obj.SetOverwrite(false);
      // Region "us", Timeout 60 and Overwrite false match the DefaultValue attributes on those
      // properties. The designer compares a property against its DefaultValue to decide whether to
      // write it out, so change both places together.
      obj.SetRegion("us");
      obj.SetSecretKey("");
      obj.SetTimeout(60);
    } catch (EngineException exc) { }
          // The parameter shadows the field here, which is why the assignment below uses this.rtk.
          // A null key and an empty key are treated the same and both skip the immediate check.
          if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        // Marks the check as done so that licensed methods do not repeat it for this instance.
        rtk_pass = true;
      }
  }

  /// <summary>
  /// Releases the engine. It is kept separate so that Dispose(bool) can wrap it in try/finally.
  /// </summary>
  private void MyDispose() {
	  obj.Dispose();
  }
  /// <summary>
  /// Disposes the engine whatever the value of disposing is. The base Component disposal still runs
  /// when obj.Dispose throws, because of the finally block.
  /// </summary>
  protected override void Dispose(bool disposing) {
    try {
      MyDispose();
    }
    finally {
      // Runs even when MyDispose throws, so the Component base cleanup always happens; the
      // exception still propagates afterwards.
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Passes the fixed number 79, this type and the current key to LicenseManager._zyA. Only
  /// LicenseException is caught: its message goes to ShowTrialDialog with a fixed title, and the
  /// flag is set. Any other exception type leaves this method, and because every caller runs this
  /// check before its own try block, that exception reaches the caller without being converted.
  /// </summary>
  private void DoLicenseCheck() {
    try {
          LicenseManager._zyA(79, typeof(Ibmstorage), this.rtk);
    } catch (LicenseException e) {
          string title = "ZenleRix 2020 (Ibmstorage)";
          string text = e.Message;
          ShowTrialDialog(text, title);
          rtk_pass = true;
    }
  }

  private void ShowTrialDialog(string error, string title) {
  }
   
  [DefaultValue("")]
  [Category("IBMStorage")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
      get {
          if (rtk != null && rtk.Length > 0) {
              return rtk;
          }
          try {
              // Receives a status through ref, but the getter never reads it after the call.
              int sCode = 0;
                  rtk = LicenseManager._3jA(79, typeof(Ibmstorage), ref sCode);
          }
          catch (Exception ex) { }
          if (rtk != null)
              return rtk;

          // Reached when no key was stored and the lookup gave null or failed, so callers always
          // get a non-null string.
          return "";
      }
      // Null or empty values leave the stored key unchanged. Setting the key after the license
      // check has run neither reruns the check nor clears rtk_pass.
      set {
          if (value != null && value.Length > 0) {
              rtk = value;
          }
          // "-" is non-empty, so the line above first stores it; this line then clears the field
          // to null. The next getter read then asks LicenseManager again.
          if (value == "-") {
              rtk = null;
          }
      }
  }

  [Description("Information about the component. Click to visit the product web page.")]
  [DefaultValue("ZenleRix 2020 - www.nsoftware.example")]
  public string About {
      get { return "ZenleRix 2020 [Build 8223]"; }
      set { }
  }

        [Description("Fires once for each bucket returned when listing buckets.")]
      public event OnBucketListHandler OnBucketList;
      public delegate void OnBucketListHandler(object sender, IbmstorageBucketListEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireBucketList"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
    if (OnBucketList != null) {
      IbmstorageBucketListEventArgs e = new IbmstorageBucketListEventArgs();
        
      // Each args object takes the engine's charset at the time it fires, so a charset change
      // between two events can give them different values.
      e.Charset = obj.GetCharset();
      e._BucketName = bucketName;
      e._CreationDate = creationDate;
      e._OwnerId = ownerId;
      e._OwnerName = ownerName;
      
      // An exception from the handler is not allowed to unwind into the engine. It is wrapped with
      // code -1, reported through OnError, and then handed to the engine through ReportError.
      try {
          OnBucketList(this, e);
      }catch(Exception exc_BucketList) {
        // The handler's exception becomes the inner exception, the code is fixed at -1, and the
        // description is the event name followed by the handler's message. OnError subscribers
        // receive that code and text through ReportEventError.
        EngineException cs_exc_BucketList = new EngineException(exc_BucketList, -1, "An unhandled error occurred in the BucketList event handler: " + exc_BucketList.Message);
        ReportEventError(cs_exc_BucketList);
        obj.ReportError(cs_exc_BucketList);
      }
    }
  }

        [Description("Fired when a document finishes transferring.")]
      public event OnEndTransferHandler OnEndTransfer;
      public delegate void OnEndTransferHandler(object sender, IbmstorageEndTransferEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireEndTransfer"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndTransfer(int direction) {
    if (OnEndTransfer != null) {
      IbmstorageEndTransferEventArgs e = new IbmstorageEndTransferEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      
      try {
          OnEndTransfer(this, e);
      }catch(Exception exc_EndTransfer) {
        EngineException cs_exc_EndTransfer = new EngineException(exc_EndTransfer, -1, "An unhandled error occurred in the EndTransfer event handler: " + exc_EndTransfer.Message);
        ReportEventError(cs_exc_EndTransfer);
        obj.ReportError(cs_exc_EndTransfer);
      }
    }
  }

        [Description("Information about errors during data delivery.")]
      public event OnErrorHandler OnError;
      public delegate void OnErrorHandler(object sender, IbmstorageErrorEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireError"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      IbmstorageErrorEventArgs e = new IbmstorageErrorEventArgs();
        
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      
      try {
          OnError(this, e);
      }catch(Exception exc_Error) {
      EngineException cs_exc_Error = new EngineException(exc_Error, -1, "An unhandled error occurred in the Error event handler: " + exc_Error.Message);
        // This is the only route by which an OnError handler failure is reported; no second
        // OnError event is raised for it.
        obj.ReportError(cs_exc_Error);
      }
    }
  }


        [Description("Fires after each part in an automatic multipart upload is complete.")]
      public event OnFragmentCompleteHandler OnFragmentComplete;
      public delegate void OnFragmentCompleteHandler(object sender, IbmstorageFragmentCompleteEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireFragmentComplete"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
    if (OnFragmentComplete != null) {
      IbmstorageFragmentCompleteEventArgs e = new IbmstorageFragmentCompleteEventArgs();
        
      e.Charset = obj.GetCharset();
      e._FragmentNumber = fragmentNumber;
      e._FragmentCount = fragmentCount;
      // Copies the incoming value so that handlers see the engine's current setting and can change
      // it through the args object.
      e._Interrupt = interrupt[0];
      
      try {
          OnFragmentComplete(this, e);
      }catch(Exception exc_FragmentComplete) {
        EngineException cs_exc_FragmentComplete = new EngineException(exc_FragmentComplete, -1, "An unhandled error occurred in the FragmentComplete event handler: " + exc_FragmentComplete.Message);
        ReportEventError(cs_exc_FragmentComplete);
        obj.ReportError(cs_exc_FragmentComplete);
      }
      // This line sits after the try/catch, so the handler's choice is written back even when the
      // handler threw. For example, if interrupt[0] is false and the handler sets the interrupt
      // flag before throwing, the engine still finds true in interrupt[0].
      interrupt[0] = e._Interrupt;
    }
  }

        [Description("Fired every time a header line comes in.")]
      public event OnHeaderHandler OnHeader;
      public delegate void OnHeaderHandler(object sender, IbmstorageHeaderEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireHeader"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireHeader(string field, string value) {
    if (OnHeader != null) {
      IbmstorageHeaderEventArgs e = new IbmstorageHeaderEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Field = field;
      e._Value = value;
      
      try {
          OnHeader(this, e);
      }catch(Exception exc_Header) {
      EngineException cs_exc_Header = new EngineException(exc_Header, -1, "An unhandled error occurred in the Header event handler: " + exc_Header.Message);
        ReportEventError(cs_exc_Header);
        obj.ReportError(cs_exc_Header);
      }
    }
  }

        [Description("Fires once for each log message.")]
      public event OnLogHandler OnLog;
      public delegate void OnLogHandler(object sender, IbmstorageLogEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireLog"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireLog(int logLevel, string message, string logType) {
    if (OnLog != null) {
      IbmstorageLogEventArgs e = new IbmstorageLogEventArgs();
        
      e.Charset = obj.GetCharset();
      e._LogLevel = logLevel;
      e._Message = message;
      e._LogType = logType;
      
      try {
          OnLog(this, e);
      }catch(Exception exc_Log) {
      EngineException cs_exc_Log = new EngineException(exc_Log, -1, "An unhandled error occurred in the Log event handler: " + exc_Log.Message);
        ReportEventError(cs_exc_Log);
        obj.ReportError(cs_exc_Log);
      }
    }
  }

        [Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
      public event OnMetadataListHandler OnMetadataList;
      public delegate void OnMetadataListHandler(object sender, IbmstorageMetadataListEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireMetadataList"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireMetadataList(string name, string value) {
    if (OnMetadataList != null) {
      IbmstorageMetadataListEventArgs e = new IbmstorageMetadataListEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Name = name;
      e._Value = value;
      
      try {
          OnMetadataList(this, e);
      }catch(Exception exc_MetadataList) {
        EngineException cs_exc_MetadataList = new EngineException(exc_MetadataList, -1, "An unhandled error occurred in the MetadataList event handler: " + exc_MetadataList.Message);
        ReportEventError(cs_exc_MetadataList);
        obj.ReportError(cs_exc_MetadataList);
      }
    }
  }

        [Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
      public event OnObjectListHandler OnObjectList;
      public delegate void OnObjectListHandler(object sender, IbmstorageObjectListEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireObjectList"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireObjectList(string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
    if (OnObjectList != null) {
      IbmstorageObjectListEventArgs e = new IbmstorageObjectListEventArgs();
        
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
      }catch(Exception exc_ObjectList) {
        EngineException cs_exc_ObjectList = new EngineException(exc_ObjectList, -1, "An unhandled error occurred in the ObjectList event handler: " + exc_ObjectList.Message);
        ReportEventError(cs_exc_ObjectList);
        obj.ReportError(cs_exc_ObjectList);
      }
    }
  }

        [Description("Fires once for every part returned when listing a multipart upload's parts.")]
      public event OnPartListHandler OnPartList;
      public delegate void OnPartListHandler(object sender, IbmstoragePartListEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FirePartList"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
    if (OnPartList != null) {
      IbmstoragePartListEventArgs e = new IbmstoragePartListEventArgs();
        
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
      }catch(Exception exc_PartList) {
        EngineException cs_exc_PartList = new EngineException(exc_PartList, -1, "An unhandled error occurred in the PartList event handler: " + exc_PartList.Message);
        ReportEventError(cs_exc_PartList);
        obj.ReportError(cs_exc_PartList);
      }
    }
  }

        [Description("Fires once for each common prefix returned when listing objects.")]
      public event OnPrefixListHandler OnPrefixList;
      public delegate void OnPrefixListHandler(object sender, IbmstoragePrefixListEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FirePrefixList"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePrefixList(string prefix) {
    if (OnPrefixList != null) {
      IbmstoragePrefixListEventArgs e = new IbmstoragePrefixListEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Prefix = prefix;
      
      try {
          OnPrefixList(this, e);
      }catch(Exception exc_PrefixList) {
        EngineException cs_exc_PrefixList = new EngineException(exc_PrefixList, -1, "An unhandled error occurred in the PrefixList event handler: " + exc_PrefixList.Message);
        ReportEventError(cs_exc_PrefixList);
        obj.ReportError(cs_exc_PrefixList);
      }
    }
  }

        [Description("Fires during an upload or download to indicate transfer progress.")]
      public event OnProgressHandler OnProgress;
      public delegate void OnProgressHandler(object sender, IbmstorageProgressEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireProgress"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
    if (OnProgress != null) {
      IbmstorageProgressEventArgs e = new IbmstorageProgressEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._TotalBytes = totalBytes;
      e._PercentDone = percentDone;
      
      try {
          OnProgress(this, e);
      }catch(Exception exc_Progress) {
        EngineException cs_exc_Progress = new EngineException(exc_Progress, -1, "An unhandled error occurred in the Progress event handler: " + exc_Progress.Message);
        ReportEventError(cs_exc_Progress);
        obj.ReportError(cs_exc_Progress);
      }
    }
  }

        [Description("Fired after the server presents its certificate to the client.")]
      public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
      public delegate void OnSSLServerAuthenticationHandler(object sender, IbmstorageSSLServerAuthenticationEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireSSLServerAuthentication"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    if (OnSSLServerAuthentication != null) {
      IbmstorageSSLServerAuthenticationEventArgs e = new IbmstorageSSLServerAuthenticationEventArgs();
        
      e.Charset = obj.GetCharset();
      // The certificate bytes are handed over as the same array reference, without a copy.
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      // The incoming acceptance value becomes the handler's starting point. A handler that does
      // not touch it leaves the engine's value as it was.
      e._Accept = accept[0];
      
      try {
          OnSSLServerAuthentication(this, e);
      }catch(Exception exc_SSLServerAuthentication) {
        EngineException cs_exc_SSLServerAuthentication = new EngineException(exc_SSLServerAuthentication, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + exc_SSLServerAuthentication.Message);
        ReportEventError(cs_exc_SSLServerAuthentication);
        obj.ReportError(cs_exc_SSLServerAuthentication);
      }
      // Runs after the catch as well, so the acceptance value a handler set before throwing still
      // reaches the engine.
      accept[0] = e._Accept;
    }
  }

        [Description("Shows the progress of the secure connection.")]
      public event OnSSLStatusHandler OnSSLStatus;
      public delegate void OnSSLStatusHandler(object sender, IbmstorageSSLStatusEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireSSLStatus"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus != null) {
      IbmstorageSSLStatusEventArgs e = new IbmstorageSSLStatusEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Message = message;
      
      try {
          OnSSLStatus(this, e);
      }catch(Exception exc_SSLStatus) {
        EngineException cs_exc_SSLStatus = new EngineException(exc_SSLStatus, -1, "An unhandled error occurred in the SSLStatus event handler: " + exc_SSLStatus.Message);
        ReportEventError(cs_exc_SSLStatus);
        obj.ReportError(cs_exc_SSLStatus);
      }
    }
  }

        [Description("Fired when a document starts transferring (after the headers).")]
      public event OnStartTransferHandler OnStartTransfer;
      public delegate void OnStartTransferHandler(object sender, IbmstorageStartTransferEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireStartTransfer"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartTransfer(int direction) {
    if (OnStartTransfer != null) {
      IbmstorageStartTransferEventArgs e = new IbmstorageStartTransferEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      
      try {
          OnStartTransfer(this, e);
      }catch(Exception exc_StartTransfer) {
        EngineException cs_exc_StartTransfer = new EngineException(exc_StartTransfer, -1, "An unhandled error occurred in the StartTransfer event handler: " + exc_StartTransfer.Message);
        ReportEventError(cs_exc_StartTransfer);
        obj.ReportError(cs_exc_StartTransfer);
      }
    }
  }

        [Description("Fired while a document transfers (delivers document).")]
      public event OnTransferHandler OnTransfer;
      public delegate void OnTransferHandler(object sender, IbmstorageTransferEventArgs e);

      /// <include file='Doc/IbmstorageDocs.xml' path='docs/doc[@for="Ibmstorage.FireTransfer"]/*' />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
    if (OnTransfer != null) {
      IbmstorageTransferEventArgs e = new IbmstorageTransferEventArgs();
        
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
      
      try {
          OnTransfer(this, e);
      }catch(Exception exc_Transfer) {
        EngineException cs_exc_Transfer = new EngineException(exc_Transfer, -1, "An unhandled error occurred in the Transfer event handler: " + exc_Transfer.Message);
        ReportEventError(cs_exc_Transfer);
        obj.ReportError(cs_exc_Transfer);
      }
    }
  }

  /// <summary>
  /// Raises OnError directly instead of through FireError, using the code and description taken
  /// from the wrapped handler exception; for calls from the Fire methods the code is -1. Nothing
  /// happens when no OnError handler is attached. Unlike FireError, this method does not set
  /// Charset on the args object.
  /// </summary>
  private void ReportEventError(EngineException ce) {
      if (OnError != null) {
          IbmstorageErrorEventArgs e = new IbmstorageErrorEventArgs();
          e._ErrorCode = ce.GetCode();
          e._Description = ce.GetDescription();
          OnError(this, e);
      }
  }

    #region Properties

    [Description("A collection of buckets.")]
    [Category("IBMStorage")]
      public S3BucketList Buckets {
      get {
        try {
          return new S3BucketList(obj.GetBuckets(), true);
        } catch(EngineException exc_Buckets) {
          throw new ZenleRixIbmstorageException(exc_Buckets);
        }
      }
    }

    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
        get { return obj.GetSyncRoot(); }
        set { obj.SetSyncRoot(value); }
    }
    [Description("The access key to use for authentication.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string AccessKey {
      get {
        try {
          // Every property follows the same pattern: read or write through the engine, and rewrap
          // EngineException as ZenleRixIbmstorageException so callers only need to catch one
          // type.
          return obj.GetAccessKey();
        } catch(EngineException exc_AccessKey) {
          throw new ZenleRixIbmstorageException(exc_AccessKey);
        }
      }
      set {
        try {
          obj.SetAccessKey(value);
        } catch(EngineException exc_AccessKey) {
          throw new ZenleRixIbmstorageException(exc_AccessKey);
        }
      }
    }

    [Description("The canned access policy to apply to a bucket or object.")]
    [DefaultValue(IbmstorageAccessPolicies.ptPrivate)]
    [Category("IBMStorage")]
    public IbmstorageAccessPolicies AccessPolicy {
      get {
        try {
          return (IbmstorageAccessPolicies)obj.GetAccessPolicy();
        } catch(EngineException exc_AccessPolicy) {
          throw new ZenleRixIbmstorageException(exc_AccessPolicy);
        }
      }
      set {
        try {
          obj.SetAccessPolicy((int)value);
        } catch(EngineException exc_AccessPolicy) {
          throw new ZenleRixIbmstorageException(exc_AccessPolicy);
        }
      }
    }

    [Description("Selects a bucket.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string Bucket {
      get {
        try {
          return obj.GetBucket();
        } catch(EngineException exc_Bucket) {
          throw new ZenleRixIbmstorageException(exc_Bucket);
        }
      }
      set {
        try {
          obj.SetBucket(value);
        } catch(EngineException exc_Bucket) {
          throw new ZenleRixIbmstorageException(exc_Bucket);
        }
      }
    }

    [Description("Content disposition to send for an object.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string ContentDisposition {
      get {
        try {
          return obj.GetContentDisposition();
        } catch(EngineException exc_ContentDisposition) {
          throw new ZenleRixIbmstorageException(exc_ContentDisposition);
        }
      }
      set {
        try {
          obj.SetContentDisposition(value);
        } catch(EngineException exc_ContentDisposition) {
          throw new ZenleRixIbmstorageException(exc_ContentDisposition);
        }
      }
    }

    [Description("Content type to send for an object.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string ContentType {
      get {
        try {
          return obj.GetContentType();
        } catch(EngineException exc_ContentType) {
          throw new ZenleRixIbmstorageException(exc_ContentType);
        }
      }
      set {
        try {
          obj.SetContentType(value);
        } catch(EngineException exc_ContentType) {
          throw new ZenleRixIbmstorageException(exc_ContentType);
        }
      }
    }

    [Description("The encryption algorithm.")]
    [DefaultValue(IbmstorageEncryptionAlgorithms.eaAES)]
    [Category("IBMStorage")]
    public IbmstorageEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (IbmstorageEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
        } catch(EngineException exc_EncryptionAlgorithm) {
          throw new ZenleRixIbmstorageException(exc_EncryptionAlgorithm);
        }
      }
      set {
        try {
          obj.SetEncryptionAlgorithm((int)value);
        } catch(EngineException exc_EncryptionAlgorithm) {
          throw new ZenleRixIbmstorageException(exc_EncryptionAlgorithm);
        }
      }
    }

    [Description("The encryption password.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string EncryptionPassword {
      get {
        try {
          return obj.GetEncryptionPassword();
        } catch(EngineException exc_EncryptionPassword) {
          throw new ZenleRixIbmstorageException(exc_EncryptionPassword);
        }
      }
      set {
        try {
          obj.SetEncryptionPassword(value);
        } catch(EngineException exc_EncryptionPassword) {
          throw new ZenleRixIbmstorageException(exc_EncryptionPassword);
        }
      }
    }

    [Description("A set of properties related to firewall access.")]
    [Category("IBMStorage")]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings retVal_Firewall = obj.GetFirewall();
          return (retVal_Firewall == null) ? null : new Firewall(retVal_Firewall); }
        catch (EngineException exc_Firewall) {
          throw new ZenleRixIbmstorageException(exc_Firewall);
        }
      }
      set {
        try {
          obj.SetFirewall((value == null) ? null : value.Unwrap());
        } catch(EngineException exc_Firewall) {
          throw new ZenleRixIbmstorageException(exc_Firewall);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return this.Firewall != null; }

    [Description("Determines what happens when the server issues a redirect.")]
    [DefaultValue(IbmstorageFollowRedirects.frNever)]
    [Category("IBMStorage")]
    public IbmstorageFollowRedirects FollowRedirects {
      get {
        try {
          return (IbmstorageFollowRedirects)obj.GetFollowRedirects();
        } catch(EngineException exc_FollowRedirects) {
          throw new ZenleRixIbmstorageException(exc_FollowRedirects);
        }
      }
      set {
        try {
          obj.SetFollowRedirects((int)value);
        } catch(EngineException exc_FollowRedirects) {
          throw new ZenleRixIbmstorageException(exc_FollowRedirects);
        }
      }
    }

    [Description("The current status of the component.")]
    [DefaultValue(true)]
    [Category("IBMStorage")]
    public bool Idle {
      get {
        try {
          return obj.GetIdle();
        } catch(EngineException exc_Idle) {
          throw new ZenleRixIbmstorageException(exc_Idle);
        }
      }
    }

    [Description("The location of the local file.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string LocalFile {
      // No file check is made here; the path text is passed to the engine as given.
      get {
        try {
          return obj.GetLocalFile();
        } catch(EngineException exc_LocalFile) {
          throw new ZenleRixIbmstorageException(exc_LocalFile);
        }
      }
      set {
        try {
          obj.SetLocalFile(value);
        } catch(EngineException exc_LocalFile) {
          throw new ZenleRixIbmstorageException(exc_LocalFile);
        }
      }
    }

    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        } catch(EngineException exc_LocalHost) {
          throw new ZenleRixIbmstorageException(exc_LocalHost);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        } catch(EngineException exc_LocalHost) {
          throw new ZenleRixIbmstorageException(exc_LocalHost);
        }
      }
    }

    [Description("A collection of metadata items.")]
    [Category("IBMStorage")]
      public S3MetadataList Metadata {
      get {
        try {
          return new S3MetadataList(obj.GetMetadata(), false);
        } catch(EngineException exc_Metadata) {
          throw new ZenleRixIbmstorageException(exc_Metadata);
        }
      }
    }

    [Description("The data that was downloaded, or that should be uploaded.")]
      [Category("IBMStorage")]
    public byte[] ObjectDataB {
      get {
        try {
          return obj.GetObjectData();
        } catch(EngineException exc_ObjectDataB) {
          throw new ZenleRixIbmstorageException(exc_ObjectDataB);
        }
      }
      set {
        try {
          // Clone gives the engine its own array. Later changes the caller makes to the array it
          // passed in do not reach the engine. Null passes through as null.
          obj.SetObjectData((byte[])((value != null) ? value.Clone() : null));
        } catch(EngineException exc_ObjectDataB) {
          throw new ZenleRixIbmstorageException(exc_ObjectDataB);
        }
      }
    }

    [DefaultValue("")]
    [Category("IBMStorage")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public string ObjectData {
      get {
        try {
          // Decodes whatever bytes the engine holds at the moment of the read.
          return TextEncoding.GetString(obj.GetObjectData(), obj.GetCharset());
        } catch (EngineException exc_ObjectData) {
          throw new ZenleRixIbmstorageException(exc_ObjectData);
        }
      }
      set {
        try {
          // Encodes with the charset in effect at the moment of assignment.
          obj.SetObjectData(TextEncoding.GetBytes(value, obj.GetCharset()));
        } catch (EngineException exc_ObjectData) {
          throw new ZenleRixIbmstorageException(exc_ObjectData);
        }
      }
    }
    /// <summary>
    /// Gives the engine a copy of length bytes of value, starting at offset, made by
    /// ByteArrayHelper.CopyRange. For example, offset 4 and length 10 on a 20-byte array passes
    /// bytes 4 to 13. Unlike the other public methods, it runs no license check.
    /// </summary>
    public void SetObjectData(byte[] value, int offset, int length) {
      try {
        obj.SetObjectData(ByteArrayHelper.CopyRange(value, offset, length));
      }
      catch (EngineException exc) {
        throw new ZenleRixIbmstorageException(exc);
      }
    }

    [Description("The delimiter string to use when listing objects.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string ObjectDelimiter {
      get {
        try {
          return obj.GetObjectDelimiter();
        } catch(EngineException exc_ObjectDelimiter) {
          throw new ZenleRixIbmstorageException(exc_ObjectDelimiter);
        }
      }
      set {
        try {
          obj.SetObjectDelimiter(value);
        } catch(EngineException exc_ObjectDelimiter) {
          throw new ZenleRixIbmstorageException(exc_ObjectDelimiter);
        }
      }
    }

    [Description("A marker indicating what page of objects to return next.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string ObjectMarker {
      get {
        try {
          return obj.GetObjectMarker();
        } catch(EngineException exc_ObjectMarker) {
          throw new ZenleRixIbmstorageException(exc_ObjectMarker);
        }
      }
      set {
        try {
          obj.SetObjectMarker(value);
        } catch(EngineException exc_ObjectMarker) {
          throw new ZenleRixIbmstorageException(exc_ObjectMarker);
        }
      }
    }

    [Description("A prefix used to restrict the results returned when listing objects.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string ObjectPrefix {
      get {
        try {
          return obj.GetObjectPrefix();
        } catch(EngineException exc_ObjectPrefix) {
          throw new ZenleRixIbmstorageException(exc_ObjectPrefix);
        }
      }
      set {
        try {
          obj.SetObjectPrefix(value);
        } catch(EngineException exc_ObjectPrefix) {
          throw new ZenleRixIbmstorageException(exc_ObjectPrefix);
        }
      }
    }

    [Description("A collection of objects.")]
    [Category("IBMStorage")]
      public S3ObjectList Objects {
      get {
        try {
          return new S3ObjectList(obj.GetObjects(), true);
        } catch(EngineException exc_Objects) {
          throw new ZenleRixIbmstorageException(exc_Objects);
        }
      }
    }

    [Description("Other headers as determined by the user (optional).")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        } catch(EngineException exc_OtherHeaders) {
          throw new ZenleRixIbmstorageException(exc_OtherHeaders);
        }
      }
      set {
        try {
          // The header text goes to the engine unchanged; any required formatting of it is not
          // checked here.
          obj.SetOtherHeaders(value);
        } catch(EngineException exc_OtherHeaders) {
          throw new ZenleRixIbmstorageException(exc_OtherHeaders);
        }
      }
    }

    [Description("Determines if local files are overwritten.")]
    [DefaultValue(false)]
    [Category("IBMStorage")]
    public bool Overwrite {
      get {
        try {
          return obj.GetOverwrite();
        } catch(EngineException exc_Overwrite) {
          throw new ZenleRixIbmstorageException(exc_Overwrite);
        }
      }
      set {
        try {
          obj.SetOverwrite(value);
        } catch(EngineException exc_Overwrite) {
          throw new ZenleRixIbmstorageException(exc_Overwrite);
        }
      }
    }

    [Description("Collection of headers returned from the last request.")]
    [Category("IBMStorage")]
      public HeaderList ParsedHeaders {
      get {
        try {
          return new HeaderList(obj.GetParsedHeaders(), true);
        } catch(EngineException exc_ParsedHeaders) {
          throw new ZenleRixIbmstorageException(exc_ParsedHeaders);
        }
      }
    }

    [Description("A marker indicating what page of parts to return next.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string PartMarker {
      get {
        try {
          return obj.GetPartMarker();
        } catch(EngineException exc_PartMarker) {
          throw new ZenleRixIbmstorageException(exc_PartMarker);
        }
      }
      set {
        try {
          obj.SetPartMarker(value);
        } catch(EngineException exc_PartMarker) {
          throw new ZenleRixIbmstorageException(exc_PartMarker);
        }
      }
    }

    [Description("A collection of multipart upload parts.")]
    [Category("IBMStorage")]
      public S3PartList Parts {
      get {
        try {
          return new S3PartList(obj.GetParts(), true);
        } catch(EngineException exc_Parts) {
          throw new ZenleRixIbmstorageException(exc_Parts);
        }
      }
    }

    [Description("A set of properties related to proxy access.")]
    [Category("IBMStorage")]
    public Proxy Proxy {
      get {
        try {
          ProxyCredential retVal_Proxy = obj.GetProxy();
          return (retVal_Proxy == null) ? null : new Proxy(retVal_Proxy); }
        catch (EngineException exc_Proxy) {
          throw new ZenleRixIbmstorageException(exc_Proxy);
        }
      }
      set {
        try {
          obj.SetProxy((value == null) ? null : value.Unwrap());
        } catch(EngineException exc_Proxy) {
          throw new ZenleRixIbmstorageException(exc_Proxy);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return this.Proxy != null; }

    [Description("Additional query parameters to be included in the request.")]
    [Category("IBMStorage")]
      public QueryParamList QueryParams {
      get {
        try {
          return new QueryParamList(obj.GetQueryParams(), false);
        } catch(EngineException exc_QueryParams) {
          throw new ZenleRixIbmstorageException(exc_QueryParams);
        }
      }
    }

    [Description("The range of bytes to request.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string Range {
      get {
        try {
          // Returned as the engine's string, with no parsing in this wrapper.
          return obj.GetRange();
        } catch(EngineException exc_Range) {
          throw new ZenleRixIbmstorageException(exc_Range);
        }
      }
      set {
        try {
          obj.SetRange(value);
        } catch(EngineException exc_Range) {
          throw new ZenleRixIbmstorageException(exc_Range);
        }
      }
    }

    [Description("The region the component will make requests against.")]
    [DefaultValue("us")]
    [Category("IBMStorage")]
    public string Region {
      get {
        try {
          return obj.GetRegion();
        } catch(EngineException exc_Region) {
          throw new ZenleRixIbmstorageException(exc_Region);
        }
      }
      set {
        try {
          obj.SetRegion(value);
        } catch(EngineException exc_Region) {
          throw new ZenleRixIbmstorageException(exc_Region);
        }
      }
    }

    [Description("The secret key to use for authentication.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string SecretKey {
      get {
        try {
          return obj.GetSecretKey();
        } catch(EngineException exc_SecretKey) {
          throw new ZenleRixIbmstorageException(exc_SecretKey);
        }
      }
      set {
        try {
          obj.SetSecretKey(value);
        } catch(EngineException exc_SecretKey) {
          throw new ZenleRixIbmstorageException(exc_SecretKey);
        }
      }
    }

    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Category("IBMStorage")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          CertificateData retVal_SSLAcceptServerCert = obj.GetSSLAcceptServerCert();
          return (retVal_SSLAcceptServerCert == null) ? null : new Certificate(retVal_SSLAcceptServerCert); }
        catch (EngineException exc_SSLAcceptServerCert) {
          throw new ZenleRixIbmstorageException(exc_SSLAcceptServerCert);
        }
      }
      set {
        try {
          obj.SetSSLAcceptServerCert((value == null) ? null : value.Unwrap());
        } catch(EngineException exc_SSLAcceptServerCert) {
          throw new ZenleRixIbmstorageException(exc_SSLAcceptServerCert);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return (SSLAcceptServerCert != null); }

    [Description("The certificate to be used during SSL negotiation.")]
    [Category("IBMStorage")]
    public Certificate SSLCert {
      get {
        try {
          CertificateData retVal_SSLCert = obj.GetSSLCert();
          return (retVal_SSLCert == null) ? null : new Certificate(retVal_SSLCert); }
        catch (EngineException exc_SSLCert) {
          throw new ZenleRixIbmstorageException(exc_SSLCert);
        }
      }
      set {
        try {
          obj.SetSSLCert((value == null) ? null : value.Unwrap());
        } catch(EngineException exc_SSLCert) {
          throw new ZenleRixIbmstorageException(exc_SSLCert);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return (SSLCert != null); }

    [Description("The server certificate for the last established connection.")]
    [Category("IBMStorage")]
    public Certificate SSLServerCert {
      get {
        try {
          CertificateData retVal_SSLServerCert = obj.GetSSLServerCert();
          return (retVal_SSLServerCert == null) ? null : new Certificate(retVal_SSLServerCert); }
        catch (EngineException exc_SSLServerCert) {
          throw new ZenleRixIbmstorageException(exc_SSLServerCert);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; }

    [Description("The byte offset from which to resume the upload or download.")]
    [DefaultValue(0L)]
    [Category("IBMStorage")]
    public long StartByte {
      get {
        try {
          return obj.GetStartByte();
        } catch(EngineException exc_StartByte) {
          throw new ZenleRixIbmstorageException(exc_StartByte);
        }
      }
      set {
        try {
          obj.SetStartByte(value);
        } catch(EngineException exc_StartByte) {
          throw new ZenleRixIbmstorageException(exc_StartByte);
        }
      }
    }

    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    [Category("IBMStorage")]
    public int Timeout {
      get {
        try {
          return obj.GetTimeout();
        } catch(EngineException exc_Timeout) {
          throw new ZenleRixIbmstorageException(exc_Timeout);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        } catch(EngineException exc_Timeout) {
          throw new ZenleRixIbmstorageException(exc_Timeout);
        }
      }
    }

    [Description("Determines which style request to use.")]
    [DefaultValue(true)]
    [Category("IBMStorage")]
    public bool UseVirtualHosting {
      get {
        try {
          // Plain bool pass-through with the usual exception conversion.
          return obj.GetUseVirtualHosting();
        } catch(EngineException exc_UseVirtualHosting) {
          throw new ZenleRixIbmstorageException(exc_UseVirtualHosting);
        }
      }
      set {
        try {
          obj.SetUseVirtualHosting(value);
        } catch(EngineException exc_UseVirtualHosting) {
          throw new ZenleRixIbmstorageException(exc_UseVirtualHosting);
        }
      }
    }

    [Description("The object version to make requests against.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string VersionId {
      get {
        try {
          return obj.GetVersionId();
        } catch(EngineException exc_VersionId) {
          throw new ZenleRixIbmstorageException(exc_VersionId);
        }
      }
      set {
        try {
          obj.SetVersionId(value);
        } catch(EngineException exc_VersionId) {
          throw new ZenleRixIbmstorageException(exc_VersionId);
        }
      }
    }

    [Description("Controls whether versioning is enabled for the currently selected bucket.")]
    [DefaultValue(false)]
    [Category("IBMStorage")]
    public bool VersioningEnabled {
      get {
        try {
          // Plain bool pass-through with the usual exception conversion.
          return obj.GetVersioningEnabled();
        } catch(EngineException exc_VersioningEnabled) {
          throw new ZenleRixIbmstorageException(exc_VersioningEnabled);
        }
      }
      set {
        try {
          obj.SetVersioningEnabled(value);
        } catch(EngineException exc_VersioningEnabled) {
          throw new ZenleRixIbmstorageException(exc_VersioningEnabled);
        }
      }
    }

    [Description("A marker indicating what page of object versions to return next.")]
    [DefaultValue("")]
    [Category("IBMStorage")]
    public string VersionMarker {
      get {
        try {
          return obj.GetVersionMarker();
        } catch(EngineException exc_VersionMarker) {
          throw new ZenleRixIbmstorageException(exc_VersionMarker);
        }
      }
      set {
        try {
          obj.SetVersionMarker(value);
        } catch(EngineException exc_VersionMarker) {
          throw new ZenleRixIbmstorageException(exc_VersionMarker);
        }
      }
    }
    #endregion

    #region Methods

  /// <summary>
  /// Every public method first runs the one-time license check, then calls the engine, turning
  /// EngineException into ZenleRixIbmstorageException.
  /// </summary>
  public void AbortMultipartUpload(string objectName, string uploadId ) {
    // The license check sits before the try block, so anything DoLicenseCheck throws other than
    // LicenseException is not converted to ZenleRixIbmstorageException.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AbortMultipartUpload(objectName, uploadId);
    } catch(EngineException exc_AbortMultipartUpload) {
      throw new ZenleRixIbmstorageException(exc_AbortMultipartUpload);
    }
  }
  /// <summary>
  /// All Async methods share this sequence: license check, the shared busy guard, record this
  /// method's name, then run the engine call on a thread-pool task. The task completes normally
  /// even when the engine throws EngineException; that failure appears only as the code and
  /// description on the Completed event.
  /// </summary>
  public Task AbortMultipartUploadAsync(string objectName, string uploadId) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // Refuses to start while any other Async call on this instance is still running, and names the
    // pending method in the message. The test and the assignment below are separate steps.
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    // Set before Task.Run, so the guard is already active by the time this method returns the
    // task.
    asyncMethodName = "AbortMultipartUploadAsync";
    // The lambda captures the method arguments, so the engine sees the values passed to this call
    // even if the caller later changes its own variables.
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.AbortMultipartUpload(objectName, uploadId);
      } catch(EngineException exc_AbortMultipartUpload) {
        // Only EngineException is captured. Any other exception still runs the finally block, so
        // the guard is cleared and Completed fires without error fields, and then the returned
        // task faults.
        exception = exc_AbortMultipartUpload;
      } finally {
        // Clearing the guard before raising Completed lets a Completed handler start the next
        // Async call without getting InvalidOperationException.
        asyncMethodName = "";
        if (AbortMultipartUploadCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          // The error fields are filled only on failure. On success the args keep their
          // constructed defaults, so a handler tells success from failure by those fields.
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          // Raised on the thread-pool thread running the task, not on the caller's thread. A
          // handler that throws here makes the returned task fault.
          AbortMultipartUploadCompleted(this, e);
        }
      }
    } );
  }

        /// <summary>
        /// One Completed event per Async method; a handler on it sees only that method's outcome.
        /// </summary>
        public event OnAbortMultipartUploadCompletedHandler AbortMultipartUploadCompleted;
        public delegate void OnAbortMultipartUploadCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  public void AddMetadata(string name, string value ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AddMetadata(name, value);
    } catch(EngineException exc_AddMetadata) {
      throw new ZenleRixIbmstorageException(exc_AddMetadata);
    }
  }
  public Task AddMetadataAsync(string name, string value) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "AddMetadataAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.AddMetadata(name, value);
      } catch(EngineException exc_AddMetadata) {
        exception = exc_AddMetadata;
      } finally {
        asyncMethodName = "";
        if (AddMetadataCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          AddMetadataCompleted(this, e);
        }
      }
    } );
  }

        public event OnAddMetadataCompletedHandler AddMetadataCompleted;
        public delegate void OnAddMetadataCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  public void AddQueryParam(string name, string value ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AddQueryParam(name, value);
    } catch(EngineException exc_AddQueryParam) {
      throw new ZenleRixIbmstorageException(exc_AddQueryParam);
    }
  }
  public Task AddQueryParamAsync(string name, string value) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "AddQueryParamAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.AddQueryParam(name, value);
      } catch(EngineException exc_AddQueryParam) {
        exception = exc_AddQueryParam;
      } finally {
        asyncMethodName = "";
        if (AddQueryParamCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          AddQueryParamCompleted(this, e);
        }
      }
    } );
  }

        public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
        public delegate void OnAddQueryParamCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
 
  /// <summary>
  /// Returns the engine's answer directly. An engine failure becomes an exception, never false.
  /// </summary>
  public bool BucketExists() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.BucketExists();
    } catch(EngineException exc_BucketExists) {
      throw new ZenleRixIbmstorageException(exc_BucketExists);
    }
  }
  /// <summary>
  /// The Task&lt;bool&gt; result comes from retVal after the finally block has raised
  /// BucketExistsCompleted.
  /// </summary>
  public Task<bool> BucketExistsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "BucketExistsAsync";
    return Task.Run(() => {
      EngineException exception = null;
      // Stays false when the engine throws EngineException, so an awaited result of false alone
      // cannot tell "missing" from "failed"; check the Completed error fields for that.
      bool retVal = false;
      try {
        retVal = obj.BucketExists();
      } catch(EngineException exc_BucketExists) {
        exception = exc_BucketExists;
      } finally {
        asyncMethodName = "";
        if (BucketExistsCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          BucketExistsCompleted(this, e);
        }
      }
      // Runs after the finally block, so subscribers to BucketExistsCompleted are notified before
      // an awaiter receives this value.
      return retVal;
    } );
  }

        public event OnBucketExistsCompletedHandler BucketExistsCompleted;
        public delegate void OnBucketExistsCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  public void CompleteMultipartUpload(string objectName, string uploadId ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CompleteMultipartUpload(objectName, uploadId);
    } catch(EngineException exc_CompleteMultipartUpload) {
      throw new ZenleRixIbmstorageException(exc_CompleteMultipartUpload);
    }
  }
  public Task CompleteMultipartUploadAsync(string objectName, string uploadId) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "CompleteMultipartUploadAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.CompleteMultipartUpload(objectName, uploadId);
      } catch(EngineException exc_CompleteMultipartUpload) {
        exception = exc_CompleteMultipartUpload;
      } finally {
        asyncMethodName = "";
        if (CompleteMultipartUploadCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          CompleteMultipartUploadCompleted(this, e);
        }
      }
    } );
  }

        public event OnCompleteMultipartUploadCompletedHandler CompleteMultipartUploadCompleted;
        public delegate void OnCompleteMultipartUploadCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Four fixed setting names are answered by this wrapper before the license check and without the
  /// engine. Any other string is passed to obj.Config after the check. For example,
  /// Config("MajorVersion") works on a new instance with no license check, while Config of any
  /// other name first triggers DoLicenseCheck.
  /// </summary>
  public string Config(string configurationString) {
    if (configurationString == "NodeID") {
      // Returns the result of NodeInfo._NJA() unchanged.
      return NodeInfo._NJA();
    } else if (configurationString == "BuildInfo") {
      return "20.0.8223";
    } else if (configurationString == "MajorVersion") {
      return "20";
    } else if (configurationString == "LicenseInfo") {
      // Passes the fixed number 79, this type and the current key, which may be null, to
      // LicenseManager._UKb, with an empty string as the last argument.
      return LicenseManager._UKb(79, typeof(Ibmstorage), rtk, "");
    }
    // Reached only for names the branches above did not handle.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.Config(configurationString);
    } catch(EngineException exc_Config) {
      throw new ZenleRixIbmstorageException(exc_Config);
    }
  }
  /// <summary>
  /// The three strings are passed to the engine unchanged. No argument is checked here, so empty or
  /// null names fail, if they fail at all, inside obj.CopyObject.
  /// </summary>
  public void CopyObject(string srcObjectName, string destBucket, string destObjectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CopyObject(srcObjectName, destBucket, destObjectName);
    } catch(EngineException exc_CopyObject) {
      throw new ZenleRixIbmstorageException(exc_CopyObject);
    }
  }
  public Task CopyObjectAsync(string srcObjectName, string destBucket, string destObjectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "CopyObjectAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.CopyObject(srcObjectName, destBucket, destObjectName);
      } catch(EngineException exc_CopyObject) {
        exception = exc_CopyObject;
      } finally {
        asyncMethodName = "";
        if (CopyObjectCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          CopyObjectCompleted(this, e);
        }
      }
    } );
  }

        public event OnCopyObjectCompletedHandler CopyObjectCompleted;
        public delegate void OnCopyObjectCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// The part number is passed as given; no range check is made in this wrapper.
  /// </summary>
  public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
    } catch(EngineException exc_CopyPart) {
      throw new ZenleRixIbmstorageException(exc_CopyPart);
    }
  }
  public Task CopyPartAsync(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "CopyPartAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
      } catch(EngineException exc_CopyPart) {
        exception = exc_CopyPart;
      } finally {
        asyncMethodName = "";
        if (CopyPartCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          CopyPartCompleted(this, e);
        }
      }
    } );
  }

        public event OnCopyPartCompletedHandler CopyPartCompleted;
        public delegate void OnCopyPartCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Takes no arguments, so the engine works from its current state, such as the Bucket property.
  /// </summary>
  public void CreateBucket() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CreateBucket();
    } catch(EngineException exc_CreateBucket) {
      throw new ZenleRixIbmstorageException(exc_CreateBucket);
    }
  }
  public Task CreateBucketAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "CreateBucketAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.CreateBucket();
      } catch(EngineException exc_CreateBucket) {
        exception = exc_CreateBucket;
      } finally {
        asyncMethodName = "";
        if (CreateBucketCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          CreateBucketCompleted(this, e);
        }
      }
    } );
  }

        public event OnCreateBucketCompletedHandler CreateBucketCompleted;
        public delegate void OnCreateBucketCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Only the name is passed. Any object content the call uses must already be in the engine,
  /// through ObjectData, ObjectDataB, SetObjectData or SetUploadStream, before this call.
  /// </summary>
  public void CreateObject(string objectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.CreateObject(objectName);
    } catch(EngineException exc_CreateObject) {
      throw new ZenleRixIbmstorageException(exc_CreateObject);
    }
  }
  public Task CreateObjectAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "CreateObjectAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.CreateObject(objectName);
      } catch(EngineException exc_CreateObject) {
        exception = exc_CreateObject;
      } finally {
        asyncMethodName = "";
        if (CreateObjectCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          CreateObjectCompleted(this, e);
        }
      }
    } );
  }

        public event OnCreateObjectCompletedHandler CreateObjectCompleted;
        public delegate void OnCreateObjectCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Like CreateBucket, it takes no arguments and relies on the bucket already set on the engine.
  /// </summary>
  public void DeleteBucket() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DeleteBucket();
    } catch(EngineException exc_DeleteBucket) {
      throw new ZenleRixIbmstorageException(exc_DeleteBucket);
    }
  }
  public Task DeleteBucketAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DeleteBucketAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.DeleteBucket();
      } catch(EngineException exc_DeleteBucket) {
        exception = exc_DeleteBucket;
      } finally {
        asyncMethodName = "";
        if (DeleteBucketCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          DeleteBucketCompleted(this, e);
        }
      }
    } );
  }

        public event OnDeleteBucketCompletedHandler DeleteBucketCompleted;
        public delegate void OnDeleteBucketCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// The name goes to the engine as given. Version selection, if any, comes from engine state such
  /// as the VersionId property, not from an argument here.
  /// </summary>
  public void DeleteObject(string objectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DeleteObject(objectName);
    } catch(EngineException exc_DeleteObject) {
      throw new ZenleRixIbmstorageException(exc_DeleteObject);
    }
  }
  public Task DeleteObjectAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DeleteObjectAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.DeleteObject(objectName);
      } catch(EngineException exc_DeleteObject) {
        exception = exc_DeleteObject;
      } finally {
        asyncMethodName = "";
        if (DeleteObjectCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          DeleteObjectCompleted(this, e);
        }
      }
    } );
  }

        public event OnDeleteObjectCompletedHandler DeleteObjectCompleted;
        public delegate void OnDeleteObjectCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);

  /// <summary>
  /// No Async form exists, so this always runs on the caller's thread and never consults the Async
  /// busy guard.
  /// </summary>
  public void DoEvents() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.DoEvents();
    } catch(EngineException exc_DoEvents) {
      throw new ZenleRixIbmstorageException(exc_DoEvents);
    }
  }
  /// <summary>
  /// Takes no arguments; the bucket comes from engine state.
  /// </summary>
  public string GetBucketLocation() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.GetBucketLocation();
    } catch(EngineException exc_GetBucketLocation) {
      throw new ZenleRixIbmstorageException(exc_GetBucketLocation);
    }
  }
  public Task<string> GetBucketLocationAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "GetBucketLocationAsync";
    return Task.Run(() => {
      EngineException exception = null;
      // Stays null when the engine throws EngineException, so an awaited null means the call
      // failed or the engine returned null.
      string retVal = null;
      try {
        retVal = obj.GetBucketLocation();
      } catch(EngineException exc_GetBucketLocation) {
        exception = exc_GetBucketLocation;
      } finally {
        asyncMethodName = "";
        if (GetBucketLocationCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          GetBucketLocationCompleted(this, e);
        }
      }
      return retVal;
    } );
  }

        public event OnGetBucketLocationCompletedHandler GetBucketLocationCompleted;
        public delegate void OnGetBucketLocationCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Both arguments go to the engine unchanged. This wrapper gives the expires value no unit and
  /// does not check its range.
  /// </summary>
  public string GetLink(string objectName, int expires ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.GetLink(objectName, expires);
    } catch(EngineException exc_GetLink) {
      throw new ZenleRixIbmstorageException(exc_GetLink);
    }
  }
  public Task<string> GetLinkAsync(string objectName, int expires) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "GetLinkAsync";
    return Task.Run(() => {
      EngineException exception = null;
      string retVal = null;
      try {
        retVal = obj.GetLink(objectName, expires);
      } catch(EngineException exc_GetLink) {
        exception = exc_GetLink;
      } finally {
        asyncMethodName = "";
        if (GetLinkCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          GetLinkCompleted(this, e);
        }
      }
      return retVal;
    } );
  }

        public event OnGetLinkCompletedHandler GetLinkCompleted;
        public delegate void OnGetLinkCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// How the downloaded data is delivered depends on engine state such as LocalFile,
  /// SetDownloadStream and Overwrite; this wrapper passes only the name.
  /// </summary>
  public void GetObject(string objectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.GetObject(objectName);
    } catch(EngineException exc_GetObject) {
      throw new ZenleRixIbmstorageException(exc_GetObject);
    }
  }
  public Task GetObjectAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "GetObjectAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.GetObject(objectName);
      } catch(EngineException exc_GetObject) {
        exception = exc_GetObject;
      } finally {
        asyncMethodName = "";
        if (GetObjectCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          GetObjectCompleted(this, e);
        }
      }
    } );
  }

        public event OnGetObjectCompletedHandler GetObjectCompleted;
        public delegate void OnGetObjectCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Only the name is passed; any results stay in the engine.
  /// </summary>
  public void GetObjectInfo(string objectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.GetObjectInfo(objectName);
    } catch(EngineException exc_GetObjectInfo) {
      throw new ZenleRixIbmstorageException(exc_GetObjectInfo);
    }
  }
  public Task GetObjectInfoAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "GetObjectInfoAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.GetObjectInfo(objectName);
      } catch(EngineException exc_GetObjectInfo) {
        exception = exc_GetObjectInfo;
      } finally {
        asyncMethodName = "";
        if (GetObjectInfoCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          GetObjectInfoCompleted(this, e);
        }
      }
    } );
  }

        public event OnGetObjectInfoCompletedHandler GetObjectInfoCompleted;
        public delegate void OnGetObjectInfoCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// No Async form, and it does not check the busy guard, so it can be called while an Async call
  /// is pending. It still runs the license check first.
  /// </summary>
  public void Interrupt() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Interrupt();
    } catch(EngineException exc_Interrupt) {
      throw new ZenleRixIbmstorageException(exc_Interrupt);
    }
  }
  /// <summary>
  /// Takes no arguments; results stay in the engine, where the Buckets property reads them.
  /// </summary>
  public void ListBuckets() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListBuckets();
    } catch(EngineException exc_ListBuckets) {
      throw new ZenleRixIbmstorageException(exc_ListBuckets);
    }
  }
  public Task ListBucketsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListBucketsAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.ListBuckets();
      } catch(EngineException exc_ListBuckets) {
        exception = exc_ListBuckets;
      } finally {
        asyncMethodName = "";
        if (ListBucketsCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListBucketsCompleted(this, e);
        }
      }
    } );
  }

        public event OnListBucketsCompletedHandler ListBucketsCompleted;
        public delegate void OnListBucketsCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Takes no arguments; any filtering comes from engine state.
  /// </summary>
  public void ListMultipartUploads() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListMultipartUploads();
    } catch(EngineException exc_ListMultipartUploads) {
      throw new ZenleRixIbmstorageException(exc_ListMultipartUploads);
    }
  }
  public Task ListMultipartUploadsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListMultipartUploadsAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.ListMultipartUploads();
      } catch(EngineException exc_ListMultipartUploads) {
        exception = exc_ListMultipartUploads;
      } finally {
        asyncMethodName = "";
        if (ListMultipartUploadsCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListMultipartUploadsCompleted(this, e);
        }
      }
    } );
  }

        public event OnListMultipartUploadsCompletedHandler ListMultipartUploadsCompleted;
        public delegate void OnListMultipartUploadsCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Takes no arguments; the ObjectPrefix, ObjectDelimiter and ObjectMarker values set on the
  /// engine are the only inputs available to it.
  /// </summary>
  public void ListObjects() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListObjects();
    } catch(EngineException exc_ListObjects) {
      throw new ZenleRixIbmstorageException(exc_ListObjects);
    }
  }
  public Task ListObjectsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListObjectsAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.ListObjects();
      } catch(EngineException exc_ListObjects) {
        exception = exc_ListObjects;
      } finally {
        asyncMethodName = "";
        if (ListObjectsCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListObjectsCompleted(this, e);
        }
      }
    } );
  }

        public event OnListObjectsCompletedHandler ListObjectsCompleted;
        public delegate void OnListObjectsCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Both strings go to the engine as given. The PartMarker property holds the paging value, not an
  /// argument here.
  /// </summary>
  public void ListParts(string objectName, string uploadId ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListParts(objectName, uploadId);
    } catch(EngineException exc_ListParts) {
      throw new ZenleRixIbmstorageException(exc_ListParts);
    }
  }
  public Task ListPartsAsync(string objectName, string uploadId) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListPartsAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.ListParts(objectName, uploadId);
      } catch(EngineException exc_ListParts) {
        exception = exc_ListParts;
      } finally {
        asyncMethodName = "";
        if (ListPartsCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListPartsCompleted(this, e);
        }
      }
    } );
  }

        public event OnListPartsCompletedHandler ListPartsCompleted;
        public delegate void OnListPartsCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Takes no arguments; the VersionMarker property set on the engine is the paging input available
  /// to it.
  /// </summary>
  public void ListVersions() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ListVersions();
    } catch(EngineException exc_ListVersions) {
      throw new ZenleRixIbmstorageException(exc_ListVersions);
    }
  }
  public Task ListVersionsAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ListVersionsAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.ListVersions();
      } catch(EngineException exc_ListVersions) {
        exception = exc_ListVersions;
      } finally {
        asyncMethodName = "";
        if (ListVersionsCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListVersionsCompleted(this, e);
        }
      }
    } );
  }

        public event OnListVersionsCompletedHandler ListVersionsCompleted;
        public delegate void OnListVersionsCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// No Async form. It only forwards to the engine. It does not clear rtk, rtk_pass or the Async
  /// busy guard, so the license state and a pending Async call survive it.
  /// </summary>
  public void Reset() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Reset();
    } catch(EngineException exc_Reset) {
      throw new ZenleRixIbmstorageException(exc_Reset);
    }
  }
  /// <summary>
  /// No Async form; it forwards to the engine with the usual exception conversion.
  /// </summary>
  public void ResetHeaders() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ResetHeaders();
    } catch(EngineException exc_ResetHeaders) {
      throw new ZenleRixIbmstorageException(exc_ResetHeaders);
    }
  }
  /// <summary>
  /// The method name, object name and body text are passed through exactly as given. No check of
  /// the method name is made in this wrapper.
  /// </summary>
  public void SendCustomRequest(string httpMethod, string objectName, string requestBody ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SendCustomRequest(httpMethod, objectName, requestBody);
    } catch(EngineException exc_SendCustomRequest) {
      throw new ZenleRixIbmstorageException(exc_SendCustomRequest);
    }
  }
  public Task SendCustomRequestAsync(string httpMethod, string objectName, string requestBody) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SendCustomRequestAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.SendCustomRequest(httpMethod, objectName, requestBody);
      } catch(EngineException exc_SendCustomRequest) {
        exception = exc_SendCustomRequest;
      } finally {
        asyncMethodName = "";
        if (SendCustomRequestCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          SendCustomRequestCompleted(this, e);
        }
      }
    } );
  }

        public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
        public delegate void OnSendCustomRequestCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);

  /// <summary>
  /// The caller's Stream is wrapped with StreamAdapter.Wrap before it reaches the engine. The
  /// engine receives the adapter, not the Stream itself.
  /// </summary>
  public void SetDownloadStream(Stream downloadStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
    } catch(EngineException exc_SetDownloadStream) {
      throw new ZenleRixIbmstorageException(exc_SetDownloadStream);
    }
  }

  /// <summary>
  /// Wrapped the same way as SetDownloadStream. There is no Async form of either stream setter.
  /// </summary>
  public void SetUploadStream(Stream uploadStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
    } catch(EngineException exc_SetUploadStream) {
      throw new ZenleRixIbmstorageException(exc_SetUploadStream);
    }
  }
  /// <summary>
  /// Returns the engine's string unchanged.
  /// </summary>
  public string StartMultipartUpload(string objectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.StartMultipartUpload(objectName);
    } catch(EngineException exc_StartMultipartUpload) {
      throw new ZenleRixIbmstorageException(exc_StartMultipartUpload);
    }
  }
  public Task<string> StartMultipartUploadAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "StartMultipartUploadAsync";
    return Task.Run(() => {
      EngineException exception = null;
      // Null when the engine throws EngineException. The awaited result and the Completed error
      // fields together show the outcome.
      string retVal = null;
      try {
        retVal = obj.StartMultipartUpload(objectName);
      } catch(EngineException exc_StartMultipartUpload) {
        exception = exc_StartMultipartUpload;
      } finally {
        asyncMethodName = "";
        if (StartMultipartUploadCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          StartMultipartUploadCompleted(this, e);
        }
      }
      return retVal;
    } );
  }

        public event OnStartMultipartUploadCompletedHandler StartMultipartUploadCompleted;
        public delegate void OnStartMultipartUploadCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Takes no arguments; the AccessPolicy property set on the engine is the policy value available
  /// to it.
  /// </summary>
  public void UpdateBucketACL() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.UpdateBucketACL();
    } catch(EngineException exc_UpdateBucketACL) {
      throw new ZenleRixIbmstorageException(exc_UpdateBucketACL);
    }
  }
  public Task UpdateBucketACLAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "UpdateBucketACLAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.UpdateBucketACL();
      } catch(EngineException exc_UpdateBucketACL) {
        exception = exc_UpdateBucketACL;
      } finally {
        asyncMethodName = "";
        if (UpdateBucketACLCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          UpdateBucketACLCompleted(this, e);
        }
      }
    } );
  }

        public event OnUpdateBucketACLCompletedHandler UpdateBucketACLCompleted;
        public delegate void OnUpdateBucketACLCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// Only the object name is passed; the policy comes from engine state, as for UpdateBucketACL.
  /// </summary>
  public void UpdateObjectACL(string objectName ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.UpdateObjectACL(objectName);
    } catch(EngineException exc_UpdateObjectACL) {
      throw new ZenleRixIbmstorageException(exc_UpdateObjectACL);
    }
  }
  public Task UpdateObjectACLAsync(string objectName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "UpdateObjectACLAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.UpdateObjectACL(objectName);
      } catch(EngineException exc_UpdateObjectACL) {
        exception = exc_UpdateObjectACL;
      } finally {
        asyncMethodName = "";
        if (UpdateObjectACLCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          UpdateObjectACLCompleted(this, e);
        }
      }
    } );
  }

        public event OnUpdateObjectACLCompletedHandler UpdateObjectACLCompleted;
        public delegate void OnUpdateObjectACLCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);
  /// <summary>
  /// The part number and the two strings go to the engine unchanged. Part data comes from engine
  /// state set before the call.
  /// </summary>
  public void UploadPart(string objectName, int partNumber, string uploadId ) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.UploadPart(objectName, partNumber, uploadId);
    } catch(EngineException exc_UploadPart) {
      throw new ZenleRixIbmstorageException(exc_UploadPart);
    }
  }
  /// <summary>
  /// Follows the shared Async pattern. Because the busy guard allows only one pending Async call
  /// per instance, several parts cannot be uploaded at once through one instance's Async methods.
  /// </summary>
  public Task UploadPartAsync(string objectName, int partNumber, string uploadId) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "UploadPartAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        obj.UploadPart(objectName, partNumber, uploadId);
      } catch(EngineException exc_UploadPart) {
        exception = exc_UploadPart;
      } finally {
        asyncMethodName = "";
        if (UploadPartCompleted != null) {
          IbmstorageAsyncCompletedEventArgs e = new IbmstorageAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          UploadPartCompleted(this, e);
        }
      }
    } );
  }

        public event OnUploadPartCompletedHandler UploadPartCompleted;
        public delegate void OnUploadPartCompletedHandler(object sender, IbmstorageAsyncCompletedEventArgs e);

    #endregion 
  }

}
