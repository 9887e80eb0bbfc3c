/*
 * Carries request parameters as string key-value pairs, starting from an empty dictionary.
 */
using System.Collections.Generic;

namespace Bradeto.Common.Api.Models
{
    public class ApiRequestPayload
    {
        public Dictionary<string, string> Requests { get; set; }
        public ApiRequestPayload() => Requests = new Dictionary<string, string>();
    }
}
