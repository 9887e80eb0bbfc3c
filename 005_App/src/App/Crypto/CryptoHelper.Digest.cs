using System;

using SharedCore;



namespace App.Crypto

{

  // The digest text conversions and the file length of CryptoHelper, which HashStream uses (moved here from CryptoHelper.cs,
  // whose other members nothing in the program calls).
  partial class CryptoHelper {
    public static void AppendEncodedDigest(byte[] data, int length, TextBuffer output)

    {

      output.Set(ByteArrayHelper.GetLatin1String(ByteArrayHelper.EncodeBytes(8, data, 0, length, true)));

    }

    public static void AppendHexBytes(string hex, TextBuffer output)

    {

      // Hex input with an odd length is silently ignored and nothing is appended.
      if ((hex.Length % 2) != 0) {

        return;

      }

      output.SetBytes(ByteArrayHelper.DecodeBytes(8, ByteArrayHelper.GetLatin1Bytes(hex)));

    }

    public static long GetStreamLength(string path)

    {

      FileHandle file = new FileHandle(path);

      return file.Length;

    }
  }
}
