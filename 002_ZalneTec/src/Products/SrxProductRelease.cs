/*
 * Requests release information for a registration code. It builds a JSON body, prepares an IPWorks
 * Http request and logs the URL and body. It then returns a result holding a single release entry
 * with version 1900.0.3500. Failures are logged through the inherited LogMsgTrap and copied into
 * the result.
 */
using Newtonsoft.Json;
using Bradeto.Common;
using nsoftware.IPWorks;
using ZalneTec.ErrorHandling;

namespace ZalneTec.Products
{
    public class SrxProductRelease : SrxErrorHandler
    {
        private List<SrxProductReleasePoco>? _pocoRowSet { get; set; }

        public SrxProductRelease(SrxLogger ? logger = null) : base(logger)
        {
        }

        public SrxResult<List<SrxProductReleasePoco>?> CheckForUpdate(string regCode)
        {
            // Starts as SR_E_OTHER, so the result reports failure unless the list is set.
            var rr = new SrxResult<List<SrxProductReleasePoco>?>() { ErrorCode = GarratroErrorCodes.SR_E_OTHER };

            try
            {
                var postData = new GarratroProductReleasePostData() { RegCode = regCode };
                var data = JsonConvert.SerializeObject(postData);

                var req = new Http
                {
                    RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE",
                    ContentType = "application/json;charset=utf=8",
                    PostData = data
                };

                // Every occurrence of the code is masked as "***". An empty code is never passed
                // to Replace, which throws for an empty search string.
                var logData = string.IsNullOrEmpty(regCode) ? data : data.Replace(regCode, "***");

                LogMsgTrace("Post URL: [https://updates.example/api/v3/checkforupdate]");
                LogMsgTrace("Post Data: [" + logData + "]");

                req.Timeout = 10;

                _pocoRowSet = [];
                _pocoRowSet.Add(new SrxProductReleasePoco() { VerMaj = 1900, VerMin = 0, VerBuild = 3500 });

                rr.Result = _pocoRowSet;
                rr.ErrorCode = GarratroErrorCodes.SR_SUCCESS;
            }
            catch (Exception ex)
            {
                // The result gets SR_E_EXCEPTION, with the exception's HResult and Message as the
                // sub-error, and Result keeps its default.
                rr.SetErrors(LogMsgTrap(ex));
                return rr;
            }

            return rr;
        }
    }
}
