using System;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Matches the EndTransfer event and uses the same direction codes.
  /// </summary>
  public class SharefileStartTransferEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The data channel generating the event (0:File Download above fast transfer limit, 1-File Upload).
    /// </summary>
/// <remarks>
    /// Use this parameter to determine which data channel is generating the event.
  /// </remarks>
    internal int _Direction;
    public int Direction {
      get { return _Direction; }
    }

    
    public SharefileStartTransferEventArgs(){}
  }
}
