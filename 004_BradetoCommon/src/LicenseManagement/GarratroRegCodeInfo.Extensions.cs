using Bradeto.Common.Extensions;
using Bradeto.Common.LicenseManagement.Entitlements;
using System;
using System.Linq;

namespace Bradeto.Common.LicenseManagement;

/// <summary>
/// Extension methods for GarratroRegCodeInfo POCO class
/// </summary>
public static class GarratroRegCodeInfoExtensions
{
    /// <summary>
    /// Return any maint term info as formated string
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxMaintTermInfo(this GarratroRegCodeInfo rci)
    {
        var sTerm = "";
        // Any MaintTerm id other than None or Monthly falls through to the annual wording,
        // including ids not in MaintTerm.MaintTerms.
        if (rci.MaintTerm == MaintTerm.None.Id)
        {
            sTerm += "No Maintenance or Support";
        }
        else if (rci.MaintTerm == MaintTerm.Monthly.Id)
        {
            // IsBSS is tested before IsBPS, so a code that satisfies both reports Business
            // Standard.
            sTerm += "Monthly Maintenance & " + (rci.IsBSS() ? MaintLevel.BusinessStandard.Desc : rci.IsBPS() ? MaintLevel.BusinessPremium.Desc : MaintLevel.BaseEmailSupport.Desc);
        }
        else
        {
            sTerm += "Annual Maintenance & " + (rci.IsBSS() ? MaintLevel.BusinessStandard.Desc : rci.IsBPS() ? MaintLevel.BusinessPremium.Desc : MaintLevel.BaseEmailSupport.Desc);
        }

        return sTerm;
    }

    /// <summary>
    /// Return any maint term desc as formated string, long descript version of maint term
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxMaintTermDesc(this GarratroRegCodeInfo rci)
    {
        // An id with no match in MaintTerm.MaintTerms yields "Unavailable" rather than null.
        return MaintTerm.MaintTerms.Where(q => q.Id == rci.MaintTerm).FirstOrDefault()?.Desc ?? "Unavailable";
    }


    /// <summary>
    /// Return maint level text
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxMaintLevelDesc(this GarratroRegCodeInfo rci)
    {
        // Same precedence as UxMaintTermInfo: Business Standard wins over Business Premium, and
        // base email support is the fallback.
        if (rci.IsBSS())
            return MaintLevel.BusinessStandard.Desc;

        if (rci.IsBPS())
            return MaintLevel.BusinessPremium.Desc;

        return MaintLevel.BaseEmailSupport.Desc;
    }

    /// <summary>
    /// Short product info as formatted string
    /// version, maint info, etc...
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxProductInfo(this GarratroRegCodeInfo rci)
    {
        // The null-conditional only guards this line; the ProgVerMaj access below still
        // dereferences rci.
        var sProdInfo = $"{rci?.ProductName}";

        // The full version is shown only for major versions below 20; 20 and up show the name
        // alone.
        if (rci.ProgVerMaj < 20)
        {
            sProdInfo += $" ({rci.ProgVerFull})";
        }
            
        sProdInfo += $" - {rci?.UxLicenseName()}";

        if(rci.IsSubscription())
        {
            sProdInfo += " - Subscription License w/";
        }
        else if (rci.IsProductCode())
        {
            sProdInfo += " - New License w/";
        }

            // The maintenance text is appended for every code, so codes that are neither
            // subscription nor product codes get it with no " - " separator.
            sProdInfo += UxMaintTermInfo(rci);

        return sProdInfo;
    }

    /// <summary>
    /// If the RegCode has a valid LicenseName, we will try to get it.
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxLicenseName(this GarratroRegCodeInfo rci)
    {
        var sName = rci.LicenseName;

        if (string.IsNullOrEmpty(sName))
        {
            try
            {
                // Reads the same property a second time, so an empty LicenseName stays empty.
                sName = rci.LicenseName;
            }
            catch (Exception)
            {
            }
        }

        return sName;
    }

    /// <summary>
    /// Return a text description of the license status
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxLicenseStatus(this GarratroRegCodeInfo rci)
    {
        string sState = "Unknown";

        // A null rci gives "Unknown" instead of throwing.
        if (rci != null)
        {
            if (rci.IsValid)
                sState = "Valid";
            else
                sState = "Invalid";
        }

        return sState;
    }


    /// <summary>
    /// Return product version as string
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxVersionString(this GarratroRegCodeInfo rci)
    {
        // Prefixes "20" to the major version, so ProgVerMaj 19 gives "v2019" and 20 gives "v2020".
        return $"v20{rci.ProgVerMaj}";
    }

    /// <summary>
    /// Return a text description of the license state
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxExpirationState(this GarratroRegCodeInfo rci, bool includeDate = true)
    {
        string sState = "unknown";

        if (rci != null)
        {
            // Order matters: an invalid code reports invalid even when it is also expired, and
            // expired is checked before the 30-day expiring window.
            if (!rci.IsValid)
                sState = "RegCode Invalid";
            else if(rci.LicenseIsExpired())
                sState = "Expired";
            else if(rci.LicenseIsExpiring(30))
                sState = includeDate ? $"Expires in {rci.LicenseDaysRemaining()} days" : "Expiring Soon";
            else
                sState = includeDate ? $"Active & Valid until {rci.ExpirationDate.ToLocalTime().NxDateOnly()}" : "Active & Valid";
        }

        return sState;
    }

    /// <summary>
    /// Return expiration text for rci
    /// </summary>
    /// <param name="rci"></param>
    /// <returns></returns>
    public static string UxExpirationText(this GarratroRegCodeInfo rci, bool MSOnly = false /* withOut the license validity text */)
    {
        string sText = "";

        if (rci != null)
        {
            string? dtString = rci.ExpirationDate.NxDateOnly().ToString(SrxConst.DATEONLYFORMAT);
            string validState = (!rci.IsValid) ? "invalid" : "valid";
            // Uses the UTC expiration date, unlike UxExpirationState, which converts to local time
            // first.
            string expireDate = rci.LicenseIsExpired() ? $"expired on {rci.ExpirationDate.NxDateOnly().ToString(SrxConst.DATEONLYFORMAT)}" : $"expires in {rci.LicenseDaysRemaining()} Days on {dtString}";

            // MSOnly drops the "Your license is ..." sentence and keeps only the subscription or
            // maintenance expiry sentence.
            if (!MSOnly)
                sText += $"Your license is {validState}. ";

            if (rci.IsSubscription())
                sText += $"Subscription {expireDate}.";
            else
                sText += $"Maintenance and Support {expireDate}.";
        }

        return sText;
    }
}
