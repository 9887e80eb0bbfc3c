/*
 * Base64-encodes a stream's full contents from its start, which requires a seekable stream and
 * leaves the stream positioned at its end.
 */
namespace Bradeto.Common.Extensions;

public static class StreamExtensions
{
    public static string NxConvertToBase64(this Stream stream)
    {
        var bytes = new byte[0];
        try
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();
            }
        }
        catch (Exception) { }
        // If seeking or copying throws, the bytes gathered so far, none here, are encoded.
        return Convert.ToBase64String(bytes);
    }
}
