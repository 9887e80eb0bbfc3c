using System;
using System.Resources;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ZalneTec.Utility;

/// <summary>
/// Static class with helper operations on strings.
/// </summary>
public static class GarratroString
{
    static ResourceManager? _rm = null;

    /// <summary>
    /// Reverses the supplied string within out mangling embedded NUL characters.
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public static string Reverse(string s)
    {
        // Reverses UTF-16 code units, so "ab" becomes "ba", but surrogate pairs and combining
        // marks are split apart. A null argument throws.
        char[] charArray = s.ToCharArray();
        Array.Reverse(charArray);
        return new string(charArray);
    }


    /// <summary>
    /// Reads a string from the local strings resource file.
    /// </summary>
    /// <param name="str">Resource text to read</param>
    /// <returns></returns>
    public static string LoadString(string str)
    {
        // Created once, on first use, for this assembly's ZalneTec.Properties.Resources.
        if (_rm == null)
        {
            _rm = new ResourceManager("ZalneTec.Properties.Resources",
            Assembly.GetExecutingAssembly());
        }
        if (_rm != null)
        {
            try
            {
                // GetString returns null for an unknown key, and that later becomes "". If the
                // lookup throws, the exception is swallowed and the key name itself is returned.
                str = _rm.GetString(str)!;
            }
            catch (Exception) { }
        }

        if (string.IsNullOrEmpty(str))
        {
            str = "";
        }

        return str;
    }


    /**
    * Also see: https://code-maze.com/csharp-encode-decode-base64/
    */

    /// <summary>
    /// Base64 encodes a string
    /// </summary>
    /// <param name="plainText"></param>
    /// <returns></returns>
    public static string Base64Encode(string plainText)
    {
        // The text is encoded as UTF-8 before Base64. For example, "Hi" gives bytes 0x48 0x69,
        // which encode to "SGk=".
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }

    /// <summary>
    /// Base64 Decode a string
    /// </summary>
    /// <param name="base64EncodedData"></param>
    /// <returns></returns>
    public static string Base64Decode(string base64EncodedData)
    {
        // Input that is not valid Base64 throws FormatException. Byte sequences that are not valid
        // UTF-8 decode to U+FFFD.
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }


}   // class
