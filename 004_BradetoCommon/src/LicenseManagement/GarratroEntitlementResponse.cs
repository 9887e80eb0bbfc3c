/*
 * Carries a license's id, name and registration code as one response.
 */
namespace Bradeto.Common.LicenseManagement
{
    public class GarratroEntitlementResponse
    {
        public int LicenseId { get; set; }
        public string?LicenseName { get; set; }
        public string?RegCode { get; set; }
    }
}
