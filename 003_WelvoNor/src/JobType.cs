/*
 * Two job kinds, CopyMove with value 0 and Sync with value 1.
 */
namespace WelvoNor
{
    public enum JobType
    {
        CopyMove,
        Sync
    }
}
