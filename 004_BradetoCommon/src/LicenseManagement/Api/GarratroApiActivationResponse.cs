/*
 * Activation reply that adds optional lists of per-regcode results and entitlements to the shared
 * API result fields.
 */
using Bradeto.Common.LicenseManagement.Entitlements;
using System.Collections.Generic;

namespace Bradeto.Common.LicenseManagement.Api;

public class GarratroApiActivationResponse : GarratroApiResponse
{
    public List<GarratroApiRegCodeResponse>? RegCodes {  get; set; }
    public List<GarratroEntitlementPoco>? Entitlements {  get; set; }
}
