/*
 * Two state flags, Valid as bit 0x01 and Stale as bit 0x02, so a state value can hold either or
 * both.
 */
namespace WelvoNor.CacheSystem
{
    public static class CacheState
    {
        public const int Valid = 0x01;
        public const int Stale = 0x02;
    }
}
