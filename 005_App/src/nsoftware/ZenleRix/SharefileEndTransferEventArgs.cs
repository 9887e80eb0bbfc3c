using System;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Carries only the channel that finished; the host reads it and the public API gives no way to
  /// change it.
  /// </summary>
  public class SharefileEndTransferEventArgs : EventArgs {

    /// <summary>
    /// Not read anywhere in this class; the other event classes use the same field to decode raw
    /// bytes into text.
    /// </summary>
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

    
    public SharefileEndTransferEventArgs(){}
  }
}
