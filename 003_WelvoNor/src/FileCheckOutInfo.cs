namespace WelvoNor
{
    public class FileCheckoutInfo
    {
        public string Token { get; set; }                       // only used for WebDav
        public string Owner { get; set; }                       // UserName/ClientName on HTTP and could be ClientName/Process on Azure
        // createdby is who is creating something with the file
        public string CreatedBy { get; set; }       
        public bool LockedByMe { get; set; }
        /// <summary>
        /// Locked depends only on a non-empty Token. When Token is empty, LockedByAnotherUser is
        /// false whatever LockedByMe says.
        /// </summary>
        public bool Locked { get { return !string.IsNullOrEmpty(Token); }  }
        public bool LockedByAnotherUser { get { return Locked && !LockedByMe;  } }
        public int Timeout { get; set; }                        // in seconds
        public string ServerFileId { get; set; }                // server object Id

        public FileCheckoutInfo()
        {
            Token = string.Empty;
            Owner = string.Empty;
            CreatedBy = string.Empty;
            LockedByMe = false;
            ServerFileId = string.Empty;
        }
        /// <summary>
        /// Shallow copy. Every member is a string or a value type, so the copy and the original
        /// share nothing that can change.
        /// </summary>
        public FileCheckoutInfo Clone()
        {
            return (FileCheckoutInfo)this.MemberwiseClone();
        }
        /// <summary>
        /// Timeout is left as is, the same as in the constructor.
        /// </summary>
        public void Reset()
        {
            Token = string.Empty;
            Owner = string.Empty;
            CreatedBy = string.Empty;
            LockedByMe = false;
            ServerFileId = string.Empty;
        }
    }
}
