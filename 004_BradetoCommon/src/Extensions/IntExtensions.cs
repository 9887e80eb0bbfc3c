/*
 * Maps integer flags to booleans: 1 reads as true and enabled, 0 as false and disabled, and 2 as
 * inherited, so any other value makes every method here return false.
 */
namespace Bradeto.Common.Extensions
{
    public static class IntExtensions
    {
        public static bool NxIsTrue(this int i)
        {
            return i == 1;
        }
        public static bool NxIsFalse(this int i)
        {
            return i == 0;
        }

        public static bool NxIsEnabled(this int i)
        {
            return i == 1;
        }
        public static bool NxIsDisabled(this int i)
        {
            return i == 0;
        }
        public static bool NxIsInherited(this int i)
        {
            return i == 2;
        }
    }
}
