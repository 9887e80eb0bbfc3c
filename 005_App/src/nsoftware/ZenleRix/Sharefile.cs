/*
 * Wraps one ApiClient as a designer-friendly Component. Properties read and write ApiClient state,
 * and each method forwards to a single ApiClient call; properties and blocking methods rethrow
 * EngineException as ZenleRixSharefileException. While an operation runs, ApiClient calls back
 * into the Fire methods. Each one builds an event-args object only when handlers are subscribed,
 * runs them, and passes any handler exception back to ApiClient through SetEventError. A one-time
 * license check, tracked by rtk_pass, runs before the first guarded call unless the constructor
 * already ran it with a key. The Async methods run the same ApiClient call on a thread-pool task,
 * allow one such task per instance through asyncMethodName, and report failures through a
 * Completed event instead of a faulted task.
 */
using App.Crypto;
using SharedCore;
namespace nsoftware.ZenleRix {
	using System;
	using System.Net;
	using System.Text;
	using System.ComponentModel;
	using System.IO;
	using System.Security.Cryptography.X509Certificates;
	/// <summary>
	/// Component wrapper that forwards every property and method to one ApiClient instance and
	/// turns its EngineException into ZenleRixSharefileException. Each public method has a
	/// blocking form and, for most, a task-based form that reports through a matching Completed
	/// event.
	/// </summary>
	public class Sharefile : System.ComponentModel.Component, IClientEvents2, ISyncRootProvider, IComponentConfig {
		static Sharefile () {
		}
		/// <summary>
		/// The single ApiClient that every property, method and Fire callback works through. It is
		/// created in the constructor with this component as its first argument and syncObj as its
		/// second, and Dispose releases it together with the component.
		/// </summary>
		private ApiClient obj;
		/// <summary>
		/// Lock object created per instance in the constructor and handed to ApiClient; SyncRoot
		/// reads and replaces ApiClient's value rather than this field.
		/// </summary>
		private object syncObj = null;
		/// <summary>
		/// Runtime license key. The string constructor, the RuntimeLicense setter or the
		/// RuntimeLicense getter's lookup can fill it; DoLicenseCheck and Config("LicenseInfo")
		/// pass it to LicenseManager as it stands at that moment.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Turns true after the first completed license check and is never reset, so each instance
		/// runs DoLicenseCheck at most once through the guarded methods. Changing RuntimeLicense
		/// after that point does not trigger another check.
		/// </summary>
		private bool rtk_pass = false;
		private object uiContext;
		/// <summary>
		/// Name of the Async method whose task is still running, or empty when none is. While it is
		/// non-empty, every Async method throws InvalidOperationException before starting a task;
		/// each task clears it in its finally block.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Chains with an empty key, so no license check happens here and rtk_pass stays false
		/// until the first guarded call.
		/// </summary>
		public Sharefile() : this("")
		{
		}
	
		/// <summary>
		/// Chains to the string constructor with an empty key before storing the context, so the
		/// license check is deferred exactly as in the parameterless form.
		/// </summary>
		public Sharefile(object context) : this("")
		{
			uiContext = context;
		}

