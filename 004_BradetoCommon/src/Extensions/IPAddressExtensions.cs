/*
 * Looks up this machine's own addresses by host name and returns the first non-loopback one as
 * text, or an empty string if none qualifies; the IPAddress it extends is not read.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Bradeto.Common.Extensions
{
    public static class IPAddressExtensions
    {
        public static string NxMyIPAddress(this IPAddress ip1, bool ipv4 = true)
        {
            string output = string.Empty;
            string strHostName = Dns.GetHostName();
            IPAddress[] ipaddress = Dns.GetHostAddresses(strHostName);
            foreach (IPAddress ipa in ipaddress)
            {
                if (!IPAddress.IsLoopback(ipa))
                {
                    // With ipv4 true only IPv6 is skipped, so any other family is accepted; with
                    // false the first non-loopback address of any family wins.
                    if (ipv4 == false || ipa.AddressFamily != AddressFamily.InterNetworkV6)
                    {
                        output = ipa.ToString();
                        break;
                    }
                }
            }
            return output;
        }
    }
}
