using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Sends a piece of transferred content to the host together with how far the transfer has got.
  /// </summary>
  public class SharefileTransferEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The data channel generating the event (0:File Download,1-File Upload).
    /// </summary>
/// <remarks>
    /// Use this parameter to determine which data channel is generating the event.
  /// </remarks>
    internal int _Direction;
    public int Direction {
      get { return _Direction; }
    }

    /// <summary>
    /// The number of bytes transferred so far.
    /// </summary>
/// <remarks>
  /// BytesTransferred gives the number of bytes transferred so far.
  /// </remarks>
    internal long _BytesTransferred;
    public long BytesTransferred {
      get { return _BytesTransferred; }
    }

    /// <summary>
    /// The percentage of the transfer that has been completed (if available).
    /// </summary>
/// <remarks>
    /// PercentDone gives the percent of the transfer that has been completed.
  /// </remarks>
    internal int _PercentDone;
    public int PercentDone {
      get { return _PercentDone; }
    }

    /// <summary>
    /// The raw content bytes, which a handler can read without any charset decoding.
    /// </summary>
    internal byte[] _TextB;
    public byte[] TextB {
      get { return _TextB; }
    }

    /// <summary>
    /// RAW file content if available.
    /// </summary>
/// <remarks>
    /// The content of TextB, decoded as text using the current charset.
  /// </remarks>
    public string Text {
      // Decoded again on every read, so store the result in a local variable rather than reading
      // it many times, and use TextB for binary content.
      get { return SharedCore.TextEncoding.GetString(TextB, Charset); }
    }

    
    public SharefileTransferEventArgs(){}
  }
}
