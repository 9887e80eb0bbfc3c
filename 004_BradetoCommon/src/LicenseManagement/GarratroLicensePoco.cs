/*
 * Holds one license or edition record with the maintenance levels it offers, plus a static table
 * of the license and support ids each product accepts. The id constructor builds a fresh list of
 * three maintenance levels. If the id equals the Cloud Edition constant 77, those levels offer
 * only monthly terms. Object initializers in LicenseType often replace that list afterwards. The
 * copy constructor first runs the id constructor, then swaps in a JSON round-trip copy of the
 * source's levels. In LicenseNames, each product's inner map mixes license ids with support ids
 * 324 to 326, so within one product every id must be distinct or the type initializer throws on
 * the duplicate Add.
 */
using System.Collections.Generic;
using System.Linq;
using Bradeto.Common;

namespace Bradeto.Common.LicenseManagement
{
    /// <summary>
    /// Data structure used to store license information.
    /// </summary>
    public class GarratroLicensePoco
    {
        /// <summary>
        /// Both constructors assign these four properties, so these initial values are always
        /// overwritten.
        /// </summary>
        public int Id { get; set; } = 0;
        public string Code { get; set; } = "";
        public string Desc { get; set; } = "";
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// Has no initializer: the id constructor always fills it, and the copy constructor
        /// replaces it with a copy, which is null when the source's list was null.
        /// </summary>
        public List<GarratroMaintLevelPoco> MaintenceLevels { get; set; }

        /// <summary>
        /// Built from MaintenceLevels on the first read and cached in _kvp, so assigning a new
        /// MaintenceLevels afterwards does not rebuild it. With the default levels it yields
        /// ("324","Base Email Support"), ("325","Business Standard Support") and ("326","Business
        /// Premium Support"). If MaintenceLevels is null at the first read, the LINQ Select throws.
        /// </summary>
        public List<KeyValuePair<string, string>> MaintenceLevelsKVP { get => _kvp ?? (_kvp = MaintenceLevels.Select(x => new KeyValuePair<string, string>(x.Id.ToString(), x.Desc)).ToList()); }

        /// <summary>
        /// Null until MaintenceLevelsKVP is first read. The copy constructor leaves it null, so a
        /// copy builds its pairs from its own levels.
        /// </summary>
        private List<KeyValuePair<string, string>>? _kvp;

        /// <summary>
        /// A copy constructor that copies the license fields and makes a deep copy of its maintenance levels.
        /// </summary>
        /// <param name="p"> The license to copy </param>
        public GarratroLicensePoco(GarratroLicensePoco p) : this(p.Id, p.Code, p.Desc, p.IsActive)
        {
            // Serializing reads every public getter, including each level's MaintTermsKVP, which
            // fills that cache on the source's level objects as a side effect.
            var json = System.Text.Json.JsonSerializer.Serialize(p.MaintenceLevels);
            // Deserializing through the parameterless constructors creates new level and term
            // objects. Edits to the copy's levels or terms therefore never reach the source or the
            // shared MaintLevel and MaintTerm statics. The list the chained constructor built is
            // discarded here.
            MaintenceLevels = System.Text.Json.JsonSerializer.Deserialize<List<GarratroMaintLevelPoco>>(json);
        }

        /// <summary>
        /// Levels are made by copying the MaintLevel statics, so each license owns its level
        /// objects, while the term objects inside them are the shared MaintTerm instances.
        /// </summary>
        public GarratroLicensePoco(int id, string code, string desc, bool isActive = true)
        {
            Id = id;
            Code = code;
            Desc = desc;
            IsActive = isActive;
            // The test looks at the id alone, so any license built with 77, including the SFTP and
            // DMZ Cloud Editions, takes this branch first. Example: id 77 gives three levels, each
            // offering only Monthly; id 88 gives the same three levels, each offering Annual then
            // Monthly.
            if (Id == LicenseType.TitanMft.CloudEdition.Id)
            {
                MaintenceLevels = new List<GarratroMaintLevelPoco>
                {
                    new(MaintLevel.BaseEmailSupport) { MaintTerms = new  List<GarratroMaintTermPoco>() { MaintTerm.Monthly } },
                    new(MaintLevel.BusinessStandard) { MaintTerms = new  List<GarratroMaintTermPoco>() { MaintTerm.Monthly } },
                    new(MaintLevel.BusinessPremium) { MaintTerms = new  List<GarratroMaintTermPoco>() { MaintTerm.Monthly } }
                };
            }
            else
            {
                // These levels keep the terms set by the GarratroMaintLevelPoco copy constructor,
                // Annual then Monthly, and No Support is not among them.
                MaintenceLevels = new List<GarratroMaintLevelPoco> { new(MaintLevel.BaseEmailSupport), new(MaintLevel.BusinessStandard), new(MaintLevel.BusinessPremium) };
            }
        }

