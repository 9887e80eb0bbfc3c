using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using nsoftware.ZenleRix;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the cloud stand-in (stubs/cloud/start.sh) when it is not answering, and gets access
    /// tokens from its OAuth token endpoints with refresh tokens seeded in its data folder.
    /// </summary>
    public sealed class CloudStandInFixture
    {
        public readonly string DataDir = Environment.GetEnvironmentVariable("CLOUD_STANDIN_DATA") ?? "/tmp/cloud-standin";

        public CloudStandInFixture()
        {
            if (!Ready())
            {
                string root = AppContext.BaseDirectory;
                while (root != null && !File.Exists(Path.Combine(root, "stubs", "cloud", "start.sh")))
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                Assert.True(root != null, "repository root with stubs/cloud/start.sh not found above " + AppContext.BaseDirectory);
                var psi = new ProcessStartInfo("bash", "stubs/cloud/start.sh") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var p = Process.Start(psi))
                {
                    string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    Assert.True(p.ExitCode == 0, "stubs/cloud/start.sh failed: " + output);
                }
            }
            Assert.True(Ready(), "the cloud stand-in does not answer");
        }

        private static bool Ready()
        {
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
                return http.GetAsync("http://127.0.0.1:8089/standin/ready").GetAwaiter().GetResult().IsSuccessStatusCode;
            }
            catch (Exception) { return false; }
        }

        /// <summary>A new access token for the service ("box" or "dropbox") from its token endpoint.</summary>
        public string AccessToken(string service, string tokenUrl)
        {
            string refresh = "apptests-" + service + "-" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(DataDir, "oauth");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "refresh_tokens.txt"), refresh + " " + service + "\n");
            using var http = new HttpClient();
            var resp = http.PostAsync(tokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refresh,
                ["client_id"] = "apptests",
                ["client_secret"] = "apptests",
            })).GetAwaiter().GetResult();
            string body = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Assert.True(resp.IsSuccessStatusCode, "token endpoint answered " + (int)resp.StatusCode + ": " + body);
            return JsonDocument.Parse(body).RootElement.GetProperty("access_token").GetString();
        }
    }

    /// <summary>One stand-in for every test class that uses it, started once.</summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudStandInFixture> { }

    [Collection("cloud")]
    public class DropboxComponentTests
    {
        private readonly CloudStandInFixture standIn;
        private readonly string folder = "/apptests-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public DropboxComponentTests(CloudStandInFixture standIn) { this.standIn = standIn; }

        private Dropbox NewClient()
        {
            var dropbox = new Dropbox();
            dropbox.Authorization = "Bearer " + standIn.AccessToken("dropbox", "https://api.dropbox.com/oauth2/token");
            return dropbox;
        }

        [Fact]
        public void UploadListAndDownloadAFile()
        {
            using var dropbox = NewClient();
            dropbox.CreateFolder(folder);
            byte[] content = System.Text.Encoding.UTF8.GetBytes("hello from the Dropbox component\n");
            dropbox.ResourceData = System.Text.Encoding.UTF8.GetString(content);
            dropbox.UploadFile(folder + "/hello.txt");

            var names = new List<string>();
            dropbox.OnResourceList += (s, e) => names.Add(e.Name);
            dropbox.ListResources(folder);
            Assert.Contains("hello.txt", names);
            Assert.Contains(dropbox.Resources, r => r.Name == "hello.txt" && r.Size == content.Length && r.Type == DropboxResourceTypes.rtFile);

            string local = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                dropbox.LocalFile = local;
                dropbox.OtherHeaders = "X-Apptests: 1\r\n";
                dropbox.DownloadFile(folder + "/hello.txt");
                Assert.Equal(content, File.ReadAllBytes(local));
                // the user's headers are still set after a download from the start
                Assert.Equal("X-Apptests: 1\r\n", dropbox.OtherHeaders);
            }
            finally { File.Delete(local); }
        }

        [Fact]
        public void ReadsTheJsonResponseThroughThePathSyntax()
        {
            using var dropbox = NewClient();
            dropbox.CreateFolder(folder);
            dropbox.ResourceData = "abc";
            dropbox.UploadFile(folder + "/a.txt");
            dropbox.ResourceData = "defg";
            dropbox.UploadFile(folder + "/b.txt");
            dropbox.ListResources(folder);

            dropbox.Config("XPath=/json/entries");
            Assert.Equal("2", dropbox.Config("XChildCount"));
            var names = new List<string>();
            for (int i = 1; i <= 2; i++)
            {
                dropbox.Config($"XPath=[{i}]/name");
                names.Add(dropbox.Config("XText"));
                dropbox.Config("XPath=../..");
            }
            names.Sort();
            Assert.Equal(new[] { "a.txt", "b.txt" }, names);
            dropbox.Config("XPath=/json/has_more");
            Assert.Equal("false", dropbox.Config("XText"));
            // A path that is not there raises the component's error and leaves the position alone.
            Assert.Throws<ZenleRixDropboxException>(() => dropbox.Config("XPath=/json/no_such_member"));
            Assert.Equal("/json/has_more", dropbox.Config("XPath"));
        }

        [Fact]
        public void AnErrorStatusRaisesTheComponentException()
        {
            using var dropbox = NewClient();
            var ex = Assert.Throws<ZenleRixDropboxException>(() => dropbox.GetResourceInfo(folder + "/missing.txt"));
            Assert.Contains("not_found", ex.Message);

            using var unauthorized = new Dropbox();
            unauthorized.Authorization = "Bearer not-a-token";
            Assert.Throws<ZenleRixDropboxException>(() => unauthorized.ListResources(""));
        }
    }
}

