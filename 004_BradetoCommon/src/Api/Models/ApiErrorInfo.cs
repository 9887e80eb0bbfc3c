using System;

namespace Bradeto.Common.Api.Models
{
    /// <summary>
    /// Codes missing from GarratroError.ErrorMap become E_OTHER, so ErrorStr always comes from a mapped
    /// or fallback code.
    /// </summary>
    public class ApiErrorInfo
    {
        public int ErrorCode { get; set; }
        public string ErrorStr { get; set; }
        public int SubErrorCode { get; set; }
        public string SubErrorStr { get; set; }

        /// <summary>
        /// A new instance means success until one of the SetErrors overloads changes it.
        /// </summary>
        public ApiErrorInfo() : this(GarratroError.SUCCESS) { }
        public ApiErrorInfo(int err) : this(err, 0, string.Empty) {  }
        public ApiErrorInfo(int err, int subErr, string subErrStr)
        {
            // it is critical that all srx errors sent to client side are orginzied the way that can be well defined.
            ErrorCode = GarratroError.ErrorMap.ContainsKey(err) ? err : GarratroError.E_OTHER;
            ErrorStr = GarratroException.GetErrorString(ErrorCode);
            SubErrorCode = subErr;
            SubErrorStr = subErrStr;
        }

        public void SetErrors(int err)
        {
            ErrorCode = GarratroError.ErrorMap.ContainsKey(err) ? err : GarratroError.E_OTHER;
            ErrorStr = GarratroException.GetErrorString(ErrorCode);
            SubErrorCode = 0;
            // Cleared to null here, while the constructor uses an empty string.
            SubErrorStr = null;
        }

        public void SetErrors(GarratroException nex)
        {
            ErrorCode = GarratroError.ErrorMap.ContainsKey(nex.ErrorCode) ? nex.ErrorCode : GarratroError.E_OTHER;
            ErrorStr = GarratroException.GetErrorString(ErrorCode);
            SubErrorCode = (int)nex.SubErrorCode;
            SubErrorStr = nex.SubErrorStr;
        }

        public void SetErrors(Exception ex)
        {
            ErrorCode = GarratroError.E_EXCEPTION;
            ErrorStr = GarratroException.GetErrorString(ErrorCode);
            // With a null exception, the sub-error fields keep whatever they held before.
            if (ex != null)
            {
                SubErrorCode = ex.HResult;
                SubErrorStr = ex.Message;
            }
        }
    }
    
}
