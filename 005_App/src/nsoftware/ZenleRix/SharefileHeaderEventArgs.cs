using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// One instance per received response header, so a header that comes more than once gives one
  /// event per occurrence.
  /// </summary>
  public class SharefileHeaderEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The name of the header in lower case.
    /// </summary>
/// <remarks>
  /// The name of the header that has been received. Note that the name is fixed to lower case for ease of use.
  /// </remarks>
    internal string _Field;
    /// <summary>
    /// Compare this value with lower-case names, because the summary states the name is fixed to
    /// lower case.
    /// </summary>
    public string Field {
      get { return _Field; }
    }

    /// <summary>
    /// Contains the header value.
    /// </summary>
/// <remarks>
  /// Contains the value of the header that has been received.
  /// </remarks>
    internal string _Value;
    public string Value {
      get { return _Value; }
    }

    
    public SharefileHeaderEventArgs(){}
  }
}
