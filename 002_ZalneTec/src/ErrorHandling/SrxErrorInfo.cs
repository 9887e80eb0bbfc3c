/*
 * An exception that also carries a numeric error code, its text, and a sub-code with sub-text;
 * only these four properties are serialized. The SetErrors overloads fill them from another
 * SrxErrorInfo, a plain exception, a code plus an exception, a GarratroException or raw values.
 * All but the GarratroException overload resolve the text through GetErrorString. That method
 * builds a static map from codes to symbolic names on first use and looks each name up in the
 * assembly's ZalneTec.Properties.Resources table. GetErrorString also writes its result into
 * ErrorStr.
 */
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Resources;

namespace ZalneTec.ErrorHandling
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SrxErrorInfo : Exception
    {
        /// <summary>
        /// Shared by all instances and filled on the first GetErrorString call. It maps codes to
        /// symbolic names, which are then used as resource keys.
        /// </summary>
        static ConcurrentDictionary<int, string> _errMap;
        /// <summary>
        /// Created lazily in GetErrorString over the executing assembly.
        /// </summary>
        private static ResourceManager _rm = null;

        [JsonIgnore]
        public bool IsSuccess { get { return ErrorCode == GarratroErrorCodes.SR_SUCCESS; } }

        public SrxErrorInfo() : base()
        { }

        /// <summary>
        /// Sets only ErrorCode; ErrorStr stays null until SetErrors or GetErrorString runs.
        /// </summary>
        public SrxErrorInfo(int sr)
        {
            ErrorCode = sr;
        }

        public SrxErrorInfo(Exception ex) : base()
        {
            SetErrors(ex);
        }

        public SrxErrorInfo(int errorCode, Exception ex) : base()
        {
            SetErrors(errorCode, ex);
        }

        /// <summary>
        /// Copies the code and sub-error from src and resolves the text with this instance's
        /// GetErrorString. The text is written into both this.ErrorStr and src.ErrorStr, and src's
        /// code is returned.
        /// </summary>
        public int SetErrors(SrxErrorInfo src)
        {
            ErrorCode = src.ErrorCode;
            ErrorStr = src.ErrorStr = this.GetErrorString(src.ErrorCode);
            SubErrorCode = src.SubErrorCode;
            SubErrorStr = src.SubErrorStr;
            return src.ErrorCode;
        }

        /// <summary>
        /// The code is always SR_E_EXCEPTION. HResult is reinterpreted as unsigned in the default
        /// unchecked context, so -2146233088 becomes 2148734208.
        /// </summary>
        public void SetErrors(System.Exception ex)
        {
            ErrorCode = GarratroErrorCodes.SR_E_EXCEPTION;
            ErrorStr = this.GetErrorString(ErrorCode);
            SubErrorCode = (uint)ex.HResult;
            SubErrorStr = ex.Message;
        }

        /// <summary>
        /// The exception still supplies SubErrorCode and SubErrorStr; only the code and its text
        /// are replaced.
        /// </summary>
        public void SetErrors(int errorCode, System.Exception ex)
        {
            SetErrors(ex);
            ErrorCode = errorCode;
            ErrorStr = GetErrorString(ErrorCode);
        }

        /// <summary>
        /// Set errors based on Bradeto.Common.GarratroException exception type.
        /// </summary>
        /// <param name="ex"></param>
        public void SetErrors(Bradeto.Common.GarratroException ex)
        {
            // ErrorStr is taken from the exception as is, not through GetErrorString, and the
            // sub-error is cleared.
            ErrorCode = ex.ErrorCode;
            ErrorStr = ex.ErrorStr;
            SubErrorCode = 0;
            SubErrorStr = string.Empty;
        }

        /// <summary>
        /// MemberSerialization.OptIn limits the output to the four JsonProperty members. Printing
        /// this exception therefore shows that JSON, not a message and stack trace.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// On success this returns the resolved text of the code and, through GetErrorString, also
        /// overwrites ErrorStr. Otherwise code 5004 with ErrorStr "X", SubErrorCode 0 and empty
        /// SubErrorStr gives "Error: 5004, X"; a nonzero sub-code or any sub-text adds a second
        /// line.
        /// </summary>
        public string DefaultErrorMessage
        {
            get
            {
                string strErrInfo = "";

                try
                {
                    if (GarratroErrorCodes.SR_SUCCESS == ErrorCode)
                    {
                        strErrInfo = GetErrorString(ErrorCode);
                    }
                    else
                    {
                        strErrInfo = $"Error: {ErrorCode}, {ErrorStr}";
                        if (SubErrorCode != 0 || !string.IsNullOrEmpty(SubErrorStr))
                            strErrInfo += $"\n Sub-Error: {SubErrorCode}, {SubErrorStr}";
                    }
                }
                catch (Exception) { } // just, do nothing

                // If building the text throws, the text built so far or an empty string is
                // returned.
                return strErrInfo;
            }
        }

        [JsonProperty]
        public int ErrorCode { get; set; }
        [JsonProperty]
        public string? ErrorStr { get; set; }
        [JsonProperty]
        public uint SubErrorCode { get; set; }
        [JsonProperty]
        public string? SubErrorStr { get; set; }


        /// <summary>
        /// Clears the sub-error to 0 and an empty string, then returns srError.
        /// </summary>
        public int SetLastError(int srError)
        {
            return SetErrors(srError, 0, "");
        }

        public int SetErrors(int srError, uint srSubError, string srSubErrorStr)
        {
            try
            {
                ErrorCode = srError;
                ErrorStr = GetErrorString(srError);
                SubErrorCode = srSubError;
                SubErrorStr = srSubErrorStr;
            }
            catch (Exception)
            {
                // just ignore
            }

            // Returns srError even if resolving its text threw. In that case ErrorCode is already
            // set, while the other fields keep their earlier values.
            return srError;
        }

        /// <summary>
        /// Get some string that represents the error code.
        /// </summary>
        /// <param name="e">The error code</param>
        /// <returns>Error string. Could be an empty string, if the code is invalid.</returns>
        public virtual string GetErrorString(int e)
        {
            string szErr = string.Empty;

            // The map is built once per process and shared afterwards. TryAdd keeps the first
            // value for a key, so adding 7004 a second time changes nothing.
            if (_errMap == null)
            {
                _errMap = new ConcurrentDictionary<int, string>();

                _errMap.TryAdd(GarratroErrorCodes.SR_SUCCESS, nameof(GarratroErrorCodes.SR_SUCCESS));
                _errMap.TryAdd(GarratroErrorCodes.SR_CANCEL, nameof(GarratroErrorCodes.SR_CANCEL));
                _errMap.TryAdd(GarratroErrorCodes.SR_E_NOTIMPL, nameof(GarratroErrorCodes.SR_E_NOTIMPL));
                _errMap.TryAdd(GarratroErrorCodes.SR_E_MEMORY, nameof(GarratroErrorCodes.SR_E_MEMORY));
                _errMap.TryAdd(GarratroErrorCodes.SR_E_EXCEPTION, nameof(GarratroErrorCodes.SR_E_EXCEPTION));
                _errMap.TryAdd(GarratroErrorCodes.SR_E_OTHER, nameof(GarratroErrorCodes.SR_E_OTHER));
                _errMap.TryAdd(GarratroErrorCodes.SR_E_CONNECT, nameof(GarratroErrorCodes.SR_E_CONNECT));

                // Farx Socket Errors
                _errMap.TryAdd(10001, "FX_E_SOCK_BIND");
                _errMap.TryAdd(10002, "FX_E_SOCK_LISTEN");

                // Farx DB Errors
                _errMap.TryAdd(2001, "SR_E_FX_DB_NOTFOUND");
                _errMap.TryAdd(2002, "SR_E_FX_DB_ADD_FAILED");
                _errMap.TryAdd(2003, "SR_E_FX_DB_GET_FAILED");
                _errMap.TryAdd(2004, "SR_E_FX_DB_DEL_FAILED");
                _errMap.TryAdd(2005, "SR_E_FX_DB_UPD_FAILED");
                _errMap.TryAdd(2006, "SR_E_FX_DB_SEARCH_FAILED");
                _errMap.TryAdd(2007, "SR_E_FX_DB_BADKEY");

                // Farx Server Errors
                _errMap.TryAdd(5001, "SR_E_FX_SERVER_NOTFOUND");
                _errMap.TryAdd(5002, "SR_E_FX_SERVER_EXISTS");

                // Farx Connection Errors
                _errMap.TryAdd(5003, "SR_E_FX_CXN_INVALID");
                _errMap.TryAdd(5004, "SR_E_FX_CXN_TIMEOUT");
                _errMap.TryAdd(5005, "SR_E_FX_CXN_MAXCXN");
                _errMap.TryAdd(5006, "SR_E_FX_CXN_MAXCXNIP");

                // Farx Connection Filtering Errors
                _errMap.TryAdd(5007, "SR_E_FX_IP_BLACKLIST");
                _errMap.TryAdd(5008, "SR_E_FX_IP_WHITELIST");
                _errMap.TryAdd(5009, "SR_E_FX_IP_BANNED");
                _errMap.TryAdd(5010, "SR_E_FX_IP_HAMMERING");

                // Farx Group Errors
                _errMap.TryAdd(5011, "SR_E_FX_GROUP_NOTFOUND");
                _errMap.TryAdd(5012, "SR_E_FX_GROUP_EXISTS");
                _errMap.TryAdd(5013, "SR_E_FX_USER_NOTFOUND");
                _errMap.TryAdd(5014, "SR_E_FX_USER_EXISTS");

                // Farx Session Errors
                _errMap.TryAdd(5103, "SR_E_FX_SESSION_INVALID");
                _errMap.TryAdd(5112, "SR_E_FX_SESSION_EXPIRED");

                // Farx Domain Errors
                _errMap.TryAdd(5501, "SR_E_FX_DOMAIN_LOADPARAMS");
                _errMap.TryAdd(5502, "SR_E_FX_DOMAIN_SAVEPARAMS");
                _errMap.TryAdd(5503, "SR_E_FX_DOMAIN_NOTFOUND");

                _errMap.TryAdd(5601, "SR_E_FX_SERVER_LOADPARAMS");
                _errMap.TryAdd(5602, "SR_E_FX_SERVER_SAVEPARAMS");
                _errMap.TryAdd(5603, "SR_E_FX_SERVER_BADNAME");

                // Farx Login Errors
                _errMap.TryAdd(5700, "SR_E_FX_LOGIN_FAILED");
                _errMap.TryAdd(5705, "SR_E_FX_LOGIN_CONTINUE");

                // Licensing Errors
                _errMap.TryAdd(7000, "SR_E_LICENSE_REGCODE_INVALID");
                _errMap.TryAdd(7001, "SR_E_LICENSE_REGCODE_EXPIRED");
                _errMap.TryAdd(7002, "SR_E_LICENSE_ACTIVATION_FAILED");
                _errMap.TryAdd(7003, "SR_E_LICENSE_BADACTCODE");
                _errMap.TryAdd(7004, "SR_E_LICENSE_REFUNDED");
                _errMap.TryAdd(7004, "SR_E_LICENSE_REFUNDED");
                _errMap.TryAdd(7005, "SR_E_LICENSE_CRACKFRAUD");
                _errMap.TryAdd(7006, "SR_E_LICENSE_SUSPENDED");
                _errMap.TryAdd(7007, "SR_E_LICENSE_REGCODENOTFOUND");
                _errMap.TryAdd(7008, "SR_E_LICENSE_TOOMANYFORLICENSE");
                _errMap.TryAdd(7009, "SR_E_LICENSE_DBUPDATEFAIL");
                _errMap.TryAdd(7010, "SR_E_LICENSE_BADREGCODELEN");
                _errMap.TryAdd(7011, "SR_E_LICENSE_UNAUTHORIZED");
                _errMap.TryAdd(7012, "SR_E_LICENSE_MISSING");
                _errMap.TryAdd(7013, "SR_E_LICENSE_TRIAL_EXPIRED");
            }

            // Names in the map are used as keys into ZalneTec.Properties.Resources.
            if (_rm == null) _rm = new ResourceManager("ZalneTec.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());

            // For an unmapped code TryGetValue leaves szErr null, so for example 9999 returns an
            // empty string and also clears ErrorStr.
            if (_rm != null && _errMap.TryGetValue(e, out szErr))
            {
                // ResourceManager.GetString returns null for a missing key, which gives an empty
                // result. If it throws, for example because the resource set cannot be found,
                // szErr keeps the symbolic name.
                try
                {
                    // If found in the resource file, return the UI-friendly error string
                    szErr = _rm.GetString(szErr);
                }
                catch (System.Exception) { } // just ignore the exceptions
            }

            // Also stores the text in this instance's ErrorStr, so asking for another code's text
            // overwrites this error's own text.
            return ErrorStr = szErr ?? "";
        }
    }
}
