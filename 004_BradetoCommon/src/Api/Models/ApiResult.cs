/*
 * Wraps an API response: a type tag, error information and rows of sorted string maps, with
 * success read from the error code.
 */
using System.Collections.Generic;

namespace Bradeto.Common.Api.Models
{
    public class ApiResult
    {
        public string ResponseType { get; set; }
        public ApiErrorInfo Result { get; set; } = new ApiErrorInfo();
        public List<SortedDictionary<string, string>> Response { get; set; }

        /// <summary>
        /// Returns false if Result was replaced with null, although it starts non-null.
        /// </summary>
        public bool IsSuccess() => Result != null && Result.ErrorCode == GarratroError.SUCCESS;

        public void SetErrors(GarratroException srx) => Result.SetErrors(srx);
        public void SetErrors(System.Exception ex) => Result.SetErrors(ex);
    }
    
}
