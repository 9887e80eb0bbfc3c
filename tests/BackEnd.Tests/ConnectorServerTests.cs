using System;
using System.Collections.Generic;
using System.IO;
using WelvoNor;
using WelvoNor.Connectors;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The FTP, SFTP and WebDAV connectors, made by ConnectorManager from a site's settings, against the
    /// local servers that stubs/servers/start.sh runs (settings in the WD_* variables of its env.sh).
    /// </summary>
    public class ConnectorServerTests : IDisposable
    {
        private readonly string _local = Path.Combine(Path.GetTempPath(), "wn-conn-" + Guid.NewGuid().ToString("N"));
        private readonly string _remoteDir = "/t-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public ConnectorServerTests()
        {
            Directory.CreateDirectory(_local);
        }

        public void Dispose()
        {
            try { Directory.Delete(_local, true); } catch (IOException) { }
        }

        private static string Env(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"{name} is not set: source stubs/servers/env.sh");
        }

        private static SiteParams Site(string connectorName, string password = null)
        {
            var site = new SiteParams { SiteName = "t-" + connectorName, ConnectorName = connectorName, UserName = Env("WD_TEST_USER"), PassWord = password ?? Env("WD_TEST_PASSWORD"), ConnectionTimeout = 20 };
            switch (connectorName)
            {
                case "FTP":
                    site.ServerUrl = Env("WD_SERVERS_HOST");
                    site.ServerPortEnable = true;
                    site.ServerPortNumber = Env("WD_FTP_PORT");
                    site.FtpPassive = true;
                    break;
                case "SFTP":
                    site.ServerUrl = Env("WD_SERVERS_HOST");
                    site.ServerPortEnable = true;
                    site.ServerPortNumber = Env("WD_SFTP_PORT");
                    site.RootFolderEnable = true;
                    site.RootFolder = Env("WD_SFTP_ROOT");
                    site.ServerHostKeyAutoAccept = true;
                    break;
                case "WebDAV":
                    site.ServerUrl = Env("WD_WEBDAV_URL");
                    site.CheckoutTimeout = 10;
                    break;
            }
            return site;
        }

        private static void Select(Connector connector, string fileSpec, bool isDirectory = false)
        {
            connector.RemoteFileInfo.Initialize();
            connector.RemoteFileInfo.FileSpec = fileSpec;
            connector.RemoteFileInfo.SetDirectory(isDirectory);
        }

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

        [Theory]
        [InlineData("FTP", true)]
        [InlineData("SFTP", true)]
        [InlineData("WebDAV", false)]   // the server keeps its own getlastmodified (a protected property)
        public void Connector_creates_uploads_downloads_renames_and_deletes_on_its_server(string connectorName, bool keepsModifiedTime)
        {
            var manager = new ConnectorManager(Site(connectorName), new UserParams(), null);
            WDAPIResult connected = manager.Connect();
            Assert.True(connected.Success, connected.Error);

            byte[] content = new byte[300_000];
            new Random(7).NextBytes(content);
            string upload = Path.Combine(_local, "up.bin");
            File.WriteAllBytes(upload, content);

            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Select(c, _remoteDir, true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);
                Assert.Equal(-1, List(c, "/")[_remoteDir.Substring(1)]);

                // as the cache does, the file's modified time goes with it
                DateTime modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                Select(c, _remoteDir + "/a.bin");
                c.RemoteFileInfo.LastModifiedTime = modified;
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                Assert.Equal(new Dictionary<string, long> { ["a.bin"] = content.Length }, List(c, _remoteDir));

                Select(c, _remoteDir + "/a.bin");
                Assert.True(c.FileGetInfo(), c.ErrorMessage);
                if (connectorName == "SFTP")
                    Assert.Equal(content.Length, c.RemoteFileInfo.FileLength);
                if (keepsModifiedTime)
                    Assert.Equal(modified, c.RemoteFileInfo.LastModifiedTime.ToUniversalTime());
                else
                    Assert.InRange(c.RemoteFileInfo.LastModifiedTime, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

                c.LocalFile = Path.Combine(_local, "down.bin");
                Assert.True(c.FileDownload(null), c.ErrorMessage);
                Assert.Equal(content, File.ReadAllBytes(c.LocalFile));

                c.DestinationFileSpec = _remoteDir + "/b.bin";
                Assert.True(c.FileRename(), c.ErrorMessage);
                Assert.Equal(new[] { "b.bin" }, List(c, _remoteDir).Keys);

                Select(c, _remoteDir + "/b.bin");
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.Empty(List(c, _remoteDir));

                Select(c, _remoteDir, true);
                Assert.True(c.DirectoryDelete(), c.ErrorMessage);
                Assert.DoesNotContain(_remoteDir.Substring(1), List(c, "/").Keys);
            }
        }

        [Theory]
        [InlineData("FTP", "530")]
        [InlineData("SFTP", "Permission denied")]
        [InlineData("WebDAV", "401")]
        public void Wrong_password_is_refused_with_the_connectors_error(string connectorName, string serverSays)
        {
            var manager = new ConnectorManager(Site(connectorName, "not-the-password"), new UserParams(), null);

            WDAPIResult connected = manager.Connect();

            Assert.Equal((int)WDErrorCode.ServerConnectFailed, connected.ErrorCode);
            Assert.Contains(serverSays, connected.Error);
            Assert.False(manager.GetConnector(out _));
        }

        [Fact]
        public void Sftp_unknown_host_key_is_refused_with_its_fingerprint_and_accepted_once_given()
        {
            SiteParams site = Site("SFTP");
            site.ServerHostKeyAutoAccept = false;

            WDAPIResult refused = new ConnectorManager(site, new UserParams(), null).Connect();

            Assert.Equal((int)WDErrorCode.ServerConnectFailed, refused.ErrorCode);
            Assert.Equal(20018u, refused.SubErrorCode);
            Assert.Equal(Env("WD_SFTP_FINGERPRINT"), refused.ServerHostKeyInfo.Fingerprint);
            Assert.Equal("ssh-ed25519", refused.ServerHostKeyInfo.Algorithm);

            site.ServerHostKeyFingerprintToAccept = refused.ServerHostKeyInfo.Fingerprint;
            WDAPIResult accepted = new ConnectorManager(site, new UserParams(), null).Connect();
            Assert.True(accepted.Success, accepted.Error);
        }

        [Fact]
        public void WebDav_checkout_locks_the_file_to_its_token_until_checkin()
        {
            var manager = new ConnectorManager(Site("WebDAV"), new UserParams(), null);
            Assert.True(manager.Connect().Success);
            string upload = Path.Combine(_local, "doc.txt");
            File.WriteAllText(upload, "first");
            string fileSpec = _remoteDir + ".txt";

            Assert.True(manager.GetConnector(out Connector owner));
            Assert.True(manager.GetConnector(out Connector other));
            Select(owner, fileSpec);
            Assert.True(owner.FileUpload(upload), owner.ErrorMessage);

            Assert.True(owner.FileCheckOut(), owner.ErrorMessage);
            string token = owner.CheckoutInfo.Token;
            Assert.StartsWith("opaquelocktoken:", token);

            // a writer without the token is refused (423 Locked); the lock shows in the file's info
            Select(other, fileSpec);
            Assert.False(other.FileUpload(upload));
            Assert.Equal(423, other.HttpError);
            Assert.True(other.FileCheckOutInfo(), other.ErrorMessage);
            Assert.Equal(token, other.CheckoutInfo.Token);
            Assert.Equal(Environment.UserName, other.CheckoutInfo.Owner);

            File.WriteAllText(upload, "second");
            Assert.True(owner.FileUpload(upload), owner.ErrorMessage);
            Assert.True(owner.FileCheckIn(), owner.ErrorMessage);

            other.CheckoutInfo = new FileCheckoutInfo();
            Select(other, fileSpec);
            Assert.True(other.FileCheckOutInfo(), other.ErrorMessage);
            Assert.Equal(string.Empty, other.CheckoutInfo.Token);
            // the owner's later requests carry no stale lock token
            Assert.True(owner.FileDelete(), owner.ErrorMessage);
        }
    }
}
