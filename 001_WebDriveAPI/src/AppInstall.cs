using Newtonsoft.Json;
using WelvoNor;
using ZalneTec.LicenseManagement;
using System;
using System.IO;

namespace WebDrive.API
{
    /// <summary>
    /// Applies an installer's setup: reads the JSON setup file, falling back to the ini file, then
    /// copies the defaults folder for all users and activates the license. Every failure is logged
    /// and swallowed, so setup never throws to the caller.
    /// </summary>
    public class AppInstall
    {
        public AppSetup AppSetup;
        private string pathForAppSetup;
        private Logger Log;

        public AppInstall(string folder, string commandLine)
        { 
            // Setup files are read from a subfolder named after the settings folder inside the
            // given folder, not from the folder itself.
            this.pathForAppSetup = Utility.Combine(folder, Constants.DefaultSettingsFolderName, false);
            // create log in common app data as we can't rely on it at elevated level and user local app data
            var logfile = Utility.Combine(Utility.GetCommonAppDataFolder(), Constants.DefaultSettingsFolderName, "appsetup-log.txt");
            // use all subsystem logging 
            Log = new Logger(logfile, Logger.SubSystem.All, false);
            Log.LogToFile = true;
            // Debug level is forced on so each install step is logged.
            Log.Level = Logger.LogLevel.Debugging;
            Log.Info($"Command Line: '{commandLine}'");
            Log.Info($"processing appsetup in folder {folder}");
        }


        public void ProcessAppSetup()
        {
            try
            {
                // JSON takes precedence; the ini file is read only when the JSON file is missing
                // or fails to parse.
                AppSetup = LoadAppSetup();
                if (AppSetup == null)
                    AppSetup = LoadIniFile();

                if (AppSetup == null)
                {
                    Log.Info($"No appsetup files found to process, nothing to do");                
                    return;
                }

                // Trimmed here so the case-insensitive match against the active code in
                // ProcessActivation is not spoiled by stray whitespace.
                if (AppSetup.RegCode != null)
                    AppSetup.RegCode = AppSetup.RegCode.Trim();

                Log.Info($"Processing AppSetup RegCode={AppSetup.RegCode} LicenseActivate={AppSetup.LicenseActivate} UIDisableList={AppSetup.UIDisableList}");
                // Files are copied before activation, so a failed activation does not leave the
                // defaults uncopied.
                CopyFilesToDefaultFolder();
                ProcessActivation();
            }
            catch (Exception ex)
            {
                Log.Info($"Error processing appsetup file, error=" + ex.ToString());
            }
        }

