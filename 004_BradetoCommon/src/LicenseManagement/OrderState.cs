/*
 * Order-state codes as nested types, each pairing a ushort Id with a display Desc. The outer
 * struct holds no data and only groups the constants. The Ids used are 0, 1, 2, 4, 5 and 6.
 */
namespace Bradeto.Common.LicenseManagement
{
    public struct OrderState
    {
        public static class Crack
        {
            public const ushort Id = 4;
            public const string Desc = "Crack/Fraud";
        }

        
        /// <summary>
        /// Declared as a struct, not a static class, but it also holds only constants and is read
        /// the same way, as OrderState.EndOfLife.Id.
        /// </summary>
        public struct EndOfLife
        {
            public const ushort Id = 6;
            public const string Desc = "End of Life";
        }

        public static class Normal
        {
            public const ushort Id = 1;
            public const string Desc = "Normal/Active";
        }

        
        public static class RefundedReturnedRevoked
        {
            public const ushort Id = 2;
            public const string Desc = "Refunded/Returned/Revoked";
        }

        
        public struct Suspended
        {
            public const ushort Id = 5;
            public const string Desc = "Suspended";
        }

        public static class Unknown
        {
            public const ushort Id = 0;
            public const string Desc = "Unknown/Deleted";
        }
    }
}
