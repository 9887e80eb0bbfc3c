using System;
using System.ComponentModel;
#pragma warning disable 1591
using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
public class Azureblob : System.ComponentModel.Component, IComponentCore2, IAsyncComponent, IComponentConfig{
	static bool IsAndroid;
static System.Reflection.Assembly UIAssembly;
public Azureblob() : this("") { }

public Azureblob(object context) : this("") { uiContext = context; }


	private ComponentEngine obj;
	private object syncObj;
	private string rtk;
	private bool rtk_pass;
	private object uiContext;

private string asyncMethodName = "";

public Azureblob(string rtk){
		try{
			syncObj = new object();
			obj = new ComponentEngine(this, syncObj);
			obj.SetAuthorization("");
			obj.SetEncryptionAlgorithm(0);
			obj.SetLocalFile("");
			obj.SetOverwrite(false);
			obj.SetTimeout(60);
		} catch (EngineException) {}
	if (rtk != null && rtk.Length > 0){this.rtk = rtk; DoLicenseCheck();	rtk_pass = true;}

}

#if (NET40 || NETCORE)
	[System.Diagnostics.DebuggerNonUserCodeAttribute]
	[System.Diagnostics.DebuggerStepThroughAttribute]
#endif
private void MyDispose(){
		obj.Dispose();
}

#if !NETSTANDARD
	[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
protected override void Dispose(bool disposing) {

#else
protected override void Dispose(bool disposing) {
#endif
	try {
		MyDispose();
	} finally {
		base.Dispose(disposing);
	}
}



#if (NET40 || NETCORE)
	[System.Diagnostics.DebuggerNonUserCodeAttribute]
	[System.Diagnostics.DebuggerStepThroughAttribute]
#endif
private void DoLicenseCheck(){
	try {
		LicenseManager.CheckLicense(34, typeof(Azureblob), rtk);
	} catch (LicenseException ex1) {
		string sTitle = "ZenleRix 2020 (Azureblob)";
		string sMessage = ex1.Message;
		ShowTrialDialog(sMessage, sTitle);
		rtk_pass = true;
	}
}

private void ShowTrialDialog(string error, string title)
{
}

/// <summary>
///Runtime license key (derived automatically from the development license).
/// </summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
public string RuntimeLicense {
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try{
					int size = 0;
					rtk = LicenseManager.GetRuntimeLicense(34, typeof(Azureblob), ref size);
				} catch(Exception) { }
				if (rtk != null) return rtk;
				return "";
			}
			set {
			if (value != null && value.Length > 0) rtk = value;
			if (value == "-") rtk = null;
			}
}

	/// <summary>
	///Information about the component. Click to visit the product web page.
	/// </summary>
	/// <remarks>Product information (version and build number). </remarks> 
	[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
	[System.ComponentModel.DefaultValue("ZenleRix 2020 - www.nsoftware.com")]
	public string About { get { return "ZenleRix 2020 [Build 8223]"; } set { } }

#region Events
	/// <summary>
	///Fires once for each blob returned when listing blobs.
	/// </summary>
	/// <remarks>
	///After setting Prefix, use ListBlobs to fetch blobs. Use BlobMarker and BlobDelimiter to customize results.
	/// </remarks>
	[System.ComponentModel.Description("Fires once for each blob returned when listing blobs.")]
	public event OnBlobListHandler OnBlobList;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireBlobList(string name, string container, int blobType, string snapshot, long contentLength, string contentType, string createdTime, string modifiedTime, string ETag, bool softDeleted, bool isLeased, int leaseState) {
			if (OnBlobList == null) return;

		AzureblobBlobListEventArgs e = new AzureblobBlobListEventArgs();
		e.Charset = obj.GetCharset();
		e._Name = name;
		e._Container = container;
		e._BlobType = blobType;
		e._Snapshot = snapshot;
		e._ContentLength = contentLength;
		e._ContentType = contentType;
		e._CreatedTime = createdTime;
		e._ModifiedTime = modifiedTime;
		e._ETag = ETag;
		e._SoftDeleted = softDeleted;
		e._IsLeased = isLeased;
		e._LeaseState = leaseState;
		try
		{
			OnBlobList(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the BlobList event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires once for each block returned when listing blocks.
	/// </summary>
	[System.ComponentModel.Description("Fires once for each block returned when listing blocks.")]
	public event OnBlockListHandler OnBlockList;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireBlockList(string id, int blockType, int size) {
			if (OnBlockList == null) return;

		AzureblobBlockListEventArgs e = new AzureblobBlockListEventArgs();
		e.Charset = obj.GetCharset();
		e._Id = id;
		e._BlockType = blockType;
		e._Size = size;
		try
		{
			OnBlockList(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the BlockList event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires once for each container returned when listing containers.
	/// </summary>
	[System.ComponentModel.Description("Fires once for each container returned when listing containers.")]
	public event OnContainerListHandler OnContainerList;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireContainerList(string name, string modifiedTime, string ETag, bool isLeased, int leaseState) {
			if (OnContainerList == null) return;

		AzureblobContainerListEventArgs e = new AzureblobContainerListEventArgs();
		e.Charset = obj.GetCharset();
		e._Name = name;
		e._ModifiedTime = modifiedTime;
		e._ETag = ETag;
		e._IsLeased = isLeased;
		e._LeaseState = leaseState;
		try
		{
			OnContainerList(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the ContainerList event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fired when a document finishes transferring.
	/// </summary>
	/// <remarks>
	///This event is fired when a document is completely transferred (whether successfully or not).
	/// 
	/// Direction indicates whether the transfer was an upload or a download.
	/// </remarks>
	[System.ComponentModel.Description("Fired when a document finishes transferring.")]
	public event OnEndTransferHandler OnEndTransfer;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireEndTransfer(int direction) {
			if (OnEndTransfer == null) return;

		AzureblobEndTransferEventArgs e = new AzureblobEndTransferEventArgs();
		e.Charset = obj.GetCharset();
		e._Direction = direction;
		try
		{
			OnEndTransfer(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Information about errors during data delivery.
	/// </summary>
	[System.ComponentModel.Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireError(int errorCode, string description) {
			if (OnError == null) return;

		AzureblobErrorEventArgs e = new AzureblobErrorEventArgs();
		e.Charset = obj.GetCharset();
		e._ErrorCode = errorCode;
		e._Description = description;
		try
		{
			OnError(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires after each block in an automatic block-based upload is complete.
	/// </summary>
	/// <remarks>
	///This event indicates the progress of an automatic block-based upload. The Interrupt parameter allows 
	/// an upload to be stopped early, which is useful for testing resume.
	/// </remarks>
	[System.ComponentModel.Description("Fires after each block in an automatic block-based upload is complete.")]
	public event OnFragmentCompleteHandler OnFragmentComplete;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (OnFragmentComplete == null) return;

		AzureblobFragmentCompleteEventArgs e = new AzureblobFragmentCompleteEventArgs();
		e.Charset = obj.GetCharset();
		e._FragmentNumber = fragmentNumber;
		e._FragmentCount = fragmentCount;
		e._Interrupt = interrupt[0];
		try
		{
			OnFragmentComplete(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
		interrupt[0] = e._Interrupt;
	}

	/// <summary>
	///Fired every time a header line comes in.
	/// </summary>
	/// <remarks>
	///Field indicates the header field name.
	/// Value contains the header information.
	/// </remarks>
	[System.ComponentModel.Description("Fired every time a header line comes in.")]
	public event OnHeaderHandler OnHeader;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireHeader(string field, string value) {
			if (OnHeader == null) return;

		AzureblobHeaderEventArgs e = new AzureblobHeaderEventArgs();
		e.Charset = obj.GetCharset();
		e._Field = field;
		e._Value = value;
		try
		{
			OnHeader(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires once for each log message.
	/// </summary>
	/// <remarks>
	///This event fires once for each log message. The LogLevel parameter gives the verbosity level of the message.
	/// </remarks>
	[System.ComponentModel.Description("Fires once for each log message.")]
	public event OnLogHandler OnLog;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireLog(int logLevel, string message, string logType) {
			if (OnLog == null) return;

		AzureblobLogEventArgs e = new AzureblobLogEventArgs();
		e.Charset = obj.GetCharset();
		e._LogLevel = logLevel;
		e._Message = message;
		e._LogType = logType;
		try
		{
			OnLog(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires once for each metadata item returned when listing metadata.
	/// </summary>
	[System.ComponentModel.Description("Fires once for each metadata item returned when listing metadata.")]
	public event OnMetadataListHandler OnMetadataList;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireMetadataList(string container, string blob, string snapshot, string name, string value) {
			if (OnMetadataList == null) return;

		AzureblobMetadataListEventArgs e = new AzureblobMetadataListEventArgs();
		e.Charset = obj.GetCharset();
		e._Container = container;
		e._Blob = blob;
		e._Snapshot = snapshot;
		e._Name = name;
		e._Value = value;
		try
		{
			OnMetadataList(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires once for each common prefix returned when listing blobs.
	/// </summary>
	[System.ComponentModel.Description("Fires once for each common prefix returned when listing blobs.")]
	public event OnPrefixListHandler OnPrefixList;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FirePrefixList(string prefix) {
			if (OnPrefixList == null) return;

		AzureblobPrefixListEventArgs e = new AzureblobPrefixListEventArgs();
		e.Charset = obj.GetCharset();
		e._Prefix = prefix;
		try
		{
			OnPrefixList(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fires during an upload or download to indicate transfer progress.
	/// </summary>
	[System.ComponentModel.Description("Fires during an upload or download to indicate transfer progress.")]
	public event OnProgressHandler OnProgress;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (OnProgress == null) return;

		AzureblobProgressEventArgs e = new AzureblobProgressEventArgs();
		e.Charset = obj.GetCharset();
		e._Direction = direction;
		e._BytesTransferred = bytesTransferred;
		e._TotalBytes = totalBytes;
		e._PercentDone = percentDone;
		try
		{
			OnProgress(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fired after the server presents its certificate to the client.
	/// </summary>
	/// <remarks>
	///Use this event to determine whether the component should accept or refuse to continue with the connection process. The servers certificate is available in the <see cref="SSLServerCert"/> property once the connection process has completed.
	/// </remarks>
	[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication == null) return;

		AzureblobSSLServerAuthenticationEventArgs e = new AzureblobSSLServerAuthenticationEventArgs();
		e.Charset = obj.GetCharset();
		e._CertEncodedB = (certEncoded);
		e._CertSubject = certSubject;
		e._CertIssuer = certIssuer;
		e._Status = status;
		e._Accept = accept[0];
		try
		{
			OnSSLServerAuthentication(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
		accept[0] = e._Accept;
	}

	/// <summary>
	///Shows the progress of the secure connection.
	/// </summary>
	/// <remarks>
	///The event is fired for informational purposes to show what is going on while the component establishes a secure connection.
	/// </remarks>
	[System.ComponentModel.Description("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireSSLStatus(string message) {
			if (OnSSLStatus == null) return;

		AzureblobSSLStatusEventArgs e = new AzureblobSSLStatusEventArgs();
		e.Charset = obj.GetCharset();
		e._Message = message;
		try
		{
			OnSSLStatus(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fired when a document starts transferring (after the headers).
	/// </summary>
	/// <remarks>
	///Direction indicates whether the transfer is an upload or a download.
	/// </remarks>
	[System.ComponentModel.Description("Fired when a document starts transferring (after the headers).")]
	public event OnStartTransferHandler OnStartTransfer;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireStartTransfer(int direction) {
			if (OnStartTransfer == null) return;

		AzureblobStartTransferEventArgs e = new AzureblobStartTransferEventArgs();
		e.Charset = obj.GetCharset();
		e._Direction = direction;
		try
		{
			OnStartTransfer(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

	/// <summary>
	///Fired while a document transfers (delivers document).
	/// </summary>
	/// <remarks>
	///Text contains part of the document as it is transferred.
	/// 
	/// Direction indicates whether the transfer is an upload or a download.
	/// </remarks>
	[System.ComponentModel.Description("Fired while a document transfers (delivers document).")]
	public event OnTransferHandler OnTransfer;
	#if (NET40 || NETSTANDARD)
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
	public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer == null) return;

		AzureblobTransferEventArgs e = new AzureblobTransferEventArgs();
		e.Charset = obj.GetCharset();
		e._Direction = direction;
		e._BytesTransferred = bytesTransferred;
		e._PercentDone = percentDone;
		e._TextB = (text);
		try
		{
			OnTransfer(this, e);
		} catch (System.Exception ex) {
			EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
			ReportEventError(cex);
			obj.SetEventError(cex);
		}
	}

private void ReportEventError(EngineException ce) {
	if(OnError != null) {
		AzureblobErrorEventArgs e = new AzureblobErrorEventArgs();
		e._ErrorCode = ce.GetCode();
		e._Description = ce.GetDescription();
		OnError(this, e);
	}
}
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnAbortCopyCompletedHandler AbortCopyCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnAddBlockCompletedHandler AddBlockCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnAddMetadataCompletedHandler AddMetadataCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnAppendBlockCompletedHandler AppendBlockCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnClearPagesCompletedHandler ClearPagesCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnCopyBlobCompletedHandler CopyBlobCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnCreateBlobCompletedHandler CreateBlobCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnCreateContainerCompletedHandler CreateContainerCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnCreateSnapshotCompletedHandler CreateSnapshotCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnDeleteBlobCompletedHandler DeleteBlobCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnDeleteContainerCompletedHandler DeleteContainerCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnGetBlobCompletedHandler GetBlobCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnGetBlobInfoCompletedHandler GetBlobInfoCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnGetContainerACLCompletedHandler GetContainerACLCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnGetContainerInfoCompletedHandler GetContainerInfoCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnGetLinkCompletedHandler GetLinkCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnGetUserDelegationKeyCompletedHandler GetUserDelegationKeyCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnLeaseCompletedHandler LeaseCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnListBlobsCompletedHandler ListBlobsCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnListBlocksCompletedHandler ListBlocksCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnListContainersCompletedHandler ListContainersCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnListPageRangesCompletedHandler ListPageRangesCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnPutBlockCompletedHandler PutBlockCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnPutBlockListCompletedHandler PutBlockListCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnPutPagesCompletedHandler PutPagesCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnSetContainerACLCompletedHandler SetContainerACLCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnUndeleteBlobCompletedHandler UndeleteBlobCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnUpdateBlobInfoCompletedHandler UpdateBlobInfoCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnUpdateMetadataCompletedHandler UpdateMetadataCompleted;
	
	/// <summary>
	///Fires when the operation completes (or fails).
	/// </summary>
	public event OnUpdatePageBlobCompletedHandler UpdatePageBlobCompleted;
	/// <summary>
	///AbortCopyCompleted event handler delegate.
	/// </summary>
	public delegate void OnAbortCopyCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///AddBlockCompleted event handler delegate.
	/// </summary>
	public delegate void OnAddBlockCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///AddMetadataCompleted event handler delegate.
	/// </summary>
	public delegate void OnAddMetadataCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///AddQueryParamCompleted event handler delegate.
	/// </summary>
	public delegate void OnAddQueryParamCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///AppendBlockCompleted event handler delegate.
	/// </summary>
	public delegate void OnAppendBlockCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///BlobList event handler delegate.
	/// </summary>
	public delegate void OnBlobListHandler(object sender, AzureblobBlobListEventArgs e);

	/// <summary>
	///BlockList event handler delegate.
	/// </summary>
	public delegate void OnBlockListHandler(object sender, AzureblobBlockListEventArgs e);

	/// <summary>
	///ClearPagesCompleted event handler delegate.
	/// </summary>
	public delegate void OnClearPagesCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///ContainerList event handler delegate.
	/// </summary>
	public delegate void OnContainerListHandler(object sender, AzureblobContainerListEventArgs e);

	/// <summary>
	///CopyBlobCompleted event handler delegate.
	/// </summary>
	public delegate void OnCopyBlobCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///CreateBlobCompleted event handler delegate.
	/// </summary>
	public delegate void OnCreateBlobCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///CreateContainerCompleted event handler delegate.
	/// </summary>
	public delegate void OnCreateContainerCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///CreateSnapshotCompleted event handler delegate.
	/// </summary>
	public delegate void OnCreateSnapshotCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///DeleteBlobCompleted event handler delegate.
	/// </summary>
	public delegate void OnDeleteBlobCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///DeleteContainerCompleted event handler delegate.
	/// </summary>
	public delegate void OnDeleteContainerCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///EndTransfer event handler delegate.
	/// </summary>
	public delegate void OnEndTransferHandler(object sender, AzureblobEndTransferEventArgs e);

	/// <summary>
	///Error event handler delegate.
	/// </summary>
	public delegate void OnErrorHandler(object sender, AzureblobErrorEventArgs e);

	/// <summary>
	///FragmentComplete event handler delegate.
	/// </summary>
	public delegate void OnFragmentCompleteHandler(object sender, AzureblobFragmentCompleteEventArgs e);

	/// <summary>
	///GetBlobCompleted event handler delegate.
	/// </summary>
	public delegate void OnGetBlobCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///GetBlobInfoCompleted event handler delegate.
	/// </summary>
	public delegate void OnGetBlobInfoCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///GetContainerACLCompleted event handler delegate.
	/// </summary>
	public delegate void OnGetContainerACLCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///GetContainerInfoCompleted event handler delegate.
	/// </summary>
	public delegate void OnGetContainerInfoCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///GetLinkCompleted event handler delegate.
	/// </summary>
	public delegate void OnGetLinkCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///GetUserDelegationKeyCompleted event handler delegate.
	/// </summary>
	public delegate void OnGetUserDelegationKeyCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///Header event handler delegate.
	/// </summary>
	public delegate void OnHeaderHandler(object sender, AzureblobHeaderEventArgs e);

	/// <summary>
	///LeaseCompleted event handler delegate.
	/// </summary>
	public delegate void OnLeaseCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///ListBlobsCompleted event handler delegate.
	/// </summary>
	public delegate void OnListBlobsCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///ListBlocksCompleted event handler delegate.
	/// </summary>
	public delegate void OnListBlocksCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///ListContainersCompleted event handler delegate.
	/// </summary>
	public delegate void OnListContainersCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///ListPageRangesCompleted event handler delegate.
	/// </summary>
	public delegate void OnListPageRangesCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///Log event handler delegate.
	/// </summary>
	public delegate void OnLogHandler(object sender, AzureblobLogEventArgs e);

	/// <summary>
	///MetadataList event handler delegate.
	/// </summary>
	public delegate void OnMetadataListHandler(object sender, AzureblobMetadataListEventArgs e);

	/// <summary>
	///PrefixList event handler delegate.
	/// </summary>
	public delegate void OnPrefixListHandler(object sender, AzureblobPrefixListEventArgs e);

	/// <summary>
	///Progress event handler delegate.
	/// </summary>
	public delegate void OnProgressHandler(object sender, AzureblobProgressEventArgs e);

	/// <summary>
	///PutBlockCompleted event handler delegate.
	/// </summary>
	public delegate void OnPutBlockCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///PutBlockListCompleted event handler delegate.
	/// </summary>
	public delegate void OnPutBlockListCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///PutPagesCompleted event handler delegate.
	/// </summary>
	public delegate void OnPutPagesCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///SSLServerAuthentication event handler delegate.
	/// </summary>
	public delegate void OnSSLServerAuthenticationHandler(object sender, AzureblobSSLServerAuthenticationEventArgs e);

	/// <summary>
	///SSLStatus event handler delegate.
	/// </summary>
	public delegate void OnSSLStatusHandler(object sender, AzureblobSSLStatusEventArgs e);

	/// <summary>
	///SendCustomRequestCompleted event handler delegate.
	/// </summary>
	public delegate void OnSendCustomRequestCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///SetContainerACLCompleted event handler delegate.
	/// </summary>
	public delegate void OnSetContainerACLCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///StartTransfer event handler delegate.
	/// </summary>
	public delegate void OnStartTransferHandler(object sender, AzureblobStartTransferEventArgs e);

	/// <summary>
	///Transfer event handler delegate.
	/// </summary>
	public delegate void OnTransferHandler(object sender, AzureblobTransferEventArgs e);

	/// <summary>
	///UndeleteBlobCompleted event handler delegate.
	/// </summary>
	public delegate void OnUndeleteBlobCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///UpdateBlobInfoCompleted event handler delegate.
	/// </summary>
	public delegate void OnUpdateBlobInfoCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///UpdateMetadataCompleted event handler delegate.
	/// </summary>
	public delegate void OnUpdateMetadataCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);

	/// <summary>
	///UpdatePageBlobCompleted event handler delegate.
	/// </summary>
	public delegate void OnUpdatePageBlobCompletedHandler(object sender, AzureblobAsyncCompletedEventArgs e);
#endregion
	/// <summary>
	///Gets or sets an object that can be used to synchronize access to this component.
	/// </summary>
	[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }
	/// <summary>
	///The Azure access key to use for authentication.
	/// </summary>
	/// <remarks>
	///Set this property to an Azure storage account access key value as obtained from the Azure developer portal.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The Azure access key to use for authentication.")]
	[System.ComponentModel.DefaultValue("")]
	public string AccessKey
	{
		get {
			try {
				return obj.GetAccessKey();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetAccessKey(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A collection of access policies.
	/// </summary>
	/// <remarks>
	///The following fields are available:
	/// <ul>
	/// <li>Id</li>
	/// <li>Start</li>
	/// <li>Expiry</li>
	/// <li>Permissions</li>
	/// </ul>
	/// </remarks>
	/// <remarks>The collection cannot be assigned to directly, but its elements can be accessed as usual. The list is empty if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A collection of access policies.")]
	public AzureAccessPolicyList AccessPolicies{
		get {
			try {
				return new AzureAccessPolicyList(obj.GetAccessPolicies(), false);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The Azure storage account name.
	/// </summary>
	/// <remarks>
	///Set this property to the name of the account that all requests will be directed to.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The Azure storage account name.")]
	[System.ComponentModel.DefaultValue("")]
	public string Account
	{
		get {
			try {
				return obj.GetAccount();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetAccount(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///OAuth 2.0 Authorization Token.
	/// </summary>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("OAuth 2.0 Authorization Token.")]
	[System.ComponentModel.DefaultValue("")]
	public string Authorization
	{
		get {
			try {
				return obj.GetAuthorization();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetAuthorization(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The data that was downloaded, or that should be uploaded.
	/// </summary>
	/// <remarks>
	///After a successful call to GetBlob, this member will contain the blob data.
	/// 
	/// To upload a blob, set this member to the data to be uploaded, and call CreateBlob.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
	public byte[] BlobDataB
	{
		get {
			try {
				return obj.GetBlobData();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetBlobData((value != null) ? (byte[])value.Clone() : null);
			}
			catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The data that was downloaded, or that should be uploaded.
	/// </summary>
	/// <remarks>
	///After a successful call to GetBlob, this member will contain the blob data.
	/// 
	/// To upload a blob, set this member to the data to be uploaded, and call CreateBlob.
	/// </remarks>
	[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.DefaultValue("")]
	public string BlobData
	{
		get {
			try {
				return TextEncoding.GetString(obj.GetBlobData(), obj.GetCharset());
			} catch(EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetBlobData(TextEncoding.GetBytes(value, obj.GetCharset()));
			}
			catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	public void SetBlobData(byte[] value, int offset, int length) {
		try {
			obj.SetBlobData(ByteArrayHelper.CopyRange(value, offset, length));
		}
		catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}

	/// <summary>
	///The delimiter string to use when listing blobs.
	/// </summary>
	/// <remarks>
	///Blobs may have a virtual directory path (e.g. dir1/dir2/myblob). To specify the delimiter, set BlobDelimiter to the desired value and use ListBlobs to initiate the request.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The delimiter string to use when listing blobs.")]
	[System.ComponentModel.DefaultValue("")]
	public string BlobDelimiter
	{
		get {
			try {
				return obj.GetBlobDelimiter();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetBlobDelimiter(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A marker indicating what page of blobs to return next.
	/// </summary>
	/// <remarks>
	///Initially, this property should be empty. When the last page of blobs (or the only page in the case of small data sets) is returned, the <see cref="BlobMarker"/> will be returned empty by the server as well. 
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A marker indicating what page of blobs to return next.")]
	[System.ComponentModel.DefaultValue("")]
	public string BlobMarker
	{
		get {
			try {
				return obj.GetBlobMarker();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetBlobMarker(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A collection of blobs.
	/// </summary>
	/// <remarks>
	///This collection will be populated by the ListBlobs method.
	/// To specify any filtering options please specify any of BlobDelimiter, Prefix, or BlobMarker.
	/// 
	/// The following fields are available on this collection:
	/// 
	/// <ul>
	/// <li>Name</li>
	/// <li>Container</li>
	/// <li>BlobType</li>
	/// <li>Snapshot</li>
	/// <li>ContentLength</li>
	/// <li>ContentType</li>
	/// <li>CreatedTime</li>
	/// <li>ModifiedTime</li>
	/// <li>ETag</li>
	/// <li>SoftDeleted</li>
	/// <li>IsLeased</li>
	/// <li>LeaseState</li>
	/// </ul>
	/// </remarks>
	/// <remarks>The collection cannot be assigned to directly, but its elements can be accessed as usual. The list is empty if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A collection of blobs.")]
	public AzureBlobBlobList Blobs{
		get {
			try {
				return new AzureBlobBlobList(obj.GetBlobs(), false);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A collection of blocks.
	/// </summary>
	/// <remarks>
	///This collection will be populated by the ListBlocks method.
	/// </remarks>
	/// <remarks>The collection cannot be assigned to directly, but its elements can be accessed as usual. The list is empty if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A collection of blocks.")]
	public AzureBlobBlockList Blocks{
		get {
			try {
				return new AzureBlobBlockList(obj.GetBlocks(), false);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Selects a container.
	/// </summary>
	/// <remarks>
	///Set this property to specify the container that requests will be directed to.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Selects a container.")]
	[System.ComponentModel.DefaultValue("")]
	public string Container
	{
		get {
			try {
				return obj.GetContainer();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetContainer(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A marker indicating what page of containers to return next.
	/// </summary>
	/// <remarks>
	///Initially, this property should be empty.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A marker indicating what page of containers to return next.")]
	[System.ComponentModel.DefaultValue("")]
	public string ContainerMarker
	{
		get {
			try {
				return obj.GetContainerMarker();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetContainerMarker(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A collection of containers.
	/// </summary>
	/// <remarks>
	///This collection will be populated by the ListContainers method.
	/// To specify any filtering options please specify any of ContainerMarker and Prefix.
	/// 
	/// The following fields are available:
	/// <ul>
	/// <li>Name</li>
	/// <li>ModifiedTime</li>
	/// <li>ETag</li>
	/// <li>IsLeased</li>
	/// <li>LeaseState</li>
	/// </ul>
	/// </remarks>
	/// <remarks>The collection cannot be assigned to directly, but its elements can be accessed as usual. The list is empty if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A collection of containers.")]
	public AzureBlobContainerList Containers{
		get {
			try {
				return new AzureBlobContainerList(obj.GetContainers(), true);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The encryption algorithm.
	/// </summary>
	/// <remarks>
	///This setting specifies the symmetric encryption algorithm. Supported values include:
	/// <ul>
	/// <li>AES = 0 (default)</li>
	/// </ul>
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The encryption algorithm.")]
	[System.ComponentModel.DefaultValue(AzureblobEncryptionAlgorithms.eaAES)]
	public AzureblobEncryptionAlgorithms EncryptionAlgorithm
	{
		get {
			try {
				return (AzureblobEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetEncryptionAlgorithm((int)value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The encryption password.
	/// </summary>
	/// <remarks>
	///This setting sets the password used by the cryptographic engine for encryption or decryption.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The encryption password.")]
	[System.ComponentModel.DefaultValue("")]
	public string EncryptionPassword
	{
		get {
			try {
				return obj.GetEncryptionPassword();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetEncryptionPassword(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get {
			try {
				FirewallSettings retval = obj.GetFirewall();
				return (retval == null) ? null : new Firewall(retval);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetFirewall((value == null) ? null : value.Unwrap());
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	#if (!CompactFramework)
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
		private bool ShouldSerializeFirewall() {
		return (this.Firewall != null);
	}
	/// <summary>
	///The current status of the component.
	/// </summary>
	/// <remarks>This property is read-only and cannot be assigned to.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The current status of the component.")]
	[System.ComponentModel.DefaultValue(true)]
	public bool Idle
	{
		get {
			try {
				return obj.GetIdle();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The lease Id to include when making requests.
	/// </summary>
	/// <remarks>
	///A lease may be obtained using <see cref="Lease">Lease</see>, or by setting the LeaseId.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The lease Id to include when making requests.")]
	[System.ComponentModel.DefaultValue("")]
	public string LeaseId
	{
		get {
			try {
				return obj.GetLeaseId();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetLeaseId(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The location of the local file.
	/// </summary>
	/// <remarks>
	///Set this property to name the file that should be uploaded (to CreateBlob) or to which
	/// a downloaded blob should be saved (GetBlob).
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The location of the local file.")]
	[System.ComponentModel.DefaultValue("")]
	public string LocalFile
	{
		get {
			try {
				return obj.GetLocalFile();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetLocalFile(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
	/// </summary>
	/// <remarks>
	///This is useful for specifying which of your local IPs to use, in case you have multiple IPs (or NICs).
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[System.ComponentModel.DefaultValue("")]
	public string LocalHost
	{
		get {
			try {
				return obj.GetLocalHost();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetLocalHost(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A collection of metadata items.
	/// </summary>
	/// <remarks>
	///See Also: 
	/// 
	/// OnMetadataList event
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A collection of metadata items.")]
	public AzureMetadataList Metadata{
		get {
			try {
				return new AzureMetadataList(obj.GetMetadata(), false);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Other headers as determined by the user (optional).
	/// </summary>
	/// <remarks>
	///Please note that the headers need to be formatted according to the HTTP protocol. 
	/// Use new lines to separate consecutive headers in the same string and be sure to include 
	/// the correct header names.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Other headers as determined by the user (optional).")]
	[System.ComponentModel.DefaultValue("")]
	public string OtherHeaders
	{
		get {
			try {
				return obj.GetOtherHeaders();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetOtherHeaders(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Whether to overwrite the local file, or remote blob.
	/// </summary>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Whether to overwrite the local file, or remote blob.")]
	[System.ComponentModel.DefaultValue(false)]
	public bool Overwrite
	{
		get {
			try {
				return obj.GetOverwrite();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetOverwrite(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A collection of page range items.
	/// </summary>
	/// <remarks>
	///The collection is populated by a successful call to <see cref="ListPageRanges">ListPageRanges</see>.
	///The following fields are available for access:
	/// <list type="bullet">
	/// <item>Start</item>
	/// <item>End</item>
	/// <item>IsCleared</item>
	/// </list>
	/// </remarks>
	/// <remarks>The collection cannot be assigned to directly, but its elements can be accessed as usual. The list is empty if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A collection of page range items.")]
	public AzureRangeList PageRanges{
		get {
			try {
				return new AzureRangeList(obj.GetPageRanges(), true);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Collection of headers returned from the last request.
	/// </summary>
	/// <remarks>
	///This collection is populated with headers returned by the server in the last request the component
	/// has issued.
	/// 
	/// <ul>
	/// <li>
	/// <b>Field</b> Contains header name (as returned by server),
	/// </li>
	/// <li>
	/// <b>Value</b> Contains header value, as returned by server.
	/// </li>
	/// </ul>
	/// </remarks>
	/// <remarks>This collection cannot be assigned to directly, but its elements can be accessed as usual. The value is an empty list if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Collection of headers returned from the last request.")]
	public HeaderList ParsedHeaders{
		get {
			try {
				return new HeaderList(obj.GetParsedHeaders(), true);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A prefix used to restrict the results returned when listing blobs or containers.
	/// </summary>
	/// <remarks>
	///<p>Only blobs or containers beginning with the specified Prefix will be returned by ListBlobs or ListContainers.</p>
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A prefix used to restrict the results returned when listing blobs or containers.")]
	[System.ComponentModel.DefaultValue("")]
	public string Prefix
	{
		get {
			try {
				return obj.GetPrefix();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetPrefix(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A set of properties related to proxy access.")]
	public Proxy Proxy {
		get {
			try {
				ProxyCredential retval = obj.GetProxy();
				return (retval == null) ? null : new Proxy(retval);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetProxy((value == null) ? null : value.Unwrap());
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	#if (!CompactFramework)
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
		private bool ShouldSerializeProxy() {
		return (this.Proxy != null);
	}
	/// <summary>
	///Additional query parameters to be included in the request.
	/// </summary>
	/// <remarks>The collection cannot be assigned to directly, but its elements can be accessed as usual. The list is empty if there are no items to return.</remarks> 
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Additional query parameters to be included in the request.")]
	public QueryParamList QueryParams{
		get {
			try {
				return new QueryParamList(obj.GetQueryParams(), false);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The range of bytes to request.
	/// </summary>
	/// <remarks>
	///Use Range to request a partial blob. The format of Range should follow the HTTP/1.1 specification's Range header format. 
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The range of bytes to request.")]
	[System.ComponentModel.DefaultValue("")]
	public string Range
	{
		get {
			try {
				return obj.GetRange();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetRange(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///The blob snapshot to make requests against.
	/// </summary>
	/// <remarks>
	///Take the name of the snapshot from the CreateSnapshot method and set this member to it to make requests against that snapshot.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The blob snapshot to make requests against.")]
	[System.ComponentModel.DefaultValue("")]
	public string Snapshot
	{
		get {
			try {
				return obj.GetSnapshot();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetSnapshot(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
	/// </summary>
	/// <remarks>
	///If the certificate provided by the server during the SSL/TLS handshake exactly matches the certificate supplied in this property, it will 
	/// be accepted and the connection process will continue. 
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		get {
			try {
				CertificateData retval = obj.GetSSLAcceptServerCert();
				return (retval == null) ? null : new Certificate(retval);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetSSLAcceptServerCert((value == null) ? null : value.Unwrap());
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	#if (!CompactFramework)
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
		private bool ShouldSerializeSSLAcceptServerCert() {
		return SSLAcceptServerCert != null;
	}
	/// <summary>
	///The certificate to be used during SSL negotiation.
	/// </summary>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		get {
			try {
				CertificateData retval = obj.GetSSLCert();
				return (retval == null) ? null : new Certificate(retval);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetSSLCert((value == null) ? null : value.Unwrap());
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	#if (!CompactFramework)
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
		private bool ShouldSerializeSSLCert() {
		return SSLCert != null;
	}
	/// <summary>
	///The server certificate for the last established connection.
	/// </summary>
	/// <remarks>
	///This property holds the server certificate for the most recently established connection.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
			try {
				CertificateData retval = obj.GetSSLServerCert();
				return (retval == null) ? null : new Certificate(retval);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	#if (!CompactFramework)
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	#endif
		private bool ShouldSerializeSSLServerCert() {
		return false;
	}
	/// <summary>
	///The byte offset from which to resume the upload or download.
	/// </summary>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("The byte offset from which to resume the upload or download.")]
	[System.ComponentModel.DefaultValue(0L)]
	public long StartByte
	{
		get {
			try {
				return obj.GetStartByte();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetStartByte(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///A timeout for the component.
	/// </summary>
	/// <remarks>
	///This property includes a timeout (in seconds) for the component.
	/// </remarks>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("A timeout for the component.")]
	[System.ComponentModel.DefaultValue(60)]
	public int Timeout
	{
		get {
			try {
				return obj.GetTimeout();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetTimeout(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Whether to use SSL/TLS when connecting.
	/// </summary>
	[System.ComponentModel.Category("AzureBlob")]
	[System.ComponentModel.Description("Whether to use SSL/TLS when connecting.")]
	[System.ComponentModel.DefaultValue(true)]
	public bool UseSSL
	{
		get {
			try {
				return obj.GetUseSSL();
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
		set {
			try {
				obj.SetUseSSL(value);
			} catch (EngineException ex) {
				throw new ZenleRixAzureblobException(ex);
			}
		}
	}

	/// <summary>
	///Aborts a copy operation.
	/// </summary>
	public void AbortCopy(string destBlob, string copyId) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.AbortCopy(destBlob, copyId);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task AbortCopyAsync(string destBlob, string copyId) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "AbortCopyAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.AbortCopy(destBlob, copyId);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (AbortCopyCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AbortCopyCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Adds a new block into an existing block blob, or stores a block in storage for a future commit.
	/// </summary>
	public void AddBlock(string id, int blockListType) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.AddBlock(id, blockListType);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task AddBlockAsync(string id, int blockListType) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "AddBlockAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.AddBlock(id, blockListType);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (AddBlockCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AddBlockCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Add a metadata name-value pair.
	/// </summary>
	/// <remarks>
	///Use this method to add metadata name-value pairs to be passed with a request.
	/// </remarks>
	public void AddMetadata(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.AddMetadata(name, value);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task AddMetadataAsync(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "AddMetadataAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.AddMetadata(name, value);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (AddMetadataCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AddMetadataCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Add a query parameter name-value pair.
	/// </summary>
	/// <remarks>
	///Use this method to add query name-value pairs to be passed with a request.
	/// </remarks>
	public void AddQueryParam(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.AddQueryParam(name, value);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task AddQueryParamAsync(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "AddQueryParamAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.AddQueryParam(name, value);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (AddQueryParamCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AddQueryParamCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Adds specified bytes to the end of an existing append blob.
	/// </summary>
	public void AppendBlock(string appendBlob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.AppendBlock(appendBlob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task AppendBlockAsync(string appendBlob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "AppendBlockAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.AppendBlock(appendBlob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (AppendBlockCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				AppendBlockCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Clear a range from an existing page blob.
	/// </summary>
	public void ClearPages(string pageBlob, long byteOffset, long pageCount) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.ClearPages(pageBlob, byteOffset, pageCount);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task ClearPagesAsync(string pageBlob, long byteOffset, long pageCount) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "ClearPagesAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.ClearPages(pageBlob, byteOffset, pageCount);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (ClearPagesCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ClearPagesCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Sets a configuration setting for the component.
	/// </summary>
	/// <remarks>
	///Config is used to set and retrieve component configuration settings.
	/// </remarks>
	public string Config(string configurationString) {
		if(configurationString == "NodeID") return NodeInfo.GetNodeId();
		if(configurationString == "BuildInfo") return "20.0.8223";
		if(configurationString == "MajorVersion") return "20";
		if(configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(34, typeof(Azureblob), rtk, "");
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			return obj.Config(configurationString);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}

	/// <summary>
	///Copies a blob or snapshot.
	/// </summary>
	public string CopyBlob(string srcBlob, string destBlob, string destContainer) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			return obj.CopyBlob(srcBlob, destBlob, destContainer);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task<string> CopyBlobAsync(string srcBlob, string destBlob, string destContainer) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "CopyBlobAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		string retval = null;
		EngineException ex = null;
		try {
			retval = obj.CopyBlob(srcBlob, destBlob, destContainer);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (CopyBlobCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CopyBlobCompleted(this, e);
			}
		}
		return retval;
			}
		);
	}

	/// <summary>
	///Creates or updates a blob.
	/// </summary>
	/// <remarks>
	///The blob content is provided in the BlobData property or using the LocalFile.
	///To create a page blob, pass the size parameter.
	///</remarks>
	public void CreateBlob(string blob, int blobType, long pageBlobSize) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.CreateBlob(blob, blobType, pageBlobSize);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task CreateBlobAsync(string blob, int blobType, long pageBlobSize) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "CreateBlobAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.CreateBlob(blob, blobType, pageBlobSize);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (CreateBlobCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CreateBlobCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Creates a new container under the specified account.
	/// </summary>
	public void CreateContainer() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.CreateContainer();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task CreateContainerAsync() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "CreateContainerAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.CreateContainer();
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (CreateContainerCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CreateContainerCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Creates a snapshot of the blob and returns a new, read-only (immutable) version of the given blob. 
	/// </summary>
	public string CreateSnapshot(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			return obj.CreateSnapshot(blob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task<string> CreateSnapshotAsync(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "CreateSnapshotAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		string retval = null;
		EngineException ex = null;
		try {
			retval = obj.CreateSnapshot(blob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (CreateSnapshotCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				CreateSnapshotCompleted(this, e);
			}
		}
		return retval;
			}
		);
	}

	/// <summary>
	///Marks the specified blob or snapshot for deletion.
	/// </summary>
	public void DeleteBlob(string blob, int deleteAction) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.DeleteBlob(blob, deleteAction);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task DeleteBlobAsync(string blob, int deleteAction) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "DeleteBlobAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.DeleteBlob(blob, deleteAction);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (DeleteBlobCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				DeleteBlobCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Marks the specified container for deletion.
	/// </summary>
	public void DeleteContainer() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.DeleteContainer();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task DeleteContainerAsync() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "DeleteContainerAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.DeleteContainer();
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (DeleteContainerCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				DeleteContainerCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Downloads a blob.
	/// </summary>
	/// <remarks>
	///The blob data will be written to LocalFile if set, and is also available in the BlobData property.
	///</remarks>
	public void GetBlob(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.GetBlob(blob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task GetBlobAsync(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "GetBlobAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.GetBlob(blob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (GetBlobCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetBlobCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Gets properties of a blob without including the content in the response.
	/// </summary>
	public void GetBlobInfo(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.GetBlobInfo(blob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task GetBlobInfoAsync(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "GetBlobInfoAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.GetBlobInfo(blob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (GetBlobInfoCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetBlobInfoCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Gets the ACL for the specified container.
	/// </summary>
	public int GetContainerACL() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			return obj.GetContainerACL();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task<int> GetContainerACLAsync() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "GetContainerACLAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		int retval = 0;
		EngineException ex = null;
		try {
			retval = obj.GetContainerACL();
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (GetContainerACLCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetContainerACLCompleted(this, e);
			}
		}
		return retval;
			}
		);
	}

	/// <summary>
	///Gets properties of a container without including the metadata or list of blobs in the response.
	/// </summary>
	public void GetContainerInfo() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.GetContainerInfo();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task GetContainerInfoAsync() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "GetContainerInfoAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.GetContainerInfo();
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (GetContainerInfoCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetContainerInfoCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Creates a read URL to the given blob which can be used to directly (anonymously) access the blob.
	/// </summary>
	/// <remarks>
	///The startTime and expiryTime options are optional, but when used makes the permissions valid only during the specified time interval.
	/// </remarks>
	public string GetLink(string blob, string permissions, string startTime, string expiryTime) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			return obj.GetLink(blob, permissions, startTime, expiryTime);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task<string> GetLinkAsync(string blob, string permissions, string startTime, string expiryTime) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "GetLinkAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		string retval = null;
		EngineException ex = null;
		try {
			retval = obj.GetLink(blob, permissions, startTime, expiryTime);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (GetLinkCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetLinkCompleted(this, e);
			}
		}
		return retval;
			}
		);
	}

	/// <summary>
	///Gets a user delegation key for the given time interval.
	/// </summary>
	public void GetUserDelegationKey(string startTime, string expiryTime) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.GetUserDelegationKey(startTime, expiryTime);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task GetUserDelegationKeyAsync(string startTime, string expiryTime) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "GetUserDelegationKeyAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.GetUserDelegationKey(startTime, expiryTime);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (GetUserDelegationKeyCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				GetUserDelegationKeyCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Interrupt the current operation.
	/// </summary>
	public void Interrupt() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.Interrupt();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}

	/// <summary>
	///Establish or manage a lease on a blob.
	/// </summary>
	public void Lease(string blob, int leaseAction, string newLeaseId, int duration) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.Lease(blob, leaseAction, newLeaseId, duration);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task LeaseAsync(string blob, int leaseAction, string newLeaseId, int duration) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "LeaseAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.Lease(blob, leaseAction, newLeaseId, duration);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (LeaseCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				LeaseCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Lists blobs in a container.
	/// </summary>
	/// <remarks>
	///Use the Blobs collection to obtain the results after a successful call.
	///If there is more data to return, the continuation value is available at <code>BlobMarker</code>.
	/// </remarks>
	public void ListBlobs() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.ListBlobs();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task ListBlobsAsync() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "ListBlobsAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.ListBlobs();
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (ListBlobsCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListBlobsCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Retrieves the list of blocks that have been uploaded as part of a blob block.
	/// </summary>
	/// <remarks>
	///Use the Blocks collection to obtain the results after a successful call.
	///</remarks>
	public void ListBlocks(string blockBlob, int blockListType) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.ListBlocks(blockBlob, blockListType);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task ListBlocksAsync(string blockBlob, int blockListType) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "ListBlocksAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.ListBlocks(blockBlob, blockListType);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (ListBlocksCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListBlocksCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Lists containers under an account.
	/// </summary>
	/// <remarks>
	///Use the Containers collection to obtain the results after a successful call.
	/// </remarks>
	public void ListContainers() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.ListContainers();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task ListContainersAsync() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "ListContainersAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.ListContainers();
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (ListContainersCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListContainersCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Fetches information about all valid page ranges for the given Page Blob.
	/// </summary>
	/// <remarks>
	///Use the PageRanges collection to obtain the results after a successful call.
	///</remarks>
	public void ListPageRanges(string pageBlob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.ListPageRanges(pageBlob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task ListPageRangesAsync(string pageBlob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "ListPageRangesAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.ListPageRanges(pageBlob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (ListPageRangesCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				ListPageRangesCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Creates a new block within an existing block blob.
	/// </summary>
	public string PutBlock(string blockBlob, string blockId) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			return obj.PutBlock(blockBlob, blockId);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task<string> PutBlockAsync(string blockBlob, string blockId) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "PutBlockAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		string retval = null;
		EngineException ex = null;
		try {
			retval = obj.PutBlock(blockBlob, blockId);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (PutBlockCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				PutBlockCompleted(this, e);
			}
		}
		return retval;
			}
		);
	}

	/// <summary>
	///Commits a block list to a block blob.
	/// </summary>
	public void PutBlockList(string blockBlob, string blockList) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.PutBlockList(blockBlob, blockList);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task PutBlockListAsync(string blockBlob, string blockList) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "PutBlockListAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.PutBlockList(blockBlob, blockList);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (PutBlockListCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				PutBlockListCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Writes a page into an existing page blob.
	/// </summary>
	/// <remarks>
	/// The content to write to the page blob should be set in the BlobData member. 
	///</remarks>
	public void PutPages(string pageBlob, long writeOffset) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.PutPages(pageBlob, writeOffset);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task PutPagesAsync(string pageBlob, long writeOffset) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "PutPagesAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.PutPages(pageBlob, writeOffset);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (PutPagesCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				PutPagesCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Reset the component.
	/// </summary>
	public void Reset() {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.Reset();
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}

	/// <summary>
	///Sends a custom request to the server.
	/// </summary>
	public void SendCustomRequest(string httpMethod, string blob, string requestBody) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.SendCustomRequest(httpMethod, blob, requestBody);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task SendCustomRequestAsync(string httpMethod, string blob, string requestBody) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "SendCustomRequestAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.SendCustomRequest(httpMethod, blob, requestBody);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (SendCustomRequestCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				SendCustomRequestCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Set the container ACL.
	/// </summary>
	public void SetContainerACL(int publicAccess) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.SetContainerACL(publicAccess);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task SetContainerACLAsync(int publicAccess) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "SetContainerACLAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.SetContainerACL(publicAccess);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (SetContainerACLCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				SetContainerACLCompleted(this, e);
			}
		}
			}
		);
	}

	public void SetDownloadStream(System.IO.Stream downloadStream)
	{
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}

	public void SetUploadStream(System.IO.Stream uploadStream)
	{
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}

	/// <summary>
	///Undeletes the specified soft deleted blob.
	/// </summary>
	public void UndeleteBlob(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.UndeleteBlob(blob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task UndeleteBlobAsync(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "UndeleteBlobAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.UndeleteBlob(blob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (UndeleteBlobCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UndeleteBlobCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Sets metadata headers on a blob without affecting the blob content.
	/// </summary>
	public void UpdateBlobInfo(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.UpdateBlobInfo(blob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task UpdateBlobInfoAsync(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "UpdateBlobInfoAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.UpdateBlobInfo(blob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (UpdateBlobInfoCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UpdateBlobInfoCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Sets metadata on a blob or container without affecting its content.
	/// </summary>
	public void UpdateMetadata(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.UpdateMetadata(blob);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task UpdateMetadataAsync(string blob) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "UpdateMetadataAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.UpdateMetadata(blob);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (UpdateMetadataCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UpdateMetadataCompleted(this, e);
			}
		}
			}
		);
	}

	/// <summary>
	///Resize a page blob.
	/// </summary>
	/// <remarks>
	///This method updates properties associated with a page blob.
	///</remarks>
	public void UpdatePageBlob(string pageBlob, long newSize, int sequenceNumAction, long newSequenceNum) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		try {
			obj.UpdatePageBlob(pageBlob, newSize, sequenceNumAction, newSequenceNum);
		} catch (EngineException ex) {
			throw new ZenleRixAzureblobException(ex);
		}
	}


	public System.Threading.Tasks.Task UpdatePageBlobAsync(string pageBlob, long newSize, int sequenceNumAction, long newSequenceNum) {
		if (!rtk_pass) { DoLicenseCheck();	rtk_pass = true; }
		if (this.asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		this.asyncMethodName = "UpdatePageBlobAsync";
		return System.Threading.Tasks.Task.Run(
			() => {
		EngineException ex = null;
		try {
			obj.UpdatePageBlob(pageBlob, newSize, sequenceNumAction, newSequenceNum);
		} catch (EngineException _ex) {
			ex = _ex;
		} finally {
			asyncMethodName = "";
			if (UpdatePageBlobCompleted != null) {
				AzureblobAsyncCompletedEventArgs e = new AzureblobAsyncCompletedEventArgs();
				if (ex != null) {
					e._ErrorCode = ex.GetCode();
					e._Description = ex.GetDescription();
				}
				UpdatePageBlobCompleted(this, e);
			}
		}
			}
		);
	}


}

}
