/*
 * Keeps the state of one SFTP connection: connection settings, transfer counters, flags, keys, the
 * input and output command streams, and two private lists, one of request ids and one of pending
 * packets. The peek and remove methods of both lists all work on index 0, so they serve entries in
 * list order. CloseAsync tears down both streams and resets their references to null.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SftpClient
{
  // Helper class used to store connection details
  internal sealed class SftpChannelState
  {
    public int LastErrorCode = 0;
    public int RequestCounter = 0;
    public string HostName = "";
    public string UserName = "";
    public byte[] PrivateKey = null;
    public int Port = 0;
    public long ReadOffset = 0, WriteOffset = 0, BytesSent = 0, BytesReceived = 0;
    public int ProtocolVersion = 0;
    public int MaxPacketSize = 0;
    public byte[] ReadBuffer = null;
    /// <summary>
    /// When true, CloseAsync also calls Us() on each stream; when false it only drops the
    /// references.
    /// </summary>
    public bool DisposeStreams = true;
    public bool IsConnected = false;
    public bool IsSecure = false;
    public bool KeepAlive = true;
    public bool IsClosing = false;
    public bool IsAuthenticated = false;
    public bool IsEncrypted = false;
    public bool IsReadOnly = false;
    public bool IsDebug = false;
    public int RetryCount = 3;
    public int RetryAttempt = 0;
    public int ChunkSize = 8;
    public int StatusCode = 0;
    public int ErrorCount = 0;
    public int ExitCode = 0;
    public long FileSize = 0, Position = 0;
    public string RemotePath = "";
    public string Label = "";
    public string Fingerprint = "";
    public string Comment = "";
    public string Directory = "";
    public string Owner = "";
    public CommandOutput InputStream = null;
    public CommandOutput OutputStream = null;
    public byte[] Signature = null;
    public byte[] PublicKey = null;
    public byte[] HostKey = null;
    public DateFormatter2 TransferSettings = null;
    public FileAttributes Logger = null;
    public PromptList Extensions = new PromptList();
    public SftpException LastException = null;

    // Private stuff follows
    private PromptList requestIds = new PromptList();
    private PromptList pendingPackets = new PromptList();

    public bool ContainsRequest(int requestId)
    {
      return this.requestIds.Contains(requestId);
    }

    public void QueuePacket(PacketBuffer packet)
    {
      PathUtil.n(packet, pendingPackets);
    }

    public PacketBuffer PeekPacket()
    {
      // Reads element 0 without checking the count; test PendingPacketCount() first.
      return (PacketBuffer)this.pendingPackets[0];
    }

    public void DequeuePacket()
    {
      this.pendingPackets.C(0);
    }

    public int PendingPacketCount()
    {
      return this.pendingPackets.Count;
    }

    public void AddRequestId(int requestId)
    {
      this.requestIds.p(requestId);
    }

    public int PeekRequestId()
    {
      // Element 0 is unboxed as int, matching the ids added by AddRequestId.
      return (int)this.requestIds[0];
    }

    public void RemoveRequestId()
    {
      this.requestIds.C(0);
    }

    public int RequestIdCount()
    {
      return this.requestIds.Count;
    }

    /// <summary>
    /// Input stream: GJ() is awaited, then Us() if allowed; output stream: only Us(). An
    /// IOException at any step is swallowed so later steps and the null resets still run; other
    /// exceptions propagate and leave the references set.
    /// </summary>
    public async Task CloseAsync()
    {
      // close if already connected
      if (this.InputStream != null)
      {
        try
        {
          await this.InputStream.GJ();
        }
        catch (System.IO.IOException ex)
        {
        }
        if (this.DisposeStreams)
        {
        try
        {
          this.InputStream.Us();
        }
        catch (System.IO.IOException ex)
        {
        }
        }
        // Cleared even without disposal, so a second CloseAsync skips this stream.
        this.InputStream = null;
      }

      if (this.OutputStream != null)
      {
        if (this.DisposeStreams)
        {
        try
        {
          this.OutputStream.Us();
        }
        catch (System.IO.IOException ex)
        {
        }
        }
        this.OutputStream = null;
      }
    }
  }
}