namespace BackEnd.Tests
{
    [Collection("cloud")]
    public class BoxComponentTests
    {
        private readonly CloudStandInFixture standIn;
        private readonly string folderName = "apptests-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public BoxComponentTests(CloudStandInFixture standIn) { this.standIn = standIn; }

        private Box NewClient()
        {
            var box = new Box();
            box.Authorization = "Bearer " + standIn.AccessToken("box", "https://api.box.com/oauth2/token");
            return box;
        }

        [Fact]
        public void UploadListAndDownloadAFile()
        {
            using var box = NewClient();
            string folderId = box.CreateFolder(folderName, "d:0");
            Assert.False(string.IsNullOrEmpty(folderId));
            string text = "hello from the Box component\n";
            box.ResourceData = text;
            string fileId = box.UploadFile("hello.txt", folderId);
            Assert.False(string.IsNullOrEmpty(fileId));

            var names = new List<string>();
            box.OnResourceList += (s, e) => names.Add(e.Name);
            box.ListResources(folderId);
            Assert.Equal(new[] { "hello.txt" }, names);
            Assert.Contains(box.Resources, r => r.Name == "hello.txt" && r.Size == text.Length && r.Type == BoxResourceTypes.brtFile);

            string local = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                box.LocalFile = local;
                box.OtherHeaders = "X-Apptests: 1\r\n";
                box.DownloadFile(fileId);
                Assert.Equal(text, File.ReadAllText(local));
                // the user's headers are still set after a download from the start
                Assert.Equal("X-Apptests: 1\r\n", box.OtherHeaders);
            }
            finally { File.Delete(local); }
        }

        [Fact]
        public void ReadsTheJsonResponseThroughThePathSyntax()
        {
            using var box = NewClient();
            string folderId = box.CreateFolder(folderName, "d:0");
            box.ResourceData = "abc";
            box.UploadFile("a.txt", folderId);
            box.ResourceData = "defg";
            box.UploadFile("b.txt", folderId);
            box.ListResources(folderId);

            box.Config("XPath=/json/entries");
            Assert.Equal("2", box.Config("XChildCount"));
            var names = new List<string>();
            for (int i = 1; i <= 2; i++)
            {
                box.Config($"XPath=[{i}]/name");
                names.Add(box.Config("XText"));
                box.Config("XPath=../..");
            }
            names.Sort();
            Assert.Equal(new[] { "a.txt", "b.txt" }, names);
            box.Config("XPath=/json/entries/[2]/type");
            Assert.Equal("file", box.Config("XText"));
            box.Config("XPath=../..");
            Assert.Equal("/json/entries", box.Config("XPath"));
        }

        [Fact]
        public void AnErrorStatusRaisesTheComponentException()
        {
            using var box = NewClient();
            var ex = Assert.Throws<ZenleRixBoxException>(() => box.GetResourceInfo("f:999999999"));
            Assert.Contains("not_found", ex.Message);

            using var unauthorized = new Box();
            unauthorized.Authorization = "Bearer not-a-token";
            Assert.Throws<ZenleRixBoxException>(() => unauthorized.ListResources("d:0"));
        }
    }

    public class RecordCloneTests
    {
        [Fact]
        public void AClonedRecordIsIndependentOfTheOriginal()
        {
            var param = new QueryParam("name", "value");
            var paramCopy = (QueryParam)param.Clone();
            paramCopy.Name = "other";
            paramCopy.Value = "changed";
            Assert.Equal("name", param.Name);
            Assert.Equal("value", param.Value);
            Assert.Equal("other", paramCopy.Name);

            var box = new BoxResource { Id = "f:1", Name = "a.txt" };
            var boxCopy = (BoxResource)box.Clone();
            boxCopy.Name = "b.txt";
            Assert.Equal("a.txt", box.Name);
            Assert.Equal("f:1", boxCopy.Id);

            var drive = new GDriveResource { Id = "1", Name = "a.txt" };
            var driveCopy = (GDriveResource)drive.Clone();
            driveCopy.Name = "b.txt";
            Assert.Equal("a.txt", drive.Name);
            Assert.Equal("1", driveCopy.Id);
        }
    }
}
