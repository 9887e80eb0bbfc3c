using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using nsoftware.ZenleRix;
using WelvoNor;
using WelvoNor.Connectors;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The S3 family of connectors (AmazonS3, IBMStorage, GoogleStorage with keys or with a refresh token),
    /// made by ConnectorManager from a site's settings and pointed by the site's ServerUrl at moto_server, or for
    /// GoogleStorage at the cloud stand-in (storage.googleapis.com), which gives Google's token too. Also
    /// --lists3buckets run by the program itself.
    /// </summary>
    [Collection("s3")]
    public class S3ConnectorTests : IDisposable, IClassFixture<CloudStandInFixture>
    {
        private readonly MotoFixture moto;
        private readonly CloudStandInFixture standIn;
        private readonly string _local = Path.Combine(Path.GetTempPath(), "wn-s3-" + Guid.NewGuid().ToString("N"));
        private readonly string _bucket = "wd-conn-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private const string GoogleUrl = "https://storage.googleapis.com";
        private string[] _googleKey;

        public S3ConnectorTests(MotoFixture moto, CloudStandInFixture standIn)
        {
            this.moto = moto;
            this.standIn = standIn;
            Directory.CreateDirectory(_local);
            using var s3 = new Amazons3();
            s3.Config("URL=" + moto.Url);
            s3.AccessKey = "testing";
            s3.SecretKey = "testing-secret";
            s3.Bucket = _bucket;
            s3.CreateBucket();
        }

        public void Dispose()
        {
            try { Directory.Delete(_local, true); } catch (IOException) { }
        }

        private string SeedRefreshToken()
        {
            string refresh = "s3connector-google-" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(standIn.DataDir, "oauth");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "refresh_tokens.txt"), refresh + " google\n");
            return refresh;
        }

        /// <summary>The HMAC key pair for the stand-in's Google Cloud Storage, with _bucket made there in project wd-project.</summary>
        private string[] GoogleBucket()
        {
            if (_googleKey != null)
                return _googleKey;
            _googleKey = S3Tests.GoogleHmacKey(standIn);
            using var gcs = new Googlestorage();
            gcs.Config("URL=" + GoogleUrl);
            gcs.Config("AccessKey=" + _googleKey[0]);
            gcs.Config("SecretKey=" + _googleKey[1]);
            gcs.ProjectId = "wd-project";
            gcs.Bucket = _bucket;
            gcs.CreateBucket();
            return _googleKey;
        }

        private SiteParams Site(string connectorName, bool oauth = false, string bucket = null)
        {
            string[] googleKey = connectorName == "GoogleStorage" ? GoogleBucket() : null;
            var site = new SiteParams { SiteName = "t-" + connectorName, ConnectorName = connectorName, ServerUrl = googleKey != null ? GoogleUrl : moto.Url, BucketName = bucket, ProjectId = "wd-project", ConnectionTimeout = 20 };
            site.StorageAuthMode = oauth ? StorageLoginMode.OAuth : StorageLoginMode.AccessKey;
            if (oauth)
                site.RefreshToken = SeedRefreshToken();
            else
            {
                site.AccessKey = googleKey != null ? googleKey[0] : "testing";
                site.SecretKey = googleKey != null ? googleKey[1] : "testing-secret";
            }
            return site;
        }

        private static void Select(Connector connector, string fileSpec, bool isDirectory = false)
        {
            connector.RemoteFileInfo.Initialize();
            connector.RemoteFileInfo.FileSpec = fileSpec;
            connector.RemoteFileInfo.SetDirectory(isDirectory);
        }

        /// <summary>Name → length (-1 for a folder) of the entries listed for the folder.</summary>
        private static Dictionary<string, long> List(Connector connector, string folder)
        {
            var entries = new Dictionary<string, long>();
            DirListWriteItem collect = (sender, e) => { entries[e.FileInfo.FileSpec] = e.FileInfo.IsDirectory ? -1 : e.FileInfo.FileLength; return true; };
            connector.OnDirListWriteItem += collect;
            Select(connector, folder, true);
            bool listed = connector.DirectoryList();
            connector.OnDirListWriteItem -= collect;
            Assert.True(listed, connector.ErrorMessage);
            return entries;
        }

        private static ConnectorManager Connected(SiteParams site)
        {
            var manager = new ConnectorManager(site, new UserParams(), null);
            WDAPIResult connected = manager.Connect();
            Assert.True(connected.Success, connected.Error);
            return manager;
        }

        /// <summary>mkdir, upload, list, getinfo, download, rename, delete and rmdir under root (the bucket's folder or "").</summary>
        private void Sequence(ConnectorManager manager, string root)
        {
            string dir = root + "/d";
            byte[] content = new byte[150_000];
            new Random(3).NextBytes(content);
            string upload = Path.Combine(_local, "up.bin");
            File.WriteAllBytes(upload, content);
            using var context = new ConnectorContext(manager);
            Connector c = context.Connector;

            Select(c, dir, true);
            Assert.True(c.DirectoryCreate(), c.ErrorMessage);
            Assert.Equal(-1, List(c, root == "" ? "/" : root)["d"]);

            Select(c, dir + "/a.bin");
            Assert.True(c.FileUpload(upload), c.ErrorMessage);
            Assert.Equal(new Dictionary<string, long> { ["a.bin"] = content.Length }, List(c, dir));

            Select(c, dir + "/a.bin");
            Assert.True(c.FileGetInfo(), c.ErrorMessage);
            Assert.Equal(content.Length, c.RemoteFileInfo.FileLength);
            Assert.InRange(c.RemoteFileInfo.LastModifiedTime.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));

            Select(c, dir + "/a.bin");
            c.LocalFile = Path.Combine(_local, "down.bin");
            Assert.True(c.FileDownload(null), c.ErrorMessage);
            Assert.Equal(content, File.ReadAllBytes(c.LocalFile));

            Select(c, dir + "/a.bin");
            c.DestinationFileSpec = dir + "/b.bin";
            Assert.True(c.FileRename(), c.ErrorMessage);
            Assert.Equal(new[] { "b.bin" }, List(c, dir).Keys);

            // a folder rename moves that folder only: the sibling "d2" keeps its file
            Select(c, dir + "2/s.bin");
            Assert.True(c.FileUpload(upload), c.ErrorMessage);
            Select(c, dir, true);
            c.DestinationFileSpec = root + "/e";
            Assert.True(c.FileRename(), c.ErrorMessage);
            Assert.Equal(new[] { "s.bin" }, List(c, dir + "2").Keys);
            dir = root + "/e";
            Assert.Equal(new[] { "b.bin" }, List(c, dir).Keys);

            Select(c, dir + "/b.bin");
            Assert.True(c.FileDelete(), c.ErrorMessage);
            Assert.Empty(List(c, dir));

            Select(c, dir, true);
            Assert.True(c.DirectoryDelete(), c.ErrorMessage);
            Assert.DoesNotContain("e", List(c, root == "" ? "/" : root).Keys);
        }

        [Fact]
        public void AmazonS3_connector_lists_buckets_at_the_root_and_works_inside_one()
        {
            var manager = Connected(Site("AmazonS3"));
            using (var context = new ConnectorContext(manager))
            {
                Assert.Equal(-1, List(context.Connector, "/")[_bucket]);
            }
            Sequence(manager, "/" + _bucket);
        }

        [Theory]
        [InlineData("IBMStorage", false)]
        [InlineData("GoogleStorage", false)]
        [InlineData("GoogleStorage", true)]
        public void S3_style_connector_rooted_on_one_bucket_works(string connectorName, bool oauth)
        {
            Sequence(Connected(Site(connectorName, oauth, _bucket)), "");
        }

        [Theory]
        [InlineData("AmazonS3")]
        [InlineData("IBMStorage")]
        public void Signed_requests_connect_and_a_wrong_secret_is_refused(string connectorName)
        {
            var site = new SiteParams { SiteName = "t-signed", ConnectorName = connectorName, ServerUrl = moto.AuthUrl, AccessKey = moto.AuthKeys[0], SecretKey = moto.AuthKeys[1], ConnectionTimeout = 20 };
            Assert.True(new ConnectorManager(site, new UserParams(), null).Connect().Success);

            site.SecretKey = "not-the-secret";
            WDAPIResult refused = new ConnectorManager(site, new UserParams(), null).Connect();
            Assert.False(refused.Success);
            Assert.Contains("SignatureDoesNotMatch", refused.Error);
        }

        /// <summary>Runs the built program with its user data in a temp HOME without the user's settings file.</summary>
        private static JObject RunListBuckets(string option, params string[] args)
        {
            string home = Path.Combine(Path.GetTempPath(), "prog-s3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, ".local", "share", "WebDrive"));
            try
            {
                var (code, output) = ProgramRunner.Run(home, home, null, null, new[] { option }.Concat(args).ToArray());
                Assert.Equal(0, code);
                return JObject.Parse(output);
            }
            finally { try { Directory.Delete(home, true); } catch (IOException) { } }
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("IBMStorage", false)]
        [InlineData("GoogleStorage", false)]
        [InlineData("GoogleStorage", true)]
        public void Program_lists3buckets_prints_the_buckets(string connectorName, bool oauth)
        {
            string[] googleKey = connectorName == "GoogleStorage" ? GoogleBucket() : null;
            var args = new List<string> { "--url", googleKey != null ? GoogleUrl : moto.Url, "--projectid", "wd-project" };
            if (connectorName != null)
                args.AddRange(new[] { "--connector", connectorName });
            args.AddRange(oauth ? new[] { "--refreshtoken", SeedRefreshToken() }
                : new[] { "--accesskey", googleKey != null ? googleKey[0] : "testing", "--secretkey", googleKey != null ? googleKey[1] : "testing-secret" });

            JObject result = RunListBuckets("--lists3buckets", args.ToArray());
            Assert.Equal(0, (int)result["ErrorCode"]);
            Assert.Contains(result["BucketList"]["Buckets"], b => (string)b["Name"] == _bucket);
        }

        [Fact]
        public void Program_listbuckets_with_a_wrong_secret_prints_the_error()
        {
            JObject result = RunListBuckets("--listbuckets", "--url", moto.AuthUrl, "--accesskey", moto.AuthKeys[0], "--secretkey", "not-the-secret");
            Assert.NotEqual(0, (int)result["ErrorCode"]);
            Assert.StartsWith("BucketList failed: ", (string)result["Error"]);
            Assert.Contains("SignatureDoesNotMatch", (string)result["Error"]);
            Assert.Equal(JTokenType.Null, result["BucketList"].Type);
        }
    }
}
