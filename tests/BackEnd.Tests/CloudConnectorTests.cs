using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Azure.Storage;
using Azure.Storage.Blobs;
using WelvoNor;
using WelvoNor.Connectors;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts azurite (stubs/servers/azurite.sh) when it is not answering. The Azure Blob connector reaches it
    /// through the cloud stand-in, which serves the account's blob host name.
    /// </summary>
    public sealed class AzuriteFixture
    {
        public const string Account = "devstoreaccount1";
        // azurite's published development account key
        public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public AzuriteFixture()
        {
            string root = AppContext.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "stubs", "servers", "azurite.sh")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Assert.True(root != null, "repository root with stubs/servers/azurite.sh not found above " + AppContext.BaseDirectory);
            var psi = new ProcessStartInfo("bash", "stubs/servers/azurite.sh") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true };
            using var p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, "stubs/servers/azurite.sh failed: " + output);
        }
    }

    /// <summary>
    /// The Box, Dropbox and Azure Blob connectors, made by ConnectorManager from a site's settings, against the
    /// cloud stand-in (Box, Dropbox and their token endpoints) and azurite (Azure Blob).
    /// </summary>
    [Collection("cloud")]
    public class CloudConnectorTests : IDisposable, IClassFixture<AzuriteFixture>
    {
        private readonly CloudStandInFixture standIn;
        private readonly string _local = Path.Combine(Path.GetTempPath(), "wn-cloud-" + Guid.NewGuid().ToString("N"));
        private readonly string _dirName = "t-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public CloudConnectorTests(CloudStandInFixture standIn, AzuriteFixture azurite)
        {
            this.standIn = standIn;
            Directory.CreateDirectory(_local);
        }

        public void Dispose()
        {
            try { Directory.Delete(_local, true); } catch (IOException) { }
        }

        private string SeedRefreshToken(string service)
        {
            string refresh = "cloudconnector-" + service + "-" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(standIn.DataDir, "oauth");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "refresh_tokens.txt"), refresh + " " + service + "\n");
            return refresh;
        }

        /// <summary>A site of the connector with its own profile file, which the connectors save refreshed tokens to.</summary>
        private SiteParams Site(string connectorName, string refreshToken)
        {
            return new SiteParams { SiteName = "t-" + connectorName, ConnectorName = connectorName, RefreshToken = refreshToken, ConnectionTimeout = 20, FileSpec = Path.Combine(_local, "site.json") };
        }

        private static SiteParams AzureSite(string key)
        {
            var site = new SiteParams { SiteName = "t-AzureBlob", ConnectorName = "AzureBlob", StorageAuthMode = StorageLoginMode.AccessKey, AzureStorageAccountName = AzuriteFixture.Account, AccessKey = key, ConnectionTimeout = 20 };
            site.AzureContainerList = new List<string>();
            return site;
        }

        private static void Select(Connector connector, string fileSpec, bool isDirectory = false, string id = "", string parentId = "")
        {
            connector.RemoteFileInfo.Initialize();
            connector.RemoteFileInfo.FileSpec = fileSpec;
            connector.RemoteFileInfo.SetDirectory(isDirectory);
            connector.RemoteFileInfo.ServerFileId = id;
            connector.RemoteFileInfo.ServerParentFileId = parentId;
        }

        /// <summary>Name → length (-1 for a folder) of the entries listed for the folder (and its id, for Box).</summary>
        private static Dictionary<string, long> List(Connector connector, string folder, string id = "")
        {
            var entries = new Dictionary<string, long>();
            DirListWriteItem collect = (sender, e) => { entries[e.FileInfo.FileSpec] = e.FileInfo.IsDirectory ? -1 : e.FileInfo.FileLength; return true; };
            connector.OnDirListWriteItem += collect;
            Select(connector, folder, true, id);
            bool listed = connector.DirectoryList();
            connector.OnDirListWriteItem -= collect;
            Assert.True(listed, connector.ErrorMessage);
            return entries;
        }

        private string WriteUpload(int length)
        {
            byte[] content = new byte[length];
            new Random(length).NextBytes(content);
            string upload = Path.Combine(_local, "up.bin");
            File.WriteAllBytes(upload, content);
            return upload;
        }

        private static ConnectorManager Connected(SiteParams site)
        {
            var manager = new ConnectorManager(site, new UserParams(), null);
            WDAPIResult connected = manager.Connect();
            Assert.True(connected.Success, connected.Error);
            return manager;
        }

        [Fact]
        public void Box_connector_creates_uploads_downloads_renames_and_deletes_by_id()
        {
            SiteParams site = Site("Box", SeedRefreshToken("box"));
            var manager = Connected(site);
            // the refreshed tokens are saved in the site's profile
            SiteParams saved = Utility.LoadSiteParams(site.FileSpec);
            Assert.Equal(site.RefreshToken, saved.RefreshToken);
            Assert.False(string.IsNullOrEmpty(saved.AccessToken));

            string upload = WriteUpload(200_000);
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Select(c, "/" + _dirName, true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);
                string dirId = c.RemoteFileInfo.ServerFileId;
                Assert.StartsWith("d:", dirId);
                Assert.Equal(-1, List(c, "/")[_dirName]);

                DateTime modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                Select(c, "/" + _dirName + "/a.bin", parentId: dirId);
                c.RemoteFileInfo.LastModifiedTime = modified;
                c.RemoteFileInfo.CreationTime = modified;
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                string fileId = c.RemoteFileInfo.ServerFileId;
                Assert.StartsWith("f:", fileId);
                Assert.Equal(new Dictionary<string, long> { ["a.bin"] = 200_000 }, List(c, "/" + _dirName, dirId));

                Select(c, "/" + _dirName + "/a.bin", id: fileId);
                Assert.True(c.FileGetInfo(), c.ErrorMessage);
                Assert.Equal(200_000, c.RemoteFileInfo.FileLength);
                Assert.Equal(dirId, c.RemoteFileInfo.ServerParentFileId);
                // the connector reads Box's own modified time, not the client time sent with the upload
                Assert.InRange(c.RemoteFileInfo.LastModifiedTime.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));

                Select(c, "/" + _dirName + "/a.bin", id: fileId);
                c.LocalFile = Path.Combine(_local, "down.bin");
                Assert.True(c.FileDownload(null), c.ErrorMessage);
                Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(c.LocalFile));

                Select(c, "/" + _dirName + "/a.bin", id: fileId, parentId: dirId);
                c.DestinationFileSpec = "/" + _dirName + "/b.bin";
                c.DestinationFolderId = dirId;
                Assert.True(c.FileRename(), c.ErrorMessage);
                Assert.Equal(new[] { "b.bin" }, List(c, "/" + _dirName, dirId).Keys);

                Select(c, "/" + _dirName + "/b.bin", id: fileId, parentId: dirId);
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.Empty(List(c, "/" + _dirName, dirId));

                Select(c, "/" + _dirName, true, id: dirId);
                Assert.True(c.DirectoryDelete(), c.ErrorMessage);
                Assert.DoesNotContain(_dirName, List(c, "/").Keys);
            }
        }

        /// <summary>
        /// The shell from the program's start: put on Box makes a new file or updates the one of that name, and getinfo on SFTP (a second
        /// site opened in the same session) shows the listed file's own size after an rmdir.
        /// </summary>
        [Fact]
        public void Cli_put_on_Box_then_getinfo_on_SFTP()
        {
            string home = Path.Combine(_local, "home"), sites = Path.Combine(home, ".local", "share", "WebDrive", "Sites");
            Directory.CreateDirectory(sites);
            File.WriteAllText(Path.Combine(sites, "box.json"), $"{{ \"SiteName\": \"box\", \"ConnectorName\": \"Box\", \"RefreshToken\": \"{SeedRefreshToken("box")}\" }}");
            string sftp = $"{{ \"SiteName\": \"sftp\", \"ConnectorName\": \"SFTP\", \"ServerUrl\": \"127.0.0.1\", \"ServerPortEnable\": true, \"ServerPortNumber\": \"{Environment.GetEnvironmentVariable("WD_SFTP_PORT")}\", "
                + $"\"UserName\": \"{Environment.GetEnvironmentVariable("WD_TEST_USER")}\", \"PassWord\": \"{Environment.GetEnvironmentVariable("WD_TEST_PASSWORD")}\", \"RootFolderEnable\": true, \"RootFolder\": \"{Environment.GetEnvironmentVariable("WD_SFTP_ROOT")}\", \"ServerHostKeyAutoAccept\": true }}";
            File.WriteAllText(Path.Combine(sites, "sftp.json"), sftp);
            File.WriteAllText(Path.Combine(_local, "a.txt"), "twenty-two bytes: abc\n");
            Directory.CreateDirectory(Path.Combine(_local, "v2"));
            File.WriteAllText(Path.Combine(_local, "v2", "a.txt"), "second a\n");
            byte[] b = new byte[5000];
            new Random(5).NextBytes(b);
            File.WriteAllBytes(Path.Combine(_local, "b.bin"), b);
            string d = _dirName;

            var cli = ProgramRunner.Run(home, _local, $"dir\nmkdir {d}\ndir\ncd {d}\ndir\nput a.txt\nput v2/a.txt\nput b.bin\ndir\nget a.txt a.got\nget b.bin b.got\n"
                + $"open sftp\nmkdir {d}\ndir\ncd {d}\nput a.txt\nmkdir d2\ndir\nrmdir d2\ngetinfo a.txt\ndelete a.txt\ncd ..\ndir\nrmdir {d}\nquit\n", null, "--cli", "--sitename", "box");

            Assert.Equal(0, cli.Code);
            // the second put of a.txt updates the file that is already there
            Assert.Equal("second a\n", File.ReadAllText(Path.Combine(_local, "a.got")));
            Assert.Equal(b, File.ReadAllBytes(Path.Combine(_local, "b.got")));
            Assert.Contains($"File: /{d}/a.txt\nSize: 22\n", cli.Out);
        }

        [Fact]
        public void Dropbox_connector_creates_uploads_downloads_renames_deletes_and_lists_changes()
        {
            var manager = Connected(Site("Dropbox", SeedRefreshToken("dropbox")));
            string dir = "/" + _dirName;
            string upload = WriteUpload(300_000);
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Assert.True(c.SupportsChangeList);
                // the first call only takes the current position of the change list
                Assert.True(c.ListChanges(), c.ErrorMessage);

                Select(c, dir, true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);
                Assert.Equal(-1, List(c, "/")[_dirName]);

                DateTime modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                Select(c, dir + "/a.bin");
                c.RemoteFileInfo.LastModifiedTime = modified;
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                Assert.False(string.IsNullOrEmpty(c.RemoteFileInfo.ServerFileId));
                Assert.Equal(new Dictionary<string, long> { ["a.bin"] = 300_000 }, List(c, dir));
                // a second listing lists the whole folder again, not what changed since the first
                Assert.Equal(new Dictionary<string, long> { ["a.bin"] = 300_000 }, List(c, dir));

                // what changed since the first call: the new folder and the uploaded file
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.Contains(c.Changes, ch => ch.FileSpec == Utility.NormalizePath(dir + "/a.bin") && !ch.IsFolder && !ch.Removed && ch.TimeOfChange.ToUniversalTime() == modified);
                Assert.Contains(c.Changes, ch => ch.FileSpec == Utility.NormalizePath(dir) && ch.IsFolder);

                Select(c, dir + "/a.bin");
                Assert.True(c.FileGetInfo(), c.ErrorMessage);
                Assert.Equal(300_000, c.RemoteFileInfo.FileLength);
                Assert.Equal(modified, c.RemoteFileInfo.LastModifiedTime.ToUniversalTime());

                Select(c, dir + "/a.bin");
                c.LocalFile = Path.Combine(_local, "down.bin");
                Assert.True(c.FileDownload(null), c.ErrorMessage);
                Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(c.LocalFile));

                Select(c, dir + "/a.bin");
                c.DestinationFileSpec = dir + "/b.bin";
                Assert.True(c.FileRename(), c.ErrorMessage);
                Assert.Equal(new[] { "b.bin" }, List(c, dir).Keys);

                Select(c, dir + "/b.bin");
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.Empty(List(c, dir));

                // the change list then tells of the rename and the deletion
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.Contains(c.Changes, ch => ch.FileSpec == Utility.NormalizePath(dir + "/a.bin") && ch.Removed);

                Select(c, dir, true);
                Assert.True(c.DirectoryDelete(), c.ErrorMessage);
                Assert.DoesNotContain(_dirName, List(c, "/").Keys);
            }
        }

        [Fact]
        public void AzureBlob_connector_with_the_account_key_creates_uploads_downloads_renames_and_deletes()
        {
            // the site's container (BucketName) is there beforehand; its folders are blob name prefixes
            string container = _dirName;
            var containerUri = new Uri($"https://{AzuriteFixture.Account}.blob.core.windows.net/{container}");
            new BlobContainerClient(containerUri, new StorageSharedKeyCredential(AzuriteFixture.Account, AzuriteFixture.Key)).Create();
            SiteParams site = AzureSite(AzuriteFixture.Key);
            site.BucketName = container;
            var manager = Connected(site);
            string upload = WriteUpload(250_000);
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Select(c, "/sub", true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);

                Select(c, "/sub/a.bin");
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                Assert.Equal(250_000, c.RemoteFileInfo.FileLength);
                Assert.Equal(new Dictionary<string, long> { ["sub"] = -1 }, List(c, "/"));
                Assert.Equal(new Dictionary<string, long> { ["a.bin"] = 250_000 }, List(c, "/sub"));

                Select(c, "/sub/a.bin");
                Assert.True(c.FileGetInfo(), c.ErrorMessage);
                Assert.Equal(250_000, c.RemoteFileInfo.FileLength);
                Assert.InRange(c.RemoteFileInfo.LastModifiedTime.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));

                Select(c, "/sub/a.bin");
                c.LocalFile = Path.Combine(_local, "down.bin");
                // a larger file already there is replaced whole
                File.WriteAllBytes(c.LocalFile, new byte[300_000]);
                Assert.True(c.FileDownload(null), c.ErrorMessage);
                Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(c.LocalFile));

                // handed a data callback (as the cache does), it still writes the local file
                Select(c, "/sub/a.bin");
                c.LocalFile = Path.Combine(_local, "down2.bin");
                Assert.True(c.FileDownload((offset, data, length) => true), c.ErrorMessage);
                Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(c.LocalFile));

                Select(c, "/sub/a.bin");
                c.DestinationFileSpec = "/sub/b.bin";
                Assert.True(c.FileRename(), c.ErrorMessage);
                Assert.Equal(new[] { "b.bin" }, List(c, "/sub").Keys);

                Select(c, "/sub/b.bin");
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.Empty(List(c, "/sub"));
                Select(c, "/sub/b.bin");
                Assert.False(c.FileGetInfo());

                Select(c, "/sub", true);
                Assert.True(c.DirectoryDelete(), c.ErrorMessage);
                Assert.Empty(List(c, "/"));
            }
        }

        [Theory]
        [InlineData("Box", "invalid_grant")]
        [InlineData("Dropbox", "")]   // Dropbox's connector logs the token endpoint's answer and gives no message
        [InlineData("AzureBlob", "invalid_grant")]
        public void Refused_refresh_token_fails_the_connect_with_the_connectors_error(string connectorName, string serverSays)
        {
            var manager = new ConnectorManager(Site(connectorName, "cloudconnector-unknown-" + Guid.NewGuid().ToString("N")), new UserParams(), null);

            WDAPIResult connected = manager.Connect();

            Assert.Equal((int)WDErrorCode.ServerConnectFailed, connected.ErrorCode);
            Assert.Contains(serverSays, connected.Error);
            Assert.False(manager.GetConnector(out _));
        }

        [Fact]
        public void AzureBlob_wrong_account_key_fails_the_connect_with_the_servers_error()
        {
            string wrongKey = Convert.ToBase64String(new byte[64]);
            var manager = new ConnectorManager(AzureSite(wrongKey), new UserParams(), null);

            WDAPIResult connected = manager.Connect();

            Assert.Equal((int)WDErrorCode.ServerConnectFailed, connected.ErrorCode);
            Assert.Contains("AuthorizationFailure", connected.Error);
        }
    }
}
