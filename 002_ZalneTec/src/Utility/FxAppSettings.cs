namespace ZalneTec.Utility;

/// <summary>
/// Which product is running and where its configuration files go, read through
/// Bradeto.Common.GarratroAppSettings.
/// </summary>
public class FxAppSettings
{
    /// <summary>
    /// An empty folder keeps the settings folder already in use; any other folder makes the
    /// settings load from there.
    /// </summary>
    public FxAppSettings(string appFolder)
    {
        if (!string.IsNullOrEmpty(appFolder))
            Bradeto.Common.GarratroAppSettings.AppFolder = appFolder;
    }

    public bool IsCornerstone => Bradeto.Common.GarratroAppSettings.IsCornerstone;
    public bool IsTitan => Bradeto.Common.GarratroAppSettings.IsTitan;
    public bool IsDMZEdge => Bradeto.Common.GarratroAppSettings.IsDMZedge;
    public bool IsWebDrive => Bradeto.Common.GarratroAppSettings.ProductInfo?.ProductId == Bradeto.Common.LicenseManagement.Products.WEBDRIVE_ID;

    /// <summary>
    /// The product's folder under the common program data folder.
    /// </summary>
    public static string ConfigFilesLocation => Bradeto.Common.GarratroAppSettings.CommonProgramDataFolder();
}
