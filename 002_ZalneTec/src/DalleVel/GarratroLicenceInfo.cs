/*
 * Keeps a list of registration codes in a JSON license file and decides from it whether the
 * product may run. Codes come from that file, from a trial code generated when none remain, or
 * from the caller. They are parsed, filtered and marked expired when their expiration date falls
 * before the assembly build date that SRBuild reads. Registering, activating and deactivating post
 * to an activation server and write the list back to disk. A second metadata file stores a
 * timestamp, so an activated code is re-sent to the server once 20 or more days have passed. The
 * constructor runs the required order: resolve file paths, load codes, load metadata, add an
 * optional code, then process the list.
 */
using ZalneTec.ErrorHandling;
using ZalneTec.LicenseManagement;
using ZalneTec.Utility;
using DalleVel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Net;

using Microsoft.Win32;

using Newtonsoft.Json;

using Bradeto.Common;
using Bradeto.Common.Extensions;

using nsoftware.IPWorks;

namespace DalleVel
{
    public class GarratroLicenseInfo : SrxErrorHandler
    {
        /// <summary>
        /// Passed to ParseRegCode and GenTrial; codes that do not parse for this id are dropped
        /// from the list.
        /// </summary>
        private int _ProductId;
        private string _licenseFile;
        /// <summary>
        /// Derived from the license path by replacing "wdlicense" with "wdmetainfo"; for any file
        /// name without that text the path stays the same as _licenseFile.
        /// </summary>
        private string _metaDataFile;
        /// <summary>
        /// Holds ph, the time of the last periodic server check; stays null if the metadata file
        /// deserializes to null, which turns the check off.
        /// </summary>
        private GarratroLicenseMetadata _metadata;

        /// <summary>
        /// LoadLicenseInfo replaces this list wholesale, and RegCodeList hands out this same
        /// instance, so callers see and can change the live list.
        /// </summary>
        private List<SrxRegCodeInfo> _RegCodesPoco = new();
        public List<SrxRegCodeInfo> RegCodeList
        {
            get
            {
                return _RegCodesPoco;
            }
        }

        public GarratroLicenseInfo(SrxLogger logger = null, int productId = 0, string regCode = "", string licenseFile = "") : base(logger)
        {
            _ProductId = productId;
            _licenseFile = licenseFile;

            if (String.IsNullOrEmpty(_licenseFile))
            {
                FxAppSettings settings = new FxAppSettings("");
                // The first true flag wins; for example IsCornerstone gives "cslicense.json", and
                // with no flag set the name is "garratrolicense.json".
                string licName = settings.IsCornerstone ? "cs" : settings.IsTitan ? "tn" : settings.IsDMZEdge ? "dmz" : settings.IsWebDrive ? "wd" : "garratro";
                var defaultLicFile = Path.Combine(FxAppSettings.ConfigFilesLocation, $"{licName}license.json");
                _licenseFile = defaultLicFile;
            }
            _metaDataFile = _licenseFile.Replace("wdlicense", "wdmetainfo"); ;

            // LoadLicenseInfo already processes the loaded codes; the second ProcessRegCodes below
            // is still needed so a code added from the argument is parsed, or dropped if it does
            // not parse.
            LoadLicenseInfo();
            LoadMetadata();

            if (!String.IsNullOrEmpty(regCode))
            {
                // Added only in memory; nothing here saves the list, so the code is lost unless a
                // later call writes the file.
                AddRegCode(regCode);
            }

            ProcessRegCodes();

        }

        public SrxRegCodeInfo GetTrialRegCode()
        {
            // Returns the first trial entry, or null when the list has none.
            return _RegCodesPoco.Find(x => x.IsTrial == true);
        }

