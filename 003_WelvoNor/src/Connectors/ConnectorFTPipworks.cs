/*
 * Connects to FTP servers through the IPWorks Ftp component and carries out listing, transfer,
 * time-stamp, delete, rename and directory requests for the base connector, mostly inside the base
 * class's IssueCommand wrapper. OnOneTimeInitialize must run first: it creates the component,
 * hooks its events and applies the site settings; OnConnect then logs on, fixes homeDir and reads
 * the FEAT reply that SetConfigSettings and HasFeature depend on. Component events feed state back
 * in: the protocol-trail handler appends server lines to serverResponse while saveServerResponse
 * is set, and DoCommand, the FEAT probe and the MLST lookup parse that text. Listing entries
 * arrive through the dir-list event, and symbolic links are queued in SymLinks and resolved after
 * the listing ends. Every remote path is turned into Unix style and joined to homeDir.
 */
using nsoftware.IPWorks;
using NLog.LayoutRenderers;
using NLog.Targets;
using ZalneTec;
using WelvoNor;
using WelvoNor.Utilitiy;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Numerics;
using System.Threading;
namespace WelvoNor.Connectors
{
	public class ConnectorFTPipworks : Connector
	{
		/// <summary>
		/// The single component instance that holds the control connection; it is created in
		/// OnOneTimeInitialize, and every other member uses it without a null check.
		/// </summary>
		private Ftp client;
		/// <summary>
		/// While true, Client_OnPITrail appends each protocol line to serverResponse; it is set
		/// just around commands whose reply text is parsed.
		/// </summary>
		private bool saveServerResponse = false;
		/// <summary>
		/// Captured reply text, one line per "\n"; DoCommand and GetMLSTFileInfo clear it before a
		/// command, and OnGetQuota and GetMLSTFileInfo search it afterwards.
		/// </summary>
		private string serverResponse;
		/// <summary>
		/// Base directory for every remote path; OnConnect sets it from the server's starting
		/// directory, then the root folder, then the default directory, with the last one set
		/// winning.
		/// </summary>
		private string homeDir = string.Empty;
		/// <summary>
		/// Raw FEAT reply text; HasFeature does a plain substring search over it, so it answers
		/// false for everything until FEAT has run.
		/// </summary>
		private string featuresSupported = string.Empty;
		/// <summary>
		/// Link entries cloned out of the shared dirListEventArgs during a listing; OnDirectoryList
		/// resolves and clears them afterwards.
		/// </summary>
		private List<DirListEventArgs> SymLinks = new List<DirListEventArgs>();
		/// <summary>
		/// When false, the dir-list handler parses entries but does not forward them;
		/// GetMLSTFileInfo clears it so a single-file MLST lookup is not reported as a listing.
		/// </summary>
		private bool _listingDirectory = true;
		/// <summary>
		/// Set once UseMLSD=1 is applied; it makes ParseDateTime read the fixed digit form and
		/// makes the dir-list handler look for MLSD facts instead of "-&gt;" links.
		/// </summary>
		private bool _usingMLSD = false;

		public ConnectorFTPipworks(SiteParams siteParameters, UserParams userParameters, Logger logger, string id) : base(siteParameters, userParameters, logger, id)
		{
		}

