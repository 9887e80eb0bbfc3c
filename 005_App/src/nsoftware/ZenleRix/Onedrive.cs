/*
 * Wraps a OneDrive client engine (`CloudEngine`) as a designer-friendly component with properties,
 * events, sync and Task-based methods. Every property and method forwards to the single engine
 * instance in `obj` and rethrows its `EngineException` as `ZenleRixOnedriveException`. The engine
 * calls back through the public Fire methods, which copy the callback arguments into event-args
 * objects and run user handlers. Handler exceptions are caught and routed to the Error event and
 * back to the engine. A license check runs once, either in the key-taking constructor or lazily on
 * the first method call. The async methods share a one-name guard field that lets only one async
 * operation run at a time.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using SharedCore;
using App.Crypto;

namespace nsoftware.ZenleRix
{
	/// <summary>
	/// The Onedrive component provides a convenient class for applications that support the OneDrive REST API. (ZenleRix 2020 Build 8223)
	/// </summary>
	public class Onedrive : System.ComponentModel.Component, ICloudComponent2, IAsyncComponent, IComponentConfig
	{
		static Onedrive()
		{
		}

		/// <summary>
		/// The engine that does all the work. Every property and method here delegates to it and
		/// rewraps its EngineException as ZenleRixOnedriveException.
		/// </summary>
		private CloudEngine obj = null;    // the wrapped object

		/// <summary>
		/// Lock object created in the constructor and handed to the engine along with this
		/// component. `SyncRoot` reads and replaces the engine's sync root, so after a set this
		/// field may no longer match what callers lock on.
		/// </summary>
		private object syncObj;

		private string rtk = null; 		// the license key
		/// <summary>
		/// Becomes true once `DoLicenseCheck` has run, either in the key-taking constructor or on
		/// the first method call. Every public method tests it first, so the check runs at most
		/// once per instance unless two first calls race.
		/// </summary>
		private bool rtk_pass = false;

		/// <summary>
		/// Set only by the constructor that takes a context object; that constructor first builds
		/// the engine through the string constructor with an empty key.
		/// </summary>
		private object uiContext;
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

// event declarations

		// AbortUploadCompleted is fired when AbortUploadAsync completes.
		public delegate void OnAbortUploadCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		/// <summary>
		/// Each Completed event below is raised from the worker thread that ran the matching Async
		/// method, not from the caller's thread. It fires in the finally block, after the guard
		/// name has been cleared. An engine failure shows up only as `_ErrorCode` and
		/// `_Description` in the args, never as a faulted Task.
		/// </summary>
		public event OnAbortUploadCompletedHandler AbortUploadCompleted;
		// AddQueryParamCompleted is fired when AddQueryParamAsync completes.
		public delegate void OnAddQueryParamCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
		// CopyResourceCompleted is fired when CopyResourceAsync completes.
		public delegate void OnCopyResourceCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnCopyResourceCompletedHandler CopyResourceCompleted;
		// CreateFolderCompleted is fired when CreateFolderAsync completes.
		public delegate void OnCreateFolderCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnCreateFolderCompletedHandler CreateFolderCompleted;
		// CreateLinkCompleted is fired when CreateLinkAsync completes.
		public delegate void OnCreateLinkCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnCreateLinkCompletedHandler CreateLinkCompleted;
		// DeleteResourceCompleted is fired when DeleteResourceAsync completes.
		public delegate void OnDeleteResourceCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnDeleteResourceCompletedHandler DeleteResourceCompleted;
		// DownloadFileCompleted is fired when DownloadFileAsync completes.
		public delegate void OnDownloadFileCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnDownloadFileCompletedHandler DownloadFileCompleted;
		// GetCurrentChangeMarkerCompleted is fired when GetCurrentChangeMarkerAsync completes.
		public delegate void OnGetCurrentChangeMarkerCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnGetCurrentChangeMarkerCompletedHandler GetCurrentChangeMarkerCompleted;
		// GetDriveInfoCompleted is fired when GetDriveInfoAsync completes.
		public delegate void OnGetDriveInfoCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnGetDriveInfoCompletedHandler GetDriveInfoCompleted;
		// GetResourceInfoCompleted is fired when GetResourceInfoAsync completes.
		public delegate void OnGetResourceInfoCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnGetResourceInfoCompletedHandler GetResourceInfoCompleted;
		// ListChangesCompleted is fired when ListChangesAsync completes.
		public delegate void OnListChangesCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnListChangesCompletedHandler ListChangesCompleted;
		// ListDrivesCompleted is fired when ListDrivesAsync completes.
		public delegate void OnListDrivesCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnListDrivesCompletedHandler ListDrivesCompleted;
		// ListResourcesCompleted is fired when ListResourcesAsync completes.
		public delegate void OnListResourcesCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnListResourcesCompletedHandler ListResourcesCompleted;
		// MoveResourceCompleted is fired when MoveResourceAsync completes.
		public delegate void OnMoveResourceCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnMoveResourceCompletedHandler MoveResourceCompleted;
		// PollCopyStatusCompleted is fired when PollCopyStatusAsync completes.
		public delegate void OnPollCopyStatusCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnPollCopyStatusCompletedHandler PollCopyStatusCompleted;
		// PollUploadStatusCompleted is fired when PollUploadStatusAsync completes.
		public delegate void OnPollUploadStatusCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnPollUploadStatusCompletedHandler PollUploadStatusCompleted;
		// SearchCompleted is fired when SearchAsync completes.
		public delegate void OnSearchCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnSearchCompletedHandler SearchCompleted;
		// SendCustomRequestCompleted is fired when SendCustomRequestAsync completes.
		public delegate void OnSendCustomRequestCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
		// UpdateResourceCompleted is fired when UpdateResourceAsync completes.
		public delegate void OnUpdateResourceCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnUpdateResourceCompletedHandler UpdateResourceCompleted;
		// UploadFileCompleted is fired when UploadFileAsync completes.
		public delegate void OnUploadFileCompletedHandler(object sender, OnedriveAsyncCompletedEventArgs e);
		public event OnUploadFileCompletedHandler UploadFileCompleted;

		// DriveList is fired once for each drive returned when listing drives.
		public delegate void OnDriveListHandler(object sender, OnedriveDriveListEventArgs e);
		/// <summary>
		/// Raised from `FireDriveList`, which the engine calls once per drive; the values arrive as
		/// separate parameters and are copied into a fresh args object per call.
		/// </summary>
		[Description("Fires once for each drive returned when listing drives.")]
		public event OnDriveListHandler OnDriveList;
		/// <summary>
		/// Callback entry point for the engine, hidden from IntelliSense by the attribute. All the
		/// Fire methods follow the same shape: skip everything when nobody subscribed, build args,
		/// stamp the engine charset, call the handlers, and convert a handler exception into an
		/// `EngineException` for reporting.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDriveList(string id, string name, string description, int driveType, string ownerId, string ownerName)
		{
			// With no subscribers no args object is built and `obj.GetCharset()` is not called, so
			// an unsubscribed event costs only this test.
			if(OnDriveList != null)
			{
				OnedriveDriveListEventArgs e = new OnedriveDriveListEventArgs();
				// The charset lets the args class turn byte-valued fields into strings with the
				// same encoding the engine uses for `ResourceData`.
				e.Charset = obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._Description = description;
				e._DriveType = driveType;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try
				{
					OnDriveList(this, e);
				}
				catch (System.Exception te)
				{
					// Wraps the handler's exception with code -1 and a message naming the event,
					// so the Error event and the engine can tell a user-handler failure apart from
					// a protocol error. The original exception is kept as the inner exception.
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the DriveList event handler: " + te.Message);
					// First tell the application through its Error handler, then pass the same
					// wrapped exception to the engine with `RaiseEventError`. What the engine does
					// with it (abort or continue) is decided on its side.
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// EndTransfer is fired when a document finishes transferring.
		public delegate void OnEndTransferHandler(object sender, OnedriveEndTransferEventArgs e);
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction)
		{
			if(OnEndTransfer != null)
			{
				OnedriveEndTransferEventArgs e = new OnedriveEndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try
				{
					OnEndTransfer(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the EndTransfer event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// Error is fired when an error occurs.
		public delegate void OnErrorHandler(object sender, OnedriveErrorEventArgs e);
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			// Raised by the engine to report an error. It is also reused by `ReportEventError`
			// when another event's handler throws.
			if(OnError != null)
			{
				OnedriveErrorEventArgs e = new OnedriveErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try
				{
					OnError(this, e);
				}
				catch (System.Exception te)
				{
					// Unlike the other Fire methods, there is no `ReportEventError` call here.
					// Calling it would re-enter the same Error handler that just threw, so the
					// failure goes only to the engine.
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the Error event handler: " + te.Message);
					obj.RaiseEventError(cex);
				}
			}
		}

		// FragmentComplete is fired after each fragment of a resumable upload is completed.
		public delegate void OnFragmentCompleteHandler(object sender, OnedriveFragmentCompleteEventArgs e);
		[Description("Fires after each fragment of a resumable upload is completed.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			if(OnFragmentComplete != null)
			{
				OnedriveFragmentCompleteEventArgs e = new OnedriveFragmentCompleteEventArgs();
				e.Charset = obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				e._Interrupt = interrupt[0];
				try
				{
					OnFragmentComplete(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the FragmentComplete event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
				// The write-back sits outside the try, so it happens even when the handler threw.
				// Any change the handler made before throwing still reaches the engine.
				interrupt[0] = e._Interrupt;
			}
		}

		// Header is fired every time a header line comes in.
		public delegate void OnHeaderHandler(object sender, OnedriveHeaderEventArgs e);
		/// <summary>
		/// Raised once per header line; pairs with `ParsedHeaders`, which exposes the full header
		/// collection after the request.
		/// </summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string _field, string value)
		{
			if(OnHeader != null)
			{
				OnedriveHeaderEventArgs e = new OnedriveHeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = _field;
				e._Value = value;
				try
				{
					OnHeader(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the Header event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// Log is fired once for each log message.
		public delegate void OnLogHandler(object sender, OnedriveLogEventArgs e);
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType)
		{
			if(OnLog != null)
			{
				OnedriveLogEventArgs e = new OnedriveLogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try
				{
					OnLog(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the Log event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// Progress is fired during an upload or download to indicate transfer progress.
		public delegate void OnProgressHandler(object sender, OnedriveProgressEventArgs e);
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
		{
			if(OnProgress != null)
			{
				OnedriveProgressEventArgs e = new OnedriveProgressEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try
				{
					OnProgress(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the Progress event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// ResourceList is fired once for each resource returned when listing resources or changes.
		public delegate void OnResourceListHandler(object sender, OnedriveResourceListEventArgs e);
		[Description("Fires once for each resource returned when listing resources or changes.")]
		public event OnResourceListHandler OnResourceList;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResourceList(string id, string name, string path, string description, int resourceType, string createdTime, string modifiedTime, long size, string ETag, bool deleted)
		{
			if(OnResourceList != null)
			{
				OnedriveResourceListEventArgs e = new OnedriveResourceListEventArgs();
				e.Charset = obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._Path = path;
				e._Description = description;
				e._ResourceType = resourceType;
				e._CreatedTime = createdTime;
				e._ModifiedTime = modifiedTime;
				e._Size = size;
				e._ETag = ETag;
				e._Deleted = deleted;
				try
				{
					OnResourceList(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the ResourceList event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// SSLServerAuthentication is fired after the server presents its certificate to the client.
		public delegate void OnSSLServerAuthenticationHandler(object sender, OnedriveSSLServerAuthenticationEventArgs e);
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if(OnSSLServerAuthentication != null)
			{
				OnedriveSSLServerAuthenticationEventArgs e = new OnedriveSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				// The certificate arrives as raw encoded bytes and is stored in the byte-array
				// field; subject, issuer and status are plain strings.
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try
				{
					OnSSLServerAuthentication(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
				// Written back unconditionally after the handler, including after a handler
				// exception, so the engine always reads the final value of `Accept`.
				accept[0] = e._Accept;
			}
		}

		// SSLStatus is fired to show the secure connection progress messages.
		public delegate void OnSSLStatusHandler(object sender, OnedriveSSLStatusEventArgs e);
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if(OnSSLStatus != null)
			{
				OnedriveSSLStatusEventArgs e = new OnedriveSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try
				{
					OnSSLStatus(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the SSLStatus event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// StartTransfer is fired when a document starts transferring (after the headers).
		public delegate void OnStartTransferHandler(object sender, OnedriveStartTransferEventArgs e);
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction)
		{
			if(OnStartTransfer != null)
			{
				OnedriveStartTransferEventArgs e = new OnedriveStartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try
				{
					OnStartTransfer(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the StartTransfer event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}

		// Transfer is fired while a document transfers (delivers document).
		public delegate void OnTransferHandler(object sender, OnedriveTransferEventArgs e);
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		/// <summary>
		/// `text` is the raw chunk of bytes for this piece of the transfer. It is stored as bytes
		/// and decoded later with the charset stamped on the args.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if(OnTransfer != null)
			{
				OnedriveTransferEventArgs e = new OnedriveTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				// The array is stored by reference in the `B` field, with no copy made here.
				e._TextB = text;
				try
				{
					OnTransfer(this, e);
				}
				catch (System.Exception te)
				{
					EngineException cex = new EngineException(te, -1, "An unhandled error occurred in the Transfer event handler: " + te.Message);
					ReportEventError(cex);
					obj.RaiseEventError(cex);
				}
			}
		}


		/// <summary>
		/// Surfaces a handler failure through the Error event using the wrapped exception's code
		/// (-1 from the Fire methods) and description. Unlike the Fire methods it sets no charset
		/// on the args and does no catching of its own.
		/// </summary>
		private void ReportEventError(EngineException ce)
		{
			if(OnError != null)
			{
				OnedriveErrorEventArgs e = new OnedriveErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}


		/// <summary>
		/// Guard for the async methods. Empty means no async operation is running; otherwise it
		/// holds the running method's name, which goes into the `InvalidOperationException`
		/// message. It is set on the caller's thread and cleared on the worker thread.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Parameterless constructor for designers. The empty key skips the license check here, so
		/// it runs on the first method call instead.
		/// </summary>
		public Onedrive() : this("")
		{
		}

		/// <summary>
		/// Keeps a caller-supplied context object. It delegates to the string constructor with an
		/// empty key first, so the engine exists before `uiContext` is assigned.
		/// </summary>
		public Onedrive(object context) : this("")
		{
			uiContext = context;
		}

		/// <summary>
		/// The constructor that does the work. It creates the engine, applies defaults and, if a
		/// key is given, stores it and runs the license check right away.
		/// </summary>
		public Onedrive(string rtk) : base()
		{
			try
			{
				// create the wrapped object and set defaults.
				syncObj = new object();
				// The engine receives this component so it can call the Fire methods back. It also
				// receives the lock object, which `SyncRoot` exposes.
				obj = new CloudEngine(this, syncObj);
				// Starting values pushed into the engine: empty authorization, encryption
				// algorithm value 0, no local file, no overwrite, and a timeout of 60. Overwrite,
				// Timeout and the empty strings match the `DefaultValue` attributes on the
				// properties below, which designers compare against when deciding what to
				// serialize.
				obj.SetAuthorization("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetLocalFilePath("");
				obj.SetOverwrite(false);
				obj.SetTimeout(60);

			}
			catch (EngineException)
			{
			}

			// Only a non-null, non-empty key triggers the check here. With `null` or `""` the key
			// stays unset and `rtk_pass` stays false until the first method call.
			if (rtk != null && rtk.Length > 0)  // the user has specified a runtime key
			{
				this.rtk = rtk;
				// perform the licensing check
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine. It assumes the constructor succeeded in creating `obj`.
		/// </summary>
		private void MyDispose()
		{
			obj.Dispose();
		}

		/// <summary>
		/// The base dispose always runs through the finally, even when the engine's Dispose throws,
		/// so component-container bookkeeping is not skipped.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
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
		/// Calls `LicenseManager.CheckLicense` with a product number, this type and the stored key.
		/// A `LicenseException` is reported to `ShowTrialDialog` with a fixed title, and `rtk_pass`
		/// is set in that path as well.
		/// </summary>
		private void DoLicenseCheck()
		{
			try
			{
				App.Crypto.LicenseManager.CheckLicense((Int32) 57, (Type) typeof (Onedrive), (String) rtk);
			}
			catch (App.Crypto.LicenseException e)
			{
				String title = "ZenleRix 2020 (Onedrive)";
				String error = e.Message;
				ShowTrialDialog(error, title);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(String error, String title)
		{
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			// Returns the cached key when one is set. Otherwise it asks `LicenseManager` for a
			// runtime key, caches the answer in `rtk`, and returns `""` when nothing came back or
			// the call threw. Later gets return the cached value without asking again.
			get
			{
				if (rtk != null && rtk.Length > 0)		// the key has already been set.
				{
					return rtk;
				}

				try
				{
					Int32 lret = 0;
					// `lret` is passed by reference for the manager to fill in; its value is not
					// used afterwards.
					rtk = App.Crypto.LicenseManager.GetRuntimeLicense((Int32) 57, (Type) typeof (Onedrive), ref lret);
				}
				catch (System.Exception)
				{
				}

				if (rtk != null)
				{
					return rtk;
				}
				else
				{
					return "";
				}
			}
			// Null and empty values leave the current key alone. Example: setting `"-"` first
			// stores `"-"` because it is non-empty, then the second test clears `rtk` to null. The
			// next get therefore queries `LicenseManager` again instead of returning a key.
			set
			{
				if (value != null && value.Length > 0)		// someone is setting our key at runtime.
				{	
					rtk = value;
				}
				if (value == "-")		// setting "-" suppresses the license key
				{
					rtk = null;
				}
			}
		}
		[Description("Information about the component. Click to visit the product web page."),
		DefaultValue("ZenleRix 2020 - www.cloudlib-vendor.example")]
		public string About
		{
			// Always returns the fixed build string. The setter below discards any value so
			// designers can round-trip the property without effect.
			get
			{
				return "ZenleRix 2020 [Build 8223]";
			}
			set { }
		}

		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot
		{
			// Not wrapped in try/catch like the other properties, so anything the engine throws
			// here reaches the caller unchanged.
			get
			{
				return obj.GetSyncRoot();
			}
			set
			{
				obj.SetSyncRoot(value);
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("OAuth 2.0 Authorization Token.")]
		public string Authorization
		{
			// Every read/write property below follows this shape: forward to the matching engine
			// getter or setter, and convert `EngineException` into `ZenleRixOnedriveException` so
			// callers catch one exception type.
			get
			{
				try
				{
					return obj.GetAuthorization();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetAuthorization(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("A marker indicating what page of changes to return next.")]
		public string ChangeMarker
		{
			// Marker properties (`ChangeMarker`, `DriveMarker`, `ResourceMarker`, `SearchMarker`,
			// `NextChangeMarker`) are plain strings that are stored in and read from the engine.
			// This class does not interpret or reset them.
			get
			{
				try
				{
					return obj.GetChangeMarker();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetChangeMarker(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("The Id of a newly-copied resource.")]
		public string CopiedResourceId
		{
			// Read-only: there is no setter, so the value comes only from the engine after a copy
			// operation.
			get
			{
				try
				{
					return obj.GetCopiedResourceId();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Progress percentage of a copy operation.")]
		public string CopyPercentDone
		{
			// Exposed as a string, not a number, exactly as the engine returns it, so callers must
			// parse it themselves if they need arithmetic.
			get
			{
				try
				{
					return obj.GetCopyPercentDone();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Status of a copy operation.")]
		public string CopyStatus
		{
			get
			{
				try
				{
					return obj.GetCopyStatus();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Selects a drive.")]
		public string Drive
		{
			get
			{
				try
				{
					return obj.GetDrive();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetDrive(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("A marker indicating what page of drives to return next.")]
		public string DriveMarker
		{
			get
			{
				try
				{
					return obj.GetDriveMarker();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetDriveMarker(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}


		[Category("OneDrive"),
		Description("A collection of drives.")]
		public OneDriveDriveList Drives
		{
			get
			{
				try
				{
					// Each read builds a new `OneDriveDriveList` around the engine's collection,
					// so two reads return different wrapper objects. The second argument, `true`,
					// is also passed by `ParsedHeaders`, while `QueryParams` and `Resources` pass
					// `false`.
					return new OneDriveDriveList(obj.GetDrives(),true);
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(OnedriveEncryptionAlgorithms.eaAES),
		Category("OneDrive"),
		Description("The encryption algorithm.")]
		public OnedriveEncryptionAlgorithms EncryptionAlgorithm
		{
			get
			{
				try
				{
					// Plain int cast to the enum. An engine value with no named member still comes
					// back as an enum value without error.
					return (OnedriveEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetEncryptionAlgorithm((Int32) value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("The encryption password.")]
		public string EncryptionPassword
		{
			get
			{
				try
				{
					// The password is stored under the engine's `EncryptionData` accessor; the
					// property name and engine name differ but refer to the same value.
					return obj.GetEncryptionData();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetEncryptionData(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[Category("OneDrive"),
		Description("A set of properties related to firewall access.")]
		public Firewall Firewall
		{
			get
			{
				try
				{
					FirewallSettings retVal = obj.GetFirewall();
					// Null from the engine stays null; otherwise the engine object is wrapped in a
					// new public `Firewall` on each read.
					return retVal != null ? new Firewall(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
			set
			{
				try
				{
					// Setting null clears the engine's settings. A non-null value is unwrapped
					// back to the engine type, so only the underlying data is handed over, not the
					// wrapper.
					obj.SetFirewall(value != null ? value.Unwrap() : null);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeFirewall() { return (Firewall != null); }

		[DefaultValue(true),
		Category("OneDrive"),
		Description("The current status of the component.")]
		public bool Idle
		{
			get
			{
				try
				{
					// Read-only view of the engine's busy flag; the `DefaultValue(true)` attribute
					// reflects the state of a fresh component.
					return obj.GetIdle();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("The location of the local file.")]
		public string LocalFile
		{
			get
			{
				try
				{
					return obj.GetLocalFilePath();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetLocalFilePath(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost
		{
			get
			{
				try
				{
					return obj.GetLocalHost();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetLocalHost(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("A marker indicating what page of changes to return in the future.")]
		public string NextChangeMarker
		{
			get
			{
				try
				{
					return obj.GetNextChangeMarker();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetNextChangeMarker(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Other headers as determined by the user (optional).")]
		public string OtherHeaders
		{
			get
			{
				try
				{
					return obj.GetOtherHeaders();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetOtherHeaders(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(false),
		Category("OneDrive"),
		Description("Whether to overwrite the local or remote file.")]

		public bool Overwrite
		{
			get
			{
				try
				{
					return obj.GetOverwrite();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetOverwrite(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[Category("OneDrive"),
		Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders
		{
			get
			{
				try
				{
					// Rebuilt on every read from the engine's header store, which reflects the
					// last request that the engine completed.
					return new HeaderList(obj.GetParsedHeaders(),true);
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[Category("OneDrive"),
		Description("A set of properties related to proxy access.")]
		public Proxy Proxy
		{
			get
			{
				try
				{
					ProxyCredential retVal = obj.GetProxy();
					return retVal != null ? new Proxy(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
			set
			{
				try
				{
					obj.SetProxy(value != null ? value.Unwrap() : null);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeProxy() { return (Proxy != null); }

		[Category("OneDrive"),
		Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams
		{
			get
			{
				try
				{
					// Returns a new `QueryParamList` over the engine's collection on each read.
					// Adding entries through `AddQueryParam` changes what later reads see.
					return new QueryParamList(obj.GetQueryParams(),false);
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Selects a remote resource by Id.")]
		public string RemoteId
		{
			get
			{
				try
				{
					return obj.GetRemoteId();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetRemoteId(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("Selects a remote resource by path.")]
		public string RemotePath
		{
			get
			{
				try
				{
					return obj.GetRemotePath();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetRemotePath(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[Category("OneDrive"),
		Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ResourceDataB
		{
			get
			{
				try
				{
					return obj.GetResourceData();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					// The caller's array is cloned before it reaches the engine, so changing the
					// array after the assignment does not change the data to be uploaded. Null is
					// passed through as null.
					obj.SetResourceData((value != null) ? (byte[]) value.Clone() : null);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[DefaultValue(""),
		Category("OneDrive"),
		Description("The data that was downloaded, or that should be uploaded.")]
		public string ResourceData
		{
			get
			{
				try
				{
					// String view of the same data as `ResourceDataB`, decoded with the engine's
					// current charset. Changing the charset through `Config` changes how existing
					// bytes read back.
					return TextEncoding.GetString(obj.GetResourceData(), obj.GetCharset());
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					// Encodes the string with the engine charset before storing it; reading
					// `ResourceDataB` afterwards returns those encoded bytes.
					obj.SetResourceData(TextEncoding.GetBytes(value, obj.GetCharset()));

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		public void SetResourceData(byte[] value, Int32 offset, Int32 length)
		{
			try
			{
				// Copies `length` bytes starting at `offset` into a new array, letting callers
				// hand over part of a larger buffer without building the slice themselves. Range
				// checking is left to `ByteArrayHelper`.
				obj.SetResourceData(ByteArrayHelper.CopyRange(value, offset, length));

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("A marker indicating what page of resources to return next.")]
		public string ResourceMarker
		{
			get
			{
				try
				{
					return obj.GetResourceMarker();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetResourceMarker(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}


		[Category("OneDrive"),
		Description("A collection of resources.")]
		public OneDriveResourceList Resources
		{
			get
			{
				try
				{
					// Like `Drives`, each read wraps the engine collection in a new list object.
					// Resources filled by `ListResources`, `ListChanges` or `Search` are read from
					// here after the call.
					return new OneDriveResourceList(obj.GetResources(),false);
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("The resumable upload URL.")]
		public string ResumeURL
		{
			get
			{
				try
				{
					return obj.GetResumeURL();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetResumeURL(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(""),
		Category("OneDrive"),
		Description("A marker indicating what page of search results to return next.")]
		public string SearchMarker
		{
			get
			{
				try
				{
					return obj.GetSearchMarker();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetSearchMarker(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[Category("OneDrive"),
		Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert
		{
			get
			{
				try
				{
					CertificateData retVal = obj.GetSSLAcceptServerCert();
					// The three certificate properties share one pattern: null maps to null,
					// anything else is wrapped in a new `Certificate` on read and unwrapped to
					// engine data on write.
					return retVal != null ? new Certificate(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
			set
			{
				try
				{
					obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLAcceptServerCert() {	return (SSLAcceptServerCert != null);	}

		[Category("OneDrive"),
		Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert
		{
			get
			{
				try
				{
					CertificateData retVal = obj.GetSSLCert();
					return retVal != null ? new Certificate(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
			set
			{
				try
				{
					obj.SetSSLCert(value != null ? value.Unwrap() : null);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLCert() {	return (SSLCert != null);	}

		[Category("OneDrive"),
		Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert
		{
			get
			{
				try
				{
					CertificateData retVal = obj.GetSSLServerCert();
					return retVal != null ? new Certificate(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeSSLServerCert() {	return false;	}

		[DefaultValue(0L),
		Category("OneDrive"),
		Description("The byte offset from which to start the upload or download.")]
		public long StartByte
		{
			get
			{
				try
				{
					// A `long` offset, so resumes past 2 GB are representable. The engine decides
					// how it applies the offset to uploads versus downloads.
					return obj.GetStartByte();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}

			set
			{
				try
				{
					obj.SetStartByte(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}
		[DefaultValue(60),
		Category("OneDrive"),
		Description("A timeout for the component.")]
		public int Timeout
		{
			get
			{
				try
				{
					return obj.GetTimeout();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetTimeout(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		[DefaultValue(false),
		Category("OneDrive"),
		Description("Whether to use resumable uploads.")]

		public bool UseResumableUpload
		{
			get
			{
				try
				{
					return obj.GetUseResumableUpload();
				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}


			set
			{
				try
				{
					obj.SetUseResumableUpload(value);

				}
				catch (EngineException e)
				{
					throw new ZenleRixOnedriveException(e);
				}
			}
		}

		/// <summary>Cancels an interrupted resumable upload.</summary>
		public void AbortUpload()
		{
			// Lazy license gate shared by every method: the first call on an instance created
			// without a key runs the check and sets the flag, and later calls skip it.
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.AbortUpload();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Cancels an interrupted resumable upload.</summary>
		public System.Threading.Tasks.Task AbortUploadAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Single-flight guard: if another async call is still running, this one fails at once,
			// on the caller's thread and before any task is created. Example: starting
			// `SearchAsync` while `ListDrivesAsync` runs throws "The previous call to
			// 'ListDrivesAsync' has not yet completed."
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// Set before `Task.Run` so the guard is already closed by the time this method
			// returns. The check and set are two separate steps on a plain field.
			asyncMethodName = "AbortUploadAsync";
			// The engine call runs on a thread-pool thread. Only `EngineException` is caught; any
			// other exception type faults the returned task instead of being reported through the
			// event.
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.AbortUpload();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					// Cleared before the Completed handler runs, so a handler can start the next
					// async operation from inside the event without being rejected by the guard.
					asyncMethodName = "";
					if (AbortUploadCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						// On success the args keep their default error fields; on failure they
						// carry the engine's code and description. The task itself completes
						// normally in both cases, so awaiting it alone does not reveal an engine
						// error.
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						AbortUploadCompleted(this, e);
					}
				}
			});
			// The returned task completes after the Completed event handlers have returned,
			// because they run inside the same lambda.
			return task;
		}

		/// <summary>Adds or updates a query parameter for the request.</summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		public void AddQueryParam(string name, string value)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.AddQueryParam(name, value);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Adds or updates a query parameter for the request.</summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "AddQueryParamAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.AddQueryParam(name, value);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (AddQueryParamCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						AddQueryParamCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>
		/// Sets or retrieves a configuration setting.
		///</summary>
		public string Config(string configurationString)
		{
			// Four keys are answered locally, before the license gate, so they work even before
			// any license check: node id, build string, major version and license info. Every
			// other key goes to the engine after the gate.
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
				// Passes the current `rtk`, which may still be null when no key was supplied or
				// read, together with an empty string as the last argument.
				return App.Crypto.LicenseManager.GetLicenseInfo(57, (Type) typeof (Onedrive), rtk, "");
			} 
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Unknown keys go to the engine's own `Config`, which both reads and sets values
				// depending on the string format it expects.
				return obj.Config(configurationString);
			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Copies a remote resource.</summary>
		/// <param name="parentId">The object ID of the new container for the resource.</param>
		/// <param name="newName">The name of the resource in its new location (optional).</param>
		public void CopyResource(string parentId, string newName)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Starts the copy in the engine. Progress and the new id are read afterwards
				// through `PollCopyStatus`, `CopyStatus`, `CopyPercentDone` and
				// `CopiedResourceId`.
				obj.CopyResource(parentId, newName);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Copies a remote resource.</summary>
		/// <param name="parentId">The object ID of the new container for the resource.</param>
		/// <param name="newName">The name of the resource in its new location (optional).</param>
		public System.Threading.Tasks.Task CopyResourceAsync(string parentId, string newName)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyResourceAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.CopyResource(parentId, newName);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (CopyResourceCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CopyResourceCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Creates a folder.</summary>
		/// <param name="folderName">The name of the new folder.</param>
		public string CreateFolder(string folderName)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Returns whatever string the engine gives for the new folder. Engine failures
				// become `ZenleRixOnedriveException` instead of a return value.
				return obj.CreateFolder(folderName);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Creates a folder.</summary>
		/// <param name="folderName">The name of the new folder.</param>
		public System.Threading.Tasks.Task<string> CreateFolderAsync(string folderName)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateFolderAsync";
			System.Threading.Tasks.Task<string> task = System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				// Stays null when the engine throws, so the `Task<string>` resolves to null on
				// failure rather than faulting; callers must check the Completed event or test for
				// null.
				string _return_value = null;
				try
				{
					_return_value = obj.CreateFolder(folderName);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (CreateFolderCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateFolderCompleted(this, e);
					}
				}
				// Returned after the finally block, meaning the task's result becomes available
				// only after `CreateFolderCompleted` handlers have finished.
				return _return_value;
			});
			return task;
		}

		/// <summary>Creates a sharing link for the resource specified by RemotePath or RemoteId.</summary>
		/// <param name="readOnly">Whether the sharing link is read-only.</param>
		public string CreateLink(bool readOnly)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The engine takes only the read-only flag; the resource it links comes from
				// `RemotePath` or `RemoteId`, which must be set before this call.
				return obj.CreateLink(readOnly);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Creates a sharing link for the resource specified by RemotePath or RemoteId.</summary>
		/// <param name="readOnly">Whether the sharing link is read-only.</param>
		public System.Threading.Tasks.Task<string> CreateLinkAsync(bool readOnly)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateLinkAsync";
			System.Threading.Tasks.Task<string> task = System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string _return_value = null;
				try
				{
					// Same result contract as `CreateFolderAsync`: the link string on success,
					// null when the engine throws.
					_return_value = obj.CreateLink(readOnly);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (CreateLinkCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CreateLinkCompleted(this, e);
					}
				}
				return _return_value;
			});
			return task;
		}

		/// <summary>Deletes a resource.</summary>
		public void DeleteResource()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The target comes from the remote path or id properties; the method takes no
				// arguments.
				obj.DeleteResource();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Deletes a resource.</summary>
		public System.Threading.Tasks.Task DeleteResourceAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteResourceAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.DeleteResource();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (DeleteResourceCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DeleteResourceCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Downloads the remote file specified by RemotePath or RemoteId after authenticating if needed.</summary>
		public void DownloadFile()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The destination is chosen by the engine from `LocalFile`, the stream given to
				// `SetDownloadStream`, or `ResourceData`. Progress is reported through
				// `FireTransfer` and `FireProgress` while this call blocks.
				obj.DownloadFile();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Downloads the remote file specified by RemotePath or RemoteId after authenticating if needed.</summary>
		public System.Threading.Tasks.Task DownloadFileAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DownloadFileAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.DownloadFile();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (DownloadFileCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DownloadFileCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Gets the current change marker.</summary>
		public void GetCurrentChangeMarker()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The result is not returned here; the engine stores the marker, and it is read
				// afterwards through the marker properties.
				obj.GetCurrentChangeMarker();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Gets the current change marker.</summary>
		public System.Threading.Tasks.Task GetCurrentChangeMarkerAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetCurrentChangeMarkerAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.GetCurrentChangeMarker();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (GetCurrentChangeMarkerCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetCurrentChangeMarkerCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Gets information about the drive specified by Drive.</summary>
		public void GetDriveInfo()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Results arrive through the engine's state and events, not through a return
				// value, so read `Drives` or handle `DriveList` afterwards.
				obj.GetDriveInfo();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Gets information about the drive specified by Drive.</summary>
		public System.Threading.Tasks.Task GetDriveInfoAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetDriveInfoAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.GetDriveInfo();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (GetDriveInfoCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetDriveInfoCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Gets information about the resource specified by RemotePath or RemoteId.</summary>
		public void GetResourceInfo()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Like `GetDriveInfo`, this returns nothing; the engine reports the resource
				// through its collections and events.
				obj.GetResourceInfo();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Gets information about the resource specified by RemotePath or RemoteId.</summary>
		public System.Threading.Tasks.Task GetResourceInfoAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetResourceInfoAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.GetResourceInfo();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (GetResourceInfoCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GetResourceInfoCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Interrupts the current method.</summary>
		public void Interrupt()
		{
			// Has no async twin and does not touch `asyncMethodName`. It is meant to be called
			// from another thread, or from an event handler, while a blocking or async call is
			// running.
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.Interrupt();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Lists changes to the drive specified by Drive starting with the change specified by ChangeMarker.</summary>
		public void ListChanges()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Reads `ChangeMarker` and `Drive` from the engine's current state. Each change is
				// reported through `FireResourceList` with its deleted flag.
				obj.ListChanges();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Lists changes to the drive specified by Drive starting with the change specified by ChangeMarker.</summary>
		public System.Threading.Tasks.Task ListChangesAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListChangesAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.ListChanges();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (ListChangesCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListChangesCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Lists available drives starting from DriveMarker.</summary>
		public void ListDrives()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Each drive found is sent through `FireDriveList`; paging continues from whatever
				// `DriveMarker` currently holds.
				obj.ListDrives();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Lists available drives starting from DriveMarker.</summary>
		public System.Threading.Tasks.Task ListDrivesAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListDrivesAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.ListDrives();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (ListDrivesCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListDrivesCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Lists child resources of the remote folder specified by RemotePath or RemoteId starting from ResourceMarker.</summary>
		public void ListResources()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Folder children arrive one by one through `OnResourceList` and are also kept in
				// `Resources`; paging continues from `ResourceMarker`.
				obj.ListResources();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Lists child resources of the remote folder specified by RemotePath or RemoteId starting from ResourceMarker.</summary>
		public System.Threading.Tasks.Task ListResourcesAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListResourcesAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.ListResources();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (ListResourcesCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ListResourcesCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Moves a remote resource.</summary>
		/// <param name="parentId">The object ID of the new container for the resource.</param>
		public void MoveResource(string parentId)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Only the new parent id is passed; the resource to move is the one selected by
				// the remote path or id properties.
				obj.MoveResource(parentId);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Moves a remote resource.</summary>
		/// <param name="parentId">The object ID of the new container for the resource.</param>
		public System.Threading.Tasks.Task MoveResourceAsync(string parentId)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "MoveResourceAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.MoveResource(parentId);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (MoveResourceCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						MoveResourceCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Polls the status of a copy started by CopyResource() to determine progress and status.</summary>
		public void PollCopyStatus()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Refreshes the copy-status properties in the engine, so read `CopyStatus` and
				// `CopyPercentDone` after each call; repeat until the status shows the copy is
				// done.
				obj.PollCopyStatus();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Polls the status of a copy started by CopyResource() to determine progress and status.</summary>
		public System.Threading.Tasks.Task PollCopyStatusAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PollCopyStatusAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.PollCopyStatus();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (PollCopyStatusCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						PollCopyStatusCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Polls for the status of a resumable upload.</summary>
		public void PollUploadStatus()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Used with resumable uploads: the engine checks the upload at `ResumeURL` so a
				// later `UploadFile` call can continue from where the server stopped.
				obj.PollUploadStatus();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Polls for the status of a resumable upload.</summary>
		public System.Threading.Tasks.Task PollUploadStatusAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PollUploadStatusAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.PollUploadStatus();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (PollUploadStatusCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						PollUploadStatusCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Resets the component.</summary>
		public void Reset()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Resets the engine's state. There is no async variant, and calling it does not
				// clear `asyncMethodName` if an async call is still running.
				obj.Reset();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Searches the remote drive starting at RemotePath for resources and folders matching query.</summary>
		/// <param name="query">The search query.</param>
		public void Search(string query)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The query string is passed as given; matches come back through `OnResourceList`,
				// and `SearchMarker` drives paging.
				obj.Search(query);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Searches the remote drive starting at RemotePath for resources and folders matching query.</summary>
		/// <param name="query">The search query.</param>
		public System.Threading.Tasks.Task SearchAsync(string query)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SearchAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.Search(query);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (SearchCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						SearchCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Sends a custom request line with the specified method.</summary>
		/// <param name="httpMethod">The method of the request line.</param>
		/// <param name="requestPath">The path of the request line.</param>
		/// <param name="requestBody">The request body to send to the server.</param>
		public void SendCustomRequest(string httpMethod, string requestPath, string requestBody)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// All three strings go straight to the engine. The request body is text, so binary
				// payloads must be encoded by the caller first.
				obj.SendCustomRequest(httpMethod, requestPath, requestBody);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Sends a custom request line with the specified method.</summary>
		/// <param name="httpMethod">The method of the request line.</param>
		/// <param name="requestPath">The path of the request line.</param>
		/// <param name="requestBody">The request body to send to the server.</param>
		public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string requestPath, string requestBody)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SendCustomRequestAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.SendCustomRequest(httpMethod, requestPath, requestBody);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (SendCustomRequestCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						SendCustomRequestCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Sets a Stream for saving the downloaded file/attachment.  This stream will be ignored if LocalFile is set before downloading.</summary>
		public void SetDownloadStream(Stream downloadStream)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The .NET stream is wrapped in the engine's stream type before it is handed over.
				// As the summary says, a `LocalFile` value set beforehand takes priority over it.
				obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Supplies a Stream for the file to upload.  This stream will be ignored if LocalFile is set before uploading.</summary>
		public void SetUploadStream(Stream uploadStream)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Mirror of `SetDownloadStream` for the upload side; both have no async variant
				// and only pass on the wrapper.
				obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Updates the resource specified by RemotePath or RemoteId.</summary>
		public void UpdateResource()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Sends the changes held in the engine for the resource chosen by `RemotePath` or
				// `RemoteId`; nothing is returned to the caller.
				obj.UpdateResource();

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Updates the resource specified by RemotePath or RemoteId.</summary>
		public System.Threading.Tasks.Task UpdateResourceAsync()
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateResourceAsync";
			System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(() =>
			{
				EngineException ex = null;
				try
				{
					obj.UpdateResource();
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (UpdateResourceCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UpdateResourceCompleted(this, e);
					}
				}
			});
			return task;
		}

		/// <summary>Uploads a file to the location specified by RemotePath or RemoteId.</summary>
		/// <param name="fileName">The name of the file to upload.</param>
		public string UploadFile(string fileName)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Returns the engine's string result for the upload. `fileName` is passed with the
				// call rather than taken from a property, while `LocalFile`, `SetUploadStream` or
				// `ResourceData` supply the bytes.
				return obj.UploadFile(fileName);

			}
			catch (EngineException e)
			{
				throw new ZenleRixOnedriveException(e);
			}
		}

		/// <summary>Uploads a file to the location specified by RemotePath or RemoteId.</summary>
		/// <param name="fileName">The name of the file to upload.</param>
		public System.Threading.Tasks.Task<string> UploadFileAsync(string fileName)
		{
			if(!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UploadFileAsync";
			System.Threading.Tasks.Task<string> task = System.Threading.Tasks.Task.Run<string>(() =>
			{
				EngineException ex = null;
				string _return_value = null;
				try
				{
					// The last async method follows the same contract as the others: its result
					// stays null on an engine failure, and the error reaches the caller only
					// through `UploadFileCompleted`.
					_return_value = obj.UploadFile(fileName);
				}
				catch (EngineException e)
				{
					ex = e;
				}
				finally
				{
					asyncMethodName = "";
					if (UploadFileCompleted != null)
					{
						OnedriveAsyncCompletedEventArgs e = new OnedriveAsyncCompletedEventArgs();
						if (ex != null)
						{
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						UploadFileCompleted(this, e);
					}
				}
				// Delivered after `UploadFileCompleted` handlers return; with `UseResumableUpload`
				// on, `FireFragmentComplete` runs for each fragment before this point.
				return _return_value;
			});
			return task;
		}

	}

}
