/*
 * Catalogs license editions per product line, using nested structs only as groupings. The
 * top-level placeholders and the SFTP and DMZ editions are GarratroLicensePoco instances, and most
 * of them use an object initializer to replace the maintenance levels their constructor built. The
 * other product lines hold plain constants with an id, code and description. Ids are unique only
 * within one product line: 88 and 77 recur across lines, and WebDrive reuses 77 and 66 for
 * different editions. LicenseNames in GarratroLicensePoco reads these values to build its
 * per-product tables.
 */
using System.Collections.Generic;
using Bradeto.Common;

namespace Bradeto.Common.LicenseManagement
{
    public struct LicenseType
    {
        /// <summary>
        /// Inactive, and because 44 is not 77 it keeps the constructor's three default maintenance
        /// levels.
        /// </summary>
        public static readonly GarratroLicensePoco SuperCodeLicense = new GarratroLicensePoco(44, "SUP", "SuperCode License", false);  // special placeholder along w/ Unknown & complimentary
        /// <summary>
        /// Inactive like SuperCodeLicense; -1 is also the id of MaintLevel.Unknown and
        /// MaintTerm.Unknown.
        /// </summary>
        public static readonly GarratroLicensePoco Unknown = new GarratroLicensePoco(-1, "UNK", "Unknown", false);  // special placeholder along w/ Unknown & complimentary
        /// <summary>
        /// Written 00 but equal to 0, the same number as MaintLevel.NoSupport and
        /// Modules.ModTypeId.None. It is the only active placeholder and comes first in every
        /// LicenseNames product table.
        /// </summary>
        public static readonly GarratroLicensePoco Complimentary = new GarratroLicensePoco(00, "CMP", "Complimentary", true);  // special placeholder along w/ Unknown

