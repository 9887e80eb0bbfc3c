/*
 * Declares a callback that receives a ConnectorAction describing a remote file action.
 */
namespace WelvoNor.Connectors;

public delegate void OnRemoteFileActionHandler(ConnectorAction action);