        /// <summary>
        /// Adds the given regCode to the LicenseInfo list
        /// </summary>
        /// <param name="regCode"></param>
        /// <returns>true if the regCode was added</returns>
        public bool AddRegCode(string regCode)
        {
            bool ret = false;

            //  Create our record
            if (_RegCodesPoco.Find(x => x.RegCode.ToUpper() == regCode.ToUpper()) == null)
            {
                _RegCodesPoco.Add(new SrxRegCodeInfo(regCode));
                ret = true;
            }

            return ret;
        }

        public bool RegisterProduct(string regCode)
        {
            SetLastError(GarratroErrorCodes.SR_SUCCESS);
            bool ret = false;


            // A code not yet in the list is built fresh here and is not added until it passes both
            // checks below.
            SrxRegCodeInfo ri = _RegCodesPoco.Find(x => x.RegCode.ToUpper() == regCode.ToUpper());
            if (ri == null)
            {
                ri = new SrxRegCodeInfo(regCode);
            }

            if (!ri.IsValid)
            {
                SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_INVALID);
                return false;
            }

            if (IsRegCodeExpired(ri))
            {
                SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_EXPIRED);
                return false;
            }

            // Every non-trial code is removed before the new one is added, so at most one paid
            // code stays in the list while a trial entry survives.
            _RegCodesPoco.RemoveAll(x => x.IsTrial == false);

            _RegCodesPoco.Add(ri);

            if (Activate(ri))
            {
                ret = true;
            }

