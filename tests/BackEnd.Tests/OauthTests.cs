using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using nsoftware.ZenleRix;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The Oauth component's grants against the cloud stand-in's token endpoints.</summary>
    [Collection("cloud")]
    public class OauthComponentTests
    {
        private readonly CloudStandInFixture standIn;

        public OauthComponentTests(CloudStandInFixture standIn) { this.standIn = standIn; }

        private string SeedRefreshToken(string service)
        {
            string refresh = "oauthtests-" + service + "-" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(standIn.DataDir, "oauth");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "refresh_tokens.txt"), refresh + " " + service + "\n");
            return refresh;
        }

        private static System.Net.HttpStatusCode Send(HttpMethod method, string url, string authorization)
        {
            using var http = new HttpClient();
            var req = new HttpRequestMessage(method, url);
            req.Headers.TryAddWithoutValidation("Authorization", authorization);
            if (method == HttpMethod.Post) req.Content = new StringContent("null", System.Text.Encoding.UTF8, "application/json");
            return http.Send(req).StatusCode;
        }

        [Fact]
        public void RefreshTokenGivesABearerTokenThatTheServiceTakes()
        {
            string refresh = SeedRefreshToken("box");
            using var oauth = new Oauth();
            oauth.ClientId = "oauthtests";
            oauth.ClientSecret = "oauthtests";
            oauth.ServerAuthURL = "https://api.box.com/oauth2/authorize";
            oauth.ServerTokenURL = "https://api.box.com/oauth2/token";
            oauth.RefreshToken = refresh;

            string authorization = oauth.GetAuthorization();

            Assert.Equal("Bearer " + oauth.AccessToken, authorization);
            Assert.False(string.IsNullOrEmpty(oauth.AccessToken));
            Assert.Equal(System.Net.HttpStatusCode.OK, Send(HttpMethod.Get, "https://api.box.com/2.0/users/me", authorization));
            Assert.Equal(authorization, oauth.GetAuthorization()); // the unexpired token is kept
        }

        [Fact]
        public void RefusedRefreshTokenThrowsWithTheServersError()
        {
            using var oauth = new Oauth();
            oauth.ClientId = "oauthtests";
            oauth.ServerTokenURL = "https://oauth2.googleapis.com/token";
            oauth.RefreshToken = "oauthtests-unknown-" + Guid.NewGuid().ToString("N");

            var ex = Assert.Throws<ZenleRixOauthException>(() => oauth.GetAuthorization());

            Assert.Equal(400, ex.Code);
            Assert.StartsWith("invalid_grant", ex.Message);
            Assert.Contains("400", oauth.Config("StatusLine"));
            Assert.Equal("", oauth.AccessToken);
        }

        [Fact]
        public void DeviceCodeGrantWaitsForTheUsersSignIn()
        {
            using var oauth = new Oauth { ClientProfile = OauthClientProfiles.cpDevice };
            oauth.ClientId = "oauthtests";
            oauth.AuthorizationScope = "Files.ReadWrite.All offline_access";
            oauth.ServerTokenURL = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
            bool approved = false;
            oauth.OnLog += (s, e) =>
            {
                Match m = Regex.Match(e.Message, @"open (\S+) and enter the code (\w+)");
                if (!m.Success) return;
                using var http = new HttpClient();
                approved = http.GetAsync(m.Groups[1].Value + "?user_code=" + m.Groups[2].Value).GetAwaiter().GetResult().IsSuccessStatusCode;
            };

            string authorization = oauth.GetAuthorization();

            Assert.True(approved);
            Assert.False(string.IsNullOrEmpty(oauth.RefreshToken));
            Assert.Equal(System.Net.HttpStatusCode.OK, Send(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me/drive", authorization));
        }

        [Fact]
        public async Task AuthorizationCodeComesBackToTheListenerOnReturnURL()
        {
            using var oauth = new Oauth();
            oauth.ClientId = "oauthtests";
            oauth.ClientSecret = "oauthtests";
            oauth.ServerAuthURL = "https://www.dropbox.com/oauth2/authorize";
            oauth.ServerTokenURL = "https://api.dropbox.com/oauth2/token";
            oauth.Timeout = 30;
            Task<HttpResponseMessage> browser = null;
            // No browser here: the test follows the authorization URL the Log event tells, as the user's browser would
            // (by hand, as HttpClient does not follow the server's https redirect to the http ReturnURL).
            oauth.OnLog += (s, e) =>
            {
                if (!e.Message.StartsWith("Authorization URL: ")) return;
                string url = e.Message.Substring("Authorization URL: ".Length);
                browser = Task.Run(async () =>
                {
                    using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                    var signIn = await http.GetAsync(url);
                    return await http.GetAsync(signIn.Headers.Location);
                });
            };

            string authorization = oauth.GetAuthorization();

            Assert.NotNull(browser);
            Assert.True(await Task.WhenAny(browser, Task.Delay(10000)) == browser && (await browser).IsSuccessStatusCode);
            Assert.False(string.IsNullOrEmpty(oauth.RefreshToken));
            Assert.Equal(System.Net.HttpStatusCode.OK, Send(HttpMethod.Post, "https://api.dropboxapi.com/2/users/get_current_account", authorization));
        }
    }
}
