using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Carries one handshake message for the host's diagnostics.
  /// </summary>
  public class SharefileSSLStatusEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The message that was received from the server.
    /// </summary>
/// <remarks>
  /// A message received during the authentication handshake.
  /// </remarks>
    internal string _Message;
    public string Message {
      get { return _Message; }
    }

    
    public SharefileSSLStatusEventArgs(){}
  }
}
