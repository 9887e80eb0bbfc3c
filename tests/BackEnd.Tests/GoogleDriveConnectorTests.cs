using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using WelvoNor;
using WelvoNor.Connectors;
using WelvoNor.Properties;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The Google Drive connector, made by ConnectorManager from a site's settings, against the cloud stand-in's
    /// Google Drive and its token endpoint.
    /// </summary>
    [Collection("cloud")]
    public class GoogleDriveConnectorTests : IDisposable
    {
        private readonly CloudStandInFixture standIn;
        private readonly string _local = Path.Combine(Path.GetTempPath(), "wn-gdrive-" + Guid.NewGuid().ToString("N"));
        private readonly string _dirName = "t-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public GoogleDriveConnectorTests(CloudStandInFixture standIn)
        {
            this.standIn = standIn;
            Directory.CreateDirectory(_local);
        }

        public void Dispose()
        {
            try { Directory.Delete(_local, true); } catch (IOException) { }
        }

        private SiteParams Site(string refreshToken = null)
        {
            if (refreshToken == null)
            {
                refreshToken = "gdconnector-" + Guid.NewGuid().ToString("N");
                string dir = Path.Combine(standIn.DataDir, "oauth");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "refresh_tokens.txt"), refreshToken + " google\n");
            }
            return new SiteParams { SiteName = "t-GoogleDrive", ConnectorName = "GoogleDrive", RefreshToken = refreshToken, ConnectionTimeout = 20 };
        }

        private static void Select(Connector connector, string fileSpec, bool isDirectory = false, string id = "", string parentId = "")
        {
            connector.RemoteFileInfo.Initialize();
            connector.RemoteFileInfo.FileSpec = fileSpec;
            connector.RemoteFileInfo.SetDirectory(isDirectory);
            connector.RemoteFileInfo.ServerFileId = id;
            connector.RemoteFileInfo.ServerParentFileId = parentId;
        }

        /// <summary>The entries listed for the folder (by its id, or the flags of a special folder), by name.</summary>
        private static Dictionary<string, ConnectorFileInfo> List(Connector connector, string folder, string id = "", ConnectorFileFlags flags = 0)
        {
            var entries = new Dictionary<string, ConnectorFileInfo>();
            DirListWriteItem collect = (sender, e) => { entries[e.FileInfo.FileSpec] = e.FileInfo.Clone(); return true; };
            connector.OnDirListWriteItem += collect;
            Select(connector, folder, true, id);
            connector.RemoteFileInfo.Flags = flags;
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

        [Fact]
        public void Connector_creates_uploads_downloads_renames_and_deletes_by_id()
        {
            var manager = Connected(Site());
            byte[] content = new byte[300_000];
            new Random(3).NextBytes(content);
            string upload = Path.Combine(_local, "up.bin");
            File.WriteAllBytes(upload, content);
            string dir = "/" + _dirName;
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Select(c, dir, true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);
                string dirId = c.RemoteFileInfo.ServerFileId;
                Assert.False(string.IsNullOrEmpty(dirId));
                var root = List(c, "/");
                Assert.True(root[_dirName].IsDirectory);

                DateTime modified = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                Select(c, dir + "/a.bin", parentId: dirId);
                c.RemoteFileInfo.LastModifiedTime = modified;
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                string fileId = c.RemoteFileInfo.ServerFileId;
                Assert.False(string.IsNullOrEmpty(fileId));
                Assert.Equal(new[] { "a.bin" }, List(c, dir, dirId).Keys);
                Assert.Equal(300_000, List(c, dir, dirId)["a.bin"].FileLength);

                Select(c, dir + "/a.bin", id: fileId);
                Assert.True(c.FileGetInfo(), c.ErrorMessage);
                Assert.Equal(300_000, c.RemoteFileInfo.FileLength);
                Assert.Equal(dirId, c.RemoteFileInfo.ServerParentFileId);
                Assert.Equal(modified, c.RemoteFileInfo.LastModifiedTime.ToUniversalTime());

                // the times set on the file are kept by the server
                DateTime changed = new DateTime(2023, 1, 2, 3, 4, 5, DateTimeKind.Utc);
                c.RemoteFileInfo.LastModifiedTime = changed;
                c.RemoteFileInfo.CreationTime = changed;
                Assert.True(c.FileSetInfo(), c.ErrorMessage);
                Select(c, dir + "/a.bin", id: fileId);
                Assert.True(c.FileGetInfo(), c.ErrorMessage);
                Assert.Equal(changed, c.RemoteFileInfo.LastModifiedTime.ToUniversalTime());

                Select(c, dir + "/a.bin", id: fileId);
                c.LocalFile = Path.Combine(_local, "down.bin");
                Assert.True(c.FileDownload(null), c.ErrorMessage);
                Assert.Equal(content, File.ReadAllBytes(c.LocalFile));

                // a rename in the folder, then a move to the root
                Select(c, dir + "/a.bin", id: fileId, parentId: dirId);
                c.DestinationFileSpec = dir + "/b.bin";
                c.DestinationFolderId = dirId;
                Assert.True(c.FileRename(), c.ErrorMessage);
                Assert.Equal(new[] { "b.bin" }, List(c, dir, dirId).Keys);

                string movedName = _dirName + ".bin";
                Select(c, dir + "/b.bin", id: fileId, parentId: dirId);
                c.DestinationFileSpec = "/" + movedName;
                c.DestinationFolderId = "";
                Assert.True(c.FileRename(), c.ErrorMessage);
                Assert.Empty(List(c, dir, dirId));
                Assert.Equal(300_000, List(c, "/")[movedName].FileLength);

                // deleting trashes: the item no longer shows nor answers FileGetInfo
                Select(c, "/" + movedName, id: fileId);
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.DoesNotContain(movedName, List(c, "/").Keys);
                Select(c, "/" + movedName, id: fileId);
                Assert.False(c.FileGetInfo());

                Select(c, dir, true, id: dirId);
                Assert.True(c.DirectoryDelete(), c.ErrorMessage);
                Assert.DoesNotContain(_dirName, List(c, "/").Keys);

                Assert.True(c.GetQuota(), c.ErrorMessage);
                Assert.True(c.TotalSpace > 0);
                Assert.InRange(c.FreeSpace, 0, c.TotalSpace);
            }
        }

        [Fact]
        public void Change_list_tells_of_a_new_folder_and_an_upload_after_the_first_call()
        {
            var manager = Connected(Site());
            string upload = Path.Combine(_local, "up.txt");
            File.WriteAllText(upload, "changes");
            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                Assert.True(c.SupportsChangeList);
                // the first call only takes the current position of the change list
                Assert.True(c.ListChanges(), c.ErrorMessage);
                string token = c.ChangeInfo.User.ChangeToken;
                Assert.False(string.IsNullOrEmpty(token));

                Select(c, "/" + _dirName, true);
                Assert.True(c.DirectoryCreate(), c.ErrorMessage);
                string dirId = c.RemoteFileInfo.ServerFileId;
                DateTime modified = new DateTime(2022, 2, 3, 4, 5, 6, DateTimeKind.Utc);
                Select(c, "/" + _dirName + "/c.txt", parentId: dirId);
                c.RemoteFileInfo.LastModifiedTime = modified;
                Assert.True(c.FileUpload(upload), c.ErrorMessage);
                string fileId = c.RemoteFileInfo.ServerFileId;

                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.NotEqual(token, c.ChangeInfo.User.ChangeToken);
                // the root's own id is reported as the empty id
                Assert.Contains(c.Changes, ch => ch.Id == dirId && ch.FileSpec == _dirName && ch.ParentId == "" && !ch.Removed);
                Assert.Contains(c.Changes, ch => ch.Id == fileId && ch.FileSpec == "c.txt" && ch.ParentId == dirId
                    && ch.TimeOfChange.ToUniversalTime() == modified);

                // nothing changed since: an empty list, the same position
                token = c.ChangeInfo.User.ChangeToken;
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.DoesNotContain(c.Changes, ch => ch.Id == fileId || ch.Id == dirId);

                Select(c, "/" + _dirName + "/c.txt", id: fileId);
                Assert.True(c.FileDelete(), c.ErrorMessage);
                Assert.True(c.ListChanges(), c.ErrorMessage);
                Assert.Contains(c.Changes, ch => ch.Id == fileId);
            }
        }

        [Fact]
        public void Root_lists_shared_with_me_and_shared_drives_and_google_docs_as_url_shortcuts()
        {
            var manager = Connected(Site());
            // a Google document made beside the connector, in a folder of the test's own
            string token = standIn.AccessToken("google", "https://oauth2.googleapis.com/token");
            string dirId, docId, viewLink;
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                JsonElement Post(string json)
                {
                    var resp = http.PostAsync("https://www.googleapis.com/drive/v3/files?fields=id,webViewLink", new StringContent(json, Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
                    string body = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Assert.True(resp.IsSuccessStatusCode, body);
                    return JsonDocument.Parse(body).RootElement;
                }
                dirId = Post("{\"name\":\"" + _dirName + "\",\"mimeType\":\"application/vnd.google-apps.folder\"}").GetProperty("id").GetString();
                JsonElement doc = Post("{\"name\":\"Budget\",\"mimeType\":\"application/vnd.google-apps.document\",\"parents\":[\"" + dirId + "\"]}");
                docId = doc.GetProperty("id").GetString();
                viewLink = doc.TryGetProperty("webViewLink", out JsonElement link) ? link.GetString() : "";
            }

            using (var context = new ConnectorContext(manager))
            {
                Connector c = context.Connector;
                var root = List(c, "/");
                Assert.True(root[Resources.SharedWithMe].IsSharedWithMe && root[Resources.SharedWithMe].IsDirectory);
                Assert.True(root[Resources.SharedDrives].IsSharedDrive && root[Resources.SharedDrives].IsDirectory);

                // the stand-in shares nothing with the user and has no shared drives; the special folders are not
                // repeated below the root
                Assert.Empty(List(c, "/" + Resources.SharedWithMe, flags: ConnectorFileFlags.IsSharedWithMe));
                Assert.Empty(List(c, "/" + Resources.SharedDrives, flags: ConnectorFileFlags.IsSharedDrive));

                var folder = List(c, "/" + _dirName, dirId);
                ConnectorFileInfo shortcut = Assert.Single(folder.Values);
                Assert.Equal("Budget.url", shortcut.FileSpec);
                Assert.Equal(docId, shortcut.ServerFileId);
                Assert.True((shortcut.Flags & ConnectorFileFlags.IsGoogleDoc) != 0);
                Assert.True((shortcut.FileAttributes & FileAttributes.ReadOnly) != 0);
                Assert.Equal("application/vnd.google-apps.document", shortcut.Metadata.MimeType);
                Assert.False(string.IsNullOrEmpty(viewLink));
                Assert.Equal(viewLink, shortcut.Metadata.FileUrl);
                Assert.Equal(GoogleDocs.GetShortcutFileData(viewLink, shortcut.Metadata.MimeType).Length, shortcut.FileLength);
            }

            // without the site's special folders the root shows neither
            SiteParams plain = Site();
            plain.IncludeSharedWithMe = false;
            plain.IncludeSharedDrives = false;
            using (var context = new ConnectorContext(Connected(plain)))
            {
                var root = List(context.Connector, "/");
                Assert.DoesNotContain(Resources.SharedWithMe, root.Keys);
                Assert.DoesNotContain(Resources.SharedDrives, root.Keys);
            }
        }

        [Fact]
        public void Refused_refresh_token_fails_the_connect_with_the_token_endpoints_error()
        {
            var manager = new ConnectorManager(Site("gdconnector-unknown-" + Guid.NewGuid().ToString("N")), new UserParams(), null);

            WDAPIResult connected = manager.Connect();

            Assert.Equal((int)WDErrorCode.ServerConnectFailed, connected.ErrorCode);
            Assert.Contains("invalid_grant", connected.Error);
            Assert.False(manager.GetConnector(out _));
        }
    }
}
