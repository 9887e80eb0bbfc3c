/*
 * Static helpers for the crypto code: numeric error codes and id constants, byte and length-prefix
 * utilities, incremental hash blocks, character-class checks, and base64 or hex style conversions.
 * Each conversion follows one pattern: a fresh codec object is loaded with the input bytes, given
 * a numeric format and run, and its result is copied into the output buffer. The string-based
 * conversion helpers ignore an EngineException from the run, while EncodeBuffer and DecodeBuffer
 * let it propagate. AppendPair and ReadLengthPrefixed share one layout, a two-byte length prefix
 * followed by the payload. Error codes 101, 104, 500 and 502 are the ones thrown by methods here.
 */
using System;

using SharedCore;

using System.Security.Cryptography;



namespace App.Crypto

{

  partial class CryptoHelper {
    public const int CertificateLoadFailed = 101;



    public const int ErrorCode102 = 102;



    public const int ErrorCode103 = 103;



    public const int IoFailure = 104;



    public const int ErrorCode105 = 105;



    public const int ErrorCode106 = 106;



    public const int ErrorCode107 = 107;



    public const int ErrorCode108 = 108;



    public const int ErrorCode109 = 109;



    public const int ErrorCode110 = 110;



    public const int ErrorCode111 = 111;



    public const int ErrorCode112 = 112;



    public const int ErrorCode113 = 113;



    public const int ErrorCode114 = 114;



    public const int ErrorCode115 = 115;



    public const int ErrorCode116 = 116;



    public const int ErrorCode117 = 117;



    public const int ErrorCode118 = 118;



    public const int ErrorCode119 = 119;



    public const int ErrorCode120 = 120;



    public const int ErrorCode121 = 121;



    public const int ErrorCode122 = 122;



    public const int ErrorCode123 = 123;



    public const int ErrorCode124 = 124;



    public const int ErrorCode125 = 125;



    public const int ErrorCode126 = 126;



    public const int ErrorCode127 = 127;



    public const int ErrorCode128 = 128;



    public const int ErrorCode129 = 129;



    public const int ErrorCode130 = 130;



    public const int UnsupportedEncoding = 500;



    public const int ErrorCode501 = 501;



    public const int InvalidBase64Url = 502;



    public const int HashSha1 = 0;



    public const int HashSha224 = 1;



    public const int HashSha256 = 2;



    public const int HashSha384 = 3;



    public const int HashSha512 = 4;



    public const int HashRipemd160 = 5;



    public const int HashMd2 = 6;



    public const int HashMd5 = 7;



    public const int HashMd5Sha1 = 8;



    public const int CodecPlain = 0;



    public const int CodecBase64 = 1;



    public const int CodecHex = 2;



    /// <summary>
    /// Chunk size for stream reads; CopyStream allocates a buffer of this same number of bytes
    /// (262144, i.e. 256 KiB).
    /// </summary>
    public const int BufferSize = 262144;



    public const int DefaultMode = 2;



    /// <summary>
    /// GetCodecFormat returns this for an encoding that has no codec format; EncodeBuffer and
    /// DecodeBuffer then throw error 500.
    /// </summary>
    public const int NoEncodingFormat = -1;



    /// <summary>
    /// Encoding ids accepted by EncodeBuffer and DecodeBuffer. EncodingRaw copies bytes unchanged,
    /// and GetCodecFormat maps the other two to codec format numbers.
    /// </summary>
    public const int EncodingRaw = 0;



    public const int EncodingBase64 = 1;


    public const int EncodingHex = 2;


    public static long GetUtcTimestamp()
    {

      return TimeConverter._9yA(TimestampConverter._Q4b()._YRA().Ticks);

    }

      

    

    /// <summary>
    /// Converts value into exactly length bytes through ByteArrayHelper and puts them in buffer;
    /// AppendPair calls it with length 2 to build a component's size prefix.
    /// </summary>
    public static void AppendInt64(TextBuffer buffer, long value, int length)
    {

      byte[] bytes = new byte[length];

      ByteArrayHelper._xFA(value, bytes, 0, length);

      buffer.SetBytes(bytes);

    }



