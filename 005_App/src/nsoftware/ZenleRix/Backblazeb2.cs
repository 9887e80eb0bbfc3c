using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using SharedCore;
using App.Crypto;

namespace nsoftware.ZenleRix {
	/// <summary>
	///   The Backblaze B2 component is a web-based data storage service.
	/// </summary>
	/// <remarks>
	///   <para>The <b>Backblazeb2</b> component allows you to access your Backblaze B2 cloud storage account. Almost all associated actions are perfomed through the use of this component.</para>
	///   <para>The Backblaze B2 Cloud Storage service is a standalone storage service that is specialized for online backup, archive, and other applications where low storage per gigabyte is important.</para>
	///   <para>In order to use the Backblaze B2 Cloud Storage service, you must supply an application key and an application key id in order to authenticate yourself with the Backblaze server. The <see cref="Backblazeb2.ApplicationKeyId" /> and <see cref="Backblazeb2.ApplicationKey" /> properties should be set appropriately to allow your component to authenticate properly with the Backblaze B2 Storage System. Authentication occurs automatically; however, if you wish to manually do it, call the <see cref="Backblazeb2.Authorize" /> method.</para>
	///   <para>At this point we will briefly describe the concepts of buckets and files, as well as how they are handled by the API. When you store data in Backblaze B2, the data is stored as a <i>file</i>. New files that you create are placed in some <i>bucket</i> in your account. A bucket is a container for files that is named by the user, and that is guaranteed to be unique across all Backblaze accounts. Because of this naming scheme, you should take care to use bucket names that will not conflict with others. A good practice in this case would be to introduce a prefix that is specific to your organization. When a file is new uploaded a <i>version</i> of that file is created.</para>
	///   <para>When you first start using Backblaze B2 Cloud Storage, you should start using the Backblazeb2 component by listing all your buckets. This will allow you to determine the bucket ids necessary to perform further operations. Any operation performed via the API requires a bucket id whether it be a file operation or a bucket operation. If you are going to upload a file to a bucket (for example), the only identifier of that bucket known to the component is the id.</para>
	///   <para>After the bucket that you would like to use is located, you can go about your file operations via the API. The component offers comprehensive facilities which allow you to list files or specific file versions, to get information about specific files, to hide or delete files, etc. Most of these methods take a bucket id, and a search prefix to determine which files to perform the operation on. A list of files can then be returned via the <see cref="Backblazeb2.OnFileList">OnFileList</see> event. You can also show and/or hide the bucket contents via the <see cref="Backblazeb2.HideFile" /> method. Since the component can work with files that are stored locally as well, you can also upload and download files to and from local disk.</para>
	///   <para>The component uses a simple REST interface to communicate with Backblaze servers. All operations are available (GET, POST, DELETE, etc.) and response headers (and their values) may be retrieved using the <see cref="Backblazeb2.OnHeader" /> event.</para>
	///   <para><b>Basic Terminology</b></para>
	///   <para>When using the Backblaze B2 Cloud Storage API the user needs to be familiar with the following terms.</para>
	///   <para><b>Bucket:</b> A bucket is a container for files. One is required to upload a file. When uploading a file the bucket, file name, and file magnitude all need to be specified.</para>
	///   <para><b>File:</b> A file is collections of bytes that are stored together. A file may or may not be accessable depending on its permissions. When a file is newly uploaded, it is assigned a <i>version id</i> that is used for temporary storage later on until the file is confirmed present.</para>
	///   <para><b>Metadata:</b> Metadata can be set when uploading a file or when creating a bucket. This data regarding the item, as opposed to what is contained within it, may be changed after the fact.</para>
	///   <para><b>Application Keys:</b> Validates the user and determines level of access. The access level can be changed by accessing the instance that was provided to the user upon initial account creation.</para>
	/// </remarks>
	public class Backblazeb2 : Component, IClientEvents, ISyncRootProvider, IComponentConfig {
	B2Connection obj;
	private object syncObj;
		#region Runtime Licensing
		private string rtk = "";
		private bool rtk_pass = false;
		private object uiContext;
		#endregion

		#region Platform Properties
		static bool IsAndroid = false;
		private static System.Reflection.Assembly UIAssembly = null;
		#endregion

		#region Constructor/Destructor

		/// <summary>
		///   Creates an instance of the Backblazeb2 class.
		/// </summary>
		public Backblazeb2() : this("") { }

