namespace Bradeto.Common.LicenseManagement.Api;

/// <summary>
/// Registration code response class for use in API calls
/// </summary>
public class GarratroApiEntitlementResponse
{
    #region Local Variables

    /// <summary>
    /// The regCode string
    /// </summary>
    public string RegCode { get; set; }

    /// <summary>
    /// Parsed primary Modifier/LicenseId
    /// If set can be used to further the activation criteria
    /// </summary>
    public int LicenseId { get; set; } // ModuleId

    /// <summary>
    /// Gets the license name of the program product for activation
    /// </summary>
    public string? LicenseName { get; set; }

    #endregion
}
