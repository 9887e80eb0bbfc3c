using System;
using Bradeto.Common.Database;

namespace Bradeto.Common
{
    /// <summary>
    /// Standardizes application windows environment variables across platforms.
    /// </summary>
    public class GarratroEnvironmentVars
    {
        /// <summary>
        /// Common application data folder; '/var' on non Windows systems when not configured.
        /// </summary>
        public string CommonApplicationData
        {
            get
            {
                string str = this._cad;
                // On non-Windows systems a configured value wins, otherwise '/var' is returned;
                // the Windows special folder is never consulted there.
                if (!SrxWin32Registry.IsWindows)
                {
                    if (!string.IsNullOrEmpty(str))
                        return str;
                    else
                        return @"/var"; // linux mac
                }
                if (!string.IsNullOrEmpty(str))
                    return str;
                // Reached only on Windows when no value is configured, so an empty or null setting
                // falls back to the system path.
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            set
            {
                this._cad = value;
            }
        }
        private string _cad = @"";

        /// <summary>
        /// Company folder name, in lower case.
        /// </summary>
        public string CompanyPath
        {
            get
            {
                // Lower-cased on every read, so mixed-case configuration values still give a
                // stable folder name; a null stays null.
                return this._companyPath?.ToLower();
            }
            set
            {
                this._companyPath = value;
            }
        }
        private string _companyPath = @"";
        /// <summary>
        /// Product folder name, in lower case.
        /// </summary>
        public string ProductPath
        {
            get
            {
                // Same rule as CompanyPath: lower-cased on read, null passes through.
                return this._productPath?.ToLower();
            }
            set
            {
                this._productPath = value;
            }
        }
        private string _productPath = @"";
    }
}
