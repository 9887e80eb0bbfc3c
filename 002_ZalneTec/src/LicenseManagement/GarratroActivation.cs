using System;
using System.IO;
using System.Net.Http;

using System.Text.Json;


using ZalneTec.ErrorHandling;

// Barebones class for the activation process. Allows a subclass to be instantiated how it needs to be.

namespace ZalneTec.LicenseManagement
{
    public class GarratroActivation
    {
        private string _configFolder = string.Empty;

        /// <summary>
        /// An empty or null folder falls back to the process working directory, which is read once
        /// here and not again if it changes later.
        /// </summary>
        public GarratroActivation(string configFolder = "")
        {
            if (!String.IsNullOrEmpty(configFolder))
            {
                // The empty check above already rules out null, so the fallback never applies.
                _configFolder = configFolder ?? "";
                return;
            }

            _configFolder = Directory.GetCurrentDirectory();
        }
    }
}
