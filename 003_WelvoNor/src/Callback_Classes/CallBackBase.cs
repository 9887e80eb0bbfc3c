namespace WelvoNor.Callback_Classes
{
    /// <summary>
    /// This class serves as a foundation class for all callback classes.
    /// </summary>
    public class CallBackBase : System.IDisposable
    {
        /// <summary>
        /// Releases the instance; the base implementation does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
