using System;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// The one class here, besides server authentication, whose handler can feed a decision back to
  /// the component.
  /// </summary>
  public class SharefileFragmentCompleteEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The number of the fragment that was just completed.
    /// </summary>
/// <remarks>
    /// This returns a number corresponding to the index of the fragment just completed.
  /// </remarks>
    internal int _FragmentNumber;
    public int FragmentNumber {
      get { return _FragmentNumber; }
    }

    /// <summary>
    /// The total number of fragments created/parsed as part of this request.
    /// </summary>
/// <remarks>
    /// This returns the total number of file fragments processed as part of this transfer.
  /// </remarks>
    internal int _FragmentCount;
    /// <summary>
    /// Paired with FragmentNumber, this lets the host follow how far a fragmented transfer has got.
    /// </summary>
    public int FragmentCount {
      get { return _FragmentCount; }
    }

    /// <summary>
    /// This can be set to true to interrupt further fragments from being processed.
    /// </summary>
    internal bool _Interrupt;
    /// <summary>
    /// Starts false on a new instance, so a handler that never sets it lets the fragments go on;
    /// the component reads the value back after the handler returns.
    /// </summary>
    public bool Interrupt {
      get { return _Interrupt; }
      set { _Interrupt = value; }
    }

    
    public SharefileFragmentCompleteEventArgs(){}
  }
}
