/*
 * Provides a static setup method whose body is empty, so calling it does nothing.
 */
namespace WelvoNor.Localize
{
    public static class Localize
    {
        public static void SetupApplication()
        {
        }
    }
}
