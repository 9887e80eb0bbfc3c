/*
 * Single-character and wildcard string constants for separators, quotes and braces, so callers
 * join or split text with named values.
 */
namespace Bradeto.Common.Api.Models
{
    public class ApiConst
    {
        public const string NewLine = "\n";
        /// <summary>
        /// The escaped literal is one backslash, the Windows path separator, paired with the
        /// forward slash below.
        /// </summary>
        public const string DosSlash = "\\";
        public const string UnixSlash = "/";
        public const string Dash = "-";
        public const string Pipe = "|";
        public const string Space = " ";
        public const string Colon = ":";
        public const string Semicolon = ";";
        public const string Quote = "'";
        public const string DQuote = "\"";
        public const string OCurley = "{";
        public const string CCurley = "}";
        public const string Star = "*";
        public const string StarDotStar = "*.*";
        public const string Comma = ",";
        public const string Plus = "+";
    }
}
