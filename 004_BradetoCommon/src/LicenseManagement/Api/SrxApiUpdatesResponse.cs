/*
 * Extends GarratroApiResponse with an HTTP status code that stays OK (200) until set.
 */
using System.Net;

namespace Bradeto.Common.LicenseManagement.Api
{
    public class SrxApiUpdatesResponse : GarratroApiResponse
    {
        public SrxApiUpdatesResponse()
        {
        }

        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
    }

}
