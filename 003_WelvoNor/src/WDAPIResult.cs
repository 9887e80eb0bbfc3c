/*
 * Extends the common result type with optional payload properties that an API call can fill in,
 * and serializes the whole object as indented JSON. Instances start from an error-info object,
 * from an error code, or empty. The SetError overloads overwrite error fields in place and return
 * the same instance, so a call can be chained into a return statement.
 */
using Newtonsoft.Json;
using WelvoNor.Connectors;
using WelvoNor.CacheSystem;
using ConnectorOneDrive = WelvoNor.Connectors.ConnectorOneDrive;

namespace WelvoNor
{
    public class WDAPIResult : WDResult
    {
    [JsonProperty]
    public CertificateInfo ServerCertificate { get; set; }
    [JsonProperty]
    public BucketListResponse BucketList { get; set; }
    [JsonProperty]
    public ConnectorOneDrive.SiteListResponse SiteList { get; set; }
    [JsonProperty]
    public LicenseStatus LicenseStatus { get; set; }
    [JsonProperty]
    public HostKeyInfo ServerHostKeyInfo { get; set; }
    [JsonProperty]
    public CacheInfo CacheInfo { get; set; }
    [JsonProperty]
    public bool MountComplete { get; set; }

    public WDAPIResult(ZalneTec.ErrorHandling.SrxErrorInfo errInfo) {
            this.ErrorCode = errInfo.ErrorCode;
            this.ErrorStr = errInfo.ErrorStr;
            // Error mirrors ErrorStr, so the JSON-marked Error property carries the same message
            // as the base field.
            this.Error = errInfo.ErrorStr;
            this.SubErrorCode = errInfo.SubErrorCode;
            this.SubErrorStr = errInfo.SubErrorStr;
        }
    public WDAPIResult( WDErrorCode errorCode)
        {
            SetLastError((int)errorCode);
        }


    public WDAPIResult()
        {
        }


        /// <summary>
        /// The "new" modifier hides WDResult.Ok so that this returns a WDAPIResult; a call through
        /// a WDResult-typed reference still reaches the base version.
        /// </summary>
        public static new WDAPIResult Ok()
        {
            return new WDAPIResult(WDErrorCode.Success);
        }

        public WDAPIResult SetError(WDErrorCode errorCode, string errorMessage)
        {
           // Only the code and message change; sub-error, details and debug fields keep whatever
           // they held before.
           ErrorCode = (int) errorCode;
           Error = errorMessage;

            return this;
        }

        public WDAPIResult SetError(WDResult result)
        {
          // Copies the error fields listed below from another result; ErrorStr is not among them.
          Error = result.Error;
          ErrorCode = result.ErrorCode;
          SubErrorCode = result.SubErrorCode;
          SubErrorStr = result.SubErrorStr;
          Details = result.Details;
          DebugInfo = result.DebugInfo;

          return this;
        }

        public string GetJson()
        {
            // The base class marks Success and Failure with JsonIgnore, so they are absent from
            // this output.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
