/*
 * Builds the payload for a product registration: user details, install details, and runtime
 * metadata that the constructor serializes to JSON and Base64-encodes. FormatJsonRequest
 * serializes the whole request with the shared serializer settings. Scrub normalizes casing and
 * whitespace in place and reports failures through a GarratroResult instead of throwing.
 */
using Newtonsoft.Json;
using Bradeto.Common.Extensions;
using System.Runtime.InteropServices;

namespace Bradeto.Common.LicenseManagement.Registration;

/// <summary>
/// User Details object for use in API class
/// </summary>
public class GarratroApiRegistrationUserDetails
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Company { get; set; }
    public string? Title { get; set; }
    public string? Phone { get; set; }
    public string? Country { get; set; }
}

/// <summary>
/// Data object for use in API metadata
/// </summary>
public class GarratroApiRegistrationMetaData
{
    public string? OSArchitecture { get; set; }
    public string? OSDescription { get; set; }
    public string? OSPlaform { get; set; }
    public string? OSVersion { get; set; }

    public Boolean IsDocker { get; set; }
    public Boolean IsKuber { get; set; }
}

/// <summary>
/// SRXN API transaction class object
/// </summary>
public class GarratroApiRegistrationRequest
{
    /// <summary>
    /// Starts as an empty object, so Scrub's null check only fails if a caller assigns null.
    /// </summary>
    public GarratroApiRegistrationUserDetails UserDetails { get; set; } = new();
    public string CloudProvider { get; set; } = string.Empty;
    public string OfferTitle { get; set; } = string.Empty;
    public string OfferId { get; set; } = string.Empty;
    public string? MachineCookie { get; set; }
    public bool OnPremiseInstall { get; set; } = true;
    public string ProductName { get; set; } = string.Empty;
    public int ProductId { get; set; }
    /// <summary>
    /// The default is taken from SrxConst.MachineName when the object is created.
    /// </summary>
    public string PcName { get; set; } = SrxConst.MachineName;
    public string IpAddress { get; set; } = string.Empty;
    public string DownloadCookie { get; set; } = string.Empty;
    public string Metadata { get; set; } = string.Empty;
    public string? TrialRegCode { get; set; }

    public GarratroApiRegistrationRequest()
    {
        try
        {
            // IsDocker is true only when ISDOCKER is set to a non-empty value that NxIsTrue
            // accepts.
            var sVal = Environment.GetEnvironmentVariable("ISDOCKER");
            GarratroApiRegistrationMetaData meta_dat = new()
            {
                OSArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                OSDescription = RuntimeInformation.OSDescription,
                OSPlaform = Environment.OSVersion?.Platform.ToString(),
                OSVersion = Environment.OSVersion?.Version.ToString(),
                IsDocker =  !string.IsNullOrEmpty(sVal) && sVal.NxIsTrue()
            };

            // Any exception while building or encoding is swallowed, leaving Metadata at its
            // empty-string default.
            Metadata = JsonConvert.SerializeObject(meta_dat)?.NxBase64Encode();
        }
        catch
        {
            // Don't care
        }
    }

    /// <summary>
    /// Convert this class to a JSON formatted string
    /// </summary>
    /// <returns></returns>
    public string FormatJsonRequest()
    {
        // Every public property is written, including Metadata in whatever form it currently
        // holds, Base64 before Scrub and decoded after it.
        return JsonConvert.SerializeObject(this, SrxConst.JSON_SERIALIZER_SETTING);
    }

    /// <summary>
    /// Format values and check for bad contents in this instance
    /// </summary>
    /// <returns></returns>
    public GarratroResult Scrub()
    {
        var oRetVal = new GarratroResult();

        try
        {
            // Identifier fields are upper-cased and the provider and offer fields lower-cased, so
            // comparisons elsewhere can ignore case.
            IpAddress = IpAddress?.ToUpper();
            PcName = PcName?.ToUpper();
            MachineCookie = MachineCookie?.ToUpper();
            // Metadata is expected to hold the Base64 text the constructor produced. After this
            // step it holds the decoded JSON, so Scrub changes it on every call.
            if(!string.IsNullOrEmpty(Metadata))
            {
                Metadata = Metadata.NxBase64Decode();
            }

            CloudProvider = CloudProvider?.ToLower();
            OfferId = OfferId?.ToLower();

            // The throw lands in the catch below, and the fields already re-cased above keep their
            // new values.
            if (UserDetails == null)
                throw new GarratroException(GarratroError.E_BADPARAM);

            UserDetails.Company = UserDetails.Company?.Trim();
            UserDetails.FirstName = UserDetails.FirstName?.Trim();
            UserDetails.LastName = UserDetails.LastName?.Trim();
            UserDetails.Phone = UserDetails.Phone?.Trim();
            UserDetails.Email = UserDetails.Email?.Trim();
            UserDetails.Title = UserDetails.Title?.Trim();

            // The trimmed country is replaced by the Code that SrxCountryCode.Get returns.
            UserDetails.Country = SrxCountryCode.Get(UserDetails.Country?.Trim()).Code;
        }
        catch (GarratroException ex)
        {
            // Both catch paths record the error on the result instead of rethrowing, so callers
            // must inspect the returned GarratroResult.
            oRetVal.SetErrors(ex);
        }
        catch (Exception ex)
        {
            oRetVal.SetErrors(ex);
        }

        return oRetVal;
    }//Scrub()
}