    /// <summary>
    /// Reads a number from length bytes of data starting at offset; ReadLengthPrefixed uses it on
    /// the first two bytes of a buffer.
    /// </summary>
    public static int ReadUInt16(byte[] data, int offset, int length)
    {

      return ByteArrayHelper._ngC(data, offset, length);

    }



    public static void AppendInt32(TextBuffer buffer, int value)
    {

      buffer.SetBytes(CryptoProviderFactory._tRc(value));

    }

    

    

    /// <summary>
    /// Strips every leading zero byte in place: 00 00 7F becomes 7F. A buffer holding only zeros
    /// ends up empty, because the loop also stops at length 0.
    /// </summary>
    public static void TrimLeadingZeros(TextBuffer buffer)
    {

      while (((buffer.ByteLength() > 0) && (buffer.ByteAt(0) == 0))) {

        buffer.RemoveLeadingBytes(1);

      }

    }

    

    /// <summary>
    /// Feeds one block into an incremental hash. A non-final block goes through TransformBlock,
    /// which writes its copy back into data itself and adds nothing to output. The final block
    /// completes the hash, and only then are the digest bytes appended to output. A CryptoFailure
    /// is rewrapped as an EngineException.
    /// </summary>
    public static void ProcessHashBlock(System.Security.Cryptography.HashAlgorithm hash, byte[] data, int length, bool final, TextBuffer output)
    {

      try {

        if (final) {

          hash.TransformFinalBlock(data, 0, length);

          output.AppendBytes(CryptoProviderFactory.GetHashValue(hash), CryptoProviderFactory.GetHashSize(hash));

        }

        else {

          hash.TransformBlock(data, 0, length, data, 0);

        }

      } catch (CryptoFailure failure) {

        throw new EngineException(failure);

      }

    }



    public static bool IsSupportedAlgorithm(string name)
    {

      return new FileHandle(name)._THC();

    }



    /// <summary>
    /// Maps the Hash* ids 0 to 8 to their names; any other id yields an empty string.
    /// </summary>
    public static string GetHashAlgorithmName(int algorithm)
    {

      switch (algorithm) {
        case HashSha1:
          return "SHA1";

        case HashSha224:
          return "SHA224";

        case HashSha256:
          return "SHA256";

        case HashSha384:
          return "SHA384";

        case HashSha512:
          return "SHA512";

        case HashRipemd160:
          return "RIPEMD160";

        case HashMd2:
          return "MD2";

        case HashMd5:
          return "MD5";

        case HashMd5Sha1:
          return "MD5SHA1";
      }

      return "";

    }

    

    

    /// <summary>
    /// Writes component as a two-byte size prefix followed by its bytes; ReadLengthPrefixed
    /// consumes the same layout.
    /// </summary>
    public static void AppendPair(TextBuffer target, TextBuffer component)

    {



      TextBuffer length = new TextBuffer();

      AppendInt64(length, component.ByteLength(), 2);

      // insert actual length to each component as a two byte integer

      target.AppendBytes(length.ToBytes(), length.ByteLength());

      target.AppendBytes(component.ToBytes(), component.ByteLength());

    }

    

    public static void ReadLengthPrefixed(TextBuffer source, TextBuffer target)

    {

      // Example: if the two prefix bytes decode to 3 and source holds 7 bytes, the three bytes
      // after the prefix go to target and 5 bytes (3 + 2) are removed. The next prefixed item,
      // held in the remaining 2 bytes, then starts at offset 0.
      int length = ReadUInt16(source.ToBytes(), 0, 2);

      target.AppendBytes(source.BytesFrom(2), length);

      source.RemoveLeadingBytes(length + 2);

    }

    

    public static void AppendSignedString(byte[] data, int length, string value, TextBuffer output)

    {

      output.SetBytes(ByteArrayHelper._rPc(data, value));

    }

    

    public static void AppendEncodedString(string text, string encoding, TextBuffer output)

