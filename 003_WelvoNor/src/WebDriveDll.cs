using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;


// for marshalling 32bit <=> 64bit missing types
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace WelvoNor
{
    /// <summary>
    /// Managed wrapper over the native volume driver; every import below binds to the same native
    /// library by name, so the library must be loadable from the process search path.
    /// </summary>
    public class WebDriveDll
    {
        #region Dll imports
        /// <summary>
        /// Name without extension, so the platform loader resolves the native library file itself.
        /// </summary>
        const string theAPIDll = "WebDriveVolume";

        // Return codes
        public const Int32 WEBDRIVE_SUCCESS = 0; // indicates success
        /// <summary>
        /// Return codes 0 to 9 are compared directly against the int results of the imports below,
        /// so their values must stay in step with the native side.
        /// </summary>
        public const Int32 WEBDRIVE_NOTIMPLEMENTED = 1; // indicates wrapper unsuccessfully implemented export
        public const Int32 WEBDRIVE_DISCONTINUE_DOWNLOAD = 2; // indicates download was cancelled from callback function
        public const Int32 WEBDRIVE_UNPEXPECTED_ERROR = 3; // indicates an unexpected error from wrapper
        public const Int32 WEBDRIVE_DRIVE_LETTER_CONFLICT = 4; // indicates the drive letter chosen is already in use
        public const Int32 WEBDRIVE_FILES_OPEN = 5; // indicates files are open and preventing operation from occurring

        // \brief - indicates the handle has been destroyed
        public const Int32 WEBDRIVE_INVALID_HANDLE = 6;
        // \brief - indicates the operation failed for some reason
        public const Int32 WEBDRIVE_OPERATION_FAILED = 7;
        // \brief - indicates the operation failed due to a concurrent file modification
        public const Int32 WEBDRIVE_FILE_CHANGED = 8;
        public const Int32 WEBDRIVE_FILE_NOT_FOUND = 9;

        // \brief - standard file attributes, see Platform SDK for standard file attributes.
        public const Int32 FILE_ATTRIBUTE_DIRECTORY = 0x0010;
        /// <summary>
        /// Values match the platform file-attribute bits, so they can be combined or masked with
        /// System.IO.FileAttributes values.
        /// </summary>
        public const Int32 FILE_ATTRIBUTE_OFFLINE = 0x1000;
        public const Int32 FILE_ATTRIBUTE_READONLY = 1;

        // some API docs for function imports from "C/C++" to C#
        // int WDCB_New(WDCB_CALLBACKS *op, void *user_context, WDCB_VOLUMEINFO *vi, void **handle);
        [DllImport(theAPIDll, CharSet = CharSet.Unicode)]
        public static extern int WDCB_New(ref WDCB_CALLBACKS op, IntPtr user_context, ref WDCB_VOLUMEINFO vi,
            ref IntPtr handle);

        //int WDCB_Destroy(void *handle);
        [DllImport(theAPIDll, CharSet = CharSet.Unicode)]
        public static extern int WDCB_Destroy(IntPtr handle);

        // int WDCB_Mount( void* handle, LPCWSTR DriveLetter, LPCWSTR SiteName, LPCWSTR ServerName );
        [DllImport(theAPIDll, CharSet = CharSet.Unicode)]
        public static extern int WDCB_Mount(IntPtr handle, String DriveLetter, String SiteName, String ServerName);

        // int WDCB_UnMount( void* handle, LPCWSTR DriveLetter );
        [DllImport(theAPIDll, CharSet = CharSet.Unicode)]
        public static extern int WDCB_UnMount(IntPtr handle, String DriveLetter);

        // exported function that tells the driver to notify file system of changes to directories off the root folder
        [DllImport(theAPIDll, CharSet = CharSet.Unicode)]
        public static extern int WDCB_NotifyDirectoryChange(IntPtr handle, String FileSpec, String FilesSpecWithMount);
        #endregion

        #region Dll Wrapper functions
        /// <summary>
        /// Converts through local-to-UTC FILETIME ticks, so a Local or Unspecified DateTime is
        /// shifted to UTC before being split.
        /// </summary>
        public static FILETIME FileTimeFromDateTime(DateTime date)
        {
            var ftime = date.ToFileTime();
            // Splits the 64-bit tick count into two 32-bit halves; for 0x0000000100000002 the high
            // half is 1 and the low half is 2.
            return new FILETIME { dwHighDateTime = (int)(ftime >> 32), dwLowDateTime = (int)(ftime) };
        }

        /// <summary>
        /// Same split as above for a raw FILETIME tick count that is already known.
        /// </summary>
        public static FILETIME FileTimeFromLong(long ftime)
        {
            return new FILETIME { dwHighDateTime = (int)(ftime >> 32), dwLowDateTime = (int)(ftime) };
        }

        /// <summary>
        /// The low half is a signed int, so it is read as unsigned before the add; for example a
        /// low half of 0x80000000 is added as 2147483648, not as a negative number.
        /// </summary>
        public static DateTime DateTimeFromFileTime(FILETIME ft)
        {
            return DateTime.FromFileTime(((long)ft.dwHighDateTime << 32) + (uint)ft.dwLowDateTime);
        }
        #endregion
    }
}