		/// <summary>
		///   Creates an instance of the Backblazeb2 class with the specified UI context.
		/// </summary>
		/// <param name="context">The current UI context.</param>
		public Backblazeb2(object context) : this("") {
			// The context is stored after the chained constructor has finished, so it does not
			// affect the connection's setup.
			this.uiContext = context;
		}
		// Runtime key constructor
		string asyncMethodName = "";
		/// <summary>
		/// This constructor does all the setup. The other two constructors chain to it with an
		/// empty key, so the license check is deferred to the first method call.
		/// </summary>
		public Backblazeb2(string rtk) {
			try {
				// The lock object is created before the connection, because the connection
				// receives it at construction and uses it as its sync root.
				syncObj = new object();
				
				obj = new B2Connection(this, syncObj);
				
				// These values match the DefaultValue attributes on ApplicationKey,
				// ApplicationKeyId, LocalFile, Overwrite and Timeout. A designer therefore treats
				// a new instance as unchanged. Changing a default here without changing its
				// attribute makes the designer persist it.
				obj.SetApplicationKey("");
				obj.SetApplicationKeyId("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetLocalFilePath("");
				obj.SetOverwrite(false);
				// The timeout is in seconds, and 60 matches the DefaultValue on Timeout.
				obj.SetTimeout(60);
			}
			catch (EngineException e) {
			}

			// A runtime key is validated immediately only when one is given. With no key, rtk_pass
			// stays false and the check runs on the first method call instead.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Disposal releases the connection. After this runs, the properties and methods that
		/// forward to obj must not be used.
		/// </summary>
		void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		///   Cleans up resources allocated by the Backblazeb2 class.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// The finally block makes sure the base Component is disposed even when disposing the
			// connection throws, so the container still drops this component.
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}
		#endregion

		#region License Methods
		/// <summary>
		/// The product code 71 and this type identify which license is checked. The same pair is
		/// used by RuntimeLicense and by Config("LicenseInfo"), so all three must change together.
		/// </summary>
		void DoLicenseCheck() {
			try {
				App.Crypto.LicenseManager.CheckLicense(71, typeof(Backblazeb2), this.rtk);
			}
			catch (LicenseException e) {
				String title = "ZenleRix 2020 (Backblazeb2)";
				String error = e.Message;
				ShowTrialDialog(error, title);
				rtk_pass = true;
			}
		}

		void ShowTrialDialog(String error, String title) {
		}
		#endregion

		#region Properties

		/// <summary>
		///   Runtime license key (derived automatically from the development license).
		/// </summary>
		[Description("Runtime license key (derived automatically from the development license).")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string RuntimeLicense {
			// A key already held is returned without consulting the license manager. Only an empty
			// or null key triggers a lookup, and the result of that lookup is cached in rtk.
			get {
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				}
				// Any failure while looking up the runtime license is swallowed, so reading this
				// property never throws. The value falls back to whatever rtk holds.
				try {
					int size = 0;
					this.rtk = App.Crypto.LicenseManager.GetRuntimeLicense(71, typeof(Backblazeb2), ref size);
				} catch (Exception e) {
				}
				// The lookup may leave rtk null. Callers always get a string, with an empty string
				// in that case.
				if (rtk != null) {
					return rtk;
				} else {
					return "";
				}
			}
			// Null and empty values are ignored, so assigning an empty string does not clear an
			// existing key.
			set {
				if (value != null && value.Length > 0) {
					this.rtk = value;
				}
				// The single character "-" is the only way to clear the key. It sets rtk to null,
				// so the next read performs a fresh lookup.
				if (value == "-") {
					this.rtk = null;
				}
			}
		}
		/// <summary>
		///   Information about the component. Click to visit the product web page.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("ZenleRix 2020 - www.nsoftware.example")]
		public string About {
			get {
				// The text is fixed and matches the build reported by Config("BuildInfo").
				return "ZenleRix 2020 [Build 8223]";
			}
			// The setter discards the value, so About stays read-only in practice while still
			// allowing a property grid to assign it.
			set {}
		}




		/// <summary>
		///   Details about the account and restrictions associated with currently-authenticated application key.
		/// </summary>
		/// <remarks>
		///   This property contains details about the account and its API access restrictions. The account ID is the accountId used when authenticating. The allowed property contains the API restrictions imposed on the currently authenticated application key.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("Details about the account and restrictions associated with currently-authenticated application key.")]
		public B2Account Account {
			get {
				try {
					// The getter asks the connection on every read and wraps the result in a new
					// object. Two reads return different instances, even when the data is the
					// same.
					AccountInfo retval = obj.GetAccount();
					// A null from the connection, for example before any authorization, gives null
					// here rather than an empty account.
					return retval != null ? new B2Account(retval) : null;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		
		/// <summary>
		/// Account is runtime state filled in by the service, so the designer never writes it into
		/// generated code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccount() { return false; }


		/// <summary>
		///   A marker indicating what page of application keys to return next.
		/// </summary>
		/// <remarks>
		///   The marker of the page of application keys to return next. If you're listing application keys by multiple pages, you need to set the this property to the nextAppKeyMarker value returned to get the next page of application keys.
		/// </remarks>
		[Description("A marker indicating what page of application keys to return next.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string AppKeyMarker {
			get {
				try {
					return obj.GetAppKeyMarker();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetAppKeyMarker(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A collection of application keys.
		/// </summary>
		/// <remarks>
		///   A collection of application keys. As part of the response to a list application keys operation, each key that's returned by the Backblaze API is stored in an item in this object.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A collection of application keys.")]
		public B2AppKeyList AppKeys {
			get {
				try {
					// Each read builds a new list wrapper around the connection's collection, so
					// callers should keep one reference while iterating.
					return new B2AppKeyList(obj.GetAppKeys(), true);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The application key to use for authentication.
		/// </summary>
		/// <remarks>
		///   The application key to supply for authentication. This should be specified prior to calling any other methods to authenticate the user. The application key id should also be specified. Authentication is automatic when making API calls.
		/// </remarks>
		[Description("The application key to use for authentication.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string ApplicationKey {
			get {
				try {
					return obj.GetApplicationKey();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetApplicationKey(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The application key Id to use for authentication.
		/// </summary>
		/// <remarks>
		///   The application key id to supply for authentication. This should be specified prior to calling any other methods to authenticate the user. Authentication is automatic when making API calls.
		/// </remarks>
		[Description("The application key Id to use for authentication.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string ApplicationKeyId {
			get {
				try {
					return obj.GetApplicationKeyId();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetApplicationKeyId(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A collection of buckets.
		/// </summary>
		/// <remarks>
		///   A collection of buckets. As part of the response to a list buckets operation, each bucket that's returned by the Backblaze API is stored in an item in this object.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A collection of buckets.")]
		public B2BucketList Buckets {
			get {
				try {
					// This is a new wrapper on every read. The contents reflect the last bucket
					// listing the connection holds.
					return new B2BucketList(obj.GetBuckets(), true);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The content type to send for a file.
		/// </summary>
		/// <remarks>
		///   The content type to send for a file. The component defaults to "b2/x-auto", which indicates that it should automatically determine file type based on the file extension. Otherwise, you may specify a value appropriate for the type of data being uploaded.
		/// </remarks>
		[Description("The content type to send for a file.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string ContentType {
			get {
				try {
					return obj.GetContentType();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetContentType(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The delimiter string to use when listing files.
		/// </summary>
		/// <remarks>
		///   The delimiter string to use when listing files. When a listFiles/listFileVersions request contains a delimiter, the returned list contains elements that would otherwise have a name starting with the same string (and ending with the delimiter) in a single list element. If no delimiter is specified, the file list will contain a separate item for every file.
		/// </remarks>
		[Description("The delimiter string to use when listing files.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string Delimiter {
			get {
				try {
					return obj.GetDelimiter();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetDelimiter(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The encryption algorithm.
		/// </summary>
		/// <remarks>
		///   The encryption algorithm used to encrypt or decrypt a file, when client-side encryption is used. AES is the only encryption supported, so there is no need to change the default.
		/// </remarks>
		[Description("The encryption algorithm.")]
		[Category("BackblazeB2")]
		[DefaultValue(Backblazeb2EncryptionAlgorithms.eaAES)]
		public Backblazeb2EncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
					// The stored integer is cast directly to the enum, so a value outside the
					// defined members comes back as an unnamed enum value and is not rejected
					// here.
					return (Backblazeb2EncryptionAlgorithms) obj.GetEncryptionAlgorithm();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					// The enum is stored as its underlying integer. The constructor's initial 0 is
					// therefore whichever member has value 0.
					obj.SetEncryptionAlgorithm((int) value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The encryption password.
		/// </summary>
		/// <remarks>
		///   The encryption password used when encrypting or decrypting a file on the client-side. If set, upload and download methods will automatically encrypt and decrypt the file, respectively.
		/// </remarks>
		[Description("The encryption password.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string EncryptionPassword {
			get {
				try {
					return obj.GetEncryptionData();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetEncryptionData(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The data that was downloaded, or that should be uploaded.
		/// </summary>
		/// <remarks>
		///   The contents of the file to be uploaded/downloaded. When uploading a file, you can set <i>FileData</i> instead of the <see cref="Backblazeb2.LocalFile" /> property.	When downloading a file, the downloaded data is stored here when the transfer completes.
		/// </remarks>
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("BackblazeB2")]
		public byte[] FileDataB {
			get {
				try {
					return obj.GetFileData();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			// Setting FileDataB replaces the same storage that FileData reads and writes, so the
			// two properties are two views of one buffer.
			set {
				try {
					// The array is cloned so that later changes the caller makes to its own buffer
					// do not alter the data held for upload. A null value is passed through as
					// null.
					obj.SetFileData(value != null ? (byte[]) value.Clone() : null);;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string FileData {
			get {
				try {
					// The stored bytes are decoded with the connection's current charset. Changing
					// the charset after a download changes the text this returns without changing
					// the bytes.
					return TextEncoding.GetString(obj.GetFileData(), obj.GetCharset());
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					// The text is encoded with the connection's charset. For the same string, the
					// bytes sent depend on that setting, for example one byte per character for
					// ASCII text under a single-byte charset and more for non-ASCII text under
					// UTF-8.
					obj.SetFileData(TextEncoding.GetBytes(value, obj.GetCharset()));
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		/// This stores a copy of only the given slice of the array. For example, offset 2 and
		/// length 3 on a 10-byte array store bytes 2 to 4. The caller's array is not kept.
		/// </summary>
		public void SetFileData(byte[] value, int offset, int length) {
			try {
			// The slice is copied before it is handed over, so the caller may reuse the buffer as
			// soon as this returns.
			obj.SetFileData(ByteArrayHelper.Copy(value, offset, length));
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}

		/// <summary>
		///   A marker indicating what page of files to return next.
		/// </summary>
		/// <remarks>
		///   The marker of the page of files to return next. If you're listing files by multiple pages, you need to set the this property to the nextFileName value returned to get the next page of files or file versions.
		/// </remarks>
		[Description("A marker indicating what page of files to return next.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string FileMarker {
			get {
				try {
					return obj.GetFileMarker();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetFileMarker(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A collection of files.
		/// </summary>
		/// <remarks>
		///   A collection of files. As part of the response to a list file operation, each files returned by the Backblaze API are stored in an item in this object.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A collection of files.")]
		public B2FileList Files {
			get {
				try {
					// This is a new wrapper on every read, holding the results of the last file
					// listing.
					return new B2FileList(obj.GetFiles(), true);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		/// <remarks>
		///   A set of properties related to firewall access.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// A new Firewall wrapper is built on each read, and null passes through as
					// null.
					FirewallSettings retval = obj.GetFirewall();
					return retval != null ? new Firewall(retval) : null;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					// The wrapper is unwrapped to the connection's own settings object, so
					// assigning null clears the firewall settings.
					obj.SetFirewall(value != null ? value.Unwrap() : null);;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		/// <summary>
		/// The designer persists Firewall only when one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/// <summary>
		///   The current status of the component.
		/// </summary>
		/// <remarks>
		///   Whether the component is idle, or a method is running.
		/// </remarks>
		[Description("The current status of the component.")]
		[Category("BackblazeB2")]
		[DefaultValue(true)]
		public bool Idle {
			get {
				try {
					// Idle reflects the connection's own state. The busy marker of the task-based
					// calls is separate and is not consulted here.
					return obj.IsIdle();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The location of the local file.
		/// </summary>
		/// <remarks>
		///   The local file that should be uploaded, or to which download data should be written. If <see cref="Backblazeb2.FileData" /> is not empty, it takes precedence over <i>LocalFile</i> when uploading, and data will be stored in <i>FileData</i> instead of <i>LocalFile</i> when downloading.
		/// </remarks>
		[Description("The location of the local file.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string LocalFile {
			get {
				try {
					return obj.GetLocalFilePath();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetLocalFilePath(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		/// <remarks>
		///   Used to start a connection on a specific interface. Typically, the (multi-homed) host will select the appropriate interface. When specifying a port number and a local address, the port and the address together form the required endpoint. Optionally, specify 0 (star) for the IP address and a specific port number (e.g. 192.168.0.10:5000) for the local endpoint. This will allow connections to any IP interface.
		/// </remarks>
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return obj.GetLocalHost();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A collection of metadata items.
		/// </summary>
		/// <remarks>
		///   The list of metadata to be included when uploading a file/bucket or updating a bucket. Up to 10 items may be specified.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A collection of metadata items.")]
		public B2MetadataList Metadata {
			get {
				try {
					// Metadata is built with the opposite flag to the result lists, and it is the
					// list that AddMetadata and the upload and bucket calls use as input.
					return new B2MetadataList(obj.GetMetadata(), false);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   Other headers as determined by the user (optional).
		/// </summary>
		/// <remarks>
		///   This allows the user to set up the other headers associated with the request.  This 'other headers' string can contain any additional headers that must be sent to the HTTP server, for example 'Accept: text/html' or 'Host: www.test.com'.  Multiple headers must be separated by a carriage return/line-feed combination ('\r\n').
		/// </remarks>
		[Description("Other headers as determined by the user (optional).")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string OtherHeaders {
			get {
				try {
					return obj.GetOtherHeaders();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetOtherHeaders(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   Determines if local files are overwritten.
		/// </summary>
		/// <remarks>
		///   This property indicates if local files should be overwritten. If this property is True, local files will be overwritten. If the property is False and a local file is encountered, the component will abort the download (or close the file if it was being written to disk).
		/// </remarks>
		[Description("Determines if local files are overwritten.")]
		[Category("BackblazeB2")]
		[DefaultValue(false)]
		public bool Overwrite {
			get {
				try {
					return obj.GetOverwrite();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetOverwrite(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   Collection of headers returned from the last request.
		/// </summary>
		/// <remarks>
		///   This is the collection of headers sent by the server in the last response.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("Collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try {
					// This is a new wrapper on every read. It holds the headers of the last
					// response only, so a later request replaces them.
					return new HeaderList(obj.GetParsedHeaders(), true);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A marker indicating what page of parts to return next.
		/// </summary>
		/// <remarks>
		///   The marker of the page of parts to return next. If you're listing parts by multiple pages, you need to set this property to the nextPartNumber value returned to get the next page of parts.
		/// </remarks>
		[Description("A marker indicating what page of parts to return next.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string PartMarker {
			get {
				try {
					return obj.GetPartMarker();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetPartMarker(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A collection of multipart upload parts.
		/// </summary>
		/// <remarks>
		///   As part of the response to a list parts operation, each part that's returned by Backblaze is stored in an item in this object.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A collection of multipart upload parts.")]
		public B2PartList Parts {
			get {
				try {
					// This is a new wrapper on every read, holding the results of the last part
					// listing.
					return new B2PartList(obj.GetParts(), true);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A prefix used to restrict the results returned when listing files.
		/// </summary>
		/// <remarks>
		///   The prefix to use when listing buckets. If specified, the component will return only bucket names that begin with the specified prefix.
		/// </remarks>
		[Description("A prefix used to restrict the results returned when listing files.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string Prefix {
			get {
				try {
					return obj.GetPrefix();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetPrefix(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A set of properties related to proxy access.
		/// </summary>
		/// <remarks>
		///   A set of properties related to proxy access.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					// A new Proxy wrapper is built on each read, and null passes through
					// unchanged.
					ProxyCredential retval = obj.GetProxy();
					return retval != null ? new Proxy(retval) : null;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					// Assigning null removes the proxy settings from the connection.
					obj.SetProxy(value != null ? value.Unwrap() : null);;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		/// <summary>
		/// The designer persists Proxy only when one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }

		/// <summary>
		///   Additional query parameters to be included in the request.
		/// </summary>
		/// <remarks>
		///   A collection of additional query parameters that can be specified with request.
		/// </remarks>
		[Category("BackblazeB2")]
		[Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
			get {
				try {
					// QueryParams uses the same flag as Metadata, since it is caller-supplied
					// input added to requests.
					return new QueryParamList(obj.GetQueryParams(), false);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   The range of bytes to request.
		/// </summary>
		/// <remarks>
		///   This property contains the range of bytes to request when downloading a file.
		/// </remarks>
		[Description("The range of bytes to request.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string Range {
			get {
				try {
					return obj.GetRange();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetRange(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		/// <remarks>
		///   When set, the component will automatically accept the server certificate if the hash matches.
		/// </remarks>
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("BackblazeB2")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// A null certificate means no certificate is pinned for acceptance.
					CertificateData retval = obj.GetSSLAcceptServerCert();
					return retval != null ? new Certificate(retval) : null;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					// The wrapper is unwrapped to the connection's certificate data. Null removes
					// the pinned certificate.
					obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		/// <summary>
		/// The pinned certificate is persisted only when present. The getter is called twice per
		/// check, each time building a wrapper.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		/// <remarks>
		///   This is the certificate to be used during SSL/TLS negotiation. When the server requests or requires a client certificate, the component will automatically send this one. HTTPS connections only.
		/// </remarks>
		[Description("The certificate to be used during SSL negotiation.")]
		[Category("BackblazeB2")]
		public Certificate SSLCert {
			get {
				try {
					CertificateData retval = obj.GetSSLCert();
					return retval != null ? new Certificate(retval) : null;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					// The client certificate is passed as the connection's data object. Null means
					// none is offered.
					obj.SetSSLCert(value != null ? value.Unwrap() : null);;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		/// <summary>
		/// The designer persists the client certificate only when one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		/// <remarks>
		///   This read-only property contains the server certificate on the current established connection, which is also known as the secure session. When there is no connection, this property is nil.
		/// </remarks>
		[Description("The server certificate for the last established connection.")]
		[Category("BackblazeB2")]
		public Certificate SSLServerCert {
			get {
				try {
					// The server certificate is filled in by the connection after a handshake, so
					// it is null before any secure connection.
					CertificateData retval = obj.GetSSLServerCert();
					return retval != null ? new Certificate(retval) : null;
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		/// <summary>
		/// The server certificate is runtime state and is never written out by the designer.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		///   The byte offset from which to resume the upload or download.
		/// </summary>
		/// <remarks>
		///   If this property is set to anything above <b>-1</b>, then the component will begin uploading or downloading starting at the byte offset specified. This can be useful if a previous transfer was interrupted, allowing the transfer to be resumed from where the transfer was last stopped.
		/// </remarks>
		[Description("The byte offset from which to resume the upload or download.")]
		[Category("BackblazeB2")]
		[DefaultValue(0L)]
		public long StartByte {
			get {
				try {
					// The offset is held as a 64-bit value, so files larger than 2 GB can be
					// resumed at offsets beyond the int range.
					return obj.GetStartByte();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetStartByte(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A timeout for the component.
		/// </summary>
		/// <remarks>
		///   A timeout for the component. The default value for the Timeout property is 60 seconds. If the Timeout property is set to 0, all operations will run uninterrupted until successfully completed, or until an error condition is encountered.
		/// </remarks>
		[Description("A timeout for the component.")]
		[Category("BackblazeB2")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					// The value is in seconds, with 0 meaning no timeout, as the remarks state.
					// The value is handed to the connection unchanged.
					return obj.GetTimeout();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}

		/// <summary>
		///   A marker indicating what page of file versions to return next.
		/// </summary>
		/// <remarks>
		///   The marker of the page of files versions to return next. If you're listing file versions by multiple pages, you need to set the this property to the nextVersionMarker value returned to get the next page of file versions.
		/// </remarks>
		[Description("A marker indicating what page of file versions to return next.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string VersionMarker {
			get {
				try {
					return obj.GetVersionMarker();
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
			set {
				try {
					obj.SetVersionMarker(value);
				}
				catch (EngineException e) {
					throw new ZenleRixBackblazeb2Exception(e);
				}
			}
		}
		#endregion Properties

		#region Events

		/// <summary>
		///   Fires once for each application key returned when listing application keys.
		/// </summary>
		/// <remarks>
		///   Fires once for each application key returned when listing application keys.	<para>When ListAppKeys is called, the oject will fire this event for each item returned in the list. This event returns information about the bucket such as the keyId, keyName, capabilities, and so on.</para>
		/// </remarks>
		[Description("Fires once for each application key returned when listing application keys.")]
		public event OnAppKeyListHandler OnAppKeyList;
		public delegate void OnAppKeyListHandler(object sender, Backblazeb2AppKeyListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireAppKeyList(string keyId, string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long expirationTime) {
			// The args object is only built when at least one handler is attached, so no work is
			// done for unobserved events.
			if (OnAppKeyList != null) {
				Backblazeb2AppKeyListEventArgs e = new Backblazeb2AppKeyListEventArgs();
				// The connection's charset is copied into the args so that string views of byte
				// data in the args decode the same way as FileData does.
				e.Charset = obj.GetCharset();
				e._KeyId = keyId;
				e._KeyName = keyName;
				e._Capabilities = capabilities;
				e._AllowedBucketId = allowedBucketId;
				e._AllowedPrefix = allowedPrefix;
				e._ExpirationTime = expirationTime;
				try {
					OnAppKeyList(this, e);
				}
				catch (Exception ex) {
					// The code -1 marks errors that came from a user handler rather than from the
					// service or the transport.
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the AppKeyList event handler: " + ex.Message);
					ReportEventError(ce);
					// The handler's exception is caught instead of being allowed to unwind through
					// the connection's callback. It is then recorded on the connection with
					// SetPendingError. The text wraps the handler's message under code -1 so the
					// source stays identifiable.
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires once for each bucket returned when listing buckets.
		/// </summary>
		/// <remarks>
		///   Fires once for each bucket returned when listing buckets.	<para>When ListBuckets is called, the oject will fire this event for each item returned in the list. This event returns information about the bucket such as the bucketId, bucketName, acctId, and so on.</para>
		/// </remarks>
		[Description("Fires once for each bucket returned when listing buckets.")]
		public event OnBucketListHandler OnBucketList;
		public delegate void OnBucketListHandler(object sender, Backblazeb2BucketListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBucketList(string id, string name, string kind, long revision) {
			if (OnBucketList != null) {
				Backblazeb2BucketListEventArgs e = new Backblazeb2BucketListEventArgs();
				e.Charset = obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._Kind = kind;
				e._Revision = revision;
				try {
					OnBucketList(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fired when a document finishes transferring.
		/// </summary>
		/// <remarks>
		///   This event is fired when a document finishes transferring either because it has completed or because it was interrupted.
		/// </remarks>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		public delegate void OnEndTransferHandler(object sender, Backblazeb2EndTransferEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				Backblazeb2EndTransferEventArgs e = new Backblazeb2EndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		/// <remarks>
		///   The event is fired in case of exceptional conditions during data delivery.
		/// </remarks>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, Backblazeb2ErrorEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				Backblazeb2ErrorEventArgs e = new Backblazeb2ErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				}
				catch (Exception ex) {
					// Unlike the other Fire methods, this path does not call ReportEventError. A
					// failing OnError handler would otherwise raise OnError again from inside
					// itself. The failure is only stored as the pending error.
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires once for each file returned when listing files.
		/// </summary>
		/// <remarks>
		///   Fires once for each file returned when listing files.	<para>When ListFiles, ListFileVersions or GetFileInfo is called, the oject will fire this event for each file returned. This event returns information about the file such as the bucketId, fileName, fileId, and so on.</para>
		/// </remarks>
		[Description("Fires once for each file returned when listing files.")]
		public event OnFileListHandler OnFileList;
		public delegate void OnFileListHandler(object sender, Backblazeb2FileListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFileList(string id, string name, string bucketId, long size, string contentType, long createdTime, long modifiedTime, string kind, string SHA1Hash) {
			if (OnFileList != null) {
				Backblazeb2FileListEventArgs e = new Backblazeb2FileListEventArgs();
				e.Charset = obj.GetCharset();
				e._Id = id;
				e._Name = name;
				e._BucketId = bucketId;
				e._Size = size;
				e._ContentType = contentType;
				e._CreatedTime = createdTime;
				e._ModifiedTime = modifiedTime;
				e._Kind = kind;
				e._SHA1Hash = SHA1Hash;
				try {
					OnFileList(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the FileList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires after each part in an automatic multipart upload is complete.
		/// </summary>
		/// <remarks>
		///   This event is fired after each part in an automatic multipart upload (see UploadFile) is complete.
		/// </remarks>
		[Description("Fires after each part in an automatic multipart upload is complete.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		public delegate void OnFragmentCompleteHandler(object sender, Backblazeb2FragmentCompleteEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (OnFragmentComplete != null) {
				Backblazeb2FragmentCompleteEventArgs e = new Backblazeb2FragmentCompleteEventArgs();
				e.Charset = obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				// The one-element array stands in for a by-reference flag. The args start from the
				// caller's current value, so a handler that leaves Interrupt alone passes it back
				// unchanged.
				e._Interrupt = interrupt[0];
				try {
					OnFragmentComplete(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
				// The handler's choice is copied back into the one-element array after the handler
				// returns. The caller reads the array, so a handler that sets Interrupt can stop
				// the multipart upload after this fragment. The copy happens even when the handler
				// threw, so a flag set before the throw is still honoured.
				interrupt[0] = e._Interrupt;
			}
		}
		
		/// <summary>
		///   Fired every time a header line comes in.
		/// </summary>
		/// <remarks>
		///   The component fires this event for each header line returned by the server. The component stores a reference to these lines in its <see cref="Backblazeb2.ParsedHeaders">ParsedHeaders</see> collection property. Please refer to the appropriate RFCs for a detailed description of header lines.
		/// </remarks>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		public delegate void OnHeaderHandler(object sender, Backblazeb2HeaderEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				Backblazeb2HeaderEventArgs e = new Backblazeb2HeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires once for each log message.
		/// </summary>
		/// <remarks>
		///   This event contains information about individual requests sent to the Backblaze API, and responses from the service. This information may be useful for debugging purposes.
		/// </remarks>
		[Description("Fires once for each log message.")]
		public event OnLogHandler OnLog;
		public delegate void OnLogHandler(object sender, Backblazeb2LogEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				Backblazeb2LogEventArgs e = new Backblazeb2LogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					OnLog(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires once for each metadata item returned when bucket or file information and metadata is retrieved.
		/// </summary>
		/// <remarks>
		///   Fires once for each metadata item returned when retrieving information about a file or bucket.
		/// </remarks>
		[Description("Fires once for each metadata item returned when bucket or file information and metadata is retrieved.")]
		public event OnMetadataListHandler OnMetadataList;
		public delegate void OnMetadataListHandler(object sender, Backblazeb2MetadataListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMetadataList(string bucketId, string fileId, string name, string value) {
			if (OnMetadataList != null) {
				Backblazeb2MetadataListEventArgs e = new Backblazeb2MetadataListEventArgs();
				e.Charset = obj.GetCharset();
				e._BucketId = bucketId;
				e._FileId = fileId;
				e._Name = name;
				e._Value = value;
				try {
					OnMetadataList(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires once for each part returned when listing a multipart upload's parts.
		/// </summary>
		/// <remarks>
		///   This event is fired once for each part returned when an upload part list is requested. Details pertaining to the part are included.
		/// </remarks>
		[Description("Fires once for each part returned when listing a multipart upload's parts.")]
		public event OnPartListHandler OnPartList;
		public delegate void OnPartListHandler(object sender, Backblazeb2PartListEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash) {
			if (OnPartList != null) {
				Backblazeb2PartListEventArgs e = new Backblazeb2PartListEventArgs();
				e.Charset = obj.GetCharset();
				e._PartNumber = partNumber;
				e._MultipartFileId = multipartFileId;
				e._Size = size;
				e._CreatedTime = createdTime;
				e._SHA1Hash = SHA1Hash;
				try {
					OnPartList(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fires during an upload or download to indicate transfer progress.
		/// </summary>
		/// <remarks>
		///   This event is fired during an upload or download to indicate the progress of the transfer. Note that the PercentDone and TotalBytes parameters may be inaccurate if the server does not provide the values.
		/// </remarks>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;
		public delegate void OnProgressHandler(object sender, Backblazeb2ProgressEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (OnProgress != null) {
				Backblazeb2ProgressEventArgs e = new Backblazeb2ProgressEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					OnProgress(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		/// <remarks>
		///   Fired after the server presents its certificate to the client.	<para>This event fires after the server presents its certificate to the client and allows for custom certificate validation. This event passes back the certificate, information about it and its validity, and the option to accept or reject the certificate.</para>
		/// </remarks>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, Backblazeb2SSLServerAuthenticationEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				Backblazeb2SSLServerAuthenticationEventArgs e = new Backblazeb2SSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				// The encoded certificate is passed as the same byte array the caller supplied. It
				// is not copied.
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// The args are seeded with the caller's current accept value. A handler that does
				// not touch Accept therefore keeps that verdict rather than resetting it to false.
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
				// The handler's accept decision is written back into the one-element array that
				// the caller reads after this returns. Without this copy, a handler that accepts
				// or rejects the certificate would have no effect. The write-back also runs when
				// the handler threw.
				accept[0] = e._Accept;
			}
		}
		
		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		/// <remarks>
		///   The event is fired to indicate changes in the secure connection.
		/// </remarks>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, Backblazeb2SSLStatusEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				Backblazeb2SSLStatusEventArgs e = new Backblazeb2SSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fired when a document starts transferring (after the headers).
		/// </summary>
		/// <remarks>
		///   This event is fired when a document starts transferring (after the headers).
		/// </remarks>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		public delegate void OnStartTransferHandler(object sender, Backblazeb2StartTransferEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				Backblazeb2StartTransferEventArgs e = new Backblazeb2StartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}
		
		/// <summary>
		///   Fired while a document transfers (delivers document).
		/// </summary>
		/// <remarks>
		///   As the document is transferred, this event will fire repeatedly to provide the application with the contents of the document. For large documents, the <i>text</i> parameter may be empty. In this case a file is being downloaded and <see cref="Backblazeb2.FileData">FileData</see> will be empty at the end of the transfer.
		/// </remarks>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		public delegate void OnTransferHandler(object sender, Backblazeb2TransferEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				Backblazeb2TransferEventArgs e = new Backblazeb2TransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				// The transfer chunk array is handed to handlers as given. Whether it stays valid
				// after the event depends on the caller.
				e._TextB = text;
				try {
					OnTransfer(this, e);
				}
				catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.SetPendingError(ce);
				}
			}
		}

		/// <summary>
		/// This forwards an exception thrown by a user event handler to OnError, so the application
		/// sees it even though it is not thrown back through the connection's callback. The args
		/// carry only the code and description taken from the wrapped exception.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				Backblazeb2ErrorEventArgs e = new Backblazeb2ErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				// This call is not wrapped in a try block. An exception thrown by the OnError
				// handler here leaves the Fire method before SetPendingError runs.
				OnError(this, e);
			}
		}
		#endregion


		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// The sync root forwards straight to the connection without the usual EngineException
			// wrapping. Replacing it changes which object the connection locks on.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}





		#region Methods
		/// <summary>
		///   Aborts the Multipart upload.
		/// </summary>
		/// <remarks>
		///   This method aborts a Multipart upload that was started with StartMultipartUpload. Uploaded parts are deleted and the space they were taking up is released to the application key that was provided for authentication. A Multipart upload may be aborted even if it has been completed; however, the method will fail if one of the file parts has already been deleted.
		/// </remarks>
		/// <param name="multipartFileId">The id of the multipart file.</param>
		public void AbortMultipartUpload(string multipartFileId) {
			// The license check runs at most once per instance. After the first call sets
			// rtk_pass, later calls skip it. Every public method except Config's special keys
			// follows this pattern.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Aborting uses the id returned by StartMultipartUpload. The remarks state it
				// fails once any part of that upload has already been deleted.
				obj.AbortMultipartUpload(multipartFileId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="AbortMultipartUpload(string multipartFileId )"/>.
		/// </summary>
		public Task AbortMultipartUploadAsync(string multipartFileId ) {
			// The license check runs on the calling thread before the busy test, so a check that
			// throws leaves no busy marker behind.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one task-based call may be in flight per instance. A non-empty asyncMethodName
			// means a call is still running, and the new call is refused with its name in the
			// message. The blocking methods do not check this marker.
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// The marker is set before the task is queued, so a second async call made right after
			// this one returns sees it as busy.
			asyncMethodName = "AbortMultipartUploadAsync";
			// The work runs on a thread-pool thread. Every event raised during the call, and the
			// Completed event, fires on that thread, not on the thread that started the call.
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.AbortMultipartUpload(multipartFileId);
				}
				catch (EngineException e) {
					// The EngineException is captured rather than rethrown, so the returned task
					// completes normally even when the operation failed. The only place the
					// failure is reported is the Completed event args. Exceptions of other types
					// are not caught and fault the task.
					cex = e;
				}
				finally {
					// The busy marker is cleared in the finally block, before the Completed event
					// is raised. It is cleared on success and on failure alike, so a Completed
					// handler can start the next async call.
					asyncMethodName = "";
					if (AbortMultipartUploadCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						// On success the error fields keep their defaults, so a Completed handler
						// tells success from failure by these fields alone.
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						// The Completed handler runs inside the task, so the task finishes only
						// after every handler has returned.
						AbortMultipartUploadCompleted(this, be);
					}
				}
			} );
		}

		/// <summary>
		/// All Completed events share the same args type and carry no result value. Task-returning
		/// methods deliver their result through the task instead.
		/// </summary>
		public delegate void OnAbortMultipartUploadCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnAbortMultipartUploadCompletedHandler AbortMultipartUploadCompleted;

		/// <summary>
		///   Adds a metadata property, given a name and value.
		/// </summary>
		/// <remarks>
		///   Adds a metadata item which should be included with a file/bucket upload or bucket update. Items are stored in a single string through the <see cref="Backblazeb2.Metadata" /> property. Therefore, to add multiple items, create a single string pertaining to each item in terms of name=value pairs, separated by newlines, and set the <i>Metadata</i> property with that string. Items will be interepreted accordingly when the request is made.
		/// </remarks>
		/// <param name="name">The name of the parameter being added.</param>
		/// <param name="value">The value of the parameter being added.</param>
		public void AddMetadata(string name, string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Each call adds one name/value item to the connection's metadata list. That list
				// is sent with later uploads, bucket creation, or an UpdateBucket call with
				// newMetadata set to true.
				obj.AddMetadata(name, value);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="AddMetadata(string name, string value )"/>.
		/// </summary>
		public Task AddMetadataAsync(string name, string value ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "AddMetadataAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					// Although it is asynchronous, this only changes local state, and it still
					// occupies the single async slot until it finishes.
					obj.AddMetadata(name, value);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (AddMetadataCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						AddMetadataCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnAddMetadataCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnAddMetadataCompletedHandler AddMetadataCompleted;

		/// <summary>
		///   Adds an application query parameter, given a name and value.
		/// </summary>
		/// <remarks>
		///   Adds an application query parameter which should be included in request to the Backblaze API. If there is a query parameter, notes that a '?' is to be preceded before the first query, and a '&amp;' is to be inserted between additional parameters. In addition, url encoding needs to be observed if the value contains spaces, or special charracters such as '&amp;', or '='.
		/// </remarks>
		/// <param name="name">The name of the parameter being added.Please note that url encoding needs to be observed for names that have spaces, or special charracters such as &amp;, or =.</param>
		/// <param name="value">The value of the parameter being added. Please note that url encoding needs to be observed for values that have spaces, or special charracters such as &amp;, or =.</param>
		public void AddQueryParam(string name, string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The name and value are passed as given. The remarks leave URL encoding of
				// special characters to the caller.
				obj.AddQueryParam(name, value);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="AddQueryParam(string name, string value )"/>.
		/// </summary>
		public Task AddQueryParamAsync(string name, string value ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "AddQueryParamAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.AddQueryParam(name, value);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (AddQueryParamCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						AddQueryParamCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnAddQueryParamCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnAddQueryParamCompletedHandler AddQueryParamCompleted;

		/// <summary>
		///   Authorizes the application key.
		/// </summary>
		/// <remarks>
		///   This method authorizes the application. Other class methods automatically call this routine if a request is made without first authorizing. In the end, only one request is made. Therefore, it isn't necessary to authorize prior to making requests with the component. Authorization is performed using the API url supplied during account setup, and the key is required in order to authorize.
		/// </remarks>
		public void Authorize() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// An explicit call is optional, since other methods authorize on demand. Calling
				// it first surfaces credential errors before any file operation.
				obj.Authorize();
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="Authorize()"/>.
		/// </summary>
		public Task AuthorizeAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "AuthorizeAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.Authorize();
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (AuthorizeCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						AuthorizeCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnAuthorizeCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnAuthorizeCompletedHandler AuthorizeCompleted;

		/// <summary>
		///   Ends Multipart upload.
		/// </summary>
		/// <remarks>
		///   This method ends a Multipart upload that was started with StartMultipartUpload. A download should not be attempted until after this method completes.
		/// </remarks>
		/// <param name="multipartFileId">The id of the multipart file.</param>
		public void CompleteMultipartUpload(string multipartFileId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Downloads of the file should wait until this returns, as the remarks state.
				obj.CompleteMultipartUpload(multipartFileId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="CompleteMultipartUpload(string multipartFileId )"/>.
		/// </summary>
		public Task CompleteMultipartUploadAsync(string multipartFileId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CompleteMultipartUploadAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.CompleteMultipartUpload(multipartFileId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (CompleteMultipartUploadCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						CompleteMultipartUploadCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnCompleteMultipartUploadCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnCompleteMultipartUploadCompletedHandler CompleteMultipartUploadCompleted;

		/// <summary>
		///   Set a configuration setting.
		/// </summary>
		/// <remarks>
		///   Sets a configuration setting of the component. 
		///   <para>SetConfig allows the developer to set the value of an internal property based on its respective configuration string.
		/// 
		///   Configuration settings are generally used in cases where there is not a simple corresponding property to be set or redefine the default internal values of the component.
		/// 
		///   Configuration strings are more advanced.</para>
		/// </remarks>
		/// <param name="configurationString">The configuration string to set.</param>
		/// <returns>The current value of the configuration setting (if successful).</returns>
		public string Config(string configurationString) {
			// These four configuration keys are answered here before the license check and without
			// touching the connection. They work on an unlicensed instance and never throw an
			// EngineException.
			if (configurationString == "NodeID") {
				return App.Crypto.NodeInfo.GetNodeId();
			}
			// This build string must match the build number shown by About.
			if (configurationString == "BuildInfo") {
				return "20.0.8223";
			}
			// The major version matches the first part of BuildInfo.
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				return App.Crypto.LicenseManager.GetLicenseInfo(71, typeof(Backblazeb2), this.rtk, "");
			}
			// Any other key goes through the license check and then to the connection, which both
			// applies the setting and returns its current value.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The string is passed through as given, so its syntax is decided by the
				// connection.
				return obj.Config(configurationString);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		///   Copies a file.
		/// </summary>
		/// <remarks>
		///   This method copies a file from one B2 bucket to a location as specified by the destination id and destination file name.
		/// </remarks>
		/// <param name="srcFileId">The id of the source file.</param>
		/// <param name="destBucketId">The id of the destination bucket.</param>
		/// <param name="destFileName">The name of the destination file.</param>
		/// <returns>The destination fileId.</returns>
		public string CopyFile(string srcFileId, string destBucketId, string destFileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The destination file id returned here is null in the task-based version when the
				// copy fails.
				return obj.CopyFile(srcFileId, destBucketId, destFileName);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="CopyFile(string srcFileId, string destBucketId, string destFileName )"/>.
		/// </summary>
		public Task<string> CopyFileAsync(string srcFileId, string destBucketId, string destFileName ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyFileAsync";
			// Task<string> wraps the blocking call's return value. The awaiting code receives the
			// destination file id only on success.
			return Task.Run(() => {
				EngineException cex = null;
				// The result starts as null and stays null when the copy fails, so an awaiting
				// caller gets null instead of an exception and must check CopyFileCompleted or
				// test for null.
				string ret = null;
				try {
					ret = obj.CopyFile(srcFileId, destBucketId, destFileName);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (CopyFileCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						CopyFileCompleted(this, be);
					}
				}
				// The result is returned after the finally block, so the task's value is available
				// only once CopyFileCompleted has run.
				return ret;
			} );
		}

		public delegate void OnCopyFileCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnCopyFileCompletedHandler CopyFileCompleted;

		/// <summary>
		///   Copies a file part.
		/// </summary>
		/// <remarks>
		///   This method copies a file part from one B2 bucket to a locaiton.
		/// </remarks>
		/// <param name="srcFileId">The id of the source file.</param>
		/// <param name="multipartFileId">The id of the multipart file that the part should be copied to.</param>
		/// <param name="partNumber">The part number.</param>
		public void CopyPart(string srcFileId, string multipartFileId, int partNumber) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The part is copied from an existing file into the given multipart upload at the
				// given part number.
				obj.CopyPart(srcFileId, multipartFileId, partNumber);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="CopyPart(string srcFileId, string multipartFileId, int partNumber )"/>.
		/// </summary>
		public Task CopyPartAsync(string srcFileId, string multipartFileId, int partNumber ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CopyPartAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.CopyPart(srcFileId, multipartFileId, partNumber);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (CopyPartCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						CopyPartCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnCopyPartCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnCopyPartCompletedHandler CopyPartCompleted;

		/// <summary>
		///   Sends a create application key request.
		/// </summary>
		/// <remarks>
		///   This method sends a create application key request. The <i>keyName</i> and <i>capabilities</i> parameters are required. <i>validityDuration</i> specifies when the key will expire.
		/// </remarks>
		/// <param name="keyName">The name of the key</param>
		/// <param name="capabilities">A comma-separated string of the capabilities to be enabled.</param>
		/// <param name="allowedBucketId">The ID of the bucket to which the key is restricted.</param>
		/// <param name="allowedPrefix">The prefix of the file name to which the key is restricted.</param>
		/// <param name="validityDuration">When specified, the key will expire the given number of seconds after it was created.</param>
		/// <returns>The ID of the new key.</returns>
		public string CreateAppKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// validityDuration is in seconds after creation, for example 86400 for one day.
				return obj.CreateAppKey(keyName, capabilities, allowedBucketId, allowedPrefix, validityDuration);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="CreateAppKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration )"/>.
		/// </summary>
		public Task<string> CreateAppKeyAsync(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateAppKeyAsync";
			return Task.Run(() => {
				EngineException cex = null;
				// The result is null when creating the key fails, because the EngineException is
				// captured and not rethrown.
				string ret = null;
				try {
					ret = obj.CreateAppKey(keyName, capabilities, allowedBucketId, allowedPrefix, validityDuration);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateAppKeyCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						CreateAppKeyCompleted(this, be);
					}
				}
				return ret;
			} );
		}

		public delegate void OnCreateAppKeyCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnCreateAppKeyCompletedHandler CreateAppKeyCompleted;

		/// <summary>
		///   Sends a create bucket request.
		/// </summary>
		/// <remarks>
		///   This method sends a create bucket request. The <i>bucketName</i> and <i>kind</i> parameters are required. If the Metadata field is set, the metadata is associated with the bucket when it is created.
		/// </remarks>
		/// <param name="bucketName">The name of the bucket to be created. Must be unique within the account (case-sensitive).</param>
		/// <param name="kind">The bucket type: allPublic, allPrivate, or snapshot.</param>
		/// <returns>The ID of the newly-created bucket.</returns>
		public string CreateBucket(string bucketName, string kind) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The kind must be one of the values listed in the parameter notes.
				return obj.CreateBucket(bucketName, kind);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="CreateBucket(string bucketName, string kind )"/>.
		/// </summary>
		public Task<string> CreateBucketAsync(string bucketName, string kind ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateBucketAsync";
			return Task.Run(() => {
				EngineException cex = null;
				// The result is null when creating the bucket fails.
				string ret = null;
				try {
					ret = obj.CreateBucket(bucketName, kind);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (CreateBucketCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						CreateBucketCompleted(this, be);
					}
				}
				return ret;
			} );
		}

		public delegate void OnCreateBucketCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnCreateBucketCompletedHandler CreateBucketCompleted;

		/// <summary>
		///   Sends a delete application key request.
		/// </summary>
		/// <remarks>
		///   This method sends a delete application key request.
		/// </remarks>
		/// <param name="keyId">The ID of the key to remove.</param>
		public void DeleteAppKey(string keyId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The key to delete is identified by its id, not by its name.
				obj.DeleteAppKey(keyId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="DeleteAppKey(string keyId )"/>.
		/// </summary>
		public Task DeleteAppKeyAsync(string keyId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteAppKeyAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.DeleteAppKey(keyId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteAppKeyCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						DeleteAppKeyCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnDeleteAppKeyCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnDeleteAppKeyCompletedHandler DeleteAppKeyCompleted;

		/// <summary>
		///   Sends a delete bucket request.
		/// </summary>
		/// <remarks>
		///   This method sends a delete bucket request.
		/// </remarks>
		/// <param name="bucketId">The id of the bucket to delete.</param>
		public void DeleteBucket(string bucketId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The bucket to delete is identified by its id.
				obj.DeleteBucket(bucketId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="DeleteBucket(string bucketId )"/>.
		/// </summary>
		public Task DeleteBucketAsync(string bucketId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteBucketAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.DeleteBucket(bucketId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteBucketCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						DeleteBucketCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnDeleteBucketCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnDeleteBucketCompletedHandler DeleteBucketCompleted;

		/// <summary>
		///   Sends a delete file request.
		/// </summary>
		/// <remarks>
		///   This method deletes the named file. This is done by deleting the most recent version of the file.
		/// </remarks>
		/// <param name="bucketId">The ID of the bucket holding the file.</param>
		/// <param name="fileName">The name of the file to delete.</param>
		public void DeleteFile(string bucketId, string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The remarks state that this removes the most recent version of the named file.
				obj.DeleteFile(bucketId, fileName);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="DeleteFile(string bucketId, string fileName )"/>.
		/// </summary>
		public Task DeleteFileAsync(string bucketId, string fileName ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteFileAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.DeleteFile(bucketId, fileName);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteFileCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						DeleteFileCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnDeleteFileCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnDeleteFileCompletedHandler DeleteFileCompleted;

		/// <summary>
		///   Sends a request to delete a previous version of a file.
		/// </summary>
		/// <remarks>
		///   This method permanently deletes a previous file version. If the most recent file version is deleted, LastFileVersionId will be empty.
		/// </remarks>
		/// <param name="fileId">The fileId of the file version to delete.</param>
		public void DeleteFileVersion(string fileId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// After the newest version is deleted this way, LastFileVersionId is empty,
				// according to the remarks.
				obj.DeleteFileVersion(fileId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="DeleteFileVersion(string fileId )"/>.
		/// </summary>
		public Task DeleteFileVersionAsync(string fileId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DeleteFileVersionAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.DeleteFileVersion(fileId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (DeleteFileVersionCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						DeleteFileVersionCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnDeleteFileVersionCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnDeleteFileVersionCompletedHandler DeleteFileVersionCompleted;

		/// <summary>
		///   Downloads a file.
		/// </summary>
		/// <remarks>
		///   This method will download the file fileName in the bucket bucketName. The <see cref="Backblazeb2.LocalFile" /> property should be set to the local path where the downloaded file should be saved, or alternatively, the <see cref="Backblazeb2.FileData" /> property may be set; the transfer will automatically save there as well and no events will be raised. If neither are set by the user, the data may be retreived in the <see cref="Backblazeb2.OnTransfer">OnTransfer</see> event. By default, <i>FileData</i>, which is a string, is formatted according to the charset set.
		/// </remarks>
		/// <param name="bucketName">The name of the bucket holding the file.</param>
		/// <param name="fileName">The name of the file to download.</param>
		public void DownloadFile(string bucketName, string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The download target is chosen by the connection from the stream, LocalFile and
				// FileData settings made before this call.
				obj.DownloadFile(bucketName, fileName);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="DownloadFile(string bucketName, string fileName )"/>.
		/// </summary>
		public Task DownloadFileAsync(string bucketName, string fileName ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DownloadFileAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.DownloadFile(bucketName, fileName);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (DownloadFileCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						DownloadFileCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnDownloadFileCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnDownloadFileCompletedHandler DownloadFileCompleted;

		/// <summary>
		///   Requests a file by its id.
		/// </summary>
		/// <remarks>
		///   This method performs a file download given a file id and doesn't require the bucket id. The <see cref="Backblazeb2.LocalFile" /> property should be set to the local path where the downloaded file should be saved, or alternatively, the <see cref="Backblazeb2.FileData" /> property may be set; the transfer will automatically save there as well and no events will be raised. If neither are set by the user, the data may be retreived in the <see cref="Backblazeb2.OnTransfer">OnTransfer</see> event.
		/// </remarks>
		/// <param name="fileId">The ID of the file to download.</param>
		public void DownloadFileById(string fileId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Downloading by id needs no bucket id. It uses the same target settings as
				// DownloadFile.
				obj.DownloadFileById(fileId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="DownloadFileById(string fileId )"/>.
		/// </summary>
		public Task DownloadFileByIdAsync(string fileId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DownloadFileByIdAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.DownloadFileById(fileId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (DownloadFileByIdCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						DownloadFileByIdCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnDownloadFileByIdCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnDownloadFileByIdCompletedHandler DownloadFileByIdCompleted;

		/// <summary>
		///   Sends a request for information about a bucket.
		/// </summary>
		/// <remarks>
		///   If the requested bucket exists, an <see cref="Backblazeb2.OnBucketList">OnBucketList</see> event is fired for it.
		/// </remarks>
		/// <param name="bucketId">The id of the bucket.</param>
		public void GetBucketInfo(string bucketId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The result arrives through OnBucketList rather than as a return value.
				obj.GetBucketInfo(bucketId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="GetBucketInfo(string bucketId )"/>.
		/// </summary>
		public Task GetBucketInfoAsync(string bucketId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetBucketInfoAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.GetBucketInfo(bucketId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetBucketInfoCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						GetBucketInfoCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnGetBucketInfoCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnGetBucketInfoCompletedHandler GetBucketInfoCompleted;

		/// <summary>
		///   Downloads an authorization token.
		/// </summary>
		/// <remarks>
		///   This method downloads an authorization token that can be passed to another application to grant it download access to:<ul><li>A specific bucket</li><li>Files within a bucket with a specific prefix</li><li>A specific file</li></ul>A capability token is valid for download by one client for one bucket for the duration specified. The default duration is 24 hours, but the duration can be set with the ValidDuration propery.
		/// </remarks>
		/// <param name="allowedBucketId">The bucket token is restricted to this bucket. This parameter is required.</param>
		/// <param name="allowedPrefix">The token is restricted to the files which begin with this prefix.</param>
		/// <param name="validityDuration">The token will be valid for this number of seconds.</param>
		/// <returns>The token to be used in restricted downloads.</returns>
		public string GetDownloadAuthToken(string allowedBucketId, string allowedPrefix, int validityDuration) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The duration is in seconds, for example 3600 for one hour. The bucket id is
				// required by the remarks.
				return obj.GetDownloadAuthToken(allowedBucketId, allowedPrefix, validityDuration);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="GetDownloadAuthToken(string allowedBucketId, string allowedPrefix, int validityDuration )"/>.
		/// </summary>
		public Task<string> GetDownloadAuthTokenAsync(string allowedBucketId, string allowedPrefix, int validityDuration ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetDownloadAuthTokenAsync";
			return Task.Run(() => {
				EngineException cex = null;
				// The token result is null when the request fails.
				string ret = null;
				try {
					ret = obj.GetDownloadAuthToken(allowedBucketId, allowedPrefix, validityDuration);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetDownloadAuthTokenCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						GetDownloadAuthTokenCompleted(this, be);
					}
				}
				return ret;
			} );
		}

		public delegate void OnGetDownloadAuthTokenCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnGetDownloadAuthTokenCompletedHandler GetDownloadAuthTokenCompleted;

		/// <summary>
		///   Sends a request for file information.
		/// </summary>
		/// <remarks>
		///   Requests the information about the file a given a FileId. If the requested information exists, an <see cref="Backblazeb2.OnFileList">OnFileList</see> event is fired for it and any metadata item will be returned via the <see cref="Backblazeb2.OnMetadataList">OnMetadataList</see> event.
		/// </remarks>
		/// <param name="fileId">The id of the file.</param>
		public void GetFileInfo(string fileId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The result arrives through OnFileList, with any metadata arriving through
				// OnMetadataList.
				obj.GetFileInfo(fileId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="GetFileInfo(string fileId )"/>.
		/// </summary>
		public Task GetFileInfoAsync(string fileId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GetFileInfoAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.GetFileInfo(fileId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (GetFileInfoCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						GetFileInfoCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnGetFileInfoCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnGetFileInfoCompletedHandler GetFileInfoCompleted;

		/// <summary>
		///   Sends a request to hide the most recent version of the file.
		/// </summary>
		/// <remarks>
		///   If the most recent version of the file is not hidden, this method will make the most recent version of this file hidden. Note that files that have not had any file versions created (such as those that are only partially uploaded) will not be hidden.
		/// </remarks>
		/// <param name="bucketId">The id of the bucket holding the file that should be hidden.</param>
		/// <param name="fileName">The name of the file that should be hidden.</param>
		/// <returns>The id of the hidden file.</returns>
		public string HideFile(string bucketId, string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The returned id is the id reported for the hidden file. Files with no versions
				// are not hidden, according to the remarks.
				return obj.HideFile(bucketId, fileName);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="HideFile(string bucketId, string fileName )"/>.
		/// </summary>
		public Task<string> HideFileAsync(string bucketId, string fileName ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "HideFileAsync";
			return Task.Run(() => {
				EngineException cex = null;
				// The result is null when hiding the file fails.
				string ret = null;
				try {
					ret = obj.HideFile(bucketId, fileName);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (HideFileCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						HideFileCompleted(this, be);
					}
				}
				return ret;
			} );
		}

		public delegate void OnHideFileCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnHideFileCompletedHandler HideFileCompleted;

		/// <summary>
		///   Interrupts the current method.
		/// </summary>
		/// <remarks>
		///   This method interrupts an upload or download Transfer operation. It will cause the transfer to be terminated abnormally, leaving the file without it's final bytes. This method is generally called in the <see cref="Backblazeb2.OnTransfer" /> event handler.
		/// </remarks>
		public void Interrupt() {
			// Interrupt has no task-based version. It is intended to be called while another call
			// is running, typically from inside OnTransfer. It skips the busy marker, so it can
			// run during an async call.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The call goes straight to the connection. The busy marker of the async methods
				// is not checked here, so Interrupt does not conflict with the running call.
				obj.Interrupt();
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}

		/// <summary>
		///   Lists your application keys.
		/// </summary>
		/// <remarks>
		///   This method lists your application keys. If there are more keys than the specified max keys, the NextAppKeyMarker parameter will be populated to be used in the next request.
		/// </remarks>
		public void ListAppKeys() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Key listings page on AppKeyMarker in the same way.
				obj.ListAppKeys();
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="ListAppKeys()"/>.
		/// </summary>
		public Task ListAppKeysAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListAppKeysAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.ListAppKeys();
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListAppKeysCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						ListAppKeysCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnListAppKeysCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnListAppKeysCompletedHandler ListAppKeysCompleted;

		/// <summary>
		///   Sends a request to list all of the buckets in the authenicated account.
		/// </summary>
		/// <remarks>
		///   ListBuckets results in a sequence of <see cref="Backblazeb2.OnBucketList">OnBucketList</see> events, one per bucket returned. Buckets returned adhere to the <see cref="Backblazeb2.Prefix" /> property.
		/// </remarks>
		public void ListBuckets() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The Prefix property filters which bucket names are returned.
				obj.ListBuckets();
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="ListBuckets()"/>.
		/// </summary>
		public Task ListBucketsAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListBucketsAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.ListBuckets();
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListBucketsCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						ListBucketsCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnListBucketsCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnListBucketsCompletedHandler ListBucketsCompleted;

		/// <summary>
		///   Sends a request to list all of the files in a bucket.
		/// </summary>
		/// <remarks>
		///   ListFiles generates an <see cref="Backblazeb2.OnFileList">OnFileList</see> event for each file included in the bucket. If <see cref="Backblazeb2.Delimiter" /> or <see cref="Backblazeb2.FileMarker" /> are set, the list of files will be paginated.
		/// </remarks>
		/// <param name="bucketId">The Id of the bucket containing the files to be listed.</param>
		public void ListFiles(string bucketId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Paging follows the FileMarker and Delimiter set before the call. To get the next
				// page, set FileMarker from the previous response and call again.
				obj.ListFiles(bucketId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="ListFiles(string bucketId )"/>.
		/// </summary>
		public Task ListFilesAsync(string bucketId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListFilesAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.ListFiles(bucketId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListFilesCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						ListFilesCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnListFilesCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnListFilesCompletedHandler ListFilesCompleted;

		/// <summary>
		///   Sends a request to list all of the versions of all files in a bucket.
		/// </summary>
		/// <remarks>
		///   Throughout the Backblaze file system, file version metadata is stored in the form of file versions. ListFileVersions generates an <see cref="Backblazeb2.OnFileList">OnFileList</see> event for each file version. If <see cref="Backblazeb2.Delimiter" />, <see cref="Backblazeb2.FileMarker" />, or <see cref="Backblazeb2.VersionMarker" /> are set, the list of file versions will be paginated.
		/// </remarks>
		/// <param name="bucketId">The id of the bucket containing the files to be listed.</param>
		public void ListFileVersions(string bucketId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// File versions page on both FileMarker and VersionMarker, so both must be set
				// from the previous page to continue.
				obj.ListFileVersions(bucketId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="ListFileVersions(string bucketId )"/>.
		/// </summary>
		public Task ListFileVersionsAsync(string bucketId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListFileVersionsAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.ListFileVersions(bucketId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListFileVersionsCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						ListFileVersionsCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnListFileVersionsCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnListFileVersionsCompletedHandler ListFileVersionsCompleted;

		/// <summary>
		///   Sends a request to list the multipart uploads in the bucket.
		/// </summary>
		/// <remarks>
		///   Lists information about multipart uploads (unfinished large files) that are in a given bucket. Multipart uploads can be started with StartMultipartUpload. This results in an <see cref="Backblazeb2.OnFileList">OnFileList</see> event for each multipart upload.
		/// </remarks>
		/// <param name="bucketId">The id of bucket to list unfinished large files for.</param>
		public void ListMultipartUploads(string bucketId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Each unfinished multipart upload is reported through OnFileList.
				obj.ListMultipartUploads(bucketId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="ListMultipartUploads(string bucketId )"/>.
		/// </summary>
		public Task ListMultipartUploadsAsync(string bucketId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListMultipartUploadsAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.ListMultipartUploads(bucketId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListMultipartUploadsCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						ListMultipartUploadsCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnListMultipartUploadsCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnListMultipartUploadsCompletedHandler ListMultipartUploadsCompleted;

		/// <summary>
		///   Lists the parts that have been uploaded for a multipart upload.
		/// </summary>
		/// <param name="multipartFileId">Id of the destination file.</param>
		public void ListParts(string multipartFileId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Part listings page on PartMarker.
				obj.ListParts(multipartFileId);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="ListParts(string multipartFileId )"/>.
		/// </summary>
		public Task ListPartsAsync(string multipartFileId ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ListPartsAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.ListParts(multipartFileId);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (ListPartsCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						ListPartsCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnListPartsCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnListPartsCompletedHandler ListPartsCompleted;

		/// <summary>
		///   Resets the component to its initial state.
		/// </summary>
		/// <remarks>
		///   Reset is a catch-all reinitialize method. It returns the component to its initialized state.
		/// </remarks>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Reset has no task-based version and does not clear asyncMethodName. An async
				// call still running keeps the instance marked busy.
				obj.Reset();
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}

		/// <summary>
		///   Sends a custom request message.
		/// </summary>
		/// <remarks>
		///   This method sends the specified custom request message to the server. The implementation is based on the set of most frequently used methods but any other like "HEAD", "OPTIONS", "TRACE" can be specified in the <i>httpMethod</i> parameter.
		/// </remarks>
		/// <param name="httpMethod">The method to be used for the request. Example values: GET, POST, DELETE, PUT, PATCH.</param>
		/// <param name="operation">The object affected by the request. The <i>operation</i> string should begin with the open slash character e.g. "/buckets".</param>
		/// <param name="requestBody">The body string to be posted together with the request. </param>
		public void SendCustomRequest(string httpMethod, string operation, string requestBody) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The operation string should begin with "/", as the parameter notes say. The
				// response headers are then available through OnHeader and ParsedHeaders.
				obj.SendCustomRequest(httpMethod, operation, requestBody);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="SendCustomRequest(string httpMethod, string operation, string requestBody )"/>.
		/// </summary>
		public Task SendCustomRequestAsync(string httpMethod, string operation, string requestBody ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SendCustomRequestAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.SendCustomRequest(httpMethod, operation, requestBody);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (SendCustomRequestCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						SendCustomRequestCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnSendCustomRequestCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnSendCustomRequestCompletedHandler SendCustomRequestCompleted;
		/// <summary>
		///   Sets the stream to which download data will be written.
		/// </summary>
		/// <remarks>
		///   <para>This method is provided to facilitiate downloading straight to another stream; for example, a MemoryStream or a FtpStream. The necessity is seen in cases where using a local file or fileData are not reasonable or sufficient. Data is to be written to this stream, it should be able to write (opened for writing). If the stream cannot be written to, the download will fail.</para>
		///   <para>When performing the upload, a stream will be used if specified, and the LocalFile and FileData properties will be ignored.</para>
		/// </remarks>
		/// <param name="downloadStream">The opened stream to which downloaded data will be written.</param>
		public void SetDownloadStream(System.IO.Stream downloadStream) {
			// Setting a stream has no task-based version because it only configures the next
			// transfer and sends no request.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The stream is adapted to the connection's stream type. The caller keeps
				// ownership of the stream and must keep it open and writable until the download
				// ends.
				obj.SetDownloadStream(StreamAdapter.FromStream(downloadStream));
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		/// <summary>
		///   Sets the stream from which to upload data.
		/// </summary>
		/// <remarks>
		///   <para>This method is provided to facilitiate uploading from another stream; for example, a MemoryStream or a FtpStream. The necessity is seen in cases where using a local file or fileData is not reasonable or sufficient. Data is to be read from this stream, it should be opened for reading and have a size.</para>
		///   <para>When performing the upload, a stream will be used if specified, and the LocalFile and FileData properties will be ignored.</para>
		/// </remarks>
		/// <param name="uploadStream">The opened stream from which data will be read to be uploaded.</param>
		public void SetUploadStream(System.IO.Stream uploadStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The upload stream is adapted the same way. It must stay open and readable until
				// the upload ends, and while set it takes precedence over LocalFile and FileData.
				obj.SetUploadStream(StreamAdapter.FromStream(uploadStream));
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}

		/// <summary>
		///   Starts a multipart upload.
		/// </summary>
		/// <remarks>
		///   This method initiates a multpart upload and returns a unique identifier for the upload. The returned multipart file id should be passed to <i>UploadPart</i> to upload the different file fragments, and when done to <i>CompleteMultipartUpload</i> to finish the transfer.
		/// </remarks>
		/// <param name="bucketId">The id of the bucket containing the file.</param>
		/// <param name="fileName">The name of the file where data should be stored in.</param>
		/// <returns>The multipart upload file id.</returns>
		public string StartMultipartUpload(string bucketId, string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The returned id must be kept for every UploadPart, CopyPart, ListParts,
				// CompleteMultipartUpload or AbortMultipartUpload call on this upload.
				return obj.StartMultipartUpload(bucketId, fileName);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="StartMultipartUpload(string bucketId, string fileName )"/>.
		/// </summary>
		public Task<string> StartMultipartUploadAsync(string bucketId, string fileName ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartMultipartUploadAsync";
			return Task.Run(() => {
				EngineException cex = null;
				// The result is null when starting the multipart upload fails. In that case no
				// multipart file id exists to pass to UploadPart or AbortMultipartUpload.
				string ret = null;
				try {
					ret = obj.StartMultipartUpload(bucketId, fileName);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (StartMultipartUploadCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						StartMultipartUploadCompleted(this, be);
					}
				}
				return ret;
			} );
		}

		public delegate void OnStartMultipartUploadCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnStartMultipartUploadCompletedHandler StartMultipartUploadCompleted;

		/// <summary>
		///   Updates a bucket.
		/// </summary>
		/// <remarks>
		///   This method updates either bucket type or bucket metadata for the specified bucket Id. BucketKind is required.
		/// </remarks>
		/// <param name="bucketId">The id of the Bucket to update.</param>
		/// <param name="newKind">The new kind/type of the Bucket.</param>
		/// <param name="newMetadata">If true, update the bucket metadata with the values of Metadata property.</param>
		public void UpdateBucket(string bucketId, string newKind, bool newMetadata) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// When newMetadata is true, the current Metadata list replaces the bucket's
				// metadata. When it is false, only the kind is changed.
				obj.UpdateBucket(bucketId, newKind, newMetadata);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="UpdateBucket(string bucketId, string newKind, bool newMetadata )"/>.
		/// </summary>
		public Task UpdateBucketAsync(string bucketId, string newKind, bool newMetadata ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UpdateBucketAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.UpdateBucket(bucketId, newKind, newMetadata);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (UpdateBucketCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						UpdateBucketCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnUpdateBucketCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnUpdateBucketCompletedHandler UpdateBucketCompleted;

		/// <summary>
		///   Uploads a file.
		/// </summary>
		/// <remarks>
		///   This method will upload a file from the Path specified in the LocalFile parameter and put it in the location specified by the hashed bucket associated with the bucket id File property.
		///   <para>Besides the path and filename/extension, the file upload request requires the bucket ID, and an authorization token. The authorization and the destination can be obtained with the bucketId property.</para>
		///   <para>At a minimum, the LocalFile property should be set prior to calling this method so the component knows the file to upload.</para>
		///   <para>Once the upload is successful, a (new, non-zero)fileId will be returned in the FileId property.</para>
		///   <para>Once the file has been uploaded, a success will be signified by the <see cref="Backblazeb2.OnTransfer">OnTransfer</see> event's enablement showing the total bytes transferred equaling the total bytes in the file.</para>
		///   <para>Please note that the Backblaze API supports automatic SHA1 verification of incoming data. It only works when the user supplies the SHA1 value upfront, which is not possible when uploading a fresh file using this component.</para>
		///   <para>NOTE: not to be confused with the CreateBucket method, this one initiates a bucket upload for large files using the start, part, and finish methods.</para>
		/// </remarks>
		/// <param name="bucketId">The id of the bucket containing the file to be uploaded.</param>
		/// <param name="fileName">The name of the file to be uploaded.</param>
		/// <returns>The uploaded fileId.</returns>
		public string UploadFile(string bucketId, string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The returned file id is the only direct handle to the new version.
				// DeleteFileVersion and GetFileInfo take this id.
				return obj.UploadFile(bucketId, fileName);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="UploadFile(string bucketId, string fileName )"/>.
		/// </summary>
		public Task<string> UploadFileAsync(string bucketId, string fileName ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UploadFileAsync";
			return Task.Run(() => {
				EngineException cex = null;
				// The result is null when the upload fails.
				string ret = null;
				try {
					ret = obj.UploadFile(bucketId, fileName);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (UploadFileCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						UploadFileCompleted(this, be);
					}
				}
				return ret;
			} );
		}

		public delegate void OnUploadFileCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnUploadFileCompletedHandler UploadFileCompleted;

		/// <summary>
		///   Uploads a Multipart upload part.
		/// </summary>
		/// <remarks>
		///   This method uploads a Multipart upload part given a MultipartFileId and part number. Parts must be a minimum size, except for the last part, specified in the minimumPartSize property in the account class.
		/// </remarks>
		/// <param name="multipartFileId">The id of the file where the part should be stored.</param>
		/// <param name="partNumber">The part number.</param>
		public void UploadPart(string multipartFileId, int partNumber) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Part numbers identify each fragment within one multipart file id.
				// CompleteMultipartUpload joins the parts under that same id.
				obj.UploadPart(multipartFileId, partNumber);
			}
			catch (EngineException e) {
				throw new ZenleRixBackblazeb2Exception(e);
			}
		}
		
		/// <summary>
		/// Async version of <see cref="UploadPart(string multipartFileId, int partNumber )"/>.
		/// </summary>
		public Task UploadPartAsync(string multipartFileId, int partNumber ) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "UploadPartAsync";
			return Task.Run(() => {
				EngineException cex = null;
				try {
					obj.UploadPart(multipartFileId, partNumber);
				}
				catch (EngineException e) {
					cex = e;
				}
				finally {
					asyncMethodName = "";
					if (UploadPartCompleted != null) {
						Backblazeb2AsyncCompletedEventArgs be = new Backblazeb2AsyncCompletedEventArgs();
						if (cex != null) {
							be._ErrorCode = cex.GetCode();
							be._Description = cex.GetDescription();
						}
						UploadPartCompleted(this, be);
					}
				}
			} );
		}

		public delegate void OnUploadPartCompletedHandler(object sender, Backblazeb2AsyncCompletedEventArgs e);
		public event OnUploadPartCompletedHandler UploadPartCompleted;
		#endregion
	}
}
