/*
 * Sale types as nested structs, each with a numeric Id, a one-letter Code and a Desc. The Code is
 * not always the first letter of the name: Renewal uses U.
 */
namespace Bradeto.Common.LicenseManagement
{
    public struct SaleType
    {
        /// <summary>
        /// Id is ushort here and in Unknown, but int in the other three types.
        /// </summary>
        public struct Complimentary
        {
            public const ushort Id = 0;
            public const string Code = "C";
            public const string Desc = "Complimentary";
        }

        public struct New
        {
            public const int Id = 1;
            public const string Code = "N";
            public const string Desc = "New License";
        }

        public struct Renewal
        {
            public const int Id = 3;
            public const string Code = "U";
            public const string Desc = "M&S Renewal";
        }

        public struct Subscription
        {
            public const int Id = 4;
            public const string Code = "S";
            public const string Desc = "Subscription";
        }

        public struct Trial
        {
            public const int Id = 2;
            public const string Code = "T";
            public const string Desc = "Trial";
        }

        /// <summary>
        /// Id 99 and Code dash lie outside the 0 to 4 range and letters used by the other types.
        /// </summary>
        public struct Unknown
        {
            public const ushort Id = 99;
            public const string Code = "-";
            public const string Desc = "Unknown";
        }
    }
}
