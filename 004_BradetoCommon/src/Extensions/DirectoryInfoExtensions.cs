using System.Threading.Channels;

namespace Bradeto.Common.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Adds up file sizes under the folder and all its subfolders.
        /// </summary>
        public static ulong NxCalcUsage(this DirectoryInfo dir, string mask = "*.*")
        {
            ulong size = 0;
            try
            {
                EnumerationOptions ropt = new EnumerationOptions()
                {
                    IgnoreInaccessible = true,
                    MatchCasing = MatchCasing.CaseInsensitive,
                    MatchType = MatchType.Simple,
                    RecurseSubdirectories = true,
                    ReturnSpecialDirectories = true
                };
                EnumerationOptions xopt = new EnumerationOptions();
                var files = dir.EnumerateFiles(mask, ropt).ToList();
                files.ForEach(x =>
                {
                    size += (ulong)x.Length;
                });
            }
            catch (Exception)
            {
            }
            return size;
        }

        /// <summary>
        /// Strips a suffix after the last underscore but keeps the extension, e.g. "report_abc.pdf"
        /// gives "report.pdf".
        /// </summary>
        public static string NxGetAttachmentDisplayName(this string fileName)
        {
            // Remove the unique id suffix if present (e.g., "_uniqueId")
            if (string.IsNullOrEmpty(fileName) || !fileName.Contains('_'))
            {
                return fileName;
            }

            // Find the last underscore to identify the suffix, which in our case is the file guid, which is stripped away for the UI, but retained on disk
            if (string.IsNullOrEmpty(fileName) || !fileName.Contains('_'))
            {
                return fileName;
            }

            // Find where the extension starts
            int lastUnderscoreIndex = fileName.LastIndexOf('_');
            int lastDotIndex = fileName.LastIndexOf('.');

            // If the extension comes after the suffix, drop the suffix and keep the extension
            if (lastDotIndex > lastUnderscoreIndex)
            {
                return fileName.Substring(0, lastUnderscoreIndex) + fileName.Substring(lastDotIndex);
            }

            // No extension after the suffix
            return fileName.Substring(0, lastUnderscoreIndex);
        }
    }
}
