/*
 * Maps numeric order state ids to fixed descriptions, either for one id or as a list of
 * id/description pairs.
 */
using System.Collections.Generic;

namespace Bradeto.Common.LicenseManagement
{
    public static class GarratroOrderState
    {
        public static string OrderStateDescription(int iOrderStateId)
        {
            string asOrderStateDesc = "Unknown/Deleted";

            // Id 3 and every id not listed fall through to the same text as id 0; for example, 3
            // and -1 both return Unknown/Deleted.
            switch (iOrderStateId)
            {
                case 1:
                    asOrderStateDesc = "Normal/Active";
                    break;

                case 2:
                    asOrderStateDesc = "Refunded/Returned/Revoked";
                    break;

                case 4:
                    asOrderStateDesc = "Crack/Fraud";
                    break;

                case 5:
                    asOrderStateDesc = "Suspended";
                    break;

                case 6:
                    asOrderStateDesc = "End of Life";
                    break;

                case 0:
                default:
                    asOrderStateDesc = "Unknown/Deleted";
                    break;
            }
            return asOrderStateDesc;
        }

        /// <summary>
        /// Holds the same six pairs the switch returns, in ascending id order with no entry for 3,
        /// so adding a state means changing both places.
        /// </summary>
        public static List<KeyValuePair<int, string>> OrderStateListKVP = new()
        {
            new (0, "Unknown/Deleted"),
            new (1, "Normal/Active"),
            new (2, "Refunded/Returned/Revoked"),
            new (4, "Crack/Fraud"),
            new (5, "Suspended"),
            new (6, "End of Life")
        };
    }
}
