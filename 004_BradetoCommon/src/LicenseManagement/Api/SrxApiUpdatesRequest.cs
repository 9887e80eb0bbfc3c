/*
 * Carries the fields of an updates query, with LangId defaulting to "en".
 */
namespace Bradeto.Common.LicenseManagement.Api
{
    public class SrxApiUpdatesRequest
    {
        public SrxApiUpdatesRequest() { }
        /// <summary>
        /// Omitted optional arguments arrive as empty strings rather than null. EpAddr and EpName
        /// are not set here and stay null.
        /// </summary>
        public SrxApiUpdatesRequest(string regCode, string machineCookie = "", string pcName = "", string pcAddr = "", string productBulid = "", string machineOs = "")
        {
            RegCode = regCode;
            MachineCookie = machineCookie;
            PcName = pcName;
            ProductBulid = productBulid;
            MachineOs = machineOs;
            PcAddr = pcAddr;
        }
        public string EpAddr { get; set; }
        public string EpName { get; set; }
        public string PcAddr { get; set; }
        public string RegCode { get; set; }
        public string MachineCookie { get; set; }
        public string PcName { get; set; }
        public string ProductBulid { get; set; }
        public string MachineOs { get; set; }
        public string LangId { get; set; } = "en";
    }
}
