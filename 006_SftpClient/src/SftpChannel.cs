/*
 * Serves the SFTP subsystem of an SSH connection. ParseBytesAsync rebuilds length-prefixed packets
 * from channel data. DispatchPacketAsync sends each packet to an *Async handler chosen by its
 * first byte. That handler reads the request fields, calls a synchronous worker such as OpenFile,
 * ReadFile or ApplyStat, and replies through SendSftpPacketAsync or SendStatusAsync. Most workers
 * resolve the path against the remote directory, touch the local file system only when a current
 * directory is set, and wrap that work in host callbacks. The host reports through a one-element
 * iError array, and a non-zero value from a pre-callback cancels the operation. Open files and
 * directories live in the handles table, while the sending and processing flags keep outgoing
 * packets and dispatch from overlapping across awaits.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;


namespace SftpClient { 
// Serves the SFTP subsystem of an SSH connection
internal sealed class SftpChannel : SSHConnection, ISftpChannel
{
  /// <summary>
  /// Shared empty result, so childNames and parsed string lists are never null and "no names" needs
  /// no new array.
  /// </summary>
  private static string[] EmptyStrings = new string[0];
  /// <summary>
  /// Highest version offered. While it stays 0, NegotiateVersionAsync settles on version 0 whatever
  /// the client sends.
  /// </summary>
  private int maxVersion = 0;
  /// <summary>
  /// Set only by NegotiateVersionAsync. Selects the packet layouts: long names up to 3, extra
  /// request fields above 3, and the access mask from 5.
  /// </summary>
  private int version = 0; // negotiated version
  private ISftpHost host = null;
  /// <summary>
  /// Compared with pPacketStreamer.m() to route channel data to the SFTP parser. Empty makes
  /// GetRootEntry return null.
  /// </summary>
  protected internal string rootPath = "";
  /// <summary>
  /// True while SendSftpPacketAsync writes a packet. Other senders wait on it so packets never
  /// interleave.
  /// </summary>
  private bool sending = false;
  /// <summary>
  /// Collects the 4 length bytes, which may arrive split across several ParseBytesAsync calls.
  /// lengthBytesRead counts how many are in.
  /// </summary>
  private byte[] lengthBuffer = new byte[4];
  private int lengthBytesRead = 0;
  /// <summary>
  /// Body length taken from lengthBuffer. packetBytesRead counts body bytes gathered so far.
  /// </summary>
  private int packetLength = 0;
  /// <summary>
  /// Reassembly buffer. It starts at 4096 bytes, grows for larger packets and is never shrunk.
  /// </summary>
  private byte[] packetBuffer = new byte[4096];
  private int packetBytesRead = 0;
  /// <summary>
  /// 0 while reading the length prefix, 1 while reading the packet body.
  /// </summary>
  private int readState = 0;
  /// <summary>
  /// True while a packet is being dispatched, so a second packet waits until the first handler
  /// finishes.
  /// </summary>
  private bool processing = false;
  /// <summary>
  /// Sent as the language tag in every status reply.
  /// </summary>
  private string statusLanguage = "";
  /// <summary>
  /// Cleared at the start of each dispatched packet, then set by workers that fail.
  /// </summary>
  private string lastErrorMessage = "";
  /// <summary>
  /// Long name written by WriteNameEntry when non-empty. ApplyStat clears it before NotifyStat, so
  /// only a value the host sets during that callback is used.
  /// </summary>
  private string lastPath = "";
  /// <summary>
  /// Data buffer shared with the host. ReadFile and WriteHandleAsync set it before their callbacks,
  /// and ReadFile uses a replacement set by the host.
  /// </summary>
  private byte[] responseData = GlobalSettings.X;
  /// <summary>
  /// Local base directory. While empty, workers skip local file-system work and rely on the host
  /// callbacks alone.
  /// </summary>
  private string currentDirectory = "";
  /// <summary>
  /// Open handles keyed by handle string.
  /// </summary>
  private System.Collections.Hashtable handles = new System.Collections.Hashtable();
  /// <summary>
  /// Source of generated handle names "1", "2", and so on, shared by AddHandle and OpenFile.
  /// </summary>
  private int handleCounter = 0;
  /// <summary>
  /// Names the host can supply for a directory listing. childNamesSet tells OpenDirectory whether
  /// the host set them during its post-callback.
  /// </summary>
  private string[] childNames = EmptyStrings;
  /// <summary>
  /// Base for relative client paths, and the boundary used when restricted is true.
  /// </summary>
  private string remoteDirectory = "";
  private string hostName = "";
  /// <summary>
  /// Message for the next status reply. SendStatusAsync uses it once and clears it.
  /// </summary>
  private string pendingText = "";
  private bool childNamesSet = false;
  private bool restricted = false;
  private bool followSymlinks = true;
  private bool listAll = true;
  /// <summary>
  /// When true, RemoveDirectory closes a handle open on the path and retries the removal once.
  /// </summary>
  private bool closeOpenHandlesOnRemove = false;
  /// <summary>
  /// Number of entries per ReadDirectoryBatchAsync reply and the size of its arrays. At 0 the loop
  /// never runs and a status with code 0 is sent.
  /// </summary>
  private int maxBatchSize = 200;

  /// <summary>
  /// host stays null unless oControl implements ISftpHost. Every Notify* method then skips its
  /// callback.
  /// </summary>
  internal SftpChannel(object oControl, Socket oSocket, string sLogStreamPrivateID) : 
  base(oControl, oSocket, sLogStreamPrivateID)
  {
    if(oControl != null && oControl is ISftpHost)
    { host = (ISftpHost)oControl; }
    k(100, 1);
  }

  // set the highest SFTP version offered
  public void SetMaxVersion(int i)
  {
    maxVersion = i;
  }

  // get the SFTP negotiated version
  public int GetProtocolVersion()
  {
    return version;
  }

  public string GetBannerText()
  {
    return rootPath;
  }

  public void SetRootPath(string s)
  {
    rootPath = s;
  }

  public string GetLastErrorMessage()
  {
    return lastErrorMessage;
  }

  public void SetLastErrorMessage(string s)
  {
    lastErrorMessage = s;
  }

  public byte[] GetResponseData()
  {
    return responseData;
  }

  public void SetResponseData(byte[] b)
  {
    // A null array gives length 0, which SetResponseRange maps to GlobalSettings.X.
    SetResponseRange(b, 0, (b != null? b.Length : 0));
  }

  public void SetResponseRange(byte[] b, int i, int i2)
  {
    // Null or zero-length input resets to GlobalSettings.X. Otherwise the given range is stored
    // through FileHelper.h.
    if(b == null || i2 == 0)
    {
      responseData = GlobalSettings.X;
    }
    else
    {
      responseData = FileHelper.h(b, i, i2);
    }
  }

  public string[] GetChildNames()
  {
    return childNames;
  }

  public void SetChildNames(string[] s)
  {
    // The flag is set even for a null argument, which stores EmptyStrings.
    childNamesSet = true;
    childNames = (s == null? EmptyStrings : s);
  }

  public string GetLocale()
  {
    return currentDirectory;
  }

  public void SetCurrentDirectory(string s)
  {
    // s must not be null. An empty string clears the current directory and turns off local file
    // access.
    if(s.Length > 0)
    {
      PathInfo Da = new PathInfo(s);
      try
      {
        s = Da.V();
        // A trailing separator is trimmed unless the path is a single character. "C:\data\"
        // becomes "C:\data", but "/" stays "/".
        if((s.EndsWith("\\", StringComparison.Ordinal) || s.EndsWith("/", StringComparison.Ordinal)) && s.Length > 1)
        {
          s = s.Substring(0, s.Length - 1);
        }
      }
      catch(System.IO.IOException ex)
      {
        // I/O failures while normalising reach callers as SftpException.
        throw new SftpException(ex);
      }
    }
    currentDirectory = (s.Length > 0? s : "");
  }

  public bool HasCurrentDirectory()
  {
    return currentDirectory.Length > 0;
  }

  public bool IsRestricted()
  {
    return restricted;
  }

  public void SetRestricted(bool b)
  {
    restricted = b;
  }

  public bool GetFollowSymlinks()
  {
    return followSymlinks;
  }

  public void SetFollowSymlinks(bool b)
  {
    followSymlinks = b;
  }

  public string BuildPromptString()
  {
    return remoteDirectory;
  }

  public void SetRemoteDirectory(string path)
  {
    // The result is the base that ResolveRemotePath and ResolveLocalPath use for relative paths.
    remoteDirectory = PathUtil.h("/", path, true);
  }

  private string NextHandleId()
  {
    // Pre-increment, so the first name issued is "1".
    return (++handleCounter).ToString();
  }

  public string GetHostName()
  {
    return hostName;
  }

  public void SetBannerText(string path)
  {
    hostName = path;
  }

  public string GetLastPath()
  {
    return lastPath;
  }

  public void SetLastPath(string path)
  {
    lastPath = path;
  }

  public int GetMaxBatchSize()
  {
    return maxBatchSize;
  }

  public void SetMaxAuthAttempts(int i)
  {
    maxBatchSize = i;
  }

  public string GetPendingText()
  {
    return pendingText;
  }
 
  public void SetPendingText(string s)
  {
    pendingText = s;
  }

  public override bool IsSecureChannel()
  {
    // host must be set. A channel built with a non-host control throws here.
    return host.YB();
  }

  // Waits until the channel is free, then sends the packet.
  private async System.Threading.Tasks.Task SendSftpPacketAsync(PacketBuffer oPack)
  {
    // Waits for any other send before waiting for the channel to be ready. Only then is sending
    // claimed, so two packets cannot both pass.
    while(sending)
    { await e(); }
    while(!IsReady())
    { await e(); }
    sending = true;
    try
    {
      // Fills the placeholder written by CreatePacket with the total size minus the four length
      // bytes themselves.
      oPack.F(0, oPack.h() - 4);
      await WriteChannelDataAsync(GetRootEntry(), oPack.w(), 0, oPack.h());
    }
    finally
    {
      // Runs in finally so sending is reset even when the write throws. Otherwise every later
      // sender would wait forever.
      LogPacket(oPack, true);
      sending = false;
      ChannelDictionary.p(((GlobalSettings)this).Y);
    }
  }

  protected internal FileEntry GetRootEntry()
  {
    // Null or empty rootPath means no SFTP channel, so null is returned and host is not consulted.
    if (rootPath== null || rootPath.Length == 0)
      return null;
    else
      return host.NG(rootPath);
  }

  // Reads the packet type.
  protected internal byte ReadPacketType(PacketBuffer oPack)
  {
    // The first byte after the length prefix. ParseBytesAsync positions the buffer past the prefix
    // before dispatch.
    return oPack.T(0);
  }


  // creates an outgoing packet
  private PacketBuffer CreatePacket(byte opCode)
  {
    PacketBuffer oPack = new PacketBuffer();
    // Zero placeholder for the length. SendSftpPacketAsync overwrites it once the packet is
    // complete.
    oPack.RT(0); //length placeholder
    oPack.Z(opCode);
    return oPack;
  }

  // parses a sequence of strings from a packet.
  private string[] ParseStrings(PacketBuffer oPack)
  {
    // Two passes. The first counts the strings by stepping index forward 4 bytes plus the value K
    // returns at each position; the second reads that many strings as UTF-8.
    int i = 0;
    int index = oPack.C();
    while(index < oPack.h())
    {
      int iLen= oPack.K(index);
      index+= 4+iLen;
      i++;
    }
    string[] result = new string[i];
    for(int j= 0; j < i; j++)
    { result[j] = oPack.RP("UTF-8"); }
    return result;
  }

  // sends a status reply.
  private async System.Threading.Tasks.Task SendStatusAsync(int requestID, int statusCode)
  {
    // With no message set, a default text for the status code comes from PathUtil.g.
    if(pendingText.Length == 0)
    { pendingText = PathUtil.g(statusCode); }
    PacketBuffer oPack = CreatePacket(101); 
    oPack.RT(requestID);
    oPack.RT(statusCode);
    oPack.C(pendingText, "UTF-8");
    // Cleared after use, so a message meant for one reply never leaks into the next.
    pendingText = "";
    oPack.RC(statusLanguage);
    await SendSftpPacketAsync(oPack);
  }

  // writes one name entry.
  private void WriteNameEntry(PacketBuffer oPack, FileAttributes di, string bIName, string name)
  {
    oPack.C(name, "UTF-8");
    // Protocol versions up to 3 carry a second string. The host-supplied long name is used when
    // given, otherwise a listing-style line is built.
    if(version <= 3)
    {
      if(bIName.Length > 0)
      {
        oPack.C(bIName, "UTF-8");
      }
      else
      {
        string longname= name;
        if(di != null)
        {
          // Example of the built line: f() followed by " 1", then Mi() and e() (each "0" when
          // empty), R(), a "MMM d HH:mm" time and the name.
          longname= di.f()+" 1";
          longname+= " "+ (di.Mi().Length > 0? di.Mi() : "0");
          longname+= " "+ (di.e().Length > 0? di.e() : "0");
          longname+= " "+ di.R().ToString(); 
          longname+= " "+ DateFormatter2.f(new DateTime(TimeUtil.C(di.MD())), "MMM d HH:mm") +" "+ name;
        }
        oPack.C(longname, "UTF-8");
      }
    }
    // Attributes follow every name, as an empty FileAttributes when none were given.
    if (di == null)
    { di = new FileAttributes(); }
    di.f(oPack, version); //attributes
  }

  // sets some bits in di depending on the protocol version
  private void SetTypeBits(FileAttributes di)
  {
    // For versions up to 3, values 2, 1 and 3 of g() add 0x4000, 0x8000 or 0xA000 to the Mu()
    // value written back through MD. These are the POSIX directory, regular-file and symlink type
    // bits.
    di.f(4799);
    if(version <= 3)
    {
      if(di.g() == 2)
      {
        di.MD(di.Mu()|0x4000);
      }
      if(di.g() == 1)
      {
        di.MD(di.Mu()|0x8000);
      }
      if(di.g() == 3)
      {
        di.MD(di.Mu()|0xA000);
      }
    }
  }

  public void LogPacket(PacketBuffer oPack, bool bRelease)
  {
    // Logs only when Y() exceeds 1, and passes a more detailed flag above 2. bRelease is true for
    // sent packets and false for received ones.
    if(Y()> 1)
    {
      SendPermissionMessage(Y(), SftpSession.S(oPack, bRelease, (Y() > 2), ((KeyExchangeAlgorithm)this).q()), "Info");
    }
  }

  // Processes a packet received from the peer.
  protected internal async System.Threading.Tasks.Task DispatchPacketAsync(PacketBuffer oPack)
  {
    // The processing flag makes packets from separate ParseBytesAsync calls run one at a time even
    // though handlers await.
    while(processing)
    { await e(); }
    processing = true;
    lastErrorMessage = "";
    try
    {
      LogPacket(oPack, false);

      byte packetType = ReadPacketType(oPack);
      switch(packetType)
      {
        // Types 7, 8 and 17 share StatAsync, and 9 and 10 share SetAttributesAsync. Each of those
        // handlers rereads the type to tell a handle request from a path request.
        case 1:
          await NegotiateVersionAsync(oPack);
          break;
        case 3:
          await OpenFileAsync(oPack);
          break;
        case 4:
          await ReadDirectoryAsync(oPack);
          break;
        case 5:
          await ReadFileAsync(oPack);
          break;
        case 6:
          await WriteFileAsync(oPack);
          break;
        case 7:
        case 8:
        case 17:
          await StatAsync(oPack);
          break;
        case 9:
        case 10:
          await SetAttributesAsync(oPack);
          break;
        case 11:
          await OpenDirectoryAsync(oPack);
          break;
        case 12:
          await ReadDirectoryBatchAsync(oPack);
          break;
        case 13:
          await RemoveDirectoryAsync(oPack);
          break;
        case 14:
          await CreateDirectoryAsync(oPack);
          break;
        case 15:
          await RemoveFileAsync(oPack);
          break;
        case 16:
          await ResolveRealPathAsync(oPack);
          break;
        case 18:
          await RenameAsync(oPack);
          break;
        case 200:
          await CheckFileHashAsync(oPack);
          break;
        default:
          // Unlisted types are logged and answered with status code 8, using the value read as the
          // request ID.
          qS("Received unsupported SFTP packet type: " + ReadPacketType(oPack).ToString() + ".");
          await SendStatusAsync(oPack.ob(), 8);
          break;
      }
    }
    finally
    {
      // Reset in finally so a throwing handler does not block later packets.
      processing= false;
    }
  }
 
  // Handles the version packet.
  protected internal async System.Threading.Tasks.Task NegotiateVersionAsync(PacketBuffer oPack)
  {
    version= oPack.ob();

    // A client value of 0 or less becomes 1, then the result is capped by maxVersion. A client
    // offering 6 against a maximum of 3 gets 3.
    if(version <= 0)
    { version= 1; }
    this.version = System.Math.Min(version, maxVersion);
    qS("Negotiated SFTP protocol draft version: "+ version);
    oPack= CreatePacket(2);
    oPack.RT(version); //version
    // The "newline" extension pair is added only above version 3, and only when a host exists to
    // supply its value.
    if(host != null && version>3)
    {
      oPack.RC("newline");            
      oPack.RC(host.j());
    }
    await SendSftpPacketAsync(oPack);
  }
  
  // resolves a path to its absolute form
  protected internal async System.Threading.Tasks.Task ResolveRealPathAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sDir = oPack.RP("UTF-8");
    // Flags and compose items are optional trailing fields. Without them flags default to 1 and
    // the list is empty.
    int iFlags = 1;
    string[] sItems = EmptyStrings;
    if(oPack.d() > 0)
    { iFlags = oPack.Z(); }
    if(oPack.d() > 0)
    { sItems = ParseStrings(oPack); }

    int[] iError = new int[1];
    string[] sResult = new string[]{""};
    FileAttributes di = new FileAttributes();

    // sResult[0] receives the resolved path, which the host may replace, and iError[0] is checked
    // before any stat.
    ResolveAndReport(sDir, iFlags, sItems, sResult, iError);
    if(iError[0] == 0)
    {
      ApplyStat(sResult[0], false, 0, di, iError);
      // Only flags value 3 turns a stat failure into status 2. Otherwise the name is returned with
      // whatever attributes were filled.
      if((iFlags == 3 && iError[0] != 0))
      {
        await SendStatusAsync(requestID, 2);
      }
      else
      {
        PacketBuffer oResult = CreatePacket(104);
        oResult.RT(requestID);
        oResult.RT(1); //count
        // lastPath was cleared by ApplyStat, so it holds a long name only if the host set one
        // during NotifyStat.
        WriteNameEntry(oResult,di, lastPath, sResult[0]);
        await SendSftpPacketAsync(oResult);
      }
    }
    else
    {
      await SendStatusAsync(requestID, iError[0]);
    }
  }

  // opens a directory for listing
  protected internal async System.Threading.Tasks.Task OpenDirectoryAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sDir = oPack.RP("UTF-8");
    string[] sResult = new string[]{""};
    int[] iError = new int[1];
    OpenDirectory(sDir, sResult, iError);
    if(iError[0] == 0)
    {
      PacketBuffer oResult = CreatePacket(102);
      oResult.RT(requestID);
      // On success the reply carries the handle name that OpenDirectory stored in sResult[0].
      oResult.RC(sResult[0]);
      await SendSftpPacketAsync(oResult);
    }
    else
    {
      await SendStatusAsync(requestID, iError[0]);
    }
  }

  // closes a handle
  protected internal async System.Threading.Tasks.Task ReadDirectoryAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sHandle = oPack.od();
    int[] iError = new int[1];
    // CloseHandle releases and removes the handle. The status reply carries its code, 0 on
    // success.
    CloseHandle(sHandle, iError);
    await SendStatusAsync(requestID, iError[0]);
  }

  // returns the next entries of an open directory
  protected internal async System.Threading.Tasks.Task ReadDirectoryBatchAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sHandle = oPack.od();
    int[] iError = new int[1];
    string[] sResult = new string[]{""};
    // One FileAttributes per slot, so each entry keeps its own attributes until the reply is
    // written.
    FileAttributes[] entries = new FileAttributes[maxBatchSize];
    string[] names = new string[maxBatchSize];
    string[] longNames = new string[maxBatchSize];
    int count = maxBatchSize;
    for(int i = 0; i < maxBatchSize; i++)
    {
      entries[i] = new FileAttributes();
      ReadDirectory(sHandle, sResult, entries[i], iError);
      names[i] = sResult[0];
      longNames[i] = lastPath;
      // Codes 1 and 9 end the batch, and the slot that produced them is excluded. With three
      // entries, calls 0 to 2 fill slots and call 3 returns 1, so count is 3.
      if(iError[0] == 1 || iError[0] == 9)
      {
        count = i;
        break;
      }
    }
    // An empty first read sends a status reply carrying the error code instead of a name reply.
    if(count > 0)
    {
      PacketBuffer oResult = CreatePacket(104);
      oResult.RT(requestID);
      oResult.RT(count);
      for(int j = 0; j < count; j++)
      { WriteNameEntry(oResult, entries[j], longNames[j], names[j]); }
      await SendSftpPacketAsync(oResult);
    }
    else
    {
      await SendStatusAsync(requestID, iError[0]);
    }
  }

  // returns the attributes of a file or handle
  protected internal async System.Threading.Tasks.Task StatAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sName = oPack.RP("UTF-8");
    // Versions up to 3 carry no flags field, so 65535 is passed to ApplyStat instead.
    int iFlags = 65535;
    if(version > 3)
    { iFlags = oPack.ob(); }
    // Type 8 names a handle. Types 7 and 17 name a path.
    bool bHandle = ReadPacketType(oPack) == 8;
    int[] iError = new int[1];
    FileAttributes di = new FileAttributes();

    ApplyStat(sName, bHandle, iFlags, di, iError);
    if(iError[0] == 0)
    {
      PacketBuffer oResult = CreatePacket(105);
      oResult.RT(requestID);
      di.f(oResult, version); //attributes
      await SendSftpPacketAsync(oResult);
    }
    else
      await SendStatusAsync(requestID, iError[0]);
  }

  // sets the attributes of a file or handle
  protected internal async System.Threading.Tasks.Task SetAttributesAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sName = oPack.RP("UTF-8");
    bool bHandle = ReadPacketType(oPack) == 10;
    // Attributes are parsed in the layout of the negotiated version.
    FileAttributes di = new FileAttributes(oPack, version);
    int[] iError = new int[1];

    WriteAttributes(sName, bHandle, di, iError);
    await SendStatusAsync(requestID, iError[0]);
  }

  // creates a directory
  protected internal async System.Threading.Tasks.Task CreateDirectoryAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sDir = oPack.RP("UTF-8");
    // The directory's attributes follow the path in the request, read in the negotiated version's
    // layout.
    FileAttributes di = new FileAttributes(oPack, version);
    int[] iError = new int[1];

    CreateDirectory(sDir, di, iError);
    await SendStatusAsync(requestID, iError[0]);
  }

  // renames a file
  protected internal async System.Threading.Tasks.Task RenameAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sName = oPack.RP("UTF-8");
    string sDir = oPack.RP("UTF-8");
    // The flags field exists only above version 3. Older clients get 0.
    int iFlags = 0;
    if(version > 3) 
    { iFlags = oPack.ob(); }

    int[] iError = new int[1];
    RenameFile(sName, sDir, iFlags, iError);
    await SendStatusAsync(requestID, iError[0]);
  }

  // removes a file by name
  protected internal async System.Threading.Tasks.Task RemoveDirectoryAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sName = oPack.RP("UTF-8");

    int[] iError = new int[1];
    // Delegates to RemoveDirectory, which runs the NotifyFileChecked callbacks around the local
    // removal.
    RemoveDirectory(sName, iError);
    await SendStatusAsync(requestID, iError[0]);
  }

  // removes a directory by name
  protected internal async System.Threading.Tasks.Task RemoveFileAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sName = oPack.RP("UTF-8");

    int[] iError = new int[1];
    // Delegates to VerifyDirectory, which runs the NotifyRemove callbacks around its local check.
    VerifyDirectory(sName, iError);
    await SendStatusAsync(requestID, iError[0]);
  }

  // opens a file
  protected internal async System.Threading.Tasks.Task OpenFileAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sName = oPack.RP("UTF-8");
    int nAccess = 0;
    // The access field appears only from version 5. Earlier requests pass 0 for nAccess.
    if(version >= 5)
    { nAccess = oPack.ob(); }
    int nFlags = oPack.ob();
    FileAttributes di = new FileAttributes(oPack, version);
    int[] iError = new int[1];
    string[] sResult = new string[]{""};

    OpenFile(sName, nAccess, nFlags, di, sResult, iError);
    if(iError[0] == 0)
    {
      PacketBuffer oResult = CreatePacket(102);
      oResult.RT(requestID);
      oResult.RC(sResult[0]);
      await SendSftpPacketAsync(oResult);
    }
    else
      await SendStatusAsync(requestID, iError[0]);
  }
  
  // reads from an open file
  protected internal async System.Threading.Tasks.Task ReadFileAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sHandle = oPack.od();
    long lngLocation = oPack.oy();
    int nLength = oPack.ob();
    int[] iError = new int[1];
    // A negative length is rejected with status 5 before any buffer is allocated.
    if(nLength < 0)
    {
      await SendStatusAsync(requestID, 5);
      return;
    }
    // The buffer is sized to the data left in a local file, so a short read near the end of a file
    // does not allocate the full request.
    byte[] buffer = new byte[GetReadBufferLength(sHandle, lngLocation, nLength)];

    int nRead = ReadFile(sHandle, lngLocation, nLength, buffer, iError);
    if(iError[0] == 0)
    {
      PacketBuffer oResult = CreatePacket(103);
      oResult.RT(requestID);
      // Only the nRead bytes reported by ReadFile are sent, even if the buffer is larger.
      oResult.e(buffer, 0, nRead);
      await SendSftpPacketAsync(oResult);
    }
    else
      await SendStatusAsync(requestID, iError[0]);
  }

  // limits a read buffer to the data left in a local file
  private int GetReadBufferLength(string sHandle, long lngLocation, int nLength)
  {
    OpenFileHandle oInfo = FindHandle(sHandle);
    // Unknown handles and handles where V() or S() is true keep the requested length, and ReadFile
    // then reports the outcome.
    if(oInfo == null || oInfo.V() || oInfo.S())
      return nLength;
    long lRemaining = new PathInfo(oInfo.l()).g() - lngLocation;
    // Clamped to the range 0 up to the requested length. A 1000-byte file read at 900 for 4096
    // bytes gives 100; an offset past the end gives 0.
    return (int)System.Math.Max(0L, System.Math.Min((long)nLength, lRemaining));
  }

  // writes to an open file
  protected internal async System.Threading.Tasks.Task WriteFileAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sHandle = oPack.od();
    long lngLocation = oPack.oy();
    byte[] data = oPack.oK();
    int[] iError = new int[1];

    await WriteHandleAsync(sHandle, data, lngLocation, iError);
    // The status reply is sent whatever the write outcome, carrying iError[0].
    await SendStatusAsync(requestID, iError[0]);
  }

  // returns the result of a file hash request
  protected internal async System.Threading.Tasks.Task CheckFileHashAsync(PacketBuffer oPack)
  {
    int requestID = oPack.ob();
    string sExtension = oPack.od();
    PacketBuffer oResult = null;
    // Four extension names are handled. The "md5" ones use a quick-check hash, the "check-file"
    // ones use block hashes, and the "-handle" variants name an open handle instead of a path.
    if(sExtension.Equals("check-file-handle") || sExtension.Equals("check-file-name") ||
      sExtension.Equals("md5-hash-handle") || sExtension.Equals("md5-hash"))
    {
      string sAlgorithm = "";
      string sTarget = oPack.od();
      string sPath = "";
      bool bMd5 = sExtension.Equals("md5-hash-handle") || sExtension.Equals("md5-hash");
      bool bHandle = sExtension.Equals("check-file-handle") || sExtension.Equals("md5-hash-handle");
      long lFileSize = 0;
      if(bHandle)
      {
        OpenFileHandle oInfo = FindHandle(sTarget);
        // A missing handle gets status 9. A handle where V() is true gets status 24.
        if(oInfo == null)
        {
          await SendStatusAsync(requestID, 9);
          return;
        }
        if(oInfo.V())
        {
          await SendStatusAsync(requestID, 24);
          return;
        }
        sPath = oInfo.l();
        lFileSize = new PathInfo(sPath).g();
      }
      else
      {
        // The path is resolved as a client path first, then mapped onto the local directory.
        sPath = ResolveLocalPath(ResolveRemotePath(sTarget));
        PathInfo oPath = new PathInfo(sPath);
        if(oPath.Z())
        {
          await SendStatusAsync(requestID, 24);
          return;
        }
        if(!oPath.a())
        {
          await SendStatusAsync(requestID, 10);
          return;
        }
        lFileSize = oPath.g();
      }

      if(bMd5)
      {
        sAlgorithm = "md5";
      }
      else
      {
        // Takes the first proposed entry that occurs in the supported-list string. A proposal of
        // "sha512,sha1" picks "sha512".
        string[] sAlgs = FileHelper.VV(oPack.od(), ",");
        for(int i = 0; i < sAlgs.Length; i++)
        {
          if("sha256,sha224,sha384,sha512,sha1,md5".IndexOf(sAlgs[i], StringComparison.Ordinal) >= 0)
          {
            sAlgorithm = sAlgs[i];
            break;
          }
        }
      }
      if(sAlgorithm.Length == 0)
      {
        pendingText = "Unsupported hash algorithms proposed. Supported hash algorithms: sha256,sha224,sha384,sha512,sha1,md5";
        await SendStatusAsync(requestID, 4);
        return;
      }

      long lStart = oPack.oy();
      long lLength = oPack.oy();
      // A length of 0 means up to the end of the file. A 1000-byte file starting at 200 hashes 800
      // bytes.
      if(lLength == 0) lLength = lFileSize - lStart;
      // Ranges reaching past the end of the file are refused with status 4 and an explanatory
      // message.
      if(lStart + lLength > lFileSize)
      {
        pendingText = "Hash data more than file size.";
        await SendStatusAsync(requestID, 4);
        return;
      }

      HashCalculator oHash = new HashCalculator();
      if(bMd5)
      {
        string sQuickHash = oPack.od();
        // An empty file cannot be quick-checked and is answered with status code 8.
        if(lFileSize == 0)
        {
          await SendStatusAsync(requestID, 8);
          return;
        }
        // The quick check covers the first 2048 bytes, or the whole file if smaller. Hashing
        // failures are swallowed so a reply is still sent.
        int nQuickLength = lFileSize < 2048 ? (int)lFileSize : 2048;
        try
        {
          oHash.y(await PathUtil.x(sPath, 0L, nQuickLength, sAlgorithm));
        }
        catch(Exception) {}
        // The requested range is hashed only when the client's quick hash matches. Otherwise f()
        // is called on the calculator instead.
        if(sQuickHash.Equals(oHash.l()))
        {
          try
          {
            oHash.K(await PathUtil.x(sPath, lStart, lLength, sAlgorithm));
          }
          catch(Exception) {}
        }
        else
        {
          oHash.f();
        }
        oResult = CreatePacket(201);
        oResult.RT(requestID);
        oResult.RC("md5-hash");
        oResult.RC(oHash.l());
      }
      else
      {
        int nBlockSize = oPack.ob();
        try
        {
          // Block count is rounded up, and a block size of 0 hashes the whole range as one block.
          // A 10000-byte range with 4096-byte blocks gives 3 blocks.
          int nBlocks = nBlockSize == 0 ? 1 : (int)((lLength + nBlockSize - 1L) / nBlockSize);
          for(int i = 0; i < nBlocks; i++)
          {
            // The last block takes the remaining length. In the example above it covers 10000 -
            // 2*4096 = 1808 bytes.
            if(i == nBlocks - 1)
            {
              oHash.y(await PathUtil.x(sPath, lStart + (long)i * nBlockSize, lLength - (long)i * nBlockSize, sAlgorithm));
            }
            else
            {
              oHash.y(await PathUtil.x(sPath, lStart + (long)i * nBlockSize, nBlockSize, sAlgorithm));
            }
          }
        }
        catch(Exception) {}
        oResult = CreatePacket(201);
        oResult.RT(requestID);
        oResult.RC(sAlgorithm);
        oResult.j(oHash.C());
      }
    }
    else
    {
      // Unknown extension names get status code 8 and no reply packet.
      await SendStatusAsync(requestID, 8);
      return;
    }
    await SendSftpPacketAsync(oResult);
  }

  protected internal override FileEntry CreateTransferEntry(KeyExchangeAlgorithm oControl, string sChannel, string sChannelPrivateID)
  {
    // When FileHelper.ES holds for rootPath the base class creates the entry. Otherwise a
    // FileDownloader is set up with 4096, maxVersion and a value derived from host.j().
    if(FileHelper.ES(rootPath))
    {
      return base.CreateTransferEntry(oControl, sChannel, sChannelPrivateID);
    }
    else
    { 
      FileDownloader SFTPPacketStreamer = new FileDownloader(oControl, sChannel, sChannelPrivateID);
      SFTPPacketStreamer.x(4096);
      SFTPPacketStreamer.g(this.maxVersion);
      SFTPPacketStreamer.f(FileHelper.Eq(host.j()));
      return SFTPPacketStreamer;
    }
  }

  protected internal override async System.Threading.Tasks.Task CloseChannelAsync(FileEntry pPacketStreamer)
  { 
    // Clearing rootPath stops later payloads from being routed to the SFTP parser and makes
    // GetRootEntry return null.
    if(FileHelper.Vk(rootPath, pPacketStreamer.m())) rootPath= "";
    await base.CloseChannelAsync(pPacketStreamer);
  }

  protected internal override async System.Threading.Tasks.Task ProcessChannelPayloadAsync(FileEntry pPacketStreamer, PacketBuffer oPack)
  {
    // rootPath must not be null here. Data for any other channel goes to the base class.
    if(rootPath.Equals(pPacketStreamer.m()))
    {
      await ReceiveBytesAsync(oPack.oK());
    }
    else
    {
      await base.ProcessChannelPayloadAsync(pPacketStreamer, oPack);
    }
  }

  // Copies the input bytes to the output bytes starting at srcIndex in input and 
  // destIndex in output, copying no more than count bytes.  
  // The number of bytes copied is returned.
  private int CopyBytes(byte[] iInput, int pInputIndex, byte[] iOutput, int pOutputIndex, int pCount)
  {
    // Clamps only to the bytes left in the input. Callers keep the output large enough.
    pCount= System.Math.Min((iInput.Length-pInputIndex), pCount);   
    Array.Copy(iInput, pInputIndex, iOutput, pOutputIndex, pCount);
    return pCount;
  }

  // Receives channel data for the SFTP subsystem.
  protected internal async System.Threading.Tasks.Task ReceiveBytesAsync(byte[] ptrInBuffer)
  {
    await ParseBytesAsync(ptrInBuffer);
  }

  // Splits the incoming data into length-prefixed packets and dispatches them.
  protected internal async System.Threading.Tasks.Task ParseBytesAsync(byte[] ptrInBuffer)
  {
    int remaining = ptrInBuffer.Length;
    int offset = 0;
    int count = 0;
    while(remaining > 0)
    {
      // State 0 collects the length prefix, possibly across calls. Example: a 6-byte chunk 00 00
      // 00 05 01 02 completes the length 5, stores 2 body bytes, and waits for 3 more.
      if(readState == 0)
      {
        count = System.Math.Min(remaining, 4 - lengthBytesRead);
        offset += CopyBytes(ptrInBuffer, offset, lengthBuffer, lengthBytesRead, count);
        lengthBytesRead += count;
        remaining -= count;
        if(lengthBytesRead >= 4)
        {
          packetLength = FileHelper.Vh(lengthBuffer, 0);
          // A zero or negative length aborts parsing with an exception after clearing the partial
          // prefix count.
          if(packetLength <= 0)
          {
            lengthBytesRead = 0;
            throw new System.IO.InvalidDataException("Invalid SFTP packet length: " + packetLength + ".");
          }
          packetBytesRead = 0;
          readState = 1;
        }
      }
      else
      {
        count = System.Math.Min(remaining, packetLength - packetBytesRead);
        if(packetBytesRead + count > packetBuffer.Length)
        {
          // Grows to at least the bytes needed, doubling where possible but never past
          // packetLength. A 10000-byte packet grows the 4096-byte buffer to 8192, then to 10000.
          Array.Resize(ref packetBuffer, System.Math.Min(packetLength, System.Math.Max(packetBytesRead + count, packetBuffer.Length * 2)));
        }
        offset += CopyBytes(ptrInBuffer, offset, packetBuffer, packetBytesRead, count);
        packetBytesRead += count;
        remaining -= count;
        if(packetBytesRead == packetLength)
        {
          PacketBuffer oPack = new PacketBuffer(packetBuffer, 0, packetLength);
          // State is reset before dispatch. Dispatch is awaited, so the bytes left in this chunk
          // are parsed only after the current packet is handled.
          oPack.Z();
          lengthBytesRead = 0;
          readState = 0;
          await DispatchPacketAsync(oPack);
        }
      }
    }
  }

  // Adds a handle to the structures.
  private void AddHandle(OpenFileHandle oInfo)
  {
    // The table key is read back from the handle after the generated name is assigned.
    oInfo.p(NextHandleId());
    ChannelDictionary.p(handles, oInfo.C(), oInfo);
  }

  // Adds a handle with a custom name.
  private void AddHandle(OpenFileHandle oInfo, string sCustomHandle)
  {
    // Used when the host or OpenFile has already chosen the handle name.
    oInfo.p(sCustomHandle);
    ChannelDictionary.p(handles, oInfo.C(), oInfo);
  }

  // Returns an existing handle info.
  protected internal OpenFileHandle FindHandle(string sHandle)
  {
    // Callers treat a null result as an unknown handle and answer with code 9.
    return (OpenFileHandle)ChannelDictionary.d(handles, sHandle);
  }

  // Closes the handle opened on the given path.
  public bool CloseHandleByPath(string sHandle)
  {
    // Matches each entry's l() value against the argument and stops at the first match. True means
    // y() succeeded on it; the entry stays in the table.
    IEnumerator keys = ChannelDictionary.I(handles);
    OpenFileHandle oInfo;
    while(keys.MoveNext())
    {
      oInfo= (OpenFileHandle)ChannelDictionary.d(handles, keys.Current);
      if(oInfo.l().Equals(sHandle))
      {
        try
        {
          oInfo.y();
          return true;
        }
        catch(Exception) { break ; } 
      }
    }
    return false;
  }

  // Removes a handle from the structures.
  private void RemoveHandle(OpenFileHandle oInfo)
  {
    // Removes only the table entry. Callers release the handle themselves first.
    handles.Remove(oInfo.C());
  }

  // Clears all handles.
  private void CloseAllHandles()
  {
    // The first y() that throws ends the loop, leaving later handles untouched. The table is
    // cleared either way.
    IEnumerator keys = ChannelDictionary.I(handles);
    try
    {
      while(keys.MoveNext())
      {
        string sKey = (string)keys.Current;
        OpenFileHandle oInfo= (OpenFileHandle)ChannelDictionary.d(handles, sKey);
        oInfo.y();
      }
    }
    catch(Exception) {}
    handles.Clear();
  }


  // converts sPath to an absolute path.
  protected internal string ResolveRemotePath(string sPath)
  {
    // Relative paths are joined onto the remote directory, then normalised with PathUtil.e.
    if(!PathUtil.b(sPath))
    {
      sPath = PathUtil.h(BuildPromptString(), sPath, true);
    }
    sPath = PathUtil.e(sPath);
    // With restricted set, a path that PathUtil.C flags against the remote directory is replaced
    // by the remote directory itself.
    if(restricted && PathUtil.C(sPath, BuildPromptString()))
    { sPath = BuildPromptString(); }

    return PathUtil.e(sPath);
  }

  // Converts a user path to a system path...
  protected internal string ResolveLocalPath(string sPath)
  {
    // Same joining and restriction as ResolveRemotePath but without normalisation. The result is
    // then combined with the current (local) directory.
    if(!PathUtil.b(sPath))
    {
      sPath = PathUtil.h(BuildPromptString(), sPath, true);
    }

    if(restricted && PathUtil.C(sPath, BuildPromptString()))
    { sPath = BuildPromptString(); }

    return PathUtil.h(GetLocale(), sPath);
  }

  public override void ReportError(SftpException e)
  {
    // Without a host the error is dropped.
    if(host != null)
    { host.Q(GetConnectionId(), e.m(), e.q());}
  }

  public override async System.Threading.Tasks.Task SendChannelStatusAsync(int code, string message)
  {
    // Every open handle is released before the base class sends the channel status.
    CloseAllHandles();
    await base.SendChannelStatusAsync(code, message);
  }

  protected internal override void ForwardAuthRequest(
    string sFile, string name, string bIName,
    string owner, bool[] bDir, bool[] bFile, 
    string[] fileType, string permissions)
  {
    // The host fills sFileType[0]. bDir must hold at least one element because it is read after
    // the callback.
    string[] sFileType = new string[]{""};
    if(host != null)
    { 
      host.X(GetConnectionId(), sFile, name, bIName, owner, bDir, bFile, fileType, sFileType, permissions ); 
    }
    // When bDir[0] is true after the host call, the host's sFileType[0] becomes the remote
    // directory and sFile is stored as the host name.
    if(bDir[0])
    { 
      SetRemoteDirectory(sFileType[0]);
      SetBannerText(sFile);
    }
  }

  public void ResolveAndReport(string sDir, int iFlags, string[] iItems, string[] sResult, int[] iError)
  {
    // Compose items are merged into the path by PathUtil.b before it is resolved. sResult[0] is
    // preset so the host may overwrite it.
    sDir = ResolveRemotePath(PathUtil.b(sDir, iItems));
    sResult[0] = sDir;

    NotifyListDirectory(GetConnectionId(), GetHostName(), sDir, iFlags, sResult, iError);
  }
  
  // gets the file attributes for the specified file
  public void ApplyStat(string sName, bool bIsHandle, int nBufferLength, FileAttributes di, int[] iError)
  {
    string sSysPath = null;
    // Handle requests use the handle's stored h() path, and an unknown handle returns code 9 at
    // once, without any callback.
    if(bIsHandle)
    {
      OpenFileHandle oInfo= FindHandle(sName);
      if(oInfo == null)
      {
        iError[0] = 9;
        return;
      }
      sSysPath = oInfo.h();
    }
    else
    {
      sSysPath = ResolveRemotePath(sName);
    }
      
    if(this.HasCurrentDirectory())
    {
      try
      {
        string result = ResolveLocalPath(sSysPath);
        // A failed local lookup sets code 2, but NotifyStat still runs and may change the result.
        if(!PathUtil.n(result, di, this.version, this.followSymlinks))
        {
          iError[0] = 2;
        }
      }
      catch(SftpException fx)
      {
        iError[0] = 2;
        this.ReportError(fx);
      }
    }
    // Cleared so a long name left by an earlier request is not reused.
    lastPath= "";
    NotifyStat(GetConnectionId(), this.GetHostName(), sSysPath, nBufferLength, di, iError);
    // Runs after the host callback, so type bits reflect any attributes the host changed.
    this.SetTypeBits(di);
  }

  //sets the file attributes for the specified file
  public void WriteAttributes(string sName, bool bHandle, FileAttributes di, int[] iError)
  {
    string sSysPath = null;
    if(bHandle)
    {
      OpenFileHandle oInfo = FindHandle(sName);
      if(oInfo == null)
      {
        iError[0] = 9;
        return;
      }
      // When e() is false for the handle, the attributes are handed to it through g(di), and no
      // callbacks or local changes happen now.
      if(!oInfo.e())
      { 
        oInfo.g(di);
        return;
      }
      sSysPath = oInfo.h();
    }
    else
    {
      sSysPath = ResolveRemotePath(sName);
    }
 
    // A non-zero code from the pre-callback cancels the change. The post-callback sees the local
    // result in iError.
    NotifyAttributes(GetConnectionId(), this.GetHostName(), sSysPath, di, true, iError);
    if(iError[0] != 0)
      return;
    ApplyLocalAttributes(di, iError, sSysPath);
    NotifyAttributes(GetConnectionId(), this.GetHostName(), sSysPath, di, false, iError);
  }

  // sets the file attributes on the local file
  private void ApplyLocalAttributes(FileAttributes di, int[] iError, string sSysPath)
  {
    // Does nothing without a current directory. A path error becomes code 2; any other failure
    // becomes code 4, reported as SftpException 2003.
    if(this.HasCurrentDirectory())
    {
      try
      {
        string result = ResolveLocalPath(sSysPath);
        PathUtil.y(result, di);
      }
      catch(SftpException e)
      {
        iError[0] = 2;
        this.ReportError(e);
      }
      catch(Exception exc)
      {
        iError[0] = 4;
        string excMessage= exc.Message; 
        this.ReportError(new SftpException(2003, excMessage));
      }
    }
  }

  // creates a directory
  public void CreateDirectory(string sName, FileAttributes di, int[] iError)
  {
    string sSysPath = ResolveRemotePath(sName);
    // A non-zero code from the pre-callback stops the creation before any local work.
    NotifyDirectory(GetConnectionId(), this.GetHostName(), sSysPath, di, true, iError);
    if(iError[0] != 0)
      return;
    if(this.HasCurrentDirectory())
    {
      try
      {
        PathInfo oDir = new PathInfo(ResolveLocalPath(sSysPath));
        oDir.y(true);
        // The new directory's attributes are applied through WriteAttributes with the
        // already-resolved path, which is absolute and resolves to itself.
        WriteAttributes(sSysPath, false, di, iError);
      }
      catch(Exception io)
      {
        string excMsg = ("Could not create directory \""+ sSysPath+ "\": "+ SftpException.V(io));
        iError[0] = 2;
        c(2002, excMsg);
      }
    }
    // Runs whether or not local creation succeeded, so the host sees the final code.
    NotifyDirectory(GetConnectionId(), this.GetHostName(), sSysPath, di, false, iError);
  }

 // removes a directory
  public void VerifyDirectory(string sName, int[] iError)
  {
    string sSysPath = ResolveRemotePath(sName);
    // A non-zero code from the pre-callback stops the work before any local check.
    NotifyRemove(GetConnectionId(), this.GetHostName(), sSysPath, true, iError);
    if(iError[0] != 0)
      return;
    if(this.HasCurrentDirectory())
    {
      try
      {
        string result = ResolveLocalPath(sSysPath);
        PathInfo Da = new PathInfo(result);
        // Code 22 is set when d() is false for the local path. The post-callback still runs.
        if (!Da.d())
          iError[0] = 22;
      }
      catch(SftpException e)
      {
        iError[0] = 2;
        this.ReportError(e);
      }
    }
    NotifyRemove(GetConnectionId(), this.GetHostName(), sSysPath, false, iError);
  }

  // opens a directory for listing
  public void OpenDirectory(string sName, string[] sResult, int[] iError)
  {
    try
    {
      sName = ResolveRemotePath(sName);
      // Names left from an earlier request are dropped before the host's pre-callback.
      SetChildNames(EmptyStrings);
      NotifyRemoveDirectory(GetConnectionId(), this.GetHostName(), sName, true, iError);
      if(iError[0] != 0)
        return;

      OpenFileHandle oInfo = new OpenFileHandle(sName, true);
      if(this.HasCurrentDirectory())
      {
        string sSysPath = this.ResolveLocalPath(sName);
        oInfo.a(sSysPath);
        // The listing flag passed to X is 0 when listAll is true and 1 otherwise.
        iError[0] = oInfo.X(0, listAll?0: 1, null, version);
      }
      else
      {
        oInfo.g();
      }
      // Reset just before the post-callback, so only names the host sets during it replace the
      // local listing.
      childNamesSet = false;
      NotifyRemoveDirectory(GetConnectionId(), this.GetHostName(), sName, false, iError);
      if(iError[0] == 0)
      {
        if(childNamesSet)
        {
          oInfo.d(GetChildNames()); 
          oInfo.g(); 
        }
        // Directory handles always get a generated name.
        AddHandle(oInfo);
        SetChildNames(EmptyStrings);
        sResult[0] = oInfo.C();
      }
    }
    catch(SftpException e)
    {
      iError[0] = 4;
      SetLastErrorMessage(e.q());
      c(e.m(), e.q());
    }
    catch(Exception exc)
    {
      string excMsg = ("Could not get directory listing: " + SftpException.V(exc));
      iError[0] = 4;
      SetLastErrorMessage(excMsg);
      c(-1, excMsg);
    }
  }
 
  // returns the next entry of an open directory
  public void ReadDirectory(string sName, string[] sResult, FileAttributes di, int[] iError)
  {
    OpenFileHandle iHandle= FindHandle(sName);

    // Code 9 is set when the handle is unknown or V() is false for it.
    if(iHandle == null || !iHandle.V())
      iError[0] = 9;
    else if(iHandle.e(sResult, di, followSymlinks)) 
    {
      // Each entry's attributes come from ApplyStat on the entry name joined to the handle's h()
      // path. An exhausted listing sets code 1.
      string sName2 = PathUtil.h(iHandle.h(), sResult[0], true);
      ApplyStat(sName2, false, 0, di, iError);
      SetTypeBits(di);
    }
    else 
    {
      iError[0] = 1;
    }
  }

  // opens a file
  public void OpenFile(string sName, int nAccess, int nBufferLength,
    FileAttributes di, string[] sResult, int[] iError)
  {
    OpenFileHandle oInfo = null;
    // Records a() for the local path before the open. The cleanup in finally uses it.
    bool isCreate = true;
    try
    {
      string sSysPath = ResolveRemotePath(sName);
      // The host may cancel the open, or supply a handle name in sResult[0] during the
      // pre-callback.
      NotifyOpenFile(GetConnectionId(), this.GetHostName(), sSysPath, nAccess, nBufferLength, di, sResult, true, iError);
      if(iError[0] != 0)
        return;

      oInfo = new OpenFileHandle(sSysPath, false);
      if(this.HasCurrentDirectory())
      {
        string result = ResolveLocalPath(sSysPath);
        oInfo.a(result);
        isCreate = new PathInfo(result).a();
        iError[0] = oInfo.X(nAccess, nBufferLength, di, this.version);
        if(iError[0] == 0)
        {
          // When no name was supplied, a generated one is taken now so the post-callback sees the
          // final name.
          if(FileHelper.ES(sResult[0]))
            sResult[0] = this.NextHandleId();
          oInfo.p(sResult[0]);
        }     
      }
      else
      {
        oInfo.g();
      }
      NotifyOpenFile(GetConnectionId(), this.GetHostName(), sSysPath, nAccess, nBufferLength, di, sResult, false, iError);

      if(iError[0] == 0)
      {
        // A non-empty name registers the handle under it. Otherwise AddHandle generates one and
        // sResult[0] reports it.
        if(!FileHelper.ES(sResult[0]))
        {
          AddHandle(oInfo, sResult[0]);
        }
        else
        {
          this.AddHandle(oInfo);
          sResult[0] = oInfo.C();
        }
      }
    }
    catch(SftpException e)
    {
      iError[0] = 4;
      SetLastErrorMessage(e.q());
      c(e.m(), e.q());
    }
    catch(Exception err)
    {
      string errMsg = ("Could not open file: " + SftpException.V(err));
      SetLastErrorMessage(errMsg);
      iError[0] = 4;
      c(-1, errMsg);
    }
    finally
    {
      // On any error the handle is released. d() is called on its path only when a() was false
      // before the open and is true now.
      if(iError[0] != 0 && oInfo != null)
      {
        try
        {
          oInfo.y();
          PathInfo iTestPath= new PathInfo(oInfo.l());
          if(!isCreate && iTestPath.a()) iTestPath.d();
        }
        catch(Exception) {}
      }
    }
  }

  // closes a handle
  public void CloseHandle(string sHandle, int[] iError)
  {
    OpenFileHandle oInfo = FindHandle(sHandle);
    if(oInfo == null)
    { 
      iError[0] = 9;
      return;
    }
    // The handle is released before its K() attributes are applied, then removed. The host is
    // notified last with the path and handle name.
    oInfo.y();
    FileAttributes di = oInfo.K();
    if(di != null)
    { 
      ApplyLocalAttributes(di, iError, oInfo.h()); 
    }
    RemoveHandle(oInfo);
    NotifyRename(GetConnectionId(), this.GetHostName(), oInfo.h(), oInfo.C(), iError);
  }

  // reads from an open file
  public int ReadFile(string sHandle, long lngLocation, int nBufferLength, byte[] ptrOutBuffer, int[] iError)
  {
    // Reset first, so a later comparison shows whether the host replaced the data during
    // NotifyRead.
    responseData = GlobalSettings.X;
    OpenFileHandle oInfo = FindHandle(sHandle);
    // check invalid handle
    if(oInfo == null || oInfo.V()) 
    {
      iError[0] = 9;
      return 0;
    }

    int nActualLength = 0;
    byte[] result= null;

    // Handles where S() is true skip local reading. Their data can come only from the host through
    // SetResponseData.
    if(!oInfo.S())
    {
      if(!oInfo.i())
      {
        iError[0] = 9;
        return 0;
      }
      try
      {
        nActualLength = oInfo.C(ptrOutBuffer, lngLocation);
        // Zero bytes read means end of file, code 1. A partial read stores a trimmed copy: 60
        // bytes into a 100-byte buffer gives a 60-byte responseData.
        if(nActualLength == 0)
          iError[0] = 1;
        else
          responseData = nActualLength == ptrOutBuffer.Length? ptrOutBuffer : FileHelper.h(ptrOutBuffer, 0, nActualLength);
      }
      catch(System.IO.IOException err)
      {
        string errMsg= "Can't read from file \""+ oInfo.h() +"\": " + SftpException.V(err);
        c(305, errMsg);
        iError[0] = 4;
        SetLastErrorMessage(errMsg);
      }
    }

    result= responseData;

    NotifyRead(GetConnectionId(), this.GetHostName(), sHandle, lngLocation, nBufferLength, iError);
    // A replaced reference means the host supplied data. It is copied into the caller's buffer and
    // its length becomes the result.
    if(result != responseData)
    {
      nActualLength = responseData.Length;
      System.Array.Copy(responseData, 0, ptrOutBuffer, 0, nActualLength);
    }
    return nActualLength;
  }

  // writes to an open file
  public async System.Threading.Tasks.Task WriteHandleAsync(string sHandle, byte[] ptrInBuffer, long lngLocation, int[] iError)
  {
    // Stored so the host can inspect the written bytes through GetResponseData during its
    // callbacks.
    responseData = ptrInBuffer;
    OpenFileHandle oInfo = FindHandle(sHandle);
    // check invalid handle
    if(oInfo == null || oInfo.V()) 
    {
      iError[0] = 9;
      return;
    }
    // The pre-callback and local write happen only when S() is false. The post-callback runs in
    // every case past the handle check.
    if(!oInfo.S())
    {
      if(!oInfo.R())
      {
        iError[0] = 9;
        return;
      }
      this.NotifyWrite(GetConnectionId(), this.GetHostName(), sHandle, lngLocation, true, iError);
      if(iError[0] != 0)
        return;
      try
      {
        oInfo.h(ptrInBuffer, lngLocation);
      }
      catch(System.IO.IOException err)
      {
        string errMsg= "Can't write to file \""+ oInfo.h() +"\": " + SftpException.V(err);
        c(304, errMsg);
        iError[0] = 4;
        SetLastErrorMessage(errMsg);
      }
    }
    NotifyWrite(GetConnectionId(), this.GetHostName(), sHandle, lngLocation, false, iError);
  }

  // renames a file
  public void RenameFile(string sFromName, string sToName, int nOverwriteDest, int[] iError)
  {
    // Convert "name" to an absolute path...
    sFromName = ResolveRemotePath(sFromName);
    // Both names are resolved as client paths. The pre-callback later receives the local paths,
    // and the post-callback receives these.
    sToName = ResolveRemotePath(sToName);

    if(this.HasCurrentDirectory())
    {
      try
      {
        string sysFrom = ResolveLocalPath(sFromName);
        string sysTo = ResolveLocalPath(sToName);
        
        NotifyRenameFile(GetConnectionId(), this.GetHostName(), sysFrom, sysTo, nOverwriteDest, true, iError);
        if(iError[0] != 0) return;  // abort

        PathInfo oFromPath = new PathInfo(sysFrom);
        // A false result from x() becomes code 4 with a message naming both client paths.
        if(!oFromPath.x(new PathInfo(sysTo)))
        {
          iError[0] = 4; //permission denied
          SetLastErrorMessage("Cannot rename file \""+ sFromName + "\" to \""+ sToName + "\".");
        }
      }
      catch(SftpException e)
      {
        iError[0] = 2;
        this.ReportError(e);
      }
    }
    NotifyRenameFile(GetConnectionId(), this.GetHostName(), sFromName, sToName, nOverwriteDest, false, iError);
  }

  // removes a file
  public void RemoveDirectory(string sName, int[] iError)
  {
    // Convert "name" to an absolute path...
    sName = ResolveRemotePath(sName);

    // A non-zero code from the pre-callback cancels the removal.
    NotifyFileChecked(GetConnectionId(), this.GetHostName(), sName, true, iError);
    if(iError[0] != 0)
      return;

    if(this.HasCurrentDirectory())
    {
      try
      {
        string syspath = ResolveLocalPath(sName);
        PathInfo oPath = new PathInfo(syspath);
        if(!oPath.d())
        { 
          // With closeOpenHandlesOnRemove set, a handle open on the path is closed and d() is
          // tried once more. Only a successful retry clears the error.
          if(closeOpenHandlesOnRemove && CloseHandleByPath(syspath) && oPath.d())
            iError[0] = 0;
          else 
            iError[0] = 4; // permission denied
        }
      }
      catch(SftpException e)
      {
        iError[0] = 4;
        SetLastErrorMessage(e.q());
        this.ReportError(e);
      }
    }
    NotifyFileChecked(GetConnectionId(), this.GetHostName(), sName, false, iError);
  }

  /// <summary>
  /// Each Notify* method calls the host only when one is attached. Without a host, iError keeps the
  /// code the caller already stored.
  /// </summary>
  protected internal void NotifyListDirectory(string fCID, string sFile, string name, int nFlag, string[] sResult, int[] iError)
  {
    if(host != null)
    { host.k(fCID, sFile, name, nFlag, sResult, iError); }
  }

  protected internal void NotifyStat(string fCID, string sPair, string sName, int nAccess, FileAttributes hInfo, int[] iError)
  {
    if(host != null)
    { host.p(fCID, sPair, sName, nAccess, hInfo, iError); }
  }

  protected internal void NotifyAttributes(string fCID, string sPair, string sName, FileAttributes hInfo, bool bPre, int[] iError)
  {
    if(host != null)
    { host.d(fCID, sPair, sName, hInfo, bPre, iError); }
  }

  protected internal void NotifyDirectory(string fCID, string sPair, string sName, FileAttributes hInfo, bool bPre, int[] iError)
  {
    if(host != null)
    { host.a(fCID, sPair, sName, hInfo, bPre, iError); }
  }

  protected internal void NotifyRemove(string fCID, string sPair, string sName, bool bPre, int[] iError)
  {
    if(host != null)
    { host.Yo(fCID, sPair, sName, bPre, iError); }
  }

  protected internal void NotifyRemoveDirectory(string fCID, string sPair, string sName, bool bPre , int[] iError)
  {
    if(host != null)
    { host.Yc(fCID, sPair, sName, bPre , iError); }
  }

  protected internal void NotifyOpenFile(string fCID, string sPair, string sName, int nAccess, int nBufferLength,
    FileAttributes hInfo, string[] sResult, bool bPre, int[] iError)
  {
    // bPre separates the call before the local open from the one after it. sResult lets the host
    // read or set the handle name.
    if(host != null)
    { host.A(fCID, sPair, sName, nAccess, nBufferLength, hInfo, sResult, bPre, iError); }
  }

  protected internal void NotifyRename(string fCID, string sPair, string sName, string sHandle, int[] iError)
  {
    // Called from CloseHandle after the handle has been removed, with its path and handle name.
    if(host != null)
    { host.YY(fCID, sPair, sName, sHandle, iError); }
  }

  protected internal void NotifyRead(string fCID, string sPair, string sName, long lngLocation, int nBufferLength, int[] iError)
  {
    // The host may replace responseData here. ReadFile detects that by reference and copies the
    // new data out.
    if(host != null)
    { host.I(fCID, sPair, sName, lngLocation, nBufferLength, iError); }
  }

  protected internal void NotifyWrite(string fCID, string sPair, string sName, long lngLocation, bool bPre, int[] iError)
  {
    if(host != null)
    { host.r(fCID, sPair, sName, lngLocation, bPre, iError); }
  }

  protected internal void NotifyRenameFile(string fCID, string sPair, string sFromName, string sToName,
    int nOverwriteDest, bool bPre, int[] iError)
  {
    if(host != null)
    { host.A(fCID, sPair, sFromName, sToName, nOverwriteDest, bPre, iError); }
  }

  protected internal void NotifyFileChecked(string fCID, string sPair, string sName, bool bPre, int[] iError)
  {
    // Called in pairs by RemoveDirectory. A non-zero code from the first call stops the removal.
    if(host != null)
    { host.YW(fCID, sPair, sName, bPre, iError); }
  }
}
}
