using System;
using System.IO;
using System.Threading;
using WelvoNor;
using WelvoNor.CacheSystem;
using WelvoNor.Connectors;
using Xunit;

namespace BackEnd.Tests
{
    public class WelvoNorTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "wn-" + Guid.NewGuid().ToString("N"));

        public WelvoNorTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private SiteParams FileSystemSite(string folder)
        {
            Directory.CreateDirectory(folder);
            return new SiteParams { ConnectorName = "FileSystem", ServerUrl = folder, SiteName = "t" };
        }

        [Fact]
        public void ConnectorManager_lends_FileSystem_connectors_and_reuses_returned_ones()
        {
            string remote = Path.Combine(_root, "remote");
            var manager = new ConnectorManager(FileSystemSite(remote), new UserParams(), null);
    
            Assert.True(manager.Connect().Success);

            string local = Path.Combine(_root, "a.txt");
            File.WriteAllText(local, "hello");

            Connector first;
            using (var context = new ConnectorContext(manager))
            {
                first = context.Connector;
                first.RemoteFileInfo.FileSpec = "/a.txt";
                Assert.True(first.FileUpload(local));
            }
            Assert.Equal("hello", File.ReadAllText(Path.Combine(remote, "a.txt")));

            using (var context = new ConnectorContext(manager))
            {
                // the connector given back is lent again
                Assert.Same(first, context.Connector);
                var names = new System.Collections.Generic.List<string>();
                context.Connector.OnDirListWriteItem += (s, e) => { names.Add(e.FileInfo.FileSpec); return true; };
                context.Connector.RemoteFileInfo.FileSpec = "/";
                Assert.True(context.Connector.DirectoryList());
                Assert.Equal(new[] { "a.txt" }, names);

                byte[] got = new byte[5];
                context.Connector.RemoteFileInfo.FileSpec = "/a.txt";
                Assert.True(context.Connector.FileDownload((offset, data, length) => { Array.Copy(data, 0, got, offset, length); return true; }));
                Assert.Equal("hello", System.Text.Encoding.UTF8.GetString(got));
            }

            Assert.True(manager.GetConnector(out Connector second));
            Assert.True(manager.GetConnector(out Connector third));
            Assert.NotSame(second, third);
        }

        [Fact]
        public void PipeClient_and_PipeServer_exchange_a_command()
        {
            string pipe = "wn-test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var server = new PipeServer();
            server.Init(pipe, (string command, ref string response) =>
            {
                var cmd = Newtonsoft.Json.JsonConvert.DeserializeObject<PipeCommand>(command);
                response = "got " + cmd.Command + " " + cmd.Offline.Option;
            });
            try
            {
                var command = new PipeCommand { Command = "offline", Offline = new OfflineCommand { Option = "refresh", FileSpec = "/x" } };
                Assert.True(new PipeClient().SendCommand(pipe, command.GetJson(), out string response));
                Assert.Equal("got offline refresh", response);
            }
            finally
            {
                server.Shutdown(false);
            }
        }

        [Fact]
        public void CacheDatabase_keeps_a_listed_file_until_it_is_flushed()
        {
            var db = new CacheDatabase(Path.Combine(_root, "cache.db"), null, CancellationToken.None);
            Assert.True(db.Initialize(out _));

            var info = new CacheInfo { FileSpec = Path.DirectorySeparatorChar + "doc.txt" };
            info.FileInfo.FileName = "doc.txt";
            info.FileInfo.FileLength = 10;
            Assert.True(db.FileCreate(info));            // listed

            info.SetState(CacheInfo.ContentState.Complete);  // cached
            Assert.True(db.FileUpdate(info));
            var found = new CacheInfo();
            Assert.True(db.FileFind("doc.txt", ref found));
            Assert.True(found.IsValid);

            found.SetStateFlags(CacheInfo.ContentState.Stale);  // invalidated
            Assert.True(db.FileUpdate(found));
            var again = new CacheInfo();
            Assert.True(db.FileFind("doc.txt", ref again));
            Assert.True(again.IsStale);

            Assert.True(db.FileDelete(again));           // flushed
            var gone = new CacheInfo();
            Assert.False(db.FileFind("doc.txt", ref gone));
        }

        [Fact]
        public void CacheValidate_expires_a_folder_by_its_expiry_unit()
        {
            var validate = new CacheValidate(FileSystemSite(_root), new LoggerInstance(null));
            var info = new CacheInfo { FileSpec = "/sub", DownloadedTime = DateTime.UtcNow.AddSeconds(-10) };
            var hour = new CacheFileParams { ValidateMode = ValidationMode.Expiration, ExpireTime = 1, ExpireTimeUnit = ExpireTimeUnits.expireHours };
            var seconds = new CacheFileParams { ValidateMode = ValidationMode.Expiration, ExpireTime = 5, ExpireTimeUnit = ExpireTimeUnits.expireSeconds };
            Assert.False(validate.IsStale(info, null, hour));
            Assert.True(validate.IsStale(info, null, seconds));
        }
    }
}
