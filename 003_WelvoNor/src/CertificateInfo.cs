namespace WelvoNor
{
    /// <summary>
    /// The server certificate reported back in a WDAPIResult when a connection asks the user to
    /// accept it. Nothing fills or reads it yet; its members come with the connectors that do.
    /// </summary>
    public class CertificateInfo
    {
    }
}
