namespace WelvoNor
{
    /// <summary>
    /// Windows file access rights named by Utility.FileAccessToString.
    /// </summary>
    public enum Access : uint
    {
        FILE_READ_DATA = 0x00000001,
        FILE_WRITE_DATA = 0x00000002,
        GENERIC_WRITE = 0x40000000,
        GENERIC_READ = 0x80000000,
    }
}
