/*
 * Carries one activation request to the licensing portal. The constructor gathers OS details into
 * SrxApiActivationMetaData and stores them as encoded JSON in Metadata. FormatJsonRequest
 * serializes the whole object for sending. Scrub normalizes the fields by defaulting RequestType,
 * upper-casing the identifiers and decoding Metadata.
 */
using Newtonsoft.Json;

using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;

using Bradeto.Common.Extensions;

namespace Bradeto.Common.LicenseManagement.Activation
{
    public class SrxApiActivationRequest
    {
        public SrxApiActivationRequest()
        {
            try
            {
                // IsDocker is true only when ISDOCKER is set and non-empty and NxIsTrue accepts
                // its value.
                string x1 = Environment.GetEnvironmentVariable("ISDOCKER");
                var metaDataObj = new SrxApiActivationMetaData()
                {
                    OSArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                    OSDescription = RuntimeInformation.OSDescription,
                    OSPlaform = System.Environment.OSVersion?.Platform.ToString(),
                    OSVersion = System.Environment.OSVersion?.Version.ToString(),
                    IsDocker = !string.IsNullOrEmpty(x1) && x1.NxIsTrue()
                };
                // If anything here throws, the catch leaves Metadata at its empty-string default,
                // because property initializers run before the constructor body.
                Metadata = JsonConvert.SerializeObject(metaDataObj)?.NxBase64Encode();
            }
            catch { /**/ }
        }

        public int RequestType { get; set; } = (int)ActRequestType.Unknown;
        public string PcName { get; set; } = SrxConst.MachineName;
        public string IpAddress { get; set; } = string.Empty;
        public string DownloadCookie { get; set; } = string.Empty;
        public string Metadata { get; set; } = string.Empty;
        public string MachineCookie { get; set; } = string.Empty;
        /// <summary>
        /// Mac reads and writes MachineCookie, so both names refer to the same value.
        /// </summary>
        [Obsolete("Use old name instead")]
        public string Mac { get { return MachineCookie; } set { MachineCookie = value; } }
        public int Activate { get; set; } = 0;
        public List<string> RegCodeList { get; set; } = null;
        public bool IsLegacy { get; set; } = false;

        public string FormatJsonRequest()
        {
            return JsonConvert.SerializeObject(this, SrxConst.JSON_SERIALIZER_SETTING);
        }
        /// <summary>
        /// Each call runs NxBase64Decode again on the current Metadata. An exception ends the
        /// method with the remaining steps skipped, which can leave the fields only partly
        /// normalized.
        /// </summary>
        public void Scrub()
        {
            try
            {
                if (RequestType == (int)ActRequestType.Unknown)
                {
                    RequestType = (int)ActRequestType.Activate;
                }
                IpAddress = IpAddress?.ToUpper();
                PcName = PcName?.ToUpper();
                MachineCookie = MachineCookie?.ToUpper();
                if (!string.IsNullOrEmpty(Metadata))
                {
                    Metadata = Metadata.NxBase64Decode();
                }
            }
            catch { /**/ }
        }
    }
}
