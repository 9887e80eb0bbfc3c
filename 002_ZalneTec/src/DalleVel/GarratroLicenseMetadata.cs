namespace DalleVel
{
    /// <summary>
    /// Kept in the metadata file beside the licence file. ph is when the activated code was last
    /// checked with the activation server; GarratroLicenseInfo checks again once it is 20 days old.
    /// </summary>
    public class GarratroLicenseMetadata
    {
        public DateTime ph { get; set; }
    }
}