		public override bool OnOneTimeInitialize()
		{
			base.OnOneTimeInitialize();

			SupportsTransferCallback = false;

			client = new Ftp();
			client.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";

			// Only the main connection logs the component build, so cloned connections do not
			// repeat it.
			if(IsMainConnection)
            {
				string buildInfo = client.Config("BuildInfo");
				Log.Info("ipWorks: " + buildInfo);
			}

			client.OnError += OnError;
			client.OnPITrail += Client_OnPITrail;
			client.Config(GetIpworksLoggingLevel());

			client.OnSSLServerAuthentication += OnSSLServerAuthentication;
			client.OnTransfer += Client_OnTransfer;
			client.OnConnectionStatus += Client_OnConnectionStatus;
			client.OnSSLStatus += Client_OnSSLStatus;
			client.OnDirList += Client_OnDirList;

			client.User = siteParams.UserName;
			client.Password = siteParams.PassWord;
			client.TransferMode = FtpTransferModes.tmBinary;

			client.Passive = siteParams.FtpPassive;

			string url = siteParams.ServerUrl.StartsWith("ftp:") ? siteParams.ServerUrl : "ftp://" + siteParams.ServerUrl;

			// A value containing "::" (an IPv6 form) is passed unparsed as the host, without its scheme.
			if (url.Contains("::"))
            {
				// In this branch the port is left at the component's value; only the
				// ServerPortEnable setting below can change it.
				client.RemoteHost = url.Substring(url.StartsWith("ftp://") ? "ftp://".Length : "ftp:".Length);
			}
			else
            {
				Uri uri = new Uri(url);
				client.RemoteHost = uri.Host;

				// For the ftp scheme Uri reports 21 when no port is written, so RemotePort is also
				// set when the URL has no port.
				if (uri.Port != -1)
				{
					client.RemotePort = uri.Port;
				}
			}

			client.Timeout = siteParams.ConnectionTimeout;

			if (ProxyServer != null)
			{
				client.Firewall = ProxyServer;
			}

			if (!string.IsNullOrEmpty(siteParams.FtpAccount))
			{
				client.Account = siteParams.FtpAccount;
			}

			client.Overwrite = true;

			client.SSLEnabled = false;

			if (siteParams.FtpSSLMode == FtpSSLMode.sslImplicit)
			{
				client.SSLStartMode = FtpSSLStartModes.sslImplicit;
				// Implicit TLS uses port 990 in place of the standard port 21 only, so a URL port is
				// kept, and an enabled explicit port set below still overrides it.
				if (client.RemotePort == 21)
				{
					client.RemotePort = 990;
				}
			}
			else if (siteParams.FtpSSLMode == FtpSSLMode.sslExplicit)
			{
				client.SSLStartMode = FtpSSLStartModes.sslExplicit;
			}
			else
			{
				client.SSLStartMode = FtpSSLStartModes.sslNone;
			}

			// An enabled port setting overrides both the URL port and the implicit-TLS 990; a
			// non-numeric value throws out of initialization instead of falling back.
			if (siteParams.ServerPortEnable)
			{
				if (int.TryParse(siteParams.ServerPortNumber, out int port))
				{
					client.RemotePort = port;
				}
				else
                {
					throw new ArgumentException("invalid server port '" + siteParams.ServerPortNumber + "'");
                }
			}

			return true;
		}

		/// <summary>
		/// The component reports only a running byte count, so PercentDone is set to -1 to mark the
		/// percentage as unknown; the same base-class args object is reused for each event.
		/// </summary>
		private void Client_OnTransfer(object sender, FtpTransferEventArgs e)
		{
			transferEventArgs.PercentDone = -1;
			transferEventArgs.BytesTransferred = e.BytesTransferred;

			OnTransferHandler(transferEventArgs);
		}

		private void Client_OnSSLStatus(object sender, FtpSSLStatusEventArgs e)
		{
			Log.Debug("    ssl: " + e.Message);
		}

		private void Client_OnConnectionStatus(object sender, FtpConnectionStatusEventArgs e)
		{
			Log.Info($"    connection event: {e.ConnectionEvent} Status: {e.StatusCode} - {e.Description}");
		}

		/// <summary>
		/// Turns a listing or reply time into a UTC DateTime by choosing one of three formats; any
		/// parse error yields the current UTC time, so a bad stamp shows as "now" rather than
		/// failing the listing.
		/// </summary>
		private DateTime ParseDateTime(string modifiedTime, bool fromLocalTime = false)
        {
			DateTime dateTime;

			try
			{
				// Fixed form: characters 0-3 are the year, then two characters each for month,
				// day, hour, minute and second; anything after character 14, such as MLSD
				// fractional seconds, is ignored. A 14-digit value is read as UTC whatever
				// fromLocalTime says.
				if (_usingMLSD || Utility.IsDigitsOnly(modifiedTime))
				{
					int year = int.Parse(modifiedTime.Substring(0, 4));
					int month = int.Parse(modifiedTime.Substring(4, 2));
					int day = int.Parse(modifiedTime.Substring(6, 2));
					int hour = int.Parse(modifiedTime.Substring(8, 2));
					int minute = int.Parse(modifiedTime.Substring(10, 2));
					int second = int.Parse(modifiedTime.Substring(12, 2));

					dateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
				}
				else if (modifiedTime.Contains("-"))
				{
					// Dash-separated times are parsed with the current culture; fromLocalTime
					// treats the text as local time and converts it to UTC, otherwise the text is
					// taken as UTC already.
					dateTime = DateTime.Parse(Utility.NormalizeWhiteSpace(modifiedTime), null, fromLocalTime ? DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeUniversal);
				}
				else
				{
					dateTime = Utility.ParseUnixListingTime(modifiedTime, fromLocalTime);
				}
			}
			catch (Exception)
			{
				dateTime = DateTime.UtcNow;
			}

			return dateTime;
		}

