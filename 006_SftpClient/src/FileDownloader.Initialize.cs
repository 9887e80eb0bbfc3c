/*
 * Sets up SFTP on this channel: after request.Mi it requests an exec of dsb or the sftp subsystem,
 * sends a packet holding Y, then reads the server's reply to settle the version and the newline
 * setting. base.M turns true only once every step succeeds.
 */
using System;
using System.Threading.Tasks;

namespace SftpClient
{
  internal sealed partial class FileDownloader : FileClientBase
  {
    private async Task InitializeAsync(SftpClientBase request)
    {
      await request.Mi(this, null);

      try
      {
        if (!FileHelper.ES(this.dsb))
        {
          await request.A(this, "exec", this.dsb);
        }
        else
        {
          await request.A(this, "subsystem", "sftp");
        }
      }
      catch (SftpException lastError)
      {
        // Only an SftpException triggers the shell fallback; other exceptions propagate.
        request.qS("Request for sftp subsystem failed; attempting fallback.");
        await request.A(this, "shell", null);
      }

      PacketBuffer buffer = PathUtil.m(1);
      buffer.RT(this.Y);
      int offset = await this.NM(buffer);

      // Pumps the session's e() until Nv() is nonzero, so NM() is only called for the reply after
      // that.
      while (this.Nv() == 0)
      {
        await ((ServerSession)request).e();
      }
      PacketBuffer extensionsPacket = this.NM();
      this.Nt();
      await this.YY(extensionsPacket, 2, 0, offset, "FXP initialization");

      this.c = extensionsPacket.ob();
      // The agreed version is the lower of both: server 6 and Y 3 gives 3.
      this.c = Math.Min(this.Y, this.c);

      if (this.c > 3)
      {
        while (extensionsPacket.C() < extensionsPacket.h())
        {
          string extensionName = extensionsPacket.od();
          string extensionValue = extensionsPacket.od();
          if (extensionName.Equals("newline"))
          {
            this.drf = FileHelper.Eh(extensionValue);
            break;
          }
        }
      }

      request.qS("Negotiated SFTP protocol draft version: " + this.c.ToString());

      base.M = true;
    }
  }
}
