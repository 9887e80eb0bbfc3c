namespace WelvoNor.Connectors
{
    public class ConnectorAction
    {
        public ConnectorActionType Type { get; set; }
        public ConnectorFileInfo RemoteFileInfo { get; set; }
        public string DestinationFileSpec { get; set; }

        public ConnectorAction()
        {
        }

    }
}
