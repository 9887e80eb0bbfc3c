/*
 * Converts sale types between numeric ids and one-character codes by searching the static
 * SaleTypeList linearly, where id 99 with code "-" is the Unknown entry.
 */
using System.Linq;

namespace Bradeto.Common.LicenseManagement;

using Bradeto.Common.Extensions;

/// <summary>
/// Properties for sale types and converting to char or int representation and back. Includes list of sale types.
/// </summary>
public class GarratroSaleTypePoco(int saleTypeId, string saleTypeCode, string saleTypeDesc)
{
    public int Id { get; set; } = saleTypeId;
    public string Code { get; set; } = saleTypeCode;
    public string Desc { get; set; } = saleTypeDesc;

    public static char IdToCharType(int saleTypeId)
    {
        var value = SaleTypeList.Where(q => q.Id == saleTypeId).FirstOrDefault();
        if (value != null)
        {
            // Only the first character of Code is returned, for example id 3 gives 'U'.
            return value.Code[0];
        }

        return '-';
    }

    public static int CharTypeToId(char cSaleType)
    {
        // Both sides are upper-cased, so 'n' and 'N' both give 1.
        var value = SaleTypeList.Where(q => q.Code.ToUpper() == $"{cSaleType}".ToUpper()).FirstOrDefault();
        if (value != null)
        {
            return value.Id;
        }

        // An unmatched character returns 99, the Unknown entry's id, as does '-' itself.
        return 99;
    }

    public static List<GarratroSaleTypePoco> SaleTypeList =
    [
        new GarratroSaleTypePoco(0, "C", "Complimentary"),
        new GarratroSaleTypePoco(1, "N", "New License"),
        new GarratroSaleTypePoco(2, "T", "Trial"),
        new GarratroSaleTypePoco(3, "U", "M&S Renewal"),
        new GarratroSaleTypePoco(4, "S", "Subscription"),
        new GarratroSaleTypePoco(99, "-", "Unknown")
    ];
}
