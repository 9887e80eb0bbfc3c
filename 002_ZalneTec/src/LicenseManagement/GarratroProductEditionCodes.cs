namespace ZalneTec.LicenseManagement
{
    /// <summary>
    /// Product editions that take extra checks when a licence is validated.
    /// </summary>
    public enum GarratroProductEditionCodes
    {
        /// <summary>
        /// No file here gives this edition's licence id, and no catalogue holds a premium
        /// edition, so it carries an id that SrxRegCodeInfo.ParseRegCode never accepts.
        /// </summary>
        WebDriveDesktopPremium = -1
    }
}