		/// <summary>
		/// Builds one entry in the shared dirListEventArgs for each listing line and skips "." and
		/// ".." entries. MLSD times are UTC, so the local-time flag is passed only for LIST output.
		/// </summary>
		private void Client_OnDirList(object sender, FtpDirListEventArgs e)
		{
			if(Utility.FileIsDots(e.FileName))
            {
                return;
            }

			FileAttributes fileAttributes = FileAttributes.None;

			if (e.IsDir)
			{
				fileAttributes |= FileAttributes.Directory;
			}

			string fileSpec = e.FileName;

			dirListEventArgs.FileInfo.FileSpec = fileSpec;
			dirListEventArgs.FileInfo.FileAttributes = fileAttributes;
			dirListEventArgs.FileInfo.LastModifiedTime = ParseDateTime(e.FileTime, !_usingMLSD);
			dirListEventArgs.FileInfo.CreationTime = dirListEventArgs.FileInfo.LastModifiedTime;

			bool isSymbolicLink = false;
			string linkFileSpec = fileSpec;

            if (_usingMLSD)
			{
				// In an MLSD line such as "type=file;size=42;create=X;modify=Y; a.txt", the 8
				// characters of ";create=" are skipped and the value runs to the next ';', so X
				// becomes the creation time.
				int index = e.DirEntry.IndexOf(";create=");

				if (index != -1)
				{
					string subStr = e.DirEntry.Substring(index + 8);

					index = subStr.IndexOf(';');

					if (index != -1)
					{
						subStr = subStr.Substring(0, index);
					}

					dirListEventArgs.FileInfo.CreationTime = ParseDateTime(subStr);
				}

				index = e.DirEntry.IndexOf(";type=");

				if (index != -1)
				{
					string subStr = e.DirEntry.Substring(index + 6);

					index = subStr.IndexOf(';');

					if (index != -1)
					{
						subStr = subStr.Substring(0, index);
					}

					if (subStr.Contains("symlink"))
					{
						isSymbolicLink = true;
					}
                }
			}
			else if (fileSpec.Contains("->"))
			{
				int index = fileSpec.IndexOf("->");

				if (index != -1)
				{
					isSymbolicLink = true;
					linkFileSpec = fileSpec.Substring(0, index);
					linkFileSpec = linkFileSpec.TrimEnd();

					dirListEventArgs.FileInfo.FileSpec = linkFileSpec;
				}
			}

			dirListEventArgs.FileInfo.LastAccessTime = dirListEventArgs.FileInfo.LastModifiedTime;
			dirListEventArgs.FileInfo.FileLength = e.FileSize;

			// The shared args object is overwritten by the next entry, so the link is cloned, and
			// it is held back from the caller until it has been resolved.
			if (isSymbolicLink)
			{
				SymLinks.Add(dirListEventArgs.Clone());
				return;
			}

			Log.Verbose($"    list: '{e.DirEntry}' File: '{e.FileName}' Modified: {dirListEventArgs.FileInfo.LastModifiedTime} e.FileTime: {e.FileTime} Created: {dirListEventArgs.FileInfo.CreationTime}");

			if(_listingDirectory)
            {
				OnDirListHandler(dirListEventArgs);
			}
		}

		/// <summary>
		/// Decides whether a link points to a directory by trying to change into it, since the
		/// listing does not say. It joins the listed directory and link name, makes the path
		/// absolute through homeDir, and then forwards the entry. The directory change stays in
		/// effect until SetRemoteFile puts RemotePath back to homeDir.
		/// </summary>
		private void SymLinkResolve(DirListEventArgs symLink)
		{
			string symlinkSpec = Utility.Combine(RemoteFileInfo.FileSpec, symLink.FileInfo.FileSpec);
			string symlinkPath = GetRemoteFile(symlinkSpec);

            try
			{
				Log.Info("Resolving symlink '" + symLink.FileInfo.FileSpec + "'");

				bool isDir = false;

				try
				{
					client.RemotePath = symlinkPath;
					isDir = true;
				}
				catch(Exception ex)
				{
					Log.Info("unable to change directory, must be a file: " + ex.Message);
				}

				if (isDir)
				{
					// Symlink may be a file or a directory. We can tell the difference if we can change into it
					symLink.FileInfo.FileAttributes |= FileAttributes.Directory;
				}

				// The entry is forwarded whether or not the change of directory worked, as a file
				// if it failed.
				OnDirListHandler(symLink);
			}
			catch (Exception ex)
			{
				Log.Info($"Unable to resolve symbolic link {symLink} Error: {ex.Message}");
			}
		}

