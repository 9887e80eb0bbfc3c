/*
 * Defines the add-on modules as GarratroModulePoco records and the numeric ids they use. Module
 * ids form one range from Min to Max. The two support ids, 325 and 326, sit outside that range,
 * and IsModule accepts both. Every module passes through the GarratroLicensePoco constructor, and
 * none uses 77, so each gets the three default maintenance levels with Annual and Monthly terms.
 */
using Bradeto.Common.LicenseManagement;
using System.Linq;

namespace Bradeto.Common.LicenseManagement
{
	public static class Modules
	{
		/// <summary>
		/// Modules start inactive except FIPS and the two support modules, which take the
		/// constructor's default of true.
		/// </summary>
		public static readonly GarratroModulePoco Mod_MftCore = new GarratroModulePoco(Modules.ModTypeId.MftCore, "CORE", "Core Platform", false);
		public static readonly GarratroModulePoco Mod_MftEnt = new GarratroModulePoco(Modules.ModTypeId.MftEnt, "ENT", "Legacy Base Services Platform", false);
		public static readonly GarratroModulePoco Mod_WEBUI = new GarratroModulePoco(Modules.ModTypeId.WEBUI, "WEBUI", "WebUI Module", false);
		public static readonly GarratroModulePoco Mod_FSC = new GarratroModulePoco(Modules.ModTypeId.FSC, "FSC", "File Sharing & Collaboration Module", false);
		public static readonly GarratroModulePoco Mod_ARM = new GarratroModulePoco(Modules.ModTypeId.ARM, "ARM", "StatsTrack Module", false);
		public static readonly GarratroModulePoco Mod_FIPS = new GarratroModulePoco(Modules.ModTypeId.FIPS, "FIPS", "FIPS Compliance Module");
		public static readonly GarratroModulePoco Mod_PGP = new GarratroModulePoco(Modules.ModTypeId.PGP, "PGP", "Encryption Module", false);
		public static readonly GarratroModulePoco Mod_WDM = new GarratroModulePoco(Modules.ModTypeId.WDM, "WDM", "WebDrive Management Module", false);
		public static readonly GarratroModulePoco Mod_EDI = new GarratroModulePoco(Modules.ModTypeId.EDI, "EDI", "EDI/AS2 Module", false);
		public static readonly GarratroModulePoco Mod_NEO = new GarratroModulePoco(Modules.ModTypeId.NEO, "NEO", "NEO AI Module", false);
		public static readonly GarratroModulePoco Mod_ICAP = new GarratroModulePoco(Modules.ModTypeId.ICAP, "ICAP", "ICAP Module", false);
		public static readonly GarratroModulePoco Mod_SLS = new GarratroModulePoco(Modules.ModTypeId.SLS, "SLS", "Syslog Module", false);
		public static readonly GarratroModulePoco Mod_HAS = new GarratroModulePoco(Modules.ModTypeId.HAS, "HAS", "High-Availability Services", false);
		public static readonly GarratroModulePoco Mod_AAM = new GarratroModulePoco(Modules.ModTypeId.AAM, "AAM", "Advanced Authentication Module", false);
		public static readonly GarratroModulePoco Mod_PPM = new GarratroModulePoco(Modules.ModTypeId.PPM, "PPM", "Push / Pull Module", false);
		/// <summary>
		/// The support modules reuse 325 and 326, the ids of MaintLevel.BusinessStandard and
		/// BusinessPremium.
		/// </summary>
		public static readonly GarratroModulePoco MOD_BSS = new GarratroModulePoco(Modules.ModTypeId.BSS, "BSS", "Business Standard Support");
		public static readonly GarratroModulePoco MOD_BPS = new GarratroModulePoco(Modules.ModTypeId.BPS, "BPS", "Business Premium Support");

		public static class ModTypeId
		{
			public const int None = 0;
			/// <summary>
			/// Min and Max must match the lowest and highest module ids; a new module above 269
			/// needs Max raised, or IsModule rejects it.
			/// </summary>
			public const int Min = 254;
			public const int MftCore = 254;
			public const int MftEnt = 255;
			public const int WEBUI = 256;
			public const int FSC = 257;
			public const int ARM = 258;
			public const int FIPS = 259;
			public const int PGP = 260;
			public const int WDM = 261;
			public const int EDI = 262;
			/// <summary>
			/// No constant uses 263, yet it lies between Min and Max, so IsModule(263) returns
			/// true.
			/// </summary>
			public const int NEO = 264;
			public const int ICAP = 265;
			public const int SLS = 266;
			public const int HAS = 267;
			public const int AAM = 268;
			public const int PPM = 269;
			public const int Max = 269;
			public const int BSS = 325;
			public const int BPS = 326;
		}

		/// <summary>
		/// Examples: 254 and 269 return true; 253 and 270 return false; 325 and 326 return true;
		/// and 324 (Base Email Support) returns false.
		/// </summary>
		public static bool IsModule(int m)
		{
			return (m >= Modules.ModTypeId.Min && m <= Modules.ModTypeId.Max)
				|| m == Modules.ModTypeId.BPS
				|| m == Modules.ModTypeId.BSS;
		}
	}
}
