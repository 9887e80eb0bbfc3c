using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Bradeto.Common.Database;
using Bradeto.Common.Extensions;
using Bradeto.Common.LicenseManagement;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Bradeto.Common
{
    // Used in GarratroAppSettings to define core settings
    class _appSettings
    {
        /// <summary>
        /// Each of these three sections is serialized as the lowest configuration layer, so every
        /// file or environment variable below can override any single key of it.
        /// </summary>
        public SrxCompanyInfo CompanyInfo { get; set; }
        public GarratroProductInfo ProductInfo { get; set; }
        public GarratroEnvironmentPoco Environment { get; set; }
    }

    /// <summary>
    /// GarratroAppSettings is the cornerstone of everything.  If you can't access this all bets are off. (zalnetec.dll)
    /// </summary>
    public static class GarratroAppSettings
    {
        // The core settings.  In case we can't even read the appsettings
        static _appSettings defaultSettings = new _appSettings
        {
            CompanyInfo = new SrxCompanyInfo() { LongName = "Example Vendor, Inc", ShortName = "Example Vendor", WebsiteUrl = "http://www.vendor.example/", SalesUrl= "https://www.vendor.example", SalesEmail= "sales@vendor.example", ContactUrl= "https://www.vendor.example" },
            ProductInfo = new GarratroProductInfo() ,
            Environment = new GarratroEnvironmentPoco
            {
                // These defaults are from the client perspective
                Windows = new GarratroEnvironmentVars() { CommonApplicationData = "", CompanyPath="", ProductPath="zalnetec" },
                Linux = new GarratroEnvironmentVars() { CommonApplicationData = "/var", CompanyPath="examplevendor", ProductPath="zalnetec" },
            }
        };

        // Leaving the startup directory out of the settings for now.
        // This allows apps to really run anywhere, and we don't bother with where settings directories should be
        static string _appFolder { get; set; } = string.Empty;

        /// <summary>
        /// Set the path that will contain the application files.
        /// </summary>
        /// <returns>_appFolder (if Ok) or string.empty</returns>
        public static string AppFolder
        {
            // Returns the folder the configuration files are read from; the first read of Config
            // fills it from the executing assembly's location when it is empty.
            get
            {
                return _appFolder;
            }
            set
            {
                // Setting the folder drops the cached configuration so the next read of Config
                // rebuilds every layer from the new path.
                _appFolder = value;
                _configRoot = null; // clear the settings and reload them from this path.
            }
        }

        /// <summary>
        /// True only when ASPNETCORE_ENVIRONMENT matches "Development"; an unset or empty variable,
        /// or any failure while reading it, gives false.
        /// </summary>
        static bool _isdev()
        {
            try
            {
                string env = System.Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "";
                return string.IsNullOrEmpty(env) ? false : StringExtensions.NxIsEqual(env, "Development");
            }
            catch { }
            return false;
        }

        static IConfigurationRoot? _configRoot = null;
        /// <summary>
        /// Get the singleton reference to the application IConfigurationRoot object.
        /// </summary>
        /// <returns>IConfigurationRoot</returns>
        public static IConfigurationRoot? Config
        {
            get
            {
                // Built once and cached; only setting AppFolder forces a rebuild.
                if (_configRoot == null)
                {
                    // The assembly's folder is written back into _appFolder, so later reads of
                    // AppFolder return it.
                    if (string.IsNullOrEmpty(_appFolder))
                    {
                        // Load from current running executable location
                        string? directory = Directory.GetCurrentDirectory();
                        Assembly asm = Assembly.GetExecutingAssembly();
                        if (asm != null)
                            _appFolder = Path.GetDirectoryName(asm.Location);
                    }

                    // Later providers win key by key: built-in defaults, then core, product,
                    // company, db, wd and oem files, then environment variables. A missing file is
                    // skipped, because every file is optional.
                    IConfigurationBuilder builder = new ConfigurationBuilder()
                        // Default from this objects internal configuration
                        .SetBasePath(_appFolder)
                        // use the built-in defaults just incase everything is screwed up and the appsettings.json has not been copied
                        .AddJsonStream(new MemoryStream(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(defaultSettings))))
                        // allow some generic base settings, these will be ignored if there are more specific settings
                        .AddJsonFile("appsettings.core.json", optional: true, reloadOnChange: true)
                        // This product's specific settings
                        .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                        // the company specific info
                        .AddJsonFile("appsettings.cs.json", optional: true, reloadOnChange: true)
                        // see if the info json file has db entries
                        .AddJsonFile("appsettings.db.json", optional: true, reloadOnChange: true)
                        // the stuff that gets 'programmed' for warhead dispenser packages (oem)
                        .AddJsonFile("appsettings.wd.json", optional: true, reloadOnChange: true)
                        // permutation for OEM clients
                        .AddJsonFile("appsettings.oem.json", true, true);

                    // any environment variables override
                    builder.AddEnvironmentVariables();

                    // launchsettings.json uses Development as an easy way to detect during development
                    if (_isdev())
                        builder.AddJsonFile($"appsettings.development.json", true, true);

                    // The development file is added after the environment variables, so on a
                    // development machine its values override them too.
                    _configRoot = builder.Build();
                }
                return _configRoot;
            }
        }

        static GarratroProductInfo? _garratroProductInfo = null;
        public static GarratroProductInfo? ProductInfo
        {
            get
            {
                if (_garratroProductInfo == null)
                {
                    // Cached after the first lookup; the setter lets a caller replace it, and
                    // later reads then return that object.
                    return _garratroProductInfo = GarratroProductInfo.GetProductInfo();
                }
                return _garratroProductInfo;
            }
            set
            {
                _garratroProductInfo = value;
            }

        }

        static SrxCompanyInfo? _garratroCompanyInfo = null;
        public static SrxCompanyInfo CompanyInfo
        {
            get
            {
                if(_garratroCompanyInfo == null)
                {
                    // Loaded once and cached for the life of the process.
                    return _garratroCompanyInfo = SrxCompanyInfo.GetCompanyInfo();
                }
                return _garratroCompanyInfo;
            }
        }

        
        static SrxConnectionStrings? _connectionStrings = null;
        public static SrxConnectionStrings ConnectionStrings
        {
            get
            {
                if (_connectionStrings == null)
                {
                    // Loaded once and cached; later changes to the configuration are not seen
                    // here.
                    _connectionStrings = SrxConnectionStrings.GetConnectionStrings();
                }
                return _connectionStrings;
            }
        }

        static GarratroEnvironmentVars? _environment = null;
        public static GarratroEnvironmentVars Environment
        { 
            // Cached on first read from GarratroEnvironment.Env.
            get => _environment ?? ( _environment = GarratroEnvironment.Env);
        }

        /// <summary>
        /// Get the CommonApplicationData Folder
        /// We provide any SubFolder we need (home etc).
        /// This method is called by DataFolder/LicenseFolder and likely DeployFolder
        /// </summary>
        /// <param name="subDir"></param>
        /// <returns></returns>
        public static string CommonProgramDataFolder(string subDir = "")
        {
            // Stays empty if anything below throws, so callers get "" rather than an exception.
            string rtnPath = "";
            try
            {
                GarratroEnvironmentVars e = Environment;
                SrxCompanyInfo c = CompanyInfo;
                GarratroProductInfo p = ProductInfo;

                string envCommonAppData = e.CommonApplicationData;
                // An empty CompanyPath falls back to the company's short name; the same fallback
                // applies to ProductPath with the product's short name.
                string companyPath = string.IsNullOrEmpty(e.CompanyPath) ? c.ShortName : e.CompanyPath;
                // The two products matched by IsCornerstone and IsTitan always share the
                // "srxserver" folder, whatever ProductPath says.
                string productPath = IsCornerstone || IsTitan ? "srxserver" : string.IsNullOrEmpty(e.ProductPath) ? p.ShortName : e.ProductPath;

                if (SrxWin32Registry.IsWindows)
                {
                    if (StringExtensions.NxIsEqual(subDir, SrxConst.DEF_FOLDER_DATA) || StringExtensions.NxIsEqual(subDir, SrxConst.DEF_FOLDER_LOGS))
                    {
                        // The data and logs folders go at the root of the drive, with subDir glued
                        // to "Bradeto" and no separator. With "C:\ProgramData" and a subDir of
                        // "Logs" this gives "C:\BradetoLogs".
                        return Path.Combine(Path.GetPathRoot(envCommonAppData), "Bradeto" + subDir);
                    }
                }


                // The whole path is lowercased, including CommonApplicationData. "/var",
                // "ExampleVendor", "GarratroServer", "Data" gives
                // "/var/examplevendor/srxserver/data".
                if (!SrxWin32Registry.IsWindows)
                {
                    // Linux is case sensitive so we need to have consistent casing in appsettings.json
                    return Path.Combine(envCommonAppData, companyPath, productPath, subDir).ToLower();
                }

                // On Windows any other subDir, including an empty one, ends up under
                // CommonApplicationData\company\product.
                rtnPath = Path.Combine(envCommonAppData, companyPath, productPath, subDir);
            }
            catch (Exception e)
            {
                Console.WriteLine("CommonProgramDataFolder Exception: " + e.Message);
            }
            return rtnPath;
        }

        /// <summary>
        /// Get the path this Assembly is running from
        /// </summary>
        public static string? WhereAmI
        {
            get
            {
                string?[] args = System.Environment.GetCommandLineArgs();
                // Uses the directory of the first command-line argument, or null when no arguments
                // are returned.
                return args?.Length > 0 ? Path.GetDirectoryName(args[0]) : null;
            }
        }

        public static bool IsCornerstone
        {
            get
            {
                // The product checks below compare ProductInfo.ProductId with fixed numbers; each
                // number must stay in step with the ProductId the product's settings supply.
                return ProductInfo.ProductId == 2;
            }
        }

        public static bool IsTitan
        {
            get
            {
                return ProductInfo.ProductId == 6;
            }
        }

        public static bool IsDMZedge
        {
            get
            {
                return ProductInfo.ProductId == 3;
            }
        }
        public static bool IsIcapAv
        {
            get
            {
                return ProductInfo.ProductId == 7;
            }
        }

        public static bool IsSyslog
        {
            get
            {
                return ProductInfo.ProductId == 8;
            }
        }

        public static bool IsMcm
        {
            get
            {
                return ProductInfo.ProductId == 99;
            }
        }

    }
}
