using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Bradeto.Common.Extensions;
using ZalneTec.Utility;

namespace ZalneTec.LicenseManagement
{
    /// <summary>
    /// This class provides methods for generating and parsing Registration Codes for
    /// the product line. It's defaults are set to the generation of registration codes.
    /// To parse a registration code, pass the code into the constructor and call the
    /// Decode() method.
    /// </summary>
    public class SrxRegCodeInfo : GarratroRegCodePoco
    {
        public int ProductId { get; set; }

        public string ProductName { get; set; }

        public int LicenseId { get; set; }

        public string LicenseName { get; set; }

        public DateTime RegistrationDate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public int MonthsValid { get; set; }

        // Version of product (such as version 9 is 09)
        public int ProgVerMaj { get; set; }

        // Minor version of product
        public int ProgVerMin { get; set; }

        // Distribution/Channel this product was sold thru
        public int ChannelId { get; set; }

        // Type of sale, normal, upgrade, Complimentary, Trial
        public char SaleType { get; set; }

        // The number of registrations within this registration batch run
        public int SequenceNum { get; set; }

        public bool IsValid { get; private set; }

        public bool IsTrial => SaleType == 'T';

        public bool IsActivated => ActState == 1;

        public bool LicenseIsExpired { get; set; }

        public int TrialDaysRemaining { get; set; }

        /// <summary>
        /// With an empty code the defaults stay and IsValid is false. Otherwise IsValid holds the
        /// parse result.
        /// </summary>
        public SrxRegCodeInfo(string regCode = "") : base(regCode)
        {
            Defaults();
            if (!string.IsNullOrEmpty(regCode))
            {
                this.RegCode = regCode;
                this.IsValid = ParseRegCode();
                // ActState is 1 exactly when SaleType is 'T', so trials read as activated from the
                // start.
                this.ActState = Convert.ToInt32(this.SaleType == 'T');
            }
        }

        public SrxRegCodeInfo Defaults()
        {
            RegCode = String.Empty;
            ProductId = 0;
            ProductName = String.Empty;
            LicenseId = 0;
            LicenseName = "Complimentary";
            RegistrationDate = new DateTime();
            ExpirationDate = new DateTime();
            MonthsValid = 12;
            ProgVerMaj = 19;
            ProgVerMin = 0;
            ChannelId = 0;
            SaleType = 'N';
            SequenceNum = 0;
            return this;
        }

        /// <summary>
        /// 10 days for product 5 and 30 for every other ID.
        /// </summary>
        public static int GetTrialLength(int iProductId)
        {
            int nDays = 30;

            if (iProductId == 5)
            {
                nDays = 10;
            }
            return nDays;
        }

        /// <summary>
        /// The expiry set here (install date plus trial days) is not encoded. The code carries
        /// MonthsValid 1, so parsing it yields an expiry one month after the registration date.
        /// </summary>
        public static string GenTrial(int iProductId)
        {
            var regCodeInfo = new SrxRegCodeInfo(); // --defaults, RegCode is blank, Commplimentary
            regCodeInfo.Defaults();
            regCodeInfo.ProductId = iProductId;
            regCodeInfo.ProductName = Bradeto.Common.LicenseManagement.Products.Product_Catelog[regCodeInfo.ProductId].Name;
            switch (regCodeInfo.ProductId)
            {
                case 2: // Classic
                case 3: // DMZ
                case 6: // Threat
                    regCodeInfo.LicenseId = 88; // Trial 30-day license
                    break;
                case 5: // WebDefend
                    regCodeInfo.LicenseId = 1; // Complimentary (trial handled in sales type 'T')
                    break;
                default:
                    regCodeInfo.LicenseId = 1; // Complimentary (trial handled in sales type 'T')
                    break;
            }
            regCodeInfo.LicenseName = Bradeto.Common.LicenseManagement.GarratroLicensePoco.LicenseNames[regCodeInfo.ProductId][regCodeInfo.LicenseId];
            regCodeInfo.RegistrationDate = GetInstallDate(iProductId);
            regCodeInfo.ExpirationDate = regCodeInfo.RegistrationDate.Add(new TimeSpan(GetTrialLength(iProductId), 0, 0, 0));
            regCodeInfo.MonthsValid = 1;
            regCodeInfo.SaleType = 'T';
            //--generate trial key with just 2 digits of version set
            regCodeInfo.RegCode = GenerateRegCode(regCodeInfo);

            return regCodeInfo.RegCode;
        }

