namespace Bradeto.Common.LicenseManagement.Api
{
    /// <summary>
    /// Define all the activation result codes that were introduced previously in LicensAdm.exe
	/// This is the new standardize result code that has converted enums to typed enums
	/// as well as introducing new activation codes for clients.
    /// </summary>
    public enum SrxApiActivationResultCode
    {
        /// <summary>
        /// Listed out of numeric order. NothingDone is 99 here but 1 in SrxLicenseApiResultCode, so
        /// a plain cast between the two enums maps it wrongly.
        /// </summary>
        Success = 0,            // Licensing succeeded
        /// <summary>
        /// SuccessWithInfo exists only in this enum and has the value NothingDone has in the other
        /// one.
        /// </summary>
        SuccessWithInfo = 1,    // Licensing has succeeded with availbale info to be reported
        NothingDone = 99,       // Nothing processed, all bypassed

        //Licensing failure codes
        UnexpectedFailure = 2,
        BadActCode = 2211,
        Refunded = 2212,
        CrackFraud = 2213,
        Suspended = 2214,
        RegCodeNotFound = 2215,
        TooManyForLicense = 2216,
        ActHttpOpen = 2251,
        ActReqOpen = 2252,
        DBUpdateFail = 20225,
        BadRegCodeLen = 20208,
        ProductAtEOL = 20209,
        // client added
        Other = 65535
    }

}
