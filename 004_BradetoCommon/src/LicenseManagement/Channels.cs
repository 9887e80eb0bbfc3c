namespace Bradeto.Common.LicenseManagement
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Holds the sales channel id constants and the list of channels known at run time.
    /// </summary>
    public static class Channels
    {
        //
        // Summary:
        //     Encapsulates a constant set of Channel Id values for minimum values and typical
        //     values.
        public struct CHANNEL_ID
        {
            //
            // Summary:
            //     Internal.
            public const int INTERNAL = 100;

            //
            // Summary:
            //     Represents the minimum Channel value for direct sales.  Typically 10100  101 is
            //     a company sale.  101+100n is distributer or reseller sales.Returns 101.
            public const int DIRECT = 101;

            //
            // Summary:
            //     Represents the hard coded channel value for orders from FastSpring. Currently
            //     the hard-coded value is 99 but rcod 9 has been deprecated so do not use this
            //     channel
            public const int FASTSPRING = 99;

            //
            // Summary:
            //     Represents the hard coded channel value for orders from FastSpring.
            public const string sFASTSPRING = "FastSpring";

            /// <summary>
            /// A fixed channel id for Stripe orders, used alongside its name in sSTRIPE.
            /// </summary>
            public const int STRIPE = 768;

            public const string sSTRIPE = "Stripe";
            //
            // Summary:
            //     Represents the minimum Channel value for reseller sales.  Some LA API methods
            //     do not support channel values less that MIN_RESELLER
            public const int MIN_RESELLER = 102;
        }

        /// <summary>
        /// A shared static list that starts empty and can be replaced by any caller.
        /// </summary>
        public static List<Channel> ChannelList
        {
            get;
            set;
        } = new List<Channel>();
    }
}
