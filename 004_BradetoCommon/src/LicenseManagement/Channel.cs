/*
 * Holds one sales channel's numeric id and its display name.
 */
namespace Bradeto.Common.LicenseManagement
{
    public class Channel
    {
        public int ChannelId { get; set; }
        public string ChannelName { get; set; } = "";
    }
}
