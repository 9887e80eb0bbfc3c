namespace WelvoNor
{
    /// <summary>
    /// Stores the auto-checkout state and lock information
    /// </summary>
    public class FileCheckoutInfo
    {
        public string Token { get; set; }
        public string Owner { get; set; }
        public string CreatedBy { get; set; }
        
        /// <summary>
        /// This allows the the file to be refreshed, i.e. you are extending the lock
        /// </summary>
        public bool   LockedByMe { get; set; }
        /// <summary>
        /// A lock exists whenever a token is present; there is no separate flag.
        /// </summary>
        public bool   Locked {  get { return !string.IsNullOrEmpty(Token); } }
        /// <summary>
        /// Any token not marked LockedByMe counts as another user's, including a default instance
        /// with a token set but LockedByMe left false.
        /// </summary>
        public bool LockedByAnotherUser { get => Locked && LockedByMe == false; }
        /// <summary>
        /// Not set by the constructor or Reset, so it stays at zero until assigned.
        /// </summary>
        public int    Timeout { get; set; }

        public string ServerFileId { get; set; }

        public FileCheckoutInfo() 
        {
            Token = string.Empty;
            Owner = string.Empty;
            CreatedBy = string.Empty;
            LockedByMe = false;
            
            ServerFileId = string.Empty;
        }

        public FileCheckoutInfo Clone()
        {
            // Shallow copy; every field is a string, bool or int, so the copy shares no mutable
            // state.
            return (FileCheckoutInfo)MemberwiseClone();
        }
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
