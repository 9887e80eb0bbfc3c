/*
 * Defines a table of Cdecl callback delegates laid out for marshaling to unmanaged code as
 * function pointers, so that native code can call managed handlers for file, directory, volume,
 * unmount and logging operations. Each callback takes an opaque context pointer as its first
 * argument. All of them except the unmount callback return an int. File, handle and enumeration
 * state travels through structs passed by reference in both directions, and single results come
 * back through ref parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace WelvoNor;

    /// <summary>
    /// Sequential layout with 4-byte packing fixes the field order, so the native side finds each
    /// callback by its position; reordering or inserting a field shifts every entry after it. Each
    /// of the 18 delegates marshals as one pointer, which is 144 bytes in a 64-bit process, and a
    /// null field marshals as a null pointer. The delegate instances must stay referenced from
    /// managed code for as long as native code may call them, or the garbage collector can reclaim
    /// them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
    public struct WDCB_CALLBACKS
    {
        public cb_ListDirectory ListDirectory;
        public cb_LogMessage LogMessage;
        public cb_OpenFile OnOpenFile;
        public cb_CloseFile OnCloseFile;
        public cb_GetFileInfo OnGetFileInfo;
        public cb_EnumDirectory OnEnumDirectory;
        public cb_EnumDirectoryClose OnEnumDirectoryClose;
        public cb_GetVolumeSize OnGetVolumeSize;
        public cb_ReadFile OnReadFile;
        public cb_WriteFile OnWriteFile;
        public cb_DeleteFile OnDeleteFile;
        public cb_CanFileBeDeleted OnCanFileBeDeleted;
        public cb_RenameOrMoveFile OnRenameOrMoveFile;
        public cb_IsDirectoryEmpty OnIsDirectoryEmpty;
        public cb_SetFileAttributes OnSetFileAttributes;
        public cb_SetEndOfFile OnSetEndOfFile;
        public cb_CreateFile OnCreateFile;
        public cb_Unmount OnUnmount;
    }

    /// <summary>
    /// FileSpec arrives as a null-terminated UTF-16 string. Both ref structs are copied in and
    /// copied back out, so changes the handler makes to them reach the native caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_OpenFile(
        IntPtr context,
        [MarshalAs(UnmanagedType.LPWStr)] string FileSpec,
        UInt32 DesiredAccess,
        UInt32 FileAttributes,
        UInt32 ShareMode,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo);

    /// <summary>
    /// Same signature as cb_OpenFile but a separate delegate type, so one cannot be assigned where
    /// the other is expected without wrapping it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_CreateFile(
        IntPtr context,
        [MarshalAs(UnmanagedType.LPWStr)] string FileSpec,
        UInt32 DesiredAccess,
        UInt32 FileAttributes,
        UInt32 ShareMode,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_CloseFile(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_GetFileInfo(
        IntPtr context,
        [MarshalAs(UnmanagedType.LPWStr)] string FileSpec,
        [In, Out] ref WDCB_FILEINFO FileInfo);

    /// <summary>
    /// The directory, handle and enumeration structs are all passed by reference, so values the
    /// handler writes into EnumInfo are returned to the caller on each call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_EnumDirectory(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO DirectoryInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo,
        [In, Out] ref WDCB_ENUMINFO EnumInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_EnumDirectoryClose(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO DirectoryInfo,
        [In, Out] ref WDCB_ENUMINFO EnumInfo);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_GetVolumeSize(
        IntPtr context,
        [In, Out] ref ulong VolumeSize,
        [In, Out] ref ulong VolumeUsed);

    /// <summary>
    /// Buffer is unmanaged memory that the handler fills with data read from file offset Position.
    /// The number of bytes it actually placed there comes back through BytesRead, separate from the
    /// int return value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_ReadFile(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        long Position,
        IntPtr Buffer,
        int BytesToRead,
        ref int BytesRead);

    /// <summary>
    /// Works like cb_ReadFile in the other direction: the handler takes BytesToWrite bytes from
    /// Buffer for offset Position and reports the amount taken through BytesWritten. Unlike the
    /// read callback, it also receives the handle info.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_WriteFile(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo,
        long Position,
        IntPtr Buffer,
        int BytesToWrite,
        ref int BytesWritten);


    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_RenameOrMoveFile(
        IntPtr context,
        [MarshalAs(UnmanagedType.LPWStr)] string OldFileSpec,
        [MarshalAs(UnmanagedType.LPWStr)] string NewFileSpec);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_DeleteFile(
        IntPtr context,
        [MarshalAs(UnmanagedType.LPWStr)] string FileSpec);

    /// <summary>
    /// The answer goes back through the ref int CanBeDeleted, separate from the int return value;
    /// cb_IsDirectoryEmpty below uses the same pattern with IsEmpty.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_CanFileBeDeleted(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo,
        ref int CanBeDeleted);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_IsDirectoryEmpty(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [MarshalAs(UnmanagedType.LPWStr)] string FileSpec,
        ref int IsEmpty);

    /// <summary>
    /// Four timestamps arrive as raw 64-bit values and the attributes as a 32-bit mask, all passed
    /// by value; only the two structs are returned to the caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_SetFileAttributes(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        [In, Out] ref WDCB_HANDLEINFO HandleInfo,
        UInt64 CreationTime,
        UInt64 LastAccessTime,
        UInt64 LastWriteTime,
        UInt64 ChangeTime,
        UInt32 FileAttributes);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_SetEndOfFile(
        IntPtr context,
        [In, Out] ref WDCB_FILEINFO FileInfo,
        long EndOfFile);

    /// <summary>
    /// The only callback here with no return value, so it has no way to report a failure to the
    /// native caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void cb_Unmount(
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_ListDirectory(
        IntPtr context,
        [MarshalAs(UnmanagedType.LPWStr)] string directory_path,
        [In, Out] ref WDCB_FILEINFO info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int cb_LogMessage(
        IntPtr context,
        int ErrorLevel,
        [MarshalAs(UnmanagedType.LPWStr)] string error_message);


    /// <summary>
    /// With 4-byte packing, the two int flags sit at offsets 0 and 4, TotalSpace at 8 and FreeSpace
    /// at 16, for 24 bytes in all; changing a field's type or order moves these offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
    public struct WDCB_VOLUMEINFO
    {
        public int GlobalDrive; // treat as bool
        public int EnableMapDrive; // treat as bool
        public Int64 TotalSpace;
        public Int64 FreeSpace;
    }
