/*
 * Carries an outcome code together with a message, details and debug text; success is defined only
 * as ErrorCode equal to zero. The static Ok and Fail factories build instances through the
 * protected constructor. GetResultString renders either the word Success or the code together with
 * the message.
 */
using Newtonsoft.Json;
using ZalneTec.ErrorHandling;

namespace WelvoNor
{
    public class WDResult : SrxErrorInfo
    {
        [JsonProperty]
        public string Error { get; set; }

        [JsonProperty]
        public string Details { get; set; }

        [JsonProperty]
        public string DebugInfo { get; set; }

        [JsonIgnore]
        public bool Success
        {
            get
            {
                    // Any nonzero code counts as failure; for example, ErrorCode 5 gives Success
                    // false and Failure true.
                    return ErrorCode == 0;
            }
        }

        [JsonIgnore]
        public bool Failure
        {
            get
            {
                return ! Success;
            }
        }


        protected WDResult(WDErrorCode errorCode, string error)
        {
            ErrorCode = (int)errorCode;
            Error = error;
        }

        // Needed for deserialize
        protected WDResult()
        {
          ErrorCode = 0;
        }

        public static WDResult Ok()
        {
            return new WDResult(WDErrorCode.Success,"Success");
        }

        public static WDResult Fail(WDErrorCode errorCode, string errorMessage)
        {
            return new WDResult(errorCode, errorMessage);
        }

        public string GetResultString()
        {
            // For example, code 2 with Error "Missing" yields "Error Code: 2 - Missing", while
            // code 0 yields "Success" whatever Error holds.
            var result = Success ? "Success" : $"Error Code: {ErrorCode} - {Error}";

            return result;
        }
    }
}
