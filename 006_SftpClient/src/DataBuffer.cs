/*
 * Holds a byte array together with a position that starts at zero.
 */
namespace SftpClient
{
  internal sealed class DataBuffer
  {
    internal DataBuffer(byte[] data)
    {
      this.Data = data;
    }
    public byte[] Data = null;
    public long Position = 0;
  }
}