        public struct TitanSftp
        {
            /// <summary>
            /// The initializer runs after the constructor and replaces its three default levels
            /// with Base Email Support and No Support, each a copy offering Annual then Monthly.
            /// </summary>
            public static readonly GarratroLicensePoco Pers = new GarratroLicensePoco(1, "PERS", "Personal Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.NoSupport) } };
            /// <summary>
            /// Pro, Ent, EntPlus and Cld all get the same four levels, with No Support last.
            /// </summary>
            public static readonly GarratroLicensePoco Pro = new GarratroLicensePoco(99, "PRO", "Professional Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium), new(MaintLevel.NoSupport) } };
            public static readonly GarratroLicensePoco Ent = new GarratroLicensePoco(88, "ENT", "Enterprise Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium), new(MaintLevel.NoSupport) } };
            public static readonly GarratroLicensePoco EntPlus = new GarratroLicensePoco(66, "ENTP", "Enterprise PLus Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium), new(MaintLevel.NoSupport) } };
            /// <summary>
            /// Id 77 makes the constructor build monthly-only levels first, but this initializer
            /// replaces them, so this Cloud Edition's levels offer both Annual and Monthly.
            /// </summary>
            public static readonly GarratroLicensePoco Cld = new GarratroLicensePoco(77, "CLD", "Cloud Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium), new(MaintLevel.NoSupport) } };
        }

        public struct TitanDmz
        {
            /// <summary>
            /// These are separate objects from the TitanSftp editions with the same ids, codes and
            /// levels, so changing one does not change the other.
            /// </summary>
            public static readonly GarratroLicensePoco Ent = new GarratroLicensePoco(88, "ENT", "Enterprise Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium), new(MaintLevel.NoSupport) } };
            public static readonly GarratroLicensePoco Cld = new GarratroLicensePoco(77, "CLD", "Cloud Edition") { MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium), new(MaintLevel.NoSupport) } };
            /// <summary>
            /// Takes the Business Standard support id 325 as a license id. With no initializer, it
            /// keeps the constructor's three default levels.
            /// </summary>
            public static readonly GarratroLicensePoco Bss = new GarratroLicensePoco(325, "BSS", "Business Standard Support (Annual)");
            /// <summary>
            /// Likewise takes 326, the Business Premium support id.
            /// </summary>
            public static readonly GarratroLicensePoco Bps = new GarratroLicensePoco(326, "BPS", "Business Premium Support (Annual)");
        }

        public struct TitanAMS
        {
            /// <summary>
            /// Plain constants rather than GarratroLicensePoco objects, so these editions carry no
            /// maintenance level lists.
            /// </summary>
            public struct Enterprise
            {
                public const int Id = 88;
                public const string Code = "ENT";
                public const string Desc = "Enterprise License";
            }
            public struct CloudEdition
            {
                public const int Id = 77;
                public const string Code = "CLD";
                public const string Desc = "Cloud Edition";
            }
        }

        /// <summary>
        /// ICAP, NEO and SLS each define Enterprise as 88 and Cloud Edition as 77, and LicenseNames
        /// lists exactly these for those products.
        /// </summary>
        public struct TitanICAP
        {
            public struct Enterprise
            {
                public const int Id = 88;
                public const string Code = "ENT";
                public const string Desc = "Enterprise License";
            }
            public struct CloudEdition
            {
                public const int Id = 77;
                public const string Code = "CLD";
                public const string Desc = "Cloud Edition";
            }
        }

        public struct TitanMft
        {
            public struct Enterprise
            {
                /// <summary>
                /// Ids 255 and 256 equal Modules.ModTypeId.MftEnt and WEBUI, so Modules.IsModule
                /// returns true for them; a caller has to know which catalogue an id belongs to.
                /// </summary>
                public const int Id = 255;
                public const string Code = "ENT";
                public const string Desc = "Enterprise Edition";
            }
            public struct Base
            {
                public const int Id = 256;
                public const string Code = "BASE";
                public const string Desc = "Base Edition";
            }
            public struct CloudEdition
            {
                /// <summary>
                /// GarratroLicensePoco compares its id against this constant to give Cloud Edition
                /// licenses monthly-only maintenance terms, which affects every product using 77.
                /// </summary>
                public const int Id = 77;
                public const string Code = "CLD";
                public const string Desc = "Cloud Edition";
            }
        }

        public struct TitanNEO
        {
            public struct Enterprise
            {
                public const int Id = 88;
                public const string Code = "ENT";
                public const string Desc = "Enterprise License";
            }
            public struct CloudEdition
            {
                public const int Id = 77;
                public const string Code = "CLD";
                public const string Desc = "Cloud Edition";
            }
        }

        public struct TitanSLS
        {
            public struct Enterprise
            {
                public const int Id = 88;
                public const string Code = "ENT";
                public const string Desc = "Enterprise License";
            }
            public struct CloudEdition
            {
                public const int Id = 77;
                public const string Code = "CLD";
                public const string Desc = "Cloud Edition";
            }
        }


        /// <summary>
        /// Multi-seat ids equal their seat counts; for example, MultiSeat250 is 250. The site and
        /// other editions use unrelated ids.
        /// </summary>
        public struct WebDrive
        {
            public struct SingleSeat
            {
                /// <summary>
                /// Id 1 is also TitanSftp.Pers.
                /// </summary>
                public const int Id = 1;
                public const string Code = "IND";
                public const string Desc = "Individual License";
            }
            public struct MultiSeat10
            {
                public const int Id = 10;
                public const string Code = "10";
                public const string Desc = "10 Seat License";
            }
            public struct MultiSeat20
            {
                public const int Id = 20;
                public const string Code = "20";
                public const string Desc = "20 Seat License";
            }
            public struct MultiSeat25
            {
                public const int Id = 25;
                public const string Code = "25";
                public const string Desc = "25 Seat License";
            }
            public struct MultiSeat50
            {
                public const int Id = 50;
                public const string Code = "50";
                public const string Desc = "50 Seat License";
            }
            public struct MultiSeat100
            {
                public const int Id = 100;
                public const string Code = "100";
                public const string Desc = "100 Seat License";
            }
            public struct MultiSeat250
            {
                public const int Id = 250;
                public const string Code = "250";
                public const string Desc = "250 Seat License";
            }
            public struct MultiSeat500
            {
                public const int Id = 500;
                public const string Code = "500";
                public const string Desc = "500 Seat License";
            }
            public struct MultiSeat1000
            {
                public const int Id = 1000;
                /// <summary>
                /// The 1000-seat code is "1X", so codes cannot be read as seat counts.
                /// </summary>
                public const string Code = "1X";
                public const string Desc = "1000 Seat License";
            }
            public struct Enterprise
            {
                public const int Id = 88;
                public const string Code = "ENT";
                public const string Desc = "Enterprise License";
            }
            public struct Educational
            {
                public const int Id = 98;
                public const string Code = "EDU";
                public const string Desc = "Educational License";
            }
            public struct UnlimitedSite
            {
                public const int Id = 99;
                /// <summary>
                /// Shares the code ENT with WebDrive.Enterprise but has its own id 99, so the code
                /// alone cannot tell these two apart.
                /// </summary>
                public const string Code = "ENT";
                public const string Desc = "Unlimited Site License";
            }
            public struct ISPSite
            {
                /// <summary>
                /// 77 is the Cloud Edition id in other lines. Because this is a constant, the
                /// monthly-only rule in GarratroLicensePoco applies only if a caller passes 77 to
                /// that constructor.
                /// </summary>
                public const int Id = 77;
                public const string Code = "ISP";
                public const string Desc = "ISP Site License";
            }
            public struct OEMSite
            {
                /// <summary>
                /// Id 66 is also TitanSftp.EntPlus.
                /// </summary>
                public const int Id = 66;
                public const string Code = "OEM";
                public const string Desc = "OEM Site License";
            }
        }

    };
}
