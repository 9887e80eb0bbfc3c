using System;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Byte counts are longs, so transfers above two gigabytes do not overflow.
  /// </summary>
  public class SharefileProgressEventArgs : EventArgs {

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
    /// The total number of bytes being transferred (if available).
    /// </summary>
    internal long _TotalBytes;
    /// <summary>
    /// The summary says this may be unavailable, so a handler should not divide by it before
    /// checking it.
    /// </summary>
    public long TotalBytes {
      get { return _TotalBytes; }
    }

    /// <summary>
    /// The percentage of the transfer that has been completed.
    /// </summary>
/// <remarks>
    /// PercentDone gives the percent of the data transferred.
  /// </remarks>
    internal int _PercentDone;
    /// <summary>
    /// Given as a ready-made value, so the handler need not compute it from the two byte counts.
    /// </summary>
    public int PercentDone {
      get { return _PercentDone; }
    }

    
    public SharefileProgressEventArgs(){}
  }
}
