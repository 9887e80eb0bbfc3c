/*
 * Defines the fixed maintenance support levels and billing terms as shared static records, along
 * with the record types behind them. Each level carries its own list of terms. Every
 * GarratroMaintLevelPoco constructor resets that list to Annual then Monthly. Callers such as
 * GarratroLicensePoco override it with an object initializer where fewer terms apply.
 */
using System.Collections.Generic;
using System.Linq;
using Bradeto.Common;

namespace Bradeto.Common.LicenseManagement
{
    public struct MaintLevel
    {
        public static readonly GarratroMaintLevelPoco Unknown = new GarratroMaintLevelPoco(-1, "UNK", "Unknown");
        public static readonly GarratroMaintLevelPoco NoSupport = new GarratroMaintLevelPoco(0, "NONE", "No Support");

        public static readonly GarratroMaintLevelPoco BaseEmailSupport = new GarratroMaintLevelPoco(324, "BASE", "Base Email Support");
        public static readonly GarratroMaintLevelPoco BusinessStandard = new GarratroMaintLevelPoco(325, "BSS", "Business Standard Support");
        public static readonly GarratroMaintLevelPoco BusinessPremium = new GarratroMaintLevelPoco(326, "BPS", "Business Premium Support");
        /// <summary>
        /// Lists all five levels, including the Unknown and NoSupport placeholders, in id order -1,
        /// 0, 324, 325, 326.
        /// </summary>
        public static readonly List<GarratroMaintLevelPoco> MaintLevels = new() { Unknown, NoSupport, BaseEmailSupport, BusinessStandard, BusinessPremium };
    }

    public class GarratroMaintLevelPoco
    {
        public int Id { get; set; } = 0;
        public string Code { get; set; } = "";
        public string Desc { get; set; } = "";

        public bool HasMaintenance()
        {
            // Only id 0 counts as no maintenance, so Unknown (-1) and any unlisted id return true.
            return this.Id != MaintLevel.NoSupport.Id;
        }

        public bool IsBaseSupport()
        {
            return this.Id == MaintLevel.BaseEmailSupport.Id;
        }

        public bool IsBusinessStandard()
        {
            return this.Id == MaintLevel.BusinessStandard.Id;
        }

        public bool IsBusinessPremium()
        {
            return this.Id == MaintLevel.BusinessPremium.Id;
        }

        /// <summary>
        /// Every constructor chains to the three-argument one, which assigns a new list again, so
        /// this initializer's list is always replaced.
        /// </summary>
        public List<GarratroMaintTermPoco> MaintTerms { get; set; }= new() { MaintTerm.Annual, MaintTerm.Monthly };

        /// <summary>
        /// Cached on first read, so later changes to MaintTerms are not reflected. Example: the
        /// default terms give ("12","Annual") and ("1","Monthly").
        /// </summary>
        public List<KeyValuePair<string, string>> MaintTermsKVP { get => _kvp ?? (_kvp = MaintTerms.Select(x => new KeyValuePair<string, string>(x.Id.ToString(), x.Desc)).ToList()); }

        private List<KeyValuePair<string, string>>? _kvp;

        /// <summary>
        /// Copies the id, code and description only. The source's terms are not copied, so the new
        /// level starts with Annual then Monthly.
        /// </summary>
        public GarratroMaintLevelPoco(GarratroMaintLevelPoco src) : this(src.Id, src.Code, src.Desc) { }
        public GarratroMaintLevelPoco() : this(0, "", "") { }
        public GarratroMaintLevelPoco(int id, string code, string desc)
        {
            Id = id;
            Code = code;
            Desc = desc;
            MaintTerms = new List<GarratroMaintTermPoco>() { MaintTerm.Annual, MaintTerm.Monthly };
        }
    }

    public struct MaintTerm
    {
        public static readonly GarratroMaintTermPoco Unknown = new GarratroMaintTermPoco(-1, "Unknown");
        public static readonly GarratroMaintTermPoco None = new GarratroMaintTermPoco(0, "None");
        public static readonly GarratroMaintTermPoco Monthly = new GarratroMaintTermPoco(1, "Monthly");
        public static readonly GarratroMaintTermPoco Annual = new GarratroMaintTermPoco(12, "Annual");
        /// <summary>
        /// Holds only the two selectable terms, Annual first; Unknown and None are left out.
        /// </summary>
        public static readonly List<GarratroMaintTermPoco> MaintTerms = new() { Annual, Monthly };
    }


    public class GarratroMaintTermPoco
    {
        public int Id { get; set; } = 0;
        public string Desc { get; set; } = "";
        /// <summary>
        /// A term created without arguments, including one made by a deserializer, starts as Annual
        /// with id 12 until its properties are set.
        /// </summary>
        public GarratroMaintTermPoco() : this(MaintTerm.Annual.Id, MaintTerm.Annual.Desc) { }
        public GarratroMaintTermPoco(int id, string desc)
        {
            Id = id;
            Desc = desc;
        }
    }
}
