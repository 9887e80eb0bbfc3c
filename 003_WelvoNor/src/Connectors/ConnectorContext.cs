/*
 * Borrows a connector from ConnectorManager for the length of a using block. Dispose clears its
 * UserObject and returns it to the manager. If no connector could be taken, Connector stays null
 * and Dispose does nothing.
 */
using System;

namespace WelvoNor.Connectors;

public class ConnectorContext : IDisposable
{
    private ConnectorManager _connectorManager { get; }

    public Connector Connector { get; }

    public ConnectorContext(ConnectorManager connectorManager)
    {
        _connectorManager = connectorManager;
        if (_connectorManager.GetConnector(out Connector connector))
        {
            Connector = connector;
        }
    }

    public void Dispose()
    {
        if (Connector == null)
        {
            return;
        }
        Connector.UserObject = null;
        _connectorManager.PutConnector(Connector);
    }
}
