/*
 * Carries a registration code with an activation state and an Arc string that each new instance
 * fills with a fresh random GUID.
 */
using System;
using System.Text.Json;

namespace ZalneTec.LicenseManagement
{
    public class GarratroRegCodePoco
    {
        public const int REGCODE_LENGTH = 30;

        public int ActState { get; set; }
        public string RegCode { get; set; } = String.Empty;
        public string Arc { get; set; } = Guid.NewGuid().ToString();

        public GarratroRegCodePoco(string regCode = "")
        {
            RegCode = regCode;
        }
    }
}
