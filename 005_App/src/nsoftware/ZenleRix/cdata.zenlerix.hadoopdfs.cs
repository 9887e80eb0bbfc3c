/*
 * Exposes WebHDFS file operations as a designer-visible Component by forwarding every property and
 * method to one WebHdfsClient engine held in obj. Property accessors and synchronous methods call
 * a single engine getter, setter or operation and rethrow any EngineException as
 * ZenleRixHadoopdfsException. Operations leave their results in engine state, which callers read
 * back through properties such as Resources, DirSummary, ResourceData and ParsedHeaders. The
 * public Fire methods raise the matching events and send handler exceptions to OnError and to the
 * engine. Each Async method runs the same engine call through Task.Run, reports its outcome
 * through a Completed event, and uses asyncMethodName to refuse a new async call while an earlier
 * one is recorded as running.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using System.Threading.Tasks;
using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
	////
	/// Hadoopdfs Class
	////
	public class Hadoopdfs : System.ComponentModel.Component, IFolderLister, ISyncRootProvider, IComponentConfig {
		/// <summary>
		/// The engine behind every property and method of this class. The constructor creates it
		/// and passes it this instance and syncObj. Dispose releases it.
		/// </summary>
		private WebHdfsClient obj;
		/// <summary>
		/// Lock object created once per instance and handed to the engine when the engine is built.
		/// SyncRoot reads the engine's current lock, so after a SyncRoot assignment that value can
		/// differ from this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key passed to LicenseManager.CheckLicense and GetLicenseInfo. Null or empty
		/// means no key has been set. It is filled by the string constructor or the RuntimeLicense
		/// setter, or lazily by the RuntimeLicense getter.
		/// </summary>
		private string rtk;
		/// <summary>
		/// License gate flag, false until the first check. Each public method and Config tests it,
		/// calls DoLicenseCheck while it is false and then sets it. The check therefore runs at
		/// most once per instance once it has returned.
		/// </summary>
		private bool rtk_pass;
		private object uiContext;

		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

		/// <summary>
		/// Chains to the string constructor with an empty key. That skips the license check during
		/// construction and leaves rtk_pass false, so the first method call does the check.
		/// </summary>
		public Hadoopdfs() : this("")
	{
	}

		/// <summary>
		/// Same as the parameterless constructor, except that the supplied object is also kept in
		/// uiContext.
		/// </summary>
		public Hadoopdfs(object context) : this("")
	{
		uiContext = context;
	}

		/// <summary>
		/// Records the name of the pending async method; empty means none is pending. Each Async
		/// method checks it before starting, sets it before Task.Run, and clears it in the task's
		/// finally block. It also supplies the method name in the InvalidOperationException
		/// message.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Creates the lock and the engine, then gives the engine its starting values: Timeout 60
		/// and Overwrite false, matching the DefaultValue attributes on those properties, plus
		/// empty token and local path. Any EngineException raised during this setup is caught and
		/// construction continues. Example: new Hadoopdfs("k") stores "k" and checks the license at
		/// once, while new Hadoopdfs() leaves the check for the first call such as ListResources.
		/// </summary>
		public Hadoopdfs(string rtk)
	{
	try 	{
	syncObj = new Object();
			obj = new WebHdfsClient(this, syncObj);
			obj.SetAuthMechanism(0);
			obj.SetDelegationToken("");
			obj.SetEncryptionAlgorithm(0);
			obj.SetLocalFilePath("");
			obj.SetOverwrite(false);
			obj.SetTimeout(60);
		}
	catch (EngineException) {
		}
	// A non-empty key is checked immediately and rtk_pass is set, so later method calls skip the
	// check. A null or empty key leaves the check to the first method call.
	if (rtk != null && rtk.Length > 0) {
	this.rtk = rtk; DoLicenseCheck();	rtk_pass = true; }
	}

		/// <summary>
		/// Releases the engine; called only from Dispose(bool).
		/// </summary>
		private void MyDispose() {obj.Dispose();}

		/// <summary>
		/// The finally block makes sure Component's own disposal runs even if disposing the engine
		/// throws. Any such exception still propagates after base.Dispose returns.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try { MyDispose(); }
			finally {  base.Dispose(disposing); }
		}


	/// <summary>
	/// Checks the license using the current rtk. A LicenseException is not rethrown: its message
	/// and a fixed title go to ShowTrialDialog and rtk_pass is set. Callers also set rtk_pass after
	/// this returns.
	/// </summary>
	private void DoLicenseCheck() {
			try {
	LicenseManager.CheckLicense(61, typeof(Hadoopdfs),rtk); }
	catch (LicenseException ex) { 
	string title = "ZenleRix 2020 (Hadoopdfs)";
			string msg = ex.Message;
			ShowTrialDialog(msg, title);
			rtk_pass = true;
			}
	}

	
	private void ShowTrialDialog(String error, String title) {
		}


	                ////
	/// The runtime license key (derived automatically from the development license).
	////
	[System.ComponentModel.Category("HadoopDFS")]
    [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
	[System.ComponentModel.DefaultValue("")]
	public string RuntimeLicense { 
	// Returns the cached key when one is set. Otherwise it asks LicenseManager.GetRuntimeKey for a
	// key and stores the result in rtk, so later reads return it directly. Any exception from that
	// lookup is swallowed, and a null result is returned as an empty string.
	get {
			if (rtk != null && rtk.Length > 0) { return rtk; }
			try {
			int rtp = 0;
			rtk = LicenseManager.GetRuntimeKey(61, typeof(Hadoopdfs), ref rtp);
			}
			catch (System.Exception) {}
			if (rtk != null)
				return rtk;
			return "";
			}
	// A null or empty value leaves rtk unchanged. The special value "-" first passes the length
	// test and is stored, then the next check resets rtk to null. Example: after setting "-", the
	// next get calls LicenseManager.GetRuntimeKey again instead of returning a cached key.
	set {	
			if (value != null && value.Length > 0) {
				this.rtk = value;
			}
			if (value == "-") { this.rtk = null; } 
		}
	}

	////
	/// Information about the component. Click to visit the product web page.
	////
	[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
	[System.ComponentModel.DefaultValue("ZenleRix 2020 - www.vendor.example")]
	public string About { get { return "ZenleRix 2020 [Build 8223]"; } set {}}

	
		////
	/// Fired when a document finishes transferring.
	////
	[System.ComponentModel.Description("Fired when a document finishes transferring.")]
	public event OnEndTransferHandler OnEndTransfer;
	/// <summary>
	/// Every event delegate in this class takes the component as sender and an event-specific args
	/// object.
	/// </summary>
	public delegate void OnEndTransferHandler(object sender, HadoopdfsEndTransferEventArgs e);
	

	/// <summary>
	/// Raised during a transfer with its direction. The pattern shared by every Fire method:
	/// nothing is built when no handler is attached. Otherwise an args object is filled with the
	/// engine's current charset and the raw values, then the handler runs inside a try block.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireEndTransfer(int Direction) {
			if (OnEndTransfer != null) {
				HadoopdfsEndTransferEventArgs args = new HadoopdfsEndTransferEventArgs();
			
				// The args get the engine's charset at the moment the event fires, together with
				// the raw values.
				args.Charset = obj.GetCharset();
				
				args._Direction = Direction;
				try {
				OnEndTransfer(this, args);
				} catch (Exception _e) {
				// A handler exception is wrapped with code -1 and a message naming the event, so a
				// failure in user code can be told apart from engine errors.
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the EndTransfer event handler: " + _e.Message);
				// The error goes first to subscribers of OnError through ReportEventError, and
				// then to the engine.
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Information about errors during data delivery.
	////
	[System.ComponentModel.Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	public delegate void OnErrorHandler(object sender, HadoopdfsErrorEventArgs e);
	

	/// <summary>
	/// Unlike the other Fire methods, this one does not call ReportEventError on handler failure. A
	/// throwing OnError handler therefore cannot raise OnError again; the wrapped exception goes
	/// only to obj.ReportError.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireError(int ErrorCode, string Description) {
			if (OnError != null) {
				HadoopdfsErrorEventArgs args = new HadoopdfsErrorEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._ErrorCode = ErrorCode;
				args._Description = Description;
				try {
				OnError(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
				// do not delegate. report unhandled errors but never fire the error event
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fired every time a header line comes in.
	////
	[System.ComponentModel.Description("Fired every time a header line comes in.")]
	public event OnHeaderHandler OnHeader;
	public delegate void OnHeaderHandler(object sender, HadoopdfsHeaderEventArgs e);
	

	/// <summary>
	/// Raised once for each header line, with the field name and value passed through unchanged. It
	/// follows the same no-subscriber shortcut and error routing as FireEndTransfer.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireHeader(string Field, string Value) {
			if (OnHeader != null) {
				HadoopdfsHeaderEventArgs args = new HadoopdfsHeaderEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._Field = Field;
				args._Value = Value;
				try {
				OnHeader(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the Header event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fires once for each log message.
	////
	[System.ComponentModel.Description("Fires once for each log message.")]
	public event OnLogHandler OnLog;
	public delegate void OnLogHandler(object sender, HadoopdfsLogEventArgs e);
	

	/// <summary>
	/// Passes the log level, message and log type unchanged to OnLog subscribers. Handler failures
	/// are routed like those of the other events.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireLog(int LogLevel, string Message, string LogType) {
			if (OnLog != null) {
				HadoopdfsLogEventArgs args = new HadoopdfsLogEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._LogLevel = LogLevel;
				args._Message = Message;
				args._LogType = LogType;
				try {
				OnLog(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the Log event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fires during an upload or download to indicate transfer progress.
	////
	[System.ComponentModel.Description("Fires during an upload or download to indicate transfer progress.")]
	public event OnProgressHandler OnProgress;
	public delegate void OnProgressHandler(object sender, HadoopdfsProgressEventArgs e);
	

	/// <summary>
	/// Forwards the byte counts and percentage exactly as the caller computed them; this method
	/// does no arithmetic. For example, 512 of 2048 bytes arrives with whatever PercentDone the
	/// caller passed, such as 25.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireProgress(int Direction, long BytesTransferred, long TotalBytes, int PercentDone) {
			if (OnProgress != null) {
				HadoopdfsProgressEventArgs args = new HadoopdfsProgressEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._Direction = Direction;
				args._BytesTransferred = BytesTransferred;
				args._TotalBytes = TotalBytes;
				args._PercentDone = PercentDone;
				try {
				OnProgress(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the Progress event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fires once for each resource returned when listing resources.
	////
	[System.ComponentModel.Description("Fires once for each resource returned when listing resources.")]
	public event OnResourceListHandler OnResourceList;
	public delegate void OnResourceListHandler(object sender, HadoopdfsResourceListEventArgs e);
	

	/// <summary>
	/// Raised once per listed resource. All ten values are copied into the args as given, without
	/// conversion, including the raw long timestamps and the permission string.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireResourceList(string Name, string Path, int ResourceType, long ModifiedTime, long AccessTime, long Size, string Permission, string Owner, string Group, int Replication) {
			if (OnResourceList != null) {
				HadoopdfsResourceListEventArgs args = new HadoopdfsResourceListEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._Name = Name;
				args._Path = Path;
				args._ResourceType = ResourceType;
				args._ModifiedTime = ModifiedTime;
				args._AccessTime = AccessTime;
				args._Size = Size;
				args._Permission = Permission;
				args._Owner = Owner;
				args._Group = Group;
				args._Replication = Replication;
				try {
				OnResourceList(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the ResourceList event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fired after the server presents its certificate to the client.
	////
	[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
	public delegate void OnSSLServerAuthenticationHandler(object sender, HadoopdfsSSLServerAuthenticationEventArgs e);
	

	/// <summary>
	/// Accept is a one-element array used as an in-out flag. Its first element seeds the args, and
	/// after the handler runs the handler's decision is copied back for the caller to read.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] CertEncoded, string CertSubject, string CertIssuer, string Status, bool[] Accept) {
			if (OnSSLServerAuthentication != null) {
				HadoopdfsSSLServerAuthenticationEventArgs args = new HadoopdfsSSLServerAuthenticationEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._CertEncodedB = CertEncoded;
				args._CertSubject = CertSubject;
				args._CertIssuer = CertIssuer;
				args._Status = Status;
				// Only element 0 is read, so the caller must pass an array with at least one
				// element.
				args._Accept = Accept[0];
				try {
				OnSSLServerAuthentication(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			// This write-back runs after the try/catch, so Accept[0] is updated even when the
			// handler threw. It then holds whatever value args._Accept had at that point.
			Accept[0] = args._Accept;
			}
	}
	

	
		////
	/// Shows the progress of the secure connection.
	////
	[System.ComponentModel.Description("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus;
	public delegate void OnSSLStatusHandler(object sender, HadoopdfsSSLStatusEventArgs e);
	

	/// <summary>
	/// Passes each status message of the secure connection to OnSSLStatus subscribers, with the
	/// same error routing as the other events.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireSSLStatus(string Message) {
			if (OnSSLStatus != null) {
				HadoopdfsSSLStatusEventArgs args = new HadoopdfsSSLStatusEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._Message = Message;
				try {
				OnSSLStatus(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the SSLStatus event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fired when a document starts transferring (after the headers).
	////
	[System.ComponentModel.Description("Fired when a document starts transferring (after the headers).")]
	public event OnStartTransferHandler OnStartTransfer;
	public delegate void OnStartTransferHandler(object sender, HadoopdfsStartTransferEventArgs e);
	

	/// <summary>
	/// Same pattern as FireEndTransfer, raised at the start of a transfer with its direction.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireStartTransfer(int Direction) {
			if (OnStartTransfer != null) {
				HadoopdfsStartTransferEventArgs args = new HadoopdfsStartTransferEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._Direction = Direction;
				try {
				OnStartTransfer(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the StartTransfer event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	
		////
	/// Fired while a document transfers (delivers document).
	////
	[System.ComponentModel.Description("Fired while a document transfers (delivers document).")]
	public event OnTransferHandler OnTransfer;
	public delegate void OnTransferHandler(object sender, HadoopdfsTransferEventArgs e);
	

	/// <summary>
	/// The Text array is stored in the args by reference, not copied. A handler that changes its
	/// bytes changes the caller's array.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireTransfer(int Direction, long BytesTransferred, int PercentDone, byte[] Text) {
			if (OnTransfer != null) {
				HadoopdfsTransferEventArgs args = new HadoopdfsTransferEventArgs();
			
				args.Charset = obj.GetCharset();
				
				args._Direction = Direction;
				args._BytesTransferred = BytesTransferred;
				args._PercentDone = PercentDone;
				args._TextB = Text;
				try {
				OnTransfer(this, args);
				} catch (Exception _e) {
				EngineException _ce = new EngineException(_e, -1, "An unhandled error occurred in the Transfer event handler: " + _e.Message);
				ReportEventError(_ce);
				
				
			obj.ReportError(_ce);
				}
			}
	}
	

	/// <summary>
	/// Turns a wrapped handler exception into an Error event, using the EngineException's code and
	/// description. It invokes OnError directly instead of going through FireError, and does
	/// nothing when OnError has no subscribers.
	/// </summary>
	private void ReportEventError(EngineException _ce) {
		if (OnError != null) {
			HadoopdfsErrorEventArgs _args = new HadoopdfsErrorEventArgs();			
			_args._ErrorCode = _ce.GetCode();
			_args._Description = _ce.GetDescription();
			
			OnError(this, _args);
		}
	}
	

	/// <summary>
	/// One completion event per Async method. All of them use HadoopdfsAsyncCompletedEventArgs,
	/// whose error code and description are filled only when the engine call threw an
	/// EngineException; on success they keep their defaults.
	/// </summary>
	public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
	public event OnAppendFileCompletedHandler AppendFileCompleted;
	public event OnDeleteResourceCompletedHandler DeleteResourceCompleted;
	public event OnDoCustomOpCompletedHandler DoCustomOpCompleted;
	public event OnDownloadFileCompletedHandler DownloadFileCompleted;
	public event OnGetDirSummaryCompletedHandler GetDirSummaryCompleted;
	public event OnGetResourceInfoCompletedHandler GetResourceInfoCompleted;
	public event OnJoinFileBlocksCompletedHandler JoinFileBlocksCompleted;
	public event OnListResourcesCompletedHandler ListResourcesCompleted;
	public event OnMakeDirectoryCompletedHandler MakeDirectoryCompleted;
	public event OnMoveResourceCompletedHandler MoveResourceCompleted;
	public event OnSetFileReplicationCompletedHandler SetFileReplicationCompleted;
	public event OnSetOwnerCompletedHandler SetOwnerCompleted;
	public event OnSetPermissionCompletedHandler SetPermissionCompleted;
	public event OnSetTimesCompletedHandler SetTimesCompleted;
	public event OnTruncateFileCompletedHandler TruncateFileCompleted;
	public event OnUploadFileCompletedHandler UploadFileCompleted;
	public delegate void OnAddQueryParamCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnAppendFileCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnDeleteResourceCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnDoCustomOpCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnDownloadFileCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnGetDirSummaryCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnGetResourceInfoCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnJoinFileBlocksCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnListResourcesCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnMakeDirectoryCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnMoveResourceCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnSetFileReplicationCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnSetOwnerCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnSetPermissionCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnSetTimesCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnTruncateFileCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	public delegate void OnUploadFileCompletedHandler(object sender, HadoopdfsAsyncCompletedEventArgs e);
	
	#region Properties        

	/// <summary>
	/// Reads and replaces the lock object held by the engine. No EngineException translation is
	/// done here, unlike the other properties.
	/// </summary>
	[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		get { 
			return obj.GetSyncRoot();
		} set {
			obj.SetSyncRoot(value);
		}
	}

	                ////
	/// The authentication mechanism to use when connecting to the server.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The authentication mechanism to use when connecting to the server.")]
	[System.ComponentModel.DefaultValue(HadoopdfsAuthMechanisms.amNone)]
	public HadoopdfsAuthMechanisms AuthMechanism {
		// Enum values are converted to and from the engine's int by a plain cast, with no range
		// check in this class. Like every accessor below, it rethrows EngineException as
		// ZenleRixHadoopdfsException and lets other exceptions through unchanged.
		get {
			try {
				return (HadoopdfsAuthMechanisms)obj.GetAuthMechanism();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetAuthMechanism((int)value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// OAuth 2.0 Authorization Token.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("OAuth 2.0 Authorization Token.")]
	[System.ComponentModel.DefaultValue("")]
		public string Authorization {
		// Backed by the engine's delegation token value, which the constructor sets to an empty
		// string.
		get {
			try {
				return obj.GetDelegationToken();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetDelegationToken(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// Directory content summary information.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("Directory content summary information.")]
		public HDFSDirSummary DirSummary {
		// Filled by GetDirSummary. Each read builds a new HDFSDirSummary wrapper around the
		// engine's ContentSummary, and returns null when the engine holds none.
		get {
			try {
				ContentSummary ret = obj.GetContentSummary();
				return (ret == null) ? null : new HDFSDirSummary(ret);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Keeps the designer from persisting DirSummary, since it only reports the result of the last
	/// GetDirSummary call.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeDirSummary() { return false; }

	                ////
	/// The encryption algorithm.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The encryption algorithm.")]
	[System.ComponentModel.DefaultValue(HadoopdfsEncryptionAlgorithms.eaAES)]
	public HadoopdfsEncryptionAlgorithms EncryptionAlgorithm {
		// Cast to and from the engine's int the same way as AuthMechanism.
		get {
			try {
				return (HadoopdfsEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetEncryptionAlgorithm((int)value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The encryption password.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The encryption password.")]
	[System.ComponentModel.DefaultValue("")]
		public string EncryptionPassword {
		// Stored in the engine as its encryption data value; the getter returns that value as it
		// was stored.
		get {
			try {
				return obj.GetEncryptionData();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetEncryptionData(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// A set of properties related to firewall access.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
		// Each get builds a new Firewall wrapper, so two reads give different objects over the
		// same engine settings. The setter unwraps the value, and null passes through to the
		// engine as null.
		get {
			try {
				FirewallSettings ret = obj.GetFirewall();
				return (ret == null) ? null : new Firewall(ret);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetFirewall((value == null) ? null : value.Unwrap());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Calls the Firewall getter, so each designer check builds a wrapper and can throw
	/// ZenleRixHadoopdfsException.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() { return this.Firewall != null; }

	                ////
	/// The current status of the component.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The current status of the component.")]
	[System.ComponentModel.DefaultValue(true)]
	public bool Idle {
		// Read-only and reported straight from the engine. The DefaultValue of true describes the
		// state when no operation is running.
		get {
			try {
				return obj.IsIdle();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The location of the local file.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The location of the local file.")]
	[System.ComponentModel.DefaultValue("")]
		public string LocalFile {
		// Forwarded to the engine's local file path, which the constructor sets to an empty
		// string.
		get {
			try {
				return obj.GetLocalFilePath();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetLocalFilePath(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[System.ComponentModel.DefaultValue("")]
		public string LocalHost {
		// Forwarded to the engine with no validation in this class.
		get {
			try {
				return obj.GetLocalHost();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetLocalHost(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// Other headers as determined by the user (optional).
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("Other headers as determined by the user (optional).")]
	[System.ComponentModel.DefaultValue("")]
		public string OtherHeaders {
		// Passed through to the engine as one string; any splitting or parsing is left to the
		// engine.
		get {
			try {
				return obj.GetOtherHeaders();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetOtherHeaders(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// Whether to overwrite the local or remote file.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("Whether to overwrite the local or remote file.")]
	[System.ComponentModel.DefaultValue(false)]
	public bool Overwrite {
		// Forwarded to the engine; the constructor sets it to false to match the DefaultValue
		// attribute.
		get {
			try {
				return obj.GetOverwrite();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetOverwrite(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// Collection of headers returned from the last request.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
		// Each read wraps the headers the engine kept from its last request in a new HeaderList.
		get {
			try {
				return new HeaderList(obj.GetParsedHeaders(), true);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The password to use for authentication.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The password to use for authentication.")]
	[System.ComponentModel.DefaultValue("")]
		public string Password {
		// Backed by the engine's principal value, so reading Password returns whatever was last
		// set through this property.
		get {
			try {
				return obj.GetPrincipal();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetPrincipal(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// A set of properties related to proxy access.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
		// Follows the Firewall pattern: a new wrapper on each get, and null passed through on set.
		get {
			try {
				ProxyCredential ret = obj.GetProxy();
				return (ret == null) ? null : new Proxy(ret);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetProxy((value == null) ? null : value.Unwrap());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Calls the Proxy getter, so it builds a wrapper on each check and can throw.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeProxy() { return this.Proxy != null; }

	                ////
	/// Additional query parameters to be included in the request.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
		// Builds a new QueryParamList over the engine's custom headers on each read. AddQueryParam
		// adds entries through the engine's AddHeader.
		get {
			try {
				return new QueryParamList(obj.GetCustomHeaders(), false);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The number of bytes to read when downloading a file.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The number of bytes to read when downloading a file.")]
	[System.ComponentModel.DefaultValue(-1L)]
	public long ReadBytes {
		// Stored in the engine as its offset. The DefaultValue of -1 is written in the attribute,
		// not by the constructor.
		get {
			try {
				return obj.GetOffset();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetOffset(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The data that was downloaded, or that should be uploaded.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ResourceDataB {
		// Returns the engine's payload cast to a byte array, the same payload that DownloadFile
		// fills and UploadFile can send.
		get {
			try {
				return (byte[])(obj.GetPayload());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		// The incoming array is cloned before it is handed over, so later changes to the caller's
		// array do not change the payload. Null passes through as null.
		set {
			try {
				obj.SetPayload((value == null) ? null : (byte[])value.Clone());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The data that was downloaded, or that should be uploaded.
	////
	[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.DefaultValue("")]
		public string ResourceData {
	 	// Decodes the same payload as ResourceDataB, using the engine's current charset.
	 	get {
	 		try {
				return TextEncoding.GetString(obj.GetPayload(), obj.GetCharset());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		// Encodes the text with the engine's current charset. For example, setting ResourceData
		// and then reading ResourceDataB returns those encoded bytes.
		set {
			try {
				obj.SetPayload(TextEncoding.GetBytes(value, obj.GetCharset()));
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Passes the buffer, offset and length to ByteArrayHelper.Slice and stores its result as the
	/// payload. A caller can hand over part of a larger buffer this way.
	/// </summary>
	public void SetResourceData(byte[] value, int offset, int length) {
		try {
			obj.SetPayload(ByteArrayHelper.Slice(value, offset, length));
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

	                ////
	/// A collection of resources.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("A collection of resources.")]
		public HDFSResourceList Resources {
		// Each read wraps the engine's current resource list, typically read after ListResources,
		// in a new HDFSResourceList.
		get {
			try {
				return new HDFSResourceList(obj.GetResourceList(), true);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
		// Returns a new Certificate wrapper on each get, or null. The setter unwraps the value, or
		// clears the setting with null.
		get {
			try {
				CertificateData ret = obj.GetAcceptServerCert();
				return (ret == null) ? null : new Certificate(ret);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetAcceptServerCert((value == null) ? null : value.Unwrap());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Persisted only when set; calling the getter also means this check can throw.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

	                ////
	/// The certificate to be used during SSL negotiation.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
		// Same wrapper and null handling as SSLAcceptServerCert, but backed by the engine's client
		// certificate.
		get {
			try {
				CertificateData ret = obj.GetSslCert();
				return (ret == null) ? null : new Certificate(ret);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetSslCert((value == null) ? null : value.Unwrap());
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Persisted only when a client certificate is present.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() { return SSLCert != null; }

	                ////
	/// The server certificate for the last established connection.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
		// Read-only view of the certificate the engine kept from its last connection. Each read
		// builds a new wrapper, or returns null.
		get {
			try {
				CertificateData ret = obj.GetServerCert();
				return (ret == null) ? null : new Certificate(ret);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	/// <summary>
	/// Never persisted, because the value comes from a connection rather than from configuration.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() { return false; }

	                ////
	/// The byte offset from which to start downloading a file.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The byte offset from which to start downloading a file.")]
	[System.ComponentModel.DefaultValue(0L)]
	public long StartByte {
		// Forwarded to the engine; no range check is done in this class.
		get {
			try {
				return obj.GetStartByte();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetStartByte(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// A timeout for the component.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("A timeout for the component.")]
	[System.ComponentModel.DefaultValue(60)]
	public int Timeout {
		// Forwarded as an int. The constructor sets 60, which matches the DefaultValue attribute.
		get {
			try {
				return obj.GetTimeout();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetTimeout(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The URL of the Hadoop WebHDFS server.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The URL of the Hadoop WebHDFS server.")]
	[System.ComponentModel.DefaultValue("")]
		public string URL {
		// Backed by the engine's root path value.
		get {
			try {
				return obj.GetRootPath();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetRootPath(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}

	                ////
	/// The user name to use for authentication.
	////
	[System.ComponentModel.Category("HadoopDFS")]
	[System.ComponentModel.Description("The user name to use for authentication.")]
	[System.ComponentModel.DefaultValue("")]
		public string User {
		// Backed by the engine's user name value.
		get {
			try {
				return obj.GetUserName();
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
		set {
			try {
				obj.SetUserName(value);
			}
			catch(EngineException _e) {
				throw new ZenleRixHadoopdfsException(_e);
			}
		}
	}
	#endregion

	#region Methods
	                ////
	/// Sets a query parameter.
	////
		public void AddQueryParam(string name, string value) {
		// License gate used by every public method: the first call with rtk_pass false runs
		// DoLicenseCheck and sets the flag, and later calls skip it. The gate runs before the try
		// block, so a failure here is not translated into ZenleRixHadoopdfsException.
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.AddHeader(name, value);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Template for every Async method. The license gate and the pending-call check run on the
		/// caller's thread. The engine call runs on the thread pool, and the outcome goes to a
		/// Completed event rather than to the task.
		/// </summary>
		public Task AddQueryParamAsync(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	// If a name is still recorded, the method throws InvalidOperationException at once instead of
	// returning a task. Example: calling ListResourcesAsync while DeleteResourceAsync is running
	// reports 'DeleteResourceAsync'.
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	// The name is set before Task.Run, so a second call made right after this one sees it as
	// pending.
	asyncMethodName = "AddQueryParamAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.AddHeader(name, value);
				return;
					}
	catch (EngineException _e) {
		// An EngineException is kept rather than rethrown, so the returned task still completes
		// normally. The error reaches callers only through the Completed event args. Any other
		// exception type is not caught and faults the task, though the finally block still runs.
		_ex =_e;
	}
	finally {
		// The name is cleared before the Completed handlers run, so a handler can start another
		// async call without getting InvalidOperationException.
		asyncMethodName = "";
		 // Args are built only when someone subscribes. A failure with no subscriber leaves no
		 // trace apart from the task having completed.
		 if (AddQueryParamCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 // Completed is raised on the thread-pool thread running the task. A handler exception
			 // escapes the finally block and faults the returned task.
			 AddQueryParamCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Appends a file to an existing file on the server.
	////
		public void AppendFile(string filePath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Passes the path straight to the engine's Append. The data to append is whatever the
			// engine is already set up to send.
			obj.Append(filePath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template as AddQueryParamAsync, wrapping Append and reporting through
		/// AppendFileCompleted.
		/// </summary>
		public Task AppendFileAsync(string filePath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "AppendFileAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.Append(filePath);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (AppendFileCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 AppendFileCompleted(this, args);
		}
	}
	});
	}

		static Hadoopdfs() {
	}

		/// <summary>
		/// The keys NodeID, BuildInfo, MajorVersion and LicenseInfo are answered in this class,
		/// before the license gate, so they work even before a check has run. Every other key
		/// passes the gate and is forwarded to the engine's GetConfig. Keys are compared exactly,
		/// so "nodeid" is forwarded to the engine.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") {
				  return NodeInfo.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				  return "20.0.8223";
			}
			if (configurationString == "MajorVersion") {
				  return "20";
			}
			if (configurationString == "LicenseInfo") {
				  // Reports license details for the current rtk, which may be null if no key was
				  // set or fetched.
				  return LicenseManager.GetLicenseInfo(61, typeof(Hadoopdfs), rtk, "");
			}
	if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.GetConfig(configurationString);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

	                ////
	/// Deletes a resource.
	////
		public void DeleteResource(string path) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Passes the path to the engine's Delete and returns nothing. Whether it succeeded is
			// known only from the absence of an exception.
			obj.Delete(path);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping Delete and reporting through DeleteResourceCompleted.
		/// </summary>
		public Task DeleteResourceAsync(string path) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "DeleteResourceAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.Delete(path);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (DeleteResourceCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 DeleteResourceCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Performs a custom request.
	////
		public void DoCustomOp(string httpMethod, string requestPath, string op) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Passes the HTTP method, request path and operation name unchanged to the engine,
			// which builds and sends the request.
			obj.ExecuteOperation(httpMethod, requestPath, op);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping ExecuteOperation and reporting through DoCustomOpCompleted.
		/// </summary>
		public Task DoCustomOpAsync(string httpMethod, string requestPath, string op) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "DoCustomOpAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.ExecuteOperation(httpMethod, requestPath, op);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (DoCustomOpCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 DoCustomOpCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Downloads a file and saves it.
	////
		public void DownloadFile(string filePath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Calls the engine's Open with the remote path. Settings such as StartByte, ReadBytes,
			// LocalFile and a download stream are held by the engine, so they must be set before
			// this call.
			obj.Open(filePath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping Open and reporting through DownloadFileCompleted.
		/// </summary>
		public Task DownloadFileAsync(string filePath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "DownloadFileAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.Open(filePath);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (DownloadFileCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 DownloadFileCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Returns information on a directory.
	////
		public void GetDirSummary(string dirPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Fetches the summary into engine state. The result is read afterwards through the
			// DirSummary property, not returned here.
			obj.FetchContentSummary(dirPath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template. After DirSummary reports success, DirSummary holds the fetched data.
		/// </summary>
		public Task GetDirSummaryAsync(string dirPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "GetDirSummaryAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.FetchContentSummary(dirPath);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (GetDirSummaryCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 GetDirSummaryCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Returns information on a resource.
	////
		public void GetResourceInfo(string path) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Calls the engine's GetFileStatus and returns nothing. Any resulting data stays in
			// the engine, to be read through properties or events.
			obj.GetFileStatus(path);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping GetFileStatus and reporting through GetResourceInfoCompleted.
		/// </summary>
		public Task GetResourceInfoAsync(string path) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "GetResourceInfoAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.GetFileStatus(path);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (GetResourceInfoCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 GetResourceInfoCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Interrupt the current method.
	////
		public void Interrupt() {
		// Goes through the license gate like every other method, then asks the engine to
		// interrupt. It does not touch asyncMethodName; that is cleared only when the running
		// task's finally block runs.
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.Interrupt();
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

	                ////
	/// Joins one or more existing blocks to a target file.
	////
		public void JoinFileBlocks(string targetFilePath, string sourceFilePaths) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// sourceFilePaths is a single string handed to the engine unchanged; this class does
			// not split or check it.
			obj.ConcatenateFiles(targetFilePath, sourceFilePaths);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping ConcatenateFiles and reporting through JoinFileBlocksCompleted.
		/// </summary>
		public Task JoinFileBlocksAsync(string targetFilePath, string sourceFilePaths) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "JoinFileBlocksAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.ConcatenateFiles(targetFilePath, sourceFilePaths);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (JoinFileBlocksCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 JoinFileBlocksCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Lists the resources inside a directory.
	////
		public void ListResources(string dirPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Asks the engine to list the directory. Entries come back through OnResourceList
			// events and the Resources property.
			obj.ListStatus(dirPath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping ListStatus. Handlers on OnResourceList run on the thread-pool
		/// thread while the task runs.
		/// </summary>
		public Task ListResourcesAsync(string dirPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "ListResourcesAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.ListStatus(dirPath);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (ListResourcesCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 ListResourcesCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Creates a directory on the server.
	////
		public string MakeDirectory(string newDirPath) {
		// Returns the engine's string result for the new directory unchanged.
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.CreateDirectory(newDirPath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// ret stays null when the engine throws an EngineException, so a failed call gives a
		/// completed task whose result is null. The error itself is only in MakeDirectoryCompleted.
		/// </summary>
		public Task<string> MakeDirectoryAsync(string newDirPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "MakeDirectoryAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 string ret = default(string);
	 try {
	
			ret = obj.CreateDirectory(newDirPath);
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (MakeDirectoryCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 MakeDirectoryCompleted(this, args);
		}
	}
	// Runs after the finally block, so the task's result is available only after the Completed
	// handlers have returned.
	return ret;
	});
	}

	                ////
	/// Moves a resource to a new location.
	////
		public void MoveResource(string fromPath, string toPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Forwarded to the engine's RenamePath, source first and destination second.
			obj.RenamePath(fromPath, toPath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping RenamePath and reporting through MoveResourceCompleted.
		/// </summary>
		public Task MoveResourceAsync(string fromPath, string toPath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "MoveResourceAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.RenamePath(fromPath, toPath);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (MoveResourceCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 MoveResourceCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Resets the component's settings.
	////
		public void Reset() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Resets the engine's settings through the same gate and exception translation as the
			// other methods. It has no async form, and asyncMethodName is not cleared here.
			obj.Reset();
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

	                ////
	/// Sets the current download Stream.
	////
		public void SetDownloadStream(System.IO.Stream downloadStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// The stream is wrapped by StreamAdapter before it reaches the engine. The caller
			// keeps the original stream and can still use or close it.
			obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

	                ////
	/// Sets a resource replication factor.
	////
		public void SetFileReplication(string filePath, int replication) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// The replication factor is forwarded as given; no range check is done in this class.
			obj.SetReplication(filePath, replication);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping SetReplication and reporting through
		/// SetFileReplicationCompleted.
		/// </summary>
		public Task SetFileReplicationAsync(string filePath, int replication) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "SetFileReplicationAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.SetReplication(filePath, replication);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (SetFileReplicationCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 SetFileReplicationCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Sets the owner and group of a resource.
	////
		public void SetOwner(string path, string owner, string group) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Owner and group are forwarded together in one engine call.
			obj.SetOwner(path, owner, group);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping SetOwner and reporting through SetOwnerCompleted.
		/// </summary>
		public Task SetOwnerAsync(string path, string owner, string group) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "SetOwnerAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.SetOwner(path, owner, group);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (SetOwnerCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 SetOwnerCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Sets resource permissions.
	////
		public void SetPermission(string path, string permission) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// The permission string is forwarded unchanged; no parsing or validation is done in
			// this class.
			obj.SetPermission(path, permission);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping SetPermission and reporting through SetPermissionCompleted.
		/// </summary>
		public Task SetPermissionAsync(string path, string permission) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "SetPermissionAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.SetPermission(path, permission);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (SetPermissionCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 SetPermissionCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Sets a resource timestamp.
	////
		public void SetTimes(string path, long modifiedTime, long accessTime) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Both timestamps are forwarded as raw long values, in the same form that
			// OnResourceList reports them.
			obj.SetTimes(path, modifiedTime, accessTime);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template, wrapping SetTimes and reporting through SetTimesCompleted.
		/// </summary>
		public Task SetTimesAsync(string path, long modifiedTime, long accessTime) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "SetTimesAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 try {
	
			obj.SetTimes(path, modifiedTime, accessTime);
				return;
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (SetTimesCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 SetTimesCompleted(this, args);
		}
	}
	});
	}

	                ////
	/// Sets the current upload Stream.
	////
		public void SetUploadStream(System.IO.Stream uploadStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Wrapped the same way as SetDownloadStream.
			obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

	                ////
	/// Truncates an existing file.
	////
		public bool TruncateFile(string filePath, long newSize) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Returns the engine's bool result for the truncation unchanged.
			return obj.Truncate(filePath, newSize);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// On an EngineException ret keeps default(bool), so the task's result is false. A caller
		/// cannot tell that failure from a false engine result without TruncateFileCompleted.
		/// </summary>
		public Task<bool> TruncateFileAsync(string filePath, long newSize) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "TruncateFileAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 bool ret = default(bool);
	 try {
	
			ret = obj.Truncate(filePath, newSize);
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (TruncateFileCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 TruncateFileCompleted(this, args);
		}
	}
	return ret;
	});
	}

	                ////
	/// Creates a new file, and then uploads its contents.
	////
		public string UploadFile(string newFilePath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			// Creates the remote file through the engine and returns its string result. The
			// content comes from whatever upload source the engine holds, such as the payload or
			// an upload stream set beforehand.
			return obj.CreateFile(newFilePath);
		}
		catch(EngineException _e) {
			throw new ZenleRixHadoopdfsException(_e);
		}
	}

		/// <summary>
		/// Same template. A failed call gives a null task result, and the error is only in
		/// UploadFileCompleted.
		/// </summary>
		public Task<string> UploadFileAsync(string newFilePath) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
	if (asyncMethodName.Length > 0) { throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
	asyncMethodName = "UploadFileAsync";
	return Task.Run(() => {
	 EngineException _ex = null;
	 string ret = default(string);
	 try {
	
			ret = obj.CreateFile(newFilePath);
					}
	catch (EngineException _e) {
		_ex =_e;
	}
	finally {
		asyncMethodName = "";
		 if (UploadFileCompleted != null) {
			 HadoopdfsAsyncCompletedEventArgs args = new HadoopdfsAsyncCompletedEventArgs();
			 if (_ex != null) {
				args._ErrorCode = _ex.GetCode();
				args._Description = _ex.GetDescription();
			 }

			 UploadFileCompleted(this, args);
		}
	}
	// As in the other value-returning Async methods, this runs after the Completed handlers, so
	// the task completes only once they have returned.
	return ret;
	});
	}
	#endregion
	}
}
