/*
 * Extension methods on string for case-insensitive tests, parsing numbers that falls back to a
 * default, path and URL joining, e-mail checks and masking, Base64, VB-style and glob pattern
 * matching, and localized text lookup. The localized lookup shares two static caches: resource
 * managers and JSON dictionaries. The first NxLoadString call fills both, in that call only.
 * NxLoadStringEx calls NxLoadString before it reads the caches, so they are ready. Most helpers
 * treat null or empty input as a non-match or return a default instead of throwing, but not all
 * do.
 */
using Microsoft.Extensions.FileSystemGlobbing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json; // For JSON deserialization
using System.Text.RegularExpressions;
using System.Web;


namespace Bradeto.Common.Extensions
{
    public static class StringExtensions
    {
        #region String Resources

        /// <summary>
        /// Resource managers searched in list order. The entry assembly comes first, then matching
        /// loaded assemblies.
        /// </summary>
        private static List<ResourceManager> _rmLib = new List<ResourceManager>();
        /// <summary>
        /// Maps a language key taken from the JSON file name to a tag-to-text dictionary.
        /// NxLoadStringEx consults it only after the resource managers.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _jsonLib = new Dictionary<string, Dictionary<string, string>>();

        public static bool NxIsEqual(this string s1, string s2)
        {
            // Uses a current-culture, case-insensitive compare. Two nulls count as equal, and null
            // never equals a non-null string.
            return string.Compare(s1, s2, true) == 0;
        }

