namespace WelvoNor
{
    public class WindowsError
    {
    public const int ERROR_SUCCESS = 0;
    public const int ERROR_ACCESS_DENIED = 5;
    public const int ERROR_FILE_NOT_FOUND = 2;
    public const int ERROR_SHARING_VIOLATION = 32;
    public const int ERROR_HANDLE_EOF = 38;
    public const int ERROR_DIR_NOT_EMPTY = 145;

    /// <summary>
    /// Convert a WebDrive error code to a Windows error code.
    /// </summary>
    /// <param name="err"></param>
    public static int FromWDError(WDErrorCode err) {
        // Any code not listed below maps to file-not-found.
        int windowsError = ERROR_FILE_NOT_FOUND;
        switch (err) {
        case WDErrorCode.Success:
            windowsError = ERROR_SUCCESS;
            break;
        case WDErrorCode.DirectoryNotEmpty:
            windowsError = ERROR_DIR_NOT_EMPTY;
            break;
        case WDErrorCode.FileNotFound:
            windowsError = ERROR_FILE_NOT_FOUND;
            break;
        case WDErrorCode.AccessDenied:
            windowsError = ERROR_ACCESS_DENIED;
            break;

        }
        return windowsError;
        }
    }
}
