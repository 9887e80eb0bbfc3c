using CatProducts = Bradeto.Common.LicenseManagement.Products;
using CatLicenseType = Bradeto.Common.LicenseManagement.LicenseType;

namespace Bradeto.Common.LicenseManagement
{
    /// <summary>
    /// The names GarratroLicenseManagement reads, mapped onto the catalogs Products, LicenseType
    /// and Modules. Module ids are const because they are used as case labels.
    /// </summary>
    public static class Constants
    {
        public static class Products
        {
            public static CatProducts.ProdBase Unknown => CatProducts.Unknown;
            public static CatProducts.ProdBase MftServer => CatProducts.MftServer;
            public static CatProducts.ProdBase DmzServer => CatProducts.DmzServer;
            public static CatProducts.ProdBase WebDrive => CatProducts.WebDrive;
            public static CatProducts.ProdBase TitanSFTP => CatProducts.TitanSFTP;
            public static CatProducts.ProdBase ICAPServer => CatProducts.ICAPServer;
            public static CatProducts.ProdBase SlsServer => CatProducts.SlsServer;
            public static CatProducts.ProdBase NeoServer => CatProducts.NeoServer;
        }

        public static class LicenseType
        {
            public static GarratroLicensePoco Complimentary => CatLicenseType.Complimentary;

            public static class TitanSftp
            {
                public static GarratroLicensePoco Pers => CatLicenseType.TitanSftp.Pers;
                public static GarratroLicensePoco Pro => CatLicenseType.TitanSftp.Pro;
                public static GarratroLicensePoco Ent => CatLicenseType.TitanSftp.Ent;
                public static GarratroLicensePoco EntPlus => CatLicenseType.TitanSftp.EntPlus;
                public static GarratroLicensePoco Cld => CatLicenseType.TitanSftp.Cld;
            }

            public static class TitanDmz
            {
                public static GarratroLicensePoco Ent => CatLicenseType.TitanDmz.Ent;
                public static GarratroLicensePoco Cld => CatLicenseType.TitanDmz.Cld;
            }

            /// <summary>
            /// The two editions the catalog lists for the Syslog, ICAP and Neo servers.
            /// </summary>
            public static class NeoServer
            {
                public struct SNS { public const int Id = CatLicenseType.TitanNEO.Enterprise.Id; }
                public struct SNSPRO { public const int Id = CatLicenseType.TitanNEO.CloudEdition.Id; }
            }

            public static class Module
            {
                public struct DARE { public const int Id = Modules.ModTypeId.WEBUI; }
                public struct DREW { public const int Id = Modules.ModTypeId.FSC; }
                public struct REPT { public const int Id = Modules.ModTypeId.ARM; }
                /// <summary>
                /// No module of the catalog grants clustering; -1 is LicenseType.Unknown, which no
                /// code carries.
                /// </summary>
                public struct VMRF { public const int Id = -1; }
                public struct HAS { public const int Id = Modules.ModTypeId.HAS; }
                public struct AVREP { public const int Id = Modules.ModTypeId.ICAP; }
                public struct PGP { public const int Id = Modules.ModTypeId.PGP; }
                public struct WEBD { public const int Id = Modules.ModTypeId.WDM; }
                public struct PUSH { public const int Id = Modules.ModTypeId.PPM; }
                public struct EDI { public const int Id = Modules.ModTypeId.EDI; }
                public struct AUTH { public const int Id = Modules.ModTypeId.AAM; }
                public struct FIPS { public const int Id = Modules.ModTypeId.FIPS; }
            }
        }

        public static class ErrorCode
        {
            public const int LicenseRegCodeInvalidFormat = GarratroError.E_LICENSE_REGCODE_INVALID;
        }
    }
}