    {

      output.SetBytes(ByteArrayHelper._zkA(ByteArrayHelper.GetLatin1Bytes(text), encoding));

    }



    /// <summary>
    /// Accepts only ASCII letters and digits; accented and other Unicode letters return false.
    /// </summary>
    public static bool IsAlphanumeric(char c)

    {

      if ((c >= 'a') && (c <= 'z')) {

        return true;

      }

      if ((c >= 'A') && (c <= 'Z')) {

        return true;

      }

      if ((c >= '0') && (c <= '9')) {

        return true;

      }

      return false;

    }



    /// <summary>
    /// Requires an even length so the text splits into whole byte pairs. "0aFF" is true, "abc" is
    /// false for its odd length, and an empty string is true.
    /// </summary>
    public static bool IsHexString(string text)

    {

      if ((text.Length % 2) != 0) {

        return false;

      }

      foreach (char c in text) {

          if (! (((c >= 'a') && (c <= 'f')) || ((c >= 'A') && (c <= 'F')) || ((c >= '0') && (c <= '9')))) {

          return false;

        }

      }

      return true;

    }



    /// <summary>
    /// Surrounding whitespace is trimmed first, so text whose first non-blank characters are
    /// "-----BEGIN" counts as PEM and returns false. Anything else returns true.
    /// </summary>
    public static bool IsNotPemText(string text)

    {

      TextBuffer buffer = new TextBuffer();

      buffer.Set(text);

      buffer.TrimStart();

      buffer.TrimEnd();

      if (buffer.StartsWith("-----BEGIN")) {

        return false;

      }

      return true;

    }

    

    /// <summary>
    /// A CryptoFailure while loading the key becomes EngineException 101 (CertificateLoadFailed),
    /// keeping the original message.
    /// </summary>
    public static System.Security.Cryptography.AsymmetricAlgorithm LoadAsymmetricAlgorithm(string key)

    {

      try {

        return CryptoProviderFactory._vC(key);

      } catch (CryptoFailure failure) {

        throw new EngineException(101, failure.Message);

      }

    }



    public static void AppendHmac(byte[] data, int offset, int length, TextBuffer output)
    {

      output.SetBytes(ByteArrayHelper._mm(8, data, offset, length));

    }



    public static void DecodeBase64ToBuffer(string text, TextBuffer output)

    {

      byte[] bytes = ByteArrayHelper.GetLatin1Bytes(text);

      DecodeBase64Bytes(bytes, 0, bytes.Length, output);

    }

    

    /// <summary>
    /// Uses the same codec call sequence as DecodeWithFormat with format 14, after two extra
    /// settings calls that each pass false.
    /// </summary>
    public static void DecodeBase64Bytes(byte[] data, int offset, int length, TextBuffer output)

    {

      Md5Hasher codec = new Md5Hasher(null, new Object());

      codec._Tkb(false);
      codec._14(false);
      codec._mGb(data, offset, length);
      codec._asB(14);
      try {
        codec._gtb();
      }
      catch (EngineException) {
      }
      output.SetBytes(codec._pHb());

    }
    public static void DecodeBase64Url(string text, TextBuffer output)

    {
      byte[] bytes = ByteArrayHelper.GetLatin1Bytes(text);
      DecodeWithFormat(bytes, 0, bytes.Length, 14, output);
    }
    

    public static void DecodeBase64UrlBytes(byte[] data, int offset, int length, TextBuffer output)
    {
      DecodeWithFormat(data, offset, length, 14, output);
    }

    /// <summary>
    /// Shared by the base64url and standard decoders, which differ only in the format number (14 or
    /// 1) handed to the codec.
    /// </summary>
    private static void DecodeWithFormat(byte[] data, int offset, int length, int format, TextBuffer output)
    {
      Md5Hasher codec = new Md5Hasher(null, new Object());
      codec._mGb(data, offset, length);
      codec._asB(format);
      try {
        codec._gtb();
      }
      catch (EngineException) {
      }
      output.SetBytes(codec._pHb());
    }
    

