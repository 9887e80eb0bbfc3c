using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs the built program (001_WebDriveAPI) as a user does, with its user data in the given HOME.
    /// The built executable is run, not "dotnet WebDriveAPI.dll": --nowait and --job start the
    /// program's own executable again.
    /// </summary>
    internal static class ProgramRunner
    {
        internal static readonly string Repo = FindRepo();
        static readonly string Exe = Path.Combine(Repo, "001_WebDriveAPI", "bin",
            new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent.Name, "net10.0", "WebDriveAPI");

        static string FindRepo()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        internal static (int Code, string Out) Run(string home, string workDir, string stdin, (string Name, string Value)[] env, params string[] args)
        {
            var psi = new ProcessStartInfo(Exe) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = workDir };
            foreach (var a in args)
                psi.ArgumentList.Add(a);
            psi.Environment["HOME"] = home;
            psi.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            psi.Environment["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            foreach (var (name, value) in env ?? new (string, string)[0])
                psi.Environment[name] = value;
            using var p = Process.Start(psi);
            p.StandardInput.Write(stdin ?? "");
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEndAsync();
            Assert.True(p.WaitForExit(60000), "program did not exit: " + string.Join(" ", args));
            return (p.ExitCode, output.Result);
        }
    }

    public class ProgramTests : IDisposable
    {
        static readonly string Repo = ProgramRunner.Repo;

        readonly string _root = Path.Combine(Path.GetTempPath(), "prog-" + Guid.NewGuid().ToString("N"));
        string Home => Path.Combine(_root, "home");
        string Data => Path.Combine(Home, ".local", "share", "WebDrive");

        public ProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "tmp"));
            Directory.CreateDirectory(Path.Combine(Data, "Sites"));
            Directory.CreateDirectory(Path.Combine(Data, "TransferJobs"));
        }

        public void Dispose()
        {
            foreach (var site in Directory.GetFiles(Path.Combine(Data, "Sites")))
                if (Directory.Exists(Path.Combine(Home, "Volumes", Path.GetFileNameWithoutExtension(site))))
                    Run(null, "--command", "dismount", "--sitename", Path.GetFileNameWithoutExtension(site));
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        (int Code, string Out) Run(string stdin, params string[] args)
        {
            return ProgramRunner.Run(Home, _root, stdin, new[] {
                ("TMPDIR", Path.Combine(_root, "tmp")),
                ("PATH", Path.Combine(Repo, "stubs", "schtasks") + ":" + Environment.GetEnvironmentVariable("PATH")),
                ("SCHTASKS_FILE", Path.Combine(_root, "tasks.json")) }, args);
        }

        static void WaitUntil(Func<bool> condition)
        {
            var sw = Stopwatch.StartNew();
            while (!condition() && sw.Elapsed.TotalSeconds < 20)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>A site profile in its plainest form (README), over a local folder holding a.txt.</summary>
        string Site(string name)
        {
            string remote = Path.Combine(_root, "remote-" + name);
            Directory.CreateDirectory(Path.Combine(remote, "sub"));
            File.WriteAllText(Path.Combine(remote, "a.txt"), "hello\n");
            File.WriteAllText(Path.Combine(Data, "Sites", name + ".json"),
                $"{{ \"Guid\": \"{Guid.NewGuid()}\", \"SiteName\": \"{name}\", \"ConnectorName\": \"FileSystem\", \"ServerUrl\": \"{remote}\" }}");
            return remote;
        }

        [Fact]
        public void Usage_showinfo_and_encoded_outfile()
        {
            var usage = Run(null);
            Assert.Contains("Usage: WebDriveCLI <options>", usage.Out);
            Assert.Contains("Version: ", usage.Out);

            Assert.Contains("WebDrive Version: ", Run(null, "--showinfo").Out);

            string outFile = Path.Combine(_root, "out.b64");
            Run(null, "--command", "openfiles", "--encode", "--outfile", outFile);
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(outFile)));
            Assert.Contains("--sitename option not specified for command 'openfiles'", json);
        }

        [Fact]
        public void Licence_trial_is_created_and_activation_is_refused()
        {
            // a trial made with the clock 15 days back (libfaketime) has expired today: not valid, no mount
            string multiarch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? "aarch64" : "x86_64";
            string faketime = $"/usr/lib/{multiarch}-linux-gnu/faketime/libfaketime.so.1", expired = Path.Combine(_root, "expired");
            ProgramRunner.Run(expired, _root, null, new[] { ("LD_PRELOAD", faketime), ("FAKETIME", "-15d"), ("FAKETIME_DONT_FAKE_MONOTONIC", "1") }, "--licenseinfo");
            Assert.Contains("\"TrialIsValid\": false", ProgramRunner.Run(expired, _root, null, null, "--licenseinfo").Out);
            Assert.Contains("\"ErrorCode\": 7000", ProgramRunner.Run(expired, _root, null, null, "--mount", "expired").Out);

            var info = Run(null, "--licenseinfo");
            Assert.True(File.Exists(Path.Combine(Home, ".config", "WebDrive", "wdlic.json")));
            Assert.Contains("\"TrialIsValid\": true", info.Out);

            foreach (var option in new[] { "--activate", "--deactivate" })
            {
                var result = Run(null, option, "WD26-TEST-0000-0000");
                Assert.Contains("\"RegCodeInfo\": null", result.Out);
                Assert.Contains("\"TrialIsValid\": true", result.Out);
            }
        }

        [Fact]
        public void Keycreate_writes_the_key_pair()
        {
            string key = Path.Combine(_root, "key");
            Assert.Contains("\"ErrorCode\": 0", Run(null, "--keycreate", key, "rsa", "2048", "secret").Out);
            Assert.StartsWith("PuTTY-User-Key-File", File.ReadAllText(key));
            Assert.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----", File.ReadAllText(key + ".pub"));
        }

        [Fact]
        public void Cli_runs_every_typed_command_on_a_FileSystem_site()
        {
            string remote = Site("clisite");
            string remote2 = Site("clisite2");
            File.WriteAllText(Path.Combine(_root, "up.txt"), "local\n");
            File.WriteAllText(Path.Combine(_root, "a.txt"), "local a\n");
            File.SetLastWriteTimeUtc(Path.Combine(remote, "a.txt"), new DateTime(2021, 3, 4, 0, 0, 0, DateTimeKind.Utc));
            string script = "open nosuch\npwd\ndir\ncd sub\npwd\ncd ..\nmkdir newdir\nls\nrmdir newdir\nput up.txt\ndir\n"
                + "get a.txt got.txt\nrename up.txt up2.txt\ngetinfo a.txt\nsetinfo a.txt\ndir\ndelete up2.txt\n"
                + "checkout a.txt\ncheckin a.txt\nchanges\nloglevel 3\nbogus\ncd sub\nopen clisite2\nput a.txt\nquit\n";

            var cli = Run(script, "--cli", "--sitename", "clisite");

            Assert.Equal(0, cli.Code);
            Assert.Contains("WebDriveCLI: /sub", cli.Out);
            Assert.Contains("newdir", cli.Out);
            Assert.Contains("up2.txt", cli.Out);
            Assert.Contains("File attributes are", cli.Out);
            Assert.True(File.GetLastWriteTimeUtc(Path.Combine(remote, "a.txt")) > DateTime.UtcNow.AddDays(-1));   // setinfo's modified time
            Assert.Contains("Failed to check out file", cli.Out);
            Assert.Contains("Failed to check in file", cli.Out);
            Assert.Contains("Unrecognized command.", cli.Out);
            Assert.Contains("Error loading site profile", cli.Out);
            // a second site opens at its root, and put replaces the file there
            Assert.Equal("local a\n", File.ReadAllText(Path.Combine(remote2, "a.txt")));
            Assert.Empty(Directory.GetFiles(Path.Combine(remote2, "sub")));
            Assert.Equal("hello\n", File.ReadAllText(Path.Combine(_root, "got.txt")));
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(remote).Select(Path.GetFileName));
            Assert.Equal(new[] { "sub" }, Directory.GetDirectories(remote).Select(Path.GetFileName));

            // without --sitename, a command before "open" and a level name are refused and the session goes on
            var unopened = Run("dir\nloglevel debug\nopen clisite2\ndir\nquit\n", "--cli");
            Assert.Equal(0, unopened.Code);
            Assert.Contains("Not connected", unopened.Out);
            Assert.Contains("a.txt", unopened.Out);
        }

        [Fact]
        public void Cli_cd_forgets_the_listing_of_the_folder_it_left()
        {
            Site("clicd");
            var cli = Run("dir\ncd sub\ncd sub\npwd\nquit\n", "--cli", "--sitename", "clicd");

            Assert.Equal(0, cli.Code);
            Assert.Contains("File sub not found in current directory", cli.Out);
            Assert.DoesNotContain("/sub/sub", cli.Out);
        }

        [Fact]
        public void Mount_nowait_then_commands_over_the_pipe_and_dismount()
        {
            Site("mnt");
            string profile = Path.Combine(_root, "mnt.json");
            File.Copy(Path.Combine(Data, "Sites", "mnt.json"), profile);
            string mountPoint = Path.Combine(Home, "Volumes", "mnt");

            var mount = Run(null, "--mount", profile, "--byprofile", "--saveprofile", "--nowait");
            Assert.Equal(0, mount.Code);
            Assert.True(Directory.Exists(mountPoint));
            Assert.Contains("\"CacheParams\"", File.ReadAllText(profile));
            Assert.Contains("\"ErrorCode\": 0", Run(null, "--mount", profile, "--byprofile", "--skipconnected").Out);

            Assert.Contains("\"OpenFileCount\": 0", Run(null, "--command", "openfiles", "--sitename", "mnt").Out);
            Assert.Contains("\"ErrorCode\": 0", Run(null, "--command", "flushcache", "--sitename", "mnt").Out);
            Assert.Contains("\"ErrorCode\": 0", Run(null, "--offline", "mnt", "refresh", "/a.txt").Out);
            var info = Run(null, "--fileinfo", "mnt", "/a.txt").Out;
            Assert.Contains("\"FileName\": \"a.txt\"", info);
            Assert.Contains("\"FileLength\": 6", info);

            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"SiteName\":\"mnt\"}"));
            Assert.Contains("\"ErrorCode\": 0", Run(null, "--command", "dismount", "--sitename", encoded, "--byprofiledata", "--wait").Out);
            WaitUntil(() => !Directory.Exists(mountPoint));

            // a --nowait mount whose mount process fails (nothing listens on port 1) exits 1
            File.WriteAllText(Path.Combine(Data, "Sites", "bad.json"), "{ \"SiteName\": \"bad\", \"ConnectorName\": \"FTP\", \"ServerUrl\": \"127.0.0.1\", \"ServerPortEnable\": true, \"ServerPortNumber\": \"1\" }");
            var failed = Run(null, "--mount", "bad", "--nowait");
            Assert.Equal(1, failed.Code);
            Assert.Contains("\"ErrorCode\": 20012", failed.Out);
        }

        [Fact]
        public void Offline_add_remove_flushcache_and_fileinfo_on_a_mounted_site()
        {
            string remote = Site("ofl");
            Directory.CreateDirectory(Path.Combine(remote, "sub", "deep"));
            File.WriteAllText(Path.Combine(remote, "sub", "b.txt"), "bbb\n");
            File.WriteAllText(Path.Combine(remote, "sub", "deep", "d.txt"), "ddd\n");
            string site = Path.Combine(Data, "Sites", "ofl.json");
            File.WriteAllText(site, File.ReadAllText(site).TrimEnd('}') + ", \"CacheParams\": { \"Directory\": { \"ValidateThrottleIntervalSeconds\": 2 } } }");
            Assert.Equal(0, Run(null, "--mount", "ofl", "--nowait").Code);
            string[] Cached() => Directory.GetFiles(Path.Combine(Data, "FileCache", "ofl", "Files")).Select(File.ReadAllText).OrderBy(s => s).ToArray();

            // the files are fetched into the cache with the server's bytes; -r fetches the subfolders too
            Run(null, "--offline", "ofl", "add", "/a.txt");
            Run(null, "--offline", "ofl", "add", "/sub", "-r");
            WaitUntil(() => Cached().SequenceEqual(new[] { "bbb\n", "ddd\n", "hello\n" }));

            // refreshes sent at once restart the offline sync one after another without locking up
            System.Threading.Tasks.Parallel.For(0, 8, _ => Run(null, "--offline", "ofl", "refresh", "/sub"));

            // flushcache keeps the offline file, not the removed ones, and the next command still answers
            Run(null, "--offline", "ofl", "remove", "/sub");
            WaitUntil(() => Run(null, "--command", "flushcache", "--sitename", "ofl").Out.Contains("\"ErrorCode\": 0") && Cached().SequenceEqual(new[] { "hello\n" }));
            Assert.Contains("\"ParentDir\": \"/sub/deep\"", Run(null, "--fileinfo", "ofl", "/sub/deep/d.txt").Out);
            Assert.Contains("\"FileSpec\": \"/sub\"", Run(null, "--fileinfo", "ofl", "/sub/").Out);

            // a file added after its folder was listed is found once the folder is checked again
            File.WriteAllText(Path.Combine(remote, "sub", "new.txt"), "new\n");
            WaitUntil(() => Run(null, "--fileinfo", "ofl", "/sub/new.txt").Out.Contains("\"FileLength\": 4"));
            Run(null, "--command", "dismount", "--sitename", "ofl");
            WaitUntil(() => !Directory.Exists(Path.Combine(Home, "Volumes", "ofl")));
        }

        [Fact]
        public void Job_mounts_both_FileSystem_sites_runs_and_dismounts_them()
        {
            Site("src");
            Site("dst");
            string Id(string site) => File.ReadAllText(Path.Combine(Data, "Sites", site + ".json")).Split('"')[3];
            File.WriteAllText(Path.Combine(Data, "TransferJobs", "job1.json"),
                "{ \"JobName\": \"job1\", \"Id\": \"job-0001\", \"JobType\": \"CopyMove\", \"TransferMode\": \"Always\","
                + $" \"Source\": {{ \"Type\": \"Connection\", \"ConnectionName\": \"src\", \"ConnectionId\": \"{Id("src")}\" }},"
                + $" \"Destination\": {{ \"Type\": \"Connection\", \"ConnectionName\": \"dst\", \"ConnectionId\": \"{Id("dst")}\" }},"
                + " \"SourceFiles\": [ { \"FileSpec\": \"a.txt\", \"IsFolder\": false } ], \"DestinationPath\": \"in\" }");

            Assert.Equal(0, Run(null, "--job", "job1").Code);

            string log = File.ReadAllText(Path.Combine(Data, "Logs", "TransferLogs", "job1.txt"));
            Assert.Contains("Mounted volume 'src'", log);
            Assert.Contains("Mounted volume 'dst'", log);
            Assert.Contains("Dismounting connection 'dst'", log);
            Assert.Contains("Job completed", log);
            WaitUntil(() => !Directory.Exists(Path.Combine(Home, "Volumes", "src")) && !Directory.Exists(Path.Combine(Home, "Volumes", "dst")));

            // Local ends, log folder with a macro: a plain file into a new DestinationPath, kept by
            // CopyIfDoesntExist on a second run; a folder without IncludeSubDirectories; a Sync whose
            // one-side options make no folders.
            string l = Path.Combine(_root, "l"), o = Path.Combine(_root, "o");
            Directory.CreateDirectory(Path.Combine(l, "sub"));
            File.WriteAllText(Path.Combine(l, "a.txt"), "new\n");
            File.WriteAllText(Path.Combine(Data, "UserParams.json"), $"{{ \"LogFolder\": \"{_root}/logs-%username%\" }}");
            void Job(string name, string rest)
            {
                File.WriteAllText(Path.Combine(Data, "TransferJobs", name + ".json"), $"{{ \"JobName\": \"{name}\", \"Id\": \"{name}\", {rest},"
                    + " \"Source\": { \"Type\": \"Local\" }, \"Destination\": { \"Type\": \"Local\" } }");
                Assert.Equal(0, Run(null, "--job", name).Code);
            }
            string files = $"\"JobType\": \"CopyMove\", \"TransferMode\": \"CopyIfDoesntExist\", \"DestinationPath\": \"{o}/new\", \"SourceFiles\": [ {{ \"FileSpec\": \"{l}/a.txt\" }} ]";
            Job("files", files);
            File.WriteAllText(Path.Combine(l, "a.txt"), "newer\n");
            Job("files", files);
            Assert.Equal("new\n", File.ReadAllText(Path.Combine(o, "new", "a.txt")));
            Job("folder", $"\"JobType\": \"CopyMove\", \"DestinationPath\": \"{o}\", \"SourceFiles\": [ {{ \"FileSpec\": \"{l}\", \"IsFolder\": true }} ]");
            Assert.Equal(new[] { "a.txt" }, Directory.GetFileSystemEntries(Path.Combine(o, "l")).Select(Path.GetFileName));
            Job("sync", $"\"JobType\": \"Sync\", \"SourcePath\": \"{l}\", \"DestinationPath\": \"{o}\", \"SyncIfExistsSourceOnly\": \"DoNothing\", \"SyncIfExistsDestOnly\": \"DeleteFromDest\"");
            Assert.Equal(new[] { "a.txt", "sub" }, Directory.GetFileSystemEntries(l).Select(Path.GetFileName).OrderBy(n => n));
            Assert.False(Directory.Exists(Path.Combine(o, "sub")));
            Assert.True(File.Exists(Path.Combine(_root, "logs-" + Environment.UserName, "TransferLogs", "sync.txt")));
        }

        [Fact]
        public void Connect_at_startup_and_job_schedule_through_schtasks()
        {
            Site("boot");
            File.WriteAllText(Path.Combine(Data, "TransferJobs", "nightly.json"),
                "{ \"JobName\": \"nightly\", \"Id\": \"job-0002\", \"Schedule\": { \"Type\": \"Schedule\", \"Run\": \"Daily\", \"EveryDays\": 2, \"StartTime\": \"02:00\" } }");
            string tasks = Path.Combine(_root, "tasks.json");

            foreach (var (args, task, command) in new[] {
                (new[] { "--setconnectatstartup", "--sitename", "boot", "--username", "Test User" }, "WebDrive-Startup-boot", "--mount"),
                (new[] { "--setjobschedule", "--job", "nightly", "--jobid", "job-0002", "--username", "Test User" }, "WebDrive-Job-job-0002", "--job 'nightly'") })
            {
                string[] With(string action) => args.Take(1).Append(action).Concat(args.Skip(1)).ToArray();

                Assert.Contains("successfully been created", Run(null, With("on")).Out);
                Assert.Contains(command, File.ReadAllText(tasks));
                Assert.Contains("\"user\": \"Test User\"", File.ReadAllText(tasks));
                Assert.Contains("Task To Run", Run(null, With("query")).Out);
                Assert.Contains("successfully deleted", Run(null, With("off")).Out);
                Assert.DoesNotContain(task, File.ReadAllText(tasks));
            }
        }

        [Fact]
        public void Appsetup_copies_the_defaults_and_leaves_the_trial()
        {
            string defaults = Path.Combine(_root, "setup", "defaults");
            Directory.CreateDirectory(defaults);
            File.WriteAllText(Path.Combine(defaults, "appsetup.json"), "{ \"RegCode\": \"WD26-TEST-0000-0000\", \"LicenseActivate\": true }");
            string marker = "marker-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(defaults, marker), "x");

            Assert.Equal(0, Run(null, "--appsetup", "--setupdir", Path.Combine(_root, "setup")).Code);

            // the code's common settings folder off Windows is /Library/WebDrive
            string copied = Path.Combine("/Library", "WebDrive", "defaults", marker);
            Assert.True(File.Exists(copied));
            File.Delete(copied);
            Assert.Contains("\"RegCodeInfo\": null", Run(null, "--licenseinfo").Out);

            // without the JSON, the ini file beside it is read whole, and the run's steps are logged
            File.Delete(Path.Combine(defaults, "appsetup.json"));
            File.Delete(Path.Combine(defaults, marker));
            string list = "a=" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(defaults, "appsetup.ini"), $"UIDisableList={list}\n");
            Assert.Equal(0, Run(null, "--appsetup", "--setupdir", Path.Combine(_root, "setup")).Code);
            File.Delete(Path.Combine("/Library", "WebDrive", "defaults", "appsetup.ini"));
            Assert.Contains($"UIDisableList={list}", File.ReadAllText(Path.Combine("/Library", "WebDrive", "defaults", "appsetup-log.txt")));
        }
    }
}
