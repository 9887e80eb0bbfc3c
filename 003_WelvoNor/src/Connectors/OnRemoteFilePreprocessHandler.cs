/*
 * Preprocess callback that gets the path, with checkout info passed by ref so a handler can
 * replace the caller's value.
 */
namespace WelvoNor.Connectors;

public delegate void OnRemoteFilePreprocessHandler(string fileSpec, ref FileCheckoutInfo checkoutInfo);
