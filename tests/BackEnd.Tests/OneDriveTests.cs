using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using nsoftware.ZenleRix;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>The Onedrive component and its engine against the Graph stand-in.</summary>
    [Collection("cloud")]
    public class OnedriveComponentTests
    {
        private readonly CloudStandInFixture standIn;
        private readonly string folderName = "apptests-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public OnedriveComponentTests(CloudStandInFixture standIn) { this.standIn = standIn; }

        private Onedrive NewClient()
        {
            var onedrive = new Onedrive();
            onedrive.Authorization = "Bearer " + standIn.AccessToken("microsoft", "https://login.microsoftonline.com/common/oauth2/v2.0/token");
            return onedrive;
        }

        [Fact]
        public void UploadsListsPageByPageAndDownloads()
        {
            using var onedrive = NewClient();
            string folderId = onedrive.CreateFolder(folderName);
            onedrive.RemoteId = folderId;

            onedrive.ResourceData = "small file\n";
            string smallId = onedrive.UploadFile("small.txt");
            Assert.False(string.IsNullOrEmpty(smallId));

            // Resumable: three fragments through an upload session.
            byte[] big = new byte[700 * 1024];
            new Random(6).NextBytes(big);
            onedrive.Config("FragmentSize=327680");
            onedrive.UseResumableUpload = true;
            var fragments = new List<int>();
            onedrive.OnFragmentComplete += (s, e) => fragments.Add(e.FragmentNumber);
            onedrive.SetUploadStream(new MemoryStream(big));
            string bigId = onedrive.UploadFile("big.bin");
            Assert.Equal(new[] { 1, 2, 3 }, fragments);
            Assert.Equal("", onedrive.ResumeURL);

            // One resource a page: the listing goes on while ResourceMarker is set.
            onedrive.AddQueryParam("$top", "1");
            var names = new List<string>();
            onedrive.OnResourceList += (s, e) => names.Add(e.Name + ":" + e.Size + ":" + e.ResourceType);
            int pages = 0;
            do { onedrive.ListResources(); pages++; } while (onedrive.ResourceMarker.Length > 0);
            Assert.Equal(2, pages);
            names.Sort();
            Assert.Equal(new[] { "big.bin:" + big.Length + ":0", "small.txt:11:0" }, names);
            Assert.Contains(onedrive.Resources, r => r.Id == bigId && r.ParentId == folderId && r.Type == OneDriveResourceTypes.rtFile);

            string local = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                onedrive.RemoteId = bigId;
                onedrive.LocalFile = local;
                onedrive.DownloadFile();
                Assert.Equal(big, File.ReadAllBytes(local));
            }
            finally { File.Delete(local); }
            onedrive.LocalFile = "";
            onedrive.RemoteId = smallId;
            onedrive.DownloadFile();
            Assert.Equal("small file\n", onedrive.ResourceData);
        }

        [Fact]
        public void RenamesCopiesListsChangesAndDeletes()
        {
            using var onedrive = NewClient();
            string folderId = onedrive.CreateFolder(folderName);
            onedrive.RemoteId = folderId;
            onedrive.GetCurrentChangeMarker();
            Assert.NotEqual("", onedrive.NextChangeMarker);

            onedrive.ResourceData = "abc";
            string fileId = onedrive.UploadFile("a.txt");
            onedrive.RemoteId = fileId;
            onedrive.GetResourceInfo();
            onedrive.Resources[0].Name = "b.txt";
            onedrive.Config("ClientModifiedTime=2020-01-02T03:04:05Z");
            onedrive.ResourceData = "replaced";
            onedrive.UpdateResource();
            Assert.Equal("b.txt", onedrive.Resources[0].Name);
            Assert.Equal("2020-01-02T03:04:05Z", onedrive.Config("ResourceClientModifiedTime[0]"));
            onedrive.ResourceData = "";
            onedrive.DownloadFile();
            Assert.Equal("replaced", onedrive.ResourceData);

            onedrive.CopyResource(folderId, "c.txt");
            do { onedrive.PollCopyStatus(); } while (onedrive.CopyStatus != "completed" && onedrive.CopyStatus != "failed");
            Assert.Equal("completed", onedrive.CopyStatus);
            onedrive.RemoteId = onedrive.CopiedResourceId;
            onedrive.DeleteResource();

            onedrive.RemoteId = folderId;
            var changed = new List<string>();
            onedrive.OnResourceList += (s, e) => changed.Add(e.Name + (e.Deleted ? " deleted" : ""));
            do { onedrive.ListChanges(); } while (onedrive.ChangeMarker.Length > 0);
            Assert.Contains("b.txt", changed);
            Assert.Contains("c.txt deleted", changed);
        }

        [Fact]
        public void ReadsACustomRequestThroughThePathSyntax()
        {
            using var onedrive = NewClient();
            onedrive.SendCustomRequest("GET", "sites?search=*", "");
            Assert.StartsWith("{", onedrive.ResourceData);

            onedrive.Config("XPath=/json/value");
            int count = int.Parse(onedrive.Config("XChildCount"));
            Assert.True(count >= 1);
            var names = new List<string>();
            var urls = new List<string>();
            for (int i = 1; i <= count; i++)
            {
                onedrive.Config($"XPath=[{i}]/displayName");
                names.Add(onedrive.Config("XText"));
                onedrive.Config("XPath=../..");
                onedrive.Config($"XPath=[{i}]/webUrl");
                urls.Add(onedrive.Config("XText"));
                onedrive.Config("XPath=../..");
            }
            Assert.Contains("Communication site", names);
            Assert.Equal("/json/value", onedrive.Config("XPath"));

            // A site by its address, as --sharepointurl looks it up (a full URL is sent as it is).
            var site = new Uri(urls.First(u => new Uri(u).AbsolutePath.Length > 1));
            onedrive.SendCustomRequest("GET", $"https://graph.microsoft.com/v1.0/sites/{site.Host}:{site.AbsolutePath}", "");
            onedrive.Config("XPath=/json/webUrl");
            Assert.Equal(site.ToString(), onedrive.Config("XText"));

            onedrive.SendCustomRequest("GET", "/me/drive/root", "");
            onedrive.Config("XPath=/json/parentReference/driveId");
            string driveId = onedrive.Config("XText");
            // A new file each run: a checked-out file stays so until it is checked in.
            onedrive.SendCustomRequest("PUT", $"me/drive/root:/{folderName}.txt:/content", "x");
            onedrive.Config("XPath=/json/id");
            string fileId = onedrive.Config("XText");
            onedrive.SendCustomRequest("POST", $"me/drive/items/{fileId}/checkout", "{}");
            Assert.Contains(" 204 ", onedrive.Config("StatusLine"));
            onedrive.SendCustomRequest("POST", $"me/drive/items/{fileId}/checkin", "{}");
            Assert.Contains(" 204 ", onedrive.Config("StatusLine"));
            onedrive.GetDriveInfo();
            Assert.Equal(driveId, onedrive.Drives[0].Id);
            Assert.True(onedrive.Drives[0].TotalSpace > 0);

            // The root site's document library, as the SharePoint root listing reaches it.
            var drives = new List<string>();
            onedrive.OnDriveList += (s, e) => drives.Add(e.Id);
            onedrive.Config("ListDrivesScope=2");
            onedrive.ListDrives();
            Assert.Equal(OneDriveDriveTypes.oddtDocumentLibrary, Assert.Single(onedrive.Drives).Type);
            onedrive.Drive = Assert.Single(drives);
            onedrive.ListResources();
            Assert.Equal("", onedrive.ResourceMarker);
        }

        [Fact]
        public void AnErrorStatusRaisesTheComponentException()
        {
            using var onedrive = NewClient();
            onedrive.RemoteId = "01NOSUCHITEM";
            var ex = Assert.Throws<ZenleRixOnedriveException>(() => onedrive.GetResourceInfo());
            Assert.Equal(404, ex.Code);
            Assert.Contains("itemNotFound", ex.Message);
            Assert.Contains(" 404 ", onedrive.Config("StatusLine"));

            using var unauthorized = new Onedrive();
            unauthorized.Authorization = "Bearer not-a-token";
            Assert.Equal(401, Assert.Throws<ZenleRixOnedriveException>(() => unauthorized.ListResources()).Code);
        }
    }
}
