namespace ZalneTec;

using Microsoft.Extensions.Configuration;
using ZalneTec.Utility;

/// <summary>
/// POCO to hold the company data
/// </summary>
public class GarratroCompanyInfoPoco
{
    /// <summary>
    /// Gets/sets the company name long
    /// </summary>
    public string CompanyNameLong { get; set; }

    /// <summary>
    /// Gets/sets the company name short
    /// </summary>
    public string CompanyNameShort { get; set; }

    /// <summary>
    /// Gets/sets the website URL
    /// </summary>
    public string CompanyUrl { get; set; }


    /// <summary>
    /// Creates a default instance of this class, mainly for testing
    /// </summary>
    public GarratroCompanyInfoPoco()
    {
        // Fills the properties from resources so that every new instance, including one created by
        // the configuration binder, starts from the built-in defaults.
        this.Defaults();
    }

    /// <summary>
    /// Loads default date
    /// </summary>
    /// <returns></returns>
    public GarratroCompanyInfoPoco Defaults()
    {
        // A key missing from the resources yields an empty string, never null.
        CompanyNameLong = GarratroString.LoadString(nameof(CompanyNameLong));
        CompanyNameShort = GarratroString.LoadString(nameof(CompanyNameShort));
        CompanyUrl = GarratroString.LoadString(nameof(CompanyUrl));
        return this;
    }
}  // class

/// <summary>
/// Static utility for holding the company info across all software products
/// </summary>
public static class GarratroCompanyInfo
{
    private static GarratroCompanyInfoPoco? _poco = null;

    /// <summary>
    /// Gets the poco which is shared across the software
    /// </summary>
    public static GarratroCompanyInfoPoco Poco
    {
        get
        {
            // Built on first read and cached from then on. Later AppFolder changes or settings
            // reloads do not reach this object.
            if (_poco == null)
            {
                // Default settings
                _poco = new GarratroCompanyInfoPoco();

                IConfigurationSection? sec = GarratroAppSettings.Config.GetSection("CompanyInfo");
                if (sec != null)
                {
                    // The binder creates a new instance whose constructor loads the resource
                    // defaults, then overwrites only the keys present in the section. A null
                    // result, when the section is absent or empty, keeps the defaults.
                    _poco = sec.Get<GarratroCompanyInfoPoco>() ?? _poco;
                }
            }   // if

            return _poco!;
        }   // get
    }   // prop

}  // class
