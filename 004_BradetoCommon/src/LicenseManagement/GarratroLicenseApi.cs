/*
 * Holds the outcome of a license API call: a result code, text and sub-error details.
 */
namespace Bradeto.Common.LicenseManagement
{

    public class GarratroLicenseApi
    {
        public SrxLicenseApiResultCode ResultCode { get; set; }
        public string?ApiResult { get; set; }
        public string?SubErrorString { get; set; }
        public int SubErrorCode { get; set; }
    }
}
