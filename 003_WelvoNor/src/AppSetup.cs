using System.Runtime.InteropServices;
using Newtonsoft.Json;
using ZalneTec;

namespace WelvoNor
{
    /// <summary>
    /// Plain settings holder with no initializers, so every string property starts null until
    /// assigned.
    /// </summary>
    public class AppSetup
    {
        public string RegCode { get; set; }

        public bool LicenseActivate { get; set; }

        public string UIDisableList { get; set; }

        /// <summary>
        /// In this folder user's folder will be created to store settings for each user
        /// that will not be overwritten when upgrading.
        /// </summary>
        public string DefaultsFolder { get; set; }
    }
}
