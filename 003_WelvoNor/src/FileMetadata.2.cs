namespace WelvoNor
{
    /// <summary>
    /// Contains metadata for a file.
    /// </summary>
    public class FileMetadata
    {
        /// <summary>
        /// Plain value holder; Clone relies on every member being copied by value or by shared
        /// string reference.
        /// </summary>
        public string FileUrl { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Shallow copy is enough while the class only holds strings.
        /// </summary>
        public FileMetadata Clone()
        {
            return (FileMetadata)this.MemberwiseClone();
        }
    }
}
