// Stand-in for the IPWorks Http component (nsoftware.IPWorks.Http), which can't be had here: only the members
// that are called, handing the request on to System.Net.Http.HttpClient.
using System.Net.Http;

namespace nsoftware.IPWorks
{
    /// <summary>An HTTP client: set PostData and ContentType, call Post, then read TransferredData.</summary>
    public class Http
    {
        public string RuntimeLicense { get; set; } = string.Empty;

        /// <summary>Sent as the Content-Type header exactly as given; empty sends none.</summary>
        public string ContentType { get; set; } = string.Empty;

        public string PostData { get; set; } = string.Empty;

        /// <summary>Seconds to wait for the whole request; 0 waits without limit.</summary>
        public int Timeout { get; set; } = 60;

        /// <summary>The body of the last response.</summary>
        public string TransferredData { get; private set; } = string.Empty;

        /// <summary>
        /// Posts PostData to url and keeps the response body in TransferredData. A status other than
        /// 2xx throws HttpRequestException after the body is kept.
        /// </summary>
        public void Post(string url)
        {
            TransferredData = string.Empty;
            using var client = new HttpClient
            {
                Timeout = Timeout > 0 ? TimeSpan.FromSeconds(Timeout) : System.Threading.Timeout.InfiniteTimeSpan
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(PostData ?? string.Empty)
            };
            request.Content.Headers.Remove("Content-Type");
            if (!string.IsNullOrEmpty(ContentType))
                request.Content.Headers.TryAddWithoutValidation("Content-Type", ContentType);

            using var response = client.Send(request);
            using (var reader = new StreamReader(response.Content.ReadAsStream()))
                TransferredData = reader.ReadToEnd();
            response.EnsureSuccessStatusCode();
        }
    }
}