		public Sharefile(string rtk)
		{
			// An EngineException from creating ApiClient or from any setter below is caught here,
			// and the setters after the one that threw do not run.
			try {
				syncObj = new object();
				obj = new ApiClient(this, syncObj);
				// Starts the account subdomain empty; the next line makes the same ApiClient call
				// that the Authorization setter forwards to.
				obj.SetAccountSubdomain("");
				obj.ApplyAccountSubdomain("");
				// Sets the raw int behind EncryptionAlgorithm, which the property casts to
				// SharefileEncryptionAlgorithms on read.
				obj.SetEncryptionAlgorithm(0);
				obj.SetLocalFilePath("");
				// Matches the DefaultValue(false) on Overwrite, so a designer treats an untouched
				// Overwrite as default and does not serialize it.
				obj.SetOverwrite(false);
				// Matches the DefaultValue(60) on Timeout for the same designer reason; Timeout
				// reads this value back from ApiClient.
				obj.SetTimeout(60);
			} catch(EngineException) {
			}

			// Only a non-empty key is checked here. For null or "" the check is left to the first
			// guarded method, because rtk_pass is still false.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				// If DoLicenseCheck throws anything other than LicenseException, the exception
				// leaves the constructor, no instance is produced, and the next line is never
				// reached.
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the wrapped ApiClient; its only caller is Dispose.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// Disposes ApiClient whether disposing is true or false. The finally block makes sure
		/// Component's own cleanup still runs if ApiClient.Dispose throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Has LicenseManager validate rtk for this component type. A LicenseException is caught,
		/// its message is passed to ShowTrialDialog with a fixed title, and the check counts as
		/// done; any other exception type propagates to whichever guarded method called it.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				// The argument 81 is the same in all three LicenseManager calls in this class:
				// CheckLicense here, GetRuntimeLicense in RuntimeLicense and GetLicenseInfo in
				// Config.
				global::App.Crypto.LicenseManager.CheckLicense(81, typeof(Sharefile), rtk);
			} catch (LicenseException ex) {
				string title = "ZenleRix 2020 (Sharefile)";
				string error = ex.Message;
				ShowTrialDialog(error, title);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
		}

		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string RuntimeLicense {
			// Returns the stored key when it is non-empty. Otherwise it asks LicenseManager for a
			// runtime key and caches any non-null result in rtk. Any exception from that lookup is
			// swallowed, and the getter returns "" rather than null.
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int status = 0;
					rtk = global::App.Crypto.LicenseManager.GetRuntimeLicense(81, typeof(Sharefile), ref status);
				} catch (System.Exception) {
				}
				// With rtk null and a lookup that throws, rtk stays null and the caller gets "".
				// If the lookup returns "", rtk holds "" and the next read repeats the lookup,
				// because the early return above needs a length above zero.
				if (rtk != null) return rtk;
				return "";
			}
			// A null or empty value leaves rtk unchanged, and "-" clears it. Order matters: for
			// "-" the first line stores "-" because its length is 1, then the second line replaces
			// it with null, so the next get falls back to LicenseManager.
			set {
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// Information about the component.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("ZenleRix 2020 - www.vendor.example")]
		public string About {
			// The setter discards its value, so this literal is always what callers read.
			get { return "ZenleRix 2020 [Build 8223]"; }
			set { }
		}

		#region Events

		#region OnEndTransfer

		/// <summary>
		/// Fired when a document finishes transferring.
		/// </summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		public delegate void OnEndTransferHandler(object sender, SharefileEndTransferEventArgs e);

		/// <summary>
		/// ApiClient calls this when a transfer ends. Args are built only when a handler is
		/// subscribed and carry ApiClient's current charset. A handler exception becomes an
		/// EngineException with code -1, goes first to OnError through ReportEventError, and is
		/// then stored in ApiClient with SetEventError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction)
		{
				if (OnEndTransfer != null) {
					SharefileEndTransferEventArgs e = new SharefileEndTransferEventArgs();
				// Charset comes from ApiClient on every args object, the same setting the ItemData
				// property uses for its byte-to-string conversion.
				e.Charset = obj.GetCharset();
					e._Direction = direction;
					try {
						OnEndTransfer(this, e);
					} catch(System.Exception ex) {
						// The handler's exception is kept as the inner argument, and -1 is the
						// code that OnError subscribers receive from ReportEventError; the message
						// prefix names the event whose handler failed.
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
						ReportEventError(ce);
						// Stored after the OnError report, so OnError subscribers see the failure
						// before ApiClient receives it.
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnError

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, SharefileErrorEventArgs e);

		/// <summary>
		/// Differs from the other Fire methods: a handler exception is only stored through
		/// SetEventError and is not reported. Reporting it through ReportEventError would run the
		/// same OnError handlers that just threw.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
				if (OnError != null) {
					SharefileErrorEventArgs e = new SharefileErrorEventArgs();
				e.Charset = obj.GetCharset();
					e._ErrorCode = errorCode;
					e._Description = description;
					try {
						OnError(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnFragmentComplete

		/// <summary>
		/// Fires after each fragment of a resumable upload is completed.
		/// </summary>
		[Description("Fires after each fragment of a resumable upload is completed.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		public delegate void OnFragmentCompleteHandler(object sender, SharefileFragmentCompleteEventArgs e);

		/// <summary>
		/// interrupt is a one-element in/out array. Its element seeds e.Interrupt, and whatever
		/// value the handlers leave there is copied back so ApiClient can read it after this
		/// returns. Example: interrupt[0] is false, a handler sets Interrupt to true, and
		/// interrupt[0] is true on return.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
				if (OnFragmentComplete != null) {
					SharefileFragmentCompleteEventArgs e = new SharefileFragmentCompleteEventArgs();
				e.Charset = obj.GetCharset();
					e._FragmentNumber = fragmentNumber;
					e._FragmentCount = fragmentCount;
					// Only element 0 is used; with a handler subscribed, a zero-length array
					// throws IndexOutOfRangeException before any handler runs. With no handler,
					// the array is not touched at all.
					e._Interrupt = interrupt[0];
					try {
						OnFragmentComplete(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
					}
					// This runs after the catch as well, so the flag is copied back even when a
					// handler threw. The value kept is whatever the handlers that ran before the
					// exception left behind.
					interrupt[0] = e._Interrupt;
			}
		}
		#endregion

		#region OnHeader

		/// <summary>
		/// Fired every time a header line comes in.
		/// </summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		public delegate void OnHeaderHandler(object sender, SharefileHeaderEventArgs e);

		/// <summary>
		/// Field and value are copied into the args unchanged; no trimming, folding or case change
		/// happens here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value)
		{
				if (OnHeader != null) {
					SharefileHeaderEventArgs e = new SharefileHeaderEventArgs();
				e.Charset = obj.GetCharset();
					e._Field = field;
					e._Value = value;
					try {
						OnHeader(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnItemList

		/// <summary>
		/// This event fires once for each item returned when either ListItems , ListLinkItems or GetItemInfo is called.
		/// </summary>
		[Description("This event fires once for each item returned when either ListItems , ListLinkItems or GetItemInfo is called.")]
		public event OnItemListHandler OnItemList;
		public delegate void OnItemListHandler(object sender, SharefileItemListEventArgs e);

		/// <summary>
		/// Copies eleven item fields into one args object per call. The summaries of ListItems,
		/// ListLinkItems, GetItemInfo and Search all name OnItemList as their result channel.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireItemList(string id, string name, string path, string creatorFirstName, string creatorLastName, int itemType, string parentId, string description, string expirationDate, string creationDate, long size)
		{
				if (OnItemList != null) {
					SharefileItemListEventArgs e = new SharefileItemListEventArgs();
					e.Charset = obj.GetCharset();
					e._Id = id;
					e._Name = name;
					e._Path = path;
					e._CreatorFirstName = creatorFirstName;
					e._CreatorLastName = creatorLastName;
					e._ItemType = itemType;
					e._ParentId = parentId;
					e._Description = description;
					// Both dates arrive as strings and are stored as given; this class does no
					// parsing or time-zone conversion.
					e._ExpirationDate = expirationDate;
					e._CreationDate = creationDate;
					// size is a long, so sizes above int.MaxValue, about 2.1 billion bytes, pass
					// through without truncation.
					e._Size = size;
					try {
						OnItemList(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the ItemList event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnLinkList

		/// <summary>
		/// This event fires once for each link returned when ListLinks or GetLinkInfo is called.
		/// </summary>
		[Description("This event fires once for each link returned when ListLinks or GetLinkInfo is called.")]
		public event OnLinkListHandler OnLinkList;
		public delegate void OnLinkListHandler(object sender, SharefileLinkListEventArgs e);

		/// <summary>
		/// Same pattern as FireItemList for link results. The flags and the download counters are
		/// copied verbatim, so their meaning, and any special values, come from ApiClient.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLinkList(string id, string title, string URL, int linkType, int accessLevel, string expirationDate, string creationDate, bool isViewOnly, int maxDownloads, int totalDownloads, bool notifyOnAccess)
		{
				if (OnLinkList != null) {
					SharefileLinkListEventArgs e = new SharefileLinkListEventArgs();
					e.Charset = obj.GetCharset();
					e._Id = id;
					e._Title = title;
					e._URL = URL;
					e._LinkType = linkType;
					e._AccessLevel = accessLevel;
					e._ExpirationDate = expirationDate;
					e._CreationDate = creationDate;
					e._IsViewOnly = isViewOnly;
					e._MaxDownloads = maxDownloads;
					e._TotalDownloads = totalDownloads;
					e._NotifyOnAccess = notifyOnAccess;
					try {
						OnLinkList(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the LinkList event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnLog

		/// <summary>
		/// Fires once for each log message.
		/// </summary>
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		public delegate void OnLogHandler(object sender, SharefileLogEventArgs e);

		/// <summary>
		/// All three values are passed through untouched; this method does no level filtering, so
		/// every message ApiClient sends reaches the handlers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType)
		{
				if (OnLog != null) {
					SharefileLogEventArgs e = new SharefileLogEventArgs();
				e.Charset = obj.GetCharset();
					e._LogLevel = logLevel;
					e._Message = message;
					e._LogType = logType;
					try {
						OnLog(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnPermissionList

		/// <summary>
		/// This event fires once for each permission returned when ListPermissions or GetPermissionInfo is called.
		/// </summary>
		[Description("This event fires once for each permission returned when ListPermissions or GetPermissionInfo is called.")]
		public event OnPermissionListHandler OnPermissionList;
		public delegate void OnPermissionListHandler(object sender, SharefilePermissionListEventArgs e);

		/// <summary>
		/// Copies the folder and user ids plus eight boolean permission flags into the args, in the
		/// order ApiClient supplies them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePermissionList(string folderId, string userId, bool canDelete, bool canDownload, bool canManagePermissions, bool canUpload, bool canView, bool isOwner, bool notifyOnDownload, bool notifyOnUpload)
		{
				if (OnPermissionList != null) {
					SharefilePermissionListEventArgs e = new SharefilePermissionListEventArgs();
				e.Charset = obj.GetCharset();
					e._FolderId = folderId;
					e._UserId = userId;
					e._CanDelete = canDelete;
					e._CanDownload = canDownload;
					e._CanManagePermissions = canManagePermissions;
					e._CanUpload = canUpload;
					e._CanView = canView;
					e._IsOwner = isOwner;
					e._NotifyOnDownload = notifyOnDownload;
					e._NotifyOnUpload = notifyOnUpload;
					try {
						OnPermissionList(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the PermissionList event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnProgress

		/// <summary>
		/// Fires during an upload or download to indicate transfer progress.
		/// </summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;
		public delegate void OnProgressHandler(object sender, SharefileProgressEventArgs e);

		/// <summary>
		/// All four values are copied without recomputation, so percentDone is whatever ApiClient
		/// supplied and is not derived here from bytesTransferred and totalBytes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
		{
				if (OnProgress != null) {
					SharefileProgressEventArgs e = new SharefileProgressEventArgs();
				e.Charset = obj.GetCharset();
					e._Direction = direction;
					e._BytesTransferred = bytesTransferred;
					e._TotalBytes = totalBytes;
					e._PercentDone = percentDone;
					try {
						OnProgress(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnSSLServerAuthentication

		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, SharefileSSLServerAuthenticationEventArgs e);

		/// <summary>
		/// accept is a one-element in/out array, like interrupt in FireFragmentComplete. Its
		/// incoming value is offered to handlers as e.Accept, and the final value is written back.
		/// With no handler subscribed the array is left as ApiClient passed it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
				if (OnSSLServerAuthentication != null) {
					SharefileSSLServerAuthenticationEventArgs e = new SharefileSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
					e._CertEncodedB = certEncoded;
					e._CertSubject = certSubject;
					e._CertIssuer = certIssuer;
					e._Status = status;
					e._Accept = accept[0];
					try {
						OnSSLServerAuthentication(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
					}
					// Written back after the catch. If one of several handlers throws, the rest of
					// the invocation list does not run, and the value left by the handlers that
					// did run is what ApiClient receives.
					accept[0] = e._Accept;
			}
		}
		#endregion

		#region OnSSLStatus

		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, SharefileSSLStatusEventArgs e);

		/// <summary>
		/// Each status message from ApiClient goes to handlers as it is, one args object per call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
				if (OnSSLStatus != null) {
					SharefileSSLStatusEventArgs e = new SharefileSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
					e._Message = message;
					try {
						OnSSLStatus(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnStartTransfer

		/// <summary>
		/// Fired when a document starts transferring (after the headers).
		/// </summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		public delegate void OnStartTransferHandler(object sender, SharefileStartTransferEventArgs e);

		/// <summary>
		/// direction is passed through as an int; this class does not map it to named values.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction)
		{
				if (OnStartTransfer != null) {
					SharefileStartTransferEventArgs e = new SharefileStartTransferEventArgs();
				e.Charset = obj.GetCharset();
					e._Direction = direction;
					try {
						OnStartTransfer(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnTransfer

		/// <summary>
		/// Fired while a document transfers (delivers document).
		/// </summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		public delegate void OnTransferHandler(object sender, SharefileTransferEventArgs e);

		/// <summary>
		/// The chunk stays as bytes in the args alongside the charset; no decoding happens in this
		/// method.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
				if (OnTransfer != null) {
					SharefileTransferEventArgs e = new SharefileTransferEventArgs();
				e.Charset = obj.GetCharset();
					e._Direction = direction;
					e._BytesTransferred = bytesTransferred;
					e._PercentDone = percentDone;
					e._TextB = text;
					try {
						OnTransfer(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion

		#region OnUserList

		/// <summary>
		/// This event fires once for each user returned when ListUsers or GetUserInfo is called.
		/// </summary>
		[Description("This event fires once for each user returned when ListUsers or GetUserInfo is called.")]
		public event OnUserListHandler OnUserList;
		public delegate void OnUserListHandler(object sender, SharefileUserListEventArgs e);

		/// <summary>
		/// Copies the six user fields into one args object per call; creationDate stays a string.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireUserList(string id, string firstName, string lastName, string company, string email, string creationDate)
		{
				if (OnUserList != null) {
					SharefileUserListEventArgs e = new SharefileUserListEventArgs();
					e.Charset = obj.GetCharset();
					e._Id = id;
					e._FirstName = firstName;
					e._LastName = lastName;
					e._Company = company;
					e._Email = email;
					e._CreationDate = creationDate;
					try {
						OnUserList(this, e);
					} catch(System.Exception ex) {
						EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the UserList event handler: " + ex.Message);
						ReportEventError(ce);
						obj.SetEventError(ce);
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Sends a handler failure to OnError subscribers with the EngineException's code and
		/// description. There is no try/catch here, so an exception thrown by an OnError handler
		/// leaves the calling Fire method's catch block and goes to that Fire method's caller.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				SharefileErrorEventArgs e = new SharefileErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		#region Async Completed Events

		/// <summary>
		/// Each Async method raises its own event from this block on the thread-pool thread that
		/// ran its task, after asyncMethodName has been cleared. All share
		/// SharefileAsyncCompletedEventArgs, and its error fields are filled only when the
		/// ApiClient call threw EngineException.
		/// </summary>
		public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
		public delegate void OnAddQueryParamCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCopyItemCompletedHandler CopyItemCompleted;
		public delegate void OnCopyItemCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreateAndEmailLinkCompletedHandler CreateAndEmailLinkCompleted;
		public delegate void OnCreateAndEmailLinkCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreateAndEmailRequestLinkCompletedHandler CreateAndEmailRequestLinkCompleted;
		public delegate void OnCreateAndEmailRequestLinkCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreateClientCompletedHandler CreateClientCompleted;
		public delegate void OnCreateClientCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreateFolderCompletedHandler CreateFolderCompleted;
		public delegate void OnCreateFolderCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreateLinkCompletedHandler CreateLinkCompleted;
		public delegate void OnCreateLinkCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreatePermissionCompletedHandler CreatePermissionCompleted;
		public delegate void OnCreatePermissionCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnCreateRequestLinkCompletedHandler CreateRequestLinkCompleted;
		public delegate void OnCreateRequestLinkCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnDeleteChildItemsCompletedHandler DeleteChildItemsCompleted;
		public delegate void OnDeleteChildItemsCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnDeleteClientCompletedHandler DeleteClientCompleted;
		public delegate void OnDeleteClientCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnDeleteItemCompletedHandler DeleteItemCompleted;
		public delegate void OnDeleteItemCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnDeleteLinkCompletedHandler DeleteLinkCompleted;
		public delegate void OnDeleteLinkCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnDeletePermissionCompletedHandler DeletePermissionCompleted;
		public delegate void OnDeletePermissionCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnDownloadFileCompletedHandler DownloadFileCompleted;
		public delegate void OnDownloadFileCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnGetItemInfoCompletedHandler GetItemInfoCompleted;
		public delegate void OnGetItemInfoCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnGetLinkInfoCompletedHandler GetLinkInfoCompleted;
		public delegate void OnGetLinkInfoCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnGetPermissionInfoCompletedHandler GetPermissionInfoCompleted;
		public delegate void OnGetPermissionInfoCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnGetUserInfoCompletedHandler GetUserInfoCompleted;
		public delegate void OnGetUserInfoCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnListItemsCompletedHandler ListItemsCompleted;
		public delegate void OnListItemsCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnListLinkItemsCompletedHandler ListLinkItemsCompleted;
		public delegate void OnListLinkItemsCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnListLinksCompletedHandler ListLinksCompleted;
		public delegate void OnListLinksCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnListPermissionsCompletedHandler ListPermissionsCompleted;
		public delegate void OnListPermissionsCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnListUsersCompletedHandler ListUsersCompleted;
		public delegate void OnListUsersCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnMoveItemCompletedHandler MoveItemCompleted;
		public delegate void OnMoveItemCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnSearchCompletedHandler SearchCompleted;
		public delegate void OnSearchCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
		public delegate void OnSendCustomRequestCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnUpdateClientCompletedHandler UpdateClientCompleted;
		public delegate void OnUpdateClientCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnUpdateItemInfoCompletedHandler UpdateItemInfoCompleted;
		public delegate void OnUpdateItemInfoCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnUpdateLinkCompletedHandler UpdateLinkCompleted;
		public delegate void OnUpdateLinkCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnUpdatePermissionCompletedHandler UpdatePermissionCompleted;
		public delegate void OnUpdatePermissionCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);
		public event OnUploadFileCompletedHandler UploadFileCompleted;
		public delegate void OnUploadFileCompletedHandler(object sender, SharefileAsyncCompletedEventArgs e);

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Reads and writes ApiClient's lock object directly; setting it does not change the
			// syncObj field created in the constructor.
			get { return (object)obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		/// <summary>
		///  Represent a ShareFile domain for the account.
		/// </summary>
		[Description("Represent a ShareFile domain for the account.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string AccountSubdomain {
			// A plain pass-through; ApiClient's value starts as "" from the constructor.
			get {
				try {
					return obj.GetAccountSubdomain();
				}
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try {
					obj.SetAccountSubdomain(value);
				}
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  OAuth 2.0 Authorization Token.
		/// </summary>
		[Description("OAuth 2.0 Authorization Token.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string Authorization {
			get {
				try {
					return obj.GetAuthorization();
				}
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try {
					obj.ApplyAccountSubdomain(value);
				}
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  Used to set the different options when creating a new link.
		/// </summary>
		[Description("Used to set the different options when creating a new link.")]
		[Category("ShareFile")]
		public ShareFileLink CreateLinkOptions {
			get {
				// Each read wraps ApiClient's current draft in a new ShareFileLink, so two reads
				// give two distinct wrapper objects; a null draft gives null.
				try { NativeLinkOptions ret = obj.GetShareDraft(); return ret != null ? new ShareFileLink(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				// Unwraps the given object for ApiClient; a null value is passed through as null.
				try { obj.SetShareDraft(value != null ? value.Unwrap() : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		/// <summary>
		/// Designer serialization hook found by the ShouldSerialize naming convention. It calls the
		/// getter, so an EngineException there surfaces as ZenleRixSharefileException during
		/// serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCreateLinkOptions() { return CreateLinkOptions != null; }

		/// <summary>
		///  Used to set the different options when creating a new permission.
		/// </summary>
		[Description("Used to set the different options when creating a new permission.")]
		[Category("ShareFile")]
		public ShareFilePermission CreatePermissionOptions {
			get {
				// Same wrapping pattern as CreateLinkOptions: a new ShareFilePermission on each
				// read and null when ApiClient holds no draft.
				try { NativePermissionOptions ret = obj.GetPermissionDraft(); return ret != null ? new ShareFilePermission(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetPermissionDraft(value != null ? value.Unwrap() : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		/// <summary>
		/// Serialization hook that writes the property only when ApiClient reports a non-null
		/// permission draft.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCreatePermissionOptions() { return CreatePermissionOptions != null; }

		/// <summary>
		/// The encryption algorithm.
		/// </summary>
		[Description("The encryption algorithm.")]
		[DefaultValue(SharefileEncryptionAlgorithms.eaAES)]
		[Category("ShareFile")]
		public SharefileEncryptionAlgorithms EncryptionAlgorithm {
			get {
				// An enum cast does not validate, so an int that matches no declared member still
				// converts and is returned.
				try { return (SharefileEncryptionAlgorithms)obj.GetEncryptionAlgorithm(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				// Any enum value, including one outside the declared members, is converted to its
				// int and passed to ApiClient.
				try { obj.SetEncryptionAlgorithm((int)value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		/// The encryption password.
		/// </summary>
		[Description("The encryption password.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string EncryptionPassword {
			get {
				try { return obj.GetEncryptionData(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetEncryptionData(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Description("A set of properties related to firewall access.")]
		[Category("ShareFile")]
		public Firewall Firewall
		{
			get {
				// A null from ApiClient gives null rather than an empty Firewall; each non-null
				// read builds a new wrapper.
				try { FirewallSettings ret = obj.GetFirewall(); return ret != null ? new Firewall(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetFirewall(value != null ? value.Unwrap() : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		/// <summary>
		/// Serialization hook; it calls the Firewall getter, so it shares that getter's exception
		/// behaviour.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return Firewall != null; }

		/// <summary>
		/// The current status of the component.
		/// </summary>
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		[Category("ShareFile")]
		public bool Idle {
			get {
				// Read-only; the DefaultValue(true) attribute matches the state reported when no
				// operation is running.
				try { return obj.IsIdle(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  The data that was downloaded, or that should be uploaded by the component.
		/// </summary>
		[Description("The data that was downloaded, or that should be uploaded by the component.")]
		[Category("ShareFile")]
		public byte[] ItemDataB {
			get {
				try { return (byte[])obj.GetFileBytes(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				// The setter clones the caller's array, so later changes to that array do not
				// reach ApiClient; null is passed through as null.
				try { obj.SetFileBytes(value != null ? (byte[])(value.Clone()) : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		/// <summary>
		///  Sets the data to be uploaded from a part of a byte array.
		/// </summary>
		/// <param name="value">The value of the ItemData property.</param>
		/// <param name="offset">The index of the first byte in value to include.</param>
		/// <param name="length">The number of bytes to include, starting from offset.</param>
		public void SetItemData(byte[] value, int offset, int length) {
			// Hands ApiClient a slice of value. Per the parameter docs, offset 4 and length 3 on a
			// 10-byte array select bytes 4, 5 and 6.
			try { obj.SetFileBytes(ByteArrayHelper.Slice((byte[])value, offset, length)); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}
		/// <summary>
		///  The data that was downloaded, or that should be uploaded by the component.
		/// </summary>
		[Description("The data that was downloaded, or that should be uploaded by the component.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string ItemData {
			get {
				// Decodes ApiClient's bytes with ApiClient's current charset. Changing the charset
				// between a set and a get can change the text read back.
				try { return (string)TextEncoding.GetString((byte[])obj.GetFileBytes(), obj.GetCharset()); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				// Encodes with the charset in effect at set time; ItemData and ItemDataB share the
				// same ApiClient bytes.
				try { obj.SetFileBytes(TextEncoding.GetBytes((string)value, obj.GetCharset())); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  A properties of items.
		/// </summary>
		[Description("A properties of items.")]
		[Category("ShareFile")]
		public ShareFileItemList Items {
			get {
				// Builds a new ShareFileItemList around ApiClient's item results on each read.
				try { return new ShareFileItemList(obj.GetItemResults(), false);  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  A properties of links.
		/// </summary>
		[Description("A properties of links.")]
		[Category("ShareFile")]
		public ShareFileLinkList Links {
			get {
				// Builds a new wrapper around ApiClient's link results on each read, like Items.
				try { return new ShareFileLinkList(obj.GetShareResults(), false);  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		/// The location of the local file.
		/// </summary>
		[Description("The location of the local file.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string LocalFile {
			get {
				// Maps to ApiClient's local file path, which the constructor starts as "".
				try { return obj.GetLocalFilePath(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetLocalFilePath(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string LocalHost {
			get {
				// Pass-through to ApiClient; this class does not validate the host name or
				// address.
				try { return obj.GetLocalHost(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetLocalHost(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  Other headers as determined by the user (optional).
		/// </summary>
		[Description("Other headers as determined by the user (optional).")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string OtherHeaders {
			get {
				// The string goes to ApiClient as given; this class adds no line endings and
				// parses nothing.
				try { return obj.GetOtherHeaders(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetOtherHeaders(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		/// Whether to overwrite the local or remote file.
		/// </summary>
		[Description("Whether to overwrite the local or remote file.")]
		[DefaultValue(false)]
		[Category("ShareFile")]
		public bool Overwrite {
			get {
				// Maps to ApiClient's overwrite flag, set false at construction.
				try { return obj.GetOverwrite(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetOverwrite(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  Collection of headers returned from the last request.
		/// </summary>
		[Description("Collection of headers returned from the last request.")]
		[Category("ShareFile")]
		public HeaderList ParsedHeaders {
			get {
				// A new HeaderList is built on each read. It is the only collection property here
				// that passes true as the second argument.
				try { return new HeaderList(obj.GetParsedHeaders(), true);  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  A properties of permissions.
		/// </summary>
		[Description("A properties of permissions.")]
		[Category("ShareFile")]
		public ShareFilePermissionList Permissions {
			get {
				// Builds a new wrapper around ApiClient's permission results on each read.
				try { return new ShareFilePermissionList(obj.GetPermissionResults(), false);  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  A set of properties related to proxy access.
		/// </summary>
		[Description("A set of properties related to proxy access.")]
		[Category("ShareFile")]
		public Proxy Proxy
		{
			get {
				// Same null-or-new-wrapper pattern as Firewall, over ApiClient's proxy settings.
				try { ProxyCredential ret = obj.GetProxy(); return ret != null ? new Proxy(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetProxy(value != null ? value.Unwrap() : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return Proxy != null; }

		/// <summary>
		///  Additional query parameters to be included in the request.
		/// </summary>
		[Description("Additional query parameters to be included in the request.")]
		[Category("ShareFile")]
		public QueryParamList QueryParams {
			get {
				// Wraps ApiClient's query filters; AddQueryParam is the method that appends to
				// them through AddQueryFilter.
				try { return new QueryParamList(obj.GetQueryFilters(), false);  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  The resumable upload URL.
		/// </summary>
		[Description("The resumable upload URL.")]
		[DefaultValue("")]
		[Category("ShareFile")]
		public string ResumeURL {
			get {
				// Maps to ApiClient's chunk URI accessors; this class applies no URL validation.
				try { return obj.GetChunkUri(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetChunkUri(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		/// A marker indicating the number of search results to skip next.
		/// </summary>
		[Description("A marker indicating the number of search results to skip next.")]
		[DefaultValue(0)]
		[Category("ShareFile")]
		public int SearchMarker {
			get {
				// Maps to ApiClient's skip count; the value is not range-checked here, so
				// negatives reach ApiClient unchanged.
				try { return obj.GetSkipCount(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetSkipCount(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("ShareFile")]
		public Certificate SSLAcceptServerCert
		{
			get {
				// Null when ApiClient has no accepted certificate set; otherwise a new Certificate
				// wraps ApiClient's data on each read.
				try { CertificateData ret = obj.GetAcceptServerCert(); return ret != null ? new Certificate(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetAcceptServerCert(value != null ? value.Unwrap() : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>
		///  The certificate to be used during SSL negotiation.
		/// </summary>
		[Description("The certificate to be used during SSL negotiation.")]
		[Category("ShareFile")]
		public Certificate SSLCert
		{
			get {
				// The client certificate follows the same wrapping rules, and a null value passed
				// to the setter goes through to ApiClient as null.
				try { CertificateData ret = obj.GetClientCert(); return ret != null ? new Certificate(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetClientCert(value != null ? value.Unwrap() : null); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[Description("The server certificate for the last established connection.")]
		[Category("ShareFile")]
		public Certificate SSLServerCert
		{
			get {
				// Read-only view of ApiClient's server certificate data, wrapped anew on each
				// read.
				try { CertificateData ret = obj.GetServerCert(); return ret != null ? new Certificate(ret) : null;  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		/// <summary>
		/// Always false, so a designer never writes this read-only certificate into generated code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		///  The byte offset from which to start the upload or download.
		/// </summary>
		[Description("The byte offset from which to start the upload or download.")]
		[DefaultValue(0L)]
		[Category("ShareFile")]
		public long StartByte {
			get {
				// A long, so offsets beyond 2 GB can be expressed; the value goes to ApiClient
				// without checks.
				try { return obj.GetStartByte(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetStartByte(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		[Category("ShareFile")]
		public int Timeout {
			get {
				try { return obj.GetTimeout(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				// No range check here; the value goes straight to ApiClient, which the constructor
				// set to 60.
				try { obj.SetTimeout(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  Whether to use resumable uploads.
		/// </summary>
		[Description("Whether to use resumable uploads.")]
		[DefaultValue(false)]
		[Category("ShareFile")]
		public bool UseResumableUpload {
			get {
				try { return obj.GetFireEvents(); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
			set {
				try { obj.SetFireEvents(value); }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}

		/// <summary>
		///  A properties of users.
		/// </summary>
		[Description("A properties of users.")]
		[Category("ShareFile")]
		public ShareFileUserList Users {
			get {
				// Builds a new wrapper around ApiClient's user results on each read.
				try { return new ShareFileUserList(obj.GetUserResults(), false);  }
				catch (EngineException e) { throw new ZenleRixSharefileException(e); }
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		///  Adds a query parameter to be included in the request.
		/// </summary>
		/// <param name="name">The query parameter name.</param>
		/// <param name="value">The query parameter value.</param>
		public void AddQueryParam(string name, string value) {
			// This guard opens every licensed method. The first call on an instance built without
			// a key runs DoLicenseCheck, and every later call skips it because rtk_pass stays
			// true.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Appends to ApiClient's query filters. Nothing here checks for duplicates, so adding
			// the same name twice passes both pairs to ApiClient.
			try { obj.AddQueryFilter(name, value); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Adds a query parameter to be included in the request.
		/// </summary>
		/// <param name="name">The query parameter name.</param>
		/// <param name="value">The query parameter value.</param>
		public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value)
		{
			// The license check runs before the busy test, so a call rejected for being concurrent
			// still performs the one-time check.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// A call made while another Async method is running throws here, on the caller's
			// thread, before any task exists. Example: calling this during ListItemsAsync throws
			// with "ListItemsAsync" in the message.
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// Set on the calling thread before Task.Run, so the busy marker is in place as soon as
			// this method returns.
			asyncMethodName = "AddQueryParamAsync";
			// The returned task completes normally even when AddQueryFilter throws
			// EngineException; that failure shows up only in AddQueryParamCompleted. Other
			// exception types still fault the task.
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.AddQueryFilter(name, value);
				}
				catch (EngineException e) {
					// Captured rather than rethrown, so the finally block can copy the code and
					// description into the Completed args.
					ex = e;
				}
				finally {
					// Cleared before the Completed event is raised, so a Completed handler can
					// start the next Async call without getting InvalidOperationException.
					asyncMethodName = "";
					if (AddQueryParamCompleted != null) {
						// On success the error fields are not assigned; only a captured
						// EngineException fills them.
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						// Raised on the thread-pool thread that ran the task; a handler that
						// touches UI state must marshal the call itself.
						AddQueryParamCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// Four keys are answered locally before any license check: NodeID, BuildInfo,
			// MajorVersion and LicenseInfo. String equality here is ordinal and case-sensitive, so
			// "buildinfo" falls through to ApiClient.Config after the license check.
			if (configurationString == "NodeID")
				return NodeInfo.GetNodeId();
			if (configurationString == "BuildInfo")
				return "20.0.8223";
			if (configurationString == "MajorVersion")
				return "20";
			// Uses rtk as it stands. If no key has been set or looked up yet, null is passed, not
			// the key the RuntimeLicense getter would fetch.
			if (configurationString == "LicenseInfo")
				return global::App.Crypto.LicenseManager.GetLicenseInfo(81, typeof (Sharefile), rtk, "");

			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Every other string, unchanged, goes to ApiClient.Config, and its return value goes
			// back to the caller.
			try { return obj.Config(configurationString); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Copies the specified file or folder to the parent.
		/// </summary>
		public string CopyItem(string itemId, string parentId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// The id string ApiClient returns is handed back unchanged.
			try { return obj.CopyItem(itemId, parentId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Copies the specified file or folder to the parent.
		/// </summary>
		public System.Threading.Tasks.Task<string> CopyItemAsync(string itemId, string parentId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same one-at-a-time rule as every Async method; a blocking CopyItem call does not
			// look at asyncMethodName.
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyItemAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				// Stays null when CopyItem throws, so the task's result is null on failure;
				// callers tell failure apart through CopyItemCompleted.
				string ret = null;
				try {
					ret = obj.CopyItem(itemId, parentId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CopyItemCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CopyItemCompleted(this, e);
					}
				}
				// Runs after the finally block, so CopyItemCompleted has already been raised by
				// the time awaiting code sees the result.
				return ret;
			});
		}

		/// <summary>
		///  Creates and emails a specific link.
		/// </summary>
		public string CreateAndEmailLink(string itemIds, string emails, string subject, string note) {
			// itemIds and emails each go to ApiClient as single strings; this method does not
			// split them.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Returns ApiClient's result directly. Failures surface as
			// ZenleRixSharefileException, unlike in the task-based form.
			try { return obj.CreateSendShareWithEmails(itemIds, emails, subject, note); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Creates and emails a specific link.
		/// </summary>
		public System.Threading.Tasks.Task<string> CreateAndEmailLinkAsync(string itemIds, string emails, string subject, string note) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateAndEmailLinkAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string ret = null;
				try {
					// The same four arguments are captured by the lambda and passed to ApiClient
					// on the worker thread.
					ret = obj.CreateSendShareWithEmails(itemIds, emails, subject, note);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateAndEmailLinkCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateAndEmailLinkCompleted(this, e);
					}
				}
				// null here means CreateSendShareWithEmails threw EngineException, whose code and
				// description went to CreateAndEmailLinkCompleted.
				return ret;
			});
		}

		///<summary>
		/// Creates and emails a request link.
		///</summary>
		public string CreateAndEmailRequestLink(string folderId, string emails, string subject, string note) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.ShareFolderWithEmails, which is given a folder id where
			// CreateAndEmailLink passes item ids.
			try { return obj.ShareFolderWithEmails(folderId, emails, subject, note); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		///<summary>
		/// Creates and emails a request link.
		///</summary>
		public System.Threading.Tasks.Task<string> CreateAndEmailRequestLinkAsync(string folderId, string emails, string subject, string note) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateAndEmailRequestLinkAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string ret = null;
				try {
					ret = obj.ShareFolderWithEmails(folderId, emails, subject, note);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateAndEmailRequestLinkCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateAndEmailRequestLinkCompleted(this, e);
					}
				}
				return ret;
			});
		}

		/// <summary>
		///  Creates a user.
		/// </summary>
		public string CreateClient(string firstName, string lastName, string email, string company) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.CreateUser with the same argument order and returns its string
			// result.
			try { return obj.CreateUser(firstName, lastName, email, company); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Creates a user.
		/// </summary>
		public System.Threading.Tasks.Task<string> CreateClientAsync(string firstName, string lastName, string email, string company) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// A second Async call is refused here even when it targets a different user, because
			// the busy marker is per instance.
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateClientAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string ret = null;
				try {
					ret = obj.CreateUser(firstName, lastName, email, company);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateClientCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateClientCompleted(this, e);
					}
				}
				// null on failure, as in every string-returning Async method here.
				return ret;
			});
		}

		/// <summary>
		///  Creates a folder.
		/// </summary>
		public string CreateFolder(string name, string parentId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Returns the string ApiClient.CreateFolder produces; parentId goes through without
			// checks.
			try { return obj.CreateFolder(name, parentId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Creates a folder.
		/// </summary>
		public System.Threading.Tasks.Task<string> CreateFolderAsync(string name, string parentId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateFolderAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string ret = null;
				try {
					ret = obj.CreateFolder(name, parentId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateFolderCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateFolderCompleted(this, e);
					}
				}
				return ret;
			});
		}

		/// <summary>
		///  Creates a link.
		/// </summary>
		public string CreateLink(string itemIds) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Uses ApiClient.CreateSendShare and returns its string result unchanged.
			try { return obj.CreateSendShare(itemIds); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Creates a link.
		/// </summary>
		public System.Threading.Tasks.Task<string> CreateLinkAsync(string itemIds) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateLinkAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string ret = null;
				try {
					ret = obj.CreateSendShare(itemIds);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateLinkCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateLinkCompleted(this, e);
					}
				}
				return ret;
			});
		}

		/// <summary>
		///  Creates a permission.
		/// </summary>
		public void CreatePermission(string folderId, string userId, bool recursive) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Returns nothing; recursive goes to ApiClient as given.
			try { obj.CreatePermission(folderId, userId, recursive); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Creates a permission.
		/// </summary>
		public System.Threading.Tasks.Task CreatePermissionAsync(string folderId, string userId, bool recursive) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreatePermissionAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					// Runs on the worker thread; failures arrive only through
					// CreatePermissionCompleted, because the task itself does not fault on
					// EngineException.
					obj.CreatePermission(folderId, userId, recursive);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreatePermissionCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreatePermissionCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Creates a request link.
		/// </summary>
		public string CreateRequestLink(string folderId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.ShareFolder and returns its result.
			try { return obj.ShareFolder(folderId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		///<summary>
		/// Creates a request link.
		///</summary>
		public System.Threading.Tasks.Task<string> CreateRequestLinkAsync(string folderId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateRequestLinkAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string ret = null;
				try {
					ret = obj.ShareFolder(folderId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateRequestLinkCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateRequestLinkCompleted(this, e);
					}
				}
				return ret;
			});
		}

		/// <summary>
		///  Deletes the specified child items of a folder.
		/// </summary>
		public void DeleteChildItems(string parentId, string itemIds) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.BulkDeleteItems; itemIds stays one string, and parentId is passed
			// alongside it.
			try { obj.BulkDeleteItems(parentId, itemIds); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Deletes the specified child items of a folder.
		/// </summary>
		public System.Threading.Tasks.Task DeleteChildItemsAsync(string parentId, string itemIds) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteChildItemsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.BulkDeleteItems(parentId, itemIds);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteChildItemsCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DeleteChildItemsCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Deletes a user.
		/// </summary>
		public void DeleteClient(string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.DeleteUser.
			try { obj.DeleteUser(userId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Deletes a user.
		/// </summary>
		public System.Threading.Tasks.Task DeleteClientAsync(string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteClientAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.DeleteUser(userId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteClientCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DeleteClientCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Deletes the item.
		/// </summary>
		public void DeleteItem(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.DeleteItem; nothing in this method asks for confirmation.
			try { obj.DeleteItem(itemId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Deletes the item.
		/// </summary>
		public System.Threading.Tasks.Task DeleteItemAsync(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteItemAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.DeleteItem(itemId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteItemCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DeleteItemCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Deletes the specified link.
		/// </summary>
		public void DeleteLink(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.DeleteLink.
			try { obj.DeleteLink(linkId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Deletes the specified link.
		/// </summary>
		public System.Threading.Tasks.Task DeleteLinkAsync(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteLinkAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.DeleteLink(linkId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteLinkCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DeleteLinkCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Deletes a permission.
		/// </summary>
		public void DeletePermission(string folderId, string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Removes the pairing of folderId and userId through ApiClient.DeletePermission.
			try { obj.DeletePermission(folderId, userId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		///<summary>
		/// Deletes a permission.
		///</summary>
		public System.Threading.Tasks.Task DeletePermissionAsync(string folderId, string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeletePermissionAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.DeletePermission(folderId, userId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeletePermissionCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DeletePermissionCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Downloads the specified file.
		/// </summary>
		public void DownloadFile(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.DownloadItem. This method returns nothing; ItemData, LocalFile and
			// SetDownloadStream are the properties and method here that touch ApiClient's data
			// targets.
			try { obj.DownloadItem(itemId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Downloads the specified file.
		/// </summary>
		public System.Threading.Tasks.Task DownloadFileAsync(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// The busy marker covers the whole download, so no other Async method can start until
			// this task reaches its finally block.
			asyncMethodName = "DownloadFileAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.DownloadItem(itemId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (DownloadFileCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DownloadFileCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Gets the information for the specified item.
		/// </summary>
		public void GetItemInfo(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// itemId is passed unchanged to ApiClient.GetItemByIdOrPath.
			try { obj.GetItemByIdOrPath(itemId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Gets the information for the specified item.
		/// </summary>
		public System.Threading.Tasks.Task GetItemInfoAsync(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetItemInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.GetItemByIdOrPath(itemId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetItemInfoCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetItemInfoCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Gets the information for the specified link.
		/// </summary>
		public void GetLinkInfo(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.GetLink; the summary names OnLinkList as the result channel.
			try { obj.GetLink(linkId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Gets the information for the specified link.
		/// </summary>
		public System.Threading.Tasks.Task GetLinkInfoAsync(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetLinkInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.GetLink(linkId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetLinkInfoCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetLinkInfoCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Gets a permission.
		/// </summary>
		public void GetPermissionInfo(string folderId, string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.GetPermission with both ids.
			try { obj.GetPermission(folderId, userId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Gets a permission.
		/// </summary>
		public System.Threading.Tasks.Task GetPermissionInfoAsync(string folderId, string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetPermissionInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.GetPermission(folderId, userId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetPermissionInfoCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetPermissionInfoCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Gets a user.
		/// </summary>
		public void GetUserInfo(string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.FindUser; the summary of OnUserList lists GetUserInfo among its
			// sources.
			try { obj.FindUser(userId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Gets a user.
		/// </summary>
		public System.Threading.Tasks.Task GetUserInfoAsync(string userId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetUserInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.FindUser(userId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetUserInfoCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetUserInfoCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Interrupts the current action.
		/// </summary>
		public void Interrupt() {
			// Interrupt has no Async form and does not read asyncMethodName, so it can be called
			// while an Async task is running.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try { obj.Interrupt(); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Lists the files and folders and returns each by firing the  OnItemList event.
		/// </summary>
		public void ListItems(string folderId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.ListChildren and returns nothing. The summary names OnItemList as
			// the channel, and the Items property wraps ApiClient's item results.
			try { obj.ListChildren(folderId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Lists the files and folders and returns each by firing the  OnItemList event.
		/// </summary>
		public System.Threading.Tasks.Task ListItemsAsync(string folderId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListItemsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.ListChildren(folderId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					// ListItemsCompleted is raised only after ListChildren has returned or thrown.
					if (ListItemsCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListItemsCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Lists the files and folders of a link and returns each by firing the  OnItemList event.
		/// </summary>
		public void ListLinkItems(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.ListLinkItems with the link id.
			try { obj.ListLinkItems(linkId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Lists the files and folders of a link and returns each by firing the  OnItemList event.
		/// </summary>
		public System.Threading.Tasks.Task ListLinkItemsAsync(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListLinkItemsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.ListLinkItems(linkId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListLinkItemsCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListLinkItemsCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Lists the available links for the account.
		/// </summary>
		public void ListLinks() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Takes no arguments; ApiClient.ListLinks works from the configured account.
			try { obj.ListLinks(); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Lists the available links for the account.
		/// </summary>
		public System.Threading.Tasks.Task ListLinksAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListLinksAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.ListLinks();
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListLinksCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListLinksCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Lists the user permissions.
		/// </summary>
		public void ListPermissions(string folderId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.ListPermissions for one folder.
			try { obj.ListPermissions(folderId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Lists the user permissions.
		/// </summary>
		public System.Threading.Tasks.Task ListPermissionsAsync(string folderId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListPermissionsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.ListPermissions(folderId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListPermissionsCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListPermissionsCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Lists all users and fires the  OnUserList event that lists information about the users.
		/// </summary>
		public void ListUsers() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.GetAddressBook.
			try { obj.GetAddressBook(); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Lists all users and fires the  OnUserList event that lists information about the users.
		/// </summary>
		public System.Threading.Tasks.Task ListUsersAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListUsersAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.GetAddressBook();
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListUsersCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListUsersCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Moves the specified file or folder.
		/// </summary>
		public void MoveItem(string itemId, string parentId, string newName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.UpdateItem with the item, the target parent and the new name.
			try { obj.UpdateItem(itemId, parentId, newName); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Moves the specified file or folder.
		/// </summary>
		public System.Threading.Tasks.Task MoveItemAsync(string itemId, string parentId, string newName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "MoveItemAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.UpdateItem(itemId, parentId, newName);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (MoveItemCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						MoveItemCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Resets the component.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Reset has no Async form and does not clear asyncMethodName, so a running Async task
			// keeps its marker until it finishes.
			try { obj.Reset(); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Queries the ShareFile and fires the  OnItemList event that lists the matching items.
		/// </summary>
		public void Search(string query) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.SearchItems; the SearchMarker property holds ApiClient's skip
			// count.
			try { obj.SearchItems(query); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Queries the ShareFile and fires the  OnItemList event that lists the matching items.
		/// </summary>
		public System.Threading.Tasks.Task SearchAsync(string query) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SearchAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.SearchItems(query);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (SearchCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						SearchCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Executes a custom http request to the configured server.
		/// </summary>
		public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Passes method, path and body to ApiClient.RequestRaw unchanged and returns nothing.
			try { obj.RequestRaw(httpMethod, requestPath, requestBody); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Executes a custom http request to the configured server.
		/// </summary>
		public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string requestPath, string requestBody) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SendCustomRequestAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				// The three strings are captured at call time; strings are immutable, so later
				// changes to the caller's variables do not affect the request.
				try {
					obj.RequestRaw(httpMethod, requestPath, requestBody);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (SendCustomRequestCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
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
		///  Sets the stream to which downloaded data is written.
		/// </summary>
		public void SetDownloadStream(Stream downloadStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// StreamAdapter.Wrap adapts the .NET Stream for ApiClient; nothing in this class
			// disposes the stream.
			try { obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream)); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Sets the stream from which data is uploaded.
		/// </summary>
		public void SetUploadStream(Stream uploadStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same wrapping as SetDownloadStream, for the data ApiClient reads during an upload.
			try { obj.SetUploadStream(StreamAdapter.Wrap(uploadStream)); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Updates the specified user.
		/// </summary>
		public void UpdateClient(string userId, string firstName, string lastName, string email, string company) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Maps to ApiClient.UpdateUser with all five values, in the same order.
			try { obj.UpdateUser(userId, firstName, lastName, email, company); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Updates the specified user.
		/// </summary>
		public System.Threading.Tasks.Task UpdateClientAsync(string userId, string firstName, string lastName, string email, string company) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateClientAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.UpdateUser(userId, firstName, lastName, email, company);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (UpdateClientCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UpdateClientCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Updates the specified item.
		/// </summary>
		public void UpdateItemInfo(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only the item id is passed; any other values ApiClient uses come from its own state.
			try { obj.RenameItem(itemId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Updates the specified item.
		/// </summary>
		public System.Threading.Tasks.Task UpdateItemInfoAsync(string itemId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateItemInfoAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.RenameItem(itemId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (UpdateItemInfoCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UpdateItemInfoCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Updates the specified link.
		/// </summary>
		public void UpdateLink(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only the link id is passed to ApiClient.UpdateLink.
			try { obj.UpdateLink(linkId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		/// <summary>
		///  Updates the specified link.
		/// </summary>
		public System.Threading.Tasks.Task UpdateLinkAsync(string linkId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateLinkAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.UpdateLink(linkId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (UpdateLinkCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UpdateLinkCompleted(this, e);
					}
				}
			});
		}

		///<summary>
		/// Updates the specified permission.
		///</summary>
		public void UpdatePermission(int index, bool recursive) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Takes an index rather than folder and user ids; the index goes to ApiClient without
			// a bounds check in this class.
			try { obj.UpdatePermission(index, recursive); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		///<summary>
		/// Updates the specified permission.
		///</summary>
		public System.Threading.Tasks.Task UpdatePermissionAsync(int index, bool recursive) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdatePermissionAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try {
					obj.UpdatePermission(index, recursive);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (UpdatePermissionCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UpdatePermissionCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		///  Uploads the specified file.
		/// </summary>
		public string UploadFile(string fileName, string parentId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Returns ApiClient.UploadFile's string result; fileName and parentId go through
			// without checks.
			try { return obj.UploadFile(fileName, parentId); }
			catch (EngineException e) { throw new ZenleRixSharefileException(e); }
		}

		///<summary>
		/// Uploads the specified file.
		///</summary>
		public System.Threading.Tasks.Task<string> UploadFileAsync(string fileName, string parentId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UploadFileAsync";
			return System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				// Stays null if UploadFile throws, so the task's result alone does not show why an
				// upload failed; UploadFileCompleted carries the code and description.
				string ret = null;
				try {
					ret = obj.UploadFile(fileName, parentId);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (UploadFileCompleted != null) {
						SharefileAsyncCompletedEventArgs e = new SharefileAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UploadFileCompleted(this, e);
					}
				}
				// Reached after UploadFileCompleted has fired and asyncMethodName has been
				// cleared.
				return ret;
			});
		}

		#endregion

	}
}
