using Bradeto.Common.Extensions;
using Bradeto.Common.LicenseManagement;

namespace Bradeto.Common.LicenseManagement.Entitlements;

#region Entitlement Defaults
/// <summary>
/// Entitlements defaults
/// </summary>
public static class Const
{
    /// <summary>
    /// These are shared mutable instances, so a change to one is seen by every user of it.
    /// </summary>
    public static GarratroEntitlementPoco Encryption = new(Modules.Mod_PGP);
    public static GarratroEntitlementPoco FileSharing = new(Modules.Mod_FSC);
    /// <summary>
    /// FIPS is built from the same module as FileSharing, so the two share an Id, Name and Desc.
    /// </summary>
    public static GarratroEntitlementPoco FIPS = new(Modules.Mod_FSC);
    public static GarratroEntitlementPoco StatsTrack = new(Modules.Mod_ARM);
    public static GarratroEntitlementPoco Enterprise = new(Modules.Mod_MftEnt);
    public static GarratroEntitlementPoco EDI = new(Modules.Mod_EDI);
    public static GarratroEntitlementPoco NEO = new(Modules.Mod_NEO);
    public static GarratroEntitlementPoco AntiVirus = new(Modules.Mod_ICAP);
    public static GarratroEntitlementPoco Syslog = new(Modules.Mod_SLS);
}
#endregion

/// <summary>
/// Defaults for GARRATRO product entitlement
/// </summary>
public class GarratroEntitlementPoco()
{
    /// <summary>
    /// Id of entitlement type or module
    /// </summary>
    public int Id { get; set; } = default;

    /// <summary>
    /// Name of entitlement type or module
    /// </summary>
    public string Name { get; set; } = "";

    /// <summary>
    /// Desc of entitlement type or module
    /// </summary>
    public string Desc { get; set; } = "";

    /// <summary>
    /// Is entitlement enabled or not
    /// </summary>
    public bool Enabled { get; set; } = default;

    /// <summary>
    /// Set phone home required value
    /// </summary>
    public bool PhoneHomeReqd { get; set; } = default;

    /// <summary>
    /// The suggested interval for doing phone home, this is the Grace period time in days or it is the amount of time that we are allowing the software to run.
    /// </summary>
    public int PhoneHomeIntvl { get; set; } = 30;

    /// <summary>
    /// Compute and update the current status, method of computation is driven by a mod's ContinuousCheck. When no ContinousCheck, the mod is activated; if
    /// it has a ContinuousCheck, it is computed.
    /// </summary>
    public int ActStatus { get; set; }

    /// <summary>
    /// Entitlement start date
    /// </summary>
    public DateOnly? StartDate { get; set; }

    /// <summary>
    /// Entitlement enddate
    /// </summary>
    public DateOnly? EndDate { get; set; }

    /// <summary>
    /// Seats size for entitlement
    /// </summary>
    public int? Seats { get; set; }

    public GarratroEntitlementPoco(int id, string name, string desc, bool enabled = false) : this()
    {
        Id = id;
        Name = name;
        Desc = desc;
        Enabled = enabled;
    }

    /// <summary>
    /// Enabled, seats and dates keep their defaults; only the identity comes from the module.
    /// </summary>
    public GarratroEntitlementPoco(GarratroModulePoco mod) : this()
    {
        Id = mod.Id;
        Name = mod.Code;
        Desc = mod.Desc;
    }

    /// <summary>
    /// Private default initializer
    /// </summary>
    private void _init()
    {
        // _init leaves PhoneHomeIntvl alone, so a value from an earlier call carries over unless a
        // branch below sets it.
        Id = 0;
        Name = null;
        Desc = null;
        Enabled = false;
        PhoneHomeReqd = false;
        StartDate = null;
        EndDate = null;
        Seats = 0;
    }//init()

    /// <summary>
    /// Update POCO from regcode
    /// </summary>
    public bool InitFrom(string regCode)
    {
        var rci = new GarratroRegCodeInfo(regCode);

        try
        {
            // The reset happens before the validity check, so an invalid code clears everything
            // and InitFrom returns false.
            _init();

            if (rci.IsValid)
            {
                if (rci.IsProductCode())
                {
                    // Product codes use ProductId as the Id; module and renewal codes use
                    // LicenseId.
                    Id = rci.ProductId;
                    Name = rci.ProductName;
                    Desc = rci.UxProductInfo();
                    Enabled = rci.IsValid;
                    PhoneHomeReqd = false;
                    StartDate = rci.RegistrationDate.NxDateOnly();
                    EndDate = rci.ExpirationDate.NxDateOnly();
                    Seats = rci.DefaultSeatCount();
                }
                else if (rci.IsModuleCode())
                {
                    Id = rci.LicenseId;
                    Name = rci.ProductName;
                    Desc = rci.UxProductInfo();
                    Enabled = rci.IsValid;
                    // Module and renewal codes require phone-home every 30 days; product codes do
                    // not.
                    PhoneHomeReqd = true;
                    PhoneHomeIntvl = 30;
                    StartDate = rci.RegistrationDate.NxDateOnly();
                    EndDate = rci.ExpirationDate.NxDateOnly();
                    Seats = rci.DefaultSeatCount();
                }
                else if (rci.IsRenewalCode())
                {
                    // Renewal codes leave Seats at 0 from _init.
                    Id = rci.LicenseId;
                    Name = rci.ProductName;
                    Desc = rci.UxProductInfo();
                    Enabled = rci.IsValid;
                    PhoneHomeReqd = true;
                    PhoneHomeIntvl = 30;
                    StartDate = rci.RegistrationDate.NxDateOnly();
                    EndDate = rci.ExpirationDate.NxDateOnly();
                }
            }

        }
        catch (Exception ex)
        {
            // Don't really care if this value doesn't init for some reason
            // Default it to zero, then re-eval later
        }

        // Success means a nonzero Id was set, so a code whose parsed id is 0 counts as failure.
        return (Id != 0);
    }//InitFrom()
}