		/// <summary>
		/// Logs each control-channel line with its direction and, while capture is on, appends it
		/// to serverResponse. Any line containing "PASS" anywhere is masked before it is logged or
		/// captured.
		/// </summary>
		private void Client_OnPITrail(object sender, FtpPITrailEventArgs e)
		{
			string direction = e.Direction == 1 ? "server" : "client";

			string message = e.Message;

			if (message.Contains("PASS"))
			{
				message = "PASS (hidden)";
			}

			Log.Info("    " + direction + " " + message);

			if(saveServerResponse)
			{
				serverResponse += message + "\n";
			}
		}

		/// <summary>
		/// Sets up a cloned connector without repeating FEAT: the credentials are reapplied from
		/// siteParams after the base copy, and homeDir and the feature list are taken from the
		/// source. This lets SetConfigSettings make the same MLSD and charset choices as the source
		/// did.
		/// </summary>
		public override void OnCloneConnector(Connector cloneObject)
		{
			ConnectorFTPipworks connectorObject = (ConnectorFTPipworks)cloneObject;

			base.OnCloneConnector(cloneObject);

			client.User = siteParams.UserName;
			client.Password = siteParams.PassWord;

			homeDir = connectorObject.homeDir;
			featuresSupported = connectorObject.featuresSupported;

			SetConfigSettings();
			SetClientCertificates();

			ConnectionValid = true;
		}

		private void OnSSLServerAuthentication(object sender, FtpSSLServerAuthenticationEventArgs e)
		{
			// Acceptance of the server certificate is decided entirely by the base
			// CertificateValidate.
			e.Accept = CertificateValidate(e.CertSubject, e.CertIssuer, e.CertEncoded, e.Status);
		}

		private void OnError(object Sender, FtpErrorEventArgs e)
		{
			Log.Info($"    Ftp Error: ({e.ErrorCode}) {e.Description}");
		}

		/// <summary>
		/// Case-sensitive substring test on the raw FEAT reply, so a name found anywhere in that
		/// text counts as supported.
		/// </summary>
		public bool HasFeature(string feature)
		{
			return featuresSupported.Contains(feature);
		}

		/// <summary>
		/// A rejected config string is logged and not thrown, so one bad setting does not stop a
		/// connection.
		/// </summary>
		public override void OnSetConfig(string command)
		{
			try
			{
				client.Config(command);
			}
			catch (Exception ex)
			{
				Log.Info("Unable to set config setting '" + command + "' Error: " + ex.Message);
			}
		}

		private void SetConfigSettings()
		{
			try
			{
				// Some servers (Titan and wftpdpro) do not return full file listings for LIST if file starts with a period
				if (HasFeature("MLST") || HasFeature("MLSD"))
				{
					// Showing dot files makes OnDirectoryList send "-al" as a LIST argument, so
					// MLSD stays off in that case.
					if(siteParams.FtpMLSDEnable && !siteParams.FtpShowFilesStartingWithPeriod)
                    {
						client.Config("UseMLSD=1");
						_usingMLSD = true;
					}
				}

				// Without UTF8 support the control channel's character set follows the current
				// code page, unless the user's connector config already contains a "charset="
				// setting.
				if (!HasFeature("UTF8"))
				{
					// Not using UTF8 command, must set config of control chars
					// Search for "charset=" in connector config string
                    if(!siteParams.ConnectorConfig.Contains("charset="))
                    {
						string charSet;
						int codePage = EncodingUtils.GetCurrentCodePage();

						charSet = EncodingUtils.GetCodePageName(codePage);

						if (charSet != null)
						{
							Log.Info($"UTF8 Not supported, using character set '{charSet}' for code page: {codePage}");
							OnSetConfig("charset=" + charSet);
						}
                    }
				}
			}
			catch(Exception ex)
			{
				Log.Error("Error setting config settings '" + siteParams.ConnectorConfig + "'", ex);
			}

		}

		/// <summary>
		/// Only certificates that are present are applied, so a missing one leaves the component's
		/// existing value in place.
		/// </summary>
		private void SetClientCertificates()
		{
			if(ServerCertificate != null)
			{
				client.SSLAcceptServerCert = ServerCertificate;
			}

			if(UserCertificate != null)
			{
				client.SSLCert = UserCertificate;
			}
		}
		/// <summary>
		/// A failure to register encoders is only logged, so the connection still goes ahead
		/// without them.
		/// </summary>
		public override bool Connect()
		{
			try
			{
				EncodingUtils.RegisterEncoders();
			}
			catch(Exception ex)
			{
				Log.Info("Error registering text encoders " + ex.Message);
			}

			return base.Connect();
		}
		/// <summary>
		/// Logoff errors are logged and swallowed, so a reset never throws to its caller.
		/// </summary>
		public override void OnResetConnection()
		{
			try
			{
				Log.Info("Resetting FTP connection");
				client.Logoff();
			}
			catch (Exception ex)
			{
				Log.Info("Exception resetting connection: " + ex.Message);
			}
		}

