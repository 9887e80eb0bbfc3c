using System;

namespace nsoftware.ZenleRix {
  /// <summary>
  /// The grant the Oauth component runs when it holds neither a valid access token nor a refresh
  /// token; the numbers are the engine's profiles.
  /// </summary>
  public enum OauthClientProfiles { cpApplication = 0, cpDevice = 1 };

  public class OauthLogEventArgs : System.EventArgs {
    internal string Charset;
    internal int _LogLevel;
    public int LogLevel { get { return _LogLevel; } }
    internal string _Message;
    public string Message { get { return _Message; } }
    internal string _LogType;
    public string LogType { get { return _LogType; } }
  }

  public class ZenleRixOauthException : ZenleRixException {
    public ZenleRixOauthException() { }
    public ZenleRixOauthException(string msg) : base(msg) { }
    public ZenleRixOauthException(string msg, Exception e) : base(msg, e) { }
    internal ZenleRixOauthException(App.Crypto.EngineException e) : base(e) { }
  }
}
