/*
 * Wraps one TransferClient engine as a designer-visible Component. The constructor seeds the
 * engine's defaults, properties pass straight through to engine getters and setters, and
 * operations call the engine's Start* methods, rethrowing any EngineException as
 * ZenleRixCloudstorageException. The engine-facing public Fire* methods build event-args objects,
 * raise the matching event and route handler exceptions back into the engine through RaiseError.
 * Operations, and Config for all but four fixed keys, first run the license check once, guarded by
 * rtk_pass. Each *Async method runs the same engine call on Task.Run, the shared asyncMethodName
 * field allows only one at a time, and the outcome is reported through a *Completed event rather
 * than an exception.
 */
namespace nsoftware.ZenleRix {
  using System;
  using System.ComponentModel;
  using System.Reflection;
  using System.Threading.Tasks;
  using App.Crypto;

  /// <summary>
  /// Component that forwards every property and method to one TransferClient and wraps each
  /// EngineException in ZenleRixCloudstorageException. Several public properties are stored in
  /// engine setters whose names differ from the property, so check the setter actually used before
  /// changing one.
  /// </summary>
  public class Cloudstorage : Component, ICloudComponent3, IComponentConfig {

    /// <summary>
    /// The engine every member delegates to; it is built in the constructor with this component and
    /// syncObj, and is disposed with the component.
    /// </summary>
    private TransferClient obj;
    /// <summary>
    /// Lock object handed to the engine at construction; the SyncRoot property afterwards talks to
    /// the engine, not to this field.
    /// </summary>
    private System.Object syncObj;
    /// <summary>
    /// Runtime license key, set by the string constructor or the RuntimeLicense setter, filled
    /// lazily by the RuntimeLicense getter, and passed to the license check and to
    /// Config("LicenseInfo").
    /// </summary>
    private string rtk;
    /// <summary>
    /// Once true, operations skip DoLicenseCheck; it is set by the string constructor when a key is
    /// given, or after the first check.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// Empty means no *Async call is pending; a non-empty value holds the pending method's name,
    /// which goes into the InvalidOperationException thrown by the next *Async call.
    /// </summary>
    private string asyncMethodName = "";
    private System.Object uiContext = null;

    /// <summary>
    /// Passes an empty key, so no license check happens here; it is deferred to the first
    /// operation.
    /// </summary>
    public Cloudstorage() : this("") {
    }

    /// <summary>
    /// Delegates to the string constructor with an empty key, so the engine gets the same defaults,
    /// then stores the supplied context.
    /// </summary>
    public Cloudstorage(object context) : this("") {
      uiContext = context;
    }

    public Cloudstorage(string rtk) {
      // Any EngineException raised while the engine is set up is caught and dropped, so
      // construction does not fail on engine errors.
      try {
        syncObj = new System.Object();
        obj = new TransferClient(this, syncObj);
        // The engine's remote-path slot backs the Authorization property, so this gives
        // Authorization its empty starting value.
        obj.SetRemotePath("");
        // The engine's timeout slot backs EncryptionAlgorithm, so this 0 becomes that property's
        // starting value, cast to the enum.
        obj.SetTimeout( 0);
      obj.SetLocalFileName("");
      // Matches the DefaultValue(false) declared on Overwrite.
      obj.SetOverwrite(false);
      obj.SetRemoteFile("");
      // The engine's remote directory backs RemotePath.
      obj.SetRemoteDirectory("");
      // The engine's transfer timeout backs the Timeout property; 60 matches its DefaultValue(60).
      obj.SetTransferTimeout( 60);

      } catch (EngineException ex) {
      }

      // A null or empty key defers the check. A non-empty one is checked now and rtk_pass is set,
      // so later operations do not check again.
      if (rtk!=null && rtk.Length>0) {
        this.rtk=rtk;
        DoLicenseCheck();
        rtk_pass=true;
      }
    }

