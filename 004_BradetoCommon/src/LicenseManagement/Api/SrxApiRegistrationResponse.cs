/*
 * Adds nothing to GarratroApiResponse; only the type name differs.
 */
namespace Bradeto.Common.LicenseManagement.Api
{
    public class SrxApiRegistrationResponse : GarratroApiResponse
    {
        public SrxApiRegistrationResponse()
        {
        }
    }
}
