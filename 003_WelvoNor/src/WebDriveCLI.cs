/*
 * Runs an interactive console shell that reads a line, dispatches on its first word, and drives
 * one remote storage connector. Navigation state is kept in two stacks and a display path. One
 * stack holds server IDs of the folders entered, with an empty root ID at the bottom. The other
 * holds the folder infos to return to. Each file command copies identifying fields onto the
 * connector's shared RemoteFileInfo, and sometimes onto other connector properties, before calling
 * the matching connector operation. A successful Connect is needed before any command other than
 * quit, loglevel, open and pwd is allowed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using WelvoNor.Connectors;

namespace WelvoNor
{
        /// <summary>
        /// Interactive shell over one connector; a command resolves names against the cached
        /// listing from the last "dir" in the current folder, so "cd", "get", "delete" and similar
        /// only find entries listed there.
        /// </summary>
        public class WebDriveCLI
        {
            /// <summary>
            /// Set only by "quit"; it is the sole way the command loop ends.
            /// </summary>
            bool _done = false;
            /// <summary>
            /// Gates every connector command; it is true only after Connect succeeds.
            /// </summary>
            bool _connected = false;
            /// <summary>
            /// Display path that starts at a lone separator; cd appends and strips segments.
            /// </summary>
            string _currentFolder = Path.DirectorySeparatorChar.ToString();
            /// <summary>
            /// The top entry is the current folder's server ID, which is used as the folder to list
            /// and as the parent ID for items acted on. Connect and RunCommandLoop seed it with one
            /// empty ID for the root.
            /// </summary>
            Stack<string> _parentFolderIds = new Stack<string>();
            /// <summary>
            /// Pushed and popped together with _parentFolderIds but always one entry shorter,
            /// because the root has no saved info.
            /// </summary>
            Stack<ConnectorFileInfo> _parentFolderInfos = new Stack<ConnectorFileInfo>();
            /// <summary>
            /// Reparsed by each ExecuteCommand call, and every command handler reads its arguments
            /// from it. RunCommandLoop and Connect take a parameter of the same name that hides
            /// this field.
            /// </summary>
            CommandLineParser cmdLine = new CommandLineParser();
            /// <summary>
            /// Info of the folder being shown; its Flags go to DirectoryList, and the root begins
            /// as a blank info.
            /// </summary>
            ConnectorFileInfo _currentFolderInfo = new ConnectorFileInfo();

            Logger.LogLevel LogLevel = Logger.LogLevel.Info;
            Connector _connector;
            Logger Log;
            /// <summary>
            /// Filled only by the dir-list callback. It is cleared by each dir, by every cd that
            /// changes folder, and by Connect.
            /// </summary>
            List<ConnectorFileInfo> listing = new List<ConnectorFileInfo>();

        public WebDriveCLI()
        {
            // Output goes to the console only, at Info level until the loglevel command changes
            // it.
            Log = new Logger(null, Logger.SubSystem.All, false);
            Log.Level = LogLevel;
            Log.LogToFile = false;
            Log.LogToConsole = true;

            Log.Info("Welcome to WebDrive CLI");
        }

        public void RunCommandLoop(CommandLineParser cmdLine)
        {

            // Seeds the empty root ID; if the startup Connect below runs, it clears the stack and
            // seeds it again.
            _parentFolderIds.Push("");

                // A failed startup connect still enters the loop, so the user can retry with
                // "open".
                if (cmdLine.GetOption("--sitename", out var siteName))
                {
                    Connect(siteName, cmdLine);
                }

                while (!_done)
                {
                    Console.Write("\nWebDriveCLI: ");
                    string command = Console.ReadLine();
                    // ExecuteCommand returns true on every path, so only "quit" ends this loop.
                    if (!ExecuteCommand(command))
                        return;
                }

        }

        public bool ExecuteCommand(string commandLine)
        {
            cmdLine.ParseCommandLine(commandLine);

            string aCommand = cmdLine.GetArg(0);

                // Matching ignores case; for example, "DIR" and "dir" behave the same.
                if (aCommand.Equals("quit", StringComparison.CurrentCultureIgnoreCase))
                {
                    _done = true;
                }
                else if (aCommand.Equals("loglevel", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Takes the level as a raw integer cast to the enum; a non-numeric argument
                    // is refused with a message.
                    if (int.TryParse(cmdLine.GetArg(1), out var level))
                        Log.Level = (Logger.LogLevel)level;
                    else
                        Console.WriteLine("Log level must be a number.");
                }
                else if (aCommand.Equals("open", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Allowed while already connected; it replaces the connector and resets
                    // navigation to the root.
                    Connect(cmdLine.GetArg(1), cmdLine);
                }
                else if (!_connected && !aCommand.Equals("pwd", StringComparison.CurrentCultureIgnoreCase))
                {
                    Console.WriteLine("Not connected. Use \"open\" first.");
                }
                else if (aCommand.Equals("getinfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    FileInfo(true);
                }
                else if (aCommand.Equals("setinfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    FileInfo(false);
                }
                else if (aCommand.Equals("cd", StringComparison.CurrentCultureIgnoreCase))
                {
                    ChangeDirectory();
                }
                else if (aCommand.Equals("mkdir", StringComparison.CurrentCultureIgnoreCase))
                {
                    CreateDirectory();
                }
                else if (aCommand.Equals("rmdir", StringComparison.CurrentCultureIgnoreCase))
                {
                    // rmdir and delete share one handler, and the flag picks the connector call.
                    FileDelete(true);
                }
                else if (aCommand.Equals("delete", StringComparison.CurrentCultureIgnoreCase))
                {
                    FileDelete();
                }
                else if (aCommand.Equals("rename", StringComparison.CurrentCultureIgnoreCase))
                {
                    FileRename();
                }
                else if (aCommand.Equals("put", StringComparison.CurrentCultureIgnoreCase))
                {
                    UploadFile();
                }
                else if (aCommand.Equals("checkout", StringComparison.CurrentCultureIgnoreCase))
                {
                    CheckOutFile();
                }
                else if (aCommand.Equals("checkin", StringComparison.CurrentCultureIgnoreCase))
                {
                    CheckInFile();
                }
                else if (aCommand.Equals("get", StringComparison.CurrentCultureIgnoreCase))
                {
                    DownloadFile();
                }
                else if (aCommand.Equals("changes", StringComparison.CurrentCultureIgnoreCase))
                {
                    ListChanges();
                }
                else if (aCommand.Equals("pwd", StringComparison.CurrentCultureIgnoreCase))
                {
                    Console.WriteLine(_currentFolder);
                }
                else if (aCommand.Equals("dir", StringComparison.CurrentCultureIgnoreCase) || aCommand.Equals("ls", StringComparison.CurrentCultureIgnoreCase))
                {
                    ListFiles(cmdLine.GetArg(1));
                }
                else
                {
                    Console.WriteLine("Unrecognized command.");
                }
            return true;
        }



        /// <summary>
        /// Prints each collected change only when the connector reports success; a failure prints
        /// nothing.
        /// </summary>
        public void ListChanges()
        {
           if (_connector.ListChanges())
            {
                for (int i = 0; i < _connector.Changes.Count; i++)
                {
                    Console.WriteLine($"Change: Time: {_connector.Changes[i].TimeOfChange} ID={_connector.Changes[i].Id}");
                }
            }
        }

        public string GetParentFolderId()
        {
            // Returns the top of the ID stack, which is the current folder's own ID; callers pass
            // it as the parent of the item they act on.
            return _parentFolderIds.Peek();
        }

        public void UploadFile()
        {
            //1. Build file info
           string localFileSpec1 = cmdLine.GetArg(1);
           // Only the local file name is kept; for example, "C:\tmp\a.txt" contributes "a.txt",
           // which is joined to the current folder path.
           string remoteFileSpec1 = Utility.Combine(_currentFolder, Path.GetFileName(localFileSpec1), false);

            //2. Upload it, ignore errors for now
           _connector.RemoteFileInfo.ServerParentFileId = GetParentFolderId();
           // Clears any server ID that an earlier command left on the shared RemoteFileInfo.
           _connector.RemoteFileInfo.ServerFileId = string.Empty;
           _connector.RemoteFileInfo.FileSpec = remoteFileSpec1;
           _connector.LocalFile = localFileSpec1;

           // This is System.IO.FileInfo, not this class's FileInfo method; its times are read in
           // UTC.
           var localInfo = new FileInfo(localFileSpec1);
           _connector.RemoteFileInfo.LastModifiedTime = localInfo.LastWriteTimeUtc;
           _connector.RemoteFileInfo.CreationTime = localInfo.CreationTimeUtc;
           _connector.RemoteFileInfo.FileAttributes = localInfo.Attributes;


           _connector.FileUpload(localFileSpec1);
        }

        public void DownloadFile()
        {
            string remoteFileSpec = cmdLine.GetArg(1);
            string localFileSpec = cmdLine.GetArg(2);

            var fileInfo = FindFileInListing(remoteFileSpec);
            if (fileInfo == null)
               return;

            // Directory entries from the listing are refused; only files download.
            if (fileInfo.IsDirectory)
            {
               Console.WriteLine($"'{remoteFileSpec}' is not a file.");
               return;
            }

            // With no second argument, the remote name is reused as the local path; for example,
            // "get a.txt" uses "a.txt".
            if (string.IsNullOrEmpty(localFileSpec))
               localFileSpec = remoteFileSpec;
            

                // fileInfo.FileSpec equals the typed name, because the lookup matched on exact
                // equality.
                string remoteFileSpec1 = Utility.Combine(_currentFolder, fileInfo.FileSpec, false);
                _connector.RemoteFileInfo.ServerFileId = fileInfo.ServerFileId;
                _connector.RemoteFileInfo.FileAttributes = fileInfo.FileAttributes;
                _connector.RemoteFileInfo.FileSpec = remoteFileSpec1;
                _connector.LocalFile = localFileSpec;
                _connector.FileDownload(null);
        }

        public void CreateDirectory()
        {
            // No listing lookup is done; the name is joined to the current path. The cache is not
            // updated, so "cd" into the new folder needs another "dir" first.
            string remoteFolderSpec = cmdLine.GetArg(1);

            _connector.RemoteFileInfo.ServerParentFileId = GetParentFolderId();
            _connector.RemoteFileInfo.FileSpec = Utility.Combine(_currentFolder, remoteFolderSpec, false);
            if (!_connector.DirectoryCreate())
            {
                Console.WriteLine("Failed to create folder");
            }
        }

        public void FileDelete(bool isDirectory = false)
        {
            string fileSpec = cmdLine.GetArg(1);

            // The target must already be in the cached listing; the entry supplies the server ID
            // and attributes.
            var fileInfo = FindFileInListing(fileSpec);
            if (fileInfo == null)
                return;

            _connector.RemoteFileInfo.ServerParentFileId = GetParentFolderId();
            _connector.RemoteFileInfo.FileAttributes = fileInfo.FileAttributes;
            _connector.RemoteFileInfo.ServerFileId = fileInfo.ServerFileId;
            _connector.RemoteFileInfo.FileSpec = Utility.Combine(_currentFolder, fileSpec, false);

            bool success = false;
            // The command word decides, not the entry's IsDirectory; for example, "delete" on a
            // listed folder still calls FileDelete.
            if (isDirectory)
            {
                success = _connector.DirectoryDelete();
            }
            else
            {
                success = _connector.FileDelete();
            }

            // A deleted entry stays in the cached listing until the next "dir".
            if (!success)
                Console.WriteLine("Failed to delete file");
        }

        public void CheckOutFile()
        {
            string fileSpec = cmdLine.GetArg(1);

            var fileInfo = FindFileInListing(fileSpec);
            if (fileInfo == null)
                return;
            _connector.RemoteFileInfo.ServerParentFileId = GetParentFolderId();
            _connector.RemoteFileInfo.FileAttributes = fileInfo.FileAttributes;
            _connector.RemoteFileInfo.ServerFileId = fileInfo.ServerFileId;
            _connector.RemoteFileInfo.FileSpec = Utility.Combine(_currentFolder, fileSpec, false);

            // After success, the connector's CheckoutInfo holds the token and owner printed here.
            if (_connector.FileCheckOut())
            {
                Console.WriteLine($"Token is '{_connector.CheckoutInfo.Token}' Owner '{_connector.CheckoutInfo.Owner}'");
            }
            else
            {
                Console.WriteLine("Failed to check out file");
            }
        }

        public void CheckInFile()
        {
            string fileSpec = cmdLine.GetArg(1);

            var fileInfo = FindFileInListing(fileSpec);
            if (fileInfo == null)
                return;
            _connector.RemoteFileInfo.ServerParentFileId = GetParentFolderId();
            _connector.RemoteFileInfo.FileAttributes = fileInfo.FileAttributes;
            _connector.RemoteFileInfo.ServerFileId = fileInfo.ServerFileId;
            _connector.RemoteFileInfo.FileSpec = Utility.Combine(_currentFolder, fileSpec, false);

            // Uses the same identifying fields as checkout; only failure prints a message.
            if (!_connector.FileCheckIn())
            {
                Console.WriteLine("Failed to check in file");
            }
           
        }

        public void FileRename()
        {
            string fileSpec = cmdLine.GetArg(1);
            string newName = cmdLine.GetArg(2);

            var fileInfo = FindFileInListing(fileSpec);
            if (fileInfo == null)
               return;

            _connector.RemoteFileInfo.ServerParentFileId = GetParentFolderId();
            _connector.RemoteFileInfo.ServerFileId = fileInfo.ServerFileId;
            _connector.RemoteFileInfo.FileSpec = Utility.Combine(_currentFolder, fileSpec, false);
            _connector.RemoteFileInfo.FileAttributes = fileInfo.FileAttributes;
            // The destination keeps the current folder path and ID, so the entry is renamed in
            // place and not moved elsewhere.
            _connector.DestinationFileSpec = Utility.Combine(_currentFolder, newName, false);
            _connector.DestinationFolderId = GetParentFolderId();

            if (!_connector.FileRename())
            {
                Console.WriteLine("Failed to rename file");
            }
        }

        public void ChangeDirectory()
        {
            string sub_folder = cmdLine.GetArg(1);

            // Handle upward movement.
            if (sub_folder == "..")
            {
                // At the root only the empty ID remains, so ".." just prints the path. Otherwise
                // both stacks pop together and the path loses its last segment.
                if (_parentFolderIds.Count > 1)
                {
                    _parentFolderIds.Pop();
                    _currentFolderInfo = _parentFolderInfos.Pop();
                    _currentFolder = Utility.GetParentDirectory(_currentFolder);
                    // Cleared because the cached entries belong to the folder just left.
                    listing.Clear();
                }
                Console.WriteLine(_currentFolder);
                return;
            }
            // The name must match an entry from the last listing of this folder exactly.
            var folderInfo = FindFileInListing(sub_folder);
            if (folderInfo == null)
               return;

            if (!folderInfo.IsDirectory)
            {
                Console.WriteLine($"'{sub_folder}' is not a directory.");
                return;
            }

            // Saves the folder being left, makes the entry current and pushes its ID, so each
            // stack grows by one.
            _parentFolderInfos.Push(_currentFolderInfo);
            _currentFolderInfo = folderInfo;
            _parentFolderIds.Push(folderInfo.ServerFileId);

            // To avoid a trailing slash when we at the root.
            if (!Utility.IsRootFolder(_currentFolder))
            {
                // With "/" as separator, "/docs" plus "x" gives "/docs/x", while the root "/" plus
                // "x" gives "/x".
                _currentFolder =_currentFolder + Path.DirectorySeparatorChar;
            }

            _currentFolder = _currentFolder + folderInfo.FileSpec;
            listing.Clear();
            Console.WriteLine(_currentFolder);
        }

        public void DumpFileInfo(ConnectorFileInfo info)
        {
            if (info.IsDirectory)
                Console.WriteLine("Directory: " + info.FileSpec);
            else
            {
                Console.WriteLine("File: " + info.FileSpec);
                // The n0 format groups thousands without decimals; for example, 1234567 prints as
                // "1,234,567" under an English culture.
                Console.WriteLine("Size: " + string.Format("{0:n0}", info.FileLength));
            }

            Console.WriteLine("Modified: " + Utility.FormatDateTime(info.LastModifiedTime));
            Console.WriteLine("Created:  " + Utility.FormatDateTime(info.CreationTime));
            Console.WriteLine("ETag:  " + info.ETag);
        }

        private ConnectorFileInfo FindFileInListing(string fileSpec)
        {
            ConnectorFileInfo find = null;
            try
            {
               // First throws InvalidOperationException when nothing matches, and the catch turns
               // that into a message and a null return. Matching is exact and case-sensitive, and
               // with duplicate names the first entry wins.
               find = listing.First(s => s.FileSpec == fileSpec);
            }
            catch (Exception)
            {
                Console.WriteLine($"File {fileSpec} not found in current directory");
            }

            return find;
        }

        /// <summary>
        /// Serves both getinfo and setinfo. It copies the cached entry's fields onto
        /// RemoteFileInfo, then either fetches information or writes it back.
        /// </summary>
        public void FileInfo(bool getInfo)
        {
           string fileSpec = cmdLine.GetArg(1);

           var fileInfo = FindFileInListing(fileSpec);

           if (fileInfo == null)
              return;

           _connector.RemoteFileInfo.FileSpec = Utility.Combine(_currentFolder, fileSpec, false);
           _connector.RemoteFileInfo.ServerFileId = fileInfo.ServerFileId;
           _connector.RemoteFileInfo.ServerParentFileId = _parentFolderIds.Peek();
           _connector.RemoteFileInfo.FileAttributes = fileInfo.FileAttributes;
           _connector.RemoteFileInfo.FileLength = fileInfo.FileLength;
           _connector.RemoteFileInfo.ETag = fileInfo.ETag;
           _connector.RemoteFileInfo.CreationTime = fileInfo.CreationTime;

            // For setinfo, the modified time is set to now; every other field is sent as it was
            // cached from the listing.
            if (! getInfo)
               _connector.RemoteFileInfo.LastModifiedTime = Utility.GetCurrentTime();

            if (! getInfo)
            {
                Console.WriteLine("Setting attributes to");
                // Printed before the call, so the user sees the values that will be sent.
                DumpFileInfo(_connector.RemoteFileInfo);
            }

            bool success;

            if (getInfo)
                success = _connector.FileGetInfo();
            else
                success = _connector.FileSetInfo();

            if (!success)
            {
                Console.WriteLine($"Unable to get/set file information for {fileSpec}");
                return;
             }

            Console.WriteLine("File attributes are");
            // Prints RemoteFileInfo as the connector left it after the call.
            DumpFileInfo(_connector.RemoteFileInfo);
        }

        public void ListFiles(string findSpec)
        {
            // Cleared first so that the cache holds only this folder's entries. Entries arrive
            // through _connector_OnDirListWriteItem while DirectoryList runs, not as a return
            // value.
            listing.Clear();
            // Lists by the current folder's ID and path; at the root the ID is the empty string.
            _connector.RemoteFileInfo.ServerFileId = _parentFolderIds.Peek();
            _connector.RemoteFileInfo.FileSpec = _currentFolder;
            _connector.RemoteFileInfo.Flags = _currentFolderInfo.Flags;
            _connector.DirectoryList();
        }

        public bool Connect(string siteName, CommandLineParser cmdLine)
        {
            UserParams userParams = new UserParams();

            SiteParams siteParams;

            //1. Load site param file
            string SiteParamsFile = Utility.GetSiteParamsFileSpec(siteName);
            // A missing profile file gives null, and a null from LoadSiteParams is handled the
            // same way.
            siteParams = File.Exists(SiteParamsFile) ? Utility.LoadSiteParams(SiteParamsFile) : null;
            if (siteParams == null)
            {
               Console.WriteLine($"Error loading site profile {SiteParamsFile}");
               return false;
            }

            // --saveprofile writes the loaded profile back to the file it came from.
            if (cmdLine.HasOption("--saveprofile"))
               Utility.SaveSiteParams(siteParams, SiteParamsFile);

            // Marked disconnected before the connector is replaced, so a failed connect leaves
            // commands blocked.
            _connected = false;
            _connector = ConnectorUtils.AllocateConnector(siteParams , userParams, Log, "");
            // Navigation returns to the root: one empty ID, no saved infos, a blank folder info
            // and an empty cache.
            _currentFolder = Path.DirectorySeparatorChar.ToString();
            _parentFolderIds.Clear();
            _parentFolderIds.Push("");
            _parentFolderInfos.Clear();
            _currentFolderInfo = new ConnectorFileInfo();
            listing.Clear();
            // Handlers are attached to the newly allocated connector before Connect is called.
            _connector.OnDirListWriteItem += _connector_OnDirListWriteItem;
            _connector.OnTransfer += OnFileTransfer;
            // On failure _connected stays false, yet _connector already refers to the new
            // instance.
            if (!_connector.Connect())
                    return false;

            _connected = true;
            return _connected;
        }

        private void OnFileTransfer(object sender, TransferEventArgs e)
        {
            Console.WriteLine($"Transferring {e.FileSpec} bytes: {e.BytesTransferred} Percent Complete: {e.PercentDone}");
        }

        bool _connector_OnDirListWriteItem(object sender, DirListEventArgs e)
        {
            string isDir = e.FileInfo.IsDirectory ? "<DIR>" : "";
            var localTime = e.FileInfo.LastModifiedTime.ToLocalTime();

            // Columns are the modified time, a <DIR> marker, the size for files only, the name and
            // the server ID; the first three are right-aligned to widths 15, 8 and 14.
            Console.WriteLine
               (string.Format(
                  "{0,15} {1,8} {2,14} {3}              {4}",
                  Utility.FormatDateTime(e.FileInfo.LastModifiedTime),
                  isDir,
                  e.FileInfo.IsDirectory ? "" : string.Format("{0:n0}", e.FileInfo.FileLength),
                  e.FileInfo.FileSpec,
                  e.FileInfo.ServerFileId
) );

                        // This cache is what every later name lookup in the folder searches.
                        listing.Add(e.FileInfo.Clone());
        return true;
        }
      }


}
