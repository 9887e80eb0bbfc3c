using Newtonsoft.Json;
using System.Linq;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.LicenseManagement.Api;

/// <summary>
/// Registration code response class for use in API calls
/// </summary>
public class GarratroApiRegCodeResponse : GarratroApiResponse
{
    #region Local Variables

    /// <summary>
    /// The regCode string
    /// </summary>
    public string? RegCode { get; set; }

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
    public string? RegisteredOn { get; set; }

    /// <summary>
    /// NOTE: See azure function GarratroLicenseApiActivation
    /// Need to use the nullable type here to utilize the OCA GarraTroDAL methods for Activation.
    /// In practice, this field cannot be null.
    /// </summary>
    public string? ExpiresOn { get; set; }

    /// <summary>
    /// Value obtained in API call from the Product Licensing Database
    /// </summary>
    public int? ActivationsAllowed { get; set; }

    /// <summary>
    /// Value obtained in API call from the Product Licensing Database
    /// </summary>
    public int? ActivationsInUse { get; set; }

    /// <summary>
    /// What to do about it...
    /// </summary>
    public string? ResultCTA { get; set; }
    #endregion

    /// <summary>
    /// Default class initializer
    /// </summary>
    public void Init()
    {
        RegCode = null;
        // Success is the baseline, so a response is successful unless a caller changes ResultCode.
        ResultCode = SrxApiActivationResultCode.Success;
        ProductId = null;
        ProductName = null;
        LicenseId = null;
        LicenseName = null;
        ExpiresOn = null;
        RegisteredOn = null;
        ActivationsAllowed = null;
        ActivationsInUse = null;
        ResultString = null;
        ResultCTA = null;
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    public GarratroApiRegCodeResponse() 
    {
        Init();
    }//ctor()

    /// <summary>
    /// Constructor using RegCode
    /// </summary>
    /// <param name="regCode"></param>
    public GarratroApiRegCodeResponse(string regCode)
    {
        // Init runs first so every field not set from the code below stays null, including
        // ActivationsInUse and ResultString.
        Init();
        RegCode = regCode;
        var rci = new GarratroRegCodeInfo(regCode);
        ProductId = rci.ProductId;
        ProductName = rci.ProductName;
        LicenseId = rci.LicenseId;
        LicenseName = rci.LicenseName;
        // Dates are stored as text in SrxConst.DATEONLYFORMAT, not as DateOnly.
        RegisteredOn = rci.RegistrationDate.NxDateOnly().ToString(SrxConst.DATEONLYFORMAT);
        ExpiresOn = rci.ExpirationDate.NxDateOnly().ToString(SrxConst.DATEONLYFORMAT);
        // ActivationsAllowed comes from the code's default seat count, not from the licensing
        // database.
        ActivationsAllowed = rci.DefaultSeatCount();
    }//ctor()
}
