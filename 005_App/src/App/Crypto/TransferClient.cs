/*
 * Gives callers one client for remote file work (upload, download, list, make and remove folders,
 * rename, delete) across fourteen numbered back ends, each served by its own lazily created
 * provider object. The caller sets shared state first: remote directory and file, local file or
 * stream, overwrite flag, encryption values, firewall, proxy and ClientConfig. Each Start method
 * then goes through RunAction. RunAction marks the client busy, PrepareProvider pushes that shared
 * state into the provider for the current serviceProvider, and a per-action method routes to that
 * provider's call. Providers report back through the Report methods, which filter listings,
 * reformat dates and forward events to the listener given at construction.
 */
using SharedCore;
using System;

namespace App.Crypto
{
	/// <summary>
	/// Holds one cached provider per back end, and all of them read the same shared settings. Only
	/// one action runs at a time. Changing serviceProvider between actions switches which cached
	/// provider is prepared and used. The other providers are kept, not dropped.
	/// </summary>
	internal class TransferClient : TransferBase, ICloudComponent3, IComponentConfig
	{
		/// <summary>
		/// The switches below use the same numbers as literals, not these names. Id 5 has no
		/// constant and no provider, and SetServiceProvider rejects it.
		/// </summary>
		internal const int ProviderIdAmazonS3 = 0;
		internal const int ProviderIdOne = 1;
		internal const int ProviderIdTwo = 2;
		internal const int ProviderIdGoogleDrive = 3;
		internal const int ProviderIdFour = 4;
		internal const int ProviderIdAzureBlob = 6;
		internal const int ProviderIdSeven = 7;
		internal const int ProviderIdDigitalOcean = 8;
		internal const int ProviderIdNine = 9;
		internal const int ProviderIdTen = 10;
		internal const int ProviderIdAzureFile = 11;
		internal const int ProviderIdBackblazeB2 = 12;
		internal const int ProviderIdThirteen = 13;
		internal const int ProviderIdFourteen = 14;
		private const int ProviderCount = 15;
		/// <summary>
		/// RunAction dispatches on these codes as literals. Code 6 goes to DeleteRemoteFile and
		/// code 7 to ListDirectory, where it also lets ReportDirListing accept entries.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionMakeDirectory = 1;
		private const int ActionRemoveDirectory = 2;
		private const int ActionUpload = 3;
		private const int ActionDownload = 4;
		private const int ActionRename = 5;
		private const int ActionDeleteFile = 6;
		private const int ActionListDirectory = 7;
		private const string DefaultDateFormat = "yyyy-MM-dd'T'HH:mm:ss";
		private const string RfcDateFormat = "DDD, dd MMM yyyy HH:mm:ss";
		private const string IsoDateFormatWithZone = "yyyy-MM-ddTHH:mm:ssGGGG";
		private const string IsoDateFormat = "yyyy-MM-ddTHH:mm:ss";
		private const string IsoDateFormatTenths = "yyyy-MM-ddTHH:mm:ss.x";
		private const string IsoDateFormatHundredths = "yyyy-MM-ddTHH:mm:ss.xx";
		private const string IsoDateFormatThousandths = "yyyy-MM-ddTHH:mm:ss.xxx";
		/// <summary>
		/// FormatDate passes these patterns to TimestampConverter.Parse to read the timestamp text
		/// a provider reports for each listed entry.
		/// </summary>
		public static string[] SupportedDateFormats = new string[]
		{
			"yyyy-MM-dd'T'HH:mm:ss.SSS'Z'",
			"yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
			"yyyy-MM-dd'T'HH:mm:ss.SS'Z'",
			"yyyy-MM-dd'T'HH:mm:ss.ff'Z'",
			"yyyy-MM-dd'T'HH:mm:ss.S'Z'",
			"yyyy-MM-dd'T'HH:mm:ss.f'Z'",
			"yyyy-MM-dd'T'HH:mm:ss'Z'",
			"yyyy-MM-dd'T'HH:mm:sszzzz",
			"yyyy-MM-dd HH:mm:ss",
			"yyyyMMdd HH:mm:ss",
			"E, dd MMM yyyy HH:mm:ss z",
			"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'"
		};

		/// <summary>
		/// When true, DownloadFile accepts having no local file and no stream, and ReportTransfer
		/// asks the active provider to suppress its local write before firing the Transfer event.
		/// </summary>
		private bool allowTransferEventOnly = false;

		/// <summary>
		/// GetTimeout and SetTimeout read and write this field. PrepareProvider hands the same
		/// value to each provider's SetEncryptionAlgorithm.
		/// </summary>
		private int encryptionAlgorithm = 0;

		/// <summary>
		/// Used by ReportDirListing when matching listed names against the remoteFile mask. True
		/// means matching ignores case.
		/// </summary>
		private bool ignoreFileMaskCasing = true;

		/// <summary>
		/// Only the provider 1 upload path reads this. When a file exists and overwrite is on, the
		/// upload goes through UploadNewVersion instead of delete-then-upload.
		/// </summary>
		private bool newVersionOnOverwrite = false;

		/// <summary>
		/// Checked here before downloads and several uploads. It is also passed to every provider
		/// in PrepareProvider.
		/// </summary>
		private bool overwrite = false;

		/// <summary>
		/// When false, the providers 0, 7 and 8 list with a "/" delimiter. Providers 6, 9, 12, 13
		/// and 14 receive the flag directly.
		/// </summary>
		protected internal bool recursiveDirList = false;

		/// <summary>
		/// Selects the cached provider that every switch in this class uses. Valid values are 0 to
		/// 14 except 5. ResetState sets it back to 0.
		/// </summary>
		private int serviceProvider = 0;

		/// <summary>
		/// PrepareProvider sends this to the provider, and DownloadFile checks it. Every upload
		/// path calls SetStartByte(0) on the provider afterwards, so it has no effect on uploads.
		/// </summary>
		private long startByte = 0L;

		/// <summary>
		/// Each provider field is null until GetConfigurationItem or PrepareProvider first needs it
		/// for its id. It then stays cached until ResetState clears it.
		/// </summary>
		private ComponentCore2 amazonS3 = null;

		private AzureBlobProvider azureBlob = null;

		private AzureFileProvider azureFile = null;

		private S3BucketProvider backblazeB2 = null;

		private FileListingCache listingCache = null;

		private TransferConfigNode digitalOcean = null;

		private RootedProvider rootedProvider = null;

		private GoogleDriveProvider googleDrive = null;

		private GoogleStorageProvider googleStorage = null;

		private DropboxProvider dropbox = null;

		private IbmStorageProvider ibmStorage = null;

		private LinodeFileSystem linode = null;

		private DirectoryListing directoryListing = null;

		private NativeEngine nativeEngine = null;

		/// <summary>
		/// Zero means idle. Otherwise it holds the action code RunAction is running. CheckIdle and
		/// ReportDirListing both read it.
		/// </summary>
		private int currentAction = 0;

		/// <summary>
		/// SyncFirewall compares this object with each provider's firewall before every action.
		/// SetFirewallSettings stores the caller's instance as given.
		/// </summary>
		private FirewallSettings firewall;

		/// <summary>
		/// SetDownloadStream sets this and clears the local file name when it is non-null.
		/// DownloadFile hands it to the provider and accepts it in place of a local file.
		/// </summary>
		private StreamAdapter downloadStream = null;

		/// <summary>
		/// SetUploadStream sets this and clears the local file name when it is non-null. UploadFile
		/// hands it to the provider and accepts it in place of a local file.
		/// </summary>
		private StreamAdapter uploadStream = null;

		private ProxyCredential proxy;

		/// <summary>
		/// PrepareProvider passes the pre- and post-transfer callbacks to the provider before each
		/// action. ResetState does not clear them.
		/// </summary>
		private CertificateData preTransferCallback = null;

		private CertificateData postTransferCallback = null;

		/// <summary>
		/// Refreshed from the prepared provider on each PrepareProvider call. It stays null until
		/// the first action.
		/// </summary>
		private CertificateData activeCallback = null;

		/// <summary>
		/// Supplies endpoint, region, user agent, bucket and other values that PrepareProvider maps
		/// onto providers differently per id.
		/// </summary>
		private ClientConfig transferSettings = new ClientConfig();

		/// <summary>
		/// Filled by ReportDirListing during a listing and cleared at the start of each listing.
		/// NormalizedFileName indexes into it.
		/// </summary>
		private ObjectList fileListing = new ObjectList();

		/// <summary>
		/// Sent as the remote path to providers 1, 2, 3, 4 and 9, and as the delegation token to
		/// provider 10.
		/// </summary>
		private TextBuffer remotePath = new TextBuffer();

		/// <summary>
		/// Output pattern for listed timestamps. ResetState sets it to the ISO-style default, and
		/// the DateFormat configuration key replaces it. If it is empty, FormatDate leaves
		/// timestamps as reported.
		/// </summary>
		private TextBuffer dateFormat = new TextBuffer();

		/// <summary>
		/// The salt, IV and key texts are sent to every provider in PrepareProvider. DownloadFile
		/// also checks whether all three are empty before it requires an existing local file for
		/// StartByte &gt; 0.
		/// </summary>
		private TextBuffer encryptionSalt = new TextBuffer();

		private TextBuffer encryptionIv = new TextBuffer();

		private TextBuffer encryptionKey = new TextBuffer();

		/// <summary>
		/// SetLocalFile copies into this instance instead of replacing it, so the reference
		/// returned by GetLocalFile stays valid.
		/// </summary>
		private LocalFileSpec localFile = new LocalFileSpec();

		private TextBuffer localHost = new TextBuffer();

		/// <summary>
		/// Name of the file for upload, download and rename. It acts as a name mask during
		/// listings, and MakeDirectory overwrites it with the resolved path.
		/// </summary>
		private TextBuffer remoteFile = new TextBuffer();

		/// <summary>
		/// Either empty or a "/"-prefixed path rebuilt from directorySegments by
		/// SetRemoteDirectory. ResolvePath joins relative names onto it.
		/// </summary>
		private TextBuffer remoteDirectory = new TextBuffer();

		/// <summary>
		/// The segment list that relative SetRemoteDirectory calls navigate from. "." is skipped
		/// and ".." pops the last segment.
		/// </summary>
		private StringList directorySegments = new StringList();

		/// <summary>
		/// Stays null unless the listener implements ICloudComponent3. In that case every Fire
		/// method below does nothing.
		/// </summary>
		private ICloudComponent3 eventTarget = null;

		/// <summary>
		/// The listener is kept only if it implements ICloudComponent3. Firewall and proxy objects
		/// are created here and not in ResetState, so Reset keeps them.
		/// </summary>
		public TransferClient(object listener, object owner) : base(owner)
		{
			if (listener is ICloudComponent3)
			{
				this.eventTarget = (ICloudComponent3)listener;
			}
			this.firewall = new FirewallSettings();
			this.proxy = new ProxyCredential();
			this.ResetState();
		}

