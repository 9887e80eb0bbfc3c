/*
 * Builds the fixed product catalog for license management: integer product ids, a ProdBase
 * identity record per product, and a dictionary from id to a GarratroProductPoco that joins that
 * identity with the license types, maintenance levels and add-on modules offered for the product.
 * C# runs static field initializers in the order they are written, so the ProdBase fields are set
 * before the catalog reads them, and the catalog is filled before Product_Names projects it. All
 * of this happens once, when the Products type initializes. Callers look products up by id, for
 * example Product_Catelog[SFTP_ID], and read display names from Product_Names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bradeto.Common.LicenseManagement
{
    /// <summary>
    /// Holds only static members, so its state is shared by the whole process. The fields are
    /// public and not readonly; a caller that reassigns or mutates them gets no recomputation of
    /// derived values such as Product_Names or each entry's RegCodePrefix.
    /// </summary>
    public static class Products
    {
        /// <summary>
        /// Product ids double as Product_Catelog keys and as the digits of RegCodePrefix. Id 4
        /// (Priveren) has no catalog entry, so no prefix uses it. Two products sharing an id
        /// would make the catalog initializer throw on the duplicate key.
        /// </summary>
        public const int UNKNOWN_ID = 0;
        /// <summary>
        /// Keys the add-on entry, which is built with null license options; the GarratroProductPoco
        /// constructor turns that null into an empty list, so LicenseOptions and LicenseOptionsKVP
        /// are empty for this product rather than null.
        /// </summary>
        public const int MODULE_ID = 1;
        /// <summary>
        /// Gives the MFT entry the prefix "52-", since RegCodePrefix is "5" followed by the id and
        /// a hyphen.
        /// </summary>
        public const int MFT_ID = 2;
        public const int DMZ_ID = 3;
        /// <summary>
        /// WebDrive's entry passes no module list, so its ModuleOptions is an empty list.
        /// </summary>
        public const int WEBDRIVE_ID = 5;
        public const int SFTP_ID = 6;
        public const int ICAP_ID = 7;
        public const int SLS_ID = 8;
        /// <summary>
        /// Highest id in use. Every catalog id lies between 1 and 9, so each catalog RegCodePrefix
        /// is three characters long, "51-" through "59-" with no "54-".
        /// </summary>
        public const int NEO_ID = 9;

        /// <summary>
        /// Priveren shares Titan's release table; its id is a constant for use as a case label.
        /// </summary>
        public static class Priveren { public const int Id = 4; }

        /// <summary>
        /// Identity of a product: id, short code, display name and short name. GarratroProductPoco
        /// copies these four fields when it is constructed. Later changes to a ProdBase instance do
        /// not reach catalog entries already built.
        /// </summary>
        public class ProdBase
        {
            /// <summary>
            /// Read once when a GarratroProductPoco is built and again for the catalog key. It
            /// supplies the digits of RegCodePrefix: id 9 gives "59-", and an id of 12 would give
            /// "512-". Changing it afterwards neither moves the entry to another key nor updates
            /// the prefix.
            /// </summary>
            public int Id;
            /// <summary>
            /// Defaults to an empty string, so a ProdBase built without Code copies "" into
            /// GarratroProductPoco.Code, while Name and ShortName are left null.
            /// </summary>
            public string Code = "";
            /// <summary>
            /// Feeds Product_Names through the copied GarratroProductPoco.Name; a null here would
            /// appear as a null element in that list.
            /// </summary>
            public string Name;
            /// <summary>
            /// Copied as-is into GarratroProductPoco.ShortName; it plays no part in keys or
            /// prefixes.
            /// </summary>
            public string ShortName;
        }
        /// <summary>
        /// Not in the catalog, so Product_Catelog[UNKNOWN_ID] throws KeyNotFoundException; use
        /// TryGetValue when an id may be 0 or any other id without an entry.
        /// </summary>
        public static ProdBase Unknown = new ProdBase { Id = UNKNOWN_ID, Code = "UNK", Name = "Unknown", ShortName = "Unknown" };
        /// <summary>
        /// Its catalog entry lists twelve modules and no license options, the same module set as
        /// the TitanSFTP entry. The MFT and DMZ entries list ten modules, dropping Mod_AAM and
        /// Mod_PPM. The SLS, ICAP and Neo entries list nine, also dropping Mod_HAS.
        /// </summary>
        public static ProdBase AddOns = new ProdBase { Id = MODULE_ID, Code = "MOD", Name = "Add-On Item", ShortName = "Add-On" };
        /// <summary>
        /// The MFT entry builds its two license options inline, with ids 255 and 77, and sets no
        /// MaintenceLevels on them. The DMZ entry instead uses the members of LicenseType.TitanDmz.
        /// </summary>
        public static ProdBase MftServer = new ProdBase { Id = MFT_ID, Code = "MFT", Name = "Titan MFT Server", ShortName = "TitanMFT" };
        public static ProdBase DmzServer = new ProdBase { Id = DMZ_ID, Code = "DMZ", Name = "Titan DMZ Server", ShortName = "TitanDMZ" };
        /// <summary>
        /// Its entry lists twelve license options, each given its own newly built maintenance-level
        /// list, and passes no modules.
        /// </summary>
        public static ProdBase WebDrive = new ProdBase { Id = WEBDRIVE_ID, Code = "WD", Name = "WebDrive", ShortName = "WebDrive" };
        /// <summary>
        /// The TitanSFTP entry puts the LicenseType.TitanSftp members straight into its list. The
        /// SLS entry instead copies the Id, Code and Desc of TitanSftp.Ent and TitanSftp.Cld into
        /// new objects, so the maintenance levels it sets stay on those new objects.
        /// </summary>
        public static ProdBase TitanSFTP = new ProdBase { Id = SFTP_ID, Code = "TFTP", Name = "Titan SFTP Server", ShortName = "TitanSFTP" };
        /// <summary>
        /// The code "ICAP" and short name "TitanICAP" are copied into the entry, but RegCodePrefix
        /// comes from the id 7 as "57-", not from the code.
        /// </summary>
        public static ProdBase ICAPServer = new ProdBase { Id = ICAP_ID, Code = "ICAP", Name = "Titan ICAP Server", ShortName = "TitanICAP" };
        /// <summary>
        /// Keyed 8 in the catalog, yet its two license options reuse the TitanSftp Ent and Cld ids,
        /// codes and descriptions, each with four maintenance levels added.
        /// </summary>
        public static ProdBase SlsServer = new ProdBase { Id = SLS_ID, Code = "SLS", Name = "Titan Syslog Server", ShortName = "TitanSLS" };
        /// <summary>
        /// The Neo and ICAP entries are built from identical arguments apart from the ProdBase: ENT
        /// id 88 and CLD id 77, each with the same four maintenance levels, and the same nine
        /// modules.
        /// </summary>
        public static ProdBase NeoServer = new ProdBase { Id = NEO_ID, Code = "NEO", Name = "Titan Neo Server", ShortName = "TitanNEO" };

        /// <summary>
        /// Filled through a collection initializer, which calls Add for each pair, so keys are the
        /// ProdBase Id values at this moment. A ProdBase field declared below this initializer
        /// would still be null here, and the constructor's prod.Id would throw. Any exception
        /// raised here surfaces as a TypeInitializationException when Products is first used, and
        /// the type then stays unusable for the rest of the process.
        /// </summary>
        public static Dictionary<int, GarratroProductPoco> Product_Catelog = new Dictionary<int, GarratroProductPoco>
        {
            {
                AddOns.Id,
                new GarratroProductPoco(AddOns,
                                null,
                                new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS, Modules.Mod_HAS, Modules.Mod_AAM, Modules.Mod_PPM })
            },
            {
                MftServer.Id,
                new GarratroProductPoco(MftServer,
                                new List<GarratroLicensePoco>
                                {
                                    new GarratroLicensePoco(255, "ENT", "Enterprise Edition", true),
                                    new GarratroLicensePoco(77, "CLD", "Cloud Edition", true)
                                },
                                new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS, Modules.Mod_HAS })
            },
            {
                DmzServer.Id,
                new GarratroProductPoco(DmzServer,
                                new List<GarratroLicensePoco>
                                {
                                    LicenseType.TitanDmz.Ent,
                                    LicenseType.TitanDmz.Cld
                                },
                                new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS, Modules.Mod_HAS })
            },
            {
                SlsServer.Id,
                new GarratroProductPoco(SlsServer,
                                new List<GarratroLicensePoco>
                                {
                                    new GarratroLicensePoco(LicenseType.TitanSftp.Ent.Id, LicenseType.TitanSftp.Ent.Code, LicenseType.TitanSftp.Ent.Desc, true)
                                    {
                                        // Assigned through an object initializer after the
                                        // constructor runs, so it replaces any value the
                                        // constructor left. The list and its four entries are new
                                        // objects for this license alone, built from MaintLevel's
                                        // Id, Code and Desc. Changing them does not alter the
                                        // MaintLevel members or another license's levels.
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Code, MaintLevel.BusinessStandard.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Code, MaintLevel.BusinessPremium.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(LicenseType.TitanSftp.Cld.Id, LicenseType.TitanSftp.Cld.Code, LicenseType.TitanSftp.Cld.Desc, true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Code, MaintLevel.BusinessStandard.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Code, MaintLevel.BusinessPremium.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    }
                                },
                                new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS })
            },
            {
                ICAPServer.Id,
                new GarratroProductPoco(ICAPServer,
                                new List<GarratroLicensePoco>
                                {
                                    new GarratroLicensePoco(88, "ENT", "Enterprise License", true)
                                    {
                                        // ICAP and Neo reuse license ids 88 and 77, and WebDrive
                                        // also uses 88 for Enterprise and 77 for ISP. Because ids
                                        // repeat across products, finding a license by id means
                                        // choosing the product entry first.
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Code, MaintLevel.BusinessStandard.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Code, MaintLevel.BusinessPremium.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(77, "CLD", "Cloud Edition", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Code, MaintLevel.BusinessStandard.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Code, MaintLevel.BusinessPremium.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    }
                                },
                                new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS })
            },
            {
                NeoServer.Id,
                new GarratroProductPoco(NeoServer,
                                new List<GarratroLicensePoco>
                                {
                                    new GarratroLicensePoco(88, "ENT", "Enterprise License", true)
                                    {
                                        // For this entry, LicenseOptionsKVP yields ("88",
                                        // "Enterprise License") and then ("77", "Cloud Edition")
                                        // on first read. The result is cached, so later edits to
                                        // LicenseOptions do not show up in it.
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Code, MaintLevel.BusinessStandard.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Code, MaintLevel.BusinessPremium.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(77, "CLD", "Cloud Edition", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Code, MaintLevel.BusinessStandard.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Code, MaintLevel.BusinessPremium.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    }
                                },
                                new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS })
            },
            {
                WebDrive.Id,
                new GarratroProductPoco(WebDrive,
                                new List<GarratroLicensePoco>
                                {
                                    new GarratroLicensePoco(1, "IND", "Individual License", true)
                                    {
                                        // IND offers only BaseEmailSupport. The seat options, ENT
                                        // and EDU offer BaseEmailSupport and NoSupport. OEM, ISP
                                        // and the complimentary option offer only NoSupport. OEM
                                        // and ISP are the only options built in this catalog with
                                        // false as the fourth argument.
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(10, "10", "10 Seat License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(25, "25", "25 Seat License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(50, "50", "50 Seat License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(100, "100", "100 Seat License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(250, "250", "250 Seat License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(500, "500", "500 Seat License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(88, "ENT", "Enterprise License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(98, "EDU", "Educational License", true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Code, MaintLevel.BaseEmailSupport.Desc),
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc)
                                                }
                                    },
                                    new GarratroLicensePoco(66, "OEM", "OEM Site License", false)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc),
                                                }
                                    },
                                    new GarratroLicensePoco(77, "ISP", "ISP Site License", false)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc),
                                                }
                                    },
                                    new GarratroLicensePoco(LicenseType.Complimentary.Id, LicenseType.Complimentary.Code, LicenseType.Complimentary.Desc, true)
                                    {
                                        MaintenceLevels = new List<GarratroMaintLevelPoco>
                                                {
                                                    new GarratroMaintLevelPoco(MaintLevel.NoSupport.Id, MaintLevel.NoSupport.Code, MaintLevel.NoSupport.Desc),
                                                }
                                    }
                                }
                                         )
            },
            {
                TitanSFTP.Id,
                new GarratroProductPoco(TitanSFTP,
                                        new List<GarratroLicensePoco>
                                        {
                                            LicenseType.TitanSftp.Pers,
                                            LicenseType.TitanSftp.Pro,
                                            LicenseType.TitanSftp.Ent,
                                            LicenseType.TitanSftp.EntPlus,
                                            LicenseType.TitanSftp.Cld
                                        },
                                         new List<GarratroModulePoco> { Modules.Mod_NEO, Modules.Mod_ARM, Modules.Mod_FSC, Modules.Mod_SLS, Modules.Mod_EDI, Modules.Mod_FIPS, Modules.Mod_PGP, Modules.MOD_BSS, Modules.MOD_BPS, Modules.Mod_HAS, Modules.Mod_AAM, Modules.Mod_PPM })
            },
        };

        /// <summary>
        /// Projects the catalog's values to their Name once, during type initialization, so it
        /// holds eight names, with none for Unknown or Priveren. It does not track later additions
        /// to or removals from Product_Catelog. Its order is the dictionary's enumeration order,
        /// which Dictionary does not guarantee to match insertion order.
        /// </summary>
        public static List<string> Product_Names = Product_Catelog.Select(p => p.Value.Name).ToList();

    }
}