        public static bool NxContains(this string s1, string s2)
        {
            // Returns false when either side is null or empty, so "" is never reported as
            // contained.
            return !string.IsNullOrEmpty(s1)
                && !string.IsNullOrEmpty(s2)
                && s1.Contains(s2, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool NxIsBase64(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            s = s.Trim();
            // Needs a length that is a multiple of 4 and only Base64 characters, with up to three
            // '=' at the end. "QUJD" passes; "QUJ" and strings with inner spaces fail.
            return (s.Length % 4 == 0) && Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }
        public static string Url_Decode(this string s1, string Path)
        {
            
            // The receiver is not read; only the Path argument is URL-decoded as UTF-8.
            return HttpUtility.UrlDecode(Path, System.Text.Encoding.UTF8);
        }
        public static string NxUrlEncode(this string s)
        {
            return HttpUtility.UrlEncode(s);
        }

        public static string NxUrlDecode(this string s)
        {
            return HttpUtility.UrlDecode(s);
        }

        public static string NxHtmlDecode(this string s)
        {
            string html = s;
            // If decoding throws, the input is returned unchanged.
            try
            {
                html = WebUtility.HtmlDecode(html);
            }
            catch (Exception)
            {
            }
            return html;
        }

        public static string NxTrunc(this string s, string pattern)
        {
            // Removes a single trailing match, case-sensitively: "a.txt.txt" with ".txt" gives
            // "a.txt".
            if (s.EndsWith(pattern))
                return s.Substring(0, s.Length - pattern.Length);
            return s;
        }


        public static byte[] NxToByteArray(this string s)
        {
            // ASCII encoding turns each non-ASCII character into '?'.
            return Encoding.ASCII.GetBytes(s);
        }
        public static string NxHash(this string s)
        {

            return Security.GarratroHash.SHA2_Generate256(s);


        }
        public static string NxScrub(this string s,List<String> stuffToRemove)
        {
            foreach (var stuff in stuffToRemove)
            {
                // Removals run in list order and are case-sensitive.
                s = s.Replace(stuff, "");
            }
            return s;
        }
        public static string NxScrubPhone(this string s)
        {

            List<string> stuffToRemove = new List<string> { ":", "#", "/", "?", "'", "\"" };
            // Null stays null. Otherwise listed symbols go first, then every character that is not
            // a digit or '.' goes: "(555) 123-4567" becomes "5551234567".
            return s == null ? s : Regex.Replace(s.NxScrub(stuffToRemove), @"[^.0-9]", "");


        }
        public static string NxScrub(this string s, string stuff)
        {
            // Each character of stuff is removed on its own, ignoring case: "Hello" with "lo"
            // becomes "Heo" and then "He".
            stuff.ToList().ForEach(c => { s = s.NxReplace($"{c}", ""); });
            return s;
        }
        
        public static string NxStripLeading(this string s, string stuff)
        {
            // Removes repeated copies, ignoring case: "///a" with "/" gives "a". An empty stuff
            // never matches, so the loop cannot spin forever.
            while (!string.IsNullOrEmpty(s) && s.NxStartsWith(stuff))
                s = s.Remove(0, stuff.Length);
            return s;
        }

        public static string NxAddLeading(this string s, string stuff)
        {
            // The reverse, append, reverse steps put stuff in front unless it is already there.
            // With "/", "a/b" becomes "/a/b", and "/a/b" is left as is. Null or empty input gives
            // "".
            if (!string.IsNullOrEmpty(s))
                return s.NxReverse().NxDirSlashAdd(stuff).NxReverse();
            else
                return string.Empty;
        }

        public static bool NxIsValidEmail(this string email)
        {
            try
            {
                MailAddress m = new MailAddress(email.Trim().ToUpper());
                return (m.Address.NxIsEqual(email.Trim()));
            }
            catch
            {
                return false;
            }
        }

        public static string NxEmailDomain(this string email, bool includeAt = true)
        {
            try
            {
                // Returns the lower-case host, with "@" when includeAt is set. Unparseable input
                // gives "".
                MailAddress m = new MailAddress(email.Trim().ToLower());
                if (!string.IsNullOrEmpty(m?.Host))
                    return (includeAt)
                    ? "@" + m.Host
                    : m.Host;
            }
            catch
            {
            }

            return "";
        }

        public static string NxMaskEmail(this string emailAddress, int iSkipTo)
        {
            string s = emailAddress;
            if (string.IsNullOrEmpty(s))
                s = "";
            var iLastAt = s.LastIndexOf('@');
            if (iLastAt >= iSkipTo)
            {
                for (int i = iSkipTo; i < iLastAt; i++)
                {
                    s = s.NxReplaceAt(i, '*');
                }

                s = s.NxReplaceAt(iLastAt + 1, '*');
                s = s.NxReplaceAt(iLastAt + 2, '*');
                s = s.NxReplaceAt(iLastAt + 3, '*');
            }

            return s;
        }

        private static void _loadJsonResources(string folderPath)
        {
            if (!Directory.Exists(folderPath)) return;

            var jsonFiles = Directory.GetFiles(folderPath, "*.json");
            foreach (var file in jsonFiles)
            {
                // The key is the file name up to its first dot, so "fr.strings.json" gives "fr".
                // Two files with the same key make Add throw.
                string lang = Path.GetFileNameWithoutExtension(file).Split('.')[0];
                var jsonData = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
                _jsonLib.Add(lang, jsonData);
            }
        }

        /// <summary>
        /// Resources load once, on the first call. Order of lookup: the entry assembly's resources,
        /// then every loaded "Bradeto." assembly, and the first non-null string wins. Assemblies
        /// loaded after that first call are never added.
        /// </summary>
        public static string NxLoadString(this string s1, string strTag, string strDefault = "*")
        {
            if (_rmLib.Count() == 0)
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                // Base name follows the "<AssemblyName>.Properties.Resources" layout. Lookups
                // against an assembly without it throw and are skipped below.
                _rmLib.Add(new ResourceManager(assembly.GetName().Name + ".Properties.Resources", assembly));

                string psth = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/jsonResources");
                

                if (!string.IsNullOrEmpty(psth))
                {
                    // A missing folder just leaves the JSON cache empty.
                    _loadJsonResources(psth);
                }

                foreach (Assembly a1 in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("Bradeto.")|| (a.FullName.Contains("Bradeto.NextGen.ServerCore"))))
                {
                    _rmLib.Add(new ResourceManager(a1.GetName().Name + ".Properties.Resources", a1));
                }
            }
            bool fRet = false;
            foreach (ResourceManager rm in _rmLib)
            {
                try
                {
                    // Stops at the first manager holding the tag. A manager that throws, for
                    // example one with no resource file, is skipped.
                    s1 = rm.GetString(strTag);
                    if (s1 != null)
                    {
                        fRet = true;
                        break;
                    }
                }
                catch (Exception)
                {
                };
            }
            // Fallback when no manager had the tag: the default "*" returns the tag itself, so a
            // missing "Btn.Ok" yields "Btn.Ok", and any other non-empty default is returned as
            // given. With a null default an empty result becomes "", as handled just below.
            if (fRet == false && !string.IsNullOrEmpty(strDefault))
                s1 = strDefault == "*" ? strTag ?? "" : strDefault ?? "";

            if (string.IsNullOrEmpty(s1) && strDefault == null)
            {
                s1 = string.Empty;
            }
            return s1;
        }