		/// <summary>
		/// Restores defaults and drops every cached provider, so the next action or configuration
		/// call builds a fresh one. It leaves the listener, firewall, proxy and the pre- and
		/// post-transfer callbacks alone.
		/// </summary>
		private void ResetState()
		{
			this.allowTransferEventOnly = false;
			this.currentAction = 0;
			this.downloadStream = null;
			this.encryptionAlgorithm = 0;
			this.ignoreFileMaskCasing = true;
			this.newVersionOnOverwrite = false;
			this.overwrite = false;
			this.recursiveDirList = false;
			this.directorySegments.Clear();
			this.serviceProvider = 0;
			this.startByte = 0L;
			this.uploadStream = null;
			this.amazonS3 = null;
			this.azureBlob = null;
			this.azureFile = null;
			this.listingCache = null;
			this.backblazeB2 = null;
			this.digitalOcean = null;
			this.rootedProvider = null;
			this.googleDrive = null;
			this.googleStorage = null;
			this.dropbox = null;
			this.ibmStorage = null;
			this.linode = null;
			this.directoryListing = null;
			this.nativeEngine = null;
			// Resets whatever ClientConfig is held. After SetTransferSettings that is the caller's
			// own object.
			this.transferSettings.Reset();
			this.remotePath.Clear();
			// Same text as DefaultDateFormat. A Reset discards any DateFormat set through
			// configuration.
			this.dateFormat.SetText("yyyy-MM-dd'T'HH:mm:ss");
			this.fileListing.Clear();
			this.encryptionSalt.Clear();
			this.encryptionIv.Clear();
			this.encryptionKey.Clear();
			this.localFile.Clear();
			this.localHost.Clear();
			this.remoteFile.Clear();
			this.remoteDirectory.Clear();
		}

		public string GetRemotePath()
		{
			return this.remotePath.GetText();
		}

		public void SetRemotePath(string value)
		{
			this.remotePath.SetText(value);
		}

		/// <summary>
		/// Returns the encryptionAlgorithm field, the value passed to providers as the encryption
		/// algorithm.
		/// </summary>
		public int GetTimeout()
		{
			return this.encryptionAlgorithm;
		}

		public void SetTimeout(int value)
		{
			this.encryptionAlgorithm = value;
		}

		public string GetEncryptionIv()
		{
			return this.encryptionIv.GetText();
		}

		public void SetEncryptionIv(string value)
		{
			this.encryptionIv.SetText(value);
		}

		public string GetEncryptionKey()
		{
			return this.encryptionKey.GetText();
		}

		public void SetEncryptionKey(string value)
		{
			this.encryptionKey.SetText(value);
		}

		public string GetEncryptionSalt()
		{
			return this.encryptionSalt.GetText();
		}

		public void SetEncryptionSalt(string value)
		{
			this.encryptionSalt.SetText(value);
		}

		/// <summary>
		/// True only between actions. RunAction's finally block sets currentAction back to 0 even
		/// after a failure.
		/// </summary>
		public bool IsIdle()
		{
			return this.currentAction == 0;
		}

		/// <summary>
		/// Returns the path held in localFile. The name is cleared to "" whenever a non-null stream
		/// is set.
		/// </summary>
		public string GetLocalFileName()
		{
			return this.ReadLocalPath();
		}

		public void SetLocalFileName(string value)
		{
			this.localFile.SetPath(value);
		}

		public string ReadLocalPath()
		{
			return this.localFile.GetPath();
		}

		public LocalFileSpec GetLocalFile()
		{
			return this.localFile;
		}

		public void SetLocalFile(LocalFileSpec value)
		{
			this.localFile.CopyFrom(value);
		}

		public string GetLocalHost()
		{
			return this.localHost.GetText();
		}

		public void SetLocalHost(string value)
		{
			this.localHost.SetText(value);
		}

		public bool GetOverwrite()
		{
			return this.overwrite;
		}

		public void SetOverwrite(bool value)
		{
			this.overwrite = value;
		}

		public string GetRemoteFile()
		{
			return this.remoteFile.GetText();
		}

		/// <summary>
		/// Backslashes become forward slashes, so "a\b.txt" is stored as "a/b.txt" and later joins
		/// cleanly in ResolvePath.
		/// </summary>
		public void SetRemoteFile(string value)
		{
			this.remoteFile.SetText(value);
			this.remoteFile.Replace("\\", "/");
		}

		public string GetRemoteDirectory()
		{
			return this.remoteDirectory.GetText();
		}

		/// <summary>
		/// Splits the path on "/" with empty pieces dropped, then either replaces the segments
		/// (absolute) or walks them (relative), and finally rebuilds remoteDirectory. Example with
		/// segments [a,b]: "../c/./d" pops b, adds c, skips ".", adds d, giving "/a/c/d". Empty
		/// text or "/" clears everything, which is the root.
		/// </summary>
		public void SetRemoteDirectory(string value)
		{
			TextBuffer path = new TextBuffer();
			// Throws 143 while an action runs, so the directory cannot change under a provider
			// call.
			this.CheckIdle();
			path.SetText(value);
			path.Replace("\\", "/");
			if (path.Length() > 0 && !path.EqualsText("/"))
			{
				StringList segments = new StringList();
				// Must be read before SplitPath, because splitting drops the empty leading piece
				// and loses the "/".
				bool isAbsolute = path.StartsWith("/");
				this.SplitPath(path.GetText(), "/", segments);
				// Absolute paths are copied segment by segment with no "." or ".." handling.
				// "/x/../y" therefore stays "/x/../y".
				if (isAbsolute)
				{
					this.directorySegments.Clear();
					int i = 0;
					while (i < segments.Count())
					{
						this.directorySegments.Add(segments.GetItem(i));
						i++;
					}
				}
				else
				{
					for (int j = 0; j < segments.Count(); j++)
					{
						if (this.CompareText(".", segments.GetItem(j)) != 0)
						{
							if (this.CompareText("..", segments.GetItem(j)) == 0)
							{
								if (this.directorySegments.Count() <= 0)
								{
									// Trying ".." at the root throws 604. Segments popped earlier
									// in this same call are already gone.
									throw new EngineException(604, "Cannot change to parent directory. The current directory is the root.");
								}
								this.directorySegments.RemoveAt(this.directorySegments.Count() - 1);
							}
							else
							{
								this.directorySegments.Add(segments.GetItem(j));
							}
						}
					}
				}
				// Rebuilt with a leading "/" per segment, so [a,c] becomes "/a/c". No trailing
				// slash is added.
				this.remoteDirectory.Clear();
				int k = 0;
				while (k < this.directorySegments.Count())
				{
					this.remoteDirectory.Append("/");
					this.remoteDirectory.Append(this.directorySegments.GetItem(k));
					k++;
				}
			}
			else
			{
				// Covers both "" and "/". Later ResolvePath calls then produce "/name".
				this.remoteDirectory.SetText("");
				this.directorySegments.Clear();
			}
		}

		public int GetServiceProvider()
		{
			return this.serviceProvider;
		}

		public void SetServiceProvider(int value)
		{
			// Rejects negatives, 5 and anything from 15 up with code 202, leaving the current
			// provider unchanged.
			if (value < 0 || value == 5 || value >= 15)
			{
				throw new EngineException(202, "Invalid service provider.");
			}
			this.serviceProvider = value;
		}

		public long GetStartByte()
		{
			return this.startByte;
		}

		public void SetStartByte(long value)
		{
			this.startByte = value;
		}

		public ClientConfig GetTransferSettings()
		{
			return this.transferSettings;
		}

		/// <summary>
		/// Stores the reference as given, so later changes by the caller reach the next
		/// PrepareProvider call.
		/// </summary>
		public void SetTransferSettings(ClientConfig value)
		{
			this.transferSettings = value;
		}

		/// <summary>
		/// Returns the live list. It is cleared and refilled by the next listing.
		/// </summary>
		public ObjectList GetFileListing()
		{
			return this.fileListing;
		}

		public FirewallSettings GetFirewallSettings()
		{
			return this.firewall;
		}

		public void SetFirewallSettings(FirewallSettings value)
		{
			this.firewall = value;
		}

		public ProxyCredential GetProxySettings()
		{
			return this.proxy;
		}

		public void SetProxySettings(ProxyCredential value)
		{
			this.proxy = value;
		}

		/// <summary>
		/// A listener that does not implement ICloudComponent3 is ignored, and the previous event
		/// target is kept.
		/// </summary>
		public void SetEventListener(object listener)
		{
			if (listener is ICloudComponent3)
			{
				this.eventTarget = (ICloudComponent3)listener;
			}
		}

		public CertificateData GetPreTransferCallback()
		{
			return this.preTransferCallback;
		}

		public void SetPreTransferCallback(CertificateData value)
		{
			this.preTransferCallback = value;
		}

		public CertificateData GetPostTransferCallback()
		{
			return this.postTransferCallback;
		}

		public void SetPostTransferCallback(CertificateData value)
		{
			this.postTransferCallback = value;
		}

		/// <summary>
		/// Holds the value the provider reported during the most recent PrepareProvider call, not
		/// one set by the caller.
		/// </summary>
		public CertificateData GetActiveCallback()
		{
			return this.activeCallback;
		}

		public void Reset()
		{
			this.ResetState();
		}