        /// <summary>
        /// An empty or null RegCode means no change to licensing. A matching active code is left
        /// alone. A different active code is deactivated before the new one is activated, so only
        /// one code is active at a time.
        /// </summary>
        public void ProcessActivation()
        {
            if (string.IsNullOrEmpty(AppSetup.RegCode))
                return;
        
            Log.Info($"Processing registration code: {AppSetup.RegCode}");
            LicenseManager license = new LicenseManager();
            var licenseStatus = license.GetLicenseStatus();
            // An existing code counts only if it is both valid and activated; otherwise the new
            // code is activated without deactivating anything.
            if (licenseStatus.RegCodeInfo != null && licenseStatus.RegCodeInfo.IsValid && licenseStatus.RegCodeInfo.IsActivated)
            {
                Log.Info($"We are currently acitvated and valid with regcode: {licenseStatus.RegCodeInfo.RegCode}");
                if (AppSetup.RegCode.Equals(licenseStatus.RegCodeInfo.RegCode, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Info($"Regcode already matches existing activation, ignore.");
                    return;
                }
                Log.Info($"Currently activated code is {licenseStatus.RegCodeInfo.RegCode}, deactivating");
                license.Deactivate(licenseStatus.RegCodeInfo.RegCode);
            }
            Log.Info($"Activating regcode: {AppSetup.RegCode}");
            license.Activate(AppSetup.RegCode);
            // Status is read again so the log shows the state after activation, not the state
            // before it.
            licenseStatus = license.GetLicenseStatus();
            Log.Info($"Activation Result: {licenseStatus.GetJson()}");
        }
        public AppSetup LoadAppSetup()
        {
            var fileSpec = Utility.Combine(pathForAppSetup, Constants.AppSetupJsonFile, false);
            return LoadAppSetup(fileSpec);
        }

        /// <summary>
        /// Returns null when the file is missing or the JSON is invalid. Parse errors are logged,
        /// not thrown, so the caller can fall back to the ini file.
        /// </summary>
        public AppSetup LoadAppSetup(string fileSpec)
        {
            AppSetup setup = null;
            try
            {
                if (!File.Exists(fileSpec))
                {
                    Log.Info($"appsetup file {fileSpec} not found");
                    return null;
                }
                setup = JsonConvert.DeserializeObject<AppSetup>(File.ReadAllText(fileSpec));
            }
            catch (Exception ex)
            {
                Log.Info($"Error parsing json file {fileSpec} Error: {ex.Message}");
            }
            return setup;
        }
        /// <summary>
        /// Reads simple key=value lines, with keys matched case-insensitively. Lines without '='
        /// are skipped and unknown keys are ignored. A file with no recognised keys still returns a
        /// non-null, empty setup.
        /// </summary>
        public AppSetup LoadIniFile()
        {
            AppSetup setup = null;
            var fileSpec = Utility.Combine(pathForAppSetup, Constants.AppSetupIniFile, false);
            if (!File.Exists(fileSpec))
            {
                Log.Info($"appsetup ini file {fileSpec} not found");
                return null;
            }
            try
            {
                setup = new AppSetup();
                var lines = File.ReadAllLines(fileSpec);
                foreach (var line in lines)
                {
                    if (!line.Contains('='))
                        continue;
                    var parms = line.Split('=', 2);
                    var key = parms[0].Trim();
                    var value = parms[1].Trim();
                    if (key.Equals("RegCode", StringComparison.OrdinalIgnoreCase))
                    {
                        setup.RegCode = value;
                    }
                    else if (key.Equals("LicenseActivate", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only "1" or lowercase "true" enable activation; "True" gives false.
                        setup.LicenseActivate = value == "1" || value == "true";
                    }
                    else if (key.Equals("UIDisableList", StringComparison.OrdinalIgnoreCase))
                    {
                        setup.UIDisableList = value;
                    }
                    else if (key.Equals("DefaultsFolder", StringComparison.OrdinalIgnoreCase))
                    {
                        setup.DefaultsFolder = value;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Info($"Error parsing ini file ${fileSpec} Error: {ex.Message}");
                setup = null;
            }
            return setup;
        }
        /// <summary>
        /// Copies the whole setup folder, with overwrite, into the common app data settings folder
        /// shared by all users. Errors are logged, not thrown.
        /// </summary>
        public void CopyFilesToDefaultFolder()
        {
            Log.Info($"Copying files to default folder for all users");
            try
            {
                string appDataFolder = Utility.Combine(Utility.GetCommonAppDataFolder(), Constants.DefaultSettingsFolderName, false);
                Log.Info($"Creating common app data folder '{appDataFolder}'");
                Directory.CreateDirectory(appDataFolder);
                // DefaultsFolder is only logged here; the copy target stays the common app data
                // folder.
                if (!string.IsNullOrEmpty(AppSetup.DefaultsFolder))
                {
                    Log.Info($"Defaults folder overriden to '{AppSetup.DefaultsFolder}'");
                }

                if (Directory.Exists(this.pathForAppSetup))
                {
                    Log.Info($"Copying default folder with overwrite from '{this.pathForAppSetup}' to '{appDataFolder}'");
                    Utility.DirectoryCopy(this.pathForAppSetup, appDataFolder, true);
                }
            }
            catch (Exception ex)
            {
                Log.Info($"Exception copying files to default folder, error={ex.ToString()}");
            }
        }

    }
}