    private void MyDispose() {
      obj.Dispose();
    }

    /// <summary>
    /// The engine is disposed first; the finally block makes base Component.Dispose run even if the
    /// engine's disposal throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Only a LicenseException is handled here, by passing its message to ShowTrialDialog and
    /// setting rtk_pass. The caller therefore sees no exception for it, and the check is not
    /// retried on later calls. Other exception types propagate.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(30, typeof(Cloudstorage), rtk);
      } catch(LicenseException ex) {
        string cap = "ZenleRix 2020 (Cloudstorage)";
        string mes = ex.Message;
        ShowTrialDialog(mes, cap);
        rtk_pass=true;
      }
    }

    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;

    private void ShowTrialDialog(string error, string title) {
    }

    /// <summary>
    /// The getter returns the stored key when non-empty. Otherwise it asks
    /// LicenseManager.GetRuntimeLicense and caches the result in rtk. Any exception from that call
    /// is swallowed, so the getter returns "" instead of throwing.
    /// </summary>
    [DefaultValue("")]
    [Category("CloudStorage")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      get {
        if (rtk!=null && rtk.Length>0) return rtk;
        try {
          // Filled by reference by GetRuntimeLicense and then discarded.
          int secleft = 0;
          rtk = LicenseManager.GetRuntimeLicense(30, typeof(Cloudstorage), ref secleft);
        }
        catch(Exception) {}
        if (rtk != null) return rtk;
        else return "";
      }
      set {
        // Null or empty input leaves the current key unchanged. For "-", this line first stores
        // "-" and the next line replaces it with null, so the following get regenerates the key.
        if (value!=null && value.Length>0) rtk=value;
        if (value=="-") rtk=null; // to make the license info survive a dataset-update.
      }
    }

    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("ZenleRix 2020 - www.nsoftware.example")]
    public string About {
      get { return "ZenleRix 2020 [Build 8223]"; }
      set { ; }
    }

    [Description("Fired when a directory entry is received.")]
    public event OnDirListHandler OnDirList;
    public delegate void OnDirListHandler(object sender, CloudstorageDirListEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDirList(string fileName, bool isDir, long fileSize, string fileTime) {
      if (OnDirList == null) return;
      CloudstorageDirListEventArgs e = new CloudstorageDirListEventArgs();
      e.Charset = obj.GetCharset();
      e._FileName = fileName;
      e._IsDir = isDir;
      e._FileSize = fileSize;
      e._FileTime = fileTime;
        try { OnDirList(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the DirList event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, CloudstorageEndTransferEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      // The direction value is passed through unchanged from the engine.
      if (OnEndTransfer == null) return;
      CloudstorageEndTransferEventArgs e = new CloudstorageEndTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
        try { OnEndTransfer(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, CloudstorageErrorEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError == null) return;
      CloudstorageErrorEventArgs e = new CloudstorageErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
        try { OnError(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, CloudstorageLogEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog == null) return;
      CloudstorageLogEventArgs e = new CloudstorageLogEventArgs();
      e.Charset = obj.GetCharset();
      e._LogLevel = logLevel;
      e._Message = message;
      e._LogType = logType;
        try { OnLog(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;
    public delegate void OnProgressHandler(object sender, CloudstorageProgressEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress == null) return;
      CloudstorageProgressEventArgs e = new CloudstorageProgressEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._TotalBytes = totalBytes;
      e._PercentDone = percentDone;
        try { OnProgress(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, CloudstorageSSLServerAuthenticationEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication == null) return;
      CloudstorageSSLServerAuthenticationEventArgs e = new CloudstorageSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      // Requires accept to have at least one element.
      e._Accept = accept[0];
        try { OnSSLServerAuthentication(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
      // Runs after the catch block, so a handler that threw still has its Accept value copied
      // back, provided RaiseError returns.
      accept[0] = e._Accept;
    }

    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, CloudstorageSSLStatusEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus == null) return;
      CloudstorageSSLStatusEventArgs e = new CloudstorageSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
        try { OnSSLStatus(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, CloudstorageStartTransferEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer == null) return;
      CloudstorageStartTransferEventArgs e = new CloudstorageStartTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
        try { OnStartTransfer(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    [Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, CloudstorageTransferEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer == null) return;
      CloudstorageTransferEventArgs e = new CloudstorageTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
        try { OnTransfer(this, e); }
        catch (Exception ex) {
          EngineException _ce_ex = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(_ce_ex);
          obj.RaiseError(_ce_ex);
        }
    }

    /// <summary>
    /// Builds fresh error args from the wrapped exception's code and description and invokes
    /// OnError directly, outside any try block. An exception thrown by an OnError handler here
    /// therefore leaves the calling Fire* catch block before obj.RaiseError runs.
    /// </summary>
    private void ReportEventError(EngineException ce)
    {
      if (OnError != null)
      { 
        CloudstorageErrorEventArgs e = new CloudstorageErrorEventArgs();
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

    /// <summary>
    /// Each *Completed event is raised from the thread-pool task of its *Async method, whether the
    /// engine call succeeded or failed. The args carry an error code and description only on
    /// failure.
    /// </summary>
    public event OnDeleteFileCompletedHandler DeleteFileCompleted;
    public delegate void OnDeleteFileCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);
    public event OnDownloadCompletedHandler DownloadCompleted;
    public delegate void OnDownloadCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);
    public event OnListDirectoryCompletedHandler ListDirectoryCompleted;
    public delegate void OnListDirectoryCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);
    public event OnMakeDirectoryCompletedHandler MakeDirectoryCompleted;
    public delegate void OnMakeDirectoryCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);
    public event OnRemoveDirectoryCompletedHandler RemoveDirectoryCompleted;
    public delegate void OnRemoveDirectoryCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);
    public event OnRenameFileCompletedHandler RenameFileCompleted;
    public delegate void OnRenameFileCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);
    public event OnUploadCompletedHandler UploadCompleted;
    public delegate void OnUploadCompletedHandler(object sender, CloudstorageAsyncCompletedEventArgs e);



    /// <summary>
    /// Pure pass-through to the engine's sync root; setting it does not change the syncObj field.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get { 
        return obj.GetSyncRoot();
      } 
      set { 
        obj.SetSyncRoot(value);
      }
    }


    /// <summary>
    /// Each get wraps the engine's ClientConfig in a new CloudStorageAccount, passing null through.
    /// The setter hands the engine the unwrapped object, or null.
    /// </summary>
    [Category("CloudStorage")]
    [Description("Account credentials.")]
    public CloudStorageAccount Account {
      get { 
        try { 
          ClientConfig retval = obj.GetTransferSettings(); 
          return (retval == null) ? null : new CloudStorageAccount(retval); 
        }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetTransferSettings((value == null) ? null : value.Unwrap()); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Designer serialization hook that writes Account only when it is non-null; it calls the
    /// getter, so engine errors surface here too.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeAccount() { return this.Account != null; }

    /// <summary>
    /// Read and written through the engine's remote-path accessors, which the constructor sets to
    /// "".
    /// </summary>
    [Category("CloudStorage")]
    [Description("OAuth 2.0 Authorization Token.")]
    [DefaultValue("")]
    public string Authorization {
      get { 
        try { return obj.GetRemotePath(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetRemotePath(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Builds a new CSDirEntryList over the engine's current listing on every read.
    /// </summary>
    [Category("CloudStorage")]
    [Description("Collection of entries resulting in the last directory listing.")]
    public CSDirEntryList DirList {
      get {
        try { return new CSDirEntryList(obj.GetFileListing(), true); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Stored as an int through the engine's Get/SetTimeout accessors. Casting an int with no
    /// matching member gives an unnamed enum value rather than an exception.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The encryption algorithm.")]
    [DefaultValue(CloudstorageEncryptionAlgorithms.eaAES)]
    public CloudstorageEncryptionAlgorithms EncryptionAlgorithm {
      get { 
        try { return (CloudstorageEncryptionAlgorithms) obj.GetTimeout();       }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetTimeout( (int) value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Read and written through the engine's encryption-salt accessors.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The encryption password.")]
    [DefaultValue("")]
    public string EncryptionPassword {
      get { 
        try { return obj.GetEncryptionSalt(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetEncryptionSalt(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Same wrap-on-get, unwrap-on-set pattern as Account, with null passed through.
    /// </summary>
    [Category("CloudStorage")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get { 
        try { 
          FirewallSettings retval = obj.GetFirewallSettings(); 
          return (retval == null) ? null : new Firewall(retval); 
        }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetFirewallSettings((value == null) ? null : value.Unwrap()); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return this.Firewall != null; }

    /// <summary>
    /// Read-only, taken from the engine on each read; the DefaultValue attribute only informs the
    /// designer.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    public bool Idle {
      get {
        try { return obj.IsIdle(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Backed by the engine's local file name, which the constructor sets to "".
    /// </summary>
    [Category("CloudStorage")]
    [Description("The location of the local file.")]
    [DefaultValue("")]
    public string LocalFile {
      get { 
        try { return obj.GetLocalFileName(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetLocalFileName(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Plain pass-through to the engine's local host value; the constructor does not seed it.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    public string LocalHost {
      get { 
        try { return obj.GetLocalHost(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetLocalHost(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    [Category("CloudStorage")]
    [Description("Whether to overwrite the local or remote file.")]
    [DefaultValue(false)]
    public bool Overwrite {
      get { 
        try { return obj.GetOverwrite(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetOverwrite(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Same wrap-on-get, unwrap-on-set pattern as Account, with null passed through.
    /// </summary>
    [Category("CloudStorage")]
    [Description("A set of properties related to proxy access.")]
    public Proxy Proxy {
      get { 
        try { 
          ProxyCredential retval = obj.GetProxySettings(); 
          return (retval == null) ? null : new Proxy(retval); 
        }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetProxySettings((value == null) ? null : value.Unwrap()); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return this.Proxy != null; }

    /// <summary>
    /// Backed by the engine's remote file value, which the constructor sets to "".
    /// </summary>
    [Category("CloudStorage")]
    [Description("The name of the remote file.")]
    [DefaultValue("")]
    public string RemoteFile {
      get { 
        try { return obj.GetRemoteFile(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetRemoteFile(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Backed by the engine's remote directory, not by its remote path, which holds Authorization.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The current path on the server.")]
    [DefaultValue("")]
    public string RemotePath {
      get { 
        try { return obj.GetRemoteDirectory(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetRemoteDirectory(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Stored as an int. The constructor does not seed it, so its starting value is whatever the
    /// engine holds; DefaultValue does not assign it.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The storage service provider.")]
    [DefaultValue(CloudstorageServiceProviders.spAmazonS3)]
    public CloudstorageServiceProviders ServiceProvider {
      get { 
        try { return (CloudstorageServiceProviders) obj.GetServiceProvider();       }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetServiceProvider( (int) value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Kept in the engine's pre-transfer slot and wrapped in a new Certificate on each read.
    /// </summary>
    [Category("CloudStorage")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get { 
        try { 
          CertificateData retval = obj.GetPreTransferCallback(); 
          return (retval == null) ? null : new Certificate(retval); 
        }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetPreTransferCallback((value == null) ? null : value.Unwrap()); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }

    /// <summary>
    /// Kept in the engine's post-transfer slot and wrapped in a new Certificate on each read.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get { 
        try { 
          CertificateData retval = obj.GetPostTransferCallback(); 
          return (retval == null) ? null : new Certificate(retval); 
        }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetPostTransferCallback((value == null) ? null : value.Unwrap()); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }

    /// <summary>
    /// Read-only view of the engine's active slot; its ShouldSerialize method returns false, so the
    /// designer never writes it.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get { 
        try { 
          CertificateData retval = obj.GetActiveCallback(); 
          return (retval == null) ? null : new Certificate(retval); 
        }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; }

    /// <summary>
    /// Plain pass-through of a 64-bit offset; it is not checked here for negative values.
    /// </summary>
    [Category("CloudStorage")]
    [Description("The byte offset from which to start download.")]
    [DefaultValue(0L)]
    public long StartByte {
      get { 
        try { return obj.GetStartByte(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetStartByte(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Backed by the engine's transfer timeout, not by the engine timeout slot that holds
    /// EncryptionAlgorithm.
    /// </summary>
    [Category("CloudStorage")]
    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    public int Timeout {
      get { 
        try { return obj.GetTransferTimeout(); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
      set {
        try { obj.SetTransferTimeout(value); }
        catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
      }
    }

    /// <summary>
    /// Four keys are answered locally, by exact case-sensitive comparison, before any license check
    /// or engine call. For example, "MajorVersion" returns "20" immediately, while "majorversion"
    /// goes through the license check to obj.Config. Engine errors come back as
    /// ZenleRixCloudstorageException.
    /// </summary>
    public string Config(string configurationString) {
      if (configurationString=="NodeID") return NodeInfo.GetNodeId();
      if (configurationString=="BuildInfo") return "20.0.8223";
      if (configurationString=="MajorVersion") return "20";
      if (configurationString=="LicenseInfo") return LicenseManager.GetLicenseInfo(30, typeof(Cloudstorage), rtk, "");
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try { return obj.Config(configurationString); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }

    /// <summary>
    /// Passes fileName to the engine's StartChangeDirectory.
    /// </summary>
    public void DeleteFile(string fileName) {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartChangeDirectory(fileName); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// The license and busy checks run on the caller's thread, so the InvalidOperationException is
    /// thrown by this method, not by the returned Task. Engine errors do not fault the Task: they
    /// are caught, the Task completes normally, and the failure reaches only DeleteFileCompleted
    /// subscribers. With no subscriber, it is not reported at all. The other *Async methods follow
    /// this pattern.
    /// </summary>
    public System.Threading.Tasks.Task DeleteFileAsync(string fileName) {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      // Only *Async methods test this. For example, with DownloadAsync pending, UploadAsync throws
      // naming 'DownloadAsync', while synchronous Upload proceeds.
      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "DeleteFileAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartChangeDirectory(fileName);
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          // Cleared before the completion event is raised, so a handler may start another *Async
          // call.
          asyncMethodName = "";
          if (DeleteFileCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            DeleteFileCompleted(this, arg);
          }
        } 
      });
    }

    /// <summary>
    /// Starts the engine's file download; the engine's state decides the source and target.
    /// </summary>
    public void Download() {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartDownloadFile(); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// Same pattern as DeleteFileAsync, reporting through DownloadCompleted.
    /// </summary>
    public System.Threading.Tasks.Task DownloadAsync() {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "DownloadAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartDownloadFile();
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          asyncMethodName = "";
          if (DownloadCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            DownloadCompleted(this, arg);
          }
        } 
      });
    }

    /// <summary>
    /// Calls the engine's Abort. It does not consult asyncMethodName, so a pending *Async call does
    /// not block it.
    /// </summary>
    public void Interrupt() {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.Abort(); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }


    /// <summary>
    /// Calls the engine's StartDownloadDirectory; the result is read later through DirList.
    /// </summary>
    public void ListDirectory() {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartDownloadDirectory(); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// Same pattern as DeleteFileAsync, reporting through ListDirectoryCompleted.
    /// </summary>
    public System.Threading.Tasks.Task ListDirectoryAsync() {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "ListDirectoryAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartDownloadDirectory();
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          asyncMethodName = "";
          if (ListDirectoryCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            ListDirectoryCompleted(this, arg);
          }
        } 
      });
    }

    /// <summary>
    /// Passes newDir unchanged to the engine's StartMakeDirectory.
    /// </summary>
    public void MakeDirectory(string newDir) {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartMakeDirectory(newDir); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// Same pattern as DeleteFileAsync, reporting through MakeDirectoryCompleted.
    /// </summary>
    public System.Threading.Tasks.Task MakeDirectoryAsync(string newDir) {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "MakeDirectoryAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartMakeDirectory(newDir);
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          asyncMethodName = "";
          if (MakeDirectoryCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            MakeDirectoryCompleted(this, arg);
          }
        } 
      });
    }

    /// <summary>
    /// Passes dirName unchanged to the engine's StartRemoveDirectory.
    /// </summary>
    public void RemoveDirectory(string dirName) {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartRemoveDirectory(dirName); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// Same pattern as DeleteFileAsync, reporting through RemoveDirectoryCompleted.
    /// </summary>
    public System.Threading.Tasks.Task RemoveDirectoryAsync(string dirName) {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "RemoveDirectoryAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartRemoveDirectory(dirName);
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          asyncMethodName = "";
          if (RemoveDirectoryCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            RemoveDirectoryCompleted(this, arg);
          }
        } 
      });
    }

    /// <summary>
    /// Passes only the new name to the engine; no source name is a parameter here.
    /// </summary>
    public void RenameFile(string newName) {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartRenameFile(newName); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// Same pattern as DeleteFileAsync, reporting through RenameFileCompleted.
    /// </summary>
    public System.Threading.Tasks.Task RenameFileAsync(string newName) {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "RenameFileAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartRenameFile(newName);
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          asyncMethodName = "";
          if (RenameFileCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            RenameFileCompleted(this, arg);
          }
        } 
      });
    }

    /// <summary>
    /// Resets the engine only; asyncMethodName and rtk are left as they are.
    /// </summary>
    public void Reset() {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.Reset(); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }

    /// <summary>
    /// The .NET Stream is wrapped with SharedCore.StreamAdapter.Wrap before the engine receives it.
    /// </summary>
    public void SetDownloadStream(System.IO.Stream downloadStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try { obj.SetDownloadStream(SharedCore.StreamAdapter.Wrap(downloadStream)); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }

    /// <summary>
    /// Same wrapping as SetDownloadStream, handed to the engine's upload setter.
    /// </summary>
    public void SetUploadStream(System.IO.Stream uploadStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try { obj.SetUploadStream(SharedCore.StreamAdapter.Wrap(uploadStream)); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }

    /// <summary>
    /// Starts the engine's file upload; the engine's state decides the source and target.
    /// </summary>
    public void Upload() {

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      try { obj.StartUploadFile(); }
      catch (EngineException ex) { throw new ZenleRixCloudstorageException(ex); }
    }
    /// <summary>
    /// Same pattern as DeleteFileAsync, reporting through UploadCompleted.
    /// </summary>
    public System.Threading.Tasks.Task UploadAsync() {
    
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }

      if (asyncMethodName.Length > 0)
         throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    
      asyncMethodName = "UploadAsync";
    
      return System.Threading.Tasks.Task.Run(() => {
        EngineException ex = null;
        try { 
          obj.StartUploadFile();
        }
        catch (EngineException e) { 
          ex = e; 
        } 
        finally { 
          asyncMethodName = "";
          if (UploadCompleted != null) {
            var arg = new CloudstorageAsyncCompletedEventArgs();
            if(ex!=null) {
              arg._ErrorCode = ex.GetCode();
              arg._Description = ex.GetDescription();
            }
            UploadCompleted(this, arg);
          }
        } 
      });
    }


  }

}