		/// <summary>
		/// Handles the client's own keys first. A query returns the current value, and a set stores
		/// the value and returns "". Any other key goes to the provider for the current
		/// serviceProvider, which is created here if needed so settings can be applied before the
		/// first action.
		/// </summary>
		protected internal override string GetConfigurationItem(ArgumentReader argument)
		{
			string result;
			if (argument.Is("AllowTransferEventOnly"))
			{
				if (argument.IsQuery())
				{
					result = this.allowTransferEventOnly.ToString();
				}
				else
				{
					this.allowTransferEventOnly = argument.GetBool();
					result = "";
				}
			}
			else if (argument.Is("DateFormat"))
			{
				if (argument.IsQuery())
				{
					result = this.dateFormat.GetText();
				}
				else
				{
					this.dateFormat.SetText(argument.GetValue());
					result = "";
				}
			}
			else if (argument.Is("EncryptionIV"))
			{
				if (argument.IsQuery())
				{
					result = this.GetEncryptionIv();
				}
				else
				{
					this.SetEncryptionIv(argument.GetValue());
					result = "";
				}
			}
			else if (argument.Is("EncryptionKey"))
			{
				if (argument.IsQuery())
				{
					result = this.GetEncryptionKey();
				}
				else
				{
					this.SetEncryptionKey(argument.GetValue());
					result = "";
				}
			}
			else if (argument.Is("IgnoreFileMaskCasing"))
			{
				if (argument.IsQuery())
				{
					result = this.ignoreFileMaskCasing.ToString();
				}
				else
				{
					this.ignoreFileMaskCasing = argument.GetBool();
					result = "";
				}
			}
			else if (argument.Is("NewVersionOnOverwrite"))
			{
				// Produces the same "True"/"False" text that bool.ToString gives for the other
				// flags.
				if (argument.IsQuery())
				{
					if (this.newVersionOnOverwrite)
					{
						result = "True";
					}
					else
					{
						result = "False";
					}
				}
				else
				{
					this.newVersionOnOverwrite = argument.GetBool();
					result = "";
				}
			}
			else if (argument.Is("NormalizedFileName") && argument.IsQuery())
			{
				// Checked only for queries. A set of NormalizedFileName falls through to the
				// provider dispatch instead.
				if (this.serviceProvider != 3)
				{
					throw new EngineException(601, "NormalizedFileName can only be used with the GoogleDrive provider.");
				}
				// An index outside the current fileListing returns "" rather than throwing. The
				// value is the fileId stored when the entry was reported.
				int index = argument.GetIndex();
				if (index >= 0 && index < this.fileListing.GetCount())
				{
					result = ((PartInfo2)this.fileListing.GetItem(index)).GetUploadId();
				}
				else
				{
					result = "";
				}
			}
			else if (argument.Is("RecursiveDirList"))
			{
				if (argument.IsQuery())
				{
					result = this.recursiveDirList.ToString();
				}
				else
				{
					this.recursiveDirList = argument.GetBool();
					result = "";
				}
			}
			else
			{
				// Each lazily created provider is wired both ways. The forwarder gets this client
				// at construction and the new provider afterwards, so provider events reach the
				// Report methods.
				switch (this.serviceProvider)
				{
				case 0:
					if (this.amazonS3 == null)
					{
						BucketListForwarder forwarder = new BucketListForwarder(this);
						this.amazonS3 = new ComponentCore2(forwarder, this.context);
						forwarder.SetFilter(this.amazonS3);
					}
					result = this.amazonS3.ReadConfiguration(argument);
					break;
				case 1:
					if (this.listingCache == null)
					{
						ResourceForwarder forwarder = new ResourceForwarder(this);
						this.listingCache = new FileListingCache(forwarder, this.context);
						forwarder.SetResourceSource(this.listingCache);
					}
					result = this.listingCache.ReadConfiguration(argument);
					break;
				case 2:
					if (this.rootedProvider == null)
					{
						LinkForwarder forwarder = new LinkForwarder(this);
						this.rootedProvider = new RootedProvider(forwarder, this.context, this);
						forwarder.SetLinkSource(this.rootedProvider);
					}
					result = this.rootedProvider.ReadConfiguration(argument);
					break;
				case 3:
					if (this.googleDrive == null)
					{
						SharedDriveForwarder forwarder = new SharedDriveForwarder(this);
						this.googleDrive = new GoogleDriveProvider(forwarder, this.context, this);
						forwarder.SetDriveChangeSource(this.googleDrive);
					}
					result = this.googleDrive.ReadConfiguration(argument);
					break;
				default:
					switch (this.serviceProvider)
					{
					case 4:
						if (this.directoryListing == null)
						{
							DriveForwarder forwarder = new DriveForwarder(this);
							this.directoryListing = new DirectoryListing(forwarder, this.context, this);
							forwarder.SetDriveSource(this.directoryListing);
						}
						result = this.directoryListing.ReadConfiguration(argument);
						break;
					case 6:
						if (this.azureBlob == null)
						{
							BlobForwarder forwarder = new BlobForwarder(this);
							this.azureBlob = new AzureBlobProvider(forwarder, this.context);
							forwarder.SetBlobSource(this.azureBlob);
						}
						result = this.azureBlob.ReadConfiguration(argument);
						break;
					case 7:
						if (this.nativeEngine == null)
						{
							RemoteListForwarder forwarder = new RemoteListForwarder(this);
							this.nativeEngine = new NativeEngine(forwarder, this.context);
							forwarder.SetFilter(this.nativeEngine);
						}
						result = this.nativeEngine.ReadConfiguration(argument);
						break;
					case 8:
						if (this.digitalOcean == null)
						{
							FileListForwarder forwarder = new FileListForwarder(this);
							this.digitalOcean = new TransferConfigNode(forwarder, this.context);
							forwarder.SetFilter(this.digitalOcean);
						}
						// Provider 8 answers configuration through GetPropertyValue instead of
						// ReadConfiguration.
						result = this.digitalOcean.GetPropertyValue(argument);
						break;
					case 9:
						if (this.googleStorage == null)
						{
							CloudListForwarder forwarder = new CloudListForwarder(this);
							this.googleStorage = new GoogleStorageProvider(forwarder, this.context, this);
							forwarder.SetFilter(this.googleStorage);
						}
						result = this.googleStorage.ReadConfiguration(argument);
						break;
					case 10:
						if (this.dropbox == null)
						{
							FolderForwarder forwarder = new FolderForwarder(this);
							this.dropbox = new DropboxProvider(forwarder, this.context, this);
							forwarder.SetFolderSource(this.dropbox);
						}
						result = this.dropbox.ReadConfiguration(argument);
						break;
					case 11:
						if (this.azureFile == null)
						{
							ShareForwarder forwarder = new ShareForwarder(this);
							this.azureFile = new AzureFileProvider(forwarder, this.context);
							forwarder.SetShareSource(this.azureFile);
						}
						result = this.azureFile.ReadConfiguration(argument);
						break;
					case 12:
						if (this.backblazeB2 == null)
						{
							FileForwarder forwarder = new FileForwarder(this);
							this.backblazeB2 = new S3BucketProvider(forwarder, this.context);
							forwarder.SetFileSource(this.backblazeB2);
						}
						result = this.backblazeB2.ReadConfiguration(argument);
						break;
					case 13:
						if (this.ibmStorage == null)
						{
							DirectoryListForwarder forwarder = new DirectoryListForwarder(this);
							this.ibmStorage = new IbmStorageProvider(forwarder, this.context, this);
							forwarder.SetFilter(this.ibmStorage);
						}
						result = this.ibmStorage.ReadConfiguration(argument);
						break;
					case 14:
						if (this.linode == null)
						{
							ArchiveListForwarder forwarder = new ArchiveListForwarder(this);
							this.linode = new LinodeFileSystem(forwarder, this.context, this);
							forwarder.SetFilter(this.linode);
						}
						result = this.linode.ReadConfiguration(argument);
						break;
					default:
						// Only ids without a provider here reach the base class handler.
						result = base.GetConfigurationItem(argument);
						break;
					}
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Runs action code 6, which RunAction dispatches to DeleteRemoteFile with fileName.
		/// </summary>
		public void StartChangeDirectory(string fileName)
		{
			this.RunAction(6, fileName);
		}

		/// <summary>
		/// Downloads remoteFile, resolved against remoteDirectory, to localFile or downloadStream.
		/// </summary>
		public void StartDownloadFile()
		{
			this.RunAction(4, "");
		}

		/// <summary>
		/// Interrupts only the provider for the current serviceProvider, and only if it was
		/// created. currentAction is left to RunAction's finally block.
		/// </summary>
		public override void Abort()
		{
			switch (this.serviceProvider)
			{
			case 0:
				if (this.amazonS3 != null)
				{
					this.amazonS3.Interrupt();
				}
				break;
			case 1:
				if (this.listingCache != null)
				{
					this.listingCache.Interrupt();
				}
				break;
			case 2:
				if (this.rootedProvider != null)
				{
					this.rootedProvider.Interrupt();
				}
				break;
			case 3:
				if (this.googleDrive != null)
				{
					this.googleDrive.Interrupt();
				}
				break;
			default:
				switch (this.serviceProvider)
				{
				case 4:
					if (this.directoryListing != null)
					{
						this.directoryListing.Interrupt();
					}
					break;
				case 6:
					if (this.azureBlob != null)
					{
						this.azureBlob.Interrupt();
					}
					break;
				case 7:
					if (this.nativeEngine != null)
					{
						this.nativeEngine.Interrupt();
					}
					break;
				case 8:
					if (this.digitalOcean != null)
					{
						this.digitalOcean.Interrupt();
					}
					break;
				case 9:
					if (this.googleStorage != null)
					{
						this.googleStorage.Interrupt();
					}
					break;
				case 10:
					if (this.dropbox != null)
					{
						this.dropbox.Interrupt();
					}
					break;
				case 11:
					if (this.azureFile != null)
					{
						this.azureFile.Interrupt();
					}
					break;
				case 12:
					if (this.backblazeB2 != null)
					{
						this.backblazeB2.Interrupt();
					}
					break;
				case 13:
					if (this.ibmStorage != null)
					{
						this.ibmStorage.Interrupt();
					}
					break;
				case 14:
					if (this.linode != null)
					{
						this.linode.Interrupt();
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Runs action code 7, ListDirectory, which fills fileListing from remoteDirectory.
		/// </summary>
		public void StartDownloadDirectory()
		{
			this.RunAction(7, "");
		}

		public void StartMakeDirectory(string directoryName)
		{
			this.RunAction(1, directoryName);
		}

		public void StartRemoveDirectory(string directoryName)
		{
			this.RunAction(2, directoryName);
		}

		public void StartRenameFile(string newName)
		{
			this.RunAction(5, newName);
		}

		/// <summary>
		/// A non-null stream clears the local file name, so a stream and a file path are never both
		/// set by these setters.
		/// </summary>
		public void SetDownloadStream(StreamAdapter stream)
		{
			this.downloadStream = stream;
			if (stream != null)
			{
				this.SetLocalFileName("");
			}
		}

		public void SetUploadStream(StreamAdapter stream)
		{
			this.uploadStream = stream;
			if (stream != null)
			{
				this.SetLocalFileName("");
			}
		}

		/// <summary>
		/// Uploads localFile or uploadStream to remoteFile resolved against remoteDirectory.
		/// </summary>
		public void StartUploadFile()
		{
			this.RunAction(3, "");
		}

		/// <summary>
		/// Runs one operation at a time. CheckIdle throws 143 if another action is in progress. The
		/// action code is stored before PrepareProvider and before the provider call, because
		/// ReportDirListing only accepts entries while the code is 7. The finally block puts it
		/// back to 0 even when PrepareProvider or the provider call throws, so the client is idle
		/// again afterwards.
		/// </summary>
		private void RunAction(int action, string argument)
		{
			this.CheckIdle();
			this.currentAction = action;
			try
			{
				this.PrepareProvider();
				// The public Start methods only pass codes 1 to 7. Any other code would run
				// PrepareProvider and then do nothing.
				switch (this.currentAction)
				{
				case 1:
					this.MakeDirectory(argument);
					break;
				case 2:
					this.RemoveDirectory(argument);
					break;
				case 3:
					this.UploadFile();
					break;
				case 4:
					this.DownloadFile();
					break;
				case 5:
					this.RenameRemoteFile(argument);
					break;
				case 6:
					this.DeleteRemoteFile(argument);
					break;
				case 7:
					this.ListDirectory();
					break;
				}
			}
			finally
			{
				this.currentAction = 0;
			}
		}

		/// <summary>
		/// Creates the provider for the current id if needed, then copies all shared state into it
		/// before every action. Firewall and local host go through helpers that can disconnect. The
		/// callbacks are set before activeCallback is read back. ApplySettings always runs last.
		/// </summary>
		private void PrepareProvider()
		{
			switch (this.serviceProvider)
			{
			case 0:
				if (this.amazonS3 == null)
				{
					BucketListForwarder forwarder = new BucketListForwarder(this);
					this.amazonS3 = new ComponentCore2(forwarder, this.context);
					forwarder.SetFilter(this.amazonS3);
				}
				// Runs first, so any disconnect caused by a changed firewall happens before the
				// other settings are applied.
				this.SyncFirewall(this.amazonS3);
				this.amazonS3.SetProxy(this.proxy);
				this.amazonS3.SetPostTransferCallback(this.postTransferCallback);
				this.amazonS3.SetPreTransferCallback(this.preTransferCallback);
				// Read after the callbacks are set, so it reflects the provider's state for this
				// action.
				this.activeCallback = this.amazonS3.GetActiveCallback();
				this.amazonS3.SetEndpoint(this.transferSettings.GetEndpoint());
				this.amazonS3.SetUserAgent(this.transferSettings.GetUserAgent());
				this.amazonS3.SetEncryptionAlgorithm(this.encryptionAlgorithm);
				this.amazonS3.SetEncryptionData(this.encryptionSalt.GetText());
				this.amazonS3.SetEncryptionIV(this.encryptionIv.GetText());
				this.amazonS3.SetEncryptionKey(this.encryptionKey.GetText());
				this.amazonS3.SetOverwrite(this.overwrite);
				this.SyncLocalHost(this.amazonS3);
				this.amazonS3.SetLocalFileSpec(this.localFile);
				this.amazonS3.SetStartByte(this.startByte);
				// Applies the base class's settings after the explicit setters.
				this.amazonS3.ApplySettings(this.GetSettings());
				break;
			case 1:
				if (this.listingCache == null)
				{
					ResourceForwarder forwarder = new ResourceForwarder(this);
					this.listingCache = new FileListingCache(forwarder, this.context);
					forwarder.SetResourceSource(this.listingCache);
				}
				this.SyncFirewall(this.listingCache);
				this.listingCache.SetProxy(this.proxy);
				this.listingCache.SetPostTransferCallback(this.postTransferCallback);
				this.listingCache.SetPreTransferCallback(this.preTransferCallback);
				this.activeCallback = this.listingCache.GetActiveCallback();
				// Providers 1 to 4 take remotePath. The S3-style providers 0, 7, 8, 13 and 14 take
				// endpoint and user agent from ClientConfig instead.
				this.listingCache.SetRemotePath(this.remotePath.GetText());
				this.listingCache.SetEncryptionAlgorithm(this.encryptionAlgorithm);
				this.listingCache.SetEncryptionData(this.encryptionSalt.GetText());
				this.listingCache.SetEncryptionIV(this.encryptionIv.GetText());
				this.listingCache.SetEncryptionKey(this.encryptionKey.GetText());
				this.listingCache.SetOverwrite(this.overwrite);
				this.listingCache.SetLocalFileSpec(this.localFile);
				this.SyncLocalHost(this.listingCache);
				this.listingCache.SetStartByte(this.startByte);
				this.listingCache.ApplySettings(this.GetSettings());
				break;
			default:
				switch (this.serviceProvider)
				{
				case 2:
					if (this.rootedProvider == null)
					{
						LinkForwarder forwarder = new LinkForwarder(this);
						this.rootedProvider = new RootedProvider(forwarder, this.context, this);
						forwarder.SetLinkSource(this.rootedProvider);
					}
					this.SyncFirewall(this.rootedProvider);
					this.rootedProvider.SetProxy(this.proxy);
					this.rootedProvider.SetPostTransferCallback(this.postTransferCallback);
					this.rootedProvider.SetPreTransferCallback(this.preTransferCallback);
					this.activeCallback = this.rootedProvider.GetActiveCallback();
					this.rootedProvider.SetRemotePath(this.remotePath.GetText());
					this.rootedProvider.SetEncryptionAlgorithm(this.encryptionAlgorithm);
					this.rootedProvider.SetEncryptionData(this.encryptionSalt.GetText());
					this.rootedProvider.SetEncryptionIV(this.encryptionIv.GetText());
					this.rootedProvider.SetEncryptionKey(this.encryptionKey.GetText());
					this.rootedProvider.SetLocalFileSpec(this.localFile);
					this.SyncLocalHost(this.rootedProvider);
					this.rootedProvider.SetOverwrite(this.overwrite);
					this.rootedProvider.SetStartByte(this.startByte);
					this.rootedProvider.ApplySettings(this.GetSettings());
					break;
				case 3:
					if (this.googleDrive == null)
					{
						SharedDriveForwarder forwarder = new SharedDriveForwarder(this);
						this.googleDrive = new GoogleDriveProvider(forwarder, this.context, this);
						forwarder.SetDriveChangeSource(this.googleDrive);
					}
					this.SyncFirewall(this.googleDrive);
					this.googleDrive.SetProxy(this.proxy);
					this.googleDrive.SetPostTransferCallback(this.postTransferCallback);
					this.googleDrive.SetPreTransferCallback(this.preTransferCallback);
					this.activeCallback = this.googleDrive.GetActiveCallback();
					this.googleDrive.SetRemotePath(this.remotePath.GetText());
					this.googleDrive.SetEncryptionAlgorithm(this.encryptionAlgorithm);
					this.googleDrive.SetEncryptionData(this.encryptionSalt.GetText());
					this.googleDrive.SetEncryptionIV(this.encryptionIv.GetText());
					this.googleDrive.SetEncryptionKey(this.encryptionKey.GetText());
					this.googleDrive.SetLocalFileSpec(this.localFile);
					this.SyncLocalHost(this.googleDrive);
					this.googleDrive.SetOverwrite(this.overwrite);
					this.googleDrive.SetStartByte(this.startByte);
					this.googleDrive.ApplySettings(this.GetSettings());
					break;
				default:
					switch (this.serviceProvider)
					{
					case 4:
						if (this.directoryListing == null)
						{
							DriveForwarder forwarder = new DriveForwarder(this);
							this.directoryListing = new DirectoryListing(forwarder, this.context, this);
							forwarder.SetDriveSource(this.directoryListing);
						}
						this.SyncFirewall(this.directoryListing);
						this.directoryListing.SetProxy(this.proxy);
						this.directoryListing.SetPostTransferCallback(this.postTransferCallback);
						this.directoryListing.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.directoryListing.GetActiveCallback();
						this.directoryListing.SetRemotePath(this.remotePath.GetText());
						this.directoryListing.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.directoryListing.SetEncryptionData(this.encryptionSalt.GetText());
						this.directoryListing.SetEncryptionIV(this.encryptionIv.GetText());
						this.directoryListing.SetEncryptionKey(this.encryptionKey.GetText());
						this.directoryListing.SetLocalFileSpec(this.localFile);
						this.SyncLocalHost(this.directoryListing);
						this.directoryListing.SetOverwrite(this.overwrite);
						this.directoryListing.SetStartByte(this.startByte);
						this.directoryListing.ApplySettings(this.GetSettings());
						break;
					case 6:
						if (this.azureBlob == null)
						{
							BlobForwarder forwarder = new BlobForwarder(this);
							this.azureBlob = new AzureBlobProvider(forwarder, this.context);
							forwarder.SetBlobSource(this.azureBlob);
						}
						this.SyncFirewall(this.azureBlob);
						this.azureBlob.SetProxy(this.proxy);
						this.azureBlob.SetPostTransferCallback(this.postTransferCallback);
						this.azureBlob.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.azureBlob.GetActiveCallback();
						// Provider 6 gets both endpoint and region. Its prefix is reset to "" on
						// every preparation.
						this.azureBlob.SetEndpoint(this.transferSettings.GetEndpoint());
						this.azureBlob.SetRegion(this.transferSettings.GetRegion());
						this.azureBlob.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.azureBlob.SetEncryptionData(this.encryptionSalt.GetText());
						this.azureBlob.SetEncryptionIV(this.encryptionIv.GetText());
						this.azureBlob.SetEncryptionKey(this.encryptionKey.GetText());
						this.azureBlob.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.azureBlob);
						this.azureBlob.SetLocalFileSpec(this.localFile);
						this.azureBlob.SetPrefix("");
						this.azureBlob.SetStartByte(this.startByte);
						this.azureBlob.ApplySettings(this.GetSettings());
						break;
					case 7:
						if (this.nativeEngine == null)
						{
							RemoteListForwarder forwarder = new RemoteListForwarder(this);
							this.nativeEngine = new NativeEngine(forwarder, this.context);
							forwarder.SetFilter(this.nativeEngine);
						}
						this.SyncFirewall(this.nativeEngine);
						this.nativeEngine.SetProxy(this.proxy);
						this.nativeEngine.SetPostTransferCallback(this.postTransferCallback);
						this.nativeEngine.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.nativeEngine.GetActiveCallback();
						this.nativeEngine.SetEndpoint(this.transferSettings.GetEndpoint());
						this.nativeEngine.SetUserAgent(this.transferSettings.GetUserAgent());
						this.nativeEngine.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.nativeEngine.SetEncryptionData(this.encryptionSalt.GetText());
						this.nativeEngine.SetEncryptionIV(this.encryptionIv.GetText());
						this.nativeEngine.SetEncryptionKey(this.encryptionKey.GetText());
						this.nativeEngine.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.nativeEngine);
						this.nativeEngine.SetLocalFileSpec(this.localFile);
						this.nativeEngine.SetStartByte(this.startByte);
						this.nativeEngine.ApplySettings(this.GetSettings());
						break;
					case 8:
						if (this.digitalOcean == null)
						{
							FileListForwarder forwarder = new FileListForwarder(this);
							this.digitalOcean = new TransferConfigNode(forwarder, this.context);
							forwarder.SetFilter(this.digitalOcean);
						}
						this.SyncFirewall(this.digitalOcean);
						this.digitalOcean.SetProxy(this.proxy);
						this.digitalOcean.SetPostTransferCallback(this.postTransferCallback);
						this.digitalOcean.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.digitalOcean.GetActiveCallback();
						this.digitalOcean.SetEndpoint(this.transferSettings.GetEndpoint());
						this.digitalOcean.SetUserAgent(this.transferSettings.GetUserAgent());
						this.digitalOcean.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.digitalOcean.SetEncryptionData(this.encryptionSalt.GetText());
						this.digitalOcean.SetEncryptionIV(this.encryptionIv.GetText());
						this.digitalOcean.SetEncryptionKey(this.encryptionKey.GetText());
						this.digitalOcean.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.digitalOcean);
						this.digitalOcean.SetLocalFileSpec(this.localFile);
						this.digitalOcean.SetStartByte(this.startByte);
						this.digitalOcean.ApplySettings(this.GetSettings());
						break;
					case 9:
						if (this.googleStorage == null)
						{
							CloudListForwarder forwarder = new CloudListForwarder(this);
							this.googleStorage = new GoogleStorageProvider(forwarder, this.context, this);
							forwarder.SetFilter(this.googleStorage);
						}
						this.SyncFirewall(this.googleStorage);
						this.googleStorage.SetProxy(this.proxy);
						this.googleStorage.SetPostTransferCallback(this.postTransferCallback);
						this.googleStorage.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.googleStorage.GetActiveCallback();
						this.googleStorage.SetEndpoint(this.transferSettings.GetEndpoint());
						this.googleStorage.SetRemotePath(this.remotePath.GetText());
						this.googleStorage.SetUserAgent(this.transferSettings.GetUserAgent());
						this.googleStorage.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.googleStorage.SetEncryptionData(this.encryptionSalt.GetText());
						this.googleStorage.SetEncryptionIV(this.encryptionIv.GetText());
						this.googleStorage.SetEncryptionKey(this.encryptionKey.GetText());
						this.googleStorage.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.googleStorage);
						this.googleStorage.SetLocalFileSpec(this.localFile);
						// Provider 9 alone gets the proxy password from ClientConfig, in addition
						// to endpoint, remotePath and user agent.
						this.googleStorage.SetProxyPassword(this.transferSettings.GetProxyPassword());
						this.googleStorage.SetStartByte(this.startByte);
						this.googleStorage.ApplySettings(this.GetSettings());
						break;
					case 10:
						if (this.dropbox == null)
						{
							FolderForwarder forwarder = new FolderForwarder(this);
							this.dropbox = new DropboxProvider(forwarder, this.context, this);
							forwarder.SetFolderSource(this.dropbox);
						}
						this.SyncFirewall(this.dropbox);
						this.dropbox.SetProxy(this.proxy);
						this.dropbox.SetPostTransferCallback(this.postTransferCallback);
						this.dropbox.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.dropbox.GetActiveCallback();
						// Provider 10 is fed from the same getters used elsewhere. remotePath goes
						// to SetDelegationToken, proxy user to SetPrincipal, proxy host to
						// SetRootPath and session token to SetUserName.
						this.dropbox.SetAuthMechanism(this.transferSettings.GetAuthMechanism());
						this.dropbox.SetDelegationToken(this.remotePath.GetText());
						this.dropbox.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.dropbox.SetEncryptionData(this.encryptionSalt.GetText());
						this.dropbox.SetEncryptionIV(this.encryptionIv.GetText());
						this.dropbox.SetEncryptionKey(this.encryptionKey.GetText());
						this.dropbox.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.dropbox);
						this.dropbox.SetLocalFileSpec(this.localFile);
						this.dropbox.SetPrincipal(this.transferSettings.GetProxyUser());
						this.dropbox.SetStartByte(this.startByte);
						this.dropbox.SetRootPath(this.transferSettings.GetProxyHost());
						this.dropbox.SetUserName(this.transferSettings.GetSessionToken());
						this.dropbox.ApplySettings(this.GetSettings());
						break;
					case 11:
						if (this.azureFile == null)
						{
							ShareForwarder forwarder = new ShareForwarder(this);
							this.azureFile = new AzureFileProvider(forwarder, this.context);
							forwarder.SetShareSource(this.azureFile);
						}
						this.SyncFirewall(this.azureFile);
						this.azureFile.SetProxy(this.proxy);
						this.azureFile.SetPostTransferCallback(this.postTransferCallback);
						this.azureFile.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.azureFile.GetActiveCallback();
						// For provider 11 the endpoint value is passed as the access key and the
						// region value as the account name.
						this.azureFile.SetAccessKey(this.transferSettings.GetEndpoint());
						this.azureFile.SetAccountName(this.transferSettings.GetRegion());
						this.azureFile.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.azureFile.SetEncryptionData(this.encryptionSalt.GetText());
						this.azureFile.SetEncryptionIV(this.encryptionIv.GetText());
						this.azureFile.SetEncryptionKey(this.encryptionKey.GetText());
						this.azureFile.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.azureFile);
						this.azureFile.SetLocalFileSpec(this.localFile);
						this.azureFile.SetStartByte(this.startByte);
						this.azureFile.ApplySettings(this.GetSettings());
						break;
					case 12:
						if (this.backblazeB2 == null)
						{
							FileForwarder forwarder = new FileForwarder(this);
							this.backblazeB2 = new S3BucketProvider(forwarder, this.context);
							forwarder.SetFileSource(this.backblazeB2);
						}
						this.SyncFirewall(this.backblazeB2);
						this.backblazeB2.SetProxy(this.proxy);
						this.backblazeB2.SetPostTransferCallback(this.postTransferCallback);
						this.backblazeB2.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.backblazeB2.GetActiveCallback();
						// Provider 12 takes object key and bucket from ClientConfig rather than
						// endpoint or user agent.
						this.backblazeB2.SetObjectKey(this.transferSettings.GetObjectKey());
						this.backblazeB2.SetBucket(this.transferSettings.GetBucket());
						this.backblazeB2.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.backblazeB2.SetEncryptionData(this.encryptionSalt.GetText());
						this.backblazeB2.SetEncryptionIV(this.encryptionIv.GetText());
						this.backblazeB2.SetEncryptionKey(this.encryptionKey.GetText());
						this.backblazeB2.SetOverwrite(this.overwrite);
						this.backblazeB2.SetLocalFileSpec(this.localFile);
						this.SyncLocalHost(this.backblazeB2);
						this.backblazeB2.SetStartByte(this.startByte);
						this.backblazeB2.ApplySettings(this.GetSettings());
						break;
					case 13:
						if (this.ibmStorage == null)
						{
							DirectoryListForwarder forwarder = new DirectoryListForwarder(this);
							this.ibmStorage = new IbmStorageProvider(forwarder, this.context, this);
							forwarder.SetFilter(this.ibmStorage);
						}
						this.SyncFirewall(this.ibmStorage);
						this.ibmStorage.SetProxy(this.proxy);
						this.ibmStorage.SetPostTransferCallback(this.postTransferCallback);
						this.ibmStorage.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.ibmStorage.GetActiveCallback();
						this.ibmStorage.SetEndpoint(this.transferSettings.GetEndpoint());
						this.ibmStorage.SetUserAgent(this.transferSettings.GetUserAgent());
						this.ibmStorage.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.ibmStorage.SetEncryptionData(this.encryptionSalt.GetText());
						this.ibmStorage.SetEncryptionIV(this.encryptionIv.GetText());
						this.ibmStorage.SetEncryptionKey(this.encryptionKey.GetText());
						this.ibmStorage.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.ibmStorage);
						this.ibmStorage.SetLocalFileSpec(this.localFile);
						this.ibmStorage.SetStartByte(this.startByte);
						this.ibmStorage.ApplySettings(this.GetSettings());
						break;
					case 14:
						if (this.linode == null)
						{
							ArchiveListForwarder forwarder = new ArchiveListForwarder(this);
							this.linode = new LinodeFileSystem(forwarder, this.context, this);
							forwarder.SetFilter(this.linode);
						}
						this.SyncFirewall(this.linode);
						this.linode.SetProxy(this.proxy);
						this.linode.SetPostTransferCallback(this.postTransferCallback);
						this.linode.SetPreTransferCallback(this.preTransferCallback);
						this.activeCallback = this.linode.GetActiveCallback();
						this.linode.SetEndpoint(this.transferSettings.GetEndpoint());
						this.linode.SetUserAgent(this.transferSettings.GetUserAgent());
						this.linode.SetEncryptionAlgorithm(this.encryptionAlgorithm);
						this.linode.SetEncryptionData(this.encryptionSalt.GetText());
						this.linode.SetEncryptionIV(this.encryptionIv.GetText());
						this.linode.SetEncryptionKey(this.encryptionKey.GetText());
						this.linode.SetOverwrite(this.overwrite);
						this.SyncLocalHost(this.linode);
						this.linode.SetLocalFileSpec(this.localFile);
						this.linode.SetStartByte(this.startByte);
						this.linode.ApplySettings(this.GetSettings());
						break;
					default:
						// Guards any id not covered above with code 601 before an action reaches a
						// null provider.
						throw new EngineException(601, "The specified ServiceProvider is not supported.");
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// The auto-detect flag is copied first, so a difference in that flag alone never counts as
		/// a change. If the provider refuses the new firewall with code 211, this logs, disconnects
		/// and sets it again once. An EngineException with any other code is caught and ignored
		/// here.
		/// </summary>
		private void SyncFirewall(CoreTransfer provider)
		{
			provider.GetFirewall().SetAutoDetect(this.firewall.GetAutoDetect());
			if (provider.GetFirewall().Equals(this.firewall))
			{
				return;
			}
			try
			{
				provider.SetFirewall(this.firewall);
			}
			catch (EngineException ex)
			{
				if (ex.GetCode() == 211)
				{
					this.FireLog(1, "Firewall changed, disconnect the current connection", "Info");
					provider.Disconnect();
					provider.SetFirewall(this.firewall);
				}
			}
		}

		/// <summary>
		/// Skipped when the provider already has the same local host text. On code 211 it logs,
		/// disconnects and applies the value again. Other EngineException codes are caught and
		/// ignored.
		/// </summary>
		private void SyncLocalHost(CoreTransfer provider)
		{
			if (provider.localHost.Equals(this.localHost.GetText()))
			{
				return;
			}
			try
			{
				provider.ApplyLocalHost(this.localHost.GetText());
			}
			catch (EngineException ex)
			{
				if (ex.GetCode() == 211)
				{
					this.FireLog(1, "LocalHost changed, disconnect the current connection", "Info");
					provider.Disconnect();
					provider.ApplyLocalHost(this.localHost.GetText());
				}
			}
		}

		/// <summary>
		/// Resolves fileName against remoteDirectory and deletes it through the current provider.
		/// The S3-style ids 0, 7 and 8 split the path into a bucket part and an object key.
		/// </summary>
		private void DeleteRemoteFile(string fileName)
		{
			TextBuffer path = new TextBuffer();
			this.ResolvePath(fileName, this.remoteDirectory.GetText(), path);
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
			{
				TextBuffer bucket = new TextBuffer();
				TextBuffer key = new TextBuffer();
				TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
				// An empty bucket part throws 604. This happens, for example, when a name is used
				// directly at the root.
				this.CheckRemotePath(bucket);
				this.amazonS3.SetBucketName(bucket.GetText());
				this.amazonS3.DeleteObject(key.GetText());
				break;
			}
			case 1:
				this.listingCache.DeleteFileByPath(path.GetText());
				break;
			case 2:
				this.rootedProvider.RemoveItem(path.GetText());
				break;
			case 3:
				this.googleDrive.DeleteFile(path.GetText());
				break;
			default:
				switch (provider)
				{
				case 4:
					this.directoryListing.DeleteItem(path.GetText());
					break;
				case 6:
					this.azureBlob.DeleteFile(path.GetText());
					break;
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.nativeEngine.SetBucketName(bucket.GetText());
					this.nativeEngine.DeleteObject(key.GetText());
					break;
				}
				case 8:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.digitalOcean.SetBucketName(bucket.GetText());
					this.digitalOcean.DeleteObject(key.GetText());
					break;
				}
				case 9:
					this.googleStorage.DeleteFile(path.GetText());
					break;
				case 10:
					this.dropbox.DeleteFile(path.GetText());
					break;
				case 11:
					this.azureFile.RemoveFile(path.GetText());
					break;
				case 12:
					this.backblazeB2.DeleteFile(path.GetText());
					break;
				case 13:
					this.ibmStorage.DeleteFile(path.GetText());
					break;
				case 14:
					this.linode.RemoveFile(path.GetText());
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Checks preconditions in order before resolving the path: remote name, local target,
		/// overwrite and resume. Each provider then gets the download stream (possibly null) and is
		/// asked to fetch the resolved path.
		/// </summary>
		private void DownloadFile()
		{
			TextBuffer path = new TextBuffer();
			if (this.remoteFile.Length() == 0)
			{
				throw new EngineException(604, "Please specify a remote file for download.");
			}
			// A stream or AllowTransferEventOnly lets the download run with no local path.
			// Otherwise it throws 611.
			if (!this.allowTransferEventOnly && this.localFile.GetPathLength() == 0 && this.downloadStream == null)
			{
				throw new EngineException(611, "Please specify a local file for download");
			}
			// The overwrite check applies only to fresh downloads (StartByte 0) with a local path.
			// A resumed download may target an existing file.
			if (this.startByte == 0L && this.localFile.GetPathLength() > 0 && this.LocalFileExists(this.localFile) && !this.overwrite)
			{
				throw new EngineException(608, "LocalFile already exists and Overwrite is False.");
			}
			// With StartByte > 0 and all three encryption texts empty, the local file must already
			// exist. If any encryption value is set, this check is skipped.
			if (this.startByte > 0L && this.encryptionSalt.Length() == 0 && this.encryptionKey.Length() == 0 && this.encryptionIv.Length() == 0 && !this.LocalFileExists(this.localFile))
			{
				throw new EngineException(611, "Local file does not exist and StartByte > 0.");
			}
			// Example: remoteFile "r.txt" with remoteDirectory "/docs" gives "/docs/r.txt". A
			// remoteFile starting with "/" is used unchanged.
			this.ResolvePath(this.remoteFile.GetText(), this.remoteDirectory.GetText(), path);
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
			{
				TextBuffer bucket = new TextBuffer();
				TextBuffer key = new TextBuffer();
				// The stream is set before the path is split, so it is in place even if
				// CheckRemotePath throws.
				this.amazonS3.SetDownloadStream(this.downloadStream);
				TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
				this.CheckRemotePath(bucket);
				this.amazonS3.SetBucketName(bucket.GetText());
				this.amazonS3.GetObject(key.GetText());
				break;
			}
			case 1:
				this.listingCache.SetDownloadStream(this.downloadStream);
				this.listingCache.DownloadFileByPath(path.GetText());
				break;
			case 2:
				this.rootedProvider.SetDownloadStream(this.downloadStream);
				this.rootedProvider.DownloadItem(path.GetText());
				break;
			case 3:
				this.googleDrive.SetDownloadStream(this.downloadStream);
				// Provider 3 downloads through ExportFile, not a plain download call.
				this.googleDrive.ExportFile(path.GetText());
				break;
			default:
				switch (provider)
				{
				case 4:
					this.directoryListing.SetDownloadStream(this.downloadStream);
					this.directoryListing.DownloadItem(path.GetText());
					break;
				case 6:
					this.azureBlob.SetDownloadStream(this.downloadStream);
					this.azureBlob.DownloadFile(path.GetText());
					break;
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					this.nativeEngine.SetDownloadStream(this.downloadStream);
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.nativeEngine.SetBucketName(bucket.GetText());
					this.nativeEngine.GetObject(key.GetText());
					break;
				}
				case 8:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					this.digitalOcean.SetDownloadStream(this.downloadStream);
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.digitalOcean.SetBucketName(bucket.GetText());
					this.digitalOcean.GetObject(key.GetText());
					break;
				}
				case 9:
					this.googleStorage.SetDownloadStream(this.downloadStream);
					this.googleStorage.DownloadFile(path.GetText());
					break;
				case 10:
					this.dropbox.SetDownloadStream(this.downloadStream);
					this.dropbox.DownloadItem(path.GetText());
					break;
				case 11:
					this.azureFile.SetDownloadStream(this.downloadStream);
					this.azureFile.DownloadFile(path.GetText());
					break;
				case 12:
					this.backblazeB2.SetDownloadStream(this.downloadStream);
					this.backblazeB2.DownloadFile(path.GetText());
					break;
				case 13:
					this.ibmStorage.SetDownloadStream(this.downloadStream);
					this.ibmStorage.DownloadFile(path.GetText());
					break;
				case 14:
					this.linode.SetDownloadStream(this.downloadStream);
					this.linode.DownloadFile(path.GetText());
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Lists remoteDirectory itself, not a resolved name. Entries arrive through
		/// ReportDirListing while currentAction is 7 and are filtered by the remoteFile mask there.
		/// </summary>
		private void ListDirectory()
		{
			TextBuffer path = new TextBuffer();
			// Cleared before the provider call, so a failed listing leaves only the entries
			// reported before the failure.
			this.fileListing.Clear();
			path.Append(this.remoteDirectory.GetText());
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
			{
				TextBuffer bucket = new TextBuffer();
				TextBuffer prefix = new TextBuffer();
				TransferSession.SplitLastSegment(path.GetText(), bucket, prefix, true);
				// An empty bucket part means the root was listed, so bucket names are returned
				// instead of objects.
				if (bucket.Length() == 0)
				{
					this.amazonS3.ListBuckets();
					break;
				}
				this.amazonS3.SetBucketName(bucket.GetText());
				// With the "/" delimiter only the immediate level is listed. Recursive listing
				// omits it.
				if (!this.recursiveDirList)
				{
					this.amazonS3.SetDelimiter("/");
				}
				// A trailing "/" is added so prefix "docs" matches "docs/a" but not "docsX".
				if (prefix.Length() > 0)
				{
					if (!prefix.EndsWith("/"))
					{
						prefix.Append("/");
					}
					this.amazonS3.SetPrefix(prefix.GetText());
					this.amazonS3.SetPrefixFilter(true);
				}
				// ListObjects is repeated until the provider reports an empty next marker,
				// collecting every page into fileListing.
				try
				{
					do
					{
						this.amazonS3.ListObjects();
					}
					while (this.GetTextLength(this.amazonS3.GetNextMarker()) > 0);
				}
				finally
				{
					// Prefix, prefix filter and delimiter are cleared even on failure. The cached
					// provider is reused, and later calls would otherwise inherit them.
					this.amazonS3.SetPrefix("");
					this.amazonS3.SetPrefixFilter(false);
					this.amazonS3.SetDelimiter("");
				}
				break;
			}
			case 1:
				this.listingCache.RefreshListing(path.GetText());
				break;
			case 2:
				this.rootedProvider.ListDirectory(path.GetText());
				break;
			case 3:
				this.googleDrive.RefreshListing(path.GetText());
				break;
			default:
				switch (provider)
				{
				case 4:
					this.directoryListing.ReadAllEntries(path.GetText());
					break;
				case 6:
					// Providers 6, 9, 12, 13 and 14 take the recursive flag directly.
					this.azureBlob.ListDirectory(path.GetText(), this.recursiveDirList);
					break;
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer prefix = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, prefix, true);
					if (bucket.Length() == 0)
					{
						this.nativeEngine.ListBuckets();
						break;
					}
					this.nativeEngine.SetBucketName(bucket.GetText());
					if (!this.recursiveDirList)
					{
						this.nativeEngine.SetDelimiter("/");
					}
					if (prefix.Length() > 0)
					{
						if (!prefix.EndsWith("/"))
						{
							prefix.Append("/");
						}
						this.nativeEngine.SetPrefix(prefix.GetText());
						this.nativeEngine.SetPrefixFilter(true);
					}
					try
					{
						do
						{
							this.nativeEngine.ListObjects();
						}
						while (this.GetTextLength(this.nativeEngine.GetNextMarker()) > 0);
					}
					finally
					{
						this.nativeEngine.SetPrefix("");
						this.nativeEngine.SetPrefixFilter(false);
						this.nativeEngine.SetDelimiter("");
					}
					break;
				}
				case 8:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer prefix = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, prefix, true);
					if (bucket.Length() == 0)
					{
						this.digitalOcean.ListBuckets();
						break;
					}
					this.digitalOcean.SetBucketName(bucket.GetText());
					if (!this.recursiveDirList)
					{
						this.digitalOcean.SetDelimiter("/");
					}
					if (prefix.Length() > 0)
					{
						if (!prefix.EndsWith("/"))
						{
							prefix.Append("/");
						}
						this.digitalOcean.SetPrefix(prefix.GetText());
						this.digitalOcean.SetPrefixFilter(true);
					}
					try
					{
						do
						{
							this.digitalOcean.ListObjects();
						}
						while (this.GetTextLength(this.digitalOcean.GetNextMarker()) > 0);
					}
					finally
					{
						this.digitalOcean.SetPrefix("");
						this.digitalOcean.SetPrefixFilter(false);
						this.digitalOcean.SetDelimiter("");
					}
					break;
				}
				case 9:
					this.googleStorage.ListDirectory(path.GetText(), this.recursiveDirList);
					break;
				case 10:
					this.dropbox.ListDirectory(path.GetText());
					break;
				case 11:
					this.azureFile.ListDirectory(path.GetText());
					break;
				case 12:
					this.backblazeB2.ListDirectory(path.GetText(), this.recursiveDirList);
					break;
				case 13:
					this.ibmStorage.ListDirectory(path.GetText(), this.recursiveDirList);
					break;
				case 14:
					this.linode.ListDirectory(path.GetText(), this.recursiveDirList);
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Creates the folder named by directoryName under remoteDirectory. Afterwards remoteFile
		/// is set to the resolved path, so a later upload or download without a new remoteFile
		/// targets that path.
		/// </summary>
		private void MakeDirectory(string directoryName)
		{
			TextBuffer path = new TextBuffer();
			this.ResolvePath(directoryName, this.remoteDirectory.GetText(), path);
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
			{
				TextBuffer bucket = new TextBuffer();
				TextBuffer key = new TextBuffer();
				TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
				this.amazonS3.SetBucketName(bucket.GetText());
				// For ids 0, 7 and 8, an empty key part creates the bucket itself. Otherwise a
				// folder is an object whose key ends in "/", so "photos" becomes "photos/".
				if (key.Length() == 0)
				{
					this.amazonS3.CreateBucket();
				}
				else
				{
					if (!key.EndsWith("/"))
					{
						key.Append("/");
					}
					this.amazonS3.PutObject(key.GetText());
				}
				break;
			}
			case 1:
			{
				TextBuffer folder = new TextBuffer();
				TextBuffer name = new TextBuffer();
				// Providers 1, 3 and 4 take the parent folder and new name as separate arguments.
				TransferSession.SplitLastSegment(path.GetText(), folder, name, false);
				this.listingCache.MakeDirectory(folder.GetText(), name.GetText());
				break;
			}
			case 2:
				this.rootedProvider.MakeDirectory(path.GetText());
				break;
			case 3:
			{
				TextBuffer folder = new TextBuffer();
				TextBuffer name = new TextBuffer();
				TransferSession.SplitLastSegment(path.GetText(), folder, name, false);
				this.googleDrive.MakeDirectory(folder.GetText(), name.GetText());
				break;
			}
			default:
				switch (provider)
				{
				case 4:
				{
					TextBuffer folder = new TextBuffer();
					TextBuffer name = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), folder, name, false);
					this.directoryListing.MakeDirectory(folder.GetText(), name.GetText());
					break;
				}
				case 6:
					this.azureBlob.MakeDirectory(path.GetText());
					break;
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.nativeEngine.SetBucketName(bucket.GetText());
					if (key.Length() == 0)
					{
						this.nativeEngine.CreateBucket();
					}
					else
					{
						if (!key.EndsWith("/"))
						{
							key.Append("/");
						}
						this.nativeEngine.PutObject(key.GetText());
					}
					break;
				}
				case 8:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.digitalOcean.SetBucketName(bucket.GetText());
					if (key.Length() == 0)
					{
						this.digitalOcean.CreateBucket();
					}
					else
					{
						if (!key.EndsWith("/"))
						{
							key.Append("/");
						}
						this.digitalOcean.PutObject(key.GetText());
					}
					break;
				}
				case 9:
					this.googleStorage.MakeDirectory(path.GetText());
					break;
				case 10:
					this.dropbox.MakeDirectory(path.GetText());
					break;
				case 11:
					this.azureFile.MakeDirectory(path.GetText());
					break;
				case 12:
					this.backblazeB2.MakeDirectory(path.GetText());
					break;
				case 13:
					this.ibmStorage.MakeDirectory(path.GetText());
					break;
				case 14:
					this.linode.CreateDirectory(path.GetText());
					break;
				}
				break;
			}
			// Runs only if the provider call did not throw.
			this.remoteFile.SetText(path.GetText());
		}

		/// <summary>
		/// Removes the folder named by directoryName under remoteDirectory. For ids 0, 7 and 8 a
		/// non-empty key deletes only the "key/" marker object.
		/// </summary>
		private void RemoveDirectory(string directoryName)
		{
			TextBuffer path = new TextBuffer();
			this.ResolvePath(directoryName, this.remoteDirectory.GetText(), path);
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
			{
				TextBuffer bucket = new TextBuffer();
				TextBuffer key = new TextBuffer();
				TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
				this.amazonS3.SetBucketName(bucket.GetText());
				// For id 0 (and 8 below), removing a bucket first deletes each object that one
				// ListObjects call returned, then deletes the bucket.
				if (key.Length() == 0)
				{
					this.amazonS3.ListObjects();
					for (int i = 0; i < this.amazonS3.GetObjects().GetCount(); i++)
					{
						this.amazonS3.DeleteObject(((FragmentState)this.amazonS3.GetObjects().GetItem(i)).GetName());
					}
					this.amazonS3.DeleteBucket();
					// Returns directly, so RunAction's finally block still resets currentAction.
					return;
				}
				if (!key.EndsWith("/"))
				{
					key.Append("/");
				}
				this.amazonS3.DeleteObject(key.GetText());
				break;
			}
			case 1:
				this.listingCache.DeleteFolder(path.GetText());
				break;
			case 2:
				this.rootedProvider.RemoveDirectory(path.GetText());
				break;
			case 3:
				this.googleDrive.DeleteFolder(path.GetText());
				break;
			default:
				switch (provider)
				{
				case 4:
					this.directoryListing.RemoveDirectory(path.GetText());
					break;
				case 6:
					this.azureBlob.RemoveDirectory(path.GetText());
					break;
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.nativeEngine.SetBucketName(bucket.GetText());
					// Id 7 deletes the bucket without listing or deleting objects first.
					if (key.Length() == 0)
					{
						this.nativeEngine.DeleteBucket();
						break;
					}
					if (!key.EndsWith("/"))
					{
						key.Append("/");
					}
					this.nativeEngine.DeleteObject(key.GetText());
					break;
				}
				case 8:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.digitalOcean.SetBucketName(bucket.GetText());
					if (key.Length() == 0)
					{
						this.digitalOcean.ListObjects();
						for (int i = 0; i < this.digitalOcean.GetObjects().GetCount(); i++)
						{
							this.digitalOcean.DeleteObject(((FragmentState)this.digitalOcean.GetObjects().GetItem(i)).GetName());
						}
						this.digitalOcean.DeleteBucket();
						break;
					}
					if (!key.EndsWith("/"))
					{
						key.Append("/");
					}
					this.digitalOcean.DeleteObject(key.GetText());
					break;
				}
				case 9:
					this.googleStorage.DeleteItem(path.GetText());
					break;
				case 10:
					this.dropbox.RemoveDirectory(path.GetText());
					break;
				case 11:
					this.azureFile.RemoveDirectory(path.GetText());
					break;
				case 12:
					this.backblazeB2.RemoveDirectory(path.GetText());
					break;
				case 13:
					this.ibmStorage.DeleteItem(path.GetText());
					break;
				case 14:
					this.linode.RemoveDirectory(path.GetText());
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Renames remoteFile, resolved against remoteDirectory, to newName in the same folder. Ids
		/// 0, 6, 8, 11 and 12 throw 601.
		/// </summary>
		private void RenameRemoteFile(string newName)
		{
			TextBuffer path = new TextBuffer();
			path.SetText(newName);
			if (this.remoteFile.Length() == 0)
			{
				throw new EngineException(604, "Please specify a remote file for rename.");
			}
			// Checked on newName before path is reused, so "sub/x.txt" is rejected with 601 and no
			// provider is called.
			if (path.Contains("/"))
			{
				throw new EngineException(601, "Renaming a file to a different path is not supported.");
			}
			// The buffer is cleared here before ResolvePath writes the full source path into it.
			path.Clear();
			this.ResolvePath(this.remoteFile.GetText(), this.remoteDirectory.GetText(), path);
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
				throw new EngineException(601, "RenameFile is not supported for AmazonS3.");
			case 1:
				// These providers have their local file spec cleared before renaming, after
				// PrepareProvider had set it from localFile.
				this.listingCache.GetLocalFileSpec().Clear();
				this.listingCache.RenameFile(path.GetText(), newName);
				break;
			case 2:
				this.rootedProvider.GetLocalFileSpec().Clear();
				this.rootedProvider.RenameFile(path.GetText(), newName);
				break;
			case 3:
				this.googleDrive.GetLocalFileSpec().Clear();
				this.googleDrive.RenameFile(path.GetText(), newName);
				break;
			default:
				switch (provider)
				{
				case 4:
					this.directoryListing.GetLocalFileSpec().Clear();
					this.directoryListing.UpdateEntry(path.GetText(), newName);
					break;
				case 6:
					throw new EngineException(601, "RenameFile is not supported for AzureBlob.");
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.nativeEngine.SetBucketName(bucket.GetText());
					this.nativeEngine.RenameObject(key.GetText(), newName);
					break;
				}
				case 8:
					throw new EngineException(601, "RenameFile is not supported for DigitalOcean.");
				case 9:
					this.googleStorage.RenameFile(path.GetText(), newName);
					break;
				case 10:
					this.dropbox.GetLocalFileSpec().Clear();
					this.dropbox.RenameFile(path.GetText(), newName);
					break;
				case 11:
					throw new EngineException(601, "RenameFile is not supported for AzureFile.");
				case 12:
					throw new EngineException(601, "RenameFile is not supported for BackblazeB2.");
				case 13:
					this.ibmStorage.RenameFile(path.GetText(), newName);
					break;
				case 14:
					this.linode.RenameFile(path.GetText(), newName);
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Requires a remote name and a local file or stream, then applies the overwrite rule per
		/// provider. Some providers probe for an existing item here. Ids 9, 12, 13 and 14 receive
		/// the overwrite flag. Ids 6 and 11 are called without a check at this level.
		/// </summary>
		private void UploadFile()
		{
			TextBuffer path = new TextBuffer();
			if (this.remoteFile.Length() == 0)
			{
				throw new EngineException(604, "Please specify a remote file for upload.");
			}
			// Unlike downloads, AllowTransferEventOnly does not relax this. A local path or an
			// upload stream is required.
			if (this.localFile.GetPathLength() == 0 && this.uploadStream == null)
			{
				throw new EngineException(611, "Please specify a local file for upload.");
			}
			this.ResolvePath(this.remoteFile.GetText(), this.remoteDirectory.GetText(), path);
			int provider = this.serviceProvider;
			switch (provider)
			{
			case 0:
			{
				TextBuffer bucket = new TextBuffer();
				TextBuffer key = new TextBuffer();
				TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
				this.CheckRemotePath(bucket);
				// Replaces the StartByte that PrepareProvider set, so uploads always begin at byte
				// 0.
				this.amazonS3.SetStartByte(0L);
				this.amazonS3.SetBucketName(bucket.GetText());
				// Existence is probed with GetObjectInfo. Any EngineException from the probe
				// counts as "not found", and success throws 608.
				if (!this.overwrite)
				{
					bool exists = false;
					try
					{
						this.amazonS3.GetObjectInfo(key.GetText());
						exists = true;
					}
					catch (EngineException)
					{
					}
					if (exists)
					{
						throw new EngineException(608, "Item with the same name already exists.");
					}
				}
				this.amazonS3.SetUploadStream(this.uploadStream);
				this.amazonS3.PutObject(key.GetText());
				break;
			}
			case 1:
			{
				TextBuffer folder = new TextBuffer();
				TextBuffer name = new TextBuffer();
				bool newVersion = false;
				// Existing item: without overwrite it throws 608. With overwrite it either uploads
				// a new version (NewVersionOnOverwrite) or deletes the old file and uploads fresh.
				if (this.listingCache.Exists(path.GetText()))
				{
					if (this.overwrite)
					{
						if (this.newVersionOnOverwrite)
						{
							newVersion = true;
						}
						else
						{
							this.listingCache.DeleteFileByPath(path.GetText());
						}
					}
					else
					{
						throw new EngineException(608, "Item with the same name already exists.");
					}
				}
				this.listingCache.SetUploadStream(this.uploadStream);
				this.listingCache.SetStartByte(0L);
				if (newVersion)
				{
					this.listingCache.UploadNewVersion(path.GetText());
				}
				else
				{
					TransferSession.SplitLastSegment(path.GetText(), folder, name, false);
					this.listingCache.UploadFile(folder.GetText(), name.GetText());
				}
				break;
			}
			case 2:
			{
				// TryLoad returning true with overwrite off throws 608. With overwrite on, the
				// upload proceeds without deleting first.
				if (!this.overwrite && this.rootedProvider.TryLoad(path.GetText()))
				{
					throw new EngineException(608, "Item with the same name already exists.");
				}
				this.rootedProvider.SetUploadStream(this.uploadStream);
				this.rootedProvider.SetStartByte(0L);
				this.rootedProvider.UploadItem(path.GetText());
				break;
			}
			case 3:
			{
				TextBuffer folder = new TextBuffer();
				TextBuffer name = new TextBuffer();
				// Provider 3 deletes an existing file before uploading when overwrite is on.
				if (this.googleDrive.Exists(path.GetText()))
				{
					if (this.overwrite)
					{
						this.googleDrive.DeleteFile(path.GetText());
					}
					else
					{
						throw new EngineException(608, "Item with the same name already exists.");
					}
				}
				this.googleDrive.SetUploadStream(this.uploadStream);
				this.googleDrive.SetStartByte(0L);
				TransferSession.SplitLastSegment(path.GetText(), folder, name, false);
				this.googleDrive.UploadNewFile(folder.GetText(), name.GetText());
				break;
			}
			default:
				switch (provider)
				{
				case 4:
				{
					TextBuffer folder = new TextBuffer();
					TextBuffer name = new TextBuffer();
					// TryOpen is the existence probe for provider 4. Its upload goes through
					// BeginTransfer with folder and name split.
					if (!this.overwrite && this.directoryListing.TryOpen(path.GetText()))
					{
						throw new EngineException(608, "Item with the same name already exists.");
					}
					this.directoryListing.SetUploadStream(this.uploadStream);
					this.directoryListing.SetStartByte(0L);
					TransferSession.SplitLastSegment(path.GetText(), folder, name, false);
					this.directoryListing.BeginTransfer(folder.GetText(), name.GetText());
					break;
				}
				case 6:
					// Id 6 uploads without an existence check at this level.
					this.azureBlob.SetUploadStream(this.uploadStream);
					this.azureBlob.SetStartByte(0L);
					this.azureBlob.UploadFile(path.GetText());
					break;
				case 7:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.nativeEngine.SetStartByte(0L);
					this.nativeEngine.SetBucketName(bucket.GetText());
					if (!this.overwrite)
					{
						bool exists = false;
						try
						{
							this.nativeEngine.GetObjectInfo(key.GetText());
							exists = true;
						}
						catch (EngineException)
						{
						}
						if (exists)
						{
							throw new EngineException(608, "Item with the same name already exists.");
						}
					}
					this.nativeEngine.SetUploadStream(this.uploadStream);
					this.nativeEngine.PutObject(key.GetText());
					break;
				}
				case 8:
				{
					TextBuffer bucket = new TextBuffer();
					TextBuffer key = new TextBuffer();
					TransferSession.SplitLastSegment(path.GetText(), bucket, key, true);
					this.CheckRemotePath(bucket);
					this.digitalOcean.SetStartByte(0L);
					this.digitalOcean.SetBucketName(bucket.GetText());
					if (!this.overwrite)
					{
						bool exists = false;
						try
						{
							this.digitalOcean.GetObjectInfo(key.GetText());
							exists = true;
						}
						catch (EngineException)
						{
						}
						if (exists)
						{
							throw new EngineException(608, "Item with the same name already exists.");
						}
					}
					this.digitalOcean.SetUploadStream(this.uploadStream);
					this.digitalOcean.PutObject(key.GetText());
					break;
				}
				case 9:
					this.googleStorage.SetUploadStream(this.uploadStream);
					this.googleStorage.SetStartByte(0L);
					// From here on the overwrite decision is passed to the provider call.
					this.googleStorage.UploadFile(path.GetText(), this.overwrite);
					break;
				case 10:
					if (!this.overwrite && this.dropbox.TryLoad(path.GetText()))
					{
						throw new EngineException(608, "Item with the same name already exists.");
					}
					this.dropbox.SetUploadStream(this.uploadStream);
					this.dropbox.SetStartByte(0L);
					this.dropbox.UploadFile(path.GetText());
					break;
				case 11:
					this.azureFile.SetUploadStream(this.uploadStream);
					this.azureFile.SetStartByte(0L);
					this.azureFile.UploadFile(path.GetText());
					break;
				case 12:
					this.backblazeB2.SetUploadStream(this.uploadStream);
					this.backblazeB2.SetStartByte(0L);
					this.backblazeB2.UploadFile(path.GetText(), this.overwrite);
					break;
				case 13:
					this.ibmStorage.SetUploadStream(this.uploadStream);
					this.ibmStorage.SetStartByte(0L);
					this.ibmStorage.UploadFile(path.GetText(), this.overwrite);
					break;
				case 14:
					this.linode.SetUploadStream(this.uploadStream);
					this.linode.SetStartByte(0L);
					this.linode.UploadFile(path.GetText(), this.overwrite);
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Guards against starting a second action or changing the remote directory during an
		/// action. Error 143 signals busy.
		/// </summary>
		private void CheckIdle()
		{
			if (this.currentAction != 0)
			{
				throw new EngineException(143, "Busy performing current action");
			}
		}

		/// <summary>
		/// Used by the bucket-based paths so an empty bucket part fails with 604 before any
		/// request.
		/// </summary>
		private void CheckRemotePath(TextBuffer path)
		{
			if (path.Length() == 0)
			{
				throw new EngineException(604, "RemotePath must be specified.");
			}
		}

		/// <summary>
		/// Builds an absolute remote path. An empty name leaves result empty. A name starting with
		/// "/" is used unchanged. Otherwise the directory gains a leading "/" if missing, then "/"
		/// and the name are appended. Examples: ("f", "a") gives "/a/f", and ("f", "") gives "/f".
		/// </summary>
		private void ResolvePath(string name, string directory, TextBuffer result)
		{
			result.SetText(name);
			if (result.Length() > 0)
			{
				if (result.StartsWith("/"))
				{
					return;
				}
				result.SetText(directory);
				if (result.Length() > 0 && !result.StartsWith("/"))
				{
					result.SetText("/");
					result.Append(directory);
				}
				result.Append("/");
				result.Append(name);
			}
		}

		/// <summary>
		/// True only when FileHandle reports that the path in spec exists.
		/// </summary>
		private bool LocalFileExists(LocalFileSpec spec)
		{
			bool result = false;
			FileHandle file = new FileHandle(spec.GetPath());
			if (file.Exists())
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Parses the reported text with the SupportedDateFormats patterns and rewrites it in
		/// dateFormat. Empty input or an empty format leaves the value unchanged.
		/// </summary>
		private void FormatDate(TextBuffer value)
		{
			TextBuffer format = new TextBuffer();
			format.SetText(this.dateFormat.GetText());
			if (value.Length() > 0 && format.Length() > 0)
			{
				TimestampConverter timestamp = new TimestampConverter(TimestampConverter.Parse(value.GetText(), TransferClient.SupportedDateFormats, true));
				// A zone offset is applied for values ending in "Z", except for provider 1.
				if (this.serviceProvider != 1 && value.EndsWith("Z"))
				{
					int offset = timestamp.GetZoneOffset();
					timestamp.ApplyZoneOffset(offset);
				}
				value.SetText(timestamp.Format(this.dateFormat.GetText()));
			}
		}

		/// <summary>
		/// Used only by ReportDirListing, with remoteFile as the mask.
		/// </summary>
		private bool MatchesMask(TextBuffer name, TextBuffer mask, bool ignoreCase)
		{
			return FileNameMatcher.Matches(name.GetText(), mask.GetText(), ignoreCase);
		}

		/// <summary>
		/// Empty pieces are dropped, so "/a//b/" yields [a, b]. This is why SetRemoteDirectory
		/// checks for a leading "/" before calling it.
		/// </summary>
		private void SplitPath(string path, string separator, StringList segments)
		{
			segments.Clear();
			string[] array = ByteArrayHelper.Split(path, separator);
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].Length > 0)
				{
					segments.Add(array[i]);
				}
			}
		}

		/// <summary>
		/// Called by providers for each listed entry. A null fileName is matched as empty text.
		/// </summary>
		public void ReportDirListing(string fileName, bool isDirectory, long fileSize, string fileTime, string fileId)
		{
			TextBuffer name = new TextBuffer();
			if (fileName != null)
			{
				name.SetText(fileName);
			}
			// Entries are kept only during action 7, and only if remoteFile is empty or matches as
			// a mask. Reports outside a listing are dropped.
			if (this.currentAction == 7 && (this.remoteFile.Length() == 0 || this.MatchesMask(name, this.remoteFile, this.ignoreFileMaskCasing)))
			{
				TextBuffer time = new TextBuffer();
				time.SetText(fileTime);
				// The reformatted time goes both into the stored entry and into the DirList event,
				// so both carry the same text.
				this.FormatDate(time);
				fileTime = time.GetText();
				PartInfo2 entry = new PartInfo2(fileName, fileTime, isDirectory, fileSize, fileId);
				this.fileListing.Add(entry);
				this.FireDirList(fileName, isDirectory, fileSize, fileTime);
			}
		}

		public void ReportEndTransfer(int direction)
		{
			this.FireEndTransfer(direction);
		}

		public void ReportError(int code, string description)
		{
			this.RaiseError(code, description);
		}

		public void ReportLog(int logLevel, string message, string logType)
		{
			this.FireLog(logLevel, message, logType);
		}

		public void ReportProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
		{
			this.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
		}

		public void ReportSslAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			this.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}

		public void ReportSslStatus(string message)
		{
			this.FireSSLStatus(message);
		}

		public void ReportStartTransfer(int direction)
		{
			this.FireStartTransfer(direction);
		}

		/// <summary>
		/// Called during transfers, when the current provider exists. With AllowTransferEventOnly
		/// the provider is told not to write locally before the event carries the data.
		/// </summary>
		public void ReportTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (this.allowTransferEventOnly)
			{
				switch (this.serviceProvider)
				{
				case 0:
					this.amazonS3.SuppressLocalWrite();
					break;
				case 1:
					this.listingCache.SuppressLocalWrite();
					break;
				case 2:
					this.rootedProvider.SuppressLocalWrite();
					break;
				case 3:
					this.googleDrive.SuppressLocalWrite();
					break;
				default:
					switch (this.serviceProvider)
					{
					case 4:
						this.directoryListing.SuppressLocalWrite();
						break;
					case 6:
						this.azureBlob.SuppressLocalWrite();
						break;
					case 7:
						this.nativeEngine.SuppressLocalWrite();
						break;
					case 8:
						this.digitalOcean.SuppressLocalWrite();
						break;
					case 9:
						this.googleStorage.SuppressLocalWrite();
						break;
					case 10:
						this.dropbox.SuppressLocalWrite();
						break;
					case 11:
						this.azureFile.SuppressLocalWrite();
						break;
					case 12:
						this.backblazeB2.SuppressLocalWrite();
						break;
					case 13:
						this.ibmStorage.SuppressLocalWrite();
						break;
					case 14:
						this.linode.SuppressLocalWrite();
						break;
					}
					break;
				}
			}
			this.FireTransfer(direction, bytesTransferred, percentDone, text);
		}

		/// <summary>
		/// These Fire methods forward to the event target when one is set. Without a listener the
		/// events are dropped.
		/// </summary>
		public void FireDirList(string fileName, bool isDir, long fileSize, string fileTime)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireDirList(fileName, isDir, fileSize, fileTime);
			}
		}

		public void FireEndTransfer(int direction)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireEndTransfer(direction);
			}
		}

		/// <summary>
		/// Errors are reported as events, not thrown, and are lost when no listener is set.
		/// </summary>
		public override void RaiseError(int code, string description)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireError(code, description);
			}
		}

		/// <summary>
		/// The interface call from a forwarder is routed through RaiseError, so provider errors
		/// reach the same listener as the client's own.
		/// </summary>
		void ICloudComponent3.FireError(int code, string description)
		{
			this.RaiseError(code, description);
		}

		public void FireLog(int logLevel, string message, string logType)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireLog(logLevel, message, logType);
			}
		}

		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireProgress(direction, bytesTransferred, totalBytes, percentDone);
			}
		}

		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
			}
		}

		public void FireSSLStatus(string message)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireSSLStatus(message);
			}
		}

		public void FireStartTransfer(int direction)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireStartTransfer(direction);
			}
		}

		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.FireTransfer(direction, bytesTransferred, percentDone, text);
			}
		}
	}
}
