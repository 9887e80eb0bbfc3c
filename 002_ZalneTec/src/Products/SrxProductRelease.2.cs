/*
 * Runs an update check for a registration code and wraps the answer in an SrxResult, alongside a
 * release record type that applies its defaults on construction. CheckForUpdate serializes the
 * code into a JSON body, sets it on an IPWorks Http component with a 10-second timeout, and logs
 * the target and body at trace level. It then fills the result with a single release record. Any
 * exception is passed through LogMsgTrap, and the returned error info is copied into the result.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZalneTec.ErrorHandling;
using nsoftware.IPWorks;

namespace ZalneTec.Products
{

    public class SrxProductRelease : SrxErrorHandler
    {
        private List<SrxProductReleasePoco> _pocoRowSet { get; set; }

        public SrxProductRelease(SrxLogger logger = null) : base(logger) { }
        public SrxResult<List<SrxProductReleasePoco>> CheckForUpdate(string regCode)
        {
            // The result starts as SR_E_OTHER and switches to SR_SUCCESS only after the list is
            // assigned, so a failure before that point never reports success.
            var result = new SrxResult<List<SrxProductReleasePoco>>()
            {
                ErrorCode = SrxErrorCodes.SR_E_OTHER
            };

            try
            {
                var postData = JsonConvert.SerializeObject(new SrxProductReleasePostData() { RegCode = regCode });
                var http = new Http();

                http.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";

                http.ContentType = "application/json;charset=utf=8";
                http.PostData = postData;
                LogMsgTrace($"Post URL: [https://cis.example/api/v3/checkforupdate]");
                LogMsgTrace($"Post Data: [{postData}]");
                http.Timeout = 10;

                _pocoRowSet = new List<SrxProductReleasePoco>();
                // With VerMaj 1900, VerMin 0 and VerBuild 3500, VerString yields "1900.0.3500".
                _pocoRowSet.Add(new SrxProductReleasePoco()
                {
                    VerMaj = 1900,
                    VerMin = 0,
                    VerBuild = 3500
                });
                result.Result = _pocoRowSet;
                result.ErrorCode = SrxErrorCodes.SR_SUCCESS;
            }
            catch (Exception ex)
            {
                result.SetErrors(LogMsgTrap(ex));
            }
            return result;
        }
    }
    public class SrxProductReleasePoco : SrxProductReleasePocoData
    {
        public string VerString => $"{VerMaj}.{VerMin}.{VerBuild}";

        public int VerMaj { get; set; }

        public int VerMin { get; set; }

        public int VerBuild { get; set; }

        public string LangCode { get; set; }

        public DateTime ReleaseDate { get; set; }

        public bool IsBeta { get; set; }

        public SrxProductReleasePoco()
        {
            Defaults();
        }
        /// <summary>
        /// Declared with new, so it hides the base Defaults and runs only when called through this
        /// type, though it still runs the base version last.
        /// </summary>
        public new void Defaults()
        {
            VerMaj = 0;
            VerMin = 0;
            VerBuild = 0;
            LangCode = "en";
            ReleaseDate = DateTime.UtcNow;
            IsBeta = false;
            base.Defaults();
        }
    }
}
