namespace Bradeto.Common.LicenseManagement
{
    /// <summary>
    /// SrxLicenseApiResultCode
    /// Define all the activation result codes that were introduced previously in LicensAdm.exe
    /// </summary>
    public enum SrxLicenseApiResultCode
    {
        /// <summary>
        /// Failure codes match SrxApiActivationResultCode, but NothingDone is 1 here and there is
        /// no SuccessWithInfo.
        /// </summary>
        Success = 0,            // Licensing succeeded
        NothingDone = 1,            // Nothing processed, all bypassed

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
