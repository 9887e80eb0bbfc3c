/*
 * Keeps a product's registration codes and derives from them the license state and feature flags
 * the rest of the program reads. Codes are added, removed or registered in an in-memory list;
 * ProcessRegCodes revalidates each code, recomputes trial days and then calls ValidateLicense.
 * ValidateLicense resets every flag in Entitlements and rebuilds them from the activated codes
 * that match the current product id, falling back to the latest trial code when no main license
 * qualifies. Activation goes through SendActivationRequest, which calls SrxActivation and updates
 * each listed code's IsActivated and subscription expiry. A batch response is stored, and its
 * entitlement list is applied last on every validation.
 */
#nullable enable
using Newtonsoft.Json;

using Bradeto.Common.Extensions;
using Bradeto.Common.LicenseManagement.Activation;
using Bradeto.Common.LicenseManagement.Api;
using Bradeto.Common.LicenseManagement.Entitlements;

namespace Bradeto.Common.LicenseManagement
{
    /// <summary>
    /// The product id chosen at construction drives all the Is* flags, and through them which codes
    /// count and which entitlements are granted.
    /// </summary>
    public class GarratroLicenseManagement
    {
        #region "Public"

        /// <summary>
        /// Only stores the id. Flags and entitlements stay as they were until ProcessRegCodes or
        /// ValidateLicense runs again; Initialize does both steps.
        /// </summary>
        public void SetProductId(int id) //see Validation, for product code set in constructor
        {
            _ProductId = id;
        }

        /// <summary>
        /// Backing list for RegCodeList. Every lookup in this class matches RegCode by comparing
        /// ToUpper forms, so codes differing only in case are treated as the same code.
        /// </summary>
        private List<GarratroRegCodeInfo> _RegCodesPoco = new List<GarratroRegCodeInfo>();

        public bool IsTitanServer
        {
            get => (_ProductId == Constants.Products.TitanSFTP.Id);
        }
        public bool IsTitanMFT
        {
            get => (_ProductId == Constants.Products.MftServer.Id);
        }
        public bool IsDMZEdgeServer
        {
            get => (_ProductId == Constants.Products.DmzServer.Id);
        }
        public bool IsIcapServer
        {
            get => (_ProductId == Constants.Products.ICAPServer.Id);
        }
        public bool IsSysLogServer
        {
            get => (_ProductId == Constants.Products.SlsServer.Id);
        }
        public bool IsAIServer
        {
            get => (_ProductId == Constants.Products.NeoServer.Id);
        }
        /// <summary>
        /// Alias of IsTitanMFT, so both are true for the same product id. The validation and
        /// activation code branches on this alias.
        /// </summary>
        public bool IsTitanAutomate
        {
            get => (IsTitanMFT);
        }

        public bool IsWebDrive
        {
            get => (_ProductId == Constants.Products.WebDrive.Id);
        }

        /// <summary>
        /// Starts true, so an instance reports valid until the first ValidateLicense overwrites it.
        /// </summary>
        public bool LicenseIsValid { get; private set; } = true;
        public bool LicenseIsTrial { get; private set; }

        /// <summary>
        /// Set by ValidateLicense to the latest ExpiresOn of the counted activated codes, or to the
        /// trial's ExpirationDate in the trial fallback. Stays MinValue when neither applies.
        /// </summary>
        public DateTime MaintenanceExpirationDate { get; private set; } = DateTime.MinValue;

        public int TrialDaysRemaining { get; private set; }

        public string ProductEdition { get; set; }

        public DateTime LastActivationTime { get; set; } = DateTime.MinValue;
        public string DownloadCookie { get; private set; }

        public List<GarratroEntitlementPoco> _EntitlementsPoco { get; set; } = new List<GarratroEntitlementPoco>();

        public List<GarratroRegCodeInfo> RegCodeList
        {
            get => _RegCodesPoco;
            set { _RegCodesPoco = value; }
        }

        /// <summary>
        /// Not serialized. It is derived state, so after loading this object ProcessRegCodes or
        /// ValidateLicense rebuilds it from the code list.
        /// </summary>
        [JsonIgnore]
        public GarratroLicenseEntitlements Entitlements { get; set; } = new GarratroLicenseEntitlements();

