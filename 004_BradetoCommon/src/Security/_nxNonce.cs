/*
 * Exposes one static, reassignable 70-byte array to code in this assembly.
 */
namespace Bradeto.Common.Security
{
  static class _nxNonce
  {
    public static byte[] _1 = new byte[70];
  }
}
