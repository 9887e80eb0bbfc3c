/*
 * Collects registration details for an activation call and renders them as ampersand-joined
 * key=value pairs, adding a deactivation flag on request.
 */
using System;
using Newtonsoft.Json;

namespace ZalneTec.LicenseManagement
{
    public class SrxActivationRequest
    {
        public string RegCode { get; set; } = string.Empty;
        public string Arc { get; set; } = string.Empty;
        public string PcName { get; set; } = Environment.MachineName;

        public string IpAddress { get; set; } = string.Empty;

        public int Activate { get; set; } = 1;

        public string MetaData { get; set; } = string.Empty;

        public SrxActivationRequest()
        {
        }

        public string FormatRequest(bool activate)
        {
            // An empty Arc is filled with a new GUID and stored on the object, so later calls send
            // the same value.
            if (string.IsNullOrEmpty(this.Arc))
                this.Arc = Guid.NewGuid().ToString();

            string ret;
            // Only the argument chooses the form: false appends deact=1, and the Activate and
            // MetaData properties are not read here.
            if(activate)
                ret = $"regcode={this.RegCode}&arc={this.Arc}&pcname={this.PcName}&ipaddr={this.IpAddress}";
            else
                ret = $"regcode={this.RegCode}&arc={this.Arc}&pcname={this.PcName}&ipaddr={this.IpAddress}&deact=1";

            return ret;
        }
    }
}