        private int _ProductId = Constants.Products.Unknown.Id;
        /// <summary>
        /// Replaced only by batch activation requests. ValidateLicense applies its Entitlements at
        /// the end of each pass, so these server values win over code-derived flags.
        /// </summary>
        private GarratroApiActivationResponse LMSActivationResponse { get; set; } = new GarratroApiActivationResponse();

        public GarratroLicenseManagement(int productId)
        {
            _ProductId = productId;
        }

        /// <summary>
        /// Scans all trial codes and keeps the one with the greatest ExpirationDate; on equal dates
        /// the earlier entry stays. For example, trials expiring in 10 and 20 days yield the 20-day
        /// one. Returns null when the list is null or holds no trial.
        /// </summary>
        public GarratroRegCodeInfo? GetTrialRegCode()
        {
            GarratroRegCodeInfo? trialRegCodeInfo = null;

            if (_RegCodesPoco != null)
            {
                foreach (var rc in _RegCodesPoco)
                {
                    if (rc.IsTrial())
                    {
                        if (trialRegCodeInfo == null)
                        {
                            trialRegCodeInfo = rc;
                        }
                        else
                        {
                            //latest
                            if (rc.ExpirationDate > trialRegCodeInfo.ExpirationDate)
                            {
                                trialRegCodeInfo = rc;
                            }
                        }
                    }
                }
            }

            return trialRegCodeInfo;
        }

