// Simple class containing numeric constants to represent common error codes.

namespace ZalneTec.ErrorHandling
{
    /// <summary>
    /// Numeric result codes grouped by range: 0–3 general outcomes, 1000s memory and connection,
    /// 2000s database, 5000s server, connection, IP, account, session, domain and login, 6000s SSH
    /// keys, 7000s licensing, and 10000s socket setup.
    /// </summary>
    public class GarratroErrorCodes
    {
        /// <summary>
        /// The first six codes and SR_E_OTHER are static fields rather than const, so unlike the
        /// rest they cannot appear in switch case labels or other constant expressions.
        /// </summary>
        public static int SR_SUCCESS = 0;
        public static int SR_CANCEL = 1;                // Generic user cancel
        public static int SR_E_NOTIMPL = 2;
        public static int SR_E_EXCEPTION = 3;           // Generic runtime exception.

        public static int SR_E_MEMORY = 1000;
        public static int SR_E_CONNECT = 1001;          // Generic connection error.
        /// <summary>
        /// Socket bind and listen codes sit in the 10000s, apart from the general connection error
        /// at 1001.
        /// </summary>
        public const int FX_E_SOCK_BIND = 10001;
        public const int FX_E_SOCK_LISTEN = 10002;

        public const int SR_E_FX_DB_NOTFOUND = 2001;
        public const int SR_E_FX_DB_ADD_FAILED = 2002;
        public const int SR_E_FX_DB_GET_FAILED = 2003;
        public const int SR_E_FX_DB_DEL_FAILED = 2004;
        public const int SR_E_FX_DB_UPD_FAILED = 2005;
        public const int SR_E_FX_DB_SEARCH_FAILED = 2006;
        public const int SR_E_FX_DB_BADKEY = 2007;
        public const int SR_E_FX_SERVER_NOTFOUND = 5001;
        public const int SR_E_FX_SERVER_EXISTS = 5002;
        public const int SR_E_FX_CXN_INVALID = 5003;
        public const int SR_E_FX_CXN_TIMEOUT = 5004;
        public const int SR_E_FX_CXN_MAXCXN = 5005;
        public const int SR_E_FX_CXN_MAXCXNIP = 5006;
        public const int SR_E_FX_IP_BLACKLIST = 5007;
        public const int SR_E_FX_IP_WHITELIST = 5008;
        public const int SR_E_FX_IP_BANNED = 5009;
        public const int SR_E_FX_IP_HAMMERING = 5010;
        public const int SR_E_FX_GROUP_NOTFOUND = 5011;
        public const int SR_E_FX_GROUP_EXISTS = 5012;
        public const int SR_E_FX_USER_NOTFOUND = 5013;
        public const int SR_E_FX_USER_EXISTS = 5014;
        /// <summary>
        /// Session codes jump to 5103 and 5112 instead of following on from 5014.
        /// </summary>
        public const int SR_E_FX_SESSION_INVALID = 5103;
        public const int SR_E_FX_SESSION_EXPIRED = 5112;
        public const int SR_E_FX_DOMAIN_LOADPARAMS = 5501;
        public const int SR_E_FX_DOMAIN_SAVEPARAMS = 5502;
        public const int SR_E_FX_DOMAIN_NOTFOUND = 5503;
        public const int SR_E_FX_SERVER_LOADPARAMS = 5601;
        public const int SR_E_FX_SERVER_SAVEPARAMS = 5602;
        public const int SR_E_FX_SERVER_BADNAME = 5603;
        /// <summary>
        /// 5705 is non-zero, so IsSuccess returns false for it, as it does for every code here
        /// except SR_SUCCESS.
        /// </summary>
        public const int SR_E_FX_LOGIN_FAILED = 5700;
        public const int SR_E_FX_LOGIN_CONTINUE = 5705;
        public const int SR_E_SSH_KEYGEN = 6000;
        public const int SR_E_SSH_KEYEXISTS = 6001;
        public const int SR_E_SSH_KEYNOTFOUND = 6002;
        public const int SR_E_SSH_KEYADD = 6003;
        public const int SR_E_SSH_KEYDEL = 6004;
        public const int SR_E_SSH_KEYUPD = 6005;
        public const int SR_E_SSH_KEYALG = 6006;
        public const int SR_E_SSH_KEYLEN = 6007;
        /// <summary>
        /// Codes 7003 to 7010 are the targets of MapActivationResultToSRError, and 7002 is its
        /// result for any activation value it does not list.
        /// </summary>
        public const int SR_E_LICENSE_REGCODE_INVALID = 7000;
        public const int SR_E_LICENSE_REGCODE_EXPIRED = 7001;
        public const int SR_E_LICENSE_ACTIVATION_FAILED = 7002;
        public const int SR_E_LICENSE_BADACTCODE = 7003;
        public const int SR_E_LICENSE_REFUNDED = 7004;
        public const int SR_E_LICENSE_CRACKFRAUD = 7005;
        public const int SR_E_LICENSE_SUSPENDED = 7006;
        public const int SR_E_LICENSE_REGCODENOTFOUND = 7007;
        public const int SR_E_LICENSE_TOOMANYFORLICENSE = 7008;
        public const int SR_E_LICENSE_DBUPDATEFAIL = 7009;
        public const int SR_E_LICENSE_BADREGCODELEN = 7010;
        public const int SR_E_LICENSE_UNAUTHORIZED = 7011;
        public const int SR_E_LICENSE_MISSING = 7012;
        public const int SR_E_LICENSE_TRIAL_EXPIRED = 7013;

        /// <summary>
        /// Success is only an exact match with SR_SUCCESS (0); for example SR_CANCEL (1) returns
        /// false, so a cancel counts as non-success.
        /// </summary>
        public static bool IsSuccess(int retCode) {
            return retCode == SR_SUCCESS;
        }
        
        /// <summary>
        /// 65535 is the catch-all; MapActivationResultToSRError starts from it, though every branch
        /// of its switch overwrites it.
        /// </summary>
        public static int SR_E_OTHER = 65535;
    }
}