        public static string NxLoadString(this string s1)
        {
            // The receiver is used as the tag.
            return string.Empty.NxLoadString(s1);
        }
        public static string NxLoadString(this string sThis, int stringId)
        {
            // Pads the id to six digits: 42 looks up "Utils.String.000042".
            return sThis.NxLoadString(String.Format("Utils.String.{0:D6}", stringId));
        }
        
        public static string NxLoadStringEx(this string s1, System.Globalization.CultureInfo ci)
        {
            // This call fills the caches if needed. Its culture-neutral result is the last
            // fallback.
            String s2 = s1.NxLoadString();
            foreach (ResourceManager rm in _rmLib)
            {
                try
                {
                    // Sets IgnoreCase on the shared managers, so it stays set for later
                    // NxLoadString calls too.
                    rm.IgnoreCase = true;

                    var s3 = rm.GetString(s1, ci);
                    if (s3 != null)
                        return s3;
                }
                catch (Exception)
                {
                };
            }

            // Check JSON Resources
            if (_jsonLib.TryGetValue(ci.TwoLetterISOLanguageName.ToLower(), out var lang))
            {
                if (lang.TryGetValue(s1, out var value))
                    return value;
            }
            return s2;
        }

        private static IEnumerable<string> _nxReverse(this string s)
        {
            // Walks text elements, so surrogate pairs and combining marks stay whole when
            // NxReverse reverses them.
            System.Globalization.TextElementEnumerator rator = System.Globalization.StringInfo.GetTextElementEnumerator(s);

            while (rator.MoveNext())
                yield return (string)rator.Current;
        }
        public static string NxReverse(this string s)
        {
            return string.Join("", s._nxReverse().Reverse().ToArray());
        }
        public static string NxReplace(this string s, string stuff, string stuff1)
        {
            if (!string.IsNullOrEmpty(s))
                return s.Replace(stuff, stuff1, StringComparison.OrdinalIgnoreCase);
            return s;
        }

        public static string NxReplaceAt(this string value, int index, char newchar)
        {
            // An index at or past the end returns the string unchanged, which lets callers such as
            // NxMaskEmail go beyond the end without an error.
            if (value.Length <= index)
                return value;
            return new String(value.Select((c, i) => i == index ? newchar : c).ToArray());
        }

        public static bool NxIsTrue(this string x)
        {
            // Only "1" or "true" in any case. Each of the three tests accepts its own values, so a
            // string may satisfy none of them.
            return !string.IsNullOrEmpty(x) && (x == "1" || x.ToLower() == "true");
        }

        public static bool NxIsFalse(this string x)
        {
            return !string.IsNullOrEmpty(x) && (x == "0" || x.ToLower() == "false");
        }

        public static bool NxIsInherited(this string x)
        {
            return !string.IsNullOrEmpty(x) && (x == "2" || x.ToLower() == "inherited");
        }

        public static string NxDirSlashRemove(this string sThis, string c)
        {
            // Trims every trailing copy of the first character of c: "a//" with "/" gives "a".
            // Null gives "".
            if (!string.IsNullOrEmpty(sThis))
                return sThis.TrimEnd(c[0]);
            return string.Empty;
        }