        /// <summary>
        /// On Windows this reads the per-product key under HKEY_CLASSES_ROOT, parses its Version
        /// value as an int and converts it with NxUnixToDateTime. A missing key or a non-numeric
        /// value leaves the current local time.
        /// </summary>
        public static DateTime GetInstallDate(int iProductId)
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
                        installDate = ((ulong)unixSecondsSinceEpoch).NxUnixToDateTime();
                    }
                }
            }

            return installDate;
        }

        /// <summary>
        /// Returns true only when every part passes. Properties are assigned as each part is read,
        /// so after a false result the object can hold a partly parsed code. A non-zero iProgId
        /// also requires ProductId to match it.
        /// </summary>
        public bool ParseRegCode(int iProgId = 0)
        {
            var regCode = RegCode ?? "";

            bool returnValue = true;

            try
            {
                //--is it even properly formatted
                if (string.IsNullOrEmpty(regCode) || regCode.Length != 30)
                {
                    return false;
                }

                //--STEP 0: eliminate the dashes and/or any trailing space
                regCode = regCode.Replace("-", "").ToUpper() + "0000000000"; // Add 10 zeros for version 16.x & before regcodes
                string sn = regCode.Substring(0, 1);  // 5 = Serial Number
                string prod = regCode.Substring(1, 1); // Product
                string ver = regCode.Substring(2, 3);  // Version
                string stype = regCode.Substring(5, 1);  // Sale Type
                string lic = regCode.Substring(6, 3);  // License Type
                string strd = regCode.Substring(9, 7);    // MonthsValid:reg-time
                string chan = regCode.Substring(16, 5);   // Channel ID
                string seq = regCode.Substring(21, 5);    // Seq Number

                //--check the format of the individual portions 
                if (sn != "5") return (returnValue = false);
                // Only a single digit from 2 to 8 passes.
                if (!Regex.IsMatch(prod, "^[2345678]+$")) return (returnValue = false);

                //-- Product ID validation
                ProductId = Convert.ToInt16(prod);
                ProductName = Bradeto.Common.LicenseManagement.Products.Product_Catelog[ProductId].Name;


                //-- version is stored two bytes, byte 0 is number BEFORE the decimal, byte 1 is numbers AFTER the decimal
                //-- version 9.1 = 0x0901 = 2305 = 09
                ver = Convert.ToString(ulong.Parse(ver, NumberStyles.AllowHexSpecifier)) + "000000";
                ProgVerMaj = Convert.ToInt32(ver.Substring(0, 2));
                ProgVerMin = Convert.ToInt32(ver.Substring(2, 2));

                // Max Version is 25.x
                if (ProgVerMaj < 1 || ProgVerMaj > 25) return (returnValue = false);

                SaleType = stype[0];
                // N = New, U = Upgrade, S = Serial Shipper, C = 6.1 or 7.x, T = Trial, 
                if (SaleType != 'N' && SaleType != 'U' && SaleType != 'T' && SaleType != 'S' && SaleType != 'C') return (returnValue = false);

                //don't trust license length errors from them
                LicenseId = int.Parse(lic, NumberStyles.AllowHexSpecifier); // Convert Hex to decimal
                // Only the listed IDs are accepted. The three hex digits are read as one number,
                // for example "058" = 88.
                if (LicenseId != 0 &&
                     LicenseId != 1 &&
                     LicenseId != 10 &&
                     LicenseId != 20 &&
                     LicenseId != 25 &&
                     LicenseId != 50 &&
                     LicenseId != 100 &&
                     LicenseId != 250 &&
                     LicenseId != 500 &&
                     LicenseId != 1000 &&
                     LicenseId != 88 && // classic 30 day license
                     LicenseId != 99 && // DMZ 30 day license
                     LicenseId != 98 && // Webdefend 30 day license
                     LicenseId != 77 && // Site Threat 30 day license
                     LicenseId != 66 && // Server Security 30 day license
                     LicenseId != 1 && // complimentary is 1 for webdefend. No trial for it.
                     LicenseId != 99 &&                        
                     LicenseId != 77 &&
                     LicenseId != 256 &&
                     LicenseId != 257 &&
                     LicenseId != 258 &&
                     LicenseId != 259 &&
                     LicenseId != 260 &&
                     LicenseId != 262 &&
                     LicenseId != 254 &&
                     LicenseId != 255
                     ) return (returnValue = false);

                // An accepted ID that is missing from the name table does not invalidate the code.
                // Only LicenseName reports it.
                try
                {
                    LicenseName = Bradeto.Common.LicenseManagement.GarratroLicensePoco.LicenseNames[ProductId][LicenseId];
                }
                catch (Exception)
                {
                    LicenseName = $"Invalid License ID {LicenseId} for {ProductName}";
                }


                //--STEP 3: extract and verify the registration date of this registration
                //--we used to have a 30 day license and now have a 1 month license, 
                //that would have been 31 days, so the regDate adjustment went broke
                ulong v = ulong.Parse(strd, NumberStyles.AllowHexSpecifier);
                // Seven hex digits hold an eight-digit decimal DDMMmmYY: day, months valid, month,
                // two-digit year. The d8 format restores a leading zero. For example, "04E2144" =
                // 5120324 becomes "05120324", which is day 5, 12 months, March, year 24.
                strd = string.Format("{0:d8}", v) + "000000";
                int iDay = Convert.ToInt32(strd.Substring(0, 2));
                MonthsValid = Convert.ToInt32(strd.Substring(2, 2));
                int iMonth = Convert.ToInt32(strd.Substring(4, 2));
                int iYear = Convert.ToInt32(strd.Substring(6, 2));

                //pad the 4 digit year
                if (iYear < 38)
                    iYear += 2000;
                else
                    iYear += 1900;

                //from versions 16.0 and later months was fixed to 12
                if (ProgVerMaj == 16)
                {
                    // For version 16 a stored 2 or 0 means 12 months. For any other version, 0
                    // becomes 2 below.
                    if (MonthsValid == 2 || MonthsValid == 0)
                        MonthsValid = 12;
                }

                //this catches items from version 16.0 and earlier
                if (MonthsValid == 0)
                    MonthsValid = 2;

                //--verify valid date details   NOLONGER USE 60 MONTHS
                if (iDay < 1 || iDay > 31 || iMonth < 1 || iMonth > 12 || iYear < 1996 || iYear > 2038 || MonthsValid > 99)
                {
                    return (returnValue = false);
                }

                //add registration and months valid to get the expiration date
                int iExpYear = iYear + (MonthsValid / 12);
                // For example, March 2024 with 18 months gives year 2025 and month 3+6 = 9. The
                // month can reach 23 and is folded into the next year below.
                int iExpMonth = iMonth + (MonthsValid % 12);
                int iExpDay = iDay;

                //if iExpMonth is just plain big, add in appropriate number of years
                if (iExpMonth > 12)
                {
                    // iExpMonth is 13 to 23 here, so one fold leaves 1 to 11. A month of 12 is
                    // never folded.
                    iExpYear += (iExpMonth / 12);
                    iExpMonth %= 12;
                }

                //--calculate the max days in the expiration month, and if we exceed that
                //--change the day to be the max days in that month.

                //fix to the mirror the C++ registration.cpp codebase, removing auto-Date expiration limiting
                var DaysInMonths = DateTime.DaysInMonth(iExpYear, iExpMonth);
                // Clamps to the month's last day. For example, 31 January plus one month expires
                // on 29 February 2024 instead of throwing.
                if (iExpDay > DaysInMonths)
                {
                    iExpDay = DaysInMonths;
                }

                RegistrationDate = new DateTime(iYear, iMonth, iDay, 0, 0, 0);

                ExpirationDate = new DateTime(iExpYear, iExpMonth, iExpDay, 0, 0, 0);

                //--STEP 4: verify channel

                ChannelId = Int32.Parse(chan, NumberStyles.AllowHexSpecifier); // Convert Hex to decimal
                //--you should never hit this check
                if (ChannelId < 0 || ChannelId > 2000) return (returnValue = false);

                //--STEP 5: verify seq number
                //--we have to reverse it for some stupid reason
                seq = GarratroString.Reverse(seq);

                // GenerateRegCode stores these five hex digits reversed, so they are reversed back
                // before parsing.
                SequenceNum = int.Parse(seq, NumberStyles.AllowHexSpecifier); // Convert Hex to decimal

                //--couldn't be zero either
                if (SequenceNum == 0) return (returnValue = false);

                // Check product name against passed in name (don't return if not same, continue on parsing...) 
                if (returnValue && iProgId != 0)
                    returnValue = (ProductId == iProgId);
            }
            //--catch any exception...it can only mean an invalid key
            catch (Exception)
            {
                // Any parse or date-construction exception ends as false instead of propagating.
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Layout after the leading '5': product digit, version X3, sale type, license X3, date X7,
        /// channel X5, then 5 sequence hex chars, 26 in all. Returns null if any step throws.
        /// </summary>
        public static string GenerateRegCode(ushort productId, //-- Just like in our Sales Orders
                                 ushort version,
                                 char orderType,
                                 ushort licenseType,
                                 DateTime tRegistrationDate,
                                 ushort wMonthsValid,
                                 ushort wChannelId)
        {
            try
            {
                //--retrieve date as integer
                //* MM, DD, YY, months
                var ver = new
                {
                    Major = (ushort)(version / 100),
                    Minor = (ushort)(version % 100)
                };


                //--wait to get a cleaner time count
                System.Threading.Thread.Sleep(30);
                // The sequence is seconds since midnight plus the low 16 bits of the tick count.
                // Its maximum is 86399 + 65535 = 151934 = 0x2517E, so x5 always fits in five
                // digits.
                DateTime tNow = DateTime.Now;
                //--MILLISECONDS aka ticks in C#, more than six digits mess things up
                long iTicks = tNow.Ticks & 0xFFFF;
                //--get seconds since midnight
                var seconds = tNow.Second + tNow.Minute * 60 + tNow.Hour * 60 * 60 + iTicks;
                string seqNum = string.Format("{0:x5}", seconds).Substring(0, 5);
                // Reversed here so that the reversal in ParseRegCode restores it.
                seqNum = GarratroString.Reverse(seqNum);

                // The year is stored as two digits, minus 1900 before 2000 and minus 2000
                // otherwise, matching the parser's split at 38.
                var regData = $"{tRegistrationDate.Day:d2}{wMonthsValid:d2}{tRegistrationDate.Month:d2}{(tRegistrationDate.Year < 2000 ? tRegistrationDate.Year - 1900 : tRegistrationDate.Year - 2000):d2}";
                string s = $"5{productId:d}{ver.Major * 100 + ver.Minor:X3}{orderType}{licenseType:X3}{int.Parse(regData):X7}{wChannelId:X5}{seqNum}";

                //--format as xx-xxxxxx-xxxxxxxx-xxxxxx-xxxx
                var groups = new
                {
                    First = s.Substring(0, 2),
                    Second = s.Substring(2, 6),
                    Third = s.Substring(8, 8),
                    Fourth = s.Substring(16, 6),
                    Fifth = s.Substring(22, 4)
                };
                // Groups of 2+6+8+6+4 = 26 chars plus 4 dashes give the 30 chars that ParseRegCode
                // requires.
                return $"{groups.First}-{groups.Second}-{groups.Third}-{groups.Fourth}-{groups.Fifth}".ToUpper();
            }
            //--we don't throw errors (or more accurately we just don't care)
            catch (Exception)
            {
                return null;
            }
        }

        public static string GenerateRegCode(SrxRegCodeInfo rc)
        {
            // Only ProgVerMaj is passed, multiplied by 100, so the minor version is always encoded
            // as 0.
            return GenerateRegCode((ushort)rc.ProductId, (ushort)(rc.ProgVerMaj * 100), rc.SaleType, (ushort)rc.LicenseId, rc.RegistrationDate,
                (ushort)rc.MonthsValid, (ushort)rc.ChannelId);
        }
        /// <summary>
        /// Shallow copy via MemberwiseClone.
        /// </summary>
        public SrxRegCodeInfo Clone() => (SrxRegCodeInfo)this.MemberwiseClone();
    }
}
