using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Reports an error to the host as a code plus text, and both are read-only from outside the
  /// assembly.
  /// </summary>
  public class SharefileErrorEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// A code that indicates the nature of the error.
    /// </summary>
    internal int _ErrorCode;
    /// <summary>
    /// No range or meaning for the codes can be read from this class.
    /// </summary>
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    /// <summary>
    /// A description of the error.
    /// </summary>
/// <remarks>
  /// A description of the error.
  /// </remarks>
    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    
    public SharefileErrorEventArgs(){}
  }
}
