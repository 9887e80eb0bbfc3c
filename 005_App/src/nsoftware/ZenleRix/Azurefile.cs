using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
	#pragma warning disable

	/// <summary>
	/// The ZenleRix Azurefile component provides an API for upload/download from Azure.
	///
	/// </summary>
	///
	public class Azurefile : System.ComponentModel.Component, IComponentCore, ISyncRootProvider, IComponentConfig {
		#region Attributes & Methods

    private FileServiceClient obj;
		private object syncObj;
		private string rtk;
		private bool rtk_pass;
		private object uiContext;

		public Azurefile()
			: this("") { }

		/// <summary>
		/// This chains to the empty-key constructor, so no license check runs here. rtk_pass stays
		/// false, and the first method call below performs the check.
		/// </summary>
		public Azurefile(System.Object context)
			: this("") {
			this.uiContext = context;
		}

		private string asyncMethodName = "";

		/// <summary>
		/// Every other constructor ends up here. An EngineException during engine setup is
		/// swallowed, so the object is still built with whatever defaults were applied.
		/// </summary>
		public Azurefile(string rtk) {
			try {
				syncObj = new System.Object();
				obj = new FileServiceClient(this, syncObj);
				// These defaults are applied directly to the engine, so they hold even before any
				// property setter runs.
				this.obj.SetEncryptionAlgorithm(0);
				this.obj.SetLocalFilePath(@"");
				this.obj.SetOverwrite(false);
				this.obj.SetTimeout(60);
			} catch(EngineException ex) {
			}

      // If a runtime key was passed in, check the license with it.
      if (rtk != null) {
        // A null or empty key skips the check. The first method call then checks lazily through
        // rtk_pass.
        if (rtk.Length > 0) {
          this.rtk = rtk;
          // A license failure other than LicenseException propagates out of the constructor.
          DoLicenseCheck();
          this.rtk_pass = true;
        }
      }
		}

		/// <summary>
		/// Only the engine is disposed here. Dispose(bool) calls it whatever the value of
		/// disposing.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// Dispose the object or one of the other of its references.
		///
		/// </summary>
		///
		protected override void Dispose(bool disposing) {
			// finally ensures the base Component is disposed even if disposing the engine throws.
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

    /// <summary>
    /// Every public method calls this once per instance, guarded by rtk_pass. After a
    /// LicenseException it calls ShowTrialDialog, which has an empty body, and sets rtk_pass.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        // 64 and typeof(Azurefile) are passed unchanged to every LicenseManager call in this
        // class, so they must stay in step with GetRuntimeKey and GetLicenseInfo.
        LicenseManager.CheckLicense(64, typeof(Azurefile), rtk);

      } catch (App.Crypto.LicenseException ex) {
        String lt = "ZenleRix 2020 (Azurefile)";
        String text = ex.Message;

        ShowTrialDialog(text,lt);
        // Setting the flag here means a LicenseException is reported only once. Later calls skip
        // the check.
        this.rtk_pass = true;
      }
    }

    private void ShowTrialDialog(string error, string title) {
    }

		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		///
		/// </summary>
		///
		[DefaultValueAttribute("")]
		[CategoryAttribute("AzureFile")]
		[DescriptionAttribute("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// A non-empty stored key is returned as is. Otherwise a key is derived once and cached
			// in rtk.
			get {
        if (this.rtk != null) {
          if (this.rtk.Length > 0)
            return this.rtk;
        }

        // Any failure while deriving the key is swallowed, and the getter then returns an empty
        // string rather than throwing.
        try {
          // refCount is only an out slot for GetRuntimeKey, and its value is not used afterwards.
          Int32 refCount = 0;

          this.rtk = LicenseManager.GetRuntimeKey(64, typeof(Azurefile), ref refCount);
        } catch (Exception) { }

        if (this.rtk != null) {
          return this.rtk;
        }

				return @"";
			}
			// A null or empty value is ignored, leaving the current key in place. Assigning "-"
			// clears the stored key, so the next get derives it again.
			set {
        if (value != null)
          if (value.Length > 0)
            this.rtk = value;
        // "-" is non-empty, so the line above has already stored it, and this line replaces it
        // with null.
        if (value == "-")
          this.rtk = null;
			}
		}

		/// <summary>
		/// Information about the component. Click to visit the product web page.
		///
		/// </summary>
		///
		[DescriptionAttribute("Information about the component. Click to visit the product web page.")]
		[DefaultValue("ZenleRix 2020 - www.nsoftware.com")]
		public string About { get { return "ZenleRix 2020 [Build 8223]"; } set { } }
		#endregion

		#region Events

		/// <summary>
		/// Fired when a document finishes transferring.
		///
		/// This event is fired when a document finishes transferring.
		/// </summary>
		[DescriptionAttribute("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary> This event is fired when a document finishes transferring. </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				AzurefileEndTransferEventArgs args = new AzurefileEndTransferEventArgs();
				
				// Charset is taken from the engine so that string views of byte fields decode the
				// same way the component encodes text.
				args.Charset = this.obj.GetCharset();
				args._Direction = direction;

				try {
					OnEndTransfer(this, args);
				}
        catch (Exception ex) {
					// A handler exception is not allowed to escape into the engine. It is wrapped
					// with code -1 and its message prefixed with the event name.
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					// The wrapped error goes to OnError first, then is stored on the engine with
					// SetEventException.
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Information about errors during data delivery.
		///
		/// This event is fired in case of exceptional conditions during
		/// message delivery.
		///
		/// The errorCode is 112 if the connection to a host could not be established.
		/// Other common error codes indicate:
		///    10061: server not responding
		///    10053: connection is terminated by client
		///    10054: connection is closed by server
		///    10060: communication timeout - may be due to low Timeout settings
		///    
		/// </summary>
		[DescriptionAttribute("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary> This event is fired in case of exceptional conditions during message delivery. </summary>
		/// <param name="errorCode"> Indicates the error code that applies. </param>
		/// <param name="description"> Indicates the error message that applies. </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				AzurefileErrorEventArgs args = new AzurefileErrorEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._ErrorCode = errorCode;
				args._Description = description;

				try {
					OnError(this, args);
				}
        catch (Exception ex) {
					// A failure inside an Error handler is not passed back to ReportEventError,
					// which would call the same OnError handlers again. It is only stored on the
					// engine.
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fires after each fragment of a resumable upload is completed.
		///
		/// This event notifies the application that a fragment (that is, a chunk of the file) has
		/// been uploaded. This means that the component will start sending another fragment, until
		/// all of them have been sent. This event is fired only when a file has been specified in
		/// LocalFile or a stream has been set (with SetUploadStream).
		/// Otherwise, the file is uploaded in one fragment and no events are fired.
		///
		/// <i>FragmentNumber</i> indicates which fragment was just completed. <i>FragmentCount</i>
		/// is the total count of fragments that will be sent. <i>Interrupt</i> is a control flag:
		/// it may be set by the user to indicate whether the upload should continue. If it is set
		/// to true, the upload ends with an exception.
		/// </summary>
		[DescriptionAttribute("Fires after each fragment of a resumable upload is completed.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		/// <summary> This event notifies the application that a fragment (that is, a chunk of the file) has been uploaded. </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (OnFragmentComplete != null) {
				AzurefileFragmentCompleteEventArgs args = new AzurefileFragmentCompleteEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._FragmentNumber = fragmentNumber;
				args._FragmentCount = fragmentCount;
				// The one-element array is how the flag passes by reference to the caller. Its
				// value is copied into the args so handlers can read and change it.
				args._Interrupt = interrupt[0];

				try {
					OnFragmentComplete(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				// This runs after the try/catch, so a handler that set Interrupt before throwing
				// still has the value written back to the caller.
				interrupt[0] = args._Interrupt;
			}
		}

		/// <summary>
		/// Fired every time a header line comes in.
		///
		/// This event fires after the server response is completely received but before any transfer
		/// happens. The event exposes the return header fields and values.
		///
		/// The amount of available information depends on the server. Usually, the server returns
		/// the Content-Type and Content-Length headers. The component uses Content-Length to
		/// compute its progress as a percentage.
		///
		/// The Field parameter contains the header's field name, and Value the value assigned
		/// to this field. For example, this is the set of header lines returned by a typical HTTP server before
		/// downloading a file:
		/// <pre>
		/// Server: Microsoft-Internet-Information-Server/3.0
		/// Date: Mon, 12 Aug 2002 17:19:33 GMT
		/// Content-Type: text/html
		/// Accept-Ranges: bytes
		/// Last-Modified: Thu, 04 Jul 2002 19:46:02 GMT
		/// ETag: 32b7f6a36a1c11:2e9e
		/// Content-Length: 73
		/// </pre>
		/// The component will fire this event once for each of these lines, passing the server, date, ...
		/// values as the Field parameter.
		/// </summary>
		[DescriptionAttribute("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		/// <summary> This event fires after the server response is completely received but before any transfer happens. </summary>
		/// <param name="field"> Contains the header field name. </param>
		/// <param name="value"> Contains the fields value. </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				AzurefileHeaderEventArgs args = new AzurefileHeaderEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Field = field;
				args._Value = value;

				try {
					OnHeader(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fires once for each log message.
		///
		/// This event fires once for each log message generated by the component. Log messages include
		/// information about the component's internal activities. The verbosity of the log stream is
		/// controlled by the LogLevel property.
		///
		/// The LogType field indicates message type (see above) and the Message field contains the
		/// information that has been logged.
		/// </summary>
		[DescriptionAttribute("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		/// <summary> This event fires once for each log message generated by the component. </summary>
		/// <param name="logLevel"> An integer between 0 and 4, indicating the importance of the message being logged. </param>
		/// <param name="message"> The body of the log message. </param>
		/// <param name="logType"> The type of the message being logged, such as Info or Error. </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				AzurefileLogEventArgs args = new AzurefileLogEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._LogLevel = logLevel;
				args._Message = message;
				args._LogType = logType;

				try {
					OnLog(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fires during an upload or download to indicate transfer progress.
		///
		/// Fires during an upload or download to indicate transfer progress.
		/// </summary>
		[DescriptionAttribute("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;
		/// <summary> Fires during an upload or download to indicate transfer progress. </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (OnProgress != null) {
				AzurefileProgressEventArgs args = new AzurefileProgressEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Direction = direction;
				args._BytesTransferred = bytesTransferred;
				args._TotalBytes = totalBytes;
				args._PercentDone = percentDone;

				try {
					OnProgress(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fires once for each resource returned when listing resources.
		///
		/// This event is fired once for each resource returned when ListResources is called.
		/// </summary>
		[DescriptionAttribute("Fires once for each resource returned when listing resources.")]
		public event OnResourceListHandler OnResourceList;
		/// <summary> This event is fired once for each resource returned when ListResources is called. </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResourceList(string name, string path, string share, int resourceType, string modifiedTime, long size, string ETag) {
			if (OnResourceList != null) {
				AzurefileResourceListEventArgs args = new AzurefileResourceListEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Name = name;
				args._Path = path;
				args._Share = share;
				args._ResourceType = resourceType;
				args._ModifiedTime = modifiedTime;
				args._Size = size;
				args._ETag = ETag;

				try {
					OnResourceList(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fires once for each share returned when listing shares.
		///
		/// This event is fired once for each share returned when ListShares is called.
		/// </summary>
		[DescriptionAttribute("Fires once for each share returned when listing shares.")]
		public event OnShareListHandler OnShareList;
		/// <summary> This event is fired once for each share returned when ListShares is called. </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireShareList(string name, string modifiedTime, string ETag, int quota) {
			if (OnShareList != null) {
				AzurefileShareListEventArgs args = new AzurefileShareListEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Name = name;
				args._ModifiedTime = modifiedTime;
				args._ETag = ETag;
				args._Quota = quota;

				try {
					OnShareList(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the ShareList event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fired after the server presents its certificate to the client.
		///
		/// This event is fired after the server presents its SSL certificate to the client. The
		/// certificate can be checked and accepted/declined here.
		///
		/// The CertEncoded paramater holds the entire certificate, while the CertSubject and CertIssuer hold various
		/// certificate properties.
		///
		/// The Accept parameter should be set to true if the certificate was successfully checked
		/// and is accepted.
		///
		/// Status is an error string describing problems with the server certificate, or "OK" if
		/// the certificate is valid & trusted.
		/// </summary>
		[DescriptionAttribute("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary> This event is fired after the server presents its SSL certificate to the client. </summary>
		/// <param name="certEncoded"> the entire certificate, DER encoded. </param>
		/// <param name="certSubject"> A string containing identifying information about the certificate being accepted. </param>
		/// <param name="certIssuer"> A string containing information about the issuer of that certificate. </param>
		/// <param name="status"> Describes problems with the server certificate, or OK if the certificate has no problems. </param>
		/// <param name="accept"> Whether the certificate was accepted. </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				AzurefileSSLServerAuthenticationEventArgs args = new AzurefileSSLServerAuthenticationEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._CertEncodedB = certEncoded;
				args._CertSubject = certSubject;
				args._CertIssuer = certIssuer;
				args._Status = status;
				// The one-element array carries the accept decision. The starting value shown to
				// handlers is whatever the caller placed in it.
				args._Accept = accept[0];

				try {
					OnSSLServerAuthentication(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				// The handler's decision is written back even if a handler threw. The caller reads
				// accept[0] after this method returns.
				accept[0] = args._Accept;
			}
		}

		/// <summary>
		/// Shows the progress of the secure connection.
		///
		/// This event traces the process of the secure protocol negotiation. The parameter <i>Message</i>
		/// is an information message coming from the security library.
		/// </summary>
		[DescriptionAttribute("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <summary> This event traces the process of the secure protocol negotiation. </summary>
		/// <param name="message"> Indicates the progress etc. </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				AzurefileSSLStatusEventArgs args = new AzurefileSSLStatusEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Message = message;

				try {
					OnSSLStatus(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fired when a document starts transferring (after the headers).
		///
		/// This event is fired when a document starts transferring. It provides notifications when a
		/// resource begins to transfer (after the headers). This event gives the application the chance
		/// to perform logging and auditing functions as well as to cancel the transfer if, for example,
		/// it is the wrong document.
		///
		/// The Direction parameter indicates whether the resource has been downloaded (0) or uploaded (1).
		/// </summary>
		[DescriptionAttribute("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <summary> This event is fired when a document starts transferring. </summary>
		/// <param name="direction"> 0 = Download, 1 = Upload </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				AzurefileStartTransferEventArgs args = new AzurefileStartTransferEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Direction = direction;

				try {
					OnStartTransfer(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

		/// <summary>
		/// Fired while a document transfers (delivers document).
		///
		/// This event is fired while a resource is transferring. It provides a large degree of feedback
		/// since it returns the actual bytes of the document. Users can perform various user interface
		/// and real-time transfer tasks here, such as providing a progress bar.
		///
		/// Direction indicates if the resource is being downloaded (0) or uploaded (1).
		///
		/// PercentDone indicates the portion of the resource that has been transferred, expressed
		/// as a value between 0 and 100. A negative value indicates that the total size of the resource
		/// is not known.
		///
		/// The byte array parameter <i>Text</i> holds the text of the response.
		/// </summary>
		[DescriptionAttribute("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		/// <summary> This event is fired every time resource data is transfered. </summary>
		/// <param name="direction"> Direction of the transfer: 0=Download, 1=Upload. </param>
		/// <param name="bytesTransferred"> The total number of bytes transferred, including the current portion of data. Returns -1 if an unknown number of bytes is being transferred. </param>
		/// <param name="percentDone"> The percent of resource data that has been transferred. </param>
		/// <param name="text"> A portion of the resource. </param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				AzurefileTransferEventArgs args = new AzurefileTransferEventArgs();
				
				args.Charset = this.obj.GetCharset();
				args._Direction = direction;
				args._BytesTransferred = bytesTransferred;
				args._PercentDone = percentDone;
				args._TextB = text;

				try {
					OnTransfer(this, args);
				}
        catch (Exception ex) {
					EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(exception);
					obj.SetEventException(exception);
				}
				
			}
		}

    /// <summary>
    /// This invokes OnError directly, with no try/catch, so an exception thrown by an Error handler
    /// here leaves the calling Fire* method. Charset is not set on these args, unlike in FireError.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if (OnError != null) {
        AzurefileErrorEventArgs ea = new AzurefileErrorEventArgs();
        ea._ErrorCode = ce.GetCode();
        ea._Description = ce.GetDescription();
        OnError(this, ea);
      }
    }

    public event OnAbortCopyCompletedHandler AbortCopyCompleted;
    public event OnAddMetadataCompletedHandler AddMetadataCompleted;
    public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
    public event OnClearRangeCompletedHandler ClearRangeCompleted;
    public event OnCopyFileCompletedHandler CopyFileCompleted;
    public event OnCreateFileCompletedHandler CreateFileCompleted;
    public event OnCreateFolderCompletedHandler CreateFolderCompleted;
    public event OnCreateShareCompletedHandler CreateShareCompleted;
    public event OnDeleteFileCompletedHandler DeleteFileCompleted;
    public event OnDeleteFolderCompletedHandler DeleteFolderCompleted;
    public event OnDeleteShareCompletedHandler DeleteShareCompleted;
    public event OnDownloadFileCompletedHandler DownloadFileCompleted;
    public event OnGetFileInfoCompletedHandler GetFileInfoCompleted;
    public event OnGetFolderInfoCompletedHandler GetFolderInfoCompleted;
    public event OnGetLinkCompletedHandler GetLinkCompleted;
    public event OnGetRangesCompletedHandler GetRangesCompleted;
    public event OnGetShareInfoCompletedHandler GetShareInfoCompleted;
    public event OnListResourcesCompletedHandler ListResourcesCompleted;
    public event OnListSharesCompletedHandler ListSharesCompleted;
    public event OnPutRangeCompletedHandler PutRangeCompleted;
    public event OnResizeFileCompletedHandler ResizeFileCompleted;
    public event OnSetShareQuotaCompletedHandler SetShareQuotaCompleted;
    public event OnUpdateMetadataCompletedHandler UpdateMetadataCompleted;
    public event OnUploadFileCompletedHandler UploadFileCompleted;


		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// The lock object lives in the engine. The syncObj passed at construction is the
			// initial value, and the setter replaces it.
			get { return this.obj.GetSyncRoot(); }
			set { this.obj.SetSyncRoot(value); }
		}

		#endregion

		#region Properties
		// Declarations
		/// <summary> The Azure access key to use for authentication. </summary>
		/// <remarks>
		/// This property holds the Azure shared access key.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The Azure access key to use for authentication.")]
    [DefaultValue("")]


		public string AccessKey {
			get {
				try {
					return this.obj.GetAccessKey();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetAccessKey(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The Azure storage account name. </summary>
		/// <remarks>
		/// This property holds the Azure storage account name.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The Azure storage account name.")]
    [DefaultValue("")]


		public string Account {
			get {
				try {
					return this.obj.GetAccountName();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetAccountName(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The encryption algorithm. </summary>
		/// <remarks>
		/// Specifies what algorithm is used to encrypt the uploaded resource. For this to work,
		/// EncryptionPassword will have to be set first.
		///
		/// <table> <tr><th> Value </th><th> Description </th></tr><tr><td>
		/// eaNone (0) </td><td> No encryption. </td></tr><tr><td>
		/// eaAES (1) </td><td> RIJNDAEL algorithm with a 256-bit key. </td></tr><tr><td>
		/// eaRC2 (2) </td><td> RC2 block encryption algorithm. </td></tr><tr><td>
		/// eaDES (3) </td><td> DES block encryption algorithm. </td></tr><tr><td>
		/// eaTripleDES (4) </td><td> DES encryption algorithm using a 192-bit key. </td></tr></table>
		/// </remarks>
    [Category("AzureFile")]
		[Description("The encryption algorithm.")]
    [DefaultValue(AzurefileEncryptionAlgorithms.eaAES)]


		public AzurefileEncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
          // The engine stores the algorithm as an integer. The cast does not reject an integer
          // that has no enum member.
          return (AzurefileEncryptionAlgorithms) this.obj.GetEncryptionAlgorithm();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetEncryptionAlgorithm((Int32) value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The encryption password. </summary>
		/// <remarks>
		/// Specifies the encryption password used when the stream is being encrypted/decrypted. If
		/// this is not set, the stream will not be encrypted/decrypted.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The encryption password.")]
    [DefaultValue("")]


		public string EncryptionPassword {
			get {
				try {
					return this.obj.GetEncryptionData();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetEncryptionData(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A set of properties related to firewall access. </summary>
		/// <remarks>
		///  A set of properties related to firewall access.
		/// </remarks>
    [Category("AzureFile")]
		[Description("A set of properties related to firewall access.")]

		public Firewall Firewall {
			get {
				try {
          FirewallSettings retval = this.obj.GetFirewall();
          // Each read builds a new Firewall wrapper around the engine's settings. A null from the
          // engine is returned as null rather than an empty wrapper.
          return retval == null ? null : new Firewall(retval);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					// Assigning null passes null to the engine. Otherwise the engine receives the
					// unwrapped settings object.
					this.obj.SetFirewall((value == null) ? null : value.Unwrap());
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary>
		/// Design-time serializers look for this method by name. It reads the Firewall property, so
		/// an engine error raised here surfaces during serialization.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}

		/// <summary> The current status of the component. </summary>
		/// <remarks>
		/// This property reflects the current status of the component. When there is no operation in
		/// progress the property returns true; otherwise it returns false. If a method is called
		/// asynchronously, the <CODE>Idle</CODE> property can be polled to determine when the operation
		/// has completed.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The current status of the component.")]
    [DefaultValue(true)]


		public bool Idle {
			get {
				try {
					return this.obj.IsIdle();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The location of the local file. </summary>
		/// <remarks>
		/// This property holds the location of the local file to upload or the location for any
		/// download.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The location of the local file.")]
    [DefaultValue("")]


		public string LocalFile {
			get {
				try {
					return this.obj.GetLocalFilePath();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetLocalFilePath(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The name of the local host or user-assigned IP interface through which connections are initiated or accepted. </summary>
		/// <remarks>
		/// This property is used on a system with multiple IP interfaces to choose the interface through which to connect, or on
		/// which to listen for new connections.
		///
		/// If an empty string is specified, an appropriate network interface will automatically be selected.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]


		public string LocalHost {
			get {
				try {
					return this.obj.GetLocalHost();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetLocalHost(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A collection of metadata items. </summary>
		/// <remarks>
		/// This property contains the resource's metadata, which contains user-defined properties for
		/// the resource. Different resources (files or folders), as well as shares, have different
		/// types of metadata.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A collection of metadata items.")]
    
		public AzureMetadataList Metadata {
			get {
				try {
					// Each read builds a new list wrapper over the engine's metadata store.
					return new AzureMetadataList(this.obj.GetMetadata(), false);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Other headers as determined by the user (optional). </summary>
		/// <remarks>
		/// This property includes other headers as determined by the user (optional). It can be used
		/// for customization of the request.
		///
		/// Example: OtherHeaders="If-unmodified-since: Tuesday, 10-Sep-02 16:10 GMT"
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("Other headers as determined by the user (optional).")]
    [DefaultValue("")]


		public string OtherHeaders {
			get {
				try {
					return this.obj.GetFilePath();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetFilePath(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Determines if local files are overwritten. </summary>
		/// <remarks>
		/// If this property is set to true, the component will overwrite any local file it is
		/// downloading to. Otherwise, it will return an exception if the file already exists.
		///
		/// Default: false.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("Determines if local files are overwritten.")]
    [DefaultValue(false)]


		public bool Overwrite {
			get {
				try {
					return this.obj.GetOverwrite();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetOverwrite(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Collection of headers returned from the last request. </summary>
		/// <remarks>
		/// This property includes the parsed headers returned from the last request.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("Collection of headers returned from the last request.")]
    
		public HeaderList ParsedHeaders {
			get {
				try {
					return new HeaderList(this.obj.GetParsedHeaders(), true);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A prefix used to restrict the results returned when listing resources or shares. </summary>
		/// <remarks>
		/// Only resources/shares with names starting with this prefix are returned.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A prefix used to restrict the results returned when listing resources or shares.")]
    [DefaultValue("")]


		public string Prefix {
			get {
				try {
					return this.obj.GetPrefix();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetPrefix(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A set of properties related to proxy access. </summary>
		/// <remarks>
		///  A set of properties related to proxy access.
		/// </remarks>
    [Category("AzureFile")]
		[Description("A set of properties related to proxy access.")]

		public Proxy Proxy {
			get {
				try {
          ProxyCredential retval = this.obj.GetProxy();
          // Each read builds a new Proxy wrapper. A null from the engine is returned as null.
          return retval == null ? null : new Proxy(retval);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetProxy((value == null) ? null : value.Unwrap());
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary>
		/// Found by name by design-time serializers, like the other ShouldSerialize members.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}

		/// <summary> Additional query parameters to be included in the request. </summary>
		/// <remarks>
		/// This property is used to specify an additional query parameter to include in the request.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("Additional query parameters to be included in the request.")]
    
		public QueryParamList QueryParams {
			get {
				try {
					return new QueryParamList(this.obj.GetQueryParameters(), false);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A collection of byte ranges. </summary>
		/// <remarks>
		/// This property contains a collection of resource ranges.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A collection of byte ranges.")]
    
		public AzureRangeList Ranges {
			get {
				try {
					return new AzureRangeList(this.obj.GetPageRanges(), true);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The data that was downloaded, or that should be uploaded. </summary>
		[Category("AzureFile")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ResourceDataB {

			get {
				try {
					return this.obj.GetContent();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
          // The array is cloned, so later changes to the caller's array do not alter the data
          // queued for upload. Null is passed through as null.
          this.obj.SetContent(value == null ? null : (byte[]) value.Clone());
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> The data that was downloaded, or that should be uploaded. </summary>
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DefaultValue("")]
		[Category("AzureFile")]
		public string ResourceData {
			get {
				try {
					// Bytes are decoded with the engine charset. Text set through ResourceData and
					// read back through ResourceDataB uses the same encoding.
					return TextEncoding.GetString(this.obj.GetContent(), this.obj.GetCharset());
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					// Text is encoded with the current engine charset at the moment of assignment.
					// A later change of charset does not re-encode data already stored.
					this.obj.SetContent(TextEncoding.GetBytes(value, this.obj.GetCharset()));
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Set the resource data and its size. </summary>
		public void SetResourceData(byte[] value, int offset, int length) {
			try {
				// Only the bytes from offset for length are copied, so the engine never holds a
				// reference to the caller's buffer.
				this.obj.SetContent(ByteArrayHelper.CopyRange(value, offset, length));
			} catch (EngineException _e) {
				throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary> A marker indicating what page of resources to return next. </summary>
		/// <remarks>
		/// This property contains the returned marker from a previous call to ListResources. This
		/// marker specifies the next portion of resources to return. The default is an empty string.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A marker indicating what page of resources to return next.")]
    [DefaultValue("")]


		public string ResourceMarker {
			get {
				try {
					return this.obj.GetMarker();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetMarker(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A collection of resources. </summary>
		/// <remarks>
		/// This property contains the retrieved resources.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A collection of resources.")]
    
		public AzureFileResourceList Resources {
			get {
				try {
					return new AzureFileResourceList(this.obj.GetResourceList(), true);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Selects a share. </summary>
		/// <remarks>
		/// This property holds the name of shares that will be added to a URL in the path.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("Selects a share.")]
    [DefaultValue("")]


		public string Share {
			get {
				try {
					return this.obj.GetShareName();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetShareName(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A marker indicating what page of shares to return next. </summary>
		/// <remarks>
		/// This property contains a marker identifying the shares to return.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A marker indicating what page of shares to return next.")]
    [DefaultValue("")]


		public string ShareMarker {
			get {
				try {
					return this.obj.GetShareListMarker();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetShareListMarkerValue(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A collection of shares. </summary>
		/// <remarks>
		/// This property holds the retrieved shares.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A collection of shares.")]
    
		public AzureFileShareList Shares {
			get {
				try {
					return new AzureFileShareList(this.obj.GetShareList(), true);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Instructs the component to unconditionally accept the server certificate that matches the supplied certificate. </summary>
    [Category("AzureFile")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]

		public Certificate SSLAcceptServerCert {
			get {
				try {
          CertificateData retval = this.obj.GetSSLAcceptServerCert();
          // A null certificate from the engine is returned as null, not as an empty Certificate.
          return retval == null ? null : new Certificate(retval);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetSSLAcceptServerCert((value == null) ? null : value.Unwrap());
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary>
		/// Found by name by design-time serializers. The property is serialized only when a
		/// certificate is set.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}

		/// <summary> The certificate to be used during SSL negotiation. </summary>
		/// <remarks>
		///  The certificate to be used during SSL negotiation.
		/// </remarks>
    [Category("AzureFile")]
		[Description("The certificate to be used during SSL negotiation.")]

		public Certificate SSLCert {
			get {
				try {
          CertificateData retval = this.obj.GetSSLCert();
          return retval == null ? null : new Certificate(retval);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetSSLCert((value == null) ? null : value.Unwrap());
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}

		/// <summary> The server certificate for the last established connection. </summary>
		/// <remarks>
		///  This property contains the server certificate for the last established connection.
		/// </remarks>
    [Category("AzureFile")]
		[Description("The server certificate for the last established connection.")]

    
		public Certificate SSLServerCert {
			get {
				try {
          CertificateData retval = this.obj.GetSSLServerCert();
          return retval == null ? null : new Certificate(retval);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary>
		/// Always false, because the server certificate has no setter and is only filled in after a
		/// connection.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}

		/// <summary> The byte offset from which to start the upload or download. </summary>
		/// <remarks>
		/// This property is used to specify the byte offset at which to start an upload or download.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("The byte offset from which to start the upload or download.")]
    [DefaultValue(0L)]


		public long StartByte {
			get {
				try {
					return this.obj.GetStartByte();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetStartByte(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> A timeout for the component. </summary>
		/// <remarks>
		/// A timeout is a period of time that the component will wait to receive
		/// data from or send data to the Internet, after which time it will throw an error. A value of
		/// 0 indicates no timeout, and the component may potentially block indefinitely.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("A timeout for the component.")]
    [DefaultValue(60)]


		public int Timeout {
			get {
				try {
					return this.obj.GetTimeout();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetTimeout(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		/// <summary> Whether to use SSL/TLS when connecting. </summary>
		/// <remarks>
		/// This property indicates whether the component should use SSL/TLS when connecting to a server.
		///
		/// </remarks>
    [Category("AzureFile")]
		[Description("Whether to use SSL/TLS when connecting.")]
    [DefaultValue(true)]


		public bool UseSSL {
			get {
				try {
					return this.obj.GetUseHttps();
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
			set {
				try {
					this.obj.SetUseHttps(value);
				} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
				}
			}
		}

		#endregion

		#region Methods
		// Methods
		/// <summary> This method aborts a copy operation that is in progress.</summary>
		/// <remarks>
		/// AbortCopy is called to abort the copy operation.
		///
		/// </remarks>
		public void AbortCopy(string destFilePath, string copyId) {
			// The license check runs once per instance, on the first call of any method that
			// includes this guard.
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.AbortCopyFile(destFilePath, copyId);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary>
		/// Completion and errors are reported through AbortCopyCompleted. Awaiting the Task does
		/// not raise engine errors.
		/// </summary>
		public Task AbortCopyAsync(string destFilePath, string copyId)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    // At most one async call may be pending per instance. A non-empty asyncMethodName marks a
	    // pending call, and a second call throws InvalidOperationException here, before any task
	    // is started. The synchronous methods never check this field.
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "AbortCopyAsync";

	    // The engine call runs on a thread-pool thread, so the Completed event and every Fire*
	    // event raised during it are invoked on that thread.
	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.AbortCopyFile(destFilePath, copyId);
			}
			catch (EngineException ex) {
	        // An EngineException is not rethrown, so the returned Task still completes normally.
	        // The failure reaches the caller only through ErrorCode and Description on the
	        // Completed event args. Any other exception type faults the Task, and this finally
	        // block still runs.
	        runtimeException = ex;
	      }
	      finally
	      {
	        // The name is cleared in finally, before the Completed event fires, so a handler can
	        // start the next async call. The clear also runs when the engine call failed.
	        this.asyncMethodName = "";
				// With no handler subscribed, a failed engine call leaves no trace: the Task
				// succeeds and no error is raised.
				if (this.AbortCopyCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          // If the call succeeded, the event args are left at their defaults and carry no
	          // error fields.
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.AbortCopyCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> Each name-value pair can be specified by calling AddMetadata method. </summary>
		/// <remarks>
		/// AddMetadata is used to add the attributes you need to the metadata collection.
		///
		/// </remarks>
		public void AddMetadata(string name, string value) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.AddMetadata(name, value);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task AddMetadataAsync(string name, string value)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "AddMetadataAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.AddMetadata(name, value);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.AddMetadataCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.AddMetadataCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> Each name-value pair can be specified by calling AddQueryParam method. </summary>
		/// <remarks>
		/// AddQueryParam adds a name-value pair to the QueryParams collection, and the parameter(s) will be added to the
		/// URL when request is sent.
		///
		/// </remarks>
		public void AddQueryParam(string name, string value) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.AddQueryParameter(name, value);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task AddQueryParamAsync(string name, string value)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "AddQueryParamAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.AddQueryParameter(name, value);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.AddQueryParamCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.AddQueryParamCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method clears the specified range for the resource that already exists.</summary>
		public void ClearRange(string filePath, long first, long last) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.ClearRange(filePath, first, last);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task ClearRangeAsync(string filePath, long first, long last)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "ClearRangeAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.ClearRange(filePath, first, last);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.ClearRangeCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.ClearRangeCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary>
		///  This method allows modification of various advanced component settings.
		/// For more information please refer to the appendix entitled 'Configuration Settings'.
		/// </summary>
		///
		public string Config(string configurationString) {
      
      // These keys are answered without a license check and without calling the engine. Only
      // LicenseInfo reads rtk, which may still be null.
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
        return LicenseManager.GetLicenseInfo(64, typeof(Azurefile), rtk, "");
      }
      // Any other key goes to the engine, but only after the license check.
      if (!this.rtk_pass) {
        DoLicenseCheck();
        this.rtk_pass = true;
      }
      try {
        return this.obj.Config(configurationString);
			} catch (EngineException _e) {
          throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary> This method copies a file to a different location.</summary>
		/// <remarks>
		/// This method copies a file to a different location.
		///
		/// It should to be noted that the copy operation is asynchronous and that calls to query the filesystem
		/// for updated information and check the success of the copy operations should be made to determine
		/// the final outcome of the copy operation.
		/// </remarks>
		public string CopyFile(string fromFilePath, string toFilePath, string toShare) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.CopyFile(fromFilePath, toFilePath, toShare);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary>
		/// The Task result is the string returned by the engine, or null if the call failed.
		/// </summary>
		public Task<string> CopyFileAsync(string fromFilePath, string toFilePath, string toShare)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "CopyFileAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      string retVal = null;
	      try
	      {
					retVal = this.obj.CopyFile(fromFilePath, toFilePath, toShare);
					// The value is returned from inside try, but the finally block below still
					// runs first, so CopyFileCompleted fires before the awaiting caller sees the
					// result.
					return retVal;
				}
				catch (EngineException ex) {
	        runtimeException = ex;
					// On failure the Task result is null, because retVal is assigned only by a
					// call that returned.
					return retVal;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.CopyFileCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.CopyFileCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method creates an empty file on Azure. </summary>
		/// <remarks>
		/// You can create a file by calling this method.
		/// </remarks>
		public string CreateFile(string newFilePath, long fileLength) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.CreateFile(newFilePath, fileLength);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task<string> CreateFileAsync(string newFilePath, long fileLength)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "CreateFileAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      string retVal = null;
	      try
	      {
					retVal = this.obj.CreateFile(newFilePath, fileLength);
					return retVal;
				}
				catch (EngineException ex) {
	        runtimeException = ex;
					// On failure the Task result is null, and the error is reported only through
					// CreateFileCompleted.
					return retVal;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.CreateFileCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.CreateFileCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method creates a folder. </summary>
		/// <remarks>
		/// This method creates a folder.
		///
		/// Only one folder/file at a time can be created.
		/// </remarks>
		public string CreateFolder(string newFolderPath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.CreateDirectory(newFolderPath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task<string> CreateFolderAsync(string newFolderPath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "CreateFolderAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      string retVal = null;
	      try
	      {
					retVal = this.obj.CreateDirectory(newFolderPath);
					return retVal;
				}
				catch (EngineException ex) {
	        runtimeException = ex;
					// On failure the Task result is null, and the error is reported only through
					// CreateFolderCompleted.
					return retVal;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.CreateFolderCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.CreateFolderCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method creates a share. </summary>
		/// <remarks>
		/// This method creates a share.
		/// </remarks>
		public void CreateShare() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.CreateShare();
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task CreateShareAsync()
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "CreateShareAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.CreateShare();
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.CreateShareCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.CreateShareCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method deletes a file that resides on Azure.</summary>
		/// <remarks>
		/// This method deletes a file that resides on Azure.
		/// </remarks>
		public void DeleteFile(string filePath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.DeleteFile(filePath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task DeleteFileAsync(string filePath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "DeleteFileAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.DeleteFile(filePath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.DeleteFileCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.DeleteFileCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method deletes a folder that resides on Azure.</summary>
		/// <remarks>
		/// This method deletes a folder that resides on Azure.
		///
		/// Only one folder at a time can be deleted.
		/// </remarks>
		public void DeleteFolder(string folderPath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.DeleteDirectory(folderPath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task DeleteFolderAsync(string folderPath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "DeleteFolderAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.DeleteDirectory(folderPath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.DeleteFolderCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.DeleteFolderCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method deletes a share. </summary>
		/// <remarks>
		/// This method deletes a share that exists in the account.
		/// </remarks>
		public void DeleteShare() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.DeleteShare();
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task DeleteShareAsync()
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "DeleteShareAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.DeleteShare();
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.DeleteShareCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.DeleteShareCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method downloads a file that resides on Azure.</summary>
		/// <remarks>
		/// This method downloads a file that resides on Azure.
		/// </remarks>
		public void DownloadFile(string filePath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.GetFile(filePath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task DownloadFileAsync(string filePath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "DownloadFileAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.GetFile(filePath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.DownloadFileCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.DownloadFileCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method retrieves information about a file. </summary>
		/// <remarks>
		/// Calling this method will populate metadata in the Metadata collection.
		/// </remarks>
		public void GetFileInfo(string filePath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.GetFileProperties(filePath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task GetFileInfoAsync(string filePath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "GetFileInfoAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.GetFileProperties(filePath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.GetFileInfoCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.GetFileInfoCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method retrieves information about a folder. </summary>
		/// <remarks>
		/// This method retrieves information about a folder. Calling this method will populate metadata
		/// in the Metadata collection.
		/// </remarks>
		public void GetFolderInfo(string folderPath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.GetDirectoryProperties(folderPath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task GetFolderInfoAsync(string folderPath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "GetFolderInfoAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.GetDirectoryProperties(folderPath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.GetFolderInfoCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.GetFolderInfoCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method generates a shared access signature link for a file.</summary>
		/// <remarks>
		/// Returns the new Uri of the file, followed by the SAS token.
		///
		/// </remarks>
		public string GetLink(string filePath, string permissions, string startTime, string expiryTime) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.GetSharedAccessSignature(filePath, permissions, startTime, expiryTime);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task<string> GetLinkAsync(string filePath, string permissions, string startTime, string expiryTime)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "GetLinkAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      string retVal = null;
	      try
	      {
					retVal = this.obj.GetSharedAccessSignature(filePath, permissions, startTime, expiryTime);
					return retVal;
				}
				catch (EngineException ex) {
	        runtimeException = ex;
					// On failure the Task result is null, and the error is reported only through
					// GetLinkCompleted.
					return retVal;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.GetLinkCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.GetLinkCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method retrieves a list of updated or cleared ranges for the file.</summary>
		/// <remarks>
		/// This method retrieves a list of updated or cleared ranges for the file.
		///
		/// This method will populate metadata in the Ranges collection.
		/// </remarks>
		public void GetRanges(string filePath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.GetFileRanges(filePath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task GetRangesAsync(string filePath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "GetRangesAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.GetFileRanges(filePath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.GetRangesCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.GetRangesCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method retrieves information about the share.</summary>
		/// <remarks>
		/// Calling this method will populate metadata in the Metadata collection.
		/// </remarks>
		public void GetShareInfo() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.GetShareProperties();
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task GetShareInfoAsync()
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "GetShareInfoAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.GetShareProperties();
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.GetShareInfoCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.GetShareInfoCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary>
		/// Interrupt an asynchronous query.
		/// </summary>
		///
		public void Interrupt() {
			// There is no async variant, so this call is not blocked by a pending async call and
			// does not touch asyncMethodName.
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.Interrupt();
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary> This method retrieves a list of the folders or files that exist within a specified share or folder on the storage system.</summary>
		/// <remarks>
		/// This method lists resources. It may be a folder or a file.
		/// </remarks>
		public void ListResources(string folderPath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.ListFilesAndDirectories(folderPath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task ListResourcesAsync(string folderPath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "ListResourcesAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.ListFilesAndDirectories(folderPath);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.ListResourcesCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.ListResourcesCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method retrieves a list of the shares.</summary>
		/// <remarks>
		/// This method lists shares.
		/// </remarks>
		public void ListShares() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.ListShares();
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task ListSharesAsync()
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "ListSharesAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.ListShares();
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.ListSharesCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.ListSharesCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method writes a specific range for the resource that already exists.</summary>
		public void PutRange(string filePath, long writeOffset) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.WriteRange(filePath, writeOffset);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task PutRangeAsync(string filePath, long writeOffset)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "PutRangeAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.WriteRange(filePath, writeOffset);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.PutRangeCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.PutRangeCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary>
		/// Initializes all relevant client properties, making them ready for a new subsequent request.
		/// </summary>
		///
		public void Reset() {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// Reset does not clear asyncMethodName, so a pending async call still blocks new
				// async calls.
				this.obj.Reset();
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary> This method resizes a file on Azure. The file must already exist.</summary>
		/// <remarks>
		/// You can resize a file by calling this method. The file must already be created.
		/// </remarks>
		public void ResizeFile(string filePath, long newSize) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.ResizeFile(filePath, newSize);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task ResizeFileAsync(string filePath, long newSize)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "ResizeFileAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.ResizeFile(filePath, newSize);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.ResizeFileCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.ResizeFileCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> Assigns a stream object for saving received data. </summary>
		/// <remarks>
		/// Call this method to assign a Stream object to save the incoming data into. It is important to set the proper stream before a transfer is
		/// initiated.
		/// </remarks>
		public void SetDownloadStream(System.IO.Stream downloadStream) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// The stream is wrapped by StreamAdapter. It must be set before the transfer
				// starts, because the engine reads it during the call.
				this.obj.SetDownloadStream(StreamAdapter.FromStream(downloadStream));
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary> This method sets the quota of the share.</summary>
		/// <remarks>
		/// This method sets the quota of the share. The share must already be created.
		/// </remarks>
		public void SetShareQuota(int quota) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.SetShareQuota(quota);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task SetShareQuotaAsync(int quota)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "SetShareQuotaAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.SetShareQuota(quota);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.SetShareQuotaCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.SetShareQuotaCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> Sets the data stream for upload to be done from a stream object. </summary>
		/// <remarks>
		/// Use this method to provide data via a stream on upload. You must assign the right stream to
		/// the component before initiating a transfer.
		/// </remarks>
		public void SetUploadStream(System.IO.Stream uploadStream) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				// The stream must be set before the upload starts. The FragmentComplete event
				// fires only when an upload stream or a local file is used.
				this.obj.SetUploadStream(StreamAdapter.FromStream(uploadStream));
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		/// <summary> This method updates metadata.</summary>
		/// <remarks>
		/// This method updates metadata.
		/// </remarks>
		public void UpdateMetadata(string path, int resourceType) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				this.obj.SetMetadata(path, resourceType);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task UpdateMetadataAsync(string path, int resourceType)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "UpdateMetadataAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      try
	      {
		      this.obj.SetMetadata(path, resourceType);
			}
			catch (EngineException ex) {
	        runtimeException = ex;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.UpdateMetadataCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.UpdateMetadataCompleted(this, e);
	        }
	      }
	    });
		}

		/// <summary> This method uploads a file to Azure.</summary>
		/// <remarks>
		/// This method uploads a file to Azure.
		/// </remarks>
		public string UploadFile(string newFilePath) {
			if (!this.rtk_pass) {
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			try {
				return this.obj.ResolvePath(newFilePath);
			} catch (EngineException _e) {
        throw new ZenleRixAzurefileException(_e);
			}
		}

		public Task<string> UploadFileAsync(string newFilePath)
		{
	    if (!this.rtk_pass) {
	      DoLicenseCheck();
	      this.rtk_pass = true;
	    }
	    if (this.asyncMethodName.Length > 0)
	      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");

	    this.asyncMethodName = "UploadFileAsync";

	    return Task.Run(() =>
	    {
	      EngineException runtimeException = null;
	      string retVal = null;
	      try
	      {
					retVal = this.obj.ResolvePath(newFilePath);
					return retVal;
				}
				catch (EngineException ex) {
	        runtimeException = ex;
					// On failure the Task result is null, and the error is reported only through
					// UploadFileCompleted.
					return retVal;
	      }
	      finally
	      {
	        this.asyncMethodName = "";
				if (this.UploadFileCompleted != null)
	        {
					AzurefileAsyncCompletedEventArgs e = new AzurefileAsyncCompletedEventArgs();
	          if (runtimeException != null)
	          {
	            e._ErrorCode = runtimeException.GetCode();
	            e._Description = runtimeException.GetDescription();
	          }
					this.UploadFileCompleted(this, e);
	        }
	      }
	    });
		}

		#endregion

		#region Event Handler Delegates
		// EventHandlers
		/// <summary>
		/// Represents the method that handles the AbortCopyCompleted event of Azurefile components.
		///
		/// AbortCopyCompleted returns the result of the component's invocation of the AbortCopy
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnAbortCopyCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the AddMetadataCompleted event of Azurefile components.
		///
		/// AddMetadataCompleted returns the result of the component's invocation of the AddMetadata
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnAddMetadataCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the AddQueryParamCompleted event of Azurefile components.
		///
		/// AddQueryParamCompleted returns the result of the component's invocation of the AddQueryParam
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnAddQueryParamCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the ClearRangeCompleted event of Azurefile components.
		///
		/// ClearRangeCompleted returns the result of the component's invocation of the ClearRange
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnClearRangeCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the CopyFileCompleted event of Azurefile components.
		///
		/// CopyFileCompleted returns the result of the component's invocation of the CopyFile
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnCopyFileCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the CreateFileCompleted event of Azurefile components.
		///
		/// CreateFileCompleted returns the result of the component's invocation of the CreateFile
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnCreateFileCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the CreateFolderCompleted event of Azurefile components.
		///
		/// CreateFolderCompleted returns the result of the component's invocation of the CreateFolder
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnCreateFolderCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the CreateShareCompleted event of Azurefile components.
		///
		/// CreateShareCompleted returns the result of the component's invocation of the CreateShare
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnCreateShareCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the DeleteFileCompleted event of Azurefile components.
		///
		/// DeleteFileCompleted returns the result of the component's invocation of the DeleteFile
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnDeleteFileCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the DeleteFolderCompleted event of Azurefile components.
		///
		/// DeleteFolderCompleted returns the result of the component's invocation of the DeleteFolder
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnDeleteFolderCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the DeleteShareCompleted event of Azurefile components.
		///
		/// DeleteShareCompleted returns the result of the component's invocation of the DeleteShare
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnDeleteShareCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the DownloadFileCompleted event of Azurefile components.
		///
		/// DownloadFileCompleted returns the result of the component's invocation of the DownloadFile
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnDownloadFileCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the EndTransfer event of Azurefile components.
		///
		/// This event is fired when a document finishes transferring.
		/// </summary>
		public delegate void OnEndTransferHandler(object sender, AzurefileEndTransferEventArgs e);

		/// <summary>
		/// Represents the method that handles the Error event of Azurefile components.
		///
		/// This event is fired in case of exceptional conditions during message delivery.
		/// </summary>
		public delegate void OnErrorHandler(object sender, AzurefileErrorEventArgs e);

		/// <summary>
		/// Represents the method that handles the FragmentComplete event of Azurefile components.
		///
		/// This event notifies the application that a fragment (that is, a chunk of the file) has
		/// been uploaded.
		/// </summary>
		public delegate void OnFragmentCompleteHandler(object sender, AzurefileFragmentCompleteEventArgs e);

		/// <summary>
		/// Represents the method that handles the GetFileInfoCompleted event of Azurefile components.
		///
		/// GetFileInfoCompleted returns the result of the component's invocation of the GetFileInfo
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnGetFileInfoCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the GetFolderInfoCompleted event of Azurefile components.
		///
		/// GetFolderInfoCompleted returns the result of the component's invocation of the GetFolderInfo
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnGetFolderInfoCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the GetLinkCompleted event of Azurefile components.
		///
		/// GetLinkCompleted returns the result of the component's invocation of the GetLink
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnGetLinkCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the GetRangesCompleted event of Azurefile components.
		///
		/// GetRangesCompleted returns the result of the component's invocation of the GetRanges
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnGetRangesCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the GetShareInfoCompleted event of Azurefile components.
		///
		/// GetShareInfoCompleted returns the result of the component's invocation of the GetShareInfo
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnGetShareInfoCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the Header event of Azurefile components.
		///
		/// This event fires after the server response is completely received but before any transfer happens. The event exposes the return header fields and values.
		/// </summary>
		public delegate void OnHeaderHandler(object sender, AzurefileHeaderEventArgs e);

		/// <summary>
		/// Represents the method that handles the ListResourcesCompleted event of Azurefile components.
		///
		/// ListResourcesCompleted returns the result of the component's invocation of the ListResources
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnListResourcesCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the ListSharesCompleted event of Azurefile components.
		///
		/// ListSharesCompleted returns the result of the component's invocation of the ListShares
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnListSharesCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the Log event of Azurefile components.
		///
		/// This event fires once for each log message generated by the component.
		/// </summary>
		public delegate void OnLogHandler(object sender, AzurefileLogEventArgs e);

		/// <summary>
		/// Represents the method that handles the Progress event of Azurefile components.
		///
		/// Fires during an upload or download to indicate transfer progress.
		/// </summary>
		public delegate void OnProgressHandler(object sender, AzurefileProgressEventArgs e);

		/// <summary>
		/// Represents the method that handles the PutRangeCompleted event of Azurefile components.
		///
		/// PutRangeCompleted returns the result of the component's invocation of the PutRange
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnPutRangeCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the ResizeFileCompleted event of Azurefile components.
		///
		/// ResizeFileCompleted returns the result of the component's invocation of the ResizeFile
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnResizeFileCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the ResourceList event of Azurefile components.
		///
		/// This event is fired once for each resource returned when ListResources is called.
		/// </summary>
		public delegate void OnResourceListHandler(object sender, AzurefileResourceListEventArgs e);

		/// <summary>
		/// Represents the method that handles the SSLServerAuthentication event of Azurefile components.
		///
		/// This event is fired after the server presents its SSL certificate to the client. The
		/// certificate can be checked and accepted/declined here.
		/// </summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, AzurefileSSLServerAuthenticationEventArgs e);

		/// <summary>
		/// Represents the method that handles the SSLStatus event of Azurefile components.
		///
		/// This event traces the process of the secure protocol negotiation.
		/// </summary>
		public delegate void OnSSLStatusHandler(object sender, AzurefileSSLStatusEventArgs e);

		/// <summary>
		/// Represents the method that handles the SetShareQuotaCompleted event of Azurefile components.
		///
		/// SetShareQuotaCompleted returns the result of the component's invocation of the SetShareQuota
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnSetShareQuotaCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the ShareList event of Azurefile components.
		///
		/// This event is fired once for each share returned when ListShares is called.
		/// </summary>
		public delegate void OnShareListHandler(object sender, AzurefileShareListEventArgs e);

		/// <summary>
		/// Represents the method that handles the StartTransfer event of Azurefile components.
		///
		/// This event is fired when a document starts transferring.
		/// </summary>
		public delegate void OnStartTransferHandler(object sender, AzurefileStartTransferEventArgs e);

		/// <summary>
		/// Represents the method that handles the Transfer event of Azurefile components.
		///
		/// This event is fired while a resource is transferring.
		/// </summary>
		public delegate void OnTransferHandler(object sender, AzurefileTransferEventArgs e);

		/// <summary>
		/// Represents the method that handles the UpdateMetadataCompleted event of Azurefile components.
		///
		/// UpdateMetadataCompleted returns the result of the component's invocation of the UpdateMetadata
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnUpdateMetadataCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		/// <summary>
		/// Represents the method that handles the UploadFileCompleted event of Azurefile components.
		///
		/// UploadFileCompleted returns the result of the component's invocation of the UploadFile
		/// method. If an error occurs, the event args will indicate the error condition.
		/// </summary>
		public delegate void OnUploadFileCompletedHandler(object sender, AzurefileAsyncCompletedEventArgs e);

		#endregion
	}
}
