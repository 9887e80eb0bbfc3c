using System.Text.RegularExpressions;

namespace App.Crypto
{
	internal class PatternMatcher
	{
		// Regular expression pattern matching options
		public const int NoOptions = 0; // No special options (default)
		public const int SingleLine = 1; // Match across newline characters
		public const int MultiLine = 2; // ^ and $ will match immediately after and immediately before a newline character, instead of at the start and end of the input string.
		/// <summary>
		/// Flags are bits and combine with OR, e.g. 5 means SingleLine and IgnoreCase.
		/// </summary>
		public const int IgnoreCase = 4; // Ignore case


		RegexOptions options;
		public PatternMatcher(string pattern) : 
            this(pattern, 0)
		{		
		}
		string pattern="";
		public PatternMatcher(string pattern, int flags ) 
		{

			options = RegexOptions.None;
			// When both SingleLine and MultiLine are set, only Singleline is applied and MultiLine
			// is ignored.
			if ((flags & SingleLine) == SingleLine)
			{
				options |= RegexOptions.Singleline;
			}
			else if ((flags & MultiLine) == MultiLine)
			{
				options |= RegexOptions.Multiline;
			}
			if ((flags & IgnoreCase) == IgnoreCase)
			{
				options |= RegexOptions.IgnoreCase;
			}
			// Always added, so case-insensitive matching folds case the same under every culture.
			options |= RegexOptions.CultureInvariant;
			this.pattern = pattern;
		}

		/** Returns the pattern used to create this object */
		public string GetPattern()
		{
			return pattern;
		}

		/** Returns true or false indicating whether or not the pattern matches
		  the provided string. */
		public bool IsMatch(string input)
		{

			return Regex.IsMatch(input, pattern, options);
		}

		/** Returns a RegexMatchSet object representing the match. You can query this
		  object to determine what matched, number of groups etc. */
		public RegexMatchSet Match(string input)
		{
			return new RegexMatchSet(input, Regex.Matches(input, pattern, options));
		}

		/** Searches input string and replaces all matches of this Regex pattern
		  with the provided replace string. */
		public static string Replace(string input, string pattern, string replacement)
		{
			// Built with no flags, so this replacement is case-sensitive and uses default line
			// handling.
			PatternMatcher matcher = new PatternMatcher(pattern);
			RegexMatchSet matches = matcher.Match(input);
			// With no match, the input is returned unchanged and ReplaceAll is never called.
			if (!matches.HasMatch())
			{
				return input;
			}
			return matches.ReplaceAll(replacement);
		}
	}

}
