using System;
using Bradeto.Common.Extensions;

namespace Bradeto.Common.LicenseManagement.Entitlements;

/// <summary>
/// Product entitlements class like PGP
/// </summary>
public class GarratroEntitlementsBase
{
    /// <summary>
    /// Does the product have entitlement for ICAP
    /// </summary>
    public Boolean Antivirus { get; set; }

    /// <summary>
    /// Does the product have entitlement for PGP
    /// </summary>
    public Boolean Encryption { get; set; }

    /// <summary>
    /// Does the product have entitlement for FIPS mode
    /// </summary>
    public Boolean FIPS { get; set; }

    /// <summary>
    /// Does the product have entitlement for WebDAV functionality
    /// </summary>
    public Boolean WebDAV { get; set; }

    /// <summary>
    /// Does the product have entitlement multi-version SFTP functionality
    /// </summary>
    public Boolean SFTP { get; set; }
}
