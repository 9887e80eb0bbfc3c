using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Bradeto.Common.Extensions;

namespace Bradeto.Common
{
  /// <summary>
  /// Simple utility class to handle string resource retrieval; IE internationalization (i18n) of Strings.
  /// <para>Defaults to an array of en, da, de, es, fr, it, ja, ko, nl, pt, ru, sv, zh</para>
  /// </summary>
  public class GarratroResourceMgr
  {
    /// <summary>
    /// The first entry is the fallback culture when a language has no match, so English must stay
    /// first.
    /// </summary>
    private static List<CultureInfo> _ciCache = new()
    {
      new CultureInfo("en"),
      new CultureInfo("da"),
      new CultureInfo("de"),
      new CultureInfo("es"),
      new CultureInfo("fr"),
      new CultureInfo("it"),
      new CultureInfo("ja"),
      new CultureInfo("ko"),
      new CultureInfo("nl"),
      new CultureInfo("pt"),
      new CultureInfo("ru"),
      new CultureInfo("sv"),
      new CultureInfo("zh")
    };

    /// <summary>
    /// Only these languages are cached; any other language returns the path string unchanged.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> _resourceStringCache = new(StringComparer.OrdinalIgnoreCase)
    {
      { "en", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "da", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "de", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "es", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "fr", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "it", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "ja", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "ko", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "nl", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "pt", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "ru", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "sv", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) },
      { "zh", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) }
    };

    /// <summary>
    /// Shared lock, since the caches are static and all instances must exclude each other.
    /// </summary>
    private static object _lock = new object();

    /// <summary>
    /// Takes a string representing a vaild dot notated path to a string resource and returns the value.
    /// <para>Sister of the</para> <see cref="StringExtensions.NxLoadStringEx"/>
    /// </summary>
    /// <param name="str">Path to the resource string</param>
    /// <returns>Tranlated string, in this case defaults to English if the culture is not found</returns>
    public string LoadString(string str)
    {
      return LoadString("en", str);
    }

    /// <summary>
    /// Takes a string representing a vaild dot notated path to a string resource and returns the value.
    /// </summary>
    /// <param name="lang">Language</param>
    /// <param name="str">Path to the resource string</param>
    /// <returns>Tranlated string, in this case defaults to English if the culture is not found</returns>
    public string LoadString(string lang, string str)
    {
      // Result defaults to the input path, which is what an unsupported language returns.
      string result = str;
      //  WARNING: Don't lock unnecessarily, causes performance problems.
      lock (_lock)
      {
        // Null or blank paths are normalized so they can serve as a dictionary key.
        if (string.IsNullOrWhiteSpace(str))
          str = string.Empty;

        // Throws on a null language before any lookup.
        lang = lang.ToLower();
        if (_resourceStringCache.ContainsKey(lang))
        {
          if (_resourceStringCache[lang].ContainsKey(str))
          {
            result = _resourceStringCache[lang][str];
          }
          else
          {
            // Misses are loaded once and cached, including whatever the loader returns for an
            // unknown path.
            result = _resourceStringCache[lang][str] =
              str.NxLoadStringEx(
                _ciCache.Where(x => lang.NxIsEqual(x.TwoLetterISOLanguageName.ToLower())).FirstOrDefault() ??
                _ciCache[0]);
          }
        }
      }

      return result;
    }
  }
}
