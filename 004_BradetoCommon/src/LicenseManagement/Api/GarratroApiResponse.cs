using System;
using System.Linq;

namespace Bradeto.Common.LicenseManagement.Api;

/// <summary>
/// Telemetry response class for use in API calls
/// </summary>
public class GarratroApiResponse
{
    /// <summary>
    /// Activation Result code from API. Success (0) is default.
    /// </summary>
    public SrxApiActivationResultCode ResultCode { get; set; }

    /// <summary>
    /// Activation Result string describing the activation. "API Request Successful" is default.
    /// </summary>
    public string? ResultString { get; set; }

    /// <summary>
    /// API Result string from the Azure backend code
    /// </summary>
    public string? ApiResult {  get; set; }

    /// <summary>
    /// Future use for use by the backend server to catagorize error codes beyond
    /// what the SrxApiActivationResultCode list can provide.
    /// </summary>
    public int? SubErrorCode { get; set; }

    /// <summary>
    /// Future use for use by the backend server to catagorize error strings beyond
    /// what the ResultString list can provide.
    /// </summary>
    public string? SubErrorString { get; set; }
}

/// <summary>
/// API activation information class used in API transactions
/// </summary>
public class ApiActivationInfo
{
    /// <summary>
    /// Nullable so the object can stand for an activation that has no database record yet.
    /// </summary>
    public long? ActivationId { get; set; } // From cloud DB, no longer from cookie as of v16
    public string? RegCode { get; set; }
    public string? Mac { get; set; }
    /// <summary>
    /// The date and time of activation are kept in separate fields.
    /// </summary>
    public DateOnly? ActDate { get; set; }
    public TimeOnly? ActTime { get; set; }
    public int? ActState { get; set; }
    public string? PcName { get; set; }
    public string? PcAddr { get; set; }

    public int? ProductId { get; set; }
    public string? ProductName { get; set; }

    public int? LicenseId { get; set; }
    public string? LicenseName { get; set; }

    /// <summary>
    /// These are strings, matching the date-string fields on GarratroApiRegCodeResponse.
    /// </summary>
    public string? RegisteredOn { get; set; }
    public string? ExpiresOn { get; set; }

    public int? ActivationsAllowed { get; set; }
    public int? ActivationsInUse { get; set; }
}

/// <summary>
/// Wrapper class for client activations for a given RegCode
/// </summary>
public class ApiResultActivationsList : Bradeto.Common.Api.Models.ApiResult
{
    /// <summary>
    /// Default constructor, required for deserialization
    /// </summary>
    public ApiResultActivationsList() : base() { }
}
