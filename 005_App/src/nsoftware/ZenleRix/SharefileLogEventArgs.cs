using System;
using SharedCore;

namespace nsoftware.ZenleRix {

  /// <summary>
  /// Carries one log line: a level, the text, and a loose category tag.
  /// </summary>
  public class SharefileLogEventArgs : EventArgs {

    internal string Charset;

    /// <summary>
    /// The level of the log message.
    /// </summary>
/// <remarks>
    /// This indicates the message type or level of importance.
  /// </remarks>
    internal int _LogLevel;
    public int LogLevel {
      get { return _LogLevel; }
    }

    /// <summary>
    /// The log message.
    /// </summary>
/// <remarks>
  /// The log message will contain the text of the message, which may or may not indicate the specific log
  /// message type.
  /// </remarks>
    internal string _Message;
    public string Message {
      get { return _Message; }
    }

    /// <summary>
    /// Roughly indicates the category for the log message being passed.
    /// </summary>
/// <remarks>
    /// This parameter contains an informational description of the log and can be ignored. The value may
    /// correspond to function names, method calls, log types and other identifying information. The primary
    /// goal for this parameter is for component debugging.
  /// </remarks>
    internal string _LogType;
    /// <summary>
    /// Free-form category text, so host code should not rely on its exact values.
    /// </summary>
    public string LogType {
      get { return _LogType; }
    }

    
    public SharefileLogEventArgs(){}
  }
}
