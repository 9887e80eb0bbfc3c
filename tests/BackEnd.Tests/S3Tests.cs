using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using nsoftware.ZenleRix;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts moto_server (stubs/servers/s3.sh) on 127.0.0.1 when it is not answering: one instance
    /// that takes any keys, and one that checks signatures, with the keys of its user.
    /// </summary>
    public sealed class MotoFixture
    {
        public readonly int Port = int.TryParse(Environment.GetEnvironmentVariable("WD_S3_PORT"), out int p) ? p : 4569;
        public readonly int AuthPort = int.TryParse(Environment.GetEnvironmentVariable("WD_S3_AUTH_PORT"), out int p) ? p : 4570;
        private readonly string keysFile = Path.Combine(Environment.GetEnvironmentVariable("WD_SERVERS_DIR") ?? "/tmp/wdservers", "moto-auth-keys");
        public string Url => "http://127.0.0.1:" + Port;
        public string AuthUrl => "http://127.0.0.1:" + AuthPort;
        /// <summary>The access key and secret of the signature-checking instance's user.</summary>
        public string[] AuthKeys => File.ReadAllText(keysFile).Split(' ');

        public MotoFixture()
        {
            if (Listening(Port) && Listening(AuthPort) && File.Exists(keysFile)) return;
            string root = AppContext.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "stubs", "servers", "s3.sh")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Assert.True(root != null, "repository root with stubs/servers/s3.sh not found above " + AppContext.BaseDirectory);
            var psi = new ProcessStartInfo("bash", "stubs/servers/s3.sh") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.Environment["WD_S3_PORT"] = Port.ToString();
            psi.Environment["WD_S3_AUTH_PORT"] = AuthPort.ToString();
            using (var proc = Process.Start(psi))
            {
                string output = proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                Assert.True(proc.ExitCode == 0, "stubs/servers/s3.sh failed: " + output);
            }
            Assert.True(Listening(Port) && Listening(AuthPort), "moto_server does not answer on ports " + Port + " and " + AuthPort);
        }

        private static bool Listening(int port)
        {
            try { using var c = new TcpClient(); c.Connect("127.0.0.1", port); return true; }
            catch (SocketException) { return false; }
        }
    }

    [CollectionDefinition("s3")]
    public class S3Collection : ICollectionFixture<MotoFixture> { }

    /// <summary>
    /// The S3-style components: Amazons3 and Ibmstorage against moto_server, pointed there by Config("URL=..."),
    /// and Googlestorage against the cloud stand-in at its own host (storage.googleapis.com).
    /// </summary>
    [Collection("s3")]
    public class S3Tests : IClassFixture<CloudStandInFixture>
    {
        private readonly MotoFixture moto;
        private readonly CloudStandInFixture standIn;
        public S3Tests(MotoFixture moto, CloudStandInFixture standIn) { this.moto = moto; this.standIn = standIn; }

        /// <summary>A new HMAC key pair (access, secret) that the stand-in's Google Cloud Storage accepts.</summary>
        internal static string[] GoogleHmacKey(CloudStandInFixture standIn)
        {
            string access = "GOOG1EWD" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            string secret = Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
            string dir = Path.Combine(standIn.DataDir, "gcs");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "hmac_keys.txt"), access + " " + secret + "\n");
            return new[] { access, secret };
        }

        private Googlestorage NewGcs()
        {
            var gcs = new Googlestorage();
            string[] key = GoogleHmacKey(standIn);
            gcs.Config("AccessKey=" + key[0]);
            gcs.Config("SecretKey=" + key[1]);
            return gcs;
        }

        private Amazons3 NewS3()
        {
            var s3 = new Amazons3();
            s3.Config("URL=" + moto.Url);
            s3.AccessKey = "testing";
            s3.SecretKey = "testing-secret";
            s3.Config("EncodeSlashInObjectName=false");
            return s3;
        }

        private static string NewBucketName(string kind) => "wd-" + kind + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        [Fact]
        public void Amazons3_CreatesBucket_PutsListsGetsCopiesAndDeletesObjects()
        {
            using var s3 = NewS3();
            string bucket = NewBucketName("objects");
            s3.Bucket = bucket;
            s3.CreateBucket();

            var listed = new List<string>();
            s3.OnBucketList += (o, e) => listed.Add(e.BucketName);
            s3.ListBuckets();
            Assert.Contains(bucket, listed);
            Assert.Contains(s3.Buckets, b => b.Name == bucket && b.CreationDate.Length > 0);
            Assert.Equal("us-east-1", s3.GetBucketLocation());

            s3.ObjectData = "hello from the engine";
            s3.ContentType = "text/plain";
            s3.AddMetadata("origin", "s3tests");
            s3.CreateObject("docs/a.txt");
            s3.Metadata.Clear();
            s3.ContentType = "";
            s3.ObjectData = "second";
            s3.CreateObject("docs/sub/b.txt");
            s3.CreateObject("top.txt");

            // one level under docs/: the object and the sub-folder prefix
            var prefixes = new List<string>();
            s3.OnPrefixList += (o, e) => prefixes.Add(e.Prefix);
            s3.ObjectPrefix = "docs/";
            s3.ObjectDelimiter = "/";
            s3.ListObjects();
            Assert.Equal(new[] { "docs/a.txt" }, s3.Objects.Select(x => x.Name).ToArray());
            Assert.Equal(21, s3.Objects[0].Size);
            Assert.Equal(new[] { "docs/sub/" }, prefixes.ToArray());
            Assert.Equal("", s3.ObjectMarker);

            s3.ObjectData = "";
            s3.GetObject("docs/a.txt");
            Assert.Equal("hello from the engine", s3.ObjectData);

            s3.GetObjectInfo("docs/a.txt");
            Assert.Equal(21, s3.Objects[0].Size);
            Assert.StartsWith(DateTime.UtcNow.Year.ToString(), s3.Objects[0].LastModified);
            Assert.Contains(s3.Metadata, m => m.Name == "origin" && m.Value == "s3tests");

            string file = Path.Combine(Path.GetTempPath(), "s3tests-" + Guid.NewGuid().ToString("N"));
            try
            {
                s3.CopyObject("docs/a.txt", bucket, "copy/a.txt");
                s3.LocalFile = file;
                s3.GetObject("copy/a.txt");
                Assert.Equal("hello from the engine", File.ReadAllText(file));
            }
            finally { File.Delete(file); s3.LocalFile = ""; }

            s3.DeleteObject("docs/a.txt");
            s3.ObjectPrefix = "";
            s3.ObjectDelimiter = "";
            s3.ListObjects();
            Assert.Equal(new[] { "copy/a.txt", "docs/sub/b.txt", "top.txt" }, s3.Objects.Select(x => x.Name).OrderBy(x => x, StringComparer.Ordinal).ToArray());

            foreach (var name in s3.Objects.Select(x => x.Name).ToList()) s3.DeleteObject(name);
            s3.DeleteBucket();
            Assert.False(s3.BucketExists());
        }

        [Fact]
        public void Amazons3_ListsObjectsPageByPageWithTheMarker()
        {
            using var s3 = NewS3();
            s3.Bucket = NewBucketName("pages");
            s3.CreateBucket();
            for (int i = 0; i < 5; i++) { s3.ObjectData = "x" + i; s3.CreateObject("f" + i); }
            s3.AddQueryParam("max-keys", "2");
            var names = new List<string>();
            int pages = 0;
            do { s3.ListObjects(); pages++; names.AddRange(s3.Objects.Select(o => o.Name)); } while (s3.ObjectMarker.Length > 0);
            Assert.Equal(3, pages);
            Assert.Equal(new[] { "f0", "f1", "f2", "f3", "f4" }, names.ToArray());
        }

        [Fact]
        public void Amazons3_MultipartUpload_JoinsTheParts()
        {
            using var s3 = NewS3();
            s3.Bucket = NewBucketName("multipart");
            s3.CreateBucket();
            string id = s3.StartMultipartUpload("big.bin");
            Assert.False(string.IsNullOrEmpty(id));
            byte[] first = new byte[5 * 1024 * 1024];
            new Random(7).NextBytes(first);
            s3.ObjectDataB = first;
            s3.UploadPart("big.bin", 1, id);
            s3.ObjectData = "tail";
            s3.UploadPart("big.bin", 2, id);
            var parts = new List<int>();
            s3.OnPartList += (o, e) => parts.Add(e.PartNumber);
            s3.ListParts("big.bin", id);
            Assert.Equal(new[] { 1, 2 }, parts.ToArray());
            s3.CompleteMultipartUpload("big.bin", id);

            s3.GetObjectInfo("big.bin");
            Assert.Equal(first.Length + 4, s3.Objects[0].Size);
            s3.GetObject("big.bin");
            Assert.Equal(first.Concat(Encoding.ASCII.GetBytes("tail")).ToArray(), s3.ObjectDataB);
        }

        [Fact]
        public void Amazons3_MissingObjectOrBucket_ThrowsTheComponentsException()
        {
            using var s3 = NewS3();
            s3.Bucket = NewBucketName("errors");
            var e1 = Assert.Throws<ZenleRixAmazons3Exception>(() => s3.ListObjects());
            Assert.Equal(404, e1.Code);
            Assert.Contains("NoSuchBucket", e1.Message);

            s3.CreateBucket();
            var e2 = Assert.Throws<ZenleRixAmazons3Exception>(() => s3.GetObject("not-there.txt"));
            Assert.Equal(404, e2.Code);
            Assert.Contains("NoSuchKey", e2.Message);

            s3.Bucket = "";
            Assert.Throws<ZenleRixAmazons3Exception>(() => s3.CreateObject("x"));
        }

        [Fact]
        public void Amazons3_SignsRequestsThatTheServerChecks_AndAWrongSecretIsRefused()
        {
            using var s3 = new Amazons3();
            s3.Config("URL=" + moto.AuthUrl);
            s3.AccessKey = moto.AuthKeys[0];
            s3.SecretKey = moto.AuthKeys[1];
            s3.Config("EncodeSlashInObjectName=false");
            s3.Bucket = NewBucketName("signed");
            s3.CreateBucket();
            s3.ObjectData = "signed body";
            s3.AddMetadata("kind", "signed");
            s3.CreateObject("dir/x y.txt");
            s3.ListObjects();
            Assert.Equal(new[] { "dir/x y.txt" }, s3.Objects.Select(o => o.Name).ToArray());
            s3.GetObject("dir/x y.txt");
            Assert.Equal("signed body", s3.ObjectData);

            s3.SecretKey = "not-the-secret";
            var e = Assert.Throws<ZenleRixAmazons3Exception>(() => s3.ListBuckets());
            Assert.Equal(403, e.Code);
            Assert.Contains("SignatureDoesNotMatch", e.Message);
        }

        [Fact]
        public void Ibmstorage_ListsBucketsAndObjects()
        {
            string bucket = NewBucketName("ibm");
            using (var s3 = NewS3()) { s3.Bucket = bucket; s3.CreateBucket(); s3.ObjectData = "ibm"; s3.CreateObject("one.txt"); }

            using var ibm = new Ibmstorage();
            ibm.Config("URL=" + moto.Url);
            ibm.AccessKey = "testing";
            ibm.SecretKey = "testing-secret";
            ibm.ListBuckets();
            Assert.Contains(ibm.Buckets, b => b.Name == bucket);
            ibm.Bucket = bucket;
            ibm.ListObjects();
            Assert.Equal(new[] { "one.txt" }, ibm.Objects.Select(o => o.Name).ToArray());
            Assert.Equal(3, ibm.Objects[0].Size);
        }

        [Fact]
        public void Googlestorage_ListsObjectsOverTheXmlApi()
        {
            string bucket = NewBucketName("gcs");
            using (var g = NewGcs()) { g.Bucket = bucket; g.CreateBucket(); g.ObjectData = "gcs"; g.CreateObject("g/one.txt"); }

            using var gcs = NewGcs();
            gcs.Bucket = bucket;
            gcs.ObjectPrefix = "g/";
            gcs.ListObjects();
            Assert.Equal(new[] { "g/one.txt" }, gcs.Objects.Select(o => o.Name).ToArray());
            gcs.GetObject("g/one.txt");
            Assert.Equal("gcs", gcs.ObjectData);
        }

        [Fact]
        public void Googlestorage_AWrongHmacSecretIsRefused()
        {
            using var gcs = NewGcs();
            gcs.ListBuckets();
            gcs.Config("SecretKey=not-the-secret");
            var e = Assert.Throws<ZenleRixGooglestorageException>(() => gcs.ListBuckets());
            Assert.Equal(403, e.Code);
            Assert.Contains("SignatureDoesNotMatch", e.Message);
        }
    }
}
