using System;
using System.Collections.Generic;

namespace WelvoNor
{
    /// <summary>
    /// String helpers for CommandLineParser.SplitCommandLine.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Splits at every character for which controller returns true; the character is dropped.
        /// </summary>
        public static IEnumerable<string> Split(this string str, Func<char, bool> controller)
        {
            int nextPiece = 0;
            for (int c = 0; c < str.Length; c++)
            {
                if (controller(str[c]))
                {
                    yield return str.Substring(nextPiece, c - nextPiece);
                    nextPiece = c + 1;
                }
            }
            yield return str.Substring(nextPiece);
        }

        /// <summary>
        /// Removes one pair of quotes when the string both starts and ends with quote.
        /// </summary>
        public static string TrimMatchingQuotes(this string input, char quote)
        {
            if ((input.Length >= 2) && (input[0] == quote) && (input[input.Length - 1] == quote))
                return input.Substring(1, input.Length - 2);
            return input;
        }
    }
}
