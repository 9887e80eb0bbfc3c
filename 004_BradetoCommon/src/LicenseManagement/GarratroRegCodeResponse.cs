using Bradeto.Common.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Bradeto.Common.LicenseManagement;

/// <summary>
/// Registration code response class for use in API calls
/// </summary>
public class GarratroRegCodeResponse
{
    #region Local Variables

    /// <summary>
    /// The regCode string
    /// </summary>
    public string RegCode { get; set; }

    /// <summary>
    /// Get result code enum for this RegCode
    /// </summary>
    public SrxLicenseApiResultCode ResultCode { get; set; }

    /// <summary>
    /// Get or set the ID of the program product for activation
    /// </summary>
    public int? ProductId { get; set; } // ProductEdition

    /// <summary>
    /// Gets the product name of the program product for activation
    /// </summary>
    public string? ProductName { get; set; }

    /// <summary>
    /// Parsed primary Modifier/LicenseId
    /// If set can be used to further the activation criteria
    /// </summary>
    public int? LicenseId { get; set; } // ModuleId

    /// <summary>
    /// Gets the license name of the program product for activation
    /// </summary>
    public string? LicenseName { get; set; }

    /// <summary>
    /// NOTE: See azure function GarratroLicenseApiActivation
    /// Need to use the nullable type here to utilize the OCA GarraTroDAL methods for Activation.
    /// In practice, this field cannot be null.
    /// </summary>
    public string? ExpiresOn { get; set; }

    /// <summary>
    /// Value obtained in API call from the Product Licensing Database
    /// </summary>
    public int ActivationsAllowed { get; set; }

    /// <summary>
    /// Value obtained in API call from the Product Licensing Database
    /// </summary>
    public int ActivationsInUse { get; set; }

    /// <summary>
    /// Product entitlements as obtained in API call from the Product Licensing Database
    /// </summary>
    public List<GarratroEntitlementResponse>? Entitlements { get; set; }
    #endregion

    /// <summary>
    /// Parameterless constructor so the response can be created by deserialization.
    /// </summary>
    public GarratroRegCodeResponse() { }
}
