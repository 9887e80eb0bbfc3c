namespace Bradeto.Common.LicenseManagement.Api
{
    /// <summary>
    /// SrxActivationState
    /// This is the typed enum class to wrap the legacy enum in response to the web service activation request
	/// ActivationState enums are located in LicensAdm.exe previously.
    /// </summary>
    public enum SrxActivationState
    {
        /// <summary>
        /// Unknown is 99, so a default-initialized state reads as Deactivated, not Unknown.
        /// </summary>
        Deactivated = 0,
        Activated = 1,
        Unknown = 99,
    }
}