		/// <summary>
		/// Logs on only when the component is not already connected; otherwise it returns true with
		/// no other work. Certificates are loaded only on the first connect. Exceptions from Logon
		/// are not caught, so the caller sees a throw rather than false, while the finally block
		/// still turns capture off.
		/// </summary>
		public override bool OnConnect(bool initialConnect)
		{
			bool success = false;

			try
            {
				if (initialConnect)
				{
					LoadCertificates();
					SetClientCertificates();
				}

				if (!client.Connected)
				{
					Log.Info($"Connecting to {client.RemoteHost} on port {client.RemotePort}");
					client.Logon();

					homeDir = client.RemotePath;

					Log.Info("Users home directory from server '" + homeDir + "'");

					if(siteParams.RootFolderEnable && !string.IsNullOrEmpty(siteParams.RootFolder))
					{
						homeDir = Utility.UnixStylePath(siteParams.RootFolder);
						Log.Info("Rooting drive in folder '" + homeDir + "'");
					}

					if(!string.IsNullOrEmpty(siteParams.DefaultDirectory))
					{
						Log.Info("Overriding home directory with user default directory of " + siteParams.DefaultDirectory);
						homeDir = siteParams.DefaultDirectory;
					}

					Log.Info($"MLSD Enabled: {siteParams.FtpMLSDEnable} Supported: {_usingMLSD}");

					// Capture is switched on so that the multi-line FEAT reply lands in
					// serverResponse, which is then stored whole as featuresSupported.
					saveServerResponse = true;
					try
					{
						client.Command = "FEAT";
						Log.Info("reply " + serverResponse);
						featuresSupported = serverResponse;
					}
					catch(Exception)
					{
						Log.Info("FEAT command not understood by server");
					}

					saveServerResponse = false;

					// Must follow FEAT, because both calls decide their behaviour from HasFeature.
					SetConfigSettings();
					SendInitialCommands();
				}

				success = true;
			}
			finally
			{
				saveServerResponse = false;
			}

			return success;
		}

		/// <summary>
		/// Sends a raw command with its reply captured into a freshly cleared serverResponse. Only
		/// component FTP exceptions are turned into false; any other exception propagates.
		/// </summary>
		private bool DoCommand(string command)
        {
			bool success = false;

			try
			{
				serverResponse = string.Empty;
				saveServerResponse = true;

				Log.Verbose("Send Ftp Command: '" + command + "'");

				client.Command = command;

				success = true;
			}
			catch (IPWorksFtpException ex)
			{
				Log.Info($"Exception: {ex.Code} Message: {ex.Message}");
			}

			saveServerResponse = false;
			return success;
		}

		/// <summary>
		/// Reads "Quota:" and "Used:" values that run up to the next space, so each number must
		/// follow its colon directly. For example "Quota:1000 Used:300" gives TotalSpace 1000 and
		/// FreeSpace 700, and usage above the quota clamps FreeSpace to 0.
		/// </summary>
		public override bool OnGetQuota()
        {
			return IssueCommand("GetQuota",
			() =>
			{
				if(DoCommand("DQTA"))
                {
					int index = serverResponse.IndexOf("Quota:");

					if (index == -1)
						return false;

					string quotaValue = serverResponse.Substring(index + 6);

					index = quotaValue.IndexOf(' ');

					if (index != -1)
					{
						quotaValue = quotaValue.Substring(0, index);
					}

					if (!long.TryParse(quotaValue, out long quota))
						return false;

					index = serverResponse.IndexOf("Used:");

					if (index == -1)
						return false;

					string usedValue = serverResponse.Substring(index + 5);

					index = usedValue.IndexOf(' ');

					if (index != -1)
					{
						usedValue = usedValue.Substring(0, index);
					}

					if (!long.TryParse(usedValue, out long used))
						return false;

					Log.Info($"DQTA Response: '{serverResponse}' Quota: {quota} Used: {used}");

					TotalSpace = quota;
					FreeSpace = quota - used;

					if(FreeSpace < 0)
                    {
						FreeSpace = 0;
					}
				}

				return true;
			});
        }

