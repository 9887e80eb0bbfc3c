// Stand-in for the Rebex.IO enumerations that the Ftp and Sftp stand-ins take and report.
namespace Rebex.IO
{
    public enum TransferAction
    {
        Downloading,
        Uploading,
    }

    /// <summary>How GetItems walks the path it is given; the stand-ins list one folder, filtered by the mask.</summary>
    public enum TraversalMode
    {
        MatchFilesShallow,
    }

    /// <summary>Splits "/dir/*.txt" into the folder and a file-name mask, and matches names against the mask.</summary>
    internal static class PathMask
    {
        internal static (string Folder, System.Text.RegularExpressions.Regex Mask) Split(string pathWithMask)
        {
            int slash = pathWithMask.LastIndexOf('/');
            string folder = slash < 0 ? "." : (slash == 0 ? "/" : pathWithMask.Substring(0, slash));
            string mask = pathWithMask.Substring(slash + 1);
            if (mask.Length == 0)
                mask = "*";
            string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return (folder, new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Singleline));
        }
    }
}
