/*
 * Error callback that gets the path, connector and HTTP status, with checkout info passed by ref
 * so a handler can replace it.
 */
namespace WelvoNor.Connectors;

public delegate void OnRemoteFileErrorHandler(string fileSpec, ref FileCheckoutInfo checkoutInfo, Connector conn, int httpError);
