/*
 * Holds host operating-system details and container flags. SrxApiActivationRequest's constructor
 * fills every field except IsKuber, serializes the object to JSON and passes the text through
 * NxBase64Encode.
 */
namespace Bradeto.Common.LicenseManagement.Activation
{
    public class SrxApiActivationMetaData
    {
        public string OSArchitecture { get; set; }
        public string OSDescription { get; set; }
        public string OSPlaform { get; set; }
        public string OSVersion { get; set; }
        public bool IsDocker { get; set; } = false;
        public bool IsKuber { get; set; } = false;

        public SrxApiActivationMetaData()
        {
        }
    }
}
