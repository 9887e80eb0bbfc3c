/*
 * Holds plain and TLS endpoint addresses for activation and deactivation as settable properties
 * with defaults; in those defaults the deactivation addresses equal the activation ones.
 */
using System.Net.Http;
using System.Text.Json;

namespace ZalneTec.LicenseManagement
{
    public class GarratroActivationPoco
    {
        public string HttpActivationUrl { get; set; } = "http://activate.vendor.example:8080/activator/activate.aspx";
        public string HttpsActivationUrl { get; set; } = "https://activate.vendor.example/activator/activate.aspx";
        public string HttpDeactivationUrl { get; set; } = "http://activate.vendor.example:8080/activator/activate.aspx";
        public string HttpsDeactivationUrl { get; set; } = "https://activate.vendor.example/activator/activate.aspx";

        public GarratroActivationPoco() { }
    }
}
