/*
 * Holds a file's URL and MIME type; Clone returns a shallow memberwise copy of both.
 */
namespace WelvoNor
{
    public class FileMetadata()
    {
        public string FileUrl { get; set; }
       public string MimeType { get; set; }

        public FileMetadata Clone()
        {
            return (FileMetadata)MemberwiseClone();
        }
    }
}
