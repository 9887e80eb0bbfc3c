/*
 * Holds user settings, serialized with Newtonsoft.Json, together with their defaults. The
 * constructor sets the cache, log and backup folders to subfolders of the app data folder. When
 * JSON is deserialized, the constructor runs first and values present in the file then override
 * these defaults. CreateDirectories expands macros in the three folder paths and makes sure each
 * one exists.
 */
using Newtonsoft.Json;

namespace WelvoNor
{
    #region UserParams class

    public class UserParams
    {
        private string _rootDir;
        public string CacheFolder { get; set; }
        public string DismissThisUpdate { get; set; }
        public bool RunAtStartup { get; set; } 
        public bool RunInTrayAtStartup { get; set; } 
       
        public bool LogIpworksDebug { get; set; } 
        public string LogFolder { get; set; }
        public bool LogSubsystemAll { get; set; } 
        public bool LogSubsystemDatabase { get; set; } 
        public bool LogSubsystemFileSystem { get; set; } 
        public bool LogArchiveOnStartup { get; set; } 

        public bool ProxyAutoDetect { get; set; } 
        public int ProxyType { get; set; } 
        public string ProxyPort { get; set; }
        public string ProxyHost { get; set; }
        public string ProxyUserName { get; set; }

        /// <summary>
        /// The only property tagged JsonEncrypt.
        /// </summary>
        [JsonEncrypt]
        public string ProxyPassWord { get; set; }
        public string UIDisableList { get; set; }
        public bool AutoDriveSelect { get; set; } 
        public bool GraphAuthV1 { get; set; } 
        public string Locale { get; set; }

        public string BackupFolder { get; set; }


        /// <summary>
        /// JobExecute casts this to Logger.LogLevel by numeric value.
        /// </summary>
        public LogLevel LoggingLevel { get; set; } = LogLevel.Info;

        public bool LoggingEnable { get; set; }  = true;

        /// <summary>
        /// Together with the Connector and Volume flags, this defaults to true, while the Database
        /// and FileSystem flags default to false.
        /// </summary>
        public bool LogSubsystemCacheManager { get; set; } = true;

        public bool LogSubsystemConnector { get; set; } = true;
        
        public bool LogSubsystemVolume { get; set; } = true;

        public bool FileTransferWindowEnable { get; set; } = true;

        public int FileTransferWindowCloseDelaySeconds { get; set; } = 3;
        
        public int FileTransferWindowShowFilesLargerThanUnit { get; set; } = 1;
       
        public int FileTransferWindowShowFilesLargerThanSize { get; set; } = 5;
        
        public bool AllowRDS { get; set; } = true;

        public bool BackupFailedTransfers { get; set; } = true;

        /// <summary>
        /// Calling Initialize here gives every new instance usable folders, including the fallback
        /// JobExecute creates when loading fails.
        /// </summary>
        public UserParams()
        {
            Initialize();
        }

        /// <summary>
        /// Calling this after settings are loaded replaces any saved folder paths with the
        /// defaults.
        /// </summary>
        public void Initialize()
        {
            _rootDir = Utility.GetAppDataFolder();
            
            CacheFolder = Utility.Combine(_rootDir, Constants.CacheFolderName);
          
            LogFolder = Utility.Combine(_rootDir, Constants.LogFolderName);

            BackupFolder = Utility.Combine(_rootDir, Constants.BackupFolderName);
        }

        public void CreateDirectories()
        {
            // Each path is macro-expanded first, because the stored value may contain macros;
            // CreateDirectory does not fail when the folder already exists.
            System.IO.Directory.CreateDirectory(Utility.MacroSubstitute(CacheFolder));
            System.IO.Directory.CreateDirectory(Utility.MacroSubstitute(LogFolder));
            System.IO.Directory.CreateDirectory(Utility.MacroSubstitute(BackupFolder));
        }
    }
    #endregion

}
