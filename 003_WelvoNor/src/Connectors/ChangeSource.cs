/*
 * Describes one source to poll for changes: its kind, change token, and drive and site
 * identifiers.
 */
namespace WelvoNor.Connectors;

public class ChangeSource
{
    public ChangeSourceType Type { get; set; }
    public string ChangeToken { get; set; }
    public string DriveId { get; set; }
    public string SiteId { get; set; }
    public string SiteName { get; set; }
}