		/// <summary>
		/// Enables UTF8 when it is advertised, then sends the user's semicolon-separated commands
		/// in order, so "SITE A;SITE B" sends two commands. A failing command is logged by
		/// DoCommand and does not stop the rest.
		/// </summary>
		private void SendInitialCommands()
		{

			try
			{
				if(HasFeature("UTF8"))
				{
					Log.Info("Server support UTF8, enabling UTF8 support");
					DoCommand("OPTS UTF8 ON");
				}

				if(!string.IsNullOrEmpty(siteParams.FtpInitialCommands))
				{
					string[] commmands = siteParams.FtpInitialCommands.Split(';');

					foreach(string cmd in commmands)
					{
						DoCommand(cmd);
					}
				}
			}
			catch(Exception ex)
			{
				Log.Error("Error sending initial commands to server", ex);
			}
		}

		/// <summary>
		/// Silently logs on again if the connection has dropped; FEAT and SetConfigSettings are not
		/// rerun, so the earlier feature list and settings are reused. It returns true, and a
		/// failed logon throws.
		/// </summary>
		public override bool OnBeforeIssueCommand()
		{
			bool success = true;

			if (!client.Connected)
			{
				client.Logon();

				SendInitialCommands();
			}

			return success;
		}
		/// <summary>
		/// Lists the directory named by RemoteFileInfo. Symbolic links gathered by the dir-list
		/// handler are resolved only after the whole listing has succeeded, one at a time, and the
		/// queue is cleared before and after so that no links carry over between calls.
		/// </summary>
		public override bool OnDirectoryList()
		{
			bool success = false;

			SymLinks.Clear();

			_listingDirectory = true;

			success = IssueCommand(nameof(OnDirectoryList),
			() =>
			{
				SetRemoteFile();

                if (siteParams.FtpShowFilesStartingWithPeriod)
                {
					// The "-al" prefix is sent as part of the LIST argument so the server includes
					// names that start with a period.
					client.RemoteFile = "-al " + client.RemoteFile;
				}

				client.ListDirectoryLong();
				return true;
			});

			if(success && SymLinks.Count > 0)
            {
				Log.Info($"Resolving {SymLinks.Count} symbolic links in listing");

				foreach(DirListEventArgs symlink in SymLinks)
                {
					SymLinkResolve(symlink);
                }

				SymLinks.Clear();
            }

			return success;
		}

		public override bool OnFileDownload(DownloadDataCallback OnDownloadData)
		{
			return IssueCommand(nameof(OnFileDownload),
			() =>
			{
				using (FileStream localFileStream = OpenFileStream(LocalFile))
				{
					SetRemoteFile();

					// The component writes the download into the local file stream, which the
					// using block disposes once Download returns or throws.
					client.SetDownloadStream(localFileStream);
					client.Download();

                    return true;
                }
			});
			
		}

		public override bool OnFileUpload(string localFileSpec)
		{
			bool success = IssueCommand(nameof(OnFileUpload),
			() =>
			{
				using (FileStream localFileStream = OpenFileStream(localFileSpec))
				{
					SetRemoteFile();

					client.SetUploadStream(localFileStream);
					client.Upload();

					return true;
				}
			});

			// The timestamp is pushed to the server only after a successful upload.
			if(success)
			{
				FileSetInfo();
			}

			return success;
		}

		/// <summary>
		/// Returns the text between the first occurrence of param and the next ';', or to the end
		/// of the line. For "type=file;size=42;modify=X; a.txt", "size=" gives "42"; an absent fact
		/// returns false and leaves value null.
		/// </summary>
		private bool GetMLSDParam(string mlsdLine, string param, out string value)
		{
			value = null;

			int index = mlsdLine.IndexOf(param);

			if (index == -1)
			{
				return false;
			}

			value = mlsdLine.Substring(index + param.Length);

			index = value.IndexOf(';');

			if (index != -1)
			{
				value = value.Substring(0, index);
			}

			return true;
		}

		/// <summary>
		/// The modify fact is required; create falls back to the modify time. Length stays -1 when
		/// size is absent, but if it is present and unparsable, TryParse sets it to 0.
		/// </summary>
		private bool ParseMLSDLine(string mlsdLine, out DateTime modifiedTime, out DateTime creationTime, out long fileLength)
		{
			modifiedTime = DateTime.MinValue;
			creationTime = DateTime.MinValue;
			fileLength = -1;

			if (!GetMLSDParam(mlsdLine, "modify=", out string subStr))
				return false;

			modifiedTime = ParseDateTime(subStr);

			if (GetMLSDParam(mlsdLine, ";create=", out subStr))
			{
				creationTime = ParseDateTime(subStr);
			}
			else
			{
				creationTime = modifiedTime;
			}

			if (GetMLSDParam(mlsdLine, "size=", out subStr))
			{
				long.TryParse(subStr, out fileLength);
			}

			return true;
		}

