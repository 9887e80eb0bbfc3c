/*
 * Declares error codes, with Success as zero and the failures numbered one by one from 20000 to
 * 20020, plus an enum of weekday ordinals.
 */
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace WelvoNor;

public enum WDErrorCode
{
    Success = 0,
    FileNotFound = 20000,
    FileOpenFailure = 20001,
    DirectoryNotEmpty = 20002,
    FileAlreadyExists = 20003,
    InvalidPath = 20004,
    AccessDenied = 20005,
    ServerCreateDirectoryFailed = 20006,
    RenamedFailed = 20007,
    InvalidCredentials = 20008,
    InvalidParameter = 20009,
    InvalidCommand = 20010,
    PipeConnectFailed = 20011,
    ServerConnectFailed = 20012,
    DriverInitializationFailed = 20013,
    InvalidConnectorType = 20014,
    DriveAlreadyExists = 20015,
    CertificateNotAccepted = 20016,
    CerfificateDoesNotMatch = 20017,
    HostKeyDoesNotMatch = 20018,
    AuthenticationFailed = 20019,
    FilesAreOpen = 20020,
    /// <summary>
    /// These three names reuse existing values, so Enum.ToString for 20009, 20011 or 20015 may
    /// return either name, and a switch cannot have a case for both names of one value.
    /// </summary>
    WD_E_INVALID_PARAM = InvalidParameter,
    WD_E_PIPE_OPERATION_FAILED = PipeConnectFailed,
    WD_E_DIR_ALREADY_MOUNTED = DriveAlreadyExists,
}

public enum WeekdayOn
{
    /// <summary>
    /// Last is set explicitly to 5, so the ordinals run from 0 to 3 and then jump to 5, leaving 4
    /// with no name.
    /// </summary>
    First, Second, Third, Fourth, Last = 5
}
