using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace ZalneTec.Utility;

    /// <summary>
    /// This class is used to resolve settings from the different settings file that are used
    /// to configure settings for pubApi, and hwApi.
    /// </summary>
    public static class GarratroAppSettings
    {
        static private IConfigurationRoot? _configRoot = null;
        static private string _appFolder { get; set; } = string.Empty;

        /// <summary>
        /// Sets the folder where the settings files are located.
        /// </summary>
        public static string AppFolder
        {
            set
            {
                _appFolder = value;
                // Clears the cached root so the next Config read rebuilds it from the new folder.
                _configRoot = null!;
            }
            get
            {
                return _appFolder;
            }
        }

        /// <summary>
        /// Gets the applications shared configuration object.
        /// </summary>
        public static IConfigurationRoot Config
        {
            get
            {
                if (_configRoot is null)
                {
                    // Falls back to the working directory and stores it, so AppFolder then reports
                    // that folder.
                    if (string.IsNullOrEmpty(_appFolder))
                    {
                        _appFolder = Directory.GetCurrentDirectory();
                    }

                    // Later sources override earlier ones, so appSettings.oem.json values win over
                    // appSettings.json. The base file is required, and a missing one throws on the
                    // first Config read.
                    _configRoot = new ConfigurationBuilder()
                    .SetBasePath(_appFolder)
                    .AddJsonFile("appSettings.json", optional: false, reloadOnChange: true)
                    .AddJsonFile("appSettings.oem.json", optional: true, reloadOnChange: true)
                    .Build();
                }
                return _configRoot;
            }
        }
    }   // class
