/*
 * Translates an integer activation result into this program's error codes: zero becomes
 * SR_SUCCESS, eight listed values become specific license codes, and any other value becomes
 * SR_E_LICENSE_ACTIVATION_FAILED.
 */
using nsoftware.IPWorks;
using ZalneTec.ErrorHandling;

namespace ZalneTec.LicenseManagement
{
    public static class GarratroActivationResult
    {
        public static int MapActivationResultToSRError(int cisError)
        {
            // This starting value is never returned, since the default branch assigns a code for
            // every unlisted input.
            int retVal = GarratroErrorCodes.SR_E_OTHER;

            // For example, 2213 gives 7005 (SR_E_LICENSE_CRACKFRAUD), while 2217, or any negative
            // number, falls to the default and gives 7002.
            switch (cisError)
            {
                case 0:
                    retVal = GarratroErrorCodes.SR_SUCCESS;
                    break;
                case 2211:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_BADACTCODE;
                    break;
                case 2212:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_REFUNDED;
                    break;
                case 2213:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_CRACKFRAUD;
                    break;
                case 2214:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_SUSPENDED;
                    break;
                case 2215:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_REGCODENOTFOUND;
                    break;
                case 2216:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_TOOMANYFORLICENSE;
                    break;
                case 20225:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_DBUPDATEFAIL;
                    break;
                case 20208:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_BADREGCODELEN;
                    break;
                default:
                    retVal = GarratroErrorCodes.SR_E_LICENSE_ACTIVATION_FAILED;
                    break;
            }

            return retVal;
        }
    }
}
