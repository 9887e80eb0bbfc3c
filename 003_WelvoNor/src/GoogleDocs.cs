namespace WelvoNor
{
    /// <summary>
    /// Google Docs files have no content to download; the drive shows each one as an Internet
    /// shortcut (.url file) that opens the document's view link.
    /// </summary>
    public static class GoogleDocs
    {
        public static string GetShortcutFileData(string url, string mimeType)
        {
            return "[InternetShortcut]\r\nURL=" + url + "\r\n";
        }
    }
}
