using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using nsoftware.ZenleRix;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("cloud")]
    public class GoogleDriveComponentTests
    {
        private readonly CloudStandInFixture standIn;
        private readonly string folderName = "apptests-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public GoogleDriveComponentTests(CloudStandInFixture standIn) { this.standIn = standIn; }

        private Googledrive NewClient()
        {
            var drive = new Googledrive();
            drive.Authorization = "Bearer " + standIn.AccessToken("google", "https://oauth2.googleapis.com/token");
            return drive;
        }

        /// <summary>Uploads as the connector does: the new resource's parent and time in Resources[0].</summary>
        private static string Upload(Googledrive drive, string parentId, string name)
        {
            drive.Resources.Clear();
            drive.Resources.Add(new GDriveResource { Name = name, ParentIds = parentId, ModifiedTime = "2021-03-04T05:06:07.000Z" });
            drive.UploadFile(name, "");
            return drive.Resources[0].Id;
        }

        [Fact]
        public void UploadListAndDownloadFiles()
        {
            using var drive = NewClient();
            drive.ListResourcesScope = GoogledriveListResourcesScopes.lrsAllDrives;
            string folderId = drive.CreateFolder(folderName, "root");
            Assert.False(string.IsNullOrEmpty(folderId));

            string text = "hello from the Googledrive component\n";
            drive.ResourceData = text;
            string smallId = Upload(drive, folderId, "hello.txt");
            Assert.False(string.IsNullOrEmpty(smallId));

            // A resumable upload from a stream, in three fragments.
            byte[] big = new byte[2500];
            new Random(7).NextBytes(big);
            var fragments = new List<int>();
            drive.OnFragmentComplete += (s, e) => fragments.Add(e.FragmentNumber);
            drive.Config("FragmentSize=1000");
            drive.UseResumableUpload = true;
            drive.ResourceData = "";
            using (var source = new MemoryStream(big))
            {
                drive.SetUploadStream(source);
                Upload(drive, folderId, "big.bin");
            }
            Assert.Equal(new[] { 1, 2, 3 }, fragments);
            Assert.Equal("", drive.ResumeURL);

            var names = new List<string>();
            drive.OnResourceList += (s, e) => names.Add(e.Name + ":" + e.Size + ":" + e.ResourceType);
            drive.ChildMarker = "";
            drive.ListChildren(folderId);
            names.Sort();
            Assert.Equal(new[] { "big.bin:2500:0", "hello.txt:" + text.Length + ":0" }, names);
            Assert.Equal("", drive.ChildMarker);
            Assert.Contains(drive.Children, r => r.Name == "hello.txt" && r.ParentIds == folderId && r.Type == GDriveResourceTypes.grtFile
                && r.ModifiedTime.StartsWith("2021-03-04T05:06:07"));

            // A name query joined to the folder's, as the connector searches a folder.
            drive.AddQueryParam("q", "name='big.bin' and trashed=false");
            drive.ListChildren(folderId);
            drive.QueryParams.Clear();
            Assert.Single(drive.Children);
            string bigId = drive.Children[0].Id;

            string local = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                drive.LocalFile = local;
                drive.DownloadFile(smallId, "");
                Assert.Equal(text, File.ReadAllText(local));
            }
            finally { File.Delete(local); }

            using (var target = new MemoryStream())
            {
                drive.SetDownloadStream(target);
                drive.DownloadFile(bigId, "");
                Assert.Equal(big, target.ToArray());
            }

            // Rename, move, and trash as the connector does.
            drive.GetResourceInfo(smallId);
            string subId = drive.CreateFolder("sub", folderId);
            drive.MoveResource(smallId, subId);
            drive.Resources[0].ParentIds = subId;
            drive.Resources[0].Name = "renamed.txt";
            drive.ResourceData = "";
            drive.UpdateResource(smallId);
            drive.GetResourceInfo(smallId);
            Assert.Equal("renamed.txt", drive.Resources[0].Name);
            Assert.Equal(subId, drive.Resources[0].ParentIds);
            drive.TrashResource(smallId);
            drive.GetResourceInfo(smallId);
            Assert.True(drive.Resources[0].Trashed);
        }

        [Fact]
        public void ListsChangesFromTheCurrentMarker()
        {
            using var drive = NewClient();
            drive.GetCurrentChangeMarker();
            string start = drive.NextChangeMarker;
            Assert.False(string.IsNullOrEmpty(start));

            string folderId = drive.CreateFolder(folderName, "root");
            drive.ResourceData = "changed";
            string fileId = Upload(drive, folderId, "changed.txt");

            var changed = new List<string>();
            drive.OnChangeList += (s, e) => { if (!e.Removed) changed.Add(e.ResourceId); };
            drive.ChangeMarker = "";
            do { drive.ListChanges(); } while (drive.ChangeMarker.Length > 0);
            Assert.Contains(folderId, changed);
            Assert.Contains(fileId, changed);
            Assert.NotEqual(start, drive.NextChangeMarker);

            // The connector's own changes request, read from ResourceData and by path.
            drive.SetDownloadStream(null);
            drive.SendCustomRequest("GET", "changes?pageToken=" + start + "&pageSize=100&fields=newStartPageToken,nextPageToken,changes(fileId,removed)", "");
            Assert.Contains(fileId, drive.ResourceData);
            drive.Config("XPath=/json/changes");
            int count = int.Parse(drive.Config("XChildCount"));
            var ids = new List<string>();
            for (int i = 1; i <= count; i++)
            {
                drive.Config($"XPath=/json/changes/[{i}]/fileId");
                ids.Add(drive.Config("XText"));
            }
            Assert.Contains(fileId, ids);
        }

        [Fact]
        public void AnErrorStatusRaisesTheComponentException()
        {
            using var drive = NewClient();
            var ex = Assert.Throws<ZenleRixGoogledriveException>(() => drive.GetResourceInfo("no-such-resource"));
            Assert.Equal(404, ex.Code);
            Assert.Contains("File not found", ex.Message);

            using var unauthorized = new Googledrive();
            unauthorized.Authorization = "Bearer not-a-token";
            Assert.Equal(401, Assert.Throws<ZenleRixGoogledriveException>(() => unauthorized.ListResources()).Code);
        }
    }
}