        public static string NxDirSlashAdd(this string s, string c)
        {
            // Appends c once. Null or empty input comes back unchanged.
            if (!string.IsNullOrEmpty(s) && !(s.EndsWith(c)))
                s += c;
            return s;
        }
        public static bool NxIsMatch(this string s, string pattern)
        {
            //Globbing pattern for files
            Matcher matcher = new Matcher();
            // Uses a file-system glob: s is matched as a relative path, so "*.txt" matches
            // "a.txt". Null or empty s gives false.
            matcher.AddInclude(pattern);
            return !string.IsNullOrEmpty(s) && matcher.Match(s).HasMatches;
        }

        public static string NxQuote(this string s, string c)
        {
            // Adds c at both ends where it is missing: abc with a double quote becomes "abc".
            // Empty input stays empty.
            return s.NxReverse().NxDirSlashAdd(c).NxReverse().NxDirSlashAdd(c);
        }

        public static List<string> NxParseFilenameList(this string stringOfFileNames)
        {
            var lst = new List<string>();
            try
            {
                // Each token is either a double-quoted run, with its quotes removed, or a run of
                // non-spaces. `a.txt "my file.txt" b` gives three names. On a failure, such as
                // null input, the list comes back empty.
                lst = (from Match m in Regex.Matches(stringOfFileNames, @"[\""].+?[\""]|[^ ]+") select m.Value.Replace("\"", "")).ToList();
            }
            catch (Exception)
            { }
            return lst;
        }

        public static string NxExtractString(this string s, string tag)
        {
            // Finds the first exact <tag>, with no attributes, and the next closing tag:
            // "<a>x</a>" with "a" gives "x". If either is missing, the result is "".
            var startTag = "<" + tag + ">";
            int startIndex = s.IndexOf(startTag);
            if (startIndex < 0)
                return string.Empty;
            startIndex += startTag.Length;
            int endIndex = s.IndexOf("</" + tag + ">", startIndex);
            if (endIndex < 0)
                return string.Empty;
            return s.Substring(startIndex, endIndex - startIndex);
        }

        public static string NxFixPath(this string path1)
        {
            // Backslashes become the platform separator. Null gives "".
            if (!string.IsNullOrEmpty(path1))
                return path1.Replace('\\', Path.DirectorySeparatorChar);
            return string.Empty;
        }

