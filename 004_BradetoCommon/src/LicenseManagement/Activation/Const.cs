/*
 * Fixed HTTPS endpoints of the licensing web service, one each for activation, deactivation and
 * status queries.
 */
namespace Bradeto.Common.LicenseManagement.Activation
{
    public static class Const
    {
        public const string HttpsWebServiceActivationUrl = "https://portal.vendor.example/api/Activate";
        public const string HttpsWebServiceDeactivationUrl = "https://portal.vendor.example/api/Deactivate";
        public const string HttpsWebServiceStatusUrl = "https://portal.vendor.example/api/Status";
    }
}