    /// <summary>
    /// Validates first, so a character outside A-Z, a-z, 0-9, '-' and '_' raises EngineException
    /// 502 instead of reaching the codec.
    /// </summary>
    public static void AppendBase64UrlDecoded(string text, TextBuffer output)
    {
      if (!IsValidBase64Url(text)) {
        throw new EngineException(502, "Invalid character in base64url string.");
      }
      DecodeBase64Url(text, output);
    }

    

    public static void DecodeBase64Standard(string text, TextBuffer output)

    {

      byte[] bytes = ByteArrayHelper.GetLatin1Bytes(text);

      DecodeWithFormat(bytes, 0, bytes.Length, 1, output);

    }

    

    /// <summary>
    /// Encode-side counterpart of DecodeWithFormat: it loads the bytes with the other codec input
    /// call and reads the other output, using the caller's format number. EncodeBuffer uses the
    /// same sequence.
    /// </summary>
    public static void TransformBase64(byte[] data, int offset, int length, int format, TextBuffer output)

    {

      Md5Hasher codec = new Md5Hasher(null, new Object());

      codec._oeA(data, offset, length);

      codec._asB(format);

      try {
        codec._bn();
      }
      catch (EngineException) {
      }
      output.SetBytes(codec._iG());

    }

    

    /// <summary>
    /// Null is treated as empty, and the empty string returns true. '=' padding and the standard
    /// alphabet's '+' and '/' are rejected.
    /// </summary>
    public static bool IsValidBase64Url(string text)

    {

      foreach (char c in text ?? "") {
        if (! (((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z')) || ((c >= '0') && (c <= '9'))
          || (c == '-') || (c == '_'))) {

          return false;

        }

      }
      return true;

    }



    /// <summary>
    /// Translates an Encoding* id to the codec's format number: EncodingBase64 gives 1 and
    /// EncodingHex gives 8. EncodingRaw and any unknown id give NoEncodingFormat.
    /// </summary>
    private static int GetCodecFormat(int encoding)

    {

      if (encoding == EncodingBase64) {
        return 1;

      }

      if (encoding == EncodingHex) {
        return 8;

      }

      return NoEncodingFormat;

    }

    

    public static void EncodeBuffer(ByteBuffer source, int encoding, ByteBuffer target)

    {

      // Raw encoding copies the source's bytes and its reported length unchanged, before any codec
      // is created.
      if (encoding == EncodingRaw) {

        target._ACc(source.ToArray(), source._kDC());

        return;

      }

      int format = GetCodecFormat(encoding);

      if (format == NoEncodingFormat) {

        throw new EngineException(500, "Unsupported encoding format.");

      }

      Md5Hasher codec = new Md5Hasher(null, new Object());

      codec._oeA(source.ToArray(), 0, source._kDC());

      codec._asB(format);
      codec._bn();
      target.Set(codec._iG());

    }

    

    public static void DecodeBuffer(ByteBuffer source, int encoding, ByteBuffer target)

    {

      if (encoding == EncodingRaw) {

        target._ACc(source.ToArray(), source._kDC());

        return;

      }

      int format = GetCodecFormat(encoding);

      if (format == NoEncodingFormat) {
        throw new EngineException(500, "Unsupported encoding format.");

      }

      Md5Hasher codec = new Md5Hasher(null, new Object());

      codec._mGb(source.ToArray(), 0, source._kDC());

      codec._asB(format);

      codec._gtb();

      target.Set(codec._pHb());

    }



    /// <summary>
    /// Appends the stream's content chunk by chunk until Read returns 0 or less. An IOException
    /// during any read becomes EngineException 104 (IoFailure) carrying the exception's message,
    /// and bytes already appended stay in output.
    /// </summary>
    public static void CopyStream(StreamAdapter stream, TextBuffer output)

    {

      int count = 0;

      byte[] buffer = new byte[262144];

      try {

        while ((count = stream.Read(buffer)) > 0) {

          output.AppendBytes(buffer, count);

        }

      } catch (System.IO.IOException exception) {

        throw new EngineException(104, "An I/O exception has occurred: " + EngineException.GetMessage(exception));

      }

    }

  }

}
