/*
 * Sends license activation, deactivation and status requests for a list of registration codes to a
 * remote portal and returns the parsed reply wrapped in SrxResult. Activate, Deactivate and Status
 * each fill an SrxApiActivationRequest with this machine's address, name and machine cookie. They
 * then hand it to _doActRequest, which posts it as JSON and deserializes the answer. Errors are
 * captured in the result rather than thrown. Each Async method runs its synchronous twin on a
 * thread-pool thread, and ApiToNxError translates the portal's result codes into numeric error
 * values.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

using Bradeto.Common.LicenseManagement.Api;
using Bradeto.Common.Extensions;

using Microsoft.Win32;

namespace Bradeto.Common.LicenseManagement.Activation
{
    public class SrxActivation
    {
        /// <summary>
        /// An empty or null configFolder falls back to the directory of the first command-line
        /// argument, which is normally the running program's path.
        /// </summary>
        public SrxActivation(string configFolder = "")
        {
            if (!string.IsNullOrEmpty(configFolder))
            {
                _configFolder = configFolder ?? "";
            }
            else
            {
                _configFolder = Path.GetDirectoryName(Environment.GetCommandLineArgs()?[0]);
            }
        }

        public static int ApiToNxError(SrxLicenseApiResultCode errorCode)
        {
            // Any code without a case below keeps 10025.
            int nxResult = 10025;
            switch (errorCode)
            {
                case SrxLicenseApiResultCode.Success:
                    nxResult = GarratroError.SUCCESS;
                    break;
                case SrxLicenseApiResultCode.Refunded:
                    nxResult = 10027;
                    break;
                case SrxLicenseApiResultCode.CrackFraud:
                    nxResult = 10028;
                    break;
                case SrxLicenseApiResultCode.Suspended:
                    nxResult = 10029;
                    break;
                case SrxLicenseApiResultCode.RegCodeNotFound:
                    nxResult = 10030;
                    break;
                case SrxLicenseApiResultCode.TooManyForLicense:
                    nxResult = 10031;
                    break;
                case SrxLicenseApiResultCode.ProductAtEOL:
                    nxResult = 10033;
                    break;
                case SrxLicenseApiResultCode.BadRegCodeLen:
                    nxResult = 10023;
                    break;
            }
            return nxResult;
        }
        /// <summary>
        /// Set to the local time at which each request starts.
        /// </summary>
        private DateTime _lastActivationTime = new DateTime();
        private string _configFolder = string.Empty;

        /// <summary>
        /// Posts the request body and parses the reply. A network or HTTP failure lands in the
        /// outer catch and only sets errors, while a reply that fails to parse also sets ErrorCode
        /// 10032.
        /// </summary>
        SrxResult<GarratroApiActivationResponse> _doActRequest(SrxApiActivationRequest request1)
        {
            SrxResult<GarratroApiActivationResponse> result1 = new SrxResult<GarratroApiActivationResponse>();
            try
            {
                _lastActivationTime = DateTime.Now;
                // Override these since we have no access to the server's http context (from Blazor)
                if (string.IsNullOrEmpty(request1.IpAddress))
                {
                    // The public methods fill IpAddress from NxMyIPAddress, which yields an empty
                    // string when no suitable non-loopback address is found.
                    request1.IpAddress = "192.168.1.1";
                }

                // WebClient.UploadString sends a POST by default and returns the response body as
                // text.
                WebClient wc = new WebClient();
                wc.Headers.Add("Content-Type", "application/json");

                string actResultString = "";
                string requestBody = request1.FormatJsonRequest();

                // Deactivate and DeactAll post to the same endpoint as Activate, and Status has
                // its own. Any other RequestType, such as Unknown, sends nothing and leaves the
                // reply text empty.
                switch (request1.RequestType)
                {
                    case (int)ActRequestType.Activate:
                        actResultString = wc.UploadString("https://portal.vendor.example/api/Activate", requestBody);
                        break;

                    case (int)ActRequestType.Deactivate:
                    case ActRequestType.DeactAll:
                        actResultString = wc.UploadString("https://portal.vendor.example/api/Activate", requestBody);
                        break;

                    case (int)ActRequestType.Status:
                        actResultString = wc.UploadString("https://portal.vendor.example/api/Status", requestBody);
                        break;
                }
                try
                {
                    result1.Result = JsonConvert.DeserializeObject<GarratroApiActivationResponse>(actResultString);
                }
                catch (Exception ex)
                {
                    result1.SetErrors(ex);
                    result1.ErrorCode = 10032;
                }
            }
            catch (GarratroException ex)
            {
                result1.SetErrors(ex);
            }
            catch (Exception ex)
            {
                result1.SetErrors(ex);
            }
            return result1;
        }

        /// <summary>
        /// Task.Run moves the blocking WebClient call off the caller's thread, and the work cannot
        /// be cancelled.
        /// </summary>
        public async Task<SrxResult<GarratroApiActivationResponse>> DeactivateAsync(List<string> regCodeList, bool deactAll = false)
        {
            return await Task.Run(() => Deactivate(regCodeList, deactAll));
        }
        /// <summary>
        /// deactAll only changes RequestType to DeactAll; the endpoint and all other fields match a
        /// plain deactivation.
        /// </summary>
        public SrxResult<GarratroApiActivationResponse> Deactivate(List<string> regCodeList, bool deactAll = false)
        {
            SrxResult<GarratroApiActivationResponse> result1 = new SrxResult<GarratroApiActivationResponse>();
            try
            {
                // Object initializers run after the constructor, so Metadata = null here replaces
                // the OS details that the request constructor encoded. DownloadCookie likewise
                // becomes null instead of empty.
                result1 = _doActRequest(new SrxApiActivationRequest()
                {
                    RegCodeList = regCodeList,
                    IpAddress = IPAddress.None.NxMyIPAddress(true),
                    PcName = SrxConst.MachineName,
                    DownloadCookie = null,
                    MachineCookie = GarratroRegCodeInfo.GetMachineCookie(GarratroAppSettings.CommonProgramDataFolder()),
                    Activate = (int)ActRequestType.Deactivate,
                    IsLegacy = false,
                    Metadata = null,
                    RequestType = deactAll ? ActRequestType.DeactAll : (int)ActRequestType.Deactivate
                });
            }
            catch (GarratroException ex)
            {
                result1.SetErrors(ex);
            }
            catch (Exception ex)
            {
                result1.SetErrors(ex);
            }
            return result1;
        }

        /// <summary>
        /// Perform the activation of a registration code at the first point of entry of a product. Used from the Blazor Editions
        /// </summary>
        public SrxResult<GarratroApiActivationResponse> Activate(List<string> regCodeList)
        {
            SrxResult<GarratroApiActivationResponse> result1 = new SrxResult<GarratroApiActivationResponse>();
            try
            {
                // Differs from the deactivation request only in RequestType.
                result1 = _doActRequest(new SrxApiActivationRequest()
                {
                    RegCodeList = regCodeList,
                    IpAddress = IPAddress.None.NxMyIPAddress(true),
                    PcName = SrxConst.MachineName,
                    DownloadCookie = null,
                    MachineCookie = GarratroRegCodeInfo.GetMachineCookie(GarratroAppSettings.CommonProgramDataFolder()),
                    Activate = 1,
                    IsLegacy = false,
                    Metadata = null,
                    RequestType = (int)ActRequestType.Activate
                });
            }
            catch (GarratroException ex)
            {
                result1.SetErrors(ex);
            }
            catch (Exception ex)
            {
                result1.SetErrors(ex);
            }
            return result1;
        }
        public async Task<SrxResult<GarratroApiActivationResponse>> ActivateAsync(List<string> regCodeList)
        {
            return await Task.Run(() => Activate(regCodeList));
        }

        public SrxResult<GarratroApiActivationResponse> Status(List<string> regCodeList)
        {
            SrxResult<GarratroApiActivationResponse> result1 = new SrxResult<GarratroApiActivationResponse>();
            try
            {
                // The reply of _doActRequest is returned directly; result1 is returned only if
                // building the request throws.
                var actResp = _doActRequest(new SrxApiActivationRequest()
                {
                    RegCodeList = regCodeList,
                    IpAddress = IPAddress.None.NxMyIPAddress(true),
                    PcName = SrxConst.MachineName,
                    DownloadCookie = null,
                    MachineCookie = GarratroRegCodeInfo.GetMachineCookie(GarratroAppSettings.CommonProgramDataFolder()),
                    Activate = 1,
                    IsLegacy = false,
                    Metadata = null,
                    RequestType = (int)ActRequestType.Status
                });

                return actResp;
            }
            catch (GarratroException ex)
            {
                result1.SetErrors(ex);
            }
            catch (Exception ex)
            {
                result1.SetErrors(ex);
            }
            return result1;
        }
        public async Task<SrxResult<GarratroApiActivationResponse>> StatusAsync(List<string> regCodeList)
        {
            return await Task.Run(() => Status(regCodeList));
        }


    }
    /// <summary>
    /// Request kinds as plain int constants, so they compare directly with
    /// SrxApiActivationRequest.RequestType. Unknown is that property's default until Scrub or a
    /// caller replaces it.
    /// </summary>
    public static class ActRequestType
    {
        public const int Unknown = 99;
        public const int DeactAll = 98;
        public const int Activate = 0;
        public const int Deactivate = 1;
        public const int Status = 2;

        /// <summary>
        /// True only for Deactivate (1) and DeactAll (98).
        /// </summary>
        public static bool IsDeactivationRequest(int x)
        {

            return x switch
            {
                _ when x.Equals(DeactAll) || x.Equals(Deactivate) => true,
                _ => false
            };
        }
    }
}
