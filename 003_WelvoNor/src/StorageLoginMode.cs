/*
 * Two storage login modes, OAuth with value 0 and AccessKey with value 1.
 */
namespace WelvoNor
{
    public enum StorageLoginMode
    {
        OAuth,
        AccessKey
    }
}