            // The list is saved even when Activate fails, so the code stays registered but not
            // activated.
            SaveLicenseInfo();
            return ret;

        }

        /// <summary>
        /// process all regcodes to see if we should update our activation server
        /// </summary>
        public bool ValidateLicense()
        {
            SetLastError(GarratroErrorCodes.SR_SUCCESS);

            bool ret = false;

            // A valid, unexpired trial sets ret to true, and the early returns below hand back
            // ret, so an invalid or expired paid code still passes when such a trial exists.
            SrxRegCodeInfo ti = GetTrialRegCode();
            if (ti != null)
            {
                if (ti.IsValid && !ti.LicenseIsExpired)
                {
                    ret = true;
                }
            }


            SrxRegCodeInfo ri = _RegCodesPoco.Find(x => x.ProductId == 5 && !x.IsTrial);
            if (ri != null)
            {
                if (!ri.IsValid)
                {
                    SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_INVALID);
                    return ret;
                }

                if (IsRegCodeExpired(ri))
                {
                    SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_EXPIRED);
                    return ret;
                }

                if (ri.LicenseId == (int)GarratroProductEditionCodes.WebDriveDesktopPremium)
                {
                    using RegistryKey key = Registry.ClassesRoot.OpenSubKey(".wd20");

                    if (key == null)
                    {
                        SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_INVALID);
                        return false;
                    }
                    string wdinfoVers = GarratroString.Reverse(key.GetValue("Version", "").ToString());
                    // The reversed registry Version must equal the 8 characters starting at index
                    // 10 of the code. For example, Version "12345678" requires "87654321" there. A
                    // code shorter than 18 characters makes Substring throw, and nothing in this
                    // method catches it.
                    if (ri.RegCode.Substring(10, 8) != wdinfoVers)
                    {
                        SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_INVALID);
                        return false;
                    }
                }
                // Anything greater than a 20 day difference between a check and now... go check
                if (ri.IsActivated)
                {



                    try
                    {
                        if (_metadata != null)
                        {
                            // For example, a last check 21 days ago triggers a new request, while
                            // 19 days does not.
                            if ((DateTime.Now - _metadata.ph).TotalDays >= 20d)
                            {
                                // The clone takes the ActState change made by Activate, so the
                                // stored entry is left as it was and the license file is not
                                // rewritten.
                                SrxRegCodeInfo newri = ri.Clone();
                                Activate(newri);
                                // ph is updated even when Activate returns false, so a failed
                                // check is not retried until 20 more days have passed.
                                _metadata.ph = DateTime.Now;
                                SaveMetadata();
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }

                    return true;
                }
            }

            // Reached when no paid code matched or it is not activated; with no trial this reports
            // a missing license even if a valid but unactivated paid code exists.
            if (ti == null)
            {
                SetLastError(GarratroErrorCodes.SR_E_LICENSE_MISSING);
                return false;
            }
            else if (ti.LicenseIsExpired == true)
            {
                SetLastError(GarratroErrorCodes.SR_E_LICENSE_TRIAL_EXPIRED);
                return false;
            }

            return ret;
        }

        public bool IsRegCodeExpired(SrxRegCodeInfo ri)
        {
            // for all other License Info objects, compare expiration against product release date
            DateTime dtRelease = GetVersionReleaseDate(ri.ProductId);
            // Expired means the expiration date is earlier than the build date; if GetBuildDate
            // cannot find a date it returns DateTime.MinValue, and then no code counts as expired.
            return ri.ExpirationDate < dtRelease;
        }

        public void ProcessRegCode(SrxRegCodeInfo ri)
        {
            if (ri.IsTrial)
            {
                ri.TrialDaysRemaining = 0;
                // A registration date that is not in the past leaves the remaining days at 0,
                // which marks the trial expired.
                if (ri.RegistrationDate < DateTime.Now)
                {
                    TimeSpan ts = DateTime.Now - ri.RegistrationDate;
                    // ts.Days counts whole days only. For example, a 30-day trial registered 12
                    // days and 5 hours ago has 18 days left; one registered 40 days ago gives -10,
                    // which is clamped to 0 below.
                    ri.TrialDaysRemaining = SrxRegCodeInfo.GetTrialLength(ri.ProductId) - ts.Days;
                }

                if (ri.TrialDaysRemaining < 0)
                {
                    ri.TrialDaysRemaining = 0;
                }
                ri.LicenseIsExpired = ri.TrialDaysRemaining <= 0;
            }
            else
            {
                ri.LicenseIsExpired = IsRegCodeExpired(ri);
            }
        }

        public DateTime GetVersionReleaseDate(int productId = 0)
        {
            var currentLevelBuildDate = SRBuild.GetBuildDate();
            return currentLevelBuildDate;
        }

        private string GetResponseParam(string response, string param)
        {
            string ret = string.Empty;
            string start = "<" + param + ">";

            // Reads only the first occurrence. For example, "<SRErrCode>7</SRErrCode>" with param
            // "SRErrCode" returns "7". A missing opening tag returns an empty string, while a
            // missing closing tag leaves ePos at -1 and the range throws.
            int sPos = response.IndexOf(start);
            if (sPos != -1)
            {
                sPos += start.Length;
                int ePos = response.IndexOf("</" + param + ">", sPos);
                ret = response[sPos..ePos];
            }
            return ret;
        }


        public bool Activate(SrxRegCodeInfo regCodeInfo)
        {
            // The expiry check runs before the validity check, so a code that is both expired and
            // invalid reports the expired error.
            if (IsRegCodeExpired(regCodeInfo))
            {
                SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_EXPIRED);
                return false;
            }

            if (!regCodeInfo.IsValid)
            {
                SetLastError(GarratroErrorCodes.SR_E_LICENSE_REGCODE_INVALID);
                return false;
            }

            return SendActivationRequest(regCodeInfo, true);
        }
        public bool Activate(string regCode)
        {
            bool ret = false;
            try
            {
                SetLastError(GarratroErrorCodes.SR_SUCCESS);
                // Only codes already in the list are activated; an unknown code returns false
                // without setting an error, and exceptions are logged rather than thrown.
                SrxRegCodeInfo ri = RegCodeList.Find(x => x.RegCode.ToUpper() == regCode.ToUpper());
                if (ri != null)
                {
                    ret = Activate(ri);
                    SaveLicenseInfo();
                }
            }
            catch (Exception ex)
            {
                if (Logger != null)
                {
                    Logger.LogMsgTrap("Activate regcode", ex);
                }
            }
            return ret;
        }

        public bool SendActivationRequest(SrxRegCodeInfo regCodeInfo, bool activate)
        {
            bool ret = false;
            try
			{
                SetLastError(GarratroErrorCodes.SR_SUCCESS);
                // Custom format, to be sent as custom header

                SrxActivationRequest ar = new SrxActivationRequest
                {
                    RegCode = regCodeInfo.RegCode,

                    IpAddress = IPAddress.None.NxMyIPAddress(),

                    Arc = regCodeInfo.Arc,
                    Activate = activate ? 1 : 0
                };
                if (String.IsNullOrEmpty(ar.IpAddress))
                {
                    ar.IpAddress = "192.168.1.1";
                }
                // The result starts as the code's validity, so an invalid code returns false even
                // when the server reports no error.
                ret = regCodeInfo.IsValid == true;

                // post

                _ = new GarratroActivation("");
                Http http = new Http(); // let's create an instance of the Http component
                _ = http.RuntimeLicense;
                http.RuntimeLicense = "IPWORKS_RUNTIME_LICENSE_PLACEHOLDER";
                http.ContentType = "application/json;charset=utf=8";
                http.PostData = ar.FormatRequest(activate);
                http.Post("https://activation.example/activator/activate.aspx");
                string response = http.TransferredData;

                // A response without an SRErrCode element counts as success; a value that is not
                // an integer makes int.Parse throw, which the catch reports as an activation
                // failure.
                string ercParam = GetResponseParam(response, "SRErrCode");
                if (!string.IsNullOrEmpty(ercParam))
                {
                    int erc = int.Parse(ercParam);
                    if (erc != 0)
                    {
                        // The server code is mapped to a local error, and the early return leaves
                        // ActState as it was.
                        SetErrors(GarratroActivationResult.MapActivationResultToSRError(erc), (uint)erc, "");
                        return ret = false;
                    }
                }
                // Reached only after no error was reported; ActState becomes 1 for activation and
                // 0 for deactivation.
                regCodeInfo.ActState = activate ? 1 : 0;
            }
            catch (Exception ex)
            {
                SetErrors(GarratroErrorCodes.SR_E_LICENSE_ACTIVATION_FAILED, ex);
                if (Logger != null)
                    Logger.LogMsgTrap("Error activating registration code " + regCodeInfo.RegCode, ex);

                ret = false;
                // A failed deactivation still marks the code inactive locally, while a failed
                // activation leaves ActState unchanged.
                if (!activate)
                {
                    regCodeInfo.ActState = 0;
                }
            }
            return ret;
        }

        public bool Deactivate(SrxRegCodeInfo regCodeInfo)
        {
            return SendActivationRequest(regCodeInfo, false);
        }

        public bool Deactivate(string regCode)
        {
            bool ret = false;

            try
            {
                SrxRegCodeInfo ri = RegCodeList.Find(x => x.RegCode.ToUpper() == regCode.ToUpper());
                if (ri != null)
                {
                    // A known code is deactivated and the list saved, so its new ActState is
                    // written to disk.
                    ret = SendActivationRequest(ri, false);
                    SaveLicenseInfo();
                }
                else
                {
                    // this may be a call just to deactivate a license that is not loaded into this tool
                    SrxRegCodeInfo tri = new SrxRegCodeInfo(regCode);
                    ret = SendActivationRequest(tri, false);
                }
            }
            catch (Exception)
            {

            }

            return ret;
        }

        public int GetMaxActivationCount(string strRegCode)
        {
            return 0;
        }

        public void ProcessRegCodes()
        {
            // Entries whose ParseRegCode returns false for _ProductId are removed first, so
            // ProcessRegCode only sees parsed codes.
            _RegCodesPoco.RemoveAll(p => !p.ParseRegCode(_ProductId));

            foreach (var ri in _RegCodesPoco)
            {
                ProcessRegCode(ri);
            }
        }

        public SrxResult<List<SrxRegCodeInfo>> LoadLicenseInfo(string appFolder = "")
        {
            // The result reports SR_E_OTHER unless every step below completes, and then switches
            // to success.
            SrxResult<List<SrxRegCodeInfo>> ret = new()
            {
                ErrorCode = GarratroErrorCodes.SR_E_OTHER
            };
            try
            {
                var licenseFilePath = _licenseFile;
                LogMsgDebug("Loading License Information from " + licenseFilePath + "...");
                if (File.Exists(licenseFilePath))
                {
                    var licenseData = File.ReadAllText(licenseFilePath);
                    // A file containing JSON null yields an empty list instead of a null
                    // reference.
                    _RegCodesPoco = JsonConvert.DeserializeObject<List<SrxRegCodeInfo>>(licenseData, SrxConst.JSON_DESERIALIZER_SETTINGS)
                        ?? new List<SrxRegCodeInfo>();
                }
                else
                {
                    LogMsgWarn("Missing License Information file [" + licenseFilePath + "], defaulting to trial license");
                    // A missing file adds a generated trial to the current list and writes the
                    // file at once.
                    _RegCodesPoco.Add(new SrxRegCodeInfo(SrxRegCodeInfo.GenTrial(_ProductId)));
                    SaveLicenseInfo();
                }


                // this are the regcodes we over in-memory at the time we loaded the license info file
                ProcessRegCodes();

                if (_RegCodesPoco == null)
                {
                    _RegCodesPoco = new List<SrxRegCodeInfo>();
                }
                // If every stored code was dropped by parsing, a new trial is added, saved and
                // processed, so the list always ends with at least one entry when no exception
                // occurs.
                if (_RegCodesPoco.Count == 0)
                {
                    _RegCodesPoco.Add(new SrxRegCodeInfo(SrxRegCodeInfo.GenTrial(_ProductId)));
                    SaveLicenseInfo();
                    ProcessRegCodes();
                }

                ret.ErrorCode = GarratroErrorCodes.SR_SUCCESS;
                // Result is the live list, not a copy.
                ret.Result = RegCodeList;
            }
            catch (Exception ex)
            {
                ret.SetErrors(LogMsgTrap(ex));
            }

            return ret;


        }

        public bool SaveLicenseInfo()
        {
            bool ret = true;

            // Taken so that code sharing the same _lock object cannot write the license or
            // metadata file at the same time.
            lock (_lock)
            {
                try
                {
                    var licenseFilePath = _licenseFile;
                    LogMsgDebug("Saving License Information to " + licenseFilePath + "...");
                    // Round-trips the list through GarratroRegCodePoco, so only the members of
                    // that type reach the file.
                    string str2 = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<GarratroRegCodePoco>>(JsonConvert.SerializeObject(_RegCodesPoco, SrxConst.JSON_SERIALIZER_SETTING)), Newtonsoft.Json.Formatting.Indented, SrxConst.JSON_SERIALIZER_SETTING);

                    // OpenOrCreate writes over the existing file, and SetLength then cuts off any
                    // leftover bytes when the new JSON is shorter than the old. On Windows,
                    // FileMode.Create fails on an existing hidden file, which this file becomes.
                    using (var fs = new FileStream(licenseFilePath, FileMode.OpenOrCreate))
                    {
                        using (var sw = new StreamWriter(fs, Encoding.UTF8, 1024, leaveOpen: true))
                        {
                            sw.Write(str2);
                            sw.Flush();
                            fs.SetLength(fs.Position);
                        }
                    }

                    // set the file to hidden
                    File.SetAttributes(licenseFilePath, FileAttributes.Hidden);
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown; the method still returns true.
                    LogMsgTrap(ex);
                }
            }

            return ret;
        }

        public SrxResult<GarratroLicenseMetadata> LoadMetadata(string appFolder = "")
        {
            SrxResult<GarratroLicenseMetadata> ret = new()
            {
                ErrorCode = GarratroErrorCodes.SR_E_OTHER
            };
            try
            {
                var metaFilePath = _metaDataFile;
                LogMsgDebug("Loading License Metadata from " + metaFilePath + "...");
                if (File.Exists(metaFilePath))
                {
                    var licenseData = File.ReadAllText(metaFilePath);
                    // A file that deserializes to null leaves _metadata null, which turns off the
                    // periodic check in ValidateLicense.
                    _metadata = JsonConvert.DeserializeObject<GarratroLicenseMetadata>(licenseData, SrxConst.JSON_DESERIALIZER_SETTINGS);
                }
                else
                {
                    LogMsgWarn("Missing License Information file [" + metaFilePath + "], defaulting to trial license");

                    _metadata = new GarratroLicenseMetadata();
                    // A newly created metadata file starts the 20-day timer at this moment, so the
                    // first re-activation happens no sooner than 20 days later.
                    _metadata.ph = DateTime.Now;
                    SaveMetadata();
                }
                ret.ErrorCode = GarratroErrorCodes.SR_SUCCESS;
                ret.Result = _metadata;
            }
            catch (Exception ex)
            {
                ret.SetErrors(LogMsgTrap(ex));
            }
            return ret;
        }

        public bool SaveMetadata()
        {
            bool ret = true;

            lock (_lock)
            {
                try
                {
                    var metaFilePath = _metaDataFile;
                    LogMsgDebug("Saving License Metadata to " + metaFilePath + "...");
                    // Round-trips through GarratroLicenseMetadata before writing, in the same way
                    // SaveLicenseInfo does for the code list.
                    string str2 = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<GarratroLicenseMetadata>(JsonConvert.SerializeObject(_metadata, SrxConst.JSON_SERIALIZER_SETTING)), Newtonsoft.Json.Formatting.Indented, SrxConst.JSON_SERIALIZER_SETTING);

                    using (var fs = new FileStream(metaFilePath, FileMode.OpenOrCreate))
                    {
                        using (var sw = new StreamWriter(fs, Encoding.UTF8, 1024, leaveOpen: true))
                        {
                            sw.Write(str2);
                            sw.Flush();
                            // Truncates the stream at the written length so no tail of an older,
                            // longer file remains.
                            fs.SetLength(fs.Position);
                        }
                    }

                    // set the file to hidden
                    File.SetAttributes(metaFilePath, FileAttributes.Hidden);
                }
                catch (Exception ex)
                {
                    LogMsgTrap(ex);
                }
            }

            return ret;
        }

    }
}
namespace DalleVel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public static class SRBuild
    {
        /// <summary>
        /// Tries to retrieve the build date of the assembly.
        /// Reads it from the informational version attribute (e.g. "1.2.3.4+build20250429110123").
        /// </summary>
        /// <returns></returns>
        public static DateTime GetBuildDate(Assembly? assembly = null)
        {
            // With no argument the assembly containing SRBuild is used, not the caller's.
            assembly ??= Assembly.GetExecutingAssembly();

            // Use AssemblyInformationalVersionAttribute
            var infoAttr = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (infoAttr?.InformationalVersion != null)
            {
                var versionString = infoAttr.InformationalVersion;
                var buildIndex = versionString.IndexOf("+build");
                // Requires text before "+build"; a version string that starts with "+build"
                // returns default.
                if (buildIndex > 0)
                {
                    versionString = versionString.Substring(buildIndex + "+build".Length);
                    // The rest of the string must be exactly 14 digits in the given format; any
                    // extra suffix makes parsing fail.
                    if (DateTime.TryParseExact(versionString, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDate))
                    {
                        return parsedDate;
                    }
                }
            }

            // DateTime.MinValue, which makes IsRegCodeExpired treat every code as unexpired.
            return default;
        }
    }

}
