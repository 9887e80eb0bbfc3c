namespace Bradeto.Common.LicenseManagement
{
    using Bradeto.Common.Resources.LicenseCloud;

    /// <summary>
    /// License service reply. SubErrorCode and SubErrorString add detail to ResultCode.
    /// </summary>
    public class GarratroLicenseApi
    {
        public GarratroLicenseApiResultCode ResultCode { get; set; }
        public string?ApiResult { get; set; }
        public string?SubErrorString { get; set; }
        public int SubErrorCode { get; set; }
    }
}
