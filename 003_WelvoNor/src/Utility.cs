/*
 * Static helpers used across the program for path text handling with either slash style, date
 * parsing and formatting, size and number formatting, and platform-specific locations for app
 * data, mount points and IPC pipe names. The site, transfer-job and user parameter loaders read
 * and write JSON files whose paths are built with Combine from GetAppDataFolder. A folder set
 * through SetAppDataFolder replaces that default for every later lookup. Two static fields hold
 * shared state: the app-data override and the install path, which is computed on first use.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WelvoNor
{
    public static class Utility
    {
        /// <summary>
        /// Cache for GetInstallLocation. It is null until the first call and then holds the folder
        /// two levels above the executable for the rest of the process.
        /// </summary>
        private static string _installPath = null;

        /// <summary>
        /// Win32 call used only by GetExecutablePath on Windows. A zero module handle asks for the
        /// current process's executable path, written into the StringBuilder up to nSize
        /// characters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint GetModuleFileName(nint hModule, System.Text.StringBuilder lpFilename, int nSize);

        /// <summary>
        /// Joins two parts with exactly one separator between them. Whitespace is trimmed first,
        /// then trailing separators on path1 and leading ones on path2, so on Windows " C:\data\ "
        /// and "\file.txt" give "C:\data\file.txt". Only the chosen separator is trimmed; the other
        /// kind is left in place.
        /// </summary>
        public static string Combine(string path1, string path2, bool forceUnixSeperator = false)
        {
            // default directory seperator is based on the platform we are running on.
            // however sometimes we want to force the seperator to be a forward slash
            // because we are producing strings to send over the network
            char dirSeperator = forceUnixSeperator ? '/' : Path.DirectorySeparatorChar;

            // A null part is not an error: the other part is returned as is, without trimming, and
            // two nulls give null.
            if (path1 == null)
                return path2;
            if (path2 == null)
                return path1;

            return path1.Trim().TrimEnd(dirSeperator) + dirSeperator + path2.Trim().TrimStart(dirSeperator);
        }

        /// <summary>
        /// The three-part and four-part overloads fold left through the two-part version, so they
        /// always use the platform separator.
        /// </summary>
        public static string Combine(string path1, string path2, string path3)
        {
            return Combine(Combine(path1, path2), path3);
        }

        public static string Combine(string path1, string path2, string path3, string path4)
        {
            return Combine(Combine(Combine(path1, path2), path3), path4);
        }

        /// <summary>
        /// Returns the path without its last segment and accepts either separator. On Windows
        /// "C:\a\b\" is trimmed to "C:\a\b" and gives "C:\a". "/a" gives "/" because a separator at
        /// index 0 is kept. A name with no separator gives the platform separator.
        /// </summary>
        public static string GetParentDirectory(string path)
        {
            char[] seperators = { '\\', '/' };

            // Never return null - If it is a root directory just return it.
            if (IsRootFolder(path))
                return path;

            // trim trailing seperators so that lastIndexOf works correctly
            path = path.TrimEnd(seperators);
            // The platform separator is searched first, so on Windows "a/b\c" splits at the
            // backslash; '/' is tried only when the platform separator is absent.
            int len = path.LastIndexOf(Path.DirectorySeparatorChar);

            //We don't know the dir seperator of the path, so just assume unix.
            if (len == -1)
                len = path.LastIndexOf("/");
            if (len != -1)
            {
                //don't want the slash itsself.
                path = path.Substring(0, len == 0 ? 1 : len);
            }
            else
            {
                //No slashes, so it must be a root directory. Return the directory seperator character.
                path = Path.DirectorySeparatorChar.ToString();
            }

            return path;
        }

        /// <summary>
        /// Returns the last segment after trailing separators are trimmed, so "a/b/" gives "b" and
        /// "C:\dir\file.txt" gives "file.txt". When no separator is found, the input comes back
        /// unchanged.
        /// </summary>
        public static string GetFileName(string path)
        {
            char[] seperators = { '\\', '/' };

            // Never return null - If it is a root directory just return it.
            if (IsRootFolder(path))
                return path;

            // trim trailing seperators so that lastIndexOf works correctly
            string trimmedPath = path.TrimEnd(seperators);
            int len = trimmedPath.LastIndexOf(Path.DirectorySeparatorChar);

            //We don't know the dir seperator of the path, so just assume unix.
            if (len == -1)
                len = trimmedPath.LastIndexOf("/");

            if (len != -1)
            {
                //don't want the slash itsself.
                path = trimmedPath.Substring(len + 1);
            }

            return path;
        }

        /// <summary>
        /// Only a lone "\" or "/" counts as a root. Drive roots such as "C:\" are not recognized
        /// here, and the path helpers use this test to return roots untouched.
        /// </summary>
        static public bool IsRootFolder(string fileSpec)
        {
            return (fileSpec == "\\" || fileSpec == "/");
        }

        /// <summary>
        /// True when value and flag share any bit, so a multi-bit flag does not need all of its
        /// bits set: value 6 and flag 3 share bit 2 and give true.
        /// </summary>
        public static bool IsFlagSet(int value, int flag)
        {
            return ((value & flag) != 0);
        }

        /// <summary>
        /// Rewrites separators to the platform's own: backslashes on Windows, forward slashes
        /// elsewhere.
        /// </summary>
        public static string NormalizePath(string fileSpec)
        {
            if (System.IO.Path.DirectorySeparatorChar != '/')
            {
                return fileSpec.Replace("/", "\\");
            }
            else
            {
                return fileSpec.Replace("\\", "/");
            }
        }

        public static string UnixStylePath(string fileSpec)
        {
            // Same conversion as NormalizePath on non-Windows platforms, but applied on every
            // platform.
            return fileSpec.Replace("\\", "/");
        }

        /// <summary>
        /// Gets number of occurences of a character
        /// </summary>
        /// <param name="source"></param>
        /// <param name="chToCount"></param>
        /// <returns></returns>
        public static int CharCount(string source, char chToCount)
        {
            int counter = 0;

            char[] chars = source.ToCharArray();
            int len = chars.Length;
            // Linear scan with exact char comparison, so case and culture play no part.
            for (int i = 0; i < len; i++)
            {
                if (chars[i] == chToCount) counter++;
            }
            return counter;
        }

        public static DateTime GetCurrentTime()
        {
            // UTC, not local time, so values compare directly with the UTC results of the parsers
            // below.
            return DateTime.UtcNow;

        }

        public static DateTime ParseTimeISO8601(string time, bool fromLocalTime = false)
        {
            try
            {
                // With fromLocalTime, a string without an offset is read as local time and
                // converted to UTC. Otherwise RoundtripKind keeps what the string says, so a
                // trailing 'Z' yields Kind Utc and no zone yields Unspecified.
                return DateTime.Parse(time, null, (fromLocalTime ? DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.RoundtripKind));
            }
            catch (Exception)
            {
                // Any failure, including null input, returns the current UTC time instead of
                // throwing, so callers cannot tell a bad string from a present-time value.
                return DateTime.UtcNow;
            }
        }

        static public DateTime ParseUnixListingTime(string time, bool fromLocalTime = false)
        {
            // Accepts either month, day and time, or month, day and four-digit year. The day and
            // hour may each have one or two digits.
            string[] timeFormats = {
                    "MMM dd HH:mm",
                    "MMM dd H:mm",
                    "MMM d HH:mm",
                    "MMM d H:mm"
                };
            string[] dateFormats = {
                    "MMM dd yyyy",
                    "MMM d yyyy"
                };

            // Month abbreviations must be English, so the culture is fixed rather than taken from
            // the current thread.
            IFormatProvider provider = CultureInfo.GetCultureInfo("en-us");
            try
            {
                // Padded day columns are collapsed first, so "Mar  5 14:07" becomes "Mar 5 14:07"
                // and then matches "MMM d HH:mm".
                var timeStr = NormalizeWhiteSpace(time);
                // A colon in the text picks the time formats; without one, the text must carry a
                // year instead of a time.
                var formats = (time.IndexOf(':') >= 0) ? timeFormats : dateFormats;
                // Without fromLocalTime, AssumeUniversal reads the text as UTC. Because
                // AdjustToUniversal is not added, .NET returns that instant converted to local
                // time.
                return DateTime.ParseExact(timeStr, formats, provider, (fromLocalTime ? DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeUniversal));
            }
            catch (Exception)
            {
                // Same fallback as ParseTimeISO8601: any failure yields the current UTC time.
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Drops leading whitespace and turns each run of whitespace (spaces, tabs, newlines) into
        /// one space. A trailing run also becomes one space rather than being removed, so "\t a  b
        /// " gives "a b ".
        /// </summary>
        public static string NormalizeWhiteSpace(string input)
        {
            // Handle null or empty
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            // Array to store
            int len = 0;
            // The output can never be longer than the input, so a buffer of the input's length is
            // enough; len marks how much of it is filled.
            char[] chars = new char[input.Length];

            bool IsWhiteSpace = false;

            foreach (char ch in input.ToCharArray())
            {
                if (char.IsWhiteSpace(ch))
                {
                    if (!IsWhiteSpace)
                    {
                        // The len > 0 test suppresses a space before the first visible character,
                        // which is what removes leading whitespace.
                        if (len > 0)
                            chars[len++] = ' ';

                        IsWhiteSpace = true;
                    }
                }
                else
                {
                    IsWhiteSpace = false;
                    chars[len++] = ch;
                }

            }

            return new string(chars, 0, len);
        }

        public static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                // Digits and '.' pass in any number and order, so "1.2.3" and "." return true, and
                // so does an empty string.
                if (((c < '0') || (c > '9')) && (c != '.'))
                    return false;
            }
            return true;
        }

        public static string FormatDateTime(long time)
        {
            // The input is a Windows FILETIME count of 100-nanosecond ticks since 1601 UTC.
            // FromFileTime converts it to local time, and "G" prints the current culture's short
            // date and long time.
            DateTime dateTime = DateTime.FromFileTime(time);
            return dateTime.ToString("G");
        }

        public static string FormatDateTime(DateTime time)
        {
            // ToLocalTime treats Unspecified values as UTC. The output uses a 12-hour clock with
            // AM/PM, and a colon comes before the milliseconds.
            return time.ToLocalTime().ToString("MM/dd/yyyy hh:mm:ss:fff tt");
        }

        //format of at least yyyy-MM-dd'T'HH:mm:ss.SSSX for access as UTC/GMT time
        /// <summary>
        /// forBox: whole seconds with the zone written "+00:00", the RFC 3339 form that Box takes.
        /// </summary>
        public static string FormatDateTimeISO8601(DateTime time, bool noMilliseconds = false, bool forBox = false)
        {
            // The ticks are relabelled as UTC without conversion, so a Local value is written with
            // its local clock reading plus a 'Z'. Pass UTC values to get a true UTC string.
            var dt = new DateTime(time.Ticks, DateTimeKind.Utc);

            string rc;
            // The three forms end like "T14:07:09+00:00", "T14:07:09Z" and "T14:07:09.123Z";
            // forBox takes precedence over noMilliseconds.
            if (forBox)
                rc = dt.ToString("yyyy-MM-ddTHH:mm:ss") + "+00:00";
            else if (noMilliseconds)
                rc = dt.ToString("yyyy-MM-ddTHH:mm:ssZ");
            else
                rc = dt.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            return rc;
        }

        //Google Drive changed lastModifiedTime microseconds while downloading and they have confirmed that
        //it is a bug. So if we allow seconds to differ we won't mark files to be downloading every time.
        public static bool TimesAreEqual(DateTime d1, DateTime d2, int allowToDifferBySeconds = 1)
        {
            // The absolute difference is compared, so argument order does not matter. With the
            // default of 1, 10:00:00.4 and 10:00:01.3 differ by 0.9 seconds and count as equal,
            // while a 1.5-second gap does not.
            return (Math.Abs((d1 - d2).TotalSeconds) <= allowToDifferBySeconds);
        }

        public static bool TimeIsInvalid(DateTime d)
        {
            // Only DateTime.MinValue, which is also default(DateTime), counts as invalid.
            return d == DateTime.MinValue;
        }

        /// <summary>
        /// Override set through SetAppDataFolder. While it is null or empty, GetAppDataFolder
        /// recomputes the platform default on each call.
        /// </summary>
        static string _AppDataFolder = null;

        public static string GetAppDataFolder()
        {
            if (!string.IsNullOrEmpty(_AppDataFolder))
            {
                return _AppDataFolder;
            }

            // On Windows the result is the local application-data folder plus the application
            // name. On other platforms it is replaced below by the user profile plus
            // ".local/share/" and the name.
            var folderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            folderPath = Combine(folderPath, GetApplicationName());

            if (!IsWindows())
            {
                folderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                folderPath = Combine(folderPath, ".local/share/" + GetApplicationName());
            }
            return folderPath;
        }

        static public void SetAppDataFolder(string appDataFolder)
        {
            // Affects only later calls; paths already built from the old folder are not updated.
            _AppDataFolder = appDataFolder;
        }

        public static string GetCommonAppDataFolder()
        {
            string folderPath;
            if (IsWindows())
            {
                folderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            }
            else
            {
                // Off Windows, the shared folder is rooted at the fixed "/Library", with the
                // application name appended below.
                folderPath = "/Library";
            }
            folderPath = Combine(folderPath, GetApplicationName());
            return folderPath;
        }

        public static string GetAppVersion()
        {
            // Version of the process's entry assembly, printed with Version.ToString.
            return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        public static string GetSiteParamsFolder()
        {
            return Combine(GetAppDataFolder(), Constants.SiteFolderName);
        }

        static public string GetSiteParamsFileSpec(string siteName)
        {
            // Site files are "<siteName>.json" inside GetSiteParamsFolder; this is the file
            // LoadSiteParamsByName reads.
            return System.IO.Path.Combine(GetSiteParamsFolder(), siteName + ".json");
        }

        static public string GetTransferJobFolder()
        {
            return Combine(GetAppDataFolder(), Constants.TransferJobFolderName);
        }

        static public string GetTransferJobFileSpec(string jobName)
        {
            // Job files follow the same "<jobName>.json" rule inside GetTransferJobFolder, and
            // LoadTransferJobByName reads them.
            return System.IO.Path.Combine(GetTransferJobFolder(), jobName + ".json");
        }

        static public string GetApplicationName()
        {
            // Fixed name used for the app-data folders and as the fallback UNC server name.
            return "WebDrive";
        }

        static public bool GetPipeName(out string pipeName, string siteName)
        {
            // On Windows the name combines user, site and session id, so processes in separate
            // logon sessions get separate pipes; elsewhere only user and site are used. For user
            // "user1", site "Docs" and session 2, the Windows name ends "-user1-Docs-2". The
            // method returns true on both paths.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                pipeName = string.Format("WebDrivePipe-{0}-{1}-{2}", Environment.UserName, siteName,
                    Process.GetCurrentProcess().SessionId);
            }
            else
            {
                pipeName = string.Format("WebDriveMac-{0}-{1}", Environment.UserName, siteName);
            }
            return true;
        }

        static public bool FileDelete(string fileSpec)
        {
            // A missing file is skipped, so deleting twice is harmless. Errors from File.Delete,
            // such as a locked file, propagate; otherwise true is returned.
            if (System.IO.File.Exists(fileSpec) == true)
            {
                System.IO.File.Delete(fileSpec);
            }
            return true;
        }
        static public bool FileRename(string sourceFile, string destFile)
        {
            // The destination is deleted first because the two-argument File.Move throws when the
            // target exists. If Move then fails, no destination file remains.
            if (System.IO.File.Exists(destFile) == true)
            {
                System.IO.File.Delete(destFile);
            }
            System.IO.File.Move(sourceFile, destFile);
            return true;
        }

        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public static string FormatBytes(long Bytes)
        {
            // Binary units with decimal division so fractions survive. "##.##" prints up to two
            // decimals and drops trailing zeros: 1536 gives "1.5 KB", 1048576 gives "1 MB", 500
            // gives "500 Bytes", and zero or negative input gives "0 Bytes". The decimal mark
            // comes from the current culture.
            const decimal TERA_BYTE = 1099511627776;
            const decimal GIGA_BYTE = 1073741824;
            const decimal MEGA_BYTE = 1048576;
            const decimal KILO_BYTE = 1024;

            string Result = "";

            if (Bytes >= TERA_BYTE)
            {
                Result = String.Format("{0:##.##} TB", Bytes / TERA_BYTE);
            }
            else if (Bytes >= GIGA_BYTE)
            {
                Result = String.Format("{0:##.##} GB", Bytes / GIGA_BYTE);
            }
            else if (Bytes >= MEGA_BYTE)
            {
                Result = String.Format("{0:##.##} MB", Bytes / MEGA_BYTE);
            }
            else if (Bytes >= KILO_BYTE)
            {
                Result = String.Format("{0:##.##} KB", Bytes / KILO_BYTE);
            }
            else if (Bytes > 0 && Bytes < KILO_BYTE)
            {
                Result = String.Format("{0:##.##} Bytes", (decimal)Bytes);
            }
            else
            {
                Result = "0 Bytes";
            }
            return Result;
        }

        public static string FormatWithCommas(long number)
        {
            // Uses the current culture's group separator, so 1234567 gives "1,234,567" under
            // en-US, and the final 0 placeholder makes zero print "0".
            return number.ToString("#,##0");
        }

        public static string GetChangeToken()
        {
            //need a globally unque changeToken.
            //we have used a combination of date/time and process id in the past.
            //but that is not globally unqie since if there other WD instances
            //connecting to the same back end (IO), they can have the same process id
            //and same date/time. This is very rare but we saw an instance of it.
            return Utility.GuidCreate();
        }
        public static string GuidCreate()
        {
            // A new random GUID in the 36-character hyphenated form on each call.
            return System.Guid.NewGuid().ToString();
        }

        public static bool GetPortFromUrl(string url, out int port)
        {
            port = 0;
            // the default value of index will be -1 if the port number isn't specified
            int index = url.IndexOf("://");
            if (index != -1)
            {
                index = url.IndexOf(':', index + 3);
            }
            else
            {
                index = url.IndexOf(':');
            }
            if (index == -1) return false;

            string portStr = url.Substring(index + 1);
            int slashIndex = portStr.IndexOf('/');
            if (slashIndex != -1) portStr = portStr.Substring(0, slashIndex);
            // TryParse leaves port at 0 on failure, so a false return always comes with port 0.
            if (int.TryParse(portStr, out port)) return true;
            return false;
        }

        public static string LimitStringToLength(string str, int maxLength)
        {
            var resultStr = str;
            // "abcdef" with maxLength 3 gives "abc ...", so a cut result is maxLength plus four
            // characters; shorter or equal strings are returned unchanged.
            if (str.Length > maxLength)
            {
                resultStr = str.Substring(0, maxLength) + " ...";
            }
            return resultStr;
        }

        static public long ConvertMegaBytesToBytes(long megaBytes)
        {
            // For example, 5 gives 5242880.
            return megaBytes * 1024 * 1024;
        }

        static public long ConvertGigaBytesToBytes(long gigaBytes)
        {
            return gigaBytes * 1024 * 1024 * 1024;
        }

        static public string Base64Encode(string plainText)
        {
            // UTF-8 encoding, so non-ASCII text round-trips through Base64Decode.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        static public string Base64Decode(string base64EncodedData)
        {
            // FromBase64String throws FormatException on invalid Base64, and byte sequences that
            // are not valid UTF-8 decode to replacement characters.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        static public long GetDefaultSpaceAvailable()
        {
            // 1024 GB, which is 1099511627776 bytes.
            return ConvertGigaBytesToBytes(1024);
        }

        public static bool IsOfficeFile(string fileSpec)
        {
            //file extensions: Microsoft Word: docx, Microsoft Excel: xlsx, Microsoft Powerpoint: pptx
            // Also include legacy formats docm, doc, ppt and xls

            int lastChIdx = fileSpec.LastIndexOf('.');
            if (lastChIdx == -1)
                return false; // no file extension

            // Only the text from the last '.' is compared, ignoring case: "Report.DOCX" gives
            // true, "notes.docx.bak" gives false. A dot in a folder name with an extensionless
            // file, as in "my.dir\file", gives false.
            string fileExt = fileSpec.Substring(lastChIdx);
            string[] ext = { ".doc", ".docx", ".docm", ".xls", ".xlsx", ".xlsm", ".ppt", ".pptx", ".pptm" };
            for (int i = 0; i < ext.Length; i++)
            {
                if (fileExt.Equals(ext[i], StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static bool SendIPCCommand(string siteName, PipeCommand command, out string response)
        {
            bool bRC = false;

            WDAPIResult result = new WDAPIResult();

            string pipeName;
            Utility.GetPipeName(out pipeName, siteName);

            var msg = command.Command;
            // The command's GetJson output is what is sent over the pipe.
            msg = command.GetJson();

            PipeClient client = new PipeClient();
            response = string.Empty;
            // If sending fails, response becomes the JSON of a new default WDAPIResult, so callers
            // still get JSON to parse; both branches return true.
            if (client.SendCommand(pipeName, msg, out response))
            {
                bRC = true;
            }
            else
            {
                response = result.GetJson();
                bRC = true;
            }
            return bRC;
        }

        public static string FileAccessToString(uint FileAccess)
        {
            string rString = string.Empty;

            // Either the generic or the specific read bit yields "FILE_READ_DATA", and either
            // write bit yields "FILE_WRITE_DATA". They are comma-joined when both are present,
            // other bits are ignored, and none gives "".
            if ((FileAccess & ((uint)Access.GENERIC_READ | (uint)Access.FILE_READ_DATA)) != 0)
            {
                if (!string.IsNullOrEmpty(rString))
                    rString += ",";
                rString += "FILE_READ_DATA";
            }
            if ((FileAccess & ((uint)Access.GENERIC_WRITE | (uint)Access.FILE_WRITE_DATA)) != 0)
            {
                if (!string.IsNullOrEmpty(rString))
                    rString += ",";
                rString += "FILE_WRITE_DATA";
            }

            return rString;
        }

        static public string FormatDateForTaskScheduler(DateTime dt)
        {
            // Widens the current culture's short date pattern to two-digit month and day, so
            // "M/d/yyyy" becomes "MM/dd/yyyy". Patterns that already hold "MM" or "dd" are left as
            // they are.
            string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            if (!shortDatePattern.Contains("MM"))
            {
                shortDatePattern = shortDatePattern.Replace("M", "MM");
            }
            if (!shortDatePattern.Contains("dd"))
            {
                shortDatePattern = shortDatePattern.Replace("d", "dd");
            }
            return dt.ToString(shortDatePattern);
        }

        static public DateTime UnixTimeToDateTime(long unixtime)
        {
            // The input is taken as milliseconds since the Unix epoch, and the result has Kind Utc
            // like DateTime.UnixEpoch; 1500 gives the epoch plus 1.5 seconds.
            System.DateTime dtDateTime = DateTime.UnixEpoch;
            dtDateTime = dtDateTime.AddMilliseconds(unixtime);
            return dtDateTime;
        }

        static public long DateTimeToUnixTime(DateTime dt, bool inMilliseconds)
        {
            // Subtract ignores Kind, so a Local value is measured as if its clock reading were
            // UTC; pass UTC. The cast truncates toward zero, so 1.9 seconds gives 1.
            long tm = inMilliseconds ? (long)(dt.Subtract(DateTime.UnixEpoch).TotalMilliseconds)
                                     : (long)(dt.Subtract(DateTime.UnixEpoch).TotalSeconds);
            return tm;
        }

        public static UserParams LoadUserParams()
        {
            // The default file is Constants.UserParamsFileName inside GetAppDataFolder.
            return LoadUserParams(Utility.Combine(
                Utility.GetAppDataFolder(), Constants.UserParamsFileName));
        }

        public static UserParams LoadUserParams(string fileSpec)
        {
            // A missing file yields a default-constructed UserParams rather than an error; a file
            // that exists but is malformed throws from the JSON parser.
            if (!File.Exists(fileSpec))
                return new UserParams();
            var jsonStr = File.ReadAllText(fileSpec);
            return JsonConvert.DeserializeObject<UserParams>(jsonStr);
        }

        public static SiteParams LoadSiteParamsByName(string siteName)
        {
            return LoadSiteParams(GetSiteParamsFileSpec(siteName));
        }

        public static SiteParams LoadSiteParams(string fileSpec)
        {
            var jsonStr = File.ReadAllText(fileSpec);
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            // Same resolver that SaveSiteParams serializes with, so files written there read back
            // here. Read and parse errors propagate.
            jsonSettings.ContractResolver = new EncryptedStringPropertyResolver();
            var settings = JsonConvert.DeserializeObject<SiteParams>(jsonStr, jsonSettings);
            // Validation runs on the parsed object before FileSpec records the path it was read
            // from.
            settings.ValidateSettings();
            settings.FileSpec = fileSpec;
            return settings;
        }

        public static SiteParams LoadSiteParamsFromEncoded(string encodedParams)
        {
           // The input is Base64 of UTF-8 JSON; Base64Decode throws FormatException on bad Base64.
           var jsonStr = Base64Decode(encodedParams);

            if (jsonStr != null)
            {
                //fix broken '+' characters in string
                jsonStr = HttpUtility.UrlDecode(jsonStr, System.Text.Encoding.UTF8);
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            jsonSettings.ContractResolver = new EncryptedStringPropertyResolver();
            var settings = JsonConvert.DeserializeObject<SiteParams>(jsonStr, jsonSettings);
            settings.ValidateSettings();
            // Unlike LoadSiteParams, FileSpec is not assigned here because nothing was read from a
            // file.
            return settings;
        }

        public static void SaveSiteParams(SiteParams siteParams, string fileSpec)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            jsonSettings.ContractResolver = new EncryptedStringPropertyResolver();
            var jsonStr = JsonConvert.SerializeObject(siteParams, jsonSettings);
            // Replaces the whole file with indented JSON. File.WriteAllText does not create
            // folders, so the target folder must already exist.
            File.WriteAllText(fileSpec, jsonStr);
        }

        public static string GetUNCServerName(SiteParams siteParams, UserParams userParams)
        {
            // Tokens in the configured name are replaced first, and an empty result falls back to
            // the fixed application name.
            var serverName = Utility.MacroSubstitute(siteParams.UNCServerName);
            if (string.IsNullOrEmpty(serverName))
            {
                serverName = "WebDrive";
            }

            if (userParams.AllowRDS)
            {
                // modify the server name to avoid conflicts
                //  with different users.
                if (!(serverName.Contains("%username%")))
                {
                    var ntUserName = Environment.UserName;
                    // For example, a configured "Files" with user "user1" becomes "Files-user1".
                    serverName = serverName + "-" + ntUserName;
                }
            }
            return serverName;
        }

        static public TransferJob LoadTransferJobByName(string jobName)
        {
            return LoadTransferJob(GetTransferJobFileSpec(jobName));
        }

        static public TransferJob LoadTransferJob(string fileSpec)
        {
            var jsonStr = File.ReadAllText(fileSpec);
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            jsonSettings.ContractResolver = new EncryptedStringPropertyResolver();
            // Same parsing as LoadSiteParams, but with no validation step before FileSpec is
            // recorded.
            var settings = JsonConvert.DeserializeObject<TransferJob>(jsonStr, jsonSettings);
            settings.FileSpec = fileSpec;
            return settings;
        }

        static public void SaveTransferJob(TransferJob job, string fileSpec)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
            jsonSettings.ContractResolver = new EncryptedStringPropertyResolver();
            var jsonStr = JsonConvert.SerializeObject(job, jsonSettings);
            // Overwrites the file with indented JSON using the same resolver that LoadTransferJob
            // reads with.
            File.WriteAllText(fileSpec, jsonStr);
        }

        public static string MacroSubstitute(string value)
        {
            string rString = value;
            // Matching is case-sensitive: "%username%" and "%ntusername%" both become the current
            // user name, and "%USERNAME%" is left alone. For example, "home-%username%" becomes
            // "home-user1".
            if (value.Contains("%username%"))
            {
                //  api with current logged in user
                var ntUserName = Environment.UserName;
                rString = rString.Replace("%username%", ntUserName);
            }

            if (value.Contains("%ntusername%"))
            {
                //  api with current logged in user
                var ntUserName = Environment.UserName;
                rString = rString.Replace("%ntusername%", ntUserName);
            }
            return rString;
        }

        static public bool FileMatchesPattern(string pattern, string fileName)
        {
            // '*' matches any run of characters and '?' matches one. Case is ignored only on
            // Windows, so "*.txt" matches "A.TXT" there but not elsewhere.
            return FileSystemName.MatchesSimpleExpression(pattern, fileName, Utility.IsWindows());
        }

        static public string GetRootFolder(string path)
        {
            if (IsRootFolder(path))
            {
                return path;
            }
            // Returns the first non-empty segment with either separator: "/a/b" and "\a\b" give
            // "a", "C:\x" gives "C:". Input with no segment, such as "" or "//", throws
            // IndexOutOfRangeException.
            return path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        static public string UpperCaseFileSpec(string fileSpec)
        {
            //normalization of files is needed for Windows; and invariant cultural setting is needed for mac/linux.
            return fileSpec.ToUpperInvariant();
        }

        public static bool FileIsDots(string fileName)
        {
            return fileName == "." || fileName == "..";
        }

        public static bool DriveExists(string driveLetterWithColonAndSlash)
        {
            var drives = DriveInfo.GetDrives();
            // Exact comparison with DriveInfo.Name, which on Windows has the form "E:\", so the
            // argument needs the colon, the backslash and the same case.
            return drives.Any(x => x.Name == driveLetterWithColonAndSlash);
        }

        public static string GetFreeDriveLetter()
        {
            var drives = DriveInfo.GetDrives();

            // DriveInfo only has name so lets get a list of the mounted
            // drive letters.
            var drvLetters = drives.Select(drive => drive.Name.First());

            //skip letter A and B since A and B are reversed for floppy disks.
            //Don't use drive letter C because it is reserved for the local HD
            var driveList = "DEFGHIJKLMNOPQRSTUVWXYZ".ToList();

            //use linq Except to subtract already mounted drives from our list
            var freeDriveLetters = driveList.Except(drvLetters);
            // Returns the lowest free letter from D to Z as "E:" with no trailing slash, unlike
            // the form DriveExists expects, or null when all are taken.
            if (freeDriveLetters == null ||
                freeDriveLetters.Count() == 0)
            {
                // the list is empty
                return null;
            }

            //get the first available drive letter.
            //format of drive letter string is e.g. Z:
            var driveLetterStr = freeDriveLetters.First() + ":";

            return driveLetterStr;
        }

        static public bool FileInPath(string fileSpec, string path)
        {
            // A path of "C:\data" gives the pattern "C:\data\*". Since '*' also spans separators,
            // files in subfolders match, while "C:\database\x" does not because the separator is
            // part of the pattern.
            string pattern = Utility.Combine(path, "*");
            return Utility.FileMatchesPattern(pattern, fileSpec);
        }

        static public string GetShareNameFromUNC(string uncPath)
        {
            string rc = string.Empty;
            // "\\server\share\dir" becomes "//server/share/dir", and the server part is then cut,
            // leaving "share/dir" in forward-slash form. Input without "//" gives "", and
            // "//server" gives "server".
            string uncPathUnixStyle = uncPath.Replace('\\', '/');
            int idxUnixStylePath = uncPathUnixStyle.IndexOf("//");
            if (idxUnixStylePath != -1)
            {
                rc = uncPathUnixStyle.Substring(idxUnixStylePath + 2);

                idxUnixStylePath = rc.IndexOf('/');
                if (idxUnixStylePath != -1)
                {
                    rc = rc.Substring(idxUnixStylePath + 1);
                }
            }
            return rc;
        }

        static public bool GetFileLength(string fileSpec, out long fileLength)
        {
            bool blRC = false;
            fileLength = 0;
            // Any exception, such as a missing file or an invalid path, gives false with length 0
            // and no details.
            try
            {
                var fileInfo = new System.IO.FileInfo(fileSpec);
                fileLength = fileInfo.Length;
                blRC = true;
            }
            catch (Exception)
            {
            }
            return blRC;
        }

        public static string GetExecutablePath()
        {
            string exePath = null;
            // Windows uses the Win32 call; other platforms read the main module's file name from
            // the process.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                StringBuilder builder = new StringBuilder(MAX_PATH);
                GetModuleFileName(IntPtr.Zero, builder, MAX_PATH);
                exePath = builder.ToString();
                return exePath;
            }

            exePath = (Process.GetCurrentProcess().MainModule.FileName);
            return exePath;
        }

        /// <summary>
        /// Buffer capacity and size limit passed to GetModuleFileName.
        /// </summary>
        static readonly int MAX_PATH = 2048;

        public static string GetInstallLocation()
        {
            // Computed once from the executable path and reused afterwards, so
            // ".../install/win/app.exe" gives ".../install".
            if ((_installPath == null) &&
                string.IsNullOrEmpty(_installPath))
            {
                //first remove file name "WelvoNor.exe" to lead to the install folder "win"
                //then remove sub folder "win" to get to top level install path.
                _installPath = Path.GetDirectoryName(Path.GetDirectoryName(GetExecutablePath()));
            }
            return _installPath;
        }

        static public void CopyFileToFolder(string sourceFile, string destFolder)
        {
            System.IO.FileInfo fi = new FileInfo(sourceFile);
            // The destination name is the source's last segment, and an existing file there is
            // overwritten; a missing source throws.
            string destFile = Utility.Combine(destFolder, Utility.GetFileName(sourceFile));
            fi.CopyTo(destFile, true);
        }

        static public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // The subfolder list is taken before the destination is created, so a destination
            // inside the source is not in this level's list and is not copied into itself here.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // Existing files in the destination are overwritten.
                file.CopyTo(tempPath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    // The flag is passed down, so a true value copies the whole tree depth first.
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        public static string StripDriveLetter(string fileSpec)
        {
            string rString = fileSpec;
            //if the string has something like "X:/"
            if (fileSpec.Length > 2 && 
                fileSpec[1] == ':')
            {
                //then strip off the drive letter
                rString = fileSpec.Substring(2);
            }
            return rString;
        }

        public static string StripUNC(string fileSpec)
        {
            string rString = fileSpec;
            //if the string has something like "\\server\share"
            if (fileSpec.IndexOf(@"\\") == 0)
            {
                rString = fileSpec.Substring(2);
                int idx = rString.IndexOf("\\");
                if (idx > 0)
                {
                    rString = rString.Substring(idx);
                }
            }
            return rString;
        }

        public static string StripDriveLetterOrUNC(string fileSpec)
        {
            // The drive letter is stripped first; UNC input passes that step unchanged because its
            // second character is a backslash, not ':'.
            return StripUNC(StripDriveLetter(fileSpec));
        }

        public static string StripPath(string fileSpec, string pathToRemove)
        {
            // Nothing checks that fileSpec starts with pathToRemove; that many characters are
            // simply dropped. "C:\a\b.txt" with "C:\a" gives "\b.txt", and a shorter fileSpec
            // throws ArgumentOutOfRangeException.
            return fileSpec.Substring(pathToRemove.Length);
        }

        public static string GetMountPoint(SiteParams siteParams, UserParams userParams)
        {
            string rString;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // On Windows the drive letter actually used, when recorded, wins over the
                // configured one.
                rString = siteParams.DriveLetterUsed;
                if (string.IsNullOrEmpty(rString))
                {
                    rString = siteParams.DriveLetter;
                }
                 
                // Deviceless connections use a "\\server\share" path instead of a drive letter.
                if (siteParams.DevicelessConnection)
                {
                    var uncServerName = GetUNCServerName(siteParams, userParams);
                    if (siteParams.DriveLetterGlobal)
                    {
                        // With DriveLetterGlobal, the machine name replaces the per-user server
                        // name.
                        uncServerName = System.Environment.MachineName;
                    }
                    rString = string.Format(@"\\{0}\{1}", uncServerName, siteParams.GetShareName());
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                rString = Utility.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Volumes", siteParams.SiteName);

                //Set the error stream. When the stream does not exist the mountpoint API returns:
                //  (-1) Failed to get real path for the mountpoint: No such file or directory
                System.Console.SetError(new StreamWriter(Stream.Null));
            }
            else
            // assume Mac
            {
                // Non-Windows, non-Linux platforms mount under "/Volumes/" plus the site name.
                rString = "/Volumes/" + siteParams.SiteName;
            }
            return rString;
        }

        /// <summary>
        /// Determine if path filename is valid by checking for invalid characters
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool FilenameIsValid(string filename)
        {
            //add more characters if needed: vertical bar is used in log file name.
            char[] illegalCharacters = ":?*\\/".ToCharArray();
            // Rejects ':', '?', '*', '\' and '/'. Other characters, including '|', '<' and '>',
            // pass, and so does the empty string.
            if (filename.IndexOfAny(illegalCharacters) >= 0)
                return false;
            return true;
        }

    /// <summary>
    /// Runs onTick after dueTime and then after each interval until the token is cancelled. An
    /// exception from onTick ends the loop and faults the returned task. A null onTick is skipped,
    /// but the waits still happen.
    /// </summary>
    public static async Task RunPeriodicAsync(Action onTick, TimeSpan dueTime, TimeSpan interval, CancellationToken token)
        {
            // Initial wait time before we begin the periodic loop.
            if (dueTime > TimeSpan.Zero)
            {
                // Cancellation during a wait makes Task.Delay throw TaskCanceledException, so the
                // task ends cancelled rather than returning normally.
                await Task.Delay(dueTime, token);
            }

            // Repeat this loop until cancelled.
            while (!token.IsCancellationRequested)
            {
                // Call our onTick function.
                if (onTick != null)
                    onTick();

                // Wait to repeat again.
                if (interval > TimeSpan.Zero)
                {
                    // With a zero or negative interval there is no await, so ticks run back to
                    // back on the current thread until the loop test sees cancellation.
                    await Task.Delay(interval, token);
                }
            }

        }
    }
}
