/*
 * Parses the command line once into a shared parser, then runs the handler for the first option
 * that matches in a fixed else-if chain. The handlers mount a site profile (blocking, or through a
 * spawned child), send JSON commands over a named pipe to a site that is already mounted, manage
 * licensing, list cloud sites and buckets, create keys, import registry settings and register Task
 * Scheduler entries. Most handlers build a WDAPIResult and emit its JSON through PrintString,
 * which applies --encode and --outfile. All state is static: the parser, the license manager, the
 * loaded user params, the mounted volume and the child-exit event. Main must parse the arguments
 * and resolve the site name before any handler runs, because every handler reads its options from
 * that same parser.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.IO;
using Microsoft.Win32;
using WelvoNor;
using WelvoNor.Connectors;
using DalleVel;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using WebDrive.API;
using System.Threading.Tasks;
using System.Linq;
using Task = System.Threading.Tasks.Task;
using Console = System.Console;

namespace WebDrive.API
{
    /// <summary>
    /// Has only static members, so every handler shares the parser and license manager declared
    /// below and depends on Main having filled the parser first.
    /// </summary>
    class Program
    {
        /// <summary>
        /// utility to convert to C# DateTime format
        /// </summary>
        /// <param name="unixTime"></param>
        /// <returns></returns>
        public static DateTime UnixTimestampToDateTime(double unixTime)
        {
            DateTime unixStart = new(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // The cast to long truncates toward zero, so any fraction of a tick is dropped. A
            // negative input yields a time before the epoch.
            long unixTimeStampInTicks = (long)(unixTime / 1000 * TimeSpan.TicksPerSecond);
            return new DateTime(unixStart.Ticks + unixTimeStampInTicks, System.DateTimeKind.Utc);
        }

        /// <summary>
        /// Assigned only by MountVolume, which falls back to a default instance when loading fails.
        /// It is null until a mount runs.
        /// </summary>
        public static UserParams? theUserParams
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned only by the blocking mount path in MountVolume. It holds the mounted volume
        /// while that method waits for unmount and cleans up afterwards.
        /// </summary>
        static WelvoNor.Volume? _volume = null;

        /// <summary>
        /// Single output sink for results. With --encode the text is base64-encoded first. With
        /// --outfile, File.WriteAllText replaces the file on every call, so a run that prints twice
        /// (such as --upgrade printing a notice and then the license JSON) leaves only the last
        /// message in the file.
        /// </summary>
        public static void PrintString(string message)
        {
            if (cmdLine.HasOption("--encode"))
            {
                message = WelvoNor.Utility.Base64Encode(message);
            }

            string filespec;
            if (cmdLine.GetOption("--outfile", out filespec))
            {
                File.WriteAllText(filespec, message);
            }
            else
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Returns a path that already starts with a double backslash unchanged. Otherwise it takes
        /// the first two characters as the drive name (for example "Z:" from "Z:\docs") and asks
        /// WMI's Win32_LogicalDisk for that drive. This relies on WMI, so it only works on Windows.
        /// </summary>
        public static string GetUNCPath(string path)
        {
            if (path.StartsWith(@"\\"))
            {
                return path;
            }

            string drivename = path.Substring(0, 2);
            var share = new ManagementObject();
            share.Path = new ManagementPath(string.Format("Win32_LogicalDisk='{0}'",
                    drivename));

            // System.IO.DriveType.Network has the value 4, the same code WMI reports in DriveType
            // for a mapped network drive. Local drives fall through and keep the original path.
            if (Convert.ToUInt32(share["DriveType"]) == (uint)System.IO.DriveType.Network)
            {
                // Returns the mapping's provider name, which is only the share root: "Z:\docs" on
                // a drive mapped to "\\host\share" gives "\\host\share" without "\docs".
                // Convert.ToString turns a null provider name into an empty string, which Main
                // treats as a failure.
                return Convert.ToString(share["ProviderName"]);
            }

            return path;
        }

        static ManualResetEvent eventShutDown = new ManualResetEvent(false);
        /// <summary>
        /// The one parser for the whole run. Main's ParseArgs call fills it, and every handler
        /// afterwards reads options and positional arguments from it.
        /// </summary>
        static CommandLineParser cmdLine = new CommandLineParser();
        /// <summary>
        /// Shared by the mount gate in Main and by the activate, deactivate and license-info
        /// handlers, so each reports the status as this instance sees it.
        /// </summary>
        static LicenseManager _licenseManager = new LicenseManager();

        static void Main(string[] args)
        {
            _ = WelvoNor.Utility.GetApplicationName();

            try
            {
                // Setting the output encoding can throw in some hosts. Any exception is swallowed
                // here, so output continues in the default encoding instead of aborting the run.
                System.Console.OutputEncoding = System.Text.Encoding.UTF8;
            }
            catch (Exception e)
            {

            }

            // Must run before any GetOption or HasOption call, including the site-name resolution
            // just below.
            cmdLine.ParseArgs(args);

            // update the site name
            string siteName;
            string volume;
            // --sitename takes precedence. Only when it is absent does --volume get resolved to a
            // UNC path and then to a share name. If neither option is given, siteName keeps
            // whatever GetOption produced, and that value is still passed to SetSiteName.
            if (cmdLine.GetOption("--sitename", out siteName) == false)
            {
                if (cmdLine.GetOption("--volume", out volume) == true)
                {
                    string UNCPath = GetUNCPath(volume);
                    // GetUNCPath returns the input for a non-network drive, so an empty value here
                    // comes from an empty argument or a network drive whose provider name is
                    // missing. The error JSON is printed and the run ends before dispatch.
                    if (string.IsNullOrEmpty(UNCPath))
                    {
                        WDAPIResult result = new WDAPIResult();
                        result.SetError(WDErrorCode.WD_E_INVALID_PARAM, "unable to determine UNC name for volume");
                        PrintString(result.GetJson());
                        return;
                    }
                    siteName = WelvoNor.Utility.GetShareNameFromUNC(UNCPath);
                }
            }
            // Runs unconditionally so that later HasSiteName checks and handlers see the resolved
            // name, including one derived from --volume.
            cmdLine.SetSiteName(siteName);

            // Only the first matching option runs. For example, --upgrade beats everything below
            // it, and --mount given together with --command mounts and never sends the command.
            if (cmdLine.HasOption("--upgrade"))
            {
                UpgradeToNextGen();
            }
            else if (cmdLine.HasOption("--showinfo"))
            {
                Console.WriteLine("Current User: " + Environment.UserName);
                Console.WriteLine("Domain User: " + Environment.UserDomainName);
                Console.WriteLine("Machine Name: " + Environment.MachineName);
                Console.WriteLine("WebDrive Version: " + WelvoNor.Utility.GetAppVersion());
                Console.WriteLine($"Build Date: {SRBuild.GetBuildDate(null)}");
                Console.WriteLine($"OS: {RuntimeInformation.OSDescription} 64-Bit: {Environment.Is64BitOperatingSystem}");
                Console.WriteLine("Framework: " + RuntimeInformation.FrameworkDescription);
                Console.WriteLine("Architecture: " + RuntimeInformation.OSArchitecture.ToString());
            }
            else if (cmdLine.HasOption("--keycreate"))
            {
                WDAPIResult result = new();
                Hostkey key = new Hostkey();

                try
                {
                    // Positional arguments 1 to 4 are the key file, key type, key length and
                    // password, in that order, matching the usage text.
                    string fileSpec = cmdLine.GetArg(1);
                    string keyType = cmdLine.GetArg(2);
                    string keyLength = cmdLine.GetArg(3);
                    string password = cmdLine.GetArg(4);
                    key.KeyType = keyType;
                    key.KeyLength = keyLength;
                    key.Password = password;

                    key.GenerateKey(fileSpec);
                }
                catch (Exception Ex)
                {
                    // Any failure, whether reading the arguments or generating the key, is
                    // reported as WD_E_INVALID_PARAM with the exception message. On success the
                    // printed JSON is a default, error-free result.
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, Ex.Message ?? "");
                }

                PrintString(result.GetJson());
                return;
            }
            else if(cmdLine.HasOption("--regimport"))
            {
                // The registry import runs only on Windows. On other platforms the option is
                // accepted and does nothing. --overwrite is passed straight through to
                // ImportAllSites.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    ImportSitesFromRegistry import = new ImportSitesFromRegistry();
                    import.ImportAllSites(cmdLine.HasOption("--overwrite"));
                }
            }
            else if (cmdLine.HasOption("--appsetup"))
            {
                // this is the automated install 
                ProcessAppSetup();
                return;
            }
            else if (cmdLine.HasOption("--setconnectatstartup"))
            {
                WDAPIResult result = SetConnectAtStartup();
                PrintString(result.GetJson());
            }
            else if (cmdLine.HasOption("--setjobschedule"))
            {
                WDAPIResult result = SetJobSchedule();
                PrintString(result.GetJson());
            }
            else if (cmdLine.HasOption("--cli"))
            {
                WebDriveCLI webDriveCLI = new();
                webDriveCLI.RunCommandLoop(cmdLine);
            }
            else if (cmdLine.HasOption("--mount"))
            {
                WDAPIResult result;

                // The license is checked before any profile is loaded. On failure a result built
                // from the license manager is printed and Main returns, leaving ExitCode at its
                // default of 0.
                if(_licenseManager.Validate() == false)
                {
                    result = new WDAPIResult(_licenseManager);
                    PrintString(result.GetJson());
                    return;
                }

                result = MountVolume();

                // The mount result is printed when --notify is absent or the mount failed, but
                // never when --nowait or --silent is set. For example, a successful "--mount docs
                // --notify" prints nothing here. With --nowait, SpawnMount prints its own errors.
                if (cmdLine.HasOption("--notify") == false || result.Failure)
                {
                    if (cmdLine.HasOption("--nowait") == false && cmdLine.HasOption("--silent") == false)
                    {
                        PrintString(result.GetJson());
                    }
                }

                // The exit code reflects only success, independent of whether anything was
                // printed: 0 for success, 1 otherwise.
                Environment.ExitCode = 0;
                if (result.Success == false)
                {
                    Environment.ExitCode = 1;
                }
            }
            else if (cmdLine.HasOption("--lists3buckets") || cmdLine.HasOption("--listbuckets"))
            {
                ListBuckets(cmdLine);
            }
            else if (cmdLine.HasOption("--listsites"))
            {
                ListSites(cmdLine);
            }
            else if (cmdLine.HasOption("--sharepointurl"))
            {
                SharePointUrl(cmdLine);
            }
            else if (cmdLine.HasOption("--activate"))
            {
                cmdLine.GetOption("--activate", out var regcode);
                // The registration code is trimmed before activation, so surrounding whitespace
                // from the shell does not reach Activate.
                regcode = regcode.Trim();
                LicenseActivate(regcode);
            }
            else if (cmdLine.HasOption("--deactivate"))
            {
                cmdLine.GetOption("--deactivate", out var regcode);

                // After deactivating, the current license status is attached to the printed
                // result, the same way as for --activate and --licenseinfo.
                _licenseManager.Deactivate(regcode);

                var result = new WDAPIResult(_licenseManager);
                var licStatus = _licenseManager.GetLicenseStatus();
                result.LicenseStatus = licStatus;
                PrintString(result.GetJson());
            }
            else if (cmdLine.HasOption("--licenseinfo"))
            {
                LicenseStatus licStatus = _licenseManager.GetLicenseStatus();
                var result = new WDAPIResult(_licenseManager);
                result.LicenseStatus = licStatus;
                PrintString(result.GetJson());
            }
            else if (cmdLine.HasOption("--offline"))
            {
                HandleOfflineCommand();
            }
            else if (cmdLine.HasOption("--fileinfo"))
            {
                HandleFileInfoCommand();
            }
            else if (cmdLine.HasOption("--job"))
            {
                string jobName;
                // The job is looked up by the name given to --job and run in this process.
                cmdLine.GetOption("--job", out jobName);
                RunTransferJob(jobName);
            }
            else if (cmdLine.HasOption("--command"))
            {
                // Requires a site name resolved earlier from --sitename or --volume, because that
                // name selects the pipe. The flush flags default to flushing both files and
                // folders.
                WDAPIResult result = new();
                PipeCommand pipeCommand = new();
                string profilename = string.Empty;

                string command;
                cmdLine.GetOption("--command", out command);

                if (cmdLine.HasSiteName() == false)
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, $"--sitename option not specified for command '{command}'");
                    PrintString(result.GetJson());
                    return;
                }

                pipeCommand.Command = command;
                pipeCommand.FlushFiles = cmdLine.HasOption("--flushfiles");
                pipeCommand.FlushFolders = cmdLine.HasOption("--flushfolders");
                pipeCommand.Wait = cmdLine.HasOption("--wait");
                pipeCommand.FailIfOpenFiles = cmdLine.HasOption("--failforopenfiles");

                // When neither flush option is given, both flags are set. So "--command
                // flushcache" alone flushes files and folders, while "--flushfiles" alone flushes
                // files only.
                if (!(cmdLine.HasOption("--flushfiles") || cmdLine.HasOption("--flushfolders")))
                {
                    pipeCommand.FlushFiles = pipeCommand.FlushFolders = true;
                }

                // if --byprofiledata is specified then --sitename is the json profile data that needs to be decoded and the site name extracted from that
                if (cmdLine.HasOption("--byprofiledata"))
                {
                    // With --byprofiledata the HasSiteName check above passes on the encoded data
                    // itself. Decoding it here gives the real site name that SendIPCCommand needs
                    // to build the pipe name.
                    SiteParams siteParams = Utility.LoadSiteParamsFromEncoded(siteName);
                    siteName = siteParams.SiteName;
                }

                SendIPCCommand(siteName, pipeCommand);
            }
            else
            {
                // Reached only when no recognised option matched in the chain above.
                DisplayUsage();
            }
        }

        /// <summary>
        /// Prints fixed help text. The last line adds the runtime version and the runtime directory
        /// under a localized "Version" label.
        /// </summary>
        private static void DisplayUsage()
        {
            Console.WriteLine("Usage: WebDriveCLI <options>\n");
            Console.WriteLine("  --mount sitename [--nowait] mount the specified sitename");
            Console.WriteLine("  --byprofile             when specified means the sitename for mount is a profile json filename");
            Console.WriteLine("  --sitename              specify the sitename used for other commands");
            Console.WriteLine("  --command <dismount> [--wait] [--failforopenfiles] | <openfiles> | <flushcache>");
            Console.WriteLine("  --lists3buckets --accesskey <key> --secretkey <secret-key>");
            Console.WriteLine("  --cli                   run command line interface for testing");
            Console.WriteLine("  --activate <regcode>    activate the license");
            Console.WriteLine("  --deactivate <regcode>  deactivate the license");
            Console.WriteLine("  --licenseinfo           display license status");
            Console.WriteLine("  --flushfiles            flush files from cache");
            Console.WriteLine("  --flushfolders          flush folders from cache");
            Console.WriteLine("  --notify                when mounting drive print mount completion to standard output");
            Console.WriteLine("  --setconnectatstartup on | off   sets/clears the specified sitename to connect before login");
            Console.WriteLine("  --offline <sitename> (<add> | <remove> | <refresh> ) <filename> [-r[ecurse]]");
            Console.WriteLine("  --fileinfo <sitename> <filename> returns information on a file");
            Console.WriteLine("  --regimport [--overwrite] imports all previous generation webdrive sites from registry");
            Console.WriteLine("  --appsetup [--setupdir <path to appsetup.json>]");
            Console.WriteLine("  --keycreate <key filename> <algorithm> <key length> <key password>");
            Console.WriteLine("  --nowait when mounting site only wait until drive has been mounted and then return, rather than waiting until dismount");
            Console.WriteLine("  --wait  generally used on dismount to wait for any pending transfers to complete");
            Console.WriteLine("  --silent  can be used to to disable printing results");
            Console.WriteLine("  --failforopenfiles  don't perform disconnect if files are still open");
            Console.WriteLine("  --showinfo              displays system information");
            Console.WriteLine("");
            Console.WriteLine("{0}: {1} => {2}", WelvoNor.Properties.Resources.Version, Environment.Version.ToString(), RuntimeEnvironment.GetRuntimeDirectory());
        }

        /// <summary>
        /// Shared by --activate and UpgradeToNextGen. It prints a result built from the license
        /// manager after the attempt, with the freshly read license status attached, whether or not
        /// activation succeeded.
        /// </summary>
        private static void LicenseActivate(string regcode)
        {
            _licenseManager.Activate(regcode);

            var result = new WDAPIResult(_licenseManager);
            var licStatus = _licenseManager.GetLicenseStatus();
            result.LicenseStatus = licStatus;
            PrintString(result.GetJson());
        }

        /// <summary>
        /// Windows-only, because it reads HKLM. It does nothing when the current license is already
        /// valid and activated. Otherwise it imports a registration code stored in the registry.
        /// </summary>
        private static void UpgradeToNextGen()
        {
            if (RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) == false)
            {
                return;
            }

            {
                const string ourRegistryBranch = @"Software\IxveNex\WebDrive\Defaults";

                LicenseStatus theLicenseStatus = _licenseManager.GetLicenseStatus();

                bool bUpgrade = true;

                // if we are already licensed then we don't check
                // for a existing registration to import
                if (theLicenseStatus.RegCodeInfo != null &&
                    theLicenseStatus.RegCodeInfo.IsValid &&
                    theLicenseStatus.RegCodeInfo.IsActivated)
                {
                    bUpgrade = false;
                }

                // time to do the upgrade.
                if (bUpgrade)
                {
                    using (RegistryKey? key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ourRegistryBranch))
                    {
                        // A missing registry key ends the upgrade silently, with no output.
                        if (key == null)
                        {
                            return;
                        }

                        // An empty value name reads the key's default (unnamed) value, with an
                        // empty string when it is absent. ToString also turns a non-string value
                        // into text.
                        string oldRegCode = key.GetValue("", "").ToString();
                        if (!string.IsNullOrEmpty(oldRegCode))
                        {
                            // Printed before LicenseActivate prints its JSON, so the console gets
                            // a plain-text line followed by the license result.
                            PrintString("Importing registration code: " + oldRegCode);
                            LicenseActivate(oldRegCode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the credential and connector options into the command object as given. The
        /// listing text from GetBucketList is printed as-is rather than wrapped in a WDAPIResult.
        /// </summary>
        private static void ListBuckets(CommandLineParser CmdLine)
        {
            AmazonS3Commands AmazonCommands = new AmazonS3Commands();
            string BucketList,accessKey,secretKey,url,refreshToken,connector,projectid;

            CmdLine.GetOption("--accesskey", out accessKey);
            CmdLine.GetOption("--secretkey", out secretKey);
            CmdLine.GetOption("--url", out url);
            CmdLine.GetOption("--refreshtoken", out refreshToken);
            CmdLine.GetOption("--connector", out connector);
            CmdLine.GetOption("--projectid", out projectid);
            AmazonCommands.AccessKey = accessKey;
            AmazonCommands.SecretKey = secretKey;
            AmazonCommands.ServerUrl = url;
            AmazonCommands.RefreshToken = refreshToken;
            AmazonCommands.ConnectorType = connector;
            AmazonCommands.ProjectId = projectid;
            AmazonCommands.GetBucketList(out BucketList);
            PrintString(BucketList);
        }

        /// <summary>
        /// Needs --accesskey and --refreshtoken. The early returns still print the error, because
        /// the finally block always prints the result JSON.
        /// </summary>
        private static void ListSites(CommandLineParser CmdLine)
        {
            WDAPIResult result = new();

            try
            {
                string accessKey;
                if (!CmdLine.GetOption("--accesskey", out accessKey))
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, "--accesskey option not specified for command");
                    return;
                }

                string refreshToken;
                if (!CmdLine.GetOption("--refreshtoken", out refreshToken))
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, "--refreshtoken option not specified for command");
                    return;
                }

                SiteParams siteParams = new SiteParams();
                UserParams userParams = WelvoNor.Utility.LoadUserParams();
                siteParams.AccessKey = accessKey;
                siteParams.RefreshToken = refreshToken;
                // --authv1 switches the connector's GraphAuthV1 mode for this call only.
                siteParams.GraphAuthV1 = CmdLine.HasOption("--authv1");

                ConnectorOneDrive connector = new ConnectorOneDrive(siteParams, userParams, null, string.Empty);
                // If Connect returns false, the printed result carries neither a site list nor an
                // error.
                if (connector.Connect())
                {
                    // --includesubsites is passed to ListSites, and the connector's SubSites
                    // collection is then copied into the result.
                    connector.ListSites(CmdLine.HasOption("--includesubsites"));
                    result.SiteList = new ConnectorOneDrive.SiteListResponse();
                    result.SiteList.Sites = connector.SubSites;

                    // The raw service response is base64-encoded before it goes into the result. A
                    // null or empty raw response leaves RawResponse unset.
                    if (!string.IsNullOrEmpty(connector.SiteListRawResponse))
                    {
                        result.SiteList.RawResponse = WelvoNor.Utility.Base64Encode(connector.SiteListRawResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                result.SetError(WDErrorCode.WD_E_INVALID_PARAM, ex.ToString());
            }
            finally
            {
                PrintString(result.GetJson());
            }
        }

        /// <summary>
        /// Follows the same steps as ListSites, but resolves one URL with SiteLookup and reports
        /// the matches in the same SiteListResponse shape. The URL comes from the --sharepointurl
        /// option's own value.
        /// </summary>
        private static void SharePointUrl(CommandLineParser CmdLine)
        {
            WDAPIResult result = new();

            try
            {
                string sharePointUrl;
                if (!CmdLine.GetOption("--sharepointurl", out sharePointUrl))
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, "--sharepointurl option not specified for command");
                    return;
                }

                string accessKey;
                if (!CmdLine.GetOption("--accesskey", out accessKey))
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, "--accesskey option not specified for command");
                    return;
                }

                string refreshToken;
                if (!CmdLine.GetOption("--refreshtoken", out refreshToken))
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, "--refreshtoken option not specified for command");
                    return;
                }

                SiteParams siteParams = new SiteParams();
                UserParams userParams = WelvoNor.Utility.LoadUserParams();
                siteParams.AccessKey = accessKey;
                siteParams.RefreshToken = refreshToken;
                siteParams.GraphAuthV1 = CmdLine.HasOption("--authv1");

                ConnectorOneDrive connector = new ConnectorOneDrive(siteParams, userParams, null, string.Empty);
                if (connector.Connect())
                {
                    connector.SiteLookup(sharePointUrl);
                    result.SiteList = new ConnectorOneDrive.SiteListResponse();
                    result.SiteList.Sites = connector.SubSites;

                    if (!string.IsNullOrEmpty(connector.SiteListRawResponse))
                    {
                        result.SiteList.RawResponse = WelvoNor.Utility.Base64Encode(connector.SiteListRawResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                result.SetError(WDErrorCode.WD_E_INVALID_PARAM, ex.ToString());
            }
            finally
            {
                PrintString(result.GetJson());
            }
        }

        /// <summary>
        /// Loads user settings and the site profile, applies command-line overrides, and then
        /// either hands off to a spawned child (--nowait) or mounts in this process. In the second
        /// case it blocks until the volume is unmounted and returns the mount result.
        /// </summary>
        private static WDAPIResult MountVolume()
        {
            WDAPIResult result = new();

            try
            {
                // Any failure to load the user settings falls back to default UserParams, so the
                // mount continues with defaults rather than failing.
                theUserParams = WelvoNor.Utility.LoadUserParams();
            }
            catch (Exception)
            {
                theUserParams = new UserParams();
            }

            // An empty locale or "en" leaves the cultures alone. Otherwise CreateSpecificCulture
            // maps a neutral name to a specific culture (for example "de" to "de-DE"). That
            // culture becomes the default for new threads and for resource lookups.
            if (!string.IsNullOrEmpty(theUserParams.Locale) && theUserParams.Locale != "en")
            {
                CultureInfo culture = CultureInfo.CreateSpecificCulture(theUserParams.Locale);
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                WelvoNor.Properties.Resources.Culture = culture;
            }

            string mountName;
            cmdLine.GetOption("--mount", out mountName);

            string profileFileSpec;
            // There are three ways to name the profile. With --byprofiledata the --mount value is
            // encoded profile data; with --byprofile it is a profile file path; otherwise it is a
            // site name mapped to its stored profile file.
            bool bByProfileData = cmdLine.HasOption("--byprofiledata");
            if (bByProfileData)
            {
                profileFileSpec = mountName;
            }
            else if (cmdLine.HasOption("--byprofile"))
            {
                profileFileSpec = mountName;
            }
            else
            {
                profileFileSpec = WelvoNor.Utility.GetSiteParamsFileSpec(mountName);
            }

            SiteParams siteParams;
            try
            {
                if (bByProfileData)
                {
                    siteParams = WelvoNor.Utility.LoadSiteParamsFromEncoded(profileFileSpec);
                }
                else
                {
                    siteParams = WelvoNor.Utility.LoadSiteParams(profileFileSpec);
                }
            }
            catch (Exception ex)
            {
                // A profile that cannot be loaded or decoded returns an invalid-parameter result
                // with the full exception text, before any logger or volume exists.
                result.SetError(WDErrorCode.WD_E_INVALID_PARAM, ex.ToString());
                return result;
            }

            // Command-line credentials override the profile's values in memory only. They persist
            // only through --saveprofile below, which runs after these overrides and so saves them
            // too.
            string password;
            if (cmdLine.GetOption("--password", out password))
            {
                siteParams.PassWord = password;
            }

            string accessToken;
            if (cmdLine.GetOption("--accesstoken", out accessToken))
            {
                siteParams.AccessToken = accessToken;
            }

            string refreshToken;
            if (cmdLine.GetOption("--refreshtoken", out refreshToken))
            {
                siteParams.RefreshToken = refreshToken;
            }

            // With --skipconnected, an existing mount point directory returns the default result,
            // so Main reports success without mounting again. An exception during the existence
            // check is ignored and the mount proceeds.
            if (cmdLine.HasOption("--skipconnected"))
            {
                string mountPoint = WelvoNor.Utility.GetMountPoint(siteParams, theUserParams);
                try
                {
                    if (Directory.Exists(mountPoint))
                    {
                        return result;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Saved before the --rootdir change further down, so that change is never written to
            // the profile.
            if (cmdLine.HasOption("--saveprofile"))
            {
                WelvoNor.Utility.SaveSiteParams(siteParams, profileFileSpec);
            }

            // With --nowait the mount happens in a child process and this process only waits for
            // the mount point to appear. No logger or volume is created here.
            if (cmdLine.HasOption("--nowait"))
            {
                result = SpawnMount(siteParams, theUserParams);
                return result;
            }

            // The log file is named after the site inside the macro-expanded log folder, for
            // example "docs.txt" for site "docs".
            string logFileSpec = WelvoNor.Utility.Combine(WelvoNor.Utility.MacroSubstitute(theUserParams.LogFolder), siteParams.SiteName + ".txt", false);

            // LogSubsystemAll overrides the individual switches. Otherwise the selected subsystems
            // are OR-ed into a flag mask, and the mask stays None when none are selected.
            Logger.SubSystem subSystems = Logger.SubSystem.None;
            if (theUserParams.LogSubsystemAll)
            {
                subSystems = Logger.SubSystem.All;
            }
            else
            {
                if (theUserParams.LogSubsystemCacheManager)
                {
                    subSystems |= Logger.SubSystem.CacheManager;
                }

                if (theUserParams.LogSubsystemConnector)
                {
                    subSystems |= Logger.SubSystem.Connector;
                }

                if (theUserParams.LogSubsystemDatabase)
                {
                    subSystems |= Logger.SubSystem.Database;
                }

                if (theUserParams.LogSubsystemFileSystem)
                {
                    subSystems |= Logger.SubSystem.FileSystem;
                }

                if (theUserParams.LogSubsystemVolume)
                {
                    subSystems |= Logger.SubSystem.Volume;
                }
            }

            // The logging level is an integer setting cast to the logger's enum. File logging
            // follows LoggingEnable, and LogArchiveOnStartup is passed to the constructor.
            Logger logger = new Logger(logFileSpec, subSystems, theUserParams.LogArchiveOnStartup)
            {
                Level = (Logger.LogLevel)theUserParams.LoggingLevel,
                LogToFile = theUserParams.LoggingEnable
            };
            // The log lines written by this method and by BrowseSite go out tagged with the Volume
            // subsystem.
            LoggerInstance log = new LoggerInstance(logger, Logger.SubSystem.Volume);

            log.Info("WebDrive Version: " + WelvoNor.Utility.GetAppVersion());
            log.Info($"Build Date: {SRBuild.GetBuildDate(null)}");
            log.Info("OS: " + RuntimeInformation.OSDescription);
            log.Info("Framework: " + RuntimeInformation.FrameworkDescription);
            log.Info("Architecture: " + RuntimeInformation.OSArchitecture.ToString());
            log.Info($"Mounting site '{siteParams.SiteName}' Type: {siteParams.ConnectorName}");
            log.Info("Cache Folder: " + theUserParams.CacheFolder);
            log.Info($"Backup Folder: {theUserParams.BackupFolder}  Backup Failed Transfers: {theUserParams.BackupFailedTransfers}");

            // --rootdir turns off the profile's root folder setting for this mount only. It also
            // suppresses browsing after connect, as checked below.
            if (cmdLine.HasOption("--rootdir"))
            {
                siteParams.RootFolderEnable = false;
            }

            bool bAutoDriveSelect = cmdLine.HasOption("--autodriveselect");

            string pipeName;
            // Uses the same site-name-to-pipe derivation as SendIPCCommand, so later --command,
            // --offline and --fileinfo runs for this site reach this process.
            WelvoNor.Utility.GetPipeName(out pipeName, siteParams.SiteName);

            _volume = new WelvoNor.Volume(logger, theUserParams);

            try
            {
                // A successful Mount flushes the cache according to the flush flags and may open
                // the drive, then blocks in WaitForUnMount until the volume is dismounted.
                result = _volume.Mount(siteParams, pipeName, bAutoDriveSelect);
                if (result.Success)
                {
                    try
                    {
                        _volume.GetCacheManager().FlushFiles(cmdLine.HasOption("--flushfiles"), cmdLine.HasOption("--flushfolders"));

                        // Opens the drive only when the profile asks for it and none of --startup,
                        // --rootdir or --nobrowse is given.
                        if (siteParams.BrowseDriveOnConnect && !cmdLine.HasOption("--startup") && !cmdLine.HasOption("--rootdir") && !cmdLine.HasOption("--nobrowse"))
                        {
                            BrowseSite(siteParams, theUserParams, log);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A flush or browse error is only logged, and the code still goes on to
                        // wait for unmount, so the mount stays up.
                        log.Info($"Error flushing cache at connect, {ex}");
                    }

                    _volume.WaitForUnMount();
                }
            }
            finally
            {
                // Runs whether Mount succeeds, fails or throws. A thrown exception continues out
                // of this method after cleanup.
                _volume.CleanupMount();
            }

            return result;
        }

        /// <summary>
        /// Queues the work as a continuation on a zero-length delay, so it runs on the thread pool
        /// while the caller goes straight into WaitForUnMount. On non-Windows systems it first
        /// waits for the mount point to appear, then asks the OS shell to open the folder.
        /// </summary>
        static private void BrowseSite(SiteParams siteParams, UserParams userParams, LoggerInstance Log)
        {
            string folderToView = string.Empty;
            bool isWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            int delayBrowse = 0;

            folderToView = Utility.GetMountPoint(siteParams, userParams);

            Task.Delay(delayBrowse).ContinueWith((t) =>
            {
                Log.Info($"Opening folder {folderToView}");
                if (!isWindows)
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    bool bExists = false;
                    // Elapsed.Seconds is the whole-seconds component, so polling stops once four
                    // full seconds have passed, giving about eight checks at 500 ms apart. If the
                    // folder never appears, the shell launch is still attempted.
                    while (!bExists && sw.Elapsed.Seconds < 4)
                    {
                        bExists = Directory.Exists(folderToView);

                        if (!bExists)
                        {
                            Log.Info($"not mounted yet, wait and try again");
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }

                // Launches shell
                try
                {
                    var browserStart = new Process();

                    // UseShellExecute makes the OS open the folder path with its default file
                    // browser instead of treating it as an executable.
                    browserStart.StartInfo = new ProcessStartInfo
                    {
                        FileName = folderToView,
                        UseShellExecute = true,
                    };

                    browserStart.Start();
                }
                catch (Exception ex)
                {
                    Log.Info($"Error launching shell to view drive, error: {ex.Message}");
                }
            });
        }
        /// <summary>
        /// Creates, queries or deletes a Task Scheduler entry that mounts the site at system start
        /// by running SCHTASKS.EXE. The tool's exit code and its combined output become the result.
        /// </summary>
        private static WDAPIResult SetConnectAtStartup()
        {
            WDAPIResult result = new();

            try
            {
                Process process = new Process();
                string action = string.Empty;
                cmdLine.GetOption("--setconnectatstartup", out action);
                bool bElevate = cmdLine.HasOption("--elevate");

                string siteName;
                // Reads --sitename again instead of using the name Main resolved, so a site named
                // only through --volume is rejected here.
                if (cmdLine.GetOption("--sitename", out siteName) == false)
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, $"--sitename option not specified for command");
                    return result;
                }

                string profileFileSpec ;
                // With --byprofile the value is a profile path, and the task name uses the site
                // name Utility.GetFileName derives from that path.
                if (cmdLine.HasOption("--byprofile"))
                {
                    profileFileSpec = siteName;
                    siteName = Utility.GetFileName(profileFileSpec);
                }
                else
                {

                    profileFileSpec = Utility.GetSiteParamsFileSpec(siteName);
                }

                process.StartInfo.FileName = "SCHTASKS.EXE";

                // The task name is a fixed prefix plus the site name, so on, query and off for the
                // same site all address the same task.
                string taskName = "WebDrive-Startup-" + siteName;

                // Only the exact lowercase or uppercase action words are accepted. Mixed case such
                // as "On" falls through to the invalid-parameter branch.
                if (action == "on" || action == "ON")
                {
                    string fileSpec = Process.GetCurrentProcess().MainModule.FileName;
                    // The paths are wrapped in single quotes because the whole command is later
                    // placed inside the double-quoted /TR value.
                    string command = $"'{fileSpec}' --mount '{profileFileSpec}' --byprofile";
                    string username = System.Environment.UserName;
                    string password = string.Empty;

                    cmdLine.GetOption("--password", out password);
                    if (string.IsNullOrEmpty(password))
                    {
                        // if empty password must contain something other than zero length string
                        password = " ";
                    }

                    // --username overrides the current user. An empty or missing value falls back
                    // to Environment.UserName.
                    cmdLine.GetOption("--username", out username);
                    if (string.IsNullOrEmpty(username))
                    {
                        username = System.Environment.UserName;
                    }


                    // /F overwrites an existing task of the same name, /SC ONSTART triggers at
                    // boot, and /RU and /RP set the account the task runs under.
                    string args = $"/F /CREATE /HRESULT /SC ONSTART /TN \"{taskName}\" /RU \"{username}\" /RP \"{password}\" /TR \"{command}\"";

                    if (bElevate)
                    {
                        // --elevate adds /RL HIGHEST so the task runs with the highest privileges
                        // available to that account.
                        args += " /RL HIGHEST";
                    }

                    process.StartInfo.Arguments = args;

                }
                else if (action == "query" || action == "QUERY")
                {
                    process.StartInfo.Arguments = $"/HRESULT /Query /TN \"{taskName}\"";
                }
                else if (action == "off" || action == "OFF")
                {
                    process.StartInfo.Arguments = $"/F /HRESULT /DELETE /TN \"{taskName}\"";
                }
                else
                {
                    result.ErrorCode = (int)WDErrorCode.WD_E_INVALID_PARAM;
                    result.ErrorStr = WelvoNor.Properties.Resources.InvalidParameter;
                    return result;
                }

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                // this is needed, without it get Win32ExceptionL  Error creating the Win32 process. Cannot execute a program.  The command being executed was [contains the arguments passed]
                process.StartInfo.Verb = "runas";

                // Waits for schtasks to exit, then reads both redirected streams in full.
                process.Start();
                process.WaitForExit();

                string stdOutput = process.StandardOutput.ReadToEnd();
                string stdError = process.StandardError.ReadToEnd();

                // With /HRESULT the schtasks exit code is in HRESULT form, so 0 means success.
                // That code and the concatenated output are returned without further
                // interpretation.
                result.ErrorCode = process.ExitCode;
                result.ErrorStr = stdOutput + stdError;

            }
            catch (Exception e)
            {
                // Exceptions, such as a failure to start schtasks, are folded into the result
                // rather than propagated.
                result.SetErrors(e);
            }

            return result;
        }

        /// <summary>
        /// Like SetConnectAtStartup, but for transfer jobs. The task name is a fixed prefix plus
        /// --jobid, and "on" loads the job named by --job to build the schedule arguments.
        /// </summary>
        private static WDAPIResult SetJobSchedule()
        {
            WDAPIResult result = new();

            try
            {
                Process process = new Process();
                string action = string.Empty;
                cmdLine.GetOption("--setjobschedule", out action);
                cmdLine.HasOption("--elevate");

                string jobname, jobid;
                cmdLine.GetOption("--jobid", out jobid);
                cmdLine.GetOption("--job", out jobname);

                // At least one of --job and --jobid must be non-empty. Otherwise the command fails
                // with an invalid-parameter result.
                if ( string.IsNullOrEmpty(jobname) && String.IsNullOrEmpty(jobid))
                {
                    result.SetError(WDErrorCode.WD_E_INVALID_PARAM, $"--job or --jobid option not specified for command");
                    return result;
                }

                process.StartInfo.FileName = "SCHTASKS.EXE";

                // For example, "--jobid 7" gives a task name ending in "-Job-7" for all three
                // actions.
                string taskName = "WebDrive-Job-" + jobid;

                if (action == "on" || action == "ON")
                {
                    string args = GetScheduleArgs(Utility.LoadTransferJobByName(jobname), taskName);

                    process.StartInfo.Arguments = args;

                }
                else if (action == "query" || action == "QUERY")
                {
                    process.StartInfo.Arguments = $"/HRESULT /Query /TN \"{taskName}\"";
                }
                else if (action == "off" || action == "OFF")
                {
                    process.StartInfo.Arguments = $"/F /HRESULT /DELETE /TN \"{taskName}\"";
                }
                else
                {
                    result.ErrorCode = (int)WDErrorCode.WD_E_INVALID_PARAM;
                    result.ErrorStr = WelvoNor.Properties.Resources.InvalidParameter;
                    return result;
                }

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                // this is needed, without it get Win32ExceptionL  Error creating the Win32 process. Cannot execute a program.  The command being executed was [contains the arguments passed]
                process.StartInfo.Verb = "runas";

                process.Start();
                process.WaitForExit();

                string stdOutput = process.StandardOutput.ReadToEnd();
                string stdError = process.StandardError.ReadToEnd();

                result.ErrorCode = process.ExitCode;
                result.ErrorStr = stdOutput + stdError;

            }
            catch (Exception e)
            {
                result.SetErrors(e);
            }

            return result;
        }

        /// <summary>
        /// Builds the schtasks /CREATE argument string for a transfer job. The task runs this
        /// executable with --job and the job's own name. Elevation, credentials and the trigger are
        /// derived from the job's schedule and the command-line options.
        /// </summary>
        private static string GetScheduleArgs(TransferJob job, string taskName)
        {
            string args = string.Empty;

            string actualJobName = job.JobName;

            string fileSpec = Process.GetCurrentProcess().MainModule.FileName;
            string command = $"'{fileSpec}' --job '{actualJobName}'";
            string username = System.Environment.UserName;
            string password = string.Empty;
            bool bElevate = cmdLine.HasOption("--elevate");

            cmdLine.GetOption("--password", out password);
            if (string.IsNullOrEmpty(password))
            {   
                // if empty password must contain something other than zero length string
                password = " ";
            }

            cmdLine.GetOption("--username", out username);
            if (string.IsNullOrEmpty(username))
            {
                username = System.Environment.UserName;
            }


            args = $"/F /CREATE /HRESULT /TN \"{taskName}\" /TR \"{command}\"";

            // Jobs that run at startup or at logon always get /RL HIGHEST. Other jobs get it only
            // when --elevate is given.
            if (job.Schedule.Type == JobScheduleType.AtStartup || job.Schedule.Type == JobScheduleType.AtLogon || bElevate)
            {
                args += " /RL HIGHEST";
            }

            // Without --password the space fallback above is left: the task stores no password
            // (/NP), which schtasks refuses beside /RP.
            if (!string.IsNullOrWhiteSpace(password))
            {
                args += $" /RU \"{username}\" /RP \"{password}\"";
            }
            else
            {
                args += $" /RU \"{username}\" /NP";
            }

            // Logon and startup triggers take no start time or date. Every other schedule adds
            // /ST, an optional /SD and a frequency.
            if (job.Schedule.Type == JobScheduleType.AtLogon)
            {
                args += $" /SC ONLOGON";
            }
            else if (job.Schedule.Type == JobScheduleType.AtStartup)
            {
                args += $" /SC ONSTART";
            }
            else
            {
                // StartTime is passed through verbatim. For example, a daily job every 2 days at
                // "09:00" yields " /ST 09:00 /SD <date> /SC DAILY /MO 2".
                args += $" /ST {job.Schedule.StartTime}";
                try
                {
                    // StartDate is parsed with the current culture and reformatted for the
                    // scheduler. Any parse or format failure drops /SD silently, leaving the
                    // scheduler's default start date.
                    string datestr = Utility.FormatDateForTaskScheduler(DateTime.Parse(job.Schedule.StartDate));
                    args += $" /SD {datestr}";
                }
                catch(Exception e)
                {

                }

                if (job.Schedule.Run == JobScheduleRun.Once)
                {
                    args += $" /SC ONCE";
                }
                else if (job.Schedule.Run == JobScheduleRun.Daily)
                {
                    args += $" /SC DAILY /MO {job.Schedule.EveryDays}";     
                }
                else if (job.Schedule.Run == JobScheduleRun.Monthly)
                {
                    args += $" /SC MONTHLY";

                    // A null Months array adds no /m switch, so the scheduler's default months
                    // apply.
                    if (job.Schedule.Months != null)
                    {
                        args += $" /m {GetMonthsList(job.Schedule.Months)}";
                    }

                    if (job.Schedule.MonthlyType == JobScheduleMonthlyType.DayOfMonth)
                    {
                        if (job.Schedule.MonthlyDayOfTheMonth != null)
                        {
                            // DayIndex is zero-based, so 14 produces "/d 15".
                            args += $" /d {job.Schedule.MonthlyDayOfTheMonth.DayIndex + 1}";
                        }
                    }
                    else if (job.Schedule.MonthlyType == JobScheduleMonthlyType.NthDayOfWeek)
                    {
                        // first, second, third, fourth or last
                        if (job.Schedule.WeekDayModifier == WeekdayOn.First)
                        {
                            args += $" /mo FIRST";
                        }
                        else if (job.Schedule.WeekDayModifier == WeekdayOn.Second)
                        {
                            args += $" /mo SECOND";
                        }
                        else if (job.Schedule.WeekDayModifier == WeekdayOn.Third)
                        {
                            args += $" /mo THIRD";
                        }
                        else if (job.Schedule.WeekDayModifier == WeekdayOn.Fourth)
                        {
                            args += $" /mo FOURTH";
                        }
                        else if (job.Schedule.WeekDayModifier == WeekdayOn.Last)
                        {
                            args += $" /mo LAST";
                        }

                        if (job.Schedule.MonthlyDayOfTheWeek != null)
                        {
                            string[] dayOfWeek = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
                            // The index is zero-based and starts from Sunday, so 3 produces "/d
                            // WED".
                            args += $" /d {dayOfWeek[job.Schedule.MonthlyDayOfTheWeek.DayIndex]}";
                        }
                    }
                }
                else if (job.Schedule.Run == JobScheduleRun.Weekly)
                {
                    // EveryWeeks becomes the /MO interval. For example, 2 means every other week.
                    args += $" /SC WEEKLY /MO {job.Schedule.EveryWeeks}";

                    if (job.Schedule.WeeklyDays != null)
                    {
                        args += $" /d {GetDaysList(job.Schedule.WeeklyDays)}";
                    }
                }
            }

            return args;
        }

        /// <summary>
        /// Joins the weekday abbreviations with commas, using zero-based, Sunday-first indexes. For
        /// example, indexes 1, 3 and 5 give "MON,WED,FRI". An empty array gives an empty string.
        /// </summary>
        static private string GetDaysList(DayEntry[] days)
        {
            string list = string.Empty;
            string[] dayOfWeek = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

            foreach (var item in days)
            {
                if (!string.IsNullOrEmpty(list))
                {
                    list += ",";
                }

                list += $"{dayOfWeek[item.DayIndex]}";
            }

            return list;
        }

        /// <summary>
        /// Joins the days as one-based numbers. For example, indexes 0 and 14 give "1,15".
        /// </summary>
        static private string GetDaysInMonthList(DayEntry[] days)
        {
            string list = string.Empty;

            foreach (var item in days)
            {
                if (!string.IsNullOrEmpty(list))
                {
                    list += ",";
                }

                list += $"{item.DayIndex + 1}";
            }

            return list;
        }

        /// <summary>
        /// Joins month abbreviations for zero-based indexes. For example, 0 and 11 give "JAN,DEC".
        /// </summary>
        static private string GetMonthsList(MonthEntry[] months)
        {
            string list = string.Empty;
            string[] monthList = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

            foreach (var item in months)
            {
                if (!string.IsNullOrEmpty(list))
                {
                    list += ",";
                }

                list += $"{monthList[item.MonthIndex]}";
            }

            return list;
        }

        /// <summary>
        /// Sends a "fileinfo" request to the mounted site's pipe, with positional argument 1 naming
        /// the site and argument 2 the file. The site's reply is printed by SendIPCCommand.
        /// </summary>
        private static void HandleFileInfoCommand()
        {
            WDAPIResult result = new();
            PipeCommand pipeCommand = new();
            string profilename = String.Empty;
            bool bIsWindows = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            pipeCommand.Command = "fileinfo";

            // get the site name = or profile path name if specifed as filename on command line
            string sitename = cmdLine.GetArg(1);
            pipeCommand.FileSpec = cmdLine.GetArg(2);
            SendIPCCommand(sitename, pipeCommand);
            return;
        }

        /// <summary>
        /// Sends an "offline" request whose option (add, remove or refresh) and path come from
        /// positional arguments 2 and 3. The mounted site performs the change.
        /// </summary>
        private static void HandleOfflineCommand()
        {
            WDAPIResult result = new();
            PipeCommand pipeCommand = new();
            string profilename = String.Empty;

            pipeCommand.Command = "offline";
            pipeCommand.Offline = new OfflineCommand();

            // get the site name = or profile path name if specifed as filename on command line
            string sitename = cmdLine.GetArg(1);

            // add, remove, or refresh
            pipeCommand.Offline.Option = cmdLine.GetArg(2);
            // path is arg(3)
            pipeCommand.Offline.FileSpec = cmdLine.GetArg(3);

            // see if -r or -recurse is specified apply to subdirectories

            pipeCommand.Offline.ApplySubdirectories = cmdLine.GetArguments().Contains("-r") || cmdLine.GetArguments().Contains("-recurse");

            SendIPCCommand(sitename, pipeCommand);
            return;
        }
        
        /// <summary>
        /// Derives the pipe name from the site name the same way MountVolume does, then sends the
        /// command as JSON and waits for the reply. --shareconnection sets SharedAccess on every
        /// command sent this way.
        /// </summary>
        private static void SendIPCCommand(string siteName, PipeCommand command)
        {
            string pipeName, response;
            WDAPIResult results = new WDAPIResult();

            WelvoNor.Utility.GetPipeName(out pipeName, siteName);

            string commandName = command.Command;

            command.SharedAccess = cmdLine.HasOption("--shareconnection");

            string json = command.GetJson();

            PipeClient pipeClient = new();

            // On success the server's raw response is printed unless silent. Failure to reach the
            // pipe prints an error JSON even in silent mode, and the exit code is set to 1 only
            // when not silent.
            if (pipeClient.SendCommand(pipeName, json, out response))
            {
                if (!cmdLine.IsSilent)
                {
                    PrintString(response);
                }
            }
            else
            {
                results.SetError(WDErrorCode.WD_E_PIPE_OPERATION_FAILED, "Unable to connect to pipe '" + pipeName +"'");
                PrintString(results.GetJson());

                if(!cmdLine.IsSilent)
                {
                    Environment.ExitCode = 1;
                }
            }
        }

        /// <summary>
        /// --setupdir is optional. The full command line is passed through to AppInstall, which
        /// does the install work.
        /// </summary>
        private static void ProcessAppSetup()
        {
            string settingsPath = string.Empty;
            cmdLine.GetOption("--setupdir", out settingsPath);

            AppInstall install = new AppInstall(settingsPath, cmdLine.GetCommandLine());
            install.ProcessAppSetup();
        }

        /// <summary>
        /// Recreated on each SpawnMount call and set by Process_Exited from a thread-pool thread
        /// when the child ends.
        /// </summary>
        static ManualResetEvent eventProcessExited;

        /// <summary>
        /// Relaunches this executable with the same arguments minus --nowait, so the child takes
        /// the blocking mount path. This process returns as soon as the mount point appears or the
        /// child exits.
        /// </summary>
        private static WDAPIResult SpawnMount(SiteParams siteParams, UserParams userParams)
        {
            WDAPIResult result = new();
            string fileSpec = Process.GetCurrentProcess().MainModule.FileName;
            eventProcessExited = new ManualResetEvent(false);

            // if drive is already mounted, don't remount and return error

            var mountPoint = WelvoNor.Utility.GetMountPoint(siteParams, userParams);

            // An existing mount point is reported here as an error with exit code 1. Main does not
            // print it again, because --nowait suppresses its own printing.
            if (Directory.Exists(mountPoint))
            {
                Environment.ExitCode = 1;
                result.SetError(WDErrorCode.WD_E_DIR_ALREADY_MOUNTED, "Mount point '" + mountPoint + "' already in use");
                PrintString(result.GetJson());
                return result;
            }

            // spawn a new process for other nowait type processes

            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = fileSpec;

            // Only tokens exactly equal to "--nowait" are removed. For example, "--mount docs
            // --nowait --notify" becomes "--mount docs --notify" for the child.
            string[] newarg = cmdLine.GetArgumentsQuoted().Where(arg => arg != "--nowait").ToArray();

            process.StartInfo.Arguments = string.Join(" ", newarg);
            // The child's standard output is captured and read only if the child exits before the
            // mount appears.
            process.StartInfo.RedirectStandardOutput = true;

            // Without EnableRaisingEvents the Exited handler would never fire, and the loop below
            // could only end by timeout or by the mount appearing.
            process.EnableRaisingEvents = true;
            process.Exited += Process_Exited;

            process.Start();

            var sw = new Stopwatch();
            sw.Start();

            bool bExists = false;
            bool bExited = false;

            // Wait up to 60 s for the child to bring the mount point up, polling every 250 ms, and
            // stop early if the child exits.
            while (!bExists && (sw.Elapsed.TotalSeconds < 60) && !bExited)
            { 
                bExists = Directory.Exists(mountPoint);
                if (!bExists)
                {
                    // WaitOne(250) is both the poll delay and the exit check: it returns true as
                    // soon as the child's exit sets the event.
                    bExited = eventProcessExited.WaitOne(250);
                }
            }

            // The mount appeared, so the default success result is returned and the child keeps
            // running the mount. If neither the mount nor an exit happens within 60 seconds, the
            // default result is also returned below.
            if (bExists)
            {
                return result;
            }

            // process exited - get the output from the process
            if (bExited)
            {
                process.WaitForExit();      // otherwise can get exception
                PrintString(process.StandardOutput.ReadToEnd());

                // the child's error is printed above; the failed result gives exit code 1
                result.SetError(WDErrorCode.ServerConnectFailed, "Mount process exited before the drive was mounted");
            }

            return result;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the child exits and wakes the polling loop in
        /// SpawnMount.
        /// </summary>
        private static void Process_Exited(object? sender, EventArgs e)
        {
            eventProcessExited.Set();
        }

        /// <summary>
        /// Loads the job by name, then runs it in this process. Initialize must be called before
        /// Run.
        /// </summary>
        private static void RunTransferJob(string jobName)
        {
            TransferJob job = Utility.LoadTransferJobByName(jobName);

            JobExecute executeJob = new JobExecute();

            executeJob.Initialize(job);
            executeJob.Run();
        }


    }

}
