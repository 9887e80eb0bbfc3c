namespace Bradeto.Common.LicenseManagement;

/// <summary>
/// Class to represent RegCode for use in classes like Activation
/// </summary>
public class GarratroRegCodePoco
{
    /// <summary>
    /// Expected length of a registration code string; the constructor below does not enforce it.
    /// </summary>
    public const int REGCODE_LENGTH = 30;

    /// <summary>
    /// The regCode string
    /// </summary>
    public string RegCode { get; set; }

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="regCode"></param>
    public GarratroRegCodePoco(string regCode = "")
    {
        // Stored as given, with no length or format check.
        RegCode = regCode;
    }
    #endregion
}
