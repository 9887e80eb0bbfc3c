using System;
using System.ComponentModel;

namespace nsoftware.ZenleRix {
  /// <summary>
  /// The Oauth component gets an OAuth 2.0 access token for the cloud components.
  /// </summary>
  /// <remarks>
  /// <para>GetAuthorization returns the value of an Authorization header ("Bearer token") for the
  /// access token the component holds, getting a new one first when it has none or it has
  /// expired: by RefreshToken when one is set, else by the grant of ClientProfile (the
  /// authorization code through the user's browser and a listener on ReturnURL, or the device
  /// code, whose sign-in message the Log event tells).</para>
  /// </remarks>
  public class Oauth : System.ComponentModel.Component, App.Crypto.IOauthEvents, App.Crypto.IComponentConfig {

    #region Public Instance Methods

    /// <summary>
    /// Interferes with the primary functionality of the component.
    /// </summary>
    public string Config(string configurationString) {
      if (configurationString == "NodeID") {
        return App.Crypto.NodeInfo.GetNodeId();
      }
      else if (configurationString == "BuildInfo") {
        return "20.0.8223";
      }
      else if (configurationString == "MajorVersion") {
        return "20";
      }
      else if (configurationString == "LicenseInfo") {
        return App.Crypto.LicenseManager.GetLicenseInfo(12, typeof(Oauth), rtk, "");
      }
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.Config(configurationString);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
    }

    /// <summary>
    /// Gets the authorization string for the access token, getting a token first when needed.
    /// </summary>
    /// <remarks>
    /// A grant refused by the server throws ZenleRixOauthException with the server's error and
    /// description, and the HTTP status as its code.
    /// </remarks>
    public string GetAuthorization() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return this.obj.Authorize();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The access token returned by the authorization server.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The access token returned by the authorization server.")]
    public string AccessToken
    {
      get { try {
        return obj.GetAccessToken();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The scope of the access requested.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The scope of the access requested.")]
    public string AuthorizationScope
    {
      get { try {
        return obj.GetAuthorizationScope();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetAuthorizationScope(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The Id of the client assigned when registering the application.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The Id of the client assigned when registering the application.")]
    public string ClientId
    {
      get { try {
        return obj.GetClientId();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetClientId(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The grant used when there is neither a valid access token nor a refresh token.
    /// </summary>
    [DefaultValue(OauthClientProfiles.cpApplication)]
    [Category("Oauth")]
    [Description("The grant used when there is neither a valid access token nor a refresh token.")]
    public OauthClientProfiles ClientProfile
    {
      get { try {
        return (OauthClientProfiles) obj.GetClientProfile();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetClientProfile((int) value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The secret value for the client assigned when registering the application.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The secret value for the client assigned when registering the application.")]
    public string ClientSecret
    {
      get { try {
        return obj.GetClientSecret();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetClientSecret(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The refresh token exchanged for a new access token; a new one returned by the server replaces it.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The refresh token exchanged for a new access token; a new one returned by the server replaces it.")]
    public string RefreshToken
    {
      get { try {
        return obj.GetRefreshToken();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetRefreshToken(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The URL the authorization server sends the browser back to, on which the component listens.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The URL the authorization server sends the browser back to, on which the component listens.")]
    public string ReturnURL
    {
      get { try {
        return obj.GetReturnURL();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetReturnURL(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The URL of the authorization server.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The URL of the authorization server.")]
    public string ServerAuthURL
    {
      get { try {
        return obj.GetServerAuthURL();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetServerAuthURL(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// The URL of the token server.
    /// </summary>
    [DefaultValue("")]
    [Category("Oauth")]
    [Description("The URL of the token server.")]
    public string ServerTokenURL
    {
      get { try {
        return obj.GetServerTokenURL();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetServerTokenURL(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    /// <summary>
    /// A timeout for the component.
    /// </summary>
    [DefaultValue(60)]
    [Category("Oauth")]
    [Description("A timeout for the component.")]
    public int Timeout
    {
      get { try {
        return obj.GetTimeout();
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetTimeout(value);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }
    /// <summary>
    /// A set of properties related to firewall access.
    /// </summary>
    [Category("Oauth")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall
    {
      get { try {
        App.Crypto.FirewallSettings __v = obj.GetFirewall();
        return (__v == null) ? null : new Firewall(__v);
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
      set { try {
        obj.SetFirewall((value == null) ? null : value.Unwrap());
      }
      catch (App.Crypto.EngineException __ex) {
        throw new ZenleRixOauthException(__ex);
      }
 }
    }

    #endregion

    #region Events

    /// <summary>
    /// Fires once for each log message.
    /// </summary>
    [Description("Fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, OauthLogEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        OauthLogEventArgs e = new OauthLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          OnLog(this, e);
        }
        catch (Exception ex) {
          obj.RaiseEventError(new App.Crypto.EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message));
        }
      }
    }

    #endregion

    #region ZenleRix Internal Implementation

    // Managing license
    private string rtk;
    private bool rtk_pass;
    /// <summary>
    /// Runs the license check for this component. When the check fails, the message goes to
    /// ShowTrialDialog and rtk_pass is still set, so the check is not repeated on later calls.
    /// </summary>
    private void DoLicenseCheck() {

      try {
        App.Crypto.LicenseManager.CheckLicense(12, typeof(Oauth), this.rtk);
      }
      catch (App.Crypto.LicenseException dlx) {
        string caption = "ZenleRix 2020 (Oauth)";
        string message = dlx.Message;
        ShowTrialDialog(message, caption);
        rtk_pass = true;
      }

    }
    void ShowTrialDialog(string error, string title)
    {
    }
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Category("Oauth")]
    public string RuntimeLicense {
      get {
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
        try {
          int warn = 0;
          rtk = App.Crypto.LicenseManager.GetRuntimeLicense(12, typeof(Oauth), ref warn);
        }
        catch (Exception) {
        }
        if (rtk != null) {
          return rtk;
        }
        return "";
      }
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-") {
          rtk = null;
        }
      }
    }

    private App.Crypto.OauthClient obj;
    private object syncObj;
    object uiContext;
    public Oauth() : this("") {
    }
    public Oauth(object context) : this("") {
      uiContext = context;
    }

    public Oauth(string rtk) {
      try {
        this.syncObj = new object();
        this.obj = new App.Crypto.OauthClient(this, this.syncObj);
        this.obj.SetClientProfile((int) OauthClientProfiles.cpApplication);
        this.obj.SetTimeout(60);
      }
      catch (App.Crypto.EngineException e) {
      }
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        this.rtk_pass = true;
      }
    }

    // Manage lifetime
    void MyDispose() {
      this.obj.Dispose();
    }
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

  #endregion

  }

}
