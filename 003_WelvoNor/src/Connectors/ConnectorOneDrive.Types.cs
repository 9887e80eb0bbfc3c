using System.Collections.Generic;

namespace WelvoNor.Connectors
{
    public partial class ConnectorOneDrive
    {
        public class SiteListResponse
        {
            public List<SubSiteInfo> Sites { get; set; }
            public string RawResponse { get; set; }
        }

        public class SubSiteInfo
        {
            public string SiteName { get; set; }
            public string Id { get; set; }
        }
    }
}