        /// <summary>
        /// This dictionary maps product IDs to name-description pairs for all valid license.
        /// </summary>
		public static readonly Dictionary<int, Dictionary<int, string>> LicenseNames = new()
        {
            { Products.MftServer.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.TitanSftp.Ent.Id, LicenseType.TitanSftp.Ent.Desc },
                { LicenseType.TitanSftp.Cld.Id, LicenseType.TitanSftp.Cld.Desc },
                { MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Desc },
                { MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Desc },
                { MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Desc } } },
            { Products.DmzServer.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.TitanSftp.Ent.Id, LicenseType.TitanSftp.Ent.Desc },
                { LicenseType.TitanSftp.Cld.Id, LicenseType.TitanSftp.Cld.Desc },
                { MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Desc },
                { MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Desc },
                { MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Desc } } },
            { Products.TitanSFTP.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.TitanSftp.Pers.Id, LicenseType.TitanSftp.Pers.Desc },
                { LicenseType.TitanSftp.Pro.Id, LicenseType.TitanSftp.Pro.Desc },
                { LicenseType.TitanSftp.Ent.Id, LicenseType.TitanSftp.Ent.Desc },
                { LicenseType.TitanSftp.EntPlus.Id, LicenseType.TitanSftp.EntPlus.Desc },
                { LicenseType.TitanSftp.Cld.Id, LicenseType.TitanSftp.Cld.Desc },
                { MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Desc },
                { MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Desc },
                { MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Desc } } },
            { Products.WebDrive.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.WebDrive.SingleSeat.Id, LicenseType.WebDrive.SingleSeat.Desc },
                { LicenseType.WebDrive.MultiSeat10.Id, LicenseType.WebDrive.MultiSeat10.Desc },
                { LicenseType.WebDrive.MultiSeat20.Id, LicenseType.WebDrive.MultiSeat20.Desc },
                { LicenseType.WebDrive.MultiSeat25.Id, LicenseType.WebDrive.MultiSeat25.Desc },
                { LicenseType.WebDrive.MultiSeat50.Id, LicenseType.WebDrive.MultiSeat50.Desc },
                { LicenseType.WebDrive.MultiSeat100.Id, LicenseType.WebDrive.MultiSeat100.Desc },
                { LicenseType.WebDrive.MultiSeat250.Id, LicenseType.WebDrive.MultiSeat250.Desc },
                { LicenseType.WebDrive.MultiSeat500.Id, LicenseType.WebDrive.MultiSeat500.Desc },
                { LicenseType.WebDrive.MultiSeat1000.Id, LicenseType.WebDrive.MultiSeat1000.Desc },
                { LicenseType.WebDrive.Enterprise.Id, LicenseType.WebDrive.Enterprise.Desc },
                { LicenseType.WebDrive.Educational.Id, LicenseType.WebDrive.Educational.Desc },
                { LicenseType.WebDrive.UnlimitedSite.Id, LicenseType.WebDrive.UnlimitedSite.Desc },
                { LicenseType.WebDrive.ISPSite.Id, LicenseType.WebDrive.ISPSite.Desc },
                { LicenseType.WebDrive.OEMSite.Id, LicenseType.WebDrive.OEMSite.Desc } } },
            { Products.ICAPServer.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.TitanICAP.Enterprise.Id, LicenseType.TitanICAP.Enterprise.Desc },
                { LicenseType.TitanICAP.CloudEdition.Id, LicenseType.TitanICAP.CloudEdition.Desc },
                { MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Desc },
                { MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Desc },
                { MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Desc } } },
            { Products.SlsServer.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.TitanSLS.Enterprise.Id, LicenseType.TitanSLS.Enterprise.Desc },
                { LicenseType.TitanSLS.CloudEdition.Id, LicenseType.TitanSLS.CloudEdition.Desc },
                { MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Desc },
                { MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Desc },
                { MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Desc } } },
            { Products.NeoServer.Id, new() { { LicenseType.Complimentary.Id, LicenseType.Complimentary.Desc },
                { LicenseType.TitanNEO.Enterprise.Id, LicenseType.TitanNEO.Enterprise.Desc },
                { LicenseType.TitanNEO.CloudEdition.Id, LicenseType.TitanNEO.CloudEdition.Desc },
                { MaintLevel.BaseEmailSupport.Id, MaintLevel.BaseEmailSupport.Desc },
                { MaintLevel.BusinessStandard.Id, MaintLevel.BusinessStandard.Desc },
                { MaintLevel.BusinessPremium.Id, MaintLevel.BusinessPremium.Desc } } },
        };
    }
}
