using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Bradeto.Common.Security;

namespace Bradeto.Common.LicenseManagement;

/// <summary>
/// Parses and checks a registration code, and generates the trial code.
/// Format (30 chars, dashed 2-6-8-6-4): 5 | product | version hex3 | sale type | license hex3 |
/// DDMMmmYY hex7 (day, months valid, month, year) | channel hex5 | reversed sequence hex5.
/// </summary>
public class GarratroRegCodeInfo : GarratroRegCodePoco
{
    private const int CURRENT_MAJOR_VERSION = 26;

    public int ProductId { get; private set; }
    public string ProductName { get; private set; } = string.Empty;
    public int LicenseId { get; private set; }
    public string LicenseName { get; private set; } = string.Empty;
    public DateTime RegistrationDate { get; private set; }
    public DateTime ExpirationDate { get; private set; }
    public int ProgVerMaj { get; private set; }
    private int ProgVerMin { get; set; }
    public string ProgVerFull => $"{ProgVerMaj}.{ProgVerMin}";
    /// <summary>
    /// Months of maintenance, matching the MaintTerm ids (None 0, Monthly 1, Annual 12).
    /// </summary>
    public int MaintTerm { get; private set; }
    private char SaleType { get; set; }
    public bool IsValid { get; private set; }
    /// <summary>
    /// A parsed code starts not activated; the licensing service's answer sets it.
    /// </summary>
    public bool IsActivated { get; set; }
    public int TrialDaysRemaining { get; set; }
    /// <summary>
    /// End date sent by the licensing service; MinValue when it sent none.
    /// </summary>
    public DateTime SubscriptionExpirationDate { get; set; } = DateTime.MinValue;
    public DateTime ExpiresOn => SubscriptionExpirationDate > DateTime.MinValue ? SubscriptionExpirationDate : ExpirationDate;
    public bool IsSubscriptionExpired => IsSubscription() && ExpiresOn < DateTime.Now;

    public GarratroRegCodeInfo(string regCode) : base(regCode)
    {
        IsValid = ParseRegCode(0);
    }

    public bool IsTrial() => SaleType == 'T';
    public bool IsSubscription() => SaleType == 'S';
    public bool IsRenewalCode() => SaleType == 'U';
    public bool IsModuleCode() => ProductId == Products.MODULE_ID;
    public bool IsProductCode() => !IsModuleCode() && !IsRenewalCode();
    public bool IsModulePGP() => IsModuleCode() && LicenseId == Modules.ModTypeId.PGP;
    public bool IsModuleFIPS() => IsModuleCode() && LicenseId == Modules.ModTypeId.FIPS;
    public bool IsModuleNeo() => IsModuleCode() && LicenseId == Modules.ModTypeId.NEO;
    public bool IsModuleHAS() => IsModuleCode() && LicenseId == Modules.ModTypeId.HAS;
    public bool IsModuleEDI() => IsModuleCode() && LicenseId == Modules.ModTypeId.EDI;
    public bool IsModuleICAP() => IsModuleCode() && LicenseId == Modules.ModTypeId.ICAP;
    public bool IsBSS() => LicenseId == Modules.ModTypeId.BSS;
    public bool IsBPS() => LicenseId == Modules.ModTypeId.BPS;
    public bool IsCurrentMajorVersion() => ProgVerMaj == CURRENT_MAJOR_VERSION;

    public bool LicenseIsExpired() => ExpiresOn < DateTime.Now;
    public int LicenseDaysRemaining() => LicenseIsExpired() ? 0 : (ExpiresOn - DateTime.Now).Days;
    public bool LicenseIsExpiring(int days) => !LicenseIsExpired() && LicenseDaysRemaining() <= days;

    /// <summary>
    /// Multi-seat edition ids of product 5 are their seat counts; every other edition is one seat.
    /// </summary>
    public int DefaultSeatCount()
    {
        int[] seats = { 10, 20, 25, 50, 100, 250, 500, 1000 };
        return ProductId == Products.WEBDRIVE_ID && seats.Contains(LicenseId) ? LicenseId : 1;
    }