        /// <summary>
        /// Returns false without changes when the code is already listed, is not for the current
        /// major version, or fails ValidateRegCode. Module codes are validated against product id 0
        /// and other codes against _ProductId.
        /// </summary>
        public bool AddRegCode(string regCode, bool setAsActive = false)
        {
            var result = false;

            if (_RegCodesPoco.Find(x => x.RegCode.ToUpper() == regCode.ToUpper()) is not GarratroRegCodeInfo garratroRegCodeInfo)
            {
                garratroRegCodeInfo = new GarratroRegCodeInfo(regCode);
                if (!garratroRegCodeInfo.IsCurrentMajorVersion())
                {
                    return false;
                }

                if (garratroRegCodeInfo.ValidateRegCode(garratroRegCodeInfo.IsModuleCode() ? 0 : _ProductId))
                {
                    _RegCodesPoco.Add(garratroRegCodeInfo);
                    // Set after adding but before ProcessRegCodes, so the rebuilt entitlements
                    // already see the requested activation state.
                    garratroRegCodeInfo.IsActivated = setAsActive; //default to not activated

                    // Revalidates every listed code, not just the new one, and rebuilds
                    // Entitlements and the license properties.
                    ProcessRegCodes();

                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes only the first case-insensitive match. Entitlements are not recomputed here, so
        /// the removed code's flags remain until the next ValidateLicense or ProcessRegCodes.
        /// </summary>
        public bool RemoveRegCode(string regCode)
        {
            var result = false;

            if (_RegCodesPoco.Find(x => x.RegCode.ToUpper() == regCode.ToUpper()) is GarratroRegCodeInfo garratroRegCodeInfo)
            {
                _RegCodesPoco.Remove(garratroRegCodeInfo);
                result = true;

            }

            return result;
        }

        public bool RemoveAllRegCodes()
        {
            // Trial codes stay so the trial fallback in ValidateLicense still has a candidate.
            // Entitlements are not rebuilt here.
            _RegCodesPoco.RemoveAll(x => x.IsTrial() == false); // keep trial reg codes

            return true;
        }

        /// <summary>
        /// Reuses the listed entry when the code is already known, otherwise builds a new one. An
        /// invalid code returns false with the list untouched. Otherwise the code replaces all
        /// non-trial codes and is activated at once. Activate can throw, and it does not rebuild
        /// entitlements.
        /// </summary>
        public bool RegisterProduct(string regCode)
        {
            var result = false;

            if (_RegCodesPoco.Find(x => x.RegCode.ToUpper() == regCode.ToUpper()) is not GarratroRegCodeInfo garratroRegCodeInfo)
            {
                garratroRegCodeInfo = new GarratroRegCodeInfo(regCode);
            }

            if (garratroRegCodeInfo.IsValid == false)
            {
                return false;
            }

            _RegCodesPoco.Find(x => x.IsTrial());
            // Drops every non-trial code, including a matching existing entry, which the next line
            // adds back. After this step the list holds the trials plus the one registered code.
            _RegCodesPoco.RemoveAll(x => x.IsTrial() == false);

            _RegCodesPoco.Add(garratroRegCodeInfo);
            if (Activate(garratroRegCodeInfo))
            {
                result = true;
            }

            return result;
        }

        public void GenerateEntitlements()
        {
            // Same as ValidateLicense with trial fallback enabled, with the return value dropped.
            ValidateLicense(true);
        }

        /// <summary>
        /// Returns whether a non-trial license qualified. The trial fallback can make
        /// LicenseIsValid true while this still returns false. With checkTrial false, no trial code
        /// can grant validity or entitlements.
        /// </summary>
        public bool ValidateLicense(bool checkTrial)
        {
            var trialRegCode = GetTrialRegCode();

            // Clears all flags so that only what this pass grants remains, plus what the stored
            // server entitlements enable at the end.
            Entitlements.SetAll(false); // start by disabling all

            ProductEdition = string.Empty;

            var licenseExpirationDate = DateTime.MinValue;

            var isLicenseValid = false;

            var isTrial = false;
            var trialDaysRemaining = 0;

            var hasValidLicense = false;

            foreach (var rc in _RegCodesPoco)
            {
                // A code counts by default only when its ProductId equals this instance's id. For
                // module codes the branches below replace that test per product.
                var thisRegCodeMatchesProductInstance = (rc.ProductId == _ProductId);

                // IsTitanServer accepts every module code, and the other listed products accept
                // only specific modules. For products without a branch, such as IsWebDrive, the
                // ProductId comparison stands.
                if (rc.IsModuleCode())
                {
                    if (IsTitanServer)
                    {
                        //Titan Server matches Module for all Activation Codes
                        thisRegCodeMatchesProductInstance = true;
                    }
                    else if (IsTitanAutomate)
                    {
                        thisRegCodeMatchesProductInstance = rc.IsModulePGP() || rc.IsModuleFIPS()
                            || rc.IsModuleNeo() || rc.IsModuleHAS() || rc.IsModuleEDI() || rc.IsModuleICAP();
                        //see LB-90 for Titan Server license list.
                    }
                    else if (IsDMZEdgeServer)
                    {
                        thisRegCodeMatchesProductInstance = rc.IsModuleFIPS() || rc.IsModuleHAS();
                    }
                    else if (IsSysLogServer)
                    {
                        thisRegCodeMatchesProductInstance = rc.IsModuleNeo();
                    }
                    else if (IsIcapServer)
                    {
                        thisRegCodeMatchesProductInstance = rc.IsModuleFIPS() || rc.IsModuleICAP();
                    }
                    else if (IsAIServer)
                    {
                        thisRegCodeMatchesProductInstance = rc.IsModuleFIPS() || rc.IsModuleNeo();
                    }
                }

                // Subscription-expired codes and codes with ProgVerMaj below 26 are skipped before
                // any other check, so they never add expiry or entitlements.
                if (rc.IsSubscriptionExpired || rc.ProgVerMaj < 26)
                {
                    continue;
                }

                // Trials are excluded here and considered only in the fallback after the loop.
                if (!thisRegCodeMatchesProductInstance || rc.IsTrial() || !rc.IsValid)
                {
                    continue;
                }

                // The IsActivated change is written to the stored code itself, not just ignored
                // for this pass, so it also affects which codes ActivateAll resends.
                if (rc.LicenseId == Constants.LicenseType.TitanSftp.Cld.Id && !GarratroRegCodeInfo.IsCloudEnvironment())
                {
                    // Titan Cloud license does not qualify during non-Cloud env
                    rc.IsActivated = false;
                    continue;
                }

                // Marks whether the code is a main license for this product. Each product accepts
                // its own list of license ids, while IsTitanAutomate and IsWebDrive accept any
                // code that passed the checks above. A code that is neither main nor module is
                // skipped.
                var isMainLicense = false;

                if (IsTitanServer)
                {
                    if (rc.LicenseId == Constants.LicenseType.Complimentary.Id ||
                        rc.LicenseId == Constants.LicenseType.TitanSftp.Pers.Id ||
                        rc.LicenseId == Constants.LicenseType.TitanSftp.Pro.Id ||
                        rc.LicenseId == Constants.LicenseType.TitanSftp.Ent.Id ||
                        rc.LicenseId == Constants.LicenseType.TitanSftp.EntPlus.Id ||
                        rc.LicenseId == Constants.LicenseType.TitanSftp.Cld.Id)
                    {
                        isMainLicense = true;
                    }
                }

                if (IsDMZEdgeServer)
                {
                    if (rc.LicenseId == Constants.LicenseType.TitanDmz.Ent.Id || rc.LicenseId == Constants.LicenseType.TitanDmz.Cld.Id)
                    {
                        isMainLicense = true;
                    }
                }

                if (IsSysLogServer)
                {
                    if (rc.LicenseId == Constants.LicenseType.NeoServer.SNS.Id ||
                        rc.LicenseId == Constants.LicenseType.NeoServer.SNSPRO.Id)
                    {
                        isMainLicense = true;
                    }
                }

                if (IsIcapServer)
                {
                    if (rc.LicenseId == Constants.LicenseType.NeoServer.SNS.Id ||
                        rc.LicenseId == Constants.LicenseType.NeoServer.SNSPRO.Id)
                    {
                        isMainLicense = true;
                    }
                }

                if (IsAIServer)
                {
                    if (rc.LicenseId == Constants.LicenseType.NeoServer.SNS.Id ||
                        rc.LicenseId == Constants.LicenseType.NeoServer.SNSPRO.Id)
                    {
                        isMainLicense = true;
                    }
                }

                if (IsTitanAutomate || IsWebDrive)
                {
                    isMainLicense = true;
                }

                if (!isMainLicense && !rc.IsModuleCode())
                {
                    // not a valid license for this product
                    continue;
                }

                // Tracks the maximum expiry over activated codes that are either main codes or
                // renewal modules. For example, activated codes expiring in 30 and 90 days leave
                // the 90-day date.
                if (rc.IsActivated && (rc.IsModuleCode() == false || rc.IsRenewalCode() == true))
                {
                    if (rc.ExpiresOn > licenseExpirationDate)
                    {
                        licenseExpirationDate = rc.ExpiresOn;
                    }
                }

                if (rc.IsActivated == false)
                {
                    continue;
                }

                // Module codes never set hasValidLicense, so modules alone cannot make the license
                // valid. A Cld code counts only in a cloud environment, and any other main code
                // counts.
                if (rc.LicenseId == Constants.LicenseType.TitanSftp.Ent.Id ||
                                rc.LicenseId == Constants.LicenseType.Complimentary.Id)
                {
                    Entitlements.EnterpriseEdition = true;
                    hasValidLicense = true;
                }
                else if (rc.LicenseId == Constants.LicenseType.TitanSftp.Cld.Id)
                {
                    if (GarratroRegCodeInfo.IsCloudEnvironment())
                    {
                        Entitlements.CloudEdition = true;
                        hasValidLicense = true;
                    }
                }
                else if (rc.IsModuleCode() == false)
                {
                    hasValidLicense = true;
                }

                // Module license ids map to flags here. This loop only ever sets these flags to
                // true, so the order of the codes does not change the outcome.
                switch (rc.LicenseId)
                {
                    case Constants.LicenseType.Module.DARE.Id:
                    case Constants.LicenseType.Module.DREW.Id:
                        Entitlements.FileSharing = true;
                        Entitlements.WebUI = true;
                        Entitlements.WebDAV = true;
                        break;
                    case Constants.LicenseType.Module.REPT.Id:
                        Entitlements.Reporting = true;
                        break;
                    case Constants.LicenseType.Module.VMRF.Id:
                        Entitlements.Clustering = true;
                        break;
                    case Constants.LicenseType.Module.HAS.Id:
                        Entitlements.TitanNeoClient = true;
                        Entitlements.TitanNeoLocal = true;
                        break;
                    case Constants.LicenseType.Module.AVREP.Id:
                        Entitlements.Antivirus = true;
                        break;
                    case Constants.LicenseType.Module.PGP.Id:
                        Entitlements.Encryption = true;
                        break;
                    case Constants.LicenseType.Module.WEBD.Id:
                        Entitlements.WebDriveManagement = true;
                        break;
                    case Constants.LicenseType.Module.PUSH.Id:
                        Entitlements.PushPull = true;
                        break;
                    case Constants.LicenseType.Module.EDI.Id:
                        Entitlements.EDI = true;
                        break;
                    case Constants.LicenseType.Module.AUTH.Id:
                        Entitlements.AdvancedAuthentication = true;
                        Entitlements.MultiFactorAuthentication = true;
                        break;
                    case Constants.LicenseType.Module.FIPS.Id:
                        Entitlements.FIPS = true;
                        break;
                }

                // Every counted main code grants the base flags. For IsTitanServer, SvrMgmt is
                // false for the Pers license and is overwritten by each later main code, so the
                // last main code processed decides it. ProductEdition also ends up with the last
                // main code's LicenseName.
                if (rc.IsModuleCode() == false)
                {
                    Entitlements.RAS = true;

                    if (IsTitanServer)
                    {
                        Entitlements.NativeAuthentication = true;
                        Entitlements.FTP = true;
                        Entitlements.Reporting = true;
                        Entitlements.SvrMgmt = rc.LicenseId != Constants.LicenseType.TitanSftp.Pers.Id;

                        Entitlements.TitanNeoClient = true;
                        Entitlements.NTSAMAuthentication = true;
                        Entitlements.SFTP = true;
                        Entitlements.Reporting = true;
                        Entitlements.DmzClient = true;
                        Entitlements.ADSIAuthentication = true;
                        Entitlements.LDAPAuthentication = true;
                        Entitlements.NTSAMAuthentication = true;
                        Entitlements.RoleBasedAdmin = true;
                    }

                    if (IsIcapServer)
                    {
                        Entitlements.TitanNeoClient = true;
                        Entitlements.Antivirus = true;
                    }

                    if (IsTitanAutomate)
                    {
                        Entitlements.SvrMgmt = true;
                        Entitlements.RAS = true;
                        Entitlements.TitanNeoClient = true;
                        Entitlements.Reporting = true;
                        Entitlements.RoleBasedAdmin = true;
                    }

                    ProductEdition = rc.LicenseName;
                }
            }

            isLicenseValid = hasValidLicense;

            // Trial fallback runs only when no main license qualified. Edition, days remaining and
            // expiry come from the trial even when it has expired; only validity and the
            // entitlements below require a valid, unexpired trial.
            if (hasValidLicense == false && checkTrial && trialRegCode != null)
            {
                isTrial = true;
                ProductEdition = trialRegCode.LicenseName;
                trialDaysRemaining = trialRegCode.TrialDaysRemaining;
                licenseExpirationDate = trialRegCode.ExpirationDate;

                if (trialRegCode.IsValid && (trialRegCode.LicenseIsExpired() == false))
                {
                    isLicenseValid = true;

                    if (IsTitanServer)
                    {
                        Entitlements.NativeAuthentication = true;
                        Entitlements.LDAPAuthentication = true;
                        Entitlements.NTSAMAuthentication = true;
                        Entitlements.ADSIAuthentication = true;
                        Entitlements.Clustering = true;
                        Entitlements.FTP = true;
                        Entitlements.SFTP = true;
                        Entitlements.WebUI = true;
                        Entitlements.WebDriveManagement = true;
                        Entitlements.Reporting = true;
                        Entitlements.RoleBasedAdmin = true;
                        Entitlements.SvrMgmt = true;
                        Entitlements.DmzClient = true;
                        Entitlements.WebDAV = true;
                        Entitlements.FileSharing = true;
                        Entitlements.FIPS = true;
                        Entitlements.Encryption = true;
                        Entitlements.Antivirus = true;
                        Entitlements.MultiFactorAuthentication = true;
                        Entitlements.RAS = true;
                        Entitlements.AdvancedAuthentication = true;
                        Entitlements.TitanNeoClient = true;
                        Entitlements.TitanNeoLocal = true;
                        Entitlements.EDI = true;
                        // Explicitly false for the IsTitanServer trial, while the IsTitanAutomate
                        // trial enables it. The server entitlements applied next can still change
                        // it.
                        Entitlements.PushPull = false;
                    }

                    if (IsDMZEdgeServer)
                    {
                        Entitlements.EnterpriseEdition = true;
                        Entitlements.Clustering = true;
                        Entitlements.Reporting = true;
                    }

                    if (IsTitanAutomate)
                    {
                        Entitlements.NativeAuthentication = true;
                        Entitlements.Clustering = true;
                        Entitlements.WebUI = true;
                        Entitlements.WebDriveManagement = true;
                        Entitlements.Reporting = true;
                        Entitlements.RoleBasedAdmin = true;
                        Entitlements.SvrMgmt = true;
                        Entitlements.FIPS = true;
                        Entitlements.Encryption = true;
                        Entitlements.Antivirus = true;
                        Entitlements.MultiFactorAuthentication = true;
                        Entitlements.RAS = true;
                        Entitlements.AdvancedAuthentication = true;
                        Entitlements.TitanNeoClient = true;
                        Entitlements.TitanNeoLocal = true;
                        Entitlements.EDI = true;
                        Entitlements.PushPull = true;
                    }

                    if (IsIcapServer)
                    {
                        Entitlements.Antivirus = true;
                        Entitlements.TitanNeoClient = true;
                        Entitlements.TitanNeoLocal = true;
                    }
                }
            }

            // Applied after both the code loop and the trial fallback, so each listed server
            // entitlement overrides the derived flag, including switching it off.
            UpdateLicenseEntitlements(LMSActivationResponse?.Entitlements);

            // The public properties change only here, after the whole computation.
            LicenseIsValid = isLicenseValid;
            LicenseIsTrial = isTrial;
            TrialDaysRemaining = trialDaysRemaining;
            MaintenanceExpirationDate = licenseExpirationDate;

            return hasValidLicense;
        }

        /// <summary>
        /// For a trial code, days remaining are the trial length minus the whole days since
        /// RegistrationDate, clamped at 0. For example, a length of 30 with registration 12.5 days
        /// ago gives ts.Days 12 and 18 days left. A registration date not in the past leaves 0.
        /// Non-trial codes are untouched.
        /// </summary>
        public void ProcessRegCode(GarratroRegCodeInfo ri)
        {
            if (ri.IsTrial())
            {
                ri.TrialDaysRemaining = 0;

                if (ri.RegistrationDate < DateTime.Now)
                {
                    var ts = DateTime.Now - ri.RegistrationDate;

                    ri.TrialDaysRemaining = GarratroRegCodeInfo.GetTrialLength(ri.ProductId) - ts.Days;
                }

                if (ri.TrialDaysRemaining < 0)
                {
                    ri.TrialDaysRemaining = 0;
                }
            }
        }

        /// <summary>
        /// Activates a single code without rebuilding entitlements. Callers such as
        /// Activate(string) run ValidateLicense afterwards. Throws for an invalid code and passes
        /// on the exceptions of SendActivationRequest.
        /// </summary>
        public bool Activate(GarratroRegCodeInfo regCodeInfo)
        {
            if (!regCodeInfo.IsValid)
            {
                throw new GarratroException(Constants.ErrorCode.LicenseRegCodeInvalidFormat);
            }

            var result = SendActivationRequest(regCodeInfo, true, null);

            return result;
        }

        /// <summary>
        /// Only codes already in the list can be activated this way; unknown codes return false. On
        /// success the batch resend through ActivateAll stores the server's entitlement response,
        /// and ValidateLicense rebuilds the flags.
        /// </summary>
        public bool Activate(string regCode)
        {
            var result = false;

            if (RegCodeList.Find(x => x.RegCode.ToUpper() == regCode.ToUpper()) is GarratroRegCodeInfo garratroRegCodeInfo)
            {
                result = Activate(garratroRegCodeInfo);
                if (result)
                {
                    ActivateAll(false);
                    ValidateLicense(true);
                }
            }


            return result;
        }
        /// <summary>
        /// Sends one batch request with every activated or trial code, or with all codes when
        /// activateAlways is set. Exceptions from building the list or from the request are caught,
        /// so this method does not throw. Nothing is sent and nothing is revalidated when no code
        /// qualifies.
        /// </summary>
        public bool ActivateAll(bool activateAlways)
        {
            var result = true;

            try
            {
                var regCodeActivateList = new List<string>();

                foreach (GarratroRegCodeInfo rc in RegCodeList)
                {
                    try
                    {
                        if (activateAlways || rc.IsActivated || rc.IsTrial())
                        {
                            regCodeActivateList.Add(rc.RegCode);
                        }

                    }
                    catch (Exception ex)
                    {

                    }
                }

                if (regCodeActivateList.Count > 0)
                {
                    // Passing a list, not a single code, makes SendActivationRequest store the
                    // response, whose entitlements ValidateLicense then applies.
                    result |= SendActivationRequest(null, true, regCodeActivateList);

                    ValidateLicense(true);
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// Copies each server entitlement's Enabled value onto its flags, so a false value turns a
        /// flag off. Ids without a case are ignored. AUTH sets only AdvancedAuthentication, and HAS
        /// sets only TitanNeoLocal, unlike the code loop in ValidateLicense. A null list changes
        /// nothing.
        /// </summary>
        public void UpdateLicenseEntitlements(List<GarratroEntitlementPoco>? entitlementResponse)
        {
            if (entitlementResponse == null)
            {
                return;
            }

            foreach (var ep in entitlementResponse)
            {
                switch (ep.Id)
                {
                    case Constants.LicenseType.Module.PGP.Id:
                        Entitlements.Encryption = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.DREW.Id:
                        Entitlements.FileSharing = ep.Enabled;
                        Entitlements.WebDAV = ep.Enabled;
                        Entitlements.WebUI = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.REPT.Id:
                        Entitlements.Reporting = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.HAS.Id:
                        Entitlements.TitanNeoLocal = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.AVREP.Id:
                        Entitlements.Antivirus = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.FIPS.Id:
                        Entitlements.FIPS = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.WEBD.Id:
                        Entitlements.WebDriveManagement = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.VMRF.Id:
                        Entitlements.Clustering = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.EDI.Id:
                        Entitlements.EDI = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.PUSH.Id:
                        Entitlements.PushPull = ep.Enabled;
                        break;
                    case Constants.LicenseType.Module.AUTH.Id:
                        Entitlements.AdvancedAuthentication = ep.Enabled;
                        break;
                }
            }
        }

        /// <summary>
        /// Either regCodeList or regCodeInfo must be given: the list is sent when present,
        /// otherwise a one-element list with regCodeInfo's code. The same request path serves both
        /// activation and deactivation.
        /// </summary>
        public bool SendActivationRequest(GarratroRegCodeInfo? regCodeInfo, bool activate, List<string>? regCodeList)
        {
            var result = false;

            LastActivationTime = DateTime.Now;

            // A non-trial Cld code outside a cloud environment is marked not activated and
            // rejected before any request is made.
            if (regCodeInfo != null &&
                regCodeInfo.IsTrial() == false &&
                regCodeInfo.LicenseId == Constants.LicenseType.TitanSftp.Cld.Id &&
                !GarratroRegCodeInfo.IsCloudEnvironment()
                )
            {
                // Titan Cloud license does not qualify during non-Cloud env
                regCodeInfo.IsActivated = false;
                throw new GarratroException(Constants.ErrorCode.LicenseRegCodeInvalidFormat);
            }

            var _Activation = new SrxActivation("");
            var response = (activate) ?
                _Activation.Activate(regCodeList ??
                [
                    regCodeInfo!.RegCode
                ]) :
                _Activation.Deactivate(regCodeList ??
                [
                    regCodeInfo!.RegCode
                ], false);

            if (response.IsSuccess)
            {
                switch (response.Result.ResultCode)
                {
                    case SrxApiActivationResultCode.Success:
                    case SrxApiActivationResultCode.SuccessWithInfo:
                        // Only batch requests replace the stored response, so single-code calls
                        // leave the last batch entitlements in effect.
                        if (regCodeList != null)
                        {
                            LMSActivationResponse = response.Result;
                        }

                        // Result codes for entries not in RegCodeList are ignored. A per-code
                        // Success sets IsActivated to the requested state, so deactivation clears
                        // it.
                        foreach (var regCode in response.Result.RegCodes)
                        {
                            if (RegCodeList.Find(x => x.RegCode.ToUpper() == regCode.RegCode.ToUpper()) is GarratroRegCodeInfo garratroRegCodeInfo)
                            {
                                if (regCode.ExpiresOn != null)
                                {
                                    garratroRegCodeInfo.SubscriptionExpirationDate = regCode.ExpiresOn.NxToDateTime();
                                }

                                if (regCode.ResultCode == SrxApiActivationResultCode.Success)
                                {
                                    garratroRegCodeInfo.IsActivated = activate;
                                }
                                else
                                {
                                    garratroRegCodeInfo.IsActivated = false;
                                    // A per-code failure throws only for a single-code request. In
                                    // a batch the failing code is marked not activated and the
                                    // loop goes on.
                                    if (regCodeInfo != null) // selected single reg code
                                    {
                                        throw new GarratroException(SrxActivation.ApiToNxError((SrxLicenseApiResultCode)regCode.ResultCode));
                                    }
                                }
                            }


                        }

                        result = true;
                        break;

                    // Any other top-level result code becomes a GarratroException carrying that
                    // code.
                    default:
                        throw new GarratroException((int)response.Result.ResultCode);
                }
            }
            else if (!activate)
            {
                if (regCodeList != null)
                {
                    foreach (var rc in regCodeList)
                    {
                        if (RegCodeList.Find(x => x.RegCode.ToUpper() == rc.ToUpper()) is GarratroRegCodeInfo garratroRegCodeInfo)
                        {
                            garratroRegCodeInfo.IsActivated = false;
                        }
                    }
                }
                else
                {
                    regCodeInfo!.IsActivated = false;
                }

                return true;
            }

            return result;
        }

        /// <summary>
        /// When the code is no longer listed, a fresh info object is built so the server
        /// deactivation is still sent. On success the remaining codes are resent and the license is
        /// revalidated. Exceptions are caught and leave the result false.
        /// </summary>
        public bool Deactivate(string regCode)
        {
            var result = false;

            try
            {
                if (RegCodeList.Find(x => x.RegCode.ToUpper() == regCode.ToUpper()) is GarratroRegCodeInfo garratroRegCodeInfo)
                {
                    result = SendActivationRequest(garratroRegCodeInfo, false, null);
                }
                else
                {
                    // Regi got deleted, then user clicked Yes to delete

                    var regCodeInfo = new GarratroRegCodeInfo(regCode);
                    result = SendActivationRequest(regCodeInfo, false, null);
                }

                if (result)
                {
                    ActivateAll(false);
                    ValidateLicense(true);
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// Sets the product id and then fully reprocesses the codes, so the Is* flags and
        /// entitlements match the new id.
        /// </summary>
        public void Initialize(int productId)
        {
            _ProductId = productId;
            ProcessRegCodes();
        }

        public void ProcessRegCodes()
        {
            Entitlements.SetAll(false);

            foreach (GarratroRegCodeInfo ri in _RegCodesPoco)
            {
                // Each code is validated against product id 0, the same argument AddRegCode uses
                // for module codes.
                ri.ValidateRegCode(0);

                ProcessRegCode(ri);

            }

            // Runs after every code has been revalidated and its trial days recomputed, so
            // GetTrialRegCode and the loop see current values.
            ValidateLicense(true);
        }

        /// <summary>
        /// Counts trial codes for the current major version. An exception part way through is
        /// caught and the count reached so far is returned.
        /// </summary>
        public int GetNumberOfTrialCodes()
        {
            var result = 0;

            try
            {
                foreach (var rc in RegCodeList)
                {
                    if (rc.IsTrial() && rc.IsCurrentMajorVersion())
                    {
                        result += 1;
                    }
                }

            }
            catch (Exception ex)
            {

            }

            return result;
        }

        #endregion

    }

}
