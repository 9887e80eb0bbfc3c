/*
 * Order-type codes as nested static classes, each with a ushort Id and a Desc text, read as
 * OrderType.Trial_License.Id. The Ids are 0, 1, 2, 5 and 7, so they are not contiguous.
 */
namespace Bradeto.Common.LicenseManagement
{
    public struct OrderType
    {
        public static class Comp_License
        {
            public const ushort Id = 1;
            public const string Desc = "Complimentary License";
        }

        public static class Inventory_License
        {
            public const ushort Id = 7;
            public const string Desc = "Inventory/Stock License";
        }

        public static class Normal_License
        {
            public const ushort Id = 2;
            public const string Desc = "Normal Licnese";
        }

        public static class Trial_License
        {
            public const ushort Id = 5;
            public const string Desc = "Trial License";
        }

        public static class Unknown
        {
            public const ushort Id = 0;
            public const string Desc = "Unknown";
        }
    }
}
