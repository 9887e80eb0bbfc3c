using Newtonsoft.Json;
using Bradeto.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Bradeto.Common
{
    public class GarratroError
    {
        /// <summary>
        /// These codes are static fields rather than const, so they must be declared above
        /// ErrorMap. Static fields initialize in textual order, and a field declared after the map
        /// would still be 0 there.
        /// </summary>
        public static int SUCCESS = 0;
        public static int SUCCESS_WITH_INFO = 1;
        // User/Operation generated errors
        public static int E_CANCEL = 2;
        /// <summary>
        /// Every code used as an ErrorMap key must be unique; a duplicate key throws while the type
        /// initializes and makes GarratroError unusable.
        /// </summary>
        public static int E_APPSETTINGS = 3;
        // Options and input 
        public static int E_BADPARAM = 4;
        public static int E_ACCESS_DENIED = 5;

        public static int E_EXCEPTION = 8;
        // Not Now... params
        public static int E_TASKBUSY = 996;
        public static int E_TIMEOUT = 997;
        // Not implemented here or in class hierarchy
        public static int E_NOTIMPL = 998;
        // Unknown why don't we know?  should be exception instead
        public static int E_OTHER = 999;
        // rest/Web
        public static int E_400_BADREQUEST = 400;           // Some query or data pass was incorrect         Bad Request
        public static int E_401_UNAUTHORIZED = 401;      // Some condition in the url is wrong            Unauthorized
        public static int E_404_NOTFOUND = 404;             // The item being sought doesn't exist           Not Found
        public static int E_500_SYNTAXERROR = 500;          // The payload is corrupt???                     Internal Server Error
        /// <summary>
        /// The web codes from here down are shifted by 1000 (1502, 1550, 1553) so they do not clash
        /// with E_500_SYNTAXERROR and the other plain HTTP-style values. E_550_ACCESSDENIED is
        /// 1501, not 1550.
        /// </summary>
        public static int E_502_NOTIMPL = 1502;            // Failed - Not Implemented                      Bad Gateway ( "not exactly", but the proxy of what is not there IS there and says dont come back at me )
        public static int E_550_NOSUCHFILE = 1550;         // Failed - No such file or need more info       Requested action not taken
        public static int E_553_FILEEXISTS = 1553;         // Failed - File Name exists                     Requested action not taken
        public static int E_550_ACCESSDENIED = 1501;       // Failed - Access Denied

        /// <summary>
        /// All common systems may have this map at their base
        /// For the System to function, these must end up in a Pubic const with value below
        /// At initialization of that class, add to this map
        /// </summary>
        static public Dictionary<int, string> ErrorMap = new Dictionary<int, string>()
                {
                    // General errors
                    {SUCCESS, "SUCCESS"},
                    {SUCCESS_WITH_INFO, "SUCCESS_WITH_INFO"},
                    {E_CANCEL, "E_CANCEL"},
                    {E_APPSETTINGS, "E_APPSETTINGS"},
                    {E_BADPARAM, "E_BADPARAM"},
                    {E_ACCESS_DENIED, "E_ACCESS_DENIED"},
                    {E_EXCEPTION, "E_EXCEPTION"},
                    {E_TASKBUSY, "E_TASKBUSY"},
                    {E_TIMEOUT, "E_TIMEOUT"},
                    {E_NOTIMPL, "E_NOTIMPL"},
                    {E_OTHER, "E_OTHER"},
                    {E_400_BADREQUEST, "E_400_BADREQUEST"},
                    {E_401_UNAUTHORIZED, "E_401_UNAUTHORIZED"},
                    {E_404_NOTFOUND, "E_404_NOTFOUND"},
                    {E_500_SYNTAXERROR, "E_500_SYNTAXERROR"},
                    {E_502_NOTIMPL, "E_502_NOTIMPL"},
                    {E_550_NOSUCHFILE, "E_550_NOSUCHFILE"},
                    {E_553_FILEEXISTS, "E_553_FILEEXISTS"},
                    {E_550_ACCESSDENIED, "E_550_ACCESSDENIED"},

                    // Licensing
                    {E_LICENSE_REGCODE_INVALID, "E_LICENSE_REGCODE_INVALID" },
                    {E_LICENSE_REGCODE_EXPIRED, "E_LICENSE_REGCODE_EXPIRED" },
                    {E_LICENSE_ACTIVATION_FAILED, "E_LICENSE_ACTIVATION_FAILED"},
                    {E_LICENSE_BADRESPONSE, "E_LICENSE_BADRESPONSE"},
                    {E_LICENSE_FEATURE_NOT_SUPPORTED, "E_LICENSE_FEATURE_NOT_SUPPORTED"},
                    { E_LICENSE_REFUNDED, "E_LICENSE_REFUNDED"},
                    { E_LICENSE_CRACKFRAUD, "E_LICENSE_CRACKFRAUD"},
                    { E_LICENSE_SUSPENDED, "E_LICENSE_SUSPENDED"},
                    { E_LICENSE_REGCODENOTFOUND, "E_LICENSE_REGCODENOTFOUND"},
                    { E_LICENSE_TOOMANYFORLICENSE, "E_LICENSE_TOOMANYFORLICENSE"},
                    { E_LICENSE_ENDOFLIFE, "E_LICENSE_ENDOFLIFE"},

                    // Database
                    { E_DB_NOTFOUND, "E_DB_NOTFOUND"},
                    { E_DB_ADD, "E_DB_ADD"},
                    { E_DB_DEL, "E_DB_DEL"},
                    { E_DB_UPD, "E_DB_UPD"},
                    { E_DB_GET, "E_DB_GET"},
                    { E_DB_LIST, "E_DB_LIST"},
                    { E_DB_PRODUCT, "E_DB_PRODUCT"},
                    { E_DB_ACCOUNT, "E_DB_ACCOUNT"},
                    { E_DB_CONTACT, "E_DB_CONTACT"},
                    { E_DB_QUOTE, "E_DB_QUOTE"},
                    { E_DB_LINEITEM, "E_DB_LINEITEM"},
                    { E_DB_EXISTS, "E_DB_EXISTS"},
                    { E_DB_READONLY, "E_DB_READONLY"},
                    { E_DB_NOTIMPL, "E_DB_NOTIMPL"},
                    { E_DB_INT_SEARCHFIELDNOTMAPPED, "E_DB_INT_SEARCHFIELDNOTMAPPED"},
                    { E_DB_TOOMANYRESULTS, "E_DB_TOOMANYRESULTS"},
                    { E_DB_OTHER, "E_DB_OTHER"}
                };

        /// <summary>
        /// Const values are compile-time constants, so ErrorMap can use them even though they are
        /// declared below it.
        /// </summary>
        public const int E_LICENSE_REGCODE_INVALID = 10023;
        public const int E_LICENSE_REGCODE_EXPIRED = 10024;
        public const int E_LICENSE_ACTIVATION_FAILED = 10025;   // custom url failed validation
        public const int E_LICENSE_FEATURE_NOT_SUPPORTED = 10026; // When the cmdline is trying to perform a feature blocked
        public const int E_LICENSE_REFUNDED = 10027;            // When the regcode has been refunded by the customer
        public const int E_LICENSE_CRACKFRAUD = 10028;          // When the regcode is fradulent in some way
        public const int E_LICENSE_SUSPENDED = 10029;           // When the cust has not properly paid
        public const int E_LICENSE_REGCODENOTFOUND = 10030;     // When the regcode is not found in the SQL DB
        public const int E_LICENSE_TOOMANYFORLICENSE = 10031;   // When trying to apply/fpush a license unit code with too many units
        public const int E_LICENSE_BADRESPONSE = 10032;         // We received an XML/JSON response with no value.
        public const int E_LICENSE_ENDOFLIFE = 10033;           // When the regcode is expired (maintenance expired)

        //
        //  db errors
        //
        public const int E_DB_NOTFOUND = 1801;
        public const int E_DB_ADD = 1802;
        public const int E_DB_DEL = 1803;
        public const int E_DB_UPD = 1804;
        public const int E_DB_GET = 1805;
        public const int E_DB_LIST = 1806;
        public const int E_DB_PRODUCT = 1807;
        public const int E_DB_ACCOUNT = 1808;
        public const int E_DB_CONTACT = 1809;
        public const int E_DB_QUOTE = 1810;
        public const int E_DB_LINEITEM = 1811;
        public const int E_DB_EXISTS = 1812;
        public const int E_DB_READONLY = 1813;
        public const int E_DB_NOTIMPL = 1814;
        public const int E_DB_INT_SEARCHFIELDNOTMAPPED = 1820;
        public const int E_DB_TOOMANYRESULTS = 1821;
        public const int E_DB_OTHER = 1899;
    }

    /// <summary>
    /// Base error object for success/usable failures that
    /// do not rely on C++ exceptions (feels clunky)
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class GarratroException : Exception
    {
        /// <summary>
        /// HasError and IsFailed are the same test: any code other than SUCCESS, including
        /// SUCCESS_WITH_INFO, counts as a failure.
        /// </summary>
        [JsonIgnore]
        public bool HasError { get => !IsSuccess; }
        
        [JsonIgnore]
        public bool IsSuccess { get => this.ErrorCode == GarratroError.SUCCESS; }

        [JsonIgnore]
        public bool IsFailed { get => !IsSuccess; }


        /// <summary>
        /// Only members marked JsonProperty are serialized, so Message, StackTrace and the other
        /// base Exception members never reach the JSON.
        /// </summary>
        [JsonProperty]
        public int ErrorCode { get; set; }
        [JsonProperty]
        public string? ErrorStr { get; set; }
        [JsonProperty]
        public UInt32 SubErrorCode { get; set; }
        [JsonProperty]
        public string? SubErrorStr { get; set; }
        [JsonProperty]
        public string? SubErrorStackTrace { get; set; }

        public GarratroException() : this(GarratroError.SUCCESS) { }
        public GarratroException(int e)
        {
            // The literal 0 binds to the uint overload, so ErrorStr comes from LoadErrorString. A
            // code of 0 gives "Success".
            this.SetErrors(e, 0, string.Empty);
        }

        /// <summary>
        /// Runs the single-code constructor first, then replaces its looked-up text with the
        /// caller's string.
        /// </summary>
        public GarratroException(int errorCode, string errorStr) : this(errorCode)
        {            
            this.ErrorStr = errorStr;
        }

        public GarratroException(System.Exception ex)
        {
            this.SetErrors(ex);
        }

        public GarratroException(GarratroException ex)
        {
            this.SetErrors(ex);
        }

        public GarratroException(int Error, System.Exception ex)
        {
            this.SetErrors(Error, ex);
        }

        public GarratroException(int Error, int subError, string subErrorString)
        {
            // A negative subError wraps when cast to uint; -1 becomes 4294967295.
            this.SetErrors(Error, (UInt32)subError, subErrorString);
        }

        public void SetErrors(GarratroException src, int subErrorCode)
        {
            // Copies everything from src, then replaces the sub error with a code whose text comes
            // from the error map. The stack trace reassignment repeats what SetErrors(src) already
            // copied.
            this.SetErrors(src);
            this.SubErrorCode = (UInt32)subErrorCode;
            this.SubErrorStr = this.LoadErrorString(subErrorCode);
            this.SubErrorStackTrace = src.SubErrorStackTrace;
        }

        public int SetErrors(GarratroException src)
        {
            // A null source leaves this object unchanged and returns 0, which reads as SUCCESS.
            if (src == null) return 0;
            this.ErrorCode = src.ErrorCode;
            this.ErrorStr = src.ErrorStr;

            this.SubErrorCode = src.SubErrorCode;
            this.SubErrorStr = src.SubErrorStr;
            this.SubErrorStackTrace = src.SubErrorStackTrace;
            return this.ErrorCode;
        }

        public void SetErrors(System.Exception ex)
        {
            // The code is forced to E_EXCEPTION even when ex is null; only the sub error fields
            // depend on ex.
            this.ErrorCode = GarratroError.E_EXCEPTION;
            this.ErrorStr = LoadErrorString(this.ErrorCode);
            if (null != ex)
            {
                // A negative HResult wraps into a large uint; -2147024894 becomes 2147942402
                // (0x80070002).
                SubErrorCode = (UInt32)ex.HResult;

                this.SubErrorStr = ex.Message;
                // Only one level of inner exception is appended, in parentheses after the outer
                // message.
                if (!string.IsNullOrEmpty(ex.InnerException?.Message))
                {
                    this.SubErrorStr += " (" + ex.InnerException.Message + ")";
                }

                // An existing stack trace is kept, so the first one recorded survives repeated
                // calls.
                if (!string.IsNullOrEmpty(ex?.StackTrace) && string.IsNullOrEmpty(this.SubErrorStackTrace))
                    this.SubErrorStackTrace = ex.StackTrace;
            }
        }

        public void ClearError()
        {
            SetErrors(GarratroError.SUCCESS, 0, string.Empty);
        }

        /// <summary>
        /// Fills the sub error from ex first, then replaces the E_EXCEPTION code with the caller's
        /// code and its text.
        /// </summary>
        public void SetErrors(int error, System.Exception ex)
        {
            this.SetErrors(ex);
            this.ErrorCode = error;
            this.ErrorStr = this.LoadErrorString(this.ErrorCode);
        }

        /// <summary>
        /// Unlike the uint overload below, this one takes errStr as given and does no lookup.
        /// </summary>
        public void SetErrors(int error, string errStr, uint subError = 0, string subErrorStr = "")
        {
            this.ErrorCode = error;
            this.ErrorStr = errStr;
            this.SubErrorCode = subError;
            this.SubErrorStr = subErrorStr;
        }

        public override string ToString()
        {
            // Serializes only the opted-in error fields as JSON, so ToString never contains the
            // .NET message or stack trace.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// We support extension in child classes to translate down to GarratroError.E_OTHER if not here.
        /// Since this is the only code that actually returns 'litterals' then the child class
        /// must override and handle the 'rebase'
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public virtual string LoadErrorString(int err)
        {
            // Most base/extended errors (Communications , Content , Vendor) should translate to this one
            // This line is to a pseudo resource file that would make this strings translatable
            string strErrorLitteral = "";
            // A mapped code becomes a key such as "_Error.E_TIMEOUT". An unmapped code leaves the
            // key empty, and the fallback text then names the bare number, for example "Unmapped
            // Error Code [,12345]".
            if (GarratroError.ErrorMap.ContainsKey(err) )
                strErrorLitteral = "_Error." + GarratroError.ErrorMap.GetValueOrDefault(err);
            return string.Empty.NxLoadString(strErrorLitteral, $"Unmapped Error Code [{strErrorLitteral},{err}]");
        }

        /// <summary>
        /// static global for quick lookup
        /// </summary>
        public static string GetErrorString(int err)
        {
            // Same lookup as LoadErrorString but static, so a child class override is not used
            // here.
            string strErrorLitteral = "";
            if (GarratroError.ErrorMap.ContainsKey(err))
                strErrorLitteral = "_Error." + GarratroError.ErrorMap.GetValueOrDefault(err);
            return string.Empty.NxLoadString(strErrorLitteral, $"Unmapped Error Code [{strErrorLitteral},{err}]");
        }

        // This is what we send to a client to tell them why their request failed.
        // We've decided NOT to send additional messaging in GUI text.
        // The human readable text should always be in the ErrorString
        public string DefaultErrorMessage()
        {
            string err = "";
            try
            {
                // On success the mapped text is always returned, even when ErrorStr holds
                // something else such as "Success".
                if (GarratroError.SUCCESS == ErrorCode)
                    err = this.LoadErrorString(ErrorCode);
                else
                {
                    // An empty ErrorStr is filled in and kept on the object, so this call can
                    // change ErrorStr.
                    if (string.IsNullOrEmpty(ErrorStr))
                        ErrorStr = LoadErrorString(ErrorCode);
                    err = ErrorStr ?? "";
                    // A sub error is appended as "; [text]". For example "E_TIMEOUT text; [socket
                    // closed]".
                    if (!string.IsNullOrEmpty(SubErrorStr)) err += "; [" + SubErrorStr + "]";
                }
            }
            catch (System.Exception) { }
            return err;
        }

        /// <summary>
        /// migrated from common.cpp
        /// </summary>
        /// <param name="srError"></param>
        /// <returns></returns>
        public int SetLastError(int srError)
        {
            // The literal 0 binds to the uint overload, so ErrorStr is looked up from the code.
            // The call returns srError unchanged.
            return this.SetErrors(srError, 0, "");
        }

        /// <summary>
        /// migrated from common.cpp
        /// Set the GARRATRO Errors after a system call
        /// </summary>
        public int SetErrors(int result, UInt32 nativeError, string nativeErrorStr)
        {
            try
            {
                ErrorCode = result;
                // Code 0 always gets the literal "Success" rather than the mapped text; every
                // other code goes through the virtual lookup, so child classes can supply their
                // own strings.
                ErrorStr = (0 == result ? "Success" : LoadErrorString(result));
                SubErrorCode = nativeError;
                SubErrorStr = nativeErrorStr;
            }
            catch (System.Exception) { }
            // Returns the code passed in, even if the lookup above threw and left the fields
            // partly set.
            return result;
        }
    }

    public class GarratroResult : GarratroException
    {
        /// <summary>
        /// Starts as SUCCESS with empty sub error fields.
        /// </summary>
        public GarratroResult() : base() { }
    }
}