		/// <summary>
		/// The name is whatever follows the last ';' with spaces trimmed, so "type=file;size=42;
		/// a.txt" gives "a.txt"; a line with no ';' returns false.
		/// </summary>
		private bool GetMLSDFileName(string mlsdLine, out string fileName, out bool isSymbolicLink)
		{
			isSymbolicLink = false;
			fileName = null;

			if (GetMLSDParam(mlsdLine, "type=", out string value))
			{
				if (value.Contains("symlink"))
				{
					isSymbolicLink = true;
				}
			}

			int index = mlsdLine.LastIndexOf(';');

			if (index == -1)
				return false;

			fileName = mlsdLine.Substring(index + 1);

			fileName = fileName.Trim(' ');

			return true;
		}

		/// <summary>
		/// Queries one entry with MLST by switching the component out of MLSD mode and capturing
		/// the reply. It leaves that mode, the capture flag and _listingDirectory changed, so the
		/// caller must restore them, as OnFileGetInfo does in its finally block.
		/// fileSpecFullyQualified skips joining with homeDir, which suits a link target the server
		/// already returned in full.
		/// </summary>
		private bool GetMLSTFileInfo(string fileSpec, bool fileSpecFullyQualified, out DateTime modifiedTime, out DateTime creationTime, out long fileLength, out string fileName, out bool isSymbolicLink)
		{
			modifiedTime = DateTime.MinValue;
			creationTime = DateTime.MinValue;
			fileLength = -1;
			fileName = null;
			isSymbolicLink = false;

			_listingDirectory = false;
			serverResponse = "";
			saveServerResponse = true;
			client.Config("UseMLST=1"); // Set us into "machine listing" mode.
			client.Config("UseMLSD=0");
			
			SetRemoteFile(fileSpec, !fileSpecFullyQualified);

			// Get "machine listing". Should only return one line (the entry we asked about).
			// Use MLST command so we get file times
			client.ListDirectoryLong();

			// Find line with "modify" for actual file or symlink link file is pointing to
			string line = null;

			foreach (string s in serverResponse.Split('\n'))
			{
				if (s.Contains("modify="))
				{
					line = s;
					break;
				}
			}

			if (line == null)
			{
				// Modify time not found, unable to get file information
				Log.Info("modify time not found in response");
				return false;
			}

			if (line.IndexOf("modify=") == -1)
			{
				Log.Info("MLST response not found");
				return false;
			}

			if (!ParseMLSDLine(line, out modifiedTime, out creationTime, out fileLength))
			{
				Log.Info("Unable to parse MLST response from server");
				return false;
			}

			GetMLSDFileName(line, out fileName, out isSymbolicLink);

			return true;
		}

		/// <summary>
		/// Uses MLST when it is advertised, otherwise FileTime and FileSize. For a link, a second
		/// lookup on the target name replaces the times and length when it succeeds. If that lookup
		/// fails before parsing, its length stays -1 and FileLength is left unchanged.
		/// </summary>
		public override bool OnFileGetInfo()
		{
			return IssueCommand("FileGetInfo",
			() =>
			{
				if (HasFeature("MLST"))
				{
					try
					{
						if(!GetMLSTFileInfo(RemoteFileInfo.FileSpec, false, out DateTime lastModifiedTime, out DateTime creationTime, out long fileLength, out string fileName, out bool isSymbolicLink))
						{
							Log.Info("Unable to parse MLST response from server");
							return false;
						}

						RemoteFileInfo.LastModifiedTime = lastModifiedTime;
						RemoteFileInfo.CreationTime = creationTime;

						if(isSymbolicLink)
                        {
							if(GetMLSTFileInfo(fileName, true, out DateTime targetLastModTime, out DateTime targetCreationTime, out fileLength, out string targetFile, out isSymbolicLink))
							{
								RemoteFileInfo.LastModifiedTime = targetLastModTime;
								RemoteFileInfo.CreationTime = targetCreationTime;
							}
						}

						if (fileLength != -1)
						{
							RemoteFileInfo.FileLength = fileLength;
						}
						
					}
					finally
					{
						// Restores the listing mode whether or not the lookup threw, so later
						// directory listings still use MLSD when it was chosen.
						if (_usingMLSD)
						{
							client.Config("UseMLSD=1");
						}

						client.Config("UseMLST=0");

						_listingDirectory = true;
						saveServerResponse = false;
					}
				}
				else
				{
					SetRemoteFile();

					string fileTime = client.FileTime;

					string lastControlResponse = client.LastReply;

					// FTP success replies start with '2', so any other last reply, or an empty
					// time, is treated as failure.
					if (string.IsNullOrEmpty(fileTime) || !lastControlResponse.StartsWith('2'))
					{
						Log.Info("Unable to determine file time for '" + RemoteFileInfo.FileSpec + "' Error: " + lastControlResponse);
						return false;
					}

					long fileLength = client.FileSize;
					RemoteFileInfo.LastModifiedTime = ParseDateTime(fileTime, true);
					RemoteFileInfo.CreationTime = RemoteFileInfo.LastModifiedTime;
					RemoteFileInfo.FileLength = fileLength;
				}

                return true;
			});
		}

