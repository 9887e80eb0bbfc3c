/*
 * Pairs a host key fingerprint with its algorithm name; both are nullable strings with no logic.
 */
using Microsoft.Data.Sqlite;
using ZalneTec;
using System.Security.Policy;
using Newtonsoft.Json;
using WelvoNor.CacheSystem;

namespace WelvoNor.Connectors
{
    public class HostKeyInfo
    {
        public string? Fingerprint { get; set; }
        public string? Algorithm { get; set; }
    }
}
