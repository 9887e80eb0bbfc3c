/*
 * Wraps a ComponentCore engine as a designer-aware .NET component for Google Drive work. Every
 * property getter and setter forwards to the engine, and any EngineException it throws is rethrown
 * as ZenleRixGoogledriveException. Each operation method first runs a license check that happens
 * once per instance (tracked by rtk_pass). It then calls the engine either on the caller's thread
 * or, in its Async form, on a Task.Run worker guarded by asyncMethodName so that only one async
 * call runs at a time. Engine failures in the Async forms do not fault the returned task; they
 * reach the caller through the error code and description of the matching Completed event. The
 * public Fire methods raise .NET events from plain arguments, and a handler exception is wrapped
 * with code -1 and handed back to the engine through SetEventError.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using App.Crypto;
using SharedCore;

namespace nsoftware.ZenleRix {
/// <summary>
///   The Googledrive component can be used to do CRUD operations on Google Drive, as well as list changes and do operations with Shared Drives.
/// </summary>
/// <remarks>
///   <para>Google Drive is a file storage and synchronization service offered by Google. The service enables users to store files, share them, edit documents, and more. Manipulation of resources (files and folders) is made possible with the Google Drive REST API. The API enables users to get and list information about resources, download and upload resources, update document content, trash/untrash resources, delete resources, create folders, share resources, copy resources, etc.</para><para>Google Drive has many useful features which the Googledrive component implements. The ListChildren and ListResources methods allow the user to view information about all of the resources in a folder, or across all root folders, orphan resources, and subfolders, respectively. The user may then select a resource and get information about it through the GetResourceInfo method, upload or download it through the UploadFile or DownloadFile method, move it to a new location via MoveResource, or delete/trash it with the DeleteResource or and TrashResource method. Additionally, user permissions can be exercised on the resource, such as getting information about a permission, or updating it via UpdatePermissions. Furthermore, resources can be copied to other parts of the account via CopyResource, or removed from given parents or added/removed to new parents via AddParents and RemoveParents, respectively. In addition, changes to the account can be listed by using ListChanges, and Shared Drives can have members listed with ListPermissions, members added with AddSharedDriveMember, removed with RemoveSharedDriveMember or updated with UpdateSharedDriveMember. The component also provides many configuration options such as resumable uploads via UseResumableUpload, encryption via EncryptionPassword and EncryptionAlgorithm.</para>
///   <para>To use, set the local file's location via the LocalFile property and set Overwrite to true if the file should be overwritten. Next, set the component's Authorization property with the OAuth 2.0 access token. Lastly, call the DownloadFile method with the resource ID of the file you want to download. You may receive status updates on the download progress through the OnTransfer event, which fires repeatedly during the transfer, and the OnStartTransfer and OnEndTransfer events, which fire at the beginning and end of the transfer, respectively.</para>
/// </remarks>
public class Googledrive : System.ComponentModel.Component, ICloudComponent5, IAsyncComponent, IComponentConfig {
	static Googledrive() {
	}



	/// <summary>
	/// Chains with an empty key, so the key branch of the string constructor is skipped and
	/// rtk_pass stays false. The license check then waits until the first method that tests
	/// rtk_pass, or Config with a setting other than its four early answers.
	/// </summary>
	public Googledrive() : this("") {
	}
	/// <summary>
	/// Constructor chaining runs the whole string constructor, with an empty key, before uiContext
	/// is assigned, so the engine and its defaults already exist at that point.
	/// </summary>
	public Googledrive(object context) : this("") {
		uiContext = context;
	}

	/// <summary>
	/// Holds the name of the Async method whose worker is still running, or "" when none is. Each
	/// Async method throws InvalidOperationException while it is non-empty, sets it before starting
	/// its worker, and the worker clears it in a finally block. Blocking methods, Interrupt, Reset
	/// and the property accessors never look at it.
	/// </summary>
	private string asyncMethodName = "";
	#region Fields
	/// <summary>
	/// Engine that holds every setting and result. This class keeps no copies of property values,
	/// so whatever is written through a property stays on the engine for later operation calls.
	/// </summary>
	private ComponentCore obj;
	/// <summary>
	/// Lock object created once per instance and given to the ComponentCore constructor. SyncRoot
	/// reads and writes through the engine rather than through this field.
	/// </summary>
	private object syncObj;
	#endregion
	
	#region Ctors / Dtor
	/// <summary>
	/// Creates the lock object and the engine, then pushes the starting values. An EngineException
	/// during this setup is swallowed, so construction does not throw one. A non-empty rtk is
	/// stored and checked at once; a null or empty rtk leaves the check to the first guarded
	/// method.
	/// </summary>
	public Googledrive(string rtk) {
		
		try {
			syncObj = new object();
			obj = new ComponentCore(this, syncObj);
			
			// Initialize member variables
			obj.SetAuthorization("");
			obj.SetEncryptionAlgorithm(0);
			// The empty LocalFile and Authorization and the false Overwrite match the DefaultValue
			// attributes on those properties, so the designer treats an untouched instance as
			// unchanged.
			obj.SetLocalFile("");
			obj.SetOverwrite(false);
			// 60 matches DefaultValue(60) on the Timeout property, so a fresh instance does not
			// serialize a Timeout value.
			obj.SetTimeout(60);
			
			
		}
		catch (EngineException) {
		}
		
		// Only a non-empty key triggers the check here. The parameterless and context constructors
		// pass "", so they fall through with rtk_pass still false.
		if (rtk != null && rtk.Length > 0) {
			this.rtk = rtk;
			DoLicenseCheck();
			// Set only after DoLicenseCheck returns. If the check throws something other than
			// LicenseException, the constructor exits before this line.
			rtk_pass = true;
		}
	}

	/// <summary>
	/// Releases the engine; the base Component's resources are handled separately by Dispose.
	/// </summary>
	private void MyDispose() {
		obj.Dispose();
	}
    /// <summary>
    /// Disposes the engine whether disposing is true or false. The finally makes the base Component
    /// cleanup run even when the engine's Dispose throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
        try {
            MyDispose();
        } finally {
            base.Dispose(disposing);
        }
    }
	#endregion

	#region Trial & Licensing
	/// <summary>
	/// Asks LicenseManager to validate rtk for this type. A LicenseException is caught: its message
	/// and a fixed title go to ShowTrialDialog, and rtk_pass is set so that callers do not repeat
	/// the check. Any other exception type propagates to the caller.
	/// </summary>
	private void DoLicenseCheck() {
		try {
			App.Crypto.LicenseManager.CheckLicense(42, typeof(Googledrive), rtk);
		} catch (App.Crypto.LicenseException ex) {
			string title = "ZenleRix 2020 (Googledrive)";
			string message = ex.Message;
			ShowTrialDialog(message, title);
			rtk_pass = true;
		}
	}
	/// <summary>
	/// Stays false until a license check has completed for this instance. Each guarded method runs
	/// DoLicenseCheck and then sets this flag, so the check happens once. If the check throws a
	/// non-LicenseException, the flag stays false and the next guarded call tries again.
	/// </summary>
	private bool rtk_pass;
	private void ShowTrialDialog(string error, string title) {
	}

	/// <summary>
	/// The getter returns a stored non-empty key first. Otherwise it asks LicenseManager for a
	/// runtime license, ignores any exception, and caches a non-null result in rtk so later reads
	/// skip the lookup; with nothing found it returns "". The setter ignores null and "". The value
	/// "-" is first stored, because it is non-empty, and then replaced by null, so the next read
	/// performs the lookup again.
	/// </summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		get {
			if (rtk != null && rtk.Length > 0) {
				return rtk;
			}
			try {
				int status = 0;
				rtk = App.Crypto.LicenseManager.GetRuntimeLicense(42, typeof(Googledrive), ref status);
			}
			catch (Exception) {
			}
			if (rtk != null) {
				return rtk;
			}
			return "";
		}
		set {
			if (value != null && value.Length > 0) {
				rtk = value;
			}
			if (value == "-") {
				rtk = null;
			}
		}
	}

	/// <summary>
	/// The getter always returns the fixed build string, and the empty setter turns any assignment
	/// into a no-op.
	/// </summary>
	[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
	[System.ComponentModel.DefaultValue("ZenleRix 2020 - www.vendor.example")]
	public string About {
		get {
			return "ZenleRix 2020 [Build 8223]";
		}
		set {
		}
	}
	#endregion
	
	#region Properties
	/// <summary>
	/// Each read asks the engine for its current account record and wraps it in a new
	/// GDriveAccount, or returns null when the engine has none. The property has no setter, and
	/// ShouldSerializeAccount returning false keeps the designer from writing it out.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Details about the current user's account and space usage.")]
	public GDriveAccount Account {
		get {
			try {
				ScheduleRecord ret = obj.GetAccount();
				return ret == null ? null : new GDriveAccount(ret);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeAccount() { return false; }

	/// <summary>
	/// Stored only on the engine, which the constructor sets to "". Reads and writes follow the
	/// pattern used by almost every property here: forward the call, and turn an EngineException
	/// into ZenleRixGoogledriveException.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("OAuth 2.0 Authorization Token.")]
	[System.ComponentModel.DefaultValue("")]
	public string Authorization {
		get {
			try {
				return obj.GetAuthorization();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetAuthorization(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Passes straight through to the engine. No copy is kept here, so each get returns the
	/// engine's current value.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A marker indicating what page of changes to return next.")]
	[System.ComponentModel.DefaultValue("")]
	public string ChangeMarker {
		get {
			try {
				return obj.GetChangeMarker();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetChangeMarker(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Builds a new GDriveChangeList over the engine's change data on every read and passes true as
	/// the second argument. Children and SharedDrives also pass true, while Permissions, Resources
	/// and QueryParams pass false.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A collection of changes.")]
	public GDriveChangeList Changes {
		get {
			try {
				return new GDriveChangeList(obj.GetChanges(), true);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A plain pass-through to the engine's child marker; nothing in this class reads or resets it
	/// between calls.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A marker when child resources are paged.")]
	[System.ComponentModel.DefaultValue("")]
	public string ChildMarker {
		get {
			try {
				return obj.GetChildMarker();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetChildMarker(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A new GDriveResourceList is built over the engine's children on each read. Two reads give
	/// two wrapper objects over whatever the engine held at each moment.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A collection of child resources.")]
	public GDriveResourceList Children {
		get {
			try {
				return new GDriveResourceList(obj.GetChildren(), true);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Converted with plain casts in both directions. An integer the enum does not define therefore
	/// passes through as an unnamed enum value instead of failing here; any validation is left to
	/// the engine.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The encryption algorithm.")]
	[System.ComponentModel.DefaultValue(GoogledriveEncryptionAlgorithms.eaAES)]
	public GoogledriveEncryptionAlgorithms EncryptionAlgorithm {
		get {
			try {
				return (GoogledriveEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetEncryptionAlgorithm((int)value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// The password is kept only on the engine, and the getter returns whatever the engine
	/// currently reports.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The encryption password.")]
	[System.ComponentModel.DefaultValue("")]
	public string EncryptionPassword {
		get {
			try {
				return obj.GetEncryptionPassword();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetEncryptionPassword(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Null passes both ways: a null engine value reads as null, and assigning null hands null to
	/// the engine. Otherwise the setter unwraps the Firewall to FirewallSettings, and each get
	/// wraps the engine's settings in a new Firewall.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get {
			try {
				FirewallSettings ret = obj.GetFirewall();
				return ret == null ? null : new Firewall(ret);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetFirewall(value == null ? null : value.Unwrap());
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	/// <summary>
	/// Calls the Firewall getter, so it can throw ZenleRixGoogledriveException when the engine
	/// fails. The designer writes the value only when the engine has one.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() { return this.Firewall != null; }

	/// <summary>
	/// DefaultValue(true) gives the designer the resting state; the actual value is read from the
	/// engine on every get, and the property has no setter.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The current status of the component.")]
	[System.ComponentModel.DefaultValue(true)]
	public bool Idle {
		get {
			try {
				return obj.GetIdle();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Uses the same plain int casts as EncryptionAlgorithm, so an undefined engine value surfaces
	/// as an unnamed enum member rather than as an error.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Controls the scope of the results when listing resources.")]
	[System.ComponentModel.DefaultValue(GoogledriveListResourcesScopes.lrsUser)]
	public GoogledriveListResourcesScopes ListResourcesScope {
		get {
			try {
				return (GoogledriveListResourcesScopes) obj.GetListResourcesScope();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetListResourcesScope((int)value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A pass-through to the engine, which the constructor initialises to "".
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The location of the local file.")]
	[System.ComponentModel.DefaultValue("")]
	public string LocalFile {
		get {
			try {
				return obj.GetLocalFile();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetLocalFile(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Forwarded unchanged; the engine decides how an empty or unknown host name is treated.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[System.ComponentModel.DefaultValue("")]
	public string LocalHost {
		get {
			try {
				return obj.GetLocalHost();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetLocalHost(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Kept separate from ChangeMarker on the engine. Writing one does not touch the other anywhere
	/// in this class.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A marker indicating what page of changes to return in the future.")]
	[System.ComponentModel.DefaultValue("")]
	public string NextChangeMarker {
		get {
			try {
				return obj.GetNextChangeMarker();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetNextChangeMarker(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// The string is handed to the engine unchanged; this class does no header parsing or
	/// validation.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Other headers as determined by the user (optional).")]
	[System.ComponentModel.DefaultValue("")]
	public string OtherHeaders {
		get {
			try {
				return obj.GetOtherHeaders();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetOtherHeaders(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Its engine value starts as false from the constructor and matches DefaultValue(false).
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Determines if local files are overwritten.")]
	[System.ComponentModel.DefaultValue(false)]
	public bool Overwrite {
		get {
			try {
				return obj.GetOverwrite();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetOverwrite(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Read-only. Each get wraps the engine's current header collection in a new HeaderList,
	/// passing true as the second argument.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Collection of headers returned from the last request.")]
	public HeaderList ParsedHeaders {
		get {
			try {
				return new HeaderList(obj.GetParsedHeaders(), true);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A pass-through to the engine, like the other marker properties.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A marker when permissions are paged.")]
	[System.ComponentModel.DefaultValue("")]
	public string PermissionMarker {
		get {
			try {
				return obj.GetPermissionMarker();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetPermissionMarker(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Read-only in this class. Each get builds a GDrivePermissionList over the engine data,
	/// passing false where Changes and Children pass true.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A collection of permissions.")]
	public GDrivePermissionList Permissions {
		get {
			try {
				return new GDrivePermissionList(obj.GetPermissions(), false);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Follows the Firewall pattern: null is passed through unchanged, and otherwise the setter
	/// unwraps to ProxyCredential and each get wraps the engine value in a new Proxy.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A set of properties related to proxy access.")]
	public Proxy Proxy {
		get {
			try {
				ProxyCredential ret = obj.GetProxy();
				return ret == null ? null : new Proxy(ret);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetProxy(value == null ? null : value.Unwrap());
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	/// <summary>
	/// Reads through the Proxy getter, so serialization depends on the engine holding a proxy value
	/// and can throw ZenleRixGoogledriveException if the engine fails.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeProxy() { return this.Proxy != null; }

	/// <summary>
	/// Has no setter; AddQueryParam is the method in this class that adds entries. Each get wraps
	/// the engine data in a new QueryParamList with false as the second argument.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Additional query parameters to be included in the request.")]
	public QueryParamList QueryParams {
		get {
			try {
				return new QueryParamList(obj.GetQueryParams(), false);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Shares one engine buffer with ResourceData and SetResourceData. The setter stores a clone,
	/// so changing the caller's array afterwards does not change what the engine holds; null is
	/// forwarded as null.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
	public byte[] ResourceDataB {
		get {
			try {
				return obj.GetResourceData();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetResourceData(value != null ? (byte[]) value.Clone() : null);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A text view of the same engine buffer, decoded and encoded with the engine's charset. The
	/// charset is fetched at each call, so text written under one charset and read after the
	/// charset changes is decoded with the new one.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The data that was downloaded, or that should be uploaded.")]
	[System.ComponentModel.DefaultValue("")]
	public string ResourceData {
		get {
			try {
				return TextEncoding.GetString(obj.GetResourceData(), obj.GetCharset());
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetResourceData(TextEncoding.GetBytes(value, obj.GetCharset()));
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	/// <summary>
	/// Hands the engine only the part of value selected by offset and length, taken through
	/// ByteArrayHelper.CopyRange. It goes to the same engine setter that both ResourceData
	/// properties use.
	/// </summary>
	public void SetResourceData(byte[] value, int offset, int length) {
		try {
			obj.SetResourceData(ByteArrayHelper.CopyRange(value, offset, length));
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		}
	}


	/// <summary>
	/// A pass-through to the engine; none of the listing methods here read or clear it themselves.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A marker indicating what page of resources to return next.")]
	[System.ComponentModel.DefaultValue("")]
	public string ResourceMarker {
		get {
			try {
				return obj.GetResourceMarker();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetResourceMarker(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Each read wraps the engine's resources in a new GDriveResourceList with false as the second
	/// argument, unlike Children, which passes true.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A collection of resources.")]
	public GDriveResourceList Resources {
		get {
			try {
				return new GDriveResourceList(obj.GetResources(), false);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Forwarded unchanged to the engine. This class does not read or clear it around upload calls.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The resumable upload URL.")]
	[System.ComponentModel.DefaultValue("")]
	public string ResumeURL {
		get {
			try {
				return obj.GetResumeURL();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetResumeURL(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A string pass-through; the engine decides what an empty value means for listing.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The shared drive to list file and folder resources for.")]
	[System.ComponentModel.DefaultValue("")]
	public string SharedDrive {
		get {
			try {
				return obj.GetSharedDrive();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetSharedDrive(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A pass-through to the engine, independent of the other marker properties.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A marker when shared drives are paged.")]
	[System.ComponentModel.DefaultValue("")]
	public string SharedDriveMarker {
		get {
			try {
				return obj.GetSharedDriveMarker();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetSharedDriveMarker(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Read-only. Each get wraps the engine's shared-drive data in a new GDriveSharedDriveList with
	/// true as the second argument.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A collection of shared drives.")]
	public GDriveSharedDriveList SharedDrives {
		get {
			try {
				return new GDriveSharedDriveList(obj.GetSharedDrives(), true);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// Null is passed through in both directions. A non-null Certificate is unwrapped to
	/// CertificateData for the engine, and each get wraps the engine value in a new Certificate.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		get {
			try {
				CertificateData ret = obj.GetSSLAcceptServerCert();
				return ret == null ? null : new Certificate(ret);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetSSLAcceptServerCert(value == null ? null : value.Unwrap());
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	/// <summary>
	/// Calls the getter, so the designer writes this property only when the engine holds a
	/// certificate.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

	/// <summary>
	/// Uses the same null-preserving wrap and unwrap as SSLAcceptServerCert, but against the
	/// engine's own client certificate slot.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		get {
			try {
				CertificateData ret = obj.GetSSLCert();
				return ret == null ? null : new Certificate(ret);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetSSLCert(value == null ? null : value.Unwrap());
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() { return SSLCert != null; }

	/// <summary>
	/// Read-only. It reflects whatever certificate the engine recorded, and is null when the engine
	/// returns none.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
			try {
				CertificateData ret = obj.GetSSLServerCert();
				return ret == null ? null : new Certificate(ret);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	/// <summary>
	/// Always false, so the designer never writes a server certificate that exists only at run
	/// time.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() { return false; }

	/// <summary>
	/// A long, so offsets above int.MaxValue (2,147,483,647) fit. The value is forwarded to the
	/// engine unchanged.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("The byte offset from which to start the upload or download.")]
	[System.ComponentModel.DefaultValue((long)(0))]
	public long StartByte {
		get {
			try {
				return obj.GetStartByte();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetStartByte(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// The constructor sets it to 60 to match DefaultValue(60). The value is handed to the engine
	/// as is, with no range check here.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("A timeout for the component.")]
	[System.ComponentModel.DefaultValue(60)]
	public int Timeout {
		get {
			try {
				return obj.GetTimeout();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetTimeout(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}

	/// <summary>
	/// A boolean pass-through; the engine stores the flag, and nothing in this class checks it
	/// before an upload.
	/// </summary>
	[System.ComponentModel.Category("GoogleDrive")]
	[System.ComponentModel.Description("Whether to use resumable uploads.")]
	[System.ComponentModel.DefaultValue(false)]
	public bool UseResumableUpload {
		get {
			try {
				return obj.GetUseResumableUpload();
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
		set {
			try {
				obj.SetUseResumableUpload(value);
			}
			catch (EngineException ex) {
				throw new ZenleRixGoogledriveException(ex);
			}
		}
	}
	#endregion
	
	#region Methods
	/// <summary>
	/// The blocking form runs the license guard, then calls the engine on the caller's thread; an
	/// engine error surfaces as ZenleRixGoogledriveException. Like every blocking method, it
	/// ignores asyncMethodName and raises no Completed event.
	/// </summary>
	public void AddParents(string resourceId, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.AddParents(resourceId, parentIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The guard and the busy check run synchronously, so InvalidOperationException reaches the
	/// caller directly rather than through the task. For example, calling CopyResourceAsync before
	/// this worker ends throws with 'AddParentsAsync' named in the message.
	/// </summary>
	public Task AddParentsAsync(string resourceId, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		// Set before Task.Run, so the instance already counts as busy when this method returns the
		// task.
		asyncMethodName = "AddParentsAsync";
		
		return Task.Run(() => {
		// Only EngineException is captured. Any other exception escapes the lambda and faults the
		// returned task.
		EngineException asyncEx = null;
		try {
			obj.AddParents(resourceId, parentIds);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			// Cleared before the Completed event fires, so a handler may start the next Async call
			// from inside the event.
			asyncMethodName = "";
			if (AddParentsCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				// On success the args keep their default error values. On failure they take the
				// engine's code and description, and the task itself still completes normally.
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				// Raised directly on the worker thread, not on the caller's thread. A handler that
				// throws here makes the exception leave the finally block and fault the task.
				AddParentsCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards name and value unchanged to the engine. The QueryParams property reads back the
	/// engine's collection.
	/// </summary>
	public void AddQueryParam(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.AddQueryParam(name, value);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Uses the same worker pattern as AddParentsAsync: a busy check up front, an engine error
	/// reported only through AddQueryParamCompleted, and asyncMethodName cleared before that event.
	/// </summary>
	public Task AddQueryParamAsync(string name, string value) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "AddQueryParamAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.AddQueryParam(name, value);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (AddQueryParamCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				AddQueryParamCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// role and permissionType are plain ints passed to the engine unchanged, with no enum or range
	/// check here. The engine's string result is returned as is.
	/// </summary>
	public string AddSharedDriveMember(string sharedDriveId, int role, int permissionType, string email) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.AddSharedDriveMember(sharedDriveId, role, permissionType, email);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// On success the task result is the engine's string.
	/// </summary>
	public Task<string> AddSharedDriveMemberAsync(string sharedDriveId, int role, int permissionType, string email) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "AddSharedDriveMemberAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		// Stays null unless the engine call returns, so this initial null is what an engine
		// failure yields.
		string retVal = null;
		try {
			retVal = obj.AddSharedDriveMember(sharedDriveId, role, permissionType, email);
			// Returning from inside try still runs the finally, so AddSharedDriveMemberCompleted
			// fires before the task completes with this value.
			return retVal;
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (AddSharedDriveMemberCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				AddSharedDriveMemberCompleted(this, e);
			}
		}
		// Reached only after the catch records an EngineException. retVal is still null here, so
		// callers must check the event's error values, not just the result.
		return retVal;
		}); /*END TASK*/
	}

	/// <summary>
	/// NodeID, BuildInfo, MajorVersion and LicenseInfo are answered before the license check. They
	/// work on an instance that has not passed it. Any other setting goes to the engine, and engine
	/// errors become ZenleRixGoogledriveException.
	/// </summary>
	public string Config(string configurationString) {
		// Matching is exact and case-sensitive. "NodeID" is answered here, but "nodeid" falls
		// through to the license guard and then to the engine.
		if (configurationString == "NodeID") {
			return NodeInfo.GetNodeId();
		}
		if (configurationString == "BuildInfo") return "20.0.8223";
		if (configurationString == "MajorVersion") return "20";
		// Passes the current rtk, which is still null when no key was given or fetched through
		// RuntimeLicense.
		if (configurationString == "LicenseInfo") return App.Crypto.LicenseManager.GetLicenseInfo(42, typeof(Googledrive), rtk, "");
		// The guard sits after the four early answers, so those work on an unchecked instance,
		// while every other setting triggers the license check.
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.Config(configurationString);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}

	/// <summary>
	/// Forwards resourceId, newName and parentIds unchanged and returns the engine's string.
	/// </summary>
	public string CopyResource(string resourceId, string newName, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.CopyResource(resourceId, newName, parentIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Follows the string-returning worker pattern of AddSharedDriveMemberAsync: the result is the
	/// engine's string on success and null on an engine failure, with the failure details in
	/// CopyResourceCompleted.
	/// </summary>
	public Task<string> CopyResourceAsync(string resourceId, string newName, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CopyResourceAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		string retVal = null;
		try {
			retVal = obj.CopyResource(resourceId, newName, parentIds);
			return retVal;
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (CopyResourceCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				CopyResourceCompleted(this, e);
			}
		}
		return retVal;
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards name and parentIds unchanged. parentIds is one string, and any splitting of it is
	/// up to the engine.
	/// </summary>
	public string CreateFolder(string name, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.CreateFolder(name, parentIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The task result is the engine's string, or null when an EngineException is captured;
	/// CreateFolderCompleted fires in both cases before the task finishes.
	/// </summary>
	public Task<string> CreateFolderAsync(string name, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CreateFolderAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		string retVal = null;
		try {
			retVal = obj.CreateFolder(name, parentIds);
			return retVal;
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (CreateFolderCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				CreateFolderCompleted(this, e);
			}
		}
		return retVal;
		}); /*END TASK*/
	}

	/// <summary>
	/// requestId is forwarded unchanged alongside name, and the engine's string is returned.
	/// </summary>
	public string CreateSharedDrive(string name, string requestId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.CreateSharedDrive(name, requestId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// A null task result means the engine failed; the code and description are available only in
	/// CreateSharedDriveCompleted's args.
	/// </summary>
	public Task<string> CreateSharedDriveAsync(string name, string requestId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CreateSharedDriveAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		string retVal = null;
		try {
			retVal = obj.CreateSharedDrive(name, requestId);
			return retVal;
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (CreateSharedDriveCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				CreateSharedDriveCompleted(this, e);
			}
		}
		return retVal;
		}); /*END TASK*/
	}

	/// <summary>
	/// The only input is resourceId, so everything else the engine uses has to be set on the
	/// component beforehand.
	/// </summary>
	public void DeleteResource(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.DeleteResource(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// No result value; success or failure is visible only through DeleteResourceCompleted, since
	/// the task completes normally after an engine error.
	/// </summary>
	public Task DeleteResourceAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DeleteResourceAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.DeleteResource(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (DeleteResourceCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				DeleteResourceCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards sharedDriveId unchanged to the engine.
	/// </summary>
	public void DeleteSharedDrive(string sharedDriveId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.DeleteSharedDrive(sharedDriveId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The Completed event fires on the worker thread, and a second Async call made before then
	/// throws InvalidOperationException.
	/// </summary>
	public Task DeleteSharedDriveAsync(string sharedDriveId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DeleteSharedDriveAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.DeleteSharedDrive(sharedDriveId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (DeleteSharedDriveCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				DeleteSharedDriveCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Only resourceId and mimeType travel with the call. LocalFile, Overwrite, StartByte or a
	/// stream from SetDownloadStream must already be set on the component, since those values live
	/// on the engine.
	/// </summary>
	public void DownloadFile(string resourceId, string mimeType) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.DownloadFile(resourceId, mimeType);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The worker uses the same engine the caller still holds, so property writes made while it
	/// runs go straight to that engine.
	/// </summary>
	public Task DownloadFileAsync(string resourceId, string mimeType) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DownloadFileAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.DownloadFile(resourceId, mimeType);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (DownloadFileCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				DownloadFileCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Takes no arguments and returns nothing; an engine error becomes
	/// ZenleRixGoogledriveException.
	/// </summary>
	public void EmptyTrash() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.EmptyTrash();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// EmptyTrashCompleted is the only place an engine failure from this call is reported.
	/// </summary>
	public Task EmptyTrashAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "EmptyTrashAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.EmptyTrash();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (EmptyTrashCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				EmptyTrashCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Returns nothing. Whatever it gathers stays on the engine, and Account is the property that
	/// reads the engine's account record.
	/// </summary>
	public void GetAccountInfo() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.GetAccountInfo();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// When the task completes, Account can be read; check GetAccountInfoCompleted's error values
	/// first, because an engine failure does not fault the task.
	/// </summary>
	public Task GetAccountInfoAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetAccountInfoAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.GetAccountInfo();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (GetAccountInfoCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				GetAccountInfoCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Returns nothing itself; the marker properties read their values from the engine afterwards.
	/// </summary>
	public void GetCurrentChangeMarker() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.GetCurrentChangeMarker();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Completion is signalled through GetCurrentChangeMarkerCompleted on the worker thread, with
	/// asyncMethodName already cleared.
	/// </summary>
	public Task GetCurrentChangeMarkerAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetCurrentChangeMarkerAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.GetCurrentChangeMarker();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (GetCurrentChangeMarkerCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				GetCurrentChangeMarkerCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards resourceId and permissionId unchanged and keeps any result on the engine.
	/// </summary>
	public void GetPermissionInfo(string resourceId, string permissionId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.GetPermissionInfo(resourceId, permissionId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Same busy check and event reporting as the other void Async forms.
	/// </summary>
	public Task GetPermissionInfoAsync(string resourceId, string permissionId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetPermissionInfoAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.GetPermissionInfo(resourceId, permissionId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (GetPermissionInfoCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				GetPermissionInfoCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// resourceIds is passed as one string, so how several ids are separated is up to the engine.
	/// </summary>
	public void GetResourceInfo(string resourceIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.GetResourceInfo(resourceIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The task carries no result; GetResourceInfoCompleted carries any engine error.
	/// </summary>
	public Task GetResourceInfoAsync(string resourceIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetResourceInfoAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.GetResourceInfo(resourceIds);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (GetResourceInfoCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				GetResourceInfoCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards sharedDriveId unchanged; the shared-drive data stays on the engine.
	/// </summary>
	public void GetSharedDriveInfo(string sharedDriveId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.GetSharedDriveInfo(sharedDriveId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Runs GetSharedDriveInfo on a worker, reporting through GetSharedDriveInfoCompleted.
	/// </summary>
	public Task GetSharedDriveInfoAsync(string sharedDriveId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetSharedDriveInfoAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.GetSharedDriveInfo(sharedDriveId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (GetSharedDriveInfoCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				GetSharedDriveInfoCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Takes no arguments, so the upload it reports on is identified only by state already on the
	/// engine.
	/// </summary>
	public void GetUploadStatus() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.GetUploadStatus();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// An engine error is recorded for GetUploadStatusCompleted and does not fault the task.
	/// </summary>
	public Task GetUploadStatusAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "GetUploadStatusAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.GetUploadStatus();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (GetUploadStatusCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				GetUploadStatusCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Has no Async form and no asyncMethodName check, so it can be called from another thread or
	/// from an event handler while another call is running. It still passes the license guard
	/// first.
	/// </summary>
	public void Interrupt() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.Interrupt();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}

	/// <summary>
	/// Takes no arguments. The engine works from its own state, such as the change markers set
	/// through properties.
	/// </summary>
	public void ListChanges() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ListChanges();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// ListChangesCompleted fires after the engine call ends, and asyncMethodName is already
	/// cleared by then.
	/// </summary>
	public Task ListChangesAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListChangesAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ListChanges();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ListChangesCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ListChangesCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// folderIds is one string forwarded unchanged; the engine does any splitting.
	/// </summary>
	public void ListChildren(string folderIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ListChildren(folderIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The worker pattern is the same as in the other void Async methods.
	/// </summary>
	public Task ListChildrenAsync(string folderIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListChildrenAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ListChildren(folderIds);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ListChildrenCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ListChildrenCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards resourceId unchanged, and results stay on the engine.
	/// </summary>
	public void ListParents(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ListParents(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// A second Async call before ListParentsCompleted fires throws InvalidOperationException.
	/// </summary>
	public Task ListParentsAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListParentsAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ListParents(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ListParentsCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ListParentsCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards resourceId. Permissions then wraps the engine's permission data.
	/// </summary>
	public void ListPermissions(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ListPermissions(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// ListPermissionsCompleted carries the engine's error code and description when the call
	/// fails.
	/// </summary>
	public Task ListPermissionsAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListPermissionsAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ListPermissions(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ListPermissionsCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ListPermissionsCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Takes no arguments; scope and paging come from ListResourcesScope, SharedDrive and
	/// ResourceMarker as held by the engine.
	/// </summary>
	public void ListResources() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ListResources();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Runs ListResources on a thread-pool worker and reports only through ListResourcesCompleted.
	/// </summary>
	public Task ListResourcesAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListResourcesAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ListResources();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ListResourcesCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ListResourcesCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Takes no arguments. SharedDrives wraps whatever the engine holds afterwards.
	/// </summary>
	public void ListSharedDrives() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ListSharedDrives();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Same single-flight guard and completion event pattern.
	/// </summary>
	public Task ListSharedDrivesAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ListSharedDrivesAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ListSharedDrives();
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ListSharedDrivesCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ListSharedDrivesCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards resourceId and newParentIds unchanged to the engine.
	/// </summary>
	public void MoveResource(string resourceId, string newParentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.MoveResource(resourceId, newParentIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// MoveResourceCompleted is raised on the worker thread whether or not the move succeeded.
	/// </summary>
	public Task MoveResourceAsync(string resourceId, string newParentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "MoveResourceAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.MoveResource(resourceId, newParentIds);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (MoveResourceCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				MoveResourceCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Both ids are forwarded unchanged; parentIds is a single string.
	/// </summary>
	public void RemoveParents(string resourceId, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.RemoveParents(resourceId, parentIds);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// An engine error is reported through RemoveParentsCompleted, not by faulting the task.
	/// </summary>
	public Task RemoveParentsAsync(string resourceId, string parentIds) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "RemoveParentsAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.RemoveParents(resourceId, parentIds);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (RemoveParentsCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				RemoveParentsCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards sharedDriveId and permissionId unchanged.
	/// </summary>
	public void RemoveSharedDriveMember(string sharedDriveId, string permissionId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.RemoveSharedDriveMember(sharedDriveId, permissionId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Same worker pattern, with completion reported through RemoveSharedDriveMemberCompleted.
	/// </summary>
	public Task RemoveSharedDriveMemberAsync(string sharedDriveId, string permissionId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "RemoveSharedDriveMemberAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.RemoveSharedDriveMember(sharedDriveId, permissionId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (RemoveSharedDriveMemberCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				RemoveSharedDriveMemberCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Has no Async form and does not touch asyncMethodName, so an Async call already running still
	/// counts as in flight afterwards.
	/// </summary>
	public void Reset() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.Reset();
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}

	/// <summary>
	/// Forwards resourceId unchanged to the engine.
	/// </summary>
	public void RestoreResource(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.RestoreResource(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// RestoreResourceCompleted fires on the worker, with asyncMethodName already cleared.
	/// </summary>
	public Task RestoreResourceAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "RestoreResourceAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.RestoreResource(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (RestoreResourceCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				RestoreResourceCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// The HTTP method, path and body are passed as given. This class does no validation or
	/// encoding of them.
	/// </summary>
	public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.SendCustomRequest(httpMethod, requestPath, requestBody);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The task completes normally even when the request fails in the engine; check
	/// SendCustomRequestCompleted's error values.
	/// </summary>
	public Task SendCustomRequestAsync(string httpMethod, string requestPath, string requestBody) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "SendCustomRequestAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.SendCustomRequest(httpMethod, requestPath, requestBody);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (SendCustomRequestCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				SendCustomRequestCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Wraps the .NET Stream with StreamAdapter before handing it to the engine. It has no Async
	/// form and runs the license guard like the operation methods.
	/// </summary>
	public void SetDownloadStream(System.IO.Stream downloadStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.SetDownloadStream(StreamAdapter.Wrap(downloadStream));
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}

	/// <summary>
	/// Wraps the stream the same way as SetDownloadStream, for the engine's upload side.
	/// </summary>
	public void SetUploadStream(System.IO.Stream uploadStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.SetUploadStream(StreamAdapter.Wrap(uploadStream));
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}

	/// <summary>
	/// The hidden flag is forwarded as given along with sharedDriveId.
	/// </summary>
	public void ToggleSharedDriveHidden(string sharedDriveId, bool hidden) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.ToggleSharedDriveHidden(sharedDriveId, hidden);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// ToggleSharedDriveHiddenCompleted carries any engine error.
	/// </summary>
	public Task ToggleSharedDriveHiddenAsync(string sharedDriveId, bool hidden) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ToggleSharedDriveHiddenAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.ToggleSharedDriveHidden(sharedDriveId, hidden);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (ToggleSharedDriveHiddenCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				ToggleSharedDriveHiddenCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Forwards resourceId unchanged; the engine carries out the operation.
	/// </summary>
	public void TrashResource(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.TrashResource(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Follows the same worker pattern, completing through TrashResourceCompleted.
	/// </summary>
	public Task TrashResourceAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "TrashResourceAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.TrashResource(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (TrashResourceCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				TrashResourceCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Only the resource id is passed, so the permission changes have to be set up on the component
	/// before the call.
	/// </summary>
	public void UpdatePermissions(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.UpdatePermissions(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The busy check runs before the worker starts, and an engine error reaches
	/// UpdatePermissionsCompleted only.
	/// </summary>
	public Task UpdatePermissionsAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UpdatePermissionsAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.UpdatePermissions(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (UpdatePermissionsCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				UpdatePermissionsCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Only resourceId is passed; any new content or metadata must already be on the engine.
	/// </summary>
	public void UpdateResource(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.UpdateResource(resourceId);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Completion is reported through UpdateResourceCompleted on the worker thread.
	/// </summary>
	public Task UpdateResourceAsync(string resourceId) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UpdateResourceAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.UpdateResource(resourceId);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (UpdateResourceCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				UpdateResourceCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// setRestrictions and unsetRestrictions are plain ints forwarded unchanged; their meaning is
	/// decided by the engine.
	/// </summary>
	public void UpdateSharedDrive(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.UpdateSharedDrive(sharedDriveId, newName, setRestrictions, unsetRestrictions);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The same four arguments are captured by the worker lambda and forwarded on the thread-pool
	/// thread.
	/// </summary>
	public Task UpdateSharedDriveAsync(string sharedDriveId, string newName, int setRestrictions, int unsetRestrictions) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UpdateSharedDriveAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.UpdateSharedDrive(sharedDriveId, newName, setRestrictions, unsetRestrictions);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (UpdateSharedDriveCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				UpdateSharedDriveCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// role is an int forwarded without checks, together with both ids.
	/// </summary>
	public void UpdateSharedDriveMember(string sharedDriveId, string permissionId, int role) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			obj.UpdateSharedDriveMember(sharedDriveId, permissionId, role);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// Reports through UpdateSharedDriveMemberCompleted, with asyncMethodName cleared before the
	/// event fires.
	/// </summary>
	public Task UpdateSharedDriveMemberAsync(string sharedDriveId, string permissionId, int role) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UpdateSharedDriveMemberAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		try {
			obj.UpdateSharedDriveMember(sharedDriveId, permissionId, role);
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (UpdateSharedDriveMemberCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				UpdateSharedDriveMemberCompleted(this, e);
			}
		}
		}); /*END TASK*/
	}

	/// <summary>
	/// Uploads through the engine and returns the string the engine produces for the upload. Engine
	/// failures are rethrown as ZenleRixGoogledriveException, as in every blocking method.
	/// </summary>
	public string UploadFile(string fileName, string mimeType) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try {
			return obj.UploadFile(fileName, mimeType);
		}
		catch (EngineException ex) {
			throw new ZenleRixGoogledriveException(ex);
		} 
	}
	/// <summary>
	/// The task result is the engine's string on success and null after an engine failure, whose
	/// details appear only in UploadFileCompleted.
	/// </summary>
	public Task<string> UploadFileAsync(string fileName, string mimeType) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "UploadFileAsync";
		
		return Task.Run(() => {
		EngineException asyncEx = null;
		string retVal = null;
		try {
			retVal = obj.UploadFile(fileName, mimeType);
			return retVal;
		}
		catch (EngineException ex) {
			asyncEx = ex;
		} finally {
			asyncMethodName = "";
			if (UploadFileCompleted != null) {
				GoogledriveAsyncCompletedEventArgs e = new GoogledriveAsyncCompletedEventArgs();
				if (asyncEx != null) {
					e._ErrorCode = asyncEx.GetCode();
					e._Description = asyncEx.GetDescription();
				}
				UploadFileCompleted(this, e);
			}
		}
		return retVal;
		}); /*END TASK*/
	}

	#endregion
	
	#region Events
    /// <summary>
    /// Raised only by AddParentsAsync's worker, on that thread, when the call ends either way; the
    /// blocking AddParents never raises it.
    /// </summary>
    public event OnAddParentsCompletedHandler AddParentsCompleted;
    public delegate void OnAddParentsCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    /// <summary>
    /// Raised by AddQueryParamAsync's worker, after asyncMethodName has been cleared.
    /// </summary>
    public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;
    public delegate void OnAddQueryParamCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    /// <summary>
    /// Raised by AddSharedDriveMemberAsync's worker before its task completes.
    /// </summary>
    public event OnAddSharedDriveMemberCompletedHandler AddSharedDriveMemberCompleted;
    public delegate void OnAddSharedDriveMemberCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fires once for each change when ListChanges is called.")]
    public event OnChangeListHandler OnChangeList;
    public delegate void OnChangeListHandler(object sender, GoogledriveChangeListEventArgs e);
	/// <summary>
	/// The method is public but hidden from the editor by EditorBrowsable Never. Args are built
	/// only when a handler is attached, with the engine's current charset copied in. A throwing
	/// handler does not propagate: it is wrapped in an EngineException with code -1, reported
	/// through OnError, and then stored on the engine with SetEventError.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireChangeList(string resourceId, string sharedDriveId, bool removed, string time, int changeType) {
		if (OnChangeList != null) {
		GoogledriveChangeListEventArgs e = new GoogledriveChangeListEventArgs();

		e.Charset = obj.GetCharset();
		e._ResourceId = resourceId;
		e._SharedDriveId = sharedDriveId;
		e._Removed = removed;
		e._Time = time;
		e._ChangeType = changeType;
		try {
			OnChangeList(this, e);
		}
		catch (Exception ex) {
			// The handler's message is appended to a fixed prefix; a handler throwing "boom" gives
			// "An unhandled error occurred in the ChangeList event handler: boom".
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the ChangeList event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    /// <summary>
    /// Raised by CopyResourceAsync's worker; its args carry the error values, and the task carries
    /// the copied resource's string.
    /// </summary>
    public event OnCopyResourceCompletedHandler CopyResourceCompleted;
    public delegate void OnCopyResourceCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnCreateFolderCompletedHandler CreateFolderCompleted;
    public delegate void OnCreateFolderCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnCreateSharedDriveCompletedHandler CreateSharedDriveCompleted;
    public delegate void OnCreateSharedDriveCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnDeleteResourceCompletedHandler DeleteResourceCompleted;
    public delegate void OnDeleteResourceCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnDeleteSharedDriveCompletedHandler DeleteSharedDriveCompleted;
    public delegate void OnDeleteSharedDriveCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnDownloadFileCompletedHandler DownloadFileCompleted;
    public delegate void OnDownloadFileCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnEmptyTrashCompletedHandler EmptyTrashCompleted;
    public delegate void OnEmptyTrashCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, GoogledriveEndTransferEventArgs e);
	/// <summary>
	/// Takes the same steps as FireChangeList: args only when a handler is attached, charset copied
	/// from the engine, and a handler exception turned into a code -1 error.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndTransfer(int direction) {
		if (OnEndTransfer != null) {
		GoogledriveEndTransferEventArgs e = new GoogledriveEndTransferEventArgs();

		e.Charset = obj.GetCharset();
		e._Direction = direction;
		try {
			OnEndTransfer(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

	[Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, GoogledriveErrorEventArgs e);
	/// <summary>
	/// Unlike the other Fire methods, a throwing handler here skips ReportEventError. That method
	/// would raise OnError again with the same handler, so the wrapped error only goes to
	/// SetEventError.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		if (OnError != null) {
		GoogledriveErrorEventArgs e = new GoogledriveErrorEventArgs();

		e.Charset = obj.GetCharset();
		e._ErrorCode = errorCode;
		e._Description = description;
		try {
			OnError(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
			obj.SetEventError(exception);
		}
		}
	}

	[Description("Fires after each fragment of a resumable upload is completed.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;
    public delegate void OnFragmentCompleteHandler(object sender, GoogledriveFragmentCompleteEventArgs e);
	/// <summary>
	/// interrupt is a one-element in/out cell. Element 0 is copied into the args, and the handler's
	/// value is copied back afterwards.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
		if (OnFragmentComplete != null) {
		GoogledriveFragmentCompleteEventArgs e = new GoogledriveFragmentCompleteEventArgs();

		e.Charset = obj.GetCharset();
		e._FragmentNumber = fragmentNumber;
		e._FragmentCount = fragmentCount;
		// interrupt must have at least one element; index 0 is the only one read or written.
		e._Interrupt = interrupt[0];
		try {
			OnFragmentComplete(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		// Written back after the catch, so a handler that sets Interrupt and then throws still has
		// that value copied out. With no handler attached, the element keeps the value the caller
		// passed.
		interrupt[0] = e._Interrupt;
		}
	}

    public event OnGetAccountInfoCompletedHandler GetAccountInfoCompleted;
    public delegate void OnGetAccountInfoCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnGetCurrentChangeMarkerCompletedHandler GetCurrentChangeMarkerCompleted;
    public delegate void OnGetCurrentChangeMarkerCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnGetPermissionInfoCompletedHandler GetPermissionInfoCompleted;
    public delegate void OnGetPermissionInfoCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnGetResourceInfoCompletedHandler GetResourceInfoCompleted;
    public delegate void OnGetResourceInfoCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnGetSharedDriveInfoCompletedHandler GetSharedDriveInfoCompleted;
    public delegate void OnGetSharedDriveInfoCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnGetUploadStatusCompletedHandler GetUploadStatusCompleted;
    public delegate void OnGetUploadStatusCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    public delegate void OnHeaderHandler(object sender, GoogledriveHeaderEventArgs e);
	/// <summary>
	/// Passes field and value to handlers unchanged, and a handler exception is reported with code
	/// -1.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireHeader(string field, string value) {
		if (OnHeader != null) {
		GoogledriveHeaderEventArgs e = new GoogledriveHeaderEventArgs();

		e.Charset = obj.GetCharset();
		e._Field = field;
		e._Value = value;
		try {
			OnHeader(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnListChangesCompletedHandler ListChangesCompleted;
    public delegate void OnListChangesCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnListChildrenCompletedHandler ListChildrenCompleted;
    public delegate void OnListChildrenCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnListParentsCompletedHandler ListParentsCompleted;
    public delegate void OnListParentsCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnListPermissionsCompletedHandler ListPermissionsCompleted;
    public delegate void OnListPermissionsCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnListResourcesCompletedHandler ListResourcesCompleted;
    public delegate void OnListResourcesCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnListSharedDrivesCompletedHandler ListSharedDrivesCompleted;
    public delegate void OnListSharedDrivesCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, GoogledriveLogEventArgs e);
	/// <summary>
	/// logLevel, message and logType are copied into the args as given.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireLog(int logLevel, string message, string logType) {
		if (OnLog != null) {
		GoogledriveLogEventArgs e = new GoogledriveLogEventArgs();

		e.Charset = obj.GetCharset();
		e._LogLevel = logLevel;
		e._Message = message;
		e._LogType = logType;
		try {
			OnLog(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnMoveResourceCompletedHandler MoveResourceCompleted;
    public delegate void OnMoveResourceCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("This event fires once for each permission returned when listing permissions.")]
    public event OnPermissionListHandler OnPermissionList;
    public delegate void OnPermissionListHandler(object sender, GoogledrivePermissionListEventArgs e);
	/// <summary>
	/// role and permissionType reach handlers as raw ints, the same form in which
	/// AddSharedDriveMember accepts them.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowFileDiscovery) {
		if (OnPermissionList != null) {
		GoogledrivePermissionListEventArgs e = new GoogledrivePermissionListEventArgs();

		e.Charset = obj.GetCharset();
		e._Id = id;
		e._Role = role;
		e._PermissionType = permissionType;
		e._Email = email;
		e._Domain = domain;
		e._AllowFileDiscovery = allowFileDiscovery;
		try {
			OnPermissionList(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the PermissionList event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

	[Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;
    public delegate void OnProgressHandler(object sender, GoogledriveProgressEventArgs e);
	/// <summary>
	/// bytesTransferred and totalBytes are longs, so sizes above int.MaxValue are passed through
	/// intact, while percentDone is an int.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
		if (OnProgress != null) {
		GoogledriveProgressEventArgs e = new GoogledriveProgressEventArgs();

		e.Charset = obj.GetCharset();
		e._Direction = direction;
		e._BytesTransferred = bytesTransferred;
		e._TotalBytes = totalBytes;
		e._PercentDone = percentDone;
		try {
			OnProgress(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnRemoveParentsCompletedHandler RemoveParentsCompleted;
    public delegate void OnRemoveParentsCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnRemoveSharedDriveMemberCompletedHandler RemoveSharedDriveMemberCompleted;
    public delegate void OnRemoveSharedDriveMemberCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fires once for each resource returned when listing resources.")]
    public event OnResourceListHandler OnResourceList;
    public delegate void OnResourceListHandler(object sender, GoogledriveResourceListEventArgs e);
	/// <summary>
	/// size is a long and each field is copied straight into the args. A throwing handler is
	/// reported the same way as in the other Fire methods.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireResourceList(string id, string name, string extension, string description, int resourceType, string sharedDriveId, string createdTime, string modifiedTime, long size, bool trashed) {
		if (OnResourceList != null) {
		GoogledriveResourceListEventArgs e = new GoogledriveResourceListEventArgs();

		e.Charset = obj.GetCharset();
		e._Id = id;
		e._Name = name;
		e._Extension = extension;
		e._Description = description;
		e._ResourceType = resourceType;
		e._SharedDriveId = sharedDriveId;
		e._CreatedTime = createdTime;
		e._ModifiedTime = modifiedTime;
		e._Size = size;
		e._Trashed = trashed;
		try {
			OnResourceList(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnRestoreResourceCompletedHandler RestoreResourceCompleted;
    public delegate void OnRestoreResourceCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, GoogledriveSSLServerAuthenticationEventArgs e);
	/// <summary>
	/// accept works like interrupt in FireFragmentComplete: element 0 goes into the args, and the
	/// handler's value is written back after the catch.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		if (OnSSLServerAuthentication != null) {
		GoogledriveSSLServerAuthenticationEventArgs e = new GoogledriveSSLServerAuthenticationEventArgs();

		e.Charset = obj.GetCharset();
		e._CertEncodedB = certEncoded;
		e._CertSubject = certSubject;
		e._CertIssuer = certIssuer;
		e._Status = status;
		// accept must have at least one element. With no handler, the element is left as the
		// caller set it.
		e._Accept = accept[0];
		try {
			OnSSLServerAuthentication(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		// Copied back even when the handler threw, so its last Accept value is still returned.
		accept[0] = e._Accept;
		}
	}

	[Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, GoogledriveSSLStatusEventArgs e);
	/// <summary>
	/// Carries only the message. Handler failures are reported with code -1, like the other Fire
	/// methods.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message) {
		if (OnSSLStatus != null) {
		GoogledriveSSLStatusEventArgs e = new GoogledriveSSLStatusEventArgs();

		e.Charset = obj.GetCharset();
		e._Message = message;
		try {
			OnSSLStatus(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
    public delegate void OnSendCustomRequestCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fires once for each shared drive returned when listing shared drives.")]
    public event OnSharedDriveListHandler OnSharedDriveList;
    public delegate void OnSharedDriveListHandler(object sender, GoogledriveSharedDriveListEventArgs e);
	/// <summary>
	/// capabilities and restrictions are raw ints, the same form in which UpdateSharedDrive takes
	/// them.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions) {
		if (OnSharedDriveList != null) {
		GoogledriveSharedDriveListEventArgs e = new GoogledriveSharedDriveListEventArgs();

		e.Charset = obj.GetCharset();
		e._Id = id;
		e._Name = name;
		e._CreatedTime = createdTime;
		e._Hidden = hidden;
		e._Capabilities = capabilities;
		e._Restrictions = restrictions;
		try {
			OnSharedDriveList(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the SharedDriveList event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

	[Description("Fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, GoogledriveStartTransferEventArgs e);
	/// <summary>
	/// direction is a raw int copied into the args; the engine defines its meaning.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransfer(int direction) {
		if (OnStartTransfer != null) {
		GoogledriveStartTransferEventArgs e = new GoogledriveStartTransferEventArgs();

		e.Charset = obj.GetCharset();
		e._Direction = direction;
		try {
			OnStartTransfer(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnToggleSharedDriveHiddenCompletedHandler ToggleSharedDriveHiddenCompleted;
    public delegate void OnToggleSharedDriveHiddenCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	[Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, GoogledriveTransferEventArgs e);
	/// <summary>
	/// The text array is assigned to the args directly, without the Clone used by ResourceDataB's
	/// setter, so handlers see the same array object the caller passed.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
		if (OnTransfer != null) {
		GoogledriveTransferEventArgs e = new GoogledriveTransferEventArgs();

		e.Charset = obj.GetCharset();
		e._Direction = direction;
		e._BytesTransferred = bytesTransferred;
		e._PercentDone = percentDone;
		e._TextB = text;
		try {
			OnTransfer(this, e);
		}
		catch (Exception ex) {
			EngineException exception = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
			ReportEventError(exception);
			obj.SetEventError(exception);
		}
		}
	}

    public event OnTrashResourceCompletedHandler TrashResourceCompleted;
    public delegate void OnTrashResourceCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnUpdatePermissionsCompletedHandler UpdatePermissionsCompleted;
    public delegate void OnUpdatePermissionsCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnUpdateResourceCompletedHandler UpdateResourceCompleted;
    public delegate void OnUpdateResourceCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnUpdateSharedDriveCompletedHandler UpdateSharedDriveCompleted;
    public delegate void OnUpdateSharedDriveCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnUpdateSharedDriveMemberCompletedHandler UpdateSharedDriveMemberCompleted;
    public delegate void OnUpdateSharedDriveMemberCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

    public event OnUploadFileCompletedHandler UploadFileCompleted;
    public delegate void OnUploadFileCompletedHandler(object sender, GoogledriveAsyncCompletedEventArgs e);

	/// <summary>
	/// Used by every Fire method except FireError. It builds fresh error args from the wrapped
	/// exception and calls OnError directly, without its own try/catch.
	/// </summary>
	private void ReportEventError(EngineException ce) {
		if (OnError != null) {
			GoogledriveErrorEventArgs e = new GoogledriveErrorEventArgs();
			e._ErrorCode = ce.GetCode();
			e._Description = ce.GetDescription();
			OnError(this, e);
		}
	}
	#endregion


	/// <summary>
	/// The runtime key. It is set by the string constructor or the RuntimeLicense setter, or filled
	/// by the RuntimeLicense getter, and read by DoLicenseCheck and by Config for LicenseInfo; null
	/// means no key.
	/// </summary>
	private string rtk;

	#region SyncRoot

	/// <summary>
	/// Forwards straight to the engine with no license guard and no exception wrapping, unlike the
	/// other properties.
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
	#endregion

	#region uiContext
	private object uiContext;
	private static bool IsAndroid = false;
	private static Assembly UIAssembly = null;
	#endregion
}
}
