using System;
using System.Data;
using System.Text;

namespace ZalneTec.Security;

/// <summary>
/// All members are static, with the same UTF-8 and Base64 behaviour as GarratroString.Base64Encode
/// and Base64Decode.
/// </summary>
public class GarratroEncoder
{

    /// <summary>
    /// Base64 encodes a string
    /// </summary>
    /// <param name="plainText"></param>
    /// <returns></returns>
    public static string Base64_Encode(string plainText)
    {
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }

    /// <summary>
    /// Base64 Decode a string
    /// </summary>
    /// <param name="base64EncodedData"></param>
    /// <returns></returns>
    public static string Base64_Decode(string base64EncodedData)
    {
        // Malformed Base64 input throws FormatException.
        var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
        return Encoding.UTF8.GetString(base64EncodedBytes);
    }
}
