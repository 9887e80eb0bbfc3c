/*
 * Turns command-line arguments into a dictionary of "--" options and their values, and keeps both
 * the raw argument array and a comma-joined copy of the command line. ParseCommandLine splits a
 * single string on unquoted spaces and feeds the pieces to ParseArgs. The getters only read the
 * stored state, so ParseArgs or ParseCommandLine has to run before GetArguments,
 * GetArgumentsQuoted or GetArg. A site name is held separately and set only through SetSiteName.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelvoNor
{
    public class CommandLineParser
    {
        private Dictionary<string, string> _dict = new Dictionary<string, string>();
        private string[] _argList = null;
        private string _commandLine = string.Empty;
        private string siteName = null;
        /// <summary>
        /// True whenever "--silent" was seen, whatever value followed it.
        /// </summary>
        public bool IsSilent { get { return HasOption("--silent"); } }

        public string[] GetArguments()
        {
            return _argList;
        }

        /// <summary>
        /// Wraps each argument that contains a space in double quotes, so My Site becomes "My
        /// Site". Quotes already inside an argument are left unchanged.
        /// </summary>
        public string[] GetArgumentsQuoted()
        {
            string[] quotedArgs = new string[_argList.Length];
            for (int i = 0; i < _argList.Length; i++)
            {
                string arg = _argList[i];
                if (arg.Contains(" "))
                {
                    arg = "\"" + arg + "\"";
                }
                quotedArgs[i] = arg;
            }
            return quotedArgs;
        }

        public string GetCommandLine()
        {
            return _commandLine;
        }

        public bool GetOption(string option, out string value)
        {
            bool found = false;
            value = string.Empty;
            if (_dict.ContainsKey(option))
            {
                value = _dict[option];
                found = true;
            }
            return found;
        }

        public bool HasOption(string option)
        {
            return _dict.ContainsKey(option);
        }

        /// <summary>
        /// An index at or past the end yields an empty string instead of throwing.
        /// </summary>
        public string GetArg(int index)
        {
            if (index < _argList.Length)
            {
                return _argList[index];
            }
            return string.Empty;
        }

        public bool HasSiteName()
        {
            return !String.IsNullOrEmpty(siteName);
        }

        public string GetSiteName()
        {
            return siteName;
        }

        public bool GetSiteName(out string name)
        {
            name = siteName;
            return HasSiteName();
        }

        public void SetSiteName(string name)
        {
            siteName = name;
        }

        public void ParseArgs(string[] args)
        {
            string lastoption = string.Empty;
            // Only siteName is reset here; _dict and _commandLine keep whatever earlier calls
            // added.
            siteName = null;

            _argList = args;
            foreach (string arg in args)
            {
                if (!string.IsNullOrEmpty(_commandLine))
                {
                    _commandLine += ", ";
                }
                _commandLine += arg;

                string argvalue = string.Empty;

                // An option followed directly by another option gets an empty value.
                // Dictionary.Add throws if that option name is already present.
                if (arg.StartsWith("--", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (lastoption.Length > 0)
                    {
                        _dict.Add(lastoption, argvalue);
                    }
                    lastoption = arg;
                }
                else
                {
                    argvalue = arg;
                    // A value binds to the option just before it, and the first value for a
                    // repeated option wins. For example, --silent --site My extra gives
                    // --silent="" and --site="My", while extra stays only in the argument list.
                    if (lastoption.Length > 0)
                    {
                        if (!_dict.ContainsKey(lastoption))
                        {
                            _dict.Add(lastoption, argvalue);
                        }
                    }
                    lastoption = string.Empty;
                }
            }

            // A trailing option with no value after it is stored with an empty value.
            if (lastoption.Length > 0)
            {
                _dict.Add(lastoption, string.Empty);
            }
        }

        public void ParseCommandLine(string commandLine)
        {
            var args = SplitCommandLine(commandLine).ToArray();
            ParseArgs(args);
        }

        public IEnumerable<string> SplitCommandLine(string commandLine)
        {
            bool inQuotes = false;
            // The lambda flips inQuotes at every double quote, so a space splits only outside
            // quotes: --site "My Site" gives two pieces, not three.
            return commandLine.Split(c =>
            {
                if (c == '\"')
                {
                    inQuotes = !inQuotes;

                }

                return !inQuotes && c == ' ';
            })
                              .Select(arg => StringExtensions.TrimMatchingQuotes(arg.Trim(), '\"'))
                              .Where(arg => !string.IsNullOrEmpty(arg));
        }
    }
}