		/// <summary>
		/// Sets the remote modification time by changing into the parent directory and sending MFMT
		/// if it is advertised, otherwise MDTM, with the bare file name. Each field is padded to
		/// two digits, so a time of 9:05:03 is written as "090503".
		/// </summary>
		public override bool OnFileSetInfo()
		{
			return IssueCommand("FileSetInfo",
			() =>
			{
				DateTime lastWriteTime = RemoteFileInfo.LastModifiedTime;

				string fileName = RemoteFileInfo.FileSpec;

				string file = Utility.GetFileName(fileName);
				string path = GetRemoteFile(Utility.GetParentDirectory(fileName));

				// A CR or LF would end the control-channel command line and start another, so such
				// names are refused.
				if (file != null && file.IndexOfAny(new[] { '\r', '\n' }) != -1)
				{
					Log.Info("Unable to set file time, invalid characters in file name");
					return false;
				}

				client.RemotePath = path;

				string cmd = HasFeature("MFMT") ? "MFMT" : "MDTM";
                cmd += $" {lastWriteTime.Year}{lastWriteTime.Month:00}{lastWriteTime.Day:00}{lastWriteTime.Hour:00}{lastWriteTime.Minute:00}{lastWriteTime.Second:00} {file}";

				client.Command = cmd;

				return true;
			});
		}

		/// <summary>
		/// Chooses RMD or DELE through RemoteFileInfo.IsDirectory; OnDirectoryDelete also routes
		/// here.
		/// </summary>
		public override bool OnFileDelete()
		{
			return IssueCommand(nameof(OnFileDelete),
			() =>
			{
				if (RemoteFileInfo.IsDirectory)
				{
					client.RemoveDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));
				}
				else
				{
					client.DeleteFile(GetRemoteFile(RemoteFileInfo.FileSpec));
				}

				return true;
			});
		}

		private void SetRemotePath(string remotePath)
		{
			string path = Utility.Combine(homeDir, Utility.UnixStylePath(remotePath));
			client.RemotePath = path;
		}

		/// <summary>
		/// With useHomeDir false the spec is only converted to Unix style, not joined to homeDir.
		/// </summary>
		private void SetRemoteFile(string remoteFileSpec, bool useHomeDir=true)
		{
			string remoteFile = GetRemoteFile(remoteFileSpec, useHomeDir);

			client.RemoteFile = remoteFile;

			// If we changed directory while resolving a symbolic link,
			// we need to set the directory path for the next command
			client.RemotePath = homeDir;
		}

		private void SetRemoteFile()
		{
			SetRemoteFile(RemoteFileInfo.FileSpec);
		}

		/// <summary>
		/// Converts to Unix style and, unless told not to, joins the result to homeDir; callers use
		/// it for every remote argument.
		/// </summary>
		private string GetRemoteFile(string remoteFileSpec, bool useHomeDir = true)
		{
			string fileSpec = Utility.UnixStylePath(remoteFileSpec);

			if (useHomeDir)
			{
				fileSpec = Utility.Combine(homeDir, fileSpec);
			}

			return fileSpec;
		}

		/// <summary>
		/// The source comes from RemoteFileInfo through SetRemoteFile, and the destination is
		/// resolved against the same homeDir.
		/// </summary>
		public override bool OnFileRename()
		{
			return IssueCommand(nameof(OnFileRename),
			() =>
			{
				SetRemoteFile();

				string newName = GetRemoteFile(DestinationFileSpec);

				client.RenameFile(newName);

				return true;
			});
		}

		public override bool OnDirectoryDelete()
		{
			return OnFileDelete();
		}
		/// <summary>
		/// The new directory's path is resolved against homeDir like every other remote path.
		/// </summary>
		public override bool OnDirectoryCreate()
		{
			return IssueCommand(nameof(OnDirectoryCreate),
			() =>
			{
				client.MakeDirectory(GetRemoteFile(RemoteFileInfo.FileSpec));

				return true;
			});
		}
	}
}
