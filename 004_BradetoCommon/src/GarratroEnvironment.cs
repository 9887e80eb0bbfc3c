/*
 * Lazily resolves folder settings from the "Environment" configuration section, taking the Windows
 * or Linux block by the running platform, and caches them in a static field.
 */
using System;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Bradeto.Common.Database;

namespace Bradeto.Common
{
    public class GarratroEnvironment
    {
        private static GarratroEnvironmentVars _env { get; set; }
        public static GarratroEnvironmentVars Env
        {
            get
            {
                if (_env == null)
                {
                    var config = GarratroAppSettings.Config;

                    GarratroEnvironmentVars env = null;
                    // GetSection returns an empty section rather than null, so this check only
                    // skips binding when no configuration is loaded.
                    if (config?.GetSection("Environment") != null)
                    {
                        var jo = config.GetSection("Environment").Get<GarratroEnvPoco>();
                        env = SrxWin32Registry.IsWindows ? jo?.Windows : jo?.Linux;
                    }
                    // A missing section or platform block yields default settings, so Env never
                    // returns null.
                    _env = env != null ? env : new GarratroEnvironmentVars();
                }
                return _env;
            }
        }
    }

    public class GarratroEnvPoco
    {
        public GarratroEnvironmentVars Windows { get; set; }
        public GarratroEnvironmentVars Linux { get; set; }
    }
}
