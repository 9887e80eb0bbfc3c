using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Unlike the other classes it has no Charset field, since it holds no raw bytes to decode.
  /// </summary>
  public class SharefileAsyncCompletedEventArgs : EventArgs {

    /// <summary>
    /// The error code if any.
    /// </summary>
    internal int _ErrorCode;
    /// <summary>
    /// The summary says "if any", so a host should check this code before treating the work as
    /// successful.
    /// </summary>
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    /// <summary>
    /// The textual description if any.
    /// </summary>
/// <remarks>
  /// The description.
  /// </remarks>
    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    
    public SharefileAsyncCompletedEventArgs(){}
  }
}
