/*
 * Defines per-OS download link holders and GarratroProductInfo, which returns product data wrapped
 * in SrxResult objects. LoadProductInfo starts from a default GarratroProductInfoPoco and binds
 * over it the "ProductInfo" section of the shared GarratroAppSettings.Config. CheckForUpdates and
 * CheckForReleases each build a one-entry list from fixed SrxProductReleasePoco values. Every
 * method starts its result at SR_E_OTHER and moves it to SR_SUCCESS inside a try block. Any
 * exception is passed through the inherited LogMsgTrap into SetErrors, and the result is still
 * returned rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Microsoft.Extensions.Configuration;
using ZalneTec.ErrorHandling;
using ZalneTec.Utility;

namespace ZalneTec.Products;


/// <summary>
/// Download urls for the different operating systems
/// </summary>
public class GarratroProductDownloadUrls
{
    /// <summary>
    /// Each link defaults to an empty string, so an operating system with no link reads as ""
    /// rather than null.
    /// </summary>
    public string Win32Url { get; set; } = string.Empty;
    public string Win64Url { get; set; } = string.Empty;
    public string MacOsUrl { get; set; } = string.Empty;
    public string LinuxUrl { get; set; } = string.Empty;

    public GarratroProductDownloadUrls() { }
}

/// <summary>
/// Utility to fetch product information for the product
/// </summary>
public class GarratroProductInfo : SrxErrorHandler
{
    /// <summary>
    /// Starts as a default instance so Poco is non-null even before LoadProductInfo runs;
    /// LoadProductInfo replaces it.
    /// </summary>
    public GarratroProductInfoPoco Poco { get; set; } = new GarratroProductInfoPoco();

    public GarratroProductInfo(SrxLogger? logger = null) : base(logger) { }

    

    /// <summary>
    /// Reading Config builds the configuration on first use, and a missing appSettings.json throws
    /// there; that exception lands in the catch below instead of reaching the caller.
    /// </summary>
    public Bradeto.Common.SrxResult<GarratroProductInfoPoco> LoadProductInfo()
    {
        // The failure code is set first, so the only way to reach SR_SUCCESS is to get through the
        // whole try block.
        Bradeto.Common.SrxResult<GarratroProductInfoPoco> ret = new()
        {
            ErrorCode = GarratroErrorCodes.SR_E_OTHER,
        };
        try
        {
            // Resetting to defaults first means values from an earlier call do not carry over into
            // this one.
            this.Poco = new GarratroProductInfoPoco();

            // Load any settings from the appsettings file
            IConfigurationSection? configSection = GarratroAppSettings.Config.GetSection("ProductInfo");
            if (configSection != null)
            {
                // Get returns null when the section has no values, so "?? this.Poco" keeps the
                // defaults; bound keys override individual defaults.
                this.Poco = configSection.Get<GarratroProductInfoPoco>() ?? this.Poco;
            }

            // The returned Result and the Poco property refer to the same instance.
            ret.Result = this.Poco;
            ret.ErrorCode = GarratroErrorCodes.SR_SUCCESS;
        }
        catch (Exception ex)
        {
            // On failure, Result keeps whatever it held when the exception occurred, and the error
            // details come from LogMsgTrap.
            ret.SetErrors(LogMsgTrap(ex));
        }
        return ret;
    }   // method

    /// <summary>
    /// Checks for updates for the given product and reg code
    /// </summary>
    /// <param name="regCode"></param>
    /// <returns></returns>
    public Bradeto.Common.SrxResult<List<SrxProductReleasePoco>> CheckForUpdates(string regCode)
    {
        // Returns a list holding exactly one release entry, which is marked as not beta.
        Bradeto.Common.SrxResult<List<SrxProductReleasePoco>> ret = new()
        {
            ErrorCode = GarratroErrorCodes.SR_E_OTHER,
        };
        try
        {
            ret.Result = new List<SrxProductReleasePoco>();
            ret.ErrorCode = GarratroErrorCodes.SR_SUCCESS;

            // 2020.0.4000
            SrxProductReleasePoco rel = new()
            {
                VerMaj = 2020,
                VerMin = 0,
                VerBuild = 4000,
                LangCode = "en",
                ReleaseDate = new DateTime(2020, 1, 7),
                IsBeta  = false,
                RelNotesUrl = "http://www.product-site.example/software/regsoft/product/v19/relnotes_en.html",
                VerHistUrl = "http://www.product-site.example/software/regsoft/product/v19/verhist_en.html",
                InfoUrl = "https://www.vendor.example",
                SupportUrl = "https://www.support-desk.example",
                PurchaseUrl = "https://www.vendor.example/purchase/",
                UpgradeUrl = "http://www.product-site.example/purchase/csupg.html",
                Check4UpdateUrl = "https://cis.vendor.example/api/v1/CheckForUpdate",
                Win32Url = "https://www.product-site.example/software/regsoft/product19.exe",
                Win64Url = "https://www.product-site.example/software/regsoft/product19_x64.exe",

            };
            // On success, the list always holds exactly this one entry.
            ret.Result.Add(rel);

        }
        catch (Exception ex)
        {
            ret.SetErrors(LogMsgTrap(ex));
        }
        return ret;
    }   // method

    /// <summary>
    /// Checks for available releases for the given product and reg code
    /// </summary>
    /// <param name="regCode"></param>
    /// <returns></returns>
    public Bradeto.Common.SrxResult<List<SrxProductReleasePoco>> CheckForReleases(string regCode)
    {
        // Same structure as CheckForUpdates, except that the single entry is flagged IsBeta and
        // points to a different set of notes and installer links.
        Bradeto.Common.SrxResult<List<SrxProductReleasePoco>> ret = new()
        {
            ErrorCode = GarratroErrorCodes.SR_E_OTHER,
        };
        try
        {
            ret.Result = new List<SrxProductReleasePoco>();
            ret.ErrorCode = GarratroErrorCodes.SR_SUCCESS;

            // 2020.0.4000
            SrxProductReleasePoco rel = new()
            {
                VerMaj = 2020,
                VerMin = 0,
                VerBuild = 4000,
                LangCode = "en",
                ReleaseDate = new DateTime(2020, 1, 7),
                IsBeta = true,
                RelNotesUrl = "http://www.product-site.example/software/regsoft/product/v20/relnotes_en.html",
                VerHistUrl = "http://www.product-site.example/software/regsoft/product/v20/verhist_en.html",
                InfoUrl = "https://www.vendor.example",
                SupportUrl = "https://www.support-desk.example",
                PurchaseUrl = "https://www.vendor.example/purchase/",
                UpgradeUrl = "http://www.product-site.example/purchase/csupg.html",
                Check4UpdateUrl = "https://cis.vendor.example/api/v1/CheckForUpdate",
                Win32Url = "https://www.product-site.example/software/regsoft/product20.exe",
                Win64Url = "https://www.product-site.example/software/regsoft/product20_x64.exe",

            };
            ret.Result.Add(rel);

        }
        catch (Exception ex)
        {
            ret.SetErrors(LogMsgTrap(ex));
        }
        return ret;
    }   // method


}   // class