    /// <summary>
    /// Re-parses the code; with a product id other than 0 the code must also be for that product.
    /// </summary>
    public bool ValidateRegCode(int productId)
    {
        IsValid = ParseRegCode(productId);
        return IsValid;
    }

    /// <summary>
    /// Cloud editions count only where the configuration names a cloud provider.
    /// </summary>
    public static bool IsCloudEnvironment()
    {
        return !string.IsNullOrEmpty(GarratroAppSettings.Config?["CloudProvider"]);
    }

    /// <summary>
    /// Identifies this machine to the licensing service: a hash of the machine name, the first
    /// network card's hardware address and the product's data folder.
    /// </summary>
    public static string GetMachineCookie(string dataFolder)
    {
        var mac = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().ToString())
            .FirstOrDefault(a => !string.IsNullOrEmpty(a)) ?? "";
        return GarratroHash.SHA2_Generate256($"{SrxConst.MachineNameUC}|{mac}|{dataFolder}").Substring(0, 32).ToUpper();
    }

    public static int GetTrialLength(int iProductId)
    {
        return iProductId == Products.WEBDRIVE_ID ? 10 : 30;
    }

    /// <summary>
    /// Generates the trial code of a product and major version, registered on the install date.
    /// </summary>
    public static string GenTrial(int iProductId, int iVersion)
    {
        int licenseId = iProductId switch
        {
            Products.MFT_ID or Products.DMZ_ID or Products.SFTP_ID => 88,
            _ => 1
        };
        return GenerateRegCode((ushort)iProductId, (ushort)(iVersion * 100), 'T', (ushort)licenseId, GetInstallDate(iProductId), 1, 0);
    }

    private static DateTime GetInstallDate(int iProductId)
    {
        var installDate = DateTime.Now;

        //if we are on a unix platform, we can't get the install date, so default to DateTime.Now
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            string progId = ".srxng";

            if (iProductId == 5) progId = ".wdng";
            if (iProductId == 6) progId = ".tnng";
            if (iProductId == 2) progId = ".csng";
            if (iProductId == 3) progId = ".dmzng";

            //get InstallDate
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId))
            {
                if (key != null && int.TryParse(key.GetValue("Version", "").ToString(), out int unixSecondsSinceEpoch))
                {
                    installDate = DateTimeOffset.FromUnixTimeSeconds(unixSecondsSinceEpoch).LocalDateTime;
                }
            }
        }

        return installDate;
    }

    private static string? LookupLicenseName(int productId, int licenseId)
    {
        if (GarratroLicensePoco.LicenseNames.TryGetValue(productId, out var names) && names.TryGetValue(licenseId, out var name))
            return name;
        if (Products.Product_Catelog.TryGetValue(productId, out var prod))
            return prod.LicenseOptions.Cast<GarratroLicensePoco>().Concat(prod.ModuleOptions).FirstOrDefault(l => l.Id == licenseId)?.Desc;
        return null;
    }

    private bool ParseRegCode(int iProgId)
    {
        var regCode = RegCode ?? "";

        bool returnValue = true;

        try
        {
            //--is it even properly formatted
            if (regCode.Length != REGCODE_LENGTH)
            {
                return false;
            }

            //--STEP 0: eliminate the dashes
            regCode = regCode.Replace("-", "").ToUpper();
            string sn = regCode.Substring(0, 1);  // 5 = Serial Number
            string prod = regCode.Substring(1, 1); // Product
            string ver = regCode.Substring(2, 3);  // Version
            string stype = regCode.Substring(5, 1);  // Sale Type
            string lic = regCode.Substring(6, 3);  // License Type
            string strd = regCode.Substring(9, 7);    // MonthsValid:reg-time
            string chan = regCode.Substring(16, 5);   // Channel ID
            string seq = regCode.Substring(21, 5);    // Seq Number

            //--check the format of the individual portions
            if (sn != "5" || !char.IsDigit(prod[0])) return false;

            ProductId = prod[0] - '0';
            if (!Products.Product_Catelog.TryGetValue(ProductId, out var product)) return false;
            ProductName = product.Name;

            //-- version is major * 100 + minor
            int v = int.Parse(ver, NumberStyles.AllowHexSpecifier);
            ProgVerMaj = v / 100;
            ProgVerMin = v % 100;

            if (ProgVerMaj < 1 || ProgVerMaj > CURRENT_MAJOR_VERSION) return false;

            SaleType = stype[0];
            // C = Complimentary, N = New, T = Trial, U = Renewal, S = Subscription
            if (GarratroSaleTypePoco.CharTypeToId(SaleType) == LicenseManagement.SaleType.Unknown.Id) return false;

            LicenseId = int.Parse(lic, NumberStyles.AllowHexSpecifier); // Convert Hex to decimal
            if (LookupLicenseName(ProductId, LicenseId) is not string licenseName) return false;
            LicenseName = licenseName;

            //--STEP 3: extract and verify the registration date of this registration
            ulong d = ulong.Parse(strd, NumberStyles.AllowHexSpecifier);
            strd = string.Format("{0:d8}", d);
            int iDay = Convert.ToInt32(strd.Substring(0, 2));
            int monthsValid = Convert.ToInt32(strd.Substring(2, 2));
            int iMonth = Convert.ToInt32(strd.Substring(4, 2));
            int iYear = Convert.ToInt32(strd.Substring(6, 2));

            //pad the 4 digit year
            if (iYear < 38)
                iYear += 2000;
            else
                iYear += 1900;

            //--verify valid date details
            if (iDay < 1 || iDay > 31 || iMonth < 1 || iMonth > 12 || iYear < 1996 || iYear > 2038)
            {
                return false;
            }
            MaintTerm = monthsValid;

            RegistrationDate = new DateTime(iYear, iMonth, iDay, 0, 0, 0);

            //add months valid to get the expiration date; a trial runs for its trial length
            ExpirationDate = IsTrial() ? RegistrationDate.AddDays(GetTrialLength(ProductId)) : RegistrationDate.AddMonths(monthsValid);

            //--STEP 4: verify channel
            int channelId = int.Parse(chan, NumberStyles.AllowHexSpecifier); // Convert Hex to decimal
            if (channelId < 0 || channelId > 2000) return false;

            //--STEP 5: verify seq number, stored reversed
            seq = new string(seq.Reverse().ToArray());

            //--couldn't be zero either
            if (int.Parse(seq, NumberStyles.AllowHexSpecifier) == 0) return false;

            // Check product against passed in id
            if (iProgId != 0)
                returnValue = (ProductId == iProgId);
        }
        //--catch any exception...it can only mean an invalid key
        catch (Exception)
        {
            returnValue = false;
        }

        return returnValue;
    }

    private static string GenerateRegCode(ushort productId, ushort version, char orderType, ushort licenseType,
                                          DateTime tRegistrationDate, ushort wMonthsValid, ushort wChannelId)
    {
        //--wait to get a cleaner time count
        Thread.Sleep(30);
        DateTime tNow = DateTime.Now;
        long iTicks = tNow.Ticks & 0xFFFF;
        //--get seconds since midnight
        var seconds = tNow.Second + tNow.Minute * 60 + tNow.Hour * 60 * 60 + iTicks;
        string seqNum = string.Format("{0:x5}", seconds).Substring(0, 5);
        seqNum = new string(seqNum.Reverse().ToArray());

        var regData = $"{tRegistrationDate.Day:d2}{wMonthsValid:d2}{tRegistrationDate.Month:d2}{tRegistrationDate.Year % 100:d2}";
        string s = $"5{productId:d}{version:X3}{orderType}{licenseType:X3}{int.Parse(regData):X7}{wChannelId:X5}{seqNum}";

        //--format as xx-xxxxxx-xxxxxxxx-xxxxxx-xxxx
        return $"{s.Substring(0, 2)}-{s.Substring(2, 6)}-{s.Substring(8, 8)}-{s.Substring(16, 6)}-{s.Substring(22, 4)}".ToUpper();
    }
}
