using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using WelvoNor;
using WelvoNor.Connectors;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The OneDrive connector ("OneDrive", "OneDriveBusiness", "SharePointOnline"), made by ConnectorManager from a
    /// site's settings, against the Graph stand-in; and the program's --listsites and --sharepointurl, which call it.
    /// </summary>
    [Collection("cloud")]
    public class OneDriveConnectorTests : IDisposable
    {
        private const string SharePointHost = "standin.sharepoint.com";
        private readonly CloudStandInFixture standIn;
        private readonly string _local = Path.Combine(Path.GetTempPath(), "wn-onedrive-" + Guid.NewGuid().ToString("N"));
        private readonly string _dirName = "t-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public OneDriveConnectorTests(CloudStandInFixture standIn)
        {
            this.standIn = standIn;
            Directory.CreateDirectory(_local);
        }

        public void Dispose()
        {
            try { Directory.Delete(_local, true); } catch (IOException) { }
        }

        private string SeedRefreshToken()
        {
            string refresh = "onedriveconnector-" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(standIn.DataDir, "oauth");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "refresh_tokens.txt"), refresh + " microsoft\n");
            return refresh;
        }

        private SiteParams Site(string connectorName, string refreshToken)
        {
            return new SiteParams { SiteName = "t-" + connectorName, ConnectorName = connectorName, RefreshToken = refreshToken, ConnectionTimeout = 20, FileSpec = Path.Combine(_local, "site.json") };
        }

        private static ConnectorManager Connected(SiteParams site)
        {
            var manager = new ConnectorManager(site, new UserParams(), null);
            WDAPIResult connected = manager.Connect();
            Assert.True(connected.Success, connected.Error);
            return manager;
        }

        private static void Select(Connector connector, string fileSpec, bool isDirectory = false, string id = "", string parentId = "")
        {
            connector.RemoteFileInfo.Initialize();
            connector.RemoteFileInfo.FileSpec = fileSpec;
            connector.RemoteFileInfo.SetDirectory(isDirectory);
            connector.RemoteFileInfo.ServerFileId = id;
            connector.RemoteFileInfo.ServerParentFileId = parentId;
        }

        /// <summary>Name → (length, -1 for a folder; server id) of the entries listed for the folder.</summary>
        private static Dictionary<string, (long Length, string Id)> List(Connector connector, string folder, string id = "")
        {
            var entries = new Dictionary<string, (long, string)>();
            DirListWriteItem collect = (sender, e) => { entries[e.FileInfo.FileSpec] = (e.FileInfo.IsDirectory ? -1 : e.FileInfo.FileLength, e.FileInfo.ServerFileId); return true; };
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
            string upload = Path.Combine(_local, "up-" + length + ".bin");
            File.WriteAllBytes(upload, content);
            return upload;
        }

        /// <summary>
        /// mkdir, list, upload, getinfo, download, rename, delete and rmdir under the folder "root" (path "/" or a
        /// SharePoint drive's name) whose id is rootId.
        /// </summary>
        private void Sequence(Connector c, string root, string rootId)
        {
            string dir = root.TrimEnd('/') + "/" + _dirName;
            Select(c, dir, true, parentId: rootId);
            Assert.True(c.DirectoryCreate(), c.ErrorMessage);
            string dirId = c.RemoteFileInfo.ServerFileId;
            Assert.Contains("fileid=", dirId);
            Assert.Equal((-1, dirId), List(c, root, rootId)[_dirName]);

            string upload = WriteUpload(400_000);
            DateTime modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            Select(c, dir + "/a.bin", parentId: dirId);
            c.RemoteFileInfo.LastModifiedTime = modified;
            c.RemoteFileInfo.CreationTime = modified;
            Assert.True(c.FileUpload(upload), c.ErrorMessage);
            string fileId = c.RemoteFileInfo.ServerFileId;
            Assert.Contains("fileid=", fileId);
            var listed = List(c, dir, dirId);
            Assert.Equal(new[] { "a.bin" }, listed.Keys);
            Assert.Equal((400_000L, fileId), listed["a.bin"]);

            Select(c, dir + "/a.bin", id: fileId, parentId: dirId);
            Assert.True(c.FileGetInfo(), c.ErrorMessage);
            Assert.Equal("a.bin", c.RemoteFileInfo.FileSpec);
            Assert.Equal(400_000, c.RemoteFileInfo.FileLength);
            Assert.False(c.RemoteFileInfo.IsDirectory);

            Select(c, dir + "/a.bin", id: fileId, parentId: dirId);
            c.LocalFile = Path.Combine(_local, "down.bin");
            Assert.True(c.FileDownload(null), c.ErrorMessage);
            Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(c.LocalFile));

            // uploading again over the file's id replaces its content
            string upload2 = WriteUpload(1_000);
            Select(c, dir + "/a.bin", id: fileId, parentId: dirId);
            Assert.True(c.FileUpload(upload2), c.ErrorMessage);
            Assert.Equal((1_000L, fileId), List(c, dir, dirId)["a.bin"]);

            Select(c, dir + "/a.bin", id: fileId, parentId: dirId);
            c.DestinationFileSpec = dir + "/b.bin";
            c.DestinationFolderId = dirId;
            Assert.True(c.FileRename(), c.ErrorMessage);
            Assert.Equal(new[] { "b.bin" }, List(c, dir, dirId).Keys);

            Select(c, dir + "/b.bin", id: fileId, parentId: dirId);
            Assert.True(c.FileDelete(), c.ErrorMessage);
            Assert.Empty(List(c, dir, dirId));
            Select(c, dir + "/b.bin", id: fileId, parentId: dirId);
            Assert.False(c.FileGetInfo());
            Assert.Contains("404", c.ErrorMessage);

            Select(c, dir, true, id: dirId, parentId: rootId);
            Assert.True(c.DirectoryDelete(), c.ErrorMessage);
            Assert.DoesNotContain(_dirName, List(c, root, rootId).Keys);
        }

        [Theory]
        [InlineData("OneDrive")]
        [InlineData("OneDriveBusiness")]
        public void Connector_creates_uploads_downloads_renames_deletes_and_gives_the_quota(string connectorName)
        {
            var manager = Connected(Site(connectorName, SeedRefreshToken()));
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Assert.IsType<ConnectorOneDrive>(c);
                Sequence(c, "/", "");

                Assert.True(c.GetQuota(), c.ErrorMessage);
                Assert.Equal(10L << 30, c.TotalSpace);
                Assert.InRange(c.FreeSpace, 1, c.TotalSpace);
            }
        }

        [Fact]
        public void SharePoint_lists_the_default_sites_drives_works_in_one_and_checks_files_out_and_in()
        {
            SiteParams site = Site("SharePointOnline", SeedRefreshToken());
            site.SiteList = new List<ConnectorOneDrive.SubSiteInfo>();
            site.IncludeSubSites = true;
            var manager = Connected(site);
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Assert.True(c.SupportsChangeList);
                // the root lists the default site's document library, then its subsites' (the stand-in's default site has
                // none), then "Shared with me"
                var drives = List(c, "/");
                Assert.Equal(new[] { "Communication site - Documents", "Shared with me" }, drives.Keys);
                string driveRootId = drives["Communication site - Documents"].Id;
                Assert.Matches("^drive=b!.+\\|fileid=01[0-9A-F]{32}$", driveRootId);

                Sequence(c, "/Communication site - Documents", driveRootId);

                string upload = WriteUpload(10);
                string file = "/Communication site - Documents/" + _dirName + ".bin";
                Select(c, file, parentId: driveRootId);
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                string fileId = c.RemoteFileInfo.ServerFileId;
                Assert.StartsWith(driveRootId.Split('|')[0] + "|fileid=", fileId);

                Select(c, file, id: fileId, parentId: driveRootId);
                Assert.True(c.FileCheckOut(), c.ErrorMessage);
                Assert.True(Guid.TryParse(c.CheckoutInfo.Token.Trim('{', '}'), out _), c.CheckoutInfo.Token);
                Assert.Equal(Environment.UserName, c.CheckoutInfo.Owner);
                Select(c, file, id: fileId, parentId: driveRootId);
                Assert.True(c.FileCheckIn(), c.ErrorMessage);

                Select(c, file, id: fileId, parentId: driveRootId);
                Assert.True(c.FileDelete(), c.ErrorMessage);
                // a file that is gone can't be checked out
                Select(c, file, id: fileId, parentId: driveRootId);
                Assert.False(c.FileCheckOut());
                Assert.Contains("404", c.ErrorMessage);
            }
        }

        [Fact]
        public void Changes_report_what_was_added_and_removed_since_the_last_call()
        {
            var manager = Connected(Site("OneDrive", SeedRefreshToken()));
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Assert.True(c.SupportsChangeList);
                // the first call only takes the drive's current position
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.Empty(c.Changes);

                Select(c, "/" + _dirName, true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);
                string dirId = c.RemoteFileInfo.ServerFileId;
                Select(c, "/" + _dirName + "/a.bin", parentId: dirId);
                c.RemoteFileInfo.LastModifiedTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                Assert.True(c.FileUpload(WriteUpload(5_000)), c.ErrorMessage);
                string fileId = c.RemoteFileInfo.ServerFileId;

                Assert.True(c.ListChanges(), c.ErrorMessage);
                ConnectorChange added = Assert.Single(c.Changes, ch => ch.FileSpec == "a.bin");
                Assert.Equal(fileId, added.Id);
                Assert.Equal(dirId, added.ParentId);
                Assert.Equal(5_000, added.FileLength);
                Assert.False(added.Removed);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), added.TimeOfChange.ToUniversalTime());
                // the new folder sits in the root, so its parent id is given empty
                Assert.Equal("", Assert.Single(c.Changes, ch => ch.FileSpec == _dirName).ParentId);

                // nothing changed since
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.Empty(c.Changes);

                Select(c, "/" + _dirName + "/a.bin", id: fileId, parentId: dirId);
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.True(Assert.Single(c.Changes, ch => ch.Id == fileId).Removed);

                Select(c, "/" + _dirName, true, id: dirId);
                Assert.True(c.DirectoryDelete(), c.ErrorMessage);
            }
        }

        [Theory]
        [InlineData("OneDrive")]
        [InlineData("SharePointOnline")]
        public void A_refused_refresh_token_fails_the_connect_with_the_oauth_sub_error(string connectorName)
        {
            var manager = new ConnectorManager(Site(connectorName, "not-seeded-" + Guid.NewGuid().ToString("N")), new UserParams(), null);
            WDAPIResult connected = manager.Connect();
            Assert.False(connected.Success);
            Assert.Equal((uint)WDErrorCode.AuthenticationFailed, connected.SubErrorCode);
            // the token endpoint's 400 (invalid_grant) is given as the sign-in failure text; OneDrive then still asks
            // for its root folder (unsigned), whose 401 is the last error
            if (connectorName == "SharePointOnline")
                Assert.Contains(WelvoNor.Properties.Resources.SharePointAuthenticateFailed, connected.Error);
            else
                Assert.Contains("GetRootFolderId '' failed: HTTP protocol error. 401", connected.Error);
            Assert.False(manager.GetConnector(out _));
        }

        /// <summary>The built program run with its user data in a temp HOME.</summary>
        private string RunProgram(params string[] args)
        {
            string home = Path.Combine(_local, "home");
            // no user's settings file: --listsites and --sharepointurl take the defaults
            Directory.CreateDirectory(Path.Combine(home, ".local", "share", "WebDrive"));
            return ProgramRunner.Run(home, _local, null, null, args).Out;
        }

        private static (string[] Names, JsonElement Result) Sites(string output)
        {
            JsonElement result = JsonDocument.Parse(output).RootElement;
            Assert.Equal(0, result.GetProperty("ErrorCode").GetInt32());
            var names = result.GetProperty("SiteList").GetProperty("Sites").EnumerateArray().Select(s => s.GetProperty("SiteName").GetString()).ToArray();
            foreach (var s in result.GetProperty("SiteList").GetProperty("Sites").EnumerateArray())
                Assert.StartsWith(SharePointHost + ",", s.GetProperty("Id").GetString());
            return (names, result);
        }

        [Fact]
        public void Program_lists_the_sharepoint_sites_and_looks_one_up_by_url()
        {
            string token = SeedRefreshToken();
            var (roots, listed) = Sites(RunProgram("--listsites", "--accesskey", "x", "--refreshtoken", token));
            Assert.Equal(new[] { "Communication site", "Team Site", "Projects" }, roots);
            // the raw reply is passed on base64-encoded, and holds the subsite too
            string raw = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(listed.GetProperty("SiteList").GetProperty("RawResponse").GetString()));
            Assert.Equal(4, JsonDocument.Parse(raw).RootElement.GetProperty("value").GetArrayLength());

            var (all, _) = Sites(RunProgram("--listsites", "--accesskey", "x", "--refreshtoken", token, "--includesubsites"));
            Assert.Equal(new[] { "Communication site", "Team Site", "Projects", "Archive" }, all);

            var (found, lookup) = Sites(RunProgram("--sharepointurl", $"https://{SharePointHost}/sites/Projects/Archive", "--accesskey", "x", "--refreshtoken", token));
            Assert.Equal(new[] { "Archive" }, found);
            string archiveId = lookup.GetProperty("SiteList").GetProperty("Sites")[0].GetProperty("Id").GetString();
            var (_, allResult) = Sites(RunProgram("--listsites", "--accesskey", "x", "--refreshtoken", token, "--includesubsites"));
            Assert.Equal(archiveId, allResult.GetProperty("SiteList").GetProperty("Sites")[3].GetProperty("Id").GetString());

            // an unknown site is Graph's 404, reported as the error
            JsonElement missing = JsonDocument.Parse(RunProgram("--sharepointurl", $"https://{SharePointHost}/sites/NoSuchSite", "--accesskey", "x", "--refreshtoken", token)).RootElement;
            Assert.Equal((int)WDErrorCode.InvalidParameter, missing.GetProperty("ErrorCode").GetInt32());
            Assert.Contains("Requested site could not be found", missing.GetProperty("Error").GetString());

            // a refused token: the connect fails, so no site list and (as written) no error
            JsonElement refused = JsonDocument.Parse(RunProgram("--listsites", "--accesskey", "x", "--refreshtoken", "not-seeded")).RootElement;
            Assert.Equal(JsonValueKind.Null, refused.GetProperty("SiteList").ValueKind);
            Assert.Equal(0, refused.GetProperty("ErrorCode").GetInt32());

            JsonElement noToken = JsonDocument.Parse(RunProgram("--listsites", "--accesskey", "x")).RootElement;
            Assert.Contains("--refreshtoken option not specified", noToken.GetProperty("Error").GetString());
        }
    }
}