        public static string NxBuildUnixPath(this string path1, string path2)
        {
            string str1 = "";
            string str2 = "";
            string str3 = "";
            string str4 = "";
            try
            {
                // A URL in path2 replaces path1 entirely.
                if (!string.IsNullOrEmpty(path2) && path2.IndexOf("://") != -1)
                {
                    path1 = path2;
                    path2 = "";
                }

                if (!string.IsNullOrEmpty(path1) && path1.IndexOf("://") != -1)
                {
                    str4 = path1;
                    if (!string.IsNullOrEmpty(path2))
                        str4 += path2.TrimStart(new char[] { '/' });
                }
                else
                {
                    if (!string.IsNullOrEmpty(path1))
                        str1 = path1.Replace("/", "\\");
                    if (!string.IsNullOrEmpty(path2))
                        str2 = path2.Replace("/", "\\");

                    // A temporary root lets GetFullPath resolve "." and ".." before the root is
                    // cut off again. On Windows, "a/b" with "../c" gives "/a/c". Path2's leading
                    // slashes are trimmed so it cannot reset the root.
                    str3 = Path.GetFullPath(@"C:\" + Path.Combine(str1, str2.TrimStart(new char[] { '\\', '/' })));
                    if (!string.IsNullOrEmpty(str3))
                        str4 = str3.Replace("C:\\", "\\").Replace("\\", "/");
                }
            }
            catch (Exception)
            {
                throw;
            }

            return str4;
        }

        public static byte[] NxFromBase64(this string s)
        {
            try
            {
                return Convert.FromBase64String(s);
            }
            catch (Exception)
            {
            }
            // Input that is not valid Base64 comes back as the string's own bytes, not as an
            // error.
            return Encoding.Default.GetBytes(s);
        }

        public static bool NxStartsWith(this string s, string pattern)
        {
            // An empty pattern never matches, unlike NxEndsWith.
            return !string.IsNullOrEmpty(s)
                && !string.IsNullOrEmpty(pattern)
                && s.StartsWith(pattern, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool NxIsUNC(this string s)
        {
            // A UNC path starts with two backslashes or two forward slashes.
            return (s.NxStartsWith(@"\\") || s.NxStartsWith(@"//"));
        }

        public static bool NxEndsWith(this string s, string pattern)
        {
            // For a non-empty s, an empty pattern returns true here.
            return !string.IsNullOrEmpty(s)
                && s.EndsWith(pattern, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// VB Like-style matching: [set] and [!set] match one character in or out of the set, ?
        /// matches any one character, # matches one digit, and * matches any run. The text must be
        /// used up exactly, so "ab" against "ab?" ends with si 3 against length 2 and fails.
        /// </summary>
        public static bool NxIsLike(this string s, string pattern)
        {
            int si = 0;
            int pi = 0;
            while (pi < pattern.Length)
            {
                if (si > s.Length)
                    return false;

                char pc = pattern[pi++];
                if (pc == '[') // any single char of set
                {
                    bool isNegative = (pi < pattern.Length && pattern[pi] == '!');
                    if (isNegative)
                        pi++;
                    int iRightBracket = pattern.IndexOf(']', pi);
                    if (iRightBracket < 0)
                        iRightBracket = s.Length;

                    HashSet<char> charList = _nxCharListToSet(pattern.Substring(pi, iRightBracket - pi));
                    pi = iRightBracket + 1;

                    if (si >= s.Length || charList.Contains(s[si]) == isNegative)
                        return false;
                    si++;
                }
                else if (pc == '?') // single char wildcard
                {
                    // No bounds check here: a '?' past the end pushes si beyond the length, which
                    // the loop-top test or the final equality rejects.
                    si++;
                }
                else if (pc == '#')
                {
                    if (si >= s.Length || !char.IsDigit(s[si]))
                        return false;
                    si++;
                }
                else if (pc == '*') // zero-or-more char wildcard
                {
                    if (pi < pattern.Length) // not the pattern's last char            
                    {
                        char m = pattern[pi];
                        // Only the first occurrence of the next pattern character is tried, with
                        // no backtracking. "a*b" against "axbyb" stops at the first 'b' and then
                        // fails, because text is left over.
                        int iOccurence = s.IndexOf(m, si);
                        if (iOccurence < 0)
                            return false;

                        si = iOccurence; // speedup
                        continue; // don't need further match
                    }
                    else // pattern's last char
                    {
                        // A trailing '*' accepts the rest of the text.
                        si = s.Length; //shortcut: the star eats the rest
                        break;
                    }
                }
                else if (si >= s.Length || pc != s[si])
                    return false;

                else
                    si++;
            }
            return si == s.Length;
        }

        private static HashSet<char> _nxCharListToSet(string charList)
        {
            HashSet<char> charSet = new HashSet<char>();
            for (int i = 0; i < charList.Length; i++)
            {
                // Expands ranges: "a-cx" gives {a, b, c, x}. A trailing "a-" has cTo '\0', so it
                // adds nothing.
                if (i + 1 < charList.Length && charList[i + 1] == '-')
                {
                    char cFrom = charList[i++];
                    i++;
                    char cTo = '\0';
                    if (i < charList.Length)
                        cTo = charList[i++];
                    for (int j = cFrom; j <= cTo; j++)
                        charSet.Add((char)j);
                }
                else
                    charSet.Add(charList[i]);
            }
            return charSet;
        }

        public static string NxToUtf8(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            // Despite the name, this URL-encodes the UTF-8 bytes: "a b" becomes "a+b". Null or
            // empty input is returned unchanged.
            return HttpUtility.UrlEncode(s, Encoding.UTF8);
        }

        public static string NxBase64Encode(this string s1)
        {
            // Encodes the UTF-8 bytes: "abc" gives "YWJj". The overloads that take a value ignore
            // their receiver.
            return NxBase64Encode(s1, Encoding.UTF8.GetBytes(s1));
        }

        public static string NxBase64Encode(this string s1, string plainText)
        {
            return NxBase64Encode(s1, Encoding.UTF8.GetBytes(plainText));
        }

        public static string NxBase64Encode(this string s1, byte[] b)
        {
            return Convert.ToBase64String(b);
        }

        public static string NxBase64Decode(this string s1, string base64EncodedData)
        {
            var s = base64EncodedData;
            try
            {
                // Invalid Base64 makes the method return the input text unchanged.
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                s = Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception)
            {
            }

            return s;
        }

        public static string NxBase64Decode(this string s1)
        {
            return NxBase64Decode(string.Empty, s1);
        }

        public static string NxPathAppend(this string s1, string toAppend)
        {
            // A backslash in either part makes backslash the joiner; otherwise "/" is used. "dir"
            // with "f" gives "dir/f", and an empty s1 gives just toAppend.
            if (s1.Contains(@"\") || toAppend.Contains(@"\"))
            {
                if (!string.IsNullOrEmpty(s1))
                    return s1.NxDirSlashAdd(@"\") + toAppend;
                else
                    return toAppend;
            }
            else if (!string.IsNullOrEmpty(s1))// default
                return s1.NxDirSlashAdd(@"/") + toAppend;
            return toAppend;
        }

        public static Guid NxToGuid(this string s1)
        {
            Guid id = Guid.Empty;
            // Unparseable input yields Guid.Empty.
            Guid.TryParse(s1, out id);
            return id;
        }

        public static string NxToUnix(this string s1)
        {
            return s1.NxReplace(@"\", @"/");
        }

        public static string NxToDos(this string s1)
        {
            return s1.NxReplace(@"/", @"\");
        }

        public static string NxGetParentDirectory(this string path)
        {
            char[] toTrim = { '\\', '/' };

            if (path.NxIsRootFolder())
                return path;

            string filename = path.TrimEnd(toTrim);

            // Looks for the platform separator first and falls back to '/'.
            int lastBackslashPosition = filename.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastBackslashPosition == -1)
                lastBackslashPosition = filename.LastIndexOf("/");

            if (lastBackslashPosition != -1)
            {
                // Keeps the root when the only separator leads: "/a" gives "/", and "/a/b/" gives
                // "/a". A bare name with no separator gives the platform separator.
                filename = filename.Substring(0, ((lastBackslashPosition == 0) ? 1 : lastBackslashPosition));
                return filename;
            }

            else
            {
                return path = Path.DirectorySeparatorChar.ToString();
            }
        }

        public static string NxGetFileName(this string path)
        {
            char[] toTrim = { '\\', '/' };

            if (path.NxIsRootFolder())
                return path;

            string filename = path.TrimEnd(toTrim);

            int lastBackslashPosition = filename.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastBackslashPosition == -1)
                lastBackslashPosition = filename.LastIndexOf("/");


            if (lastBackslashPosition != -1)
            {
                // Trailing separators are ignored: "/a/b/" gives "b". With no separator, the
                // original path is returned unchanged.
                filename = filename.Substring(lastBackslashPosition + 1);
                return filename;
            }

            return path;
        }

        public static bool NxIsRootFolder(this string fileSpec)
        {
            // Only a lone "\" or "/" counts as a root.
            return fileSpec == (@"\") || fileSpec == @"/";
        }

        public static DateTime NxToDateTime(this string dtString)
        {
            DateTime dt;
            long unixTimeMilliseconds = 0;

            // Try parsing as a DateTimeOffset(UTC time)
            if (long.TryParse(dtString, out unixTimeMilliseconds))
                dt = DateTimeOffset.UnixEpoch.AddMilliseconds(unixTimeMilliseconds).UtcDateTime;

            else
                // Fallback to DateTime.Parse()
                dt = DateTime.Parse(dtString);
            return dt;
        }

        public static string NxToIpAddress(this string ipAddress)
        {
            IPAddress ip = IPAddress.None;
            if (!IPAddress.TryParse(ipAddress, out ip))
            {
                ipAddress = "0.0.0.0"; //bad ipaddress should be replaced with all zeros
            }
            return ipAddress;
        }

        public static string NxBestOf(this string sThis, string sOther, bool bKeep = true)
        {
            // If one side is empty, the other is returned trimmed. If both have text, bKeep picks
            // sThis, or sOther when false, without trimming.
            if (string.IsNullOrEmpty(sThis))
                return sOther.Trim();
            if (string.IsNullOrEmpty(sOther))
                return sThis.Trim();
            if (!bKeep)
                return sOther;
            return sThis;
        }

        public static ushort NxToUInt16(this string s, ushort iDefault = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                    iDefault = ushort.TryParse(s, out var v) ? v : iDefault;
            }
            catch (Exception)
            {
            }

            return iDefault;
        }

        public static uint NxToUInt32(this string s, uint iDefault = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                    iDefault = uint.TryParse(s, out var v) ? v : iDefault;
            }
            catch (Exception)
            {
            }

            return iDefault;
        }

        public static int NxToInt32(this string s, int iDefault = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                    iDefault = int.TryParse(s, out var v) ? v : iDefault;
            }
            catch (Exception)
            {
            }

            return iDefault;
        }

        public static long NxToInt64(this string s, long iDefault = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                    iDefault = long.TryParse(s, out var v) ? v : iDefault;
            }
            catch (Exception)
            {
            }

            return iDefault;
        }

        public static decimal NxToDecimal(this string s, decimal iDefault = 0)
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                    iDefault = decimal.TryParse(s, out var v) ? v : iDefault;
            }
            catch (Exception)
            {
            }

            return iDefault;
        }

        public static string NxSoundex(this string data)
        {
            StringBuilder result = new StringBuilder();
            if (data != null && data.Length > 0)
            {
                string previousCode = "", currentCode = "", currentLetter = "";
                // The first character is kept as written and upper-cased at the end.
                result.Append(data[0]);

                for (int i = 0; i < data.Length; i++)
                {
                    currentLetter = data[i].ToString().ToLower();
                    currentCode = "";
                    if ("bfpv".Contains(currentLetter))
                        currentCode = "1";
                    else if ("cgjkqsxz".Contains(currentLetter))
                        currentCode = "2";
                    else if ("dt".Contains(currentLetter))
                        currentCode = "3";
                    else if (currentLetter == "l")
                        currentCode = "4";
                    else if ("mn".Contains(currentLetter))
                        currentCode = "5";
                    else if (currentLetter == "r")
                        currentCode = "6";

                    // Starting the loop at 0 records the first letter's code, so a following
                    // letter with the same code is not repeated. A letter outside the groups
                    // resets the code: "Robert" gives "R163".
                    if (currentCode != previousCode)
                    {
                        if (i > 0)
                            result.Append(currentCode);
                    }

                    if (result.Length == 4)
                        break;
                    previousCode = currentCode;
                }
            }
            if (result.Length < 4)
                result.Append(new string('0', 4 - result.Length));
            return result.ToString().ToUpper();
        }

        public static List<string> NxSplit(this string s, string sParams, int iCount = -1)
        {
            // Entries are trimmed and empty ones removed: "a, ,b" split on "," gives ["a","b"]. A
            // non-default iCount limits how many pieces are produced, and null input returns null.
            if (iCount == -1)
                return s?.Split(sParams, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            else
                return s?.Split(sParams, iCount, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        public static List<string> NxSplit(this string s, char[] sParams, int iCount = -1)
        {
            if (iCount == -1)
                return s?.Split(sParams, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            else
                return s?.Split(sParams, iCount, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        public static ulong NxCrc64(this string s1)
        {
            return Security.GarratroHash.Crc64(s1);
        }

        #endregion

    }
}
