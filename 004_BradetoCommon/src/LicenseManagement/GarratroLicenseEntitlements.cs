/*
 * Holds one on/off flag per licensed feature or edition. Every flag starts false except
 * TitanNeoClient, which starts true. SetAll switches every flag on or off in one call, so a caller
 * can start from all-on or all-off and then adjust single features.
 */
namespace Bradeto.Common.LicenseManagement
{
    public class GarratroLicenseEntitlements
    {
        public bool WebDAV { get; set; }
        public bool NativeAuthentication { get; set; }
        public bool LDAPAuthentication { get; set; }
        public bool ADSIAuthentication { get; set; }
        public bool MultiFactorAuthentication { get; set; }
        public bool NTSAMAuthentication { get; set; }
        public bool SFTP { get; set; }
        public bool FIPS { get; set; }
        public bool Encryption { get; set; }
        public bool Antivirus { get; set; }
        public bool Clustering { get; set; }
        public bool FileSharing { get; set; }
        public bool RAS { get; set; }
        public bool TitanNeoLocal { get; set; }
        /// <summary>
        /// This flag defaults to true, unlike the rest, so a new object already grants it.
        /// SetAll(false) clears it like any other flag.
        /// </summary>
        public bool TitanNeoClient { get; set; } = true;
        public bool WebDriveManagement { get; set; }
        public bool DmzClient { get; set; }
        public bool FTP { get; set; }
        public bool EDI { get; set; }
        public bool PushPull { get; set; }
        public bool AdvancedAuthentication { get; set; }
        public bool WebUI { get; set; }
        public bool Reporting { get; set; }
        public bool SvrMgmt { get; set; }
        /// <summary>
        /// The edition flags are independent booleans, and nothing here keeps only one of them set.
        /// SetAll(true) sets all five.
        /// </summary>
        public bool PersonalEdition { get; set; }
        public bool ProfessionalEdition { get; set; }
        public bool EnterpriseEdition { get; set; }
        public bool EnterprisePlusEdition { get; set; }
        public bool CloudEdition { get; set; }
        public bool RoleBasedAdmin { get; set; }

        /// <summary>
        /// Assigns the same value to all 30 flags and overwrites any earlier per-feature settings.
        /// A flag added to the class must also be added here, or SetAll will leave it unchanged.
        /// </summary>
        public void SetAll(bool enable)
        {
            FileSharing = enable;
            FIPS = enable;
            Encryption = enable;
            Antivirus = enable;
            NativeAuthentication = enable;
            LDAPAuthentication = enable;
            NTSAMAuthentication = enable;
            ADSIAuthentication = enable;
            MultiFactorAuthentication = enable;
            Clustering = enable;
            TitanNeoClient = enable;
            TitanNeoLocal = enable;
            EDI = enable;
            PushPull = enable;
            AdvancedAuthentication = enable;
            FTP = enable;
            WebDAV = enable;
            SFTP = enable;
            WebUI = enable;
            Reporting = enable;
            WebDriveManagement = enable;
            DmzClient = enable;
            SvrMgmt = enable;
            RAS = enable;
            PersonalEdition = enable;
            ProfessionalEdition = enable;
            EnterpriseEdition = enable;
            EnterprisePlusEdition = enable;
            CloudEdition = enable;
            RoleBasedAdmin = enable;
        }
    }
}
