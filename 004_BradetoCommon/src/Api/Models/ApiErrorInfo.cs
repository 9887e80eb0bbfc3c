using System;

namespace Bradeto.Common.Api.Models
{
    /// <summary>
    /// Codes missing from SrxError.ErrorMap become E_OTHER, so ErrorStr always comes from a mapped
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
        public ApiErrorInfo() : this(SrxError.SUCCESS) { }
        public ApiErrorInfo(int err) : this(err, 0, string.Empty) {  }
        public ApiErrorInfo(int err, int subErr, string subErrStr)
        {
            // it is critical that all srx errors sent to client side are orginzied the way that can be well defined.
            ErrorCode = SrxError.ErrorMap.ContainsKey(err) ? err : SrxError.E_OTHER;
            ErrorStr = SrxException.GetErrorString(ErrorCode);
            SubErrorCode = subErr;
            SubErrorStr = subErrStr;
        }

        public void SetErrors(int err)
        {
            ErrorCode = SrxError.ErrorMap.ContainsKey(err) ? err : SrxError.E_OTHER;
            ErrorStr = SrxException.GetErrorString(ErrorCode);
            SubErrorCode = 0;
            // Cleared to null here, while the constructor uses an empty string.
            SubErrorStr = null;
        }

        public void SetErrors(SrxException nex)
        {
            ErrorCode = SrxError.ErrorMap.ContainsKey(nex.ErrorCode) ? nex.ErrorCode : SrxError.E_OTHER;
            ErrorStr = SrxException.GetErrorString(ErrorCode);
            SubErrorCode = (int)nex.SubErrorCode;
            SubErrorStr = nex.SubErrorStr;
        }

        public void SetErrors(Exception ex)
        {
            ErrorCode = SrxError.E_EXCEPTION;
            ErrorStr = SrxException.GetErrorString(ErrorCode);
            // With a null exception, the sub-error fields keep whatever they held before.
            if (ex != null)
            {
                SubErrorCode = ex.HResult;
                SubErrorStr = ex.Message;
            }
        }
    }
    
}
