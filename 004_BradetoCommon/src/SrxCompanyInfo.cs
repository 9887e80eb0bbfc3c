/*
 * Holds the company names and website and sales contact details. GetCompanyInfo binds them from
 * the "CompanyInfo" configuration section. If the configuration or the section is missing, the
 * result is a new instance whose six string properties are empty rather than null.
 */
using Microsoft.Extensions.Configuration;


namespace Bradeto.Common
{
    public class SrxCompanyInfo : GarratroVersionInfo
    {
        public string LongName { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string WebsiteUrl { get; set; } = string.Empty;
        public string SalesUrl { get; set; } = string.Empty;
        public string SalesEmail { get; set; } = string.Empty;
        public string ContactUrl { get; set; } = string.Empty;

        public SrxCompanyInfo()
        {
        }

        public static SrxCompanyInfo GetCompanyInfo()
        {
            var section = GarratroAppSettings.Config?.GetSection("CompanyInfo");
            var companyInfo = section?.Get<SrxCompanyInfo>();
            return companyInfo ?? new SrxCompanyInfo();
        }
    }
}
