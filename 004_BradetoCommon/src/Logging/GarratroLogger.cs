namespace Bradeto.Common.Logging
{
    /// <summary>
    /// Logs nothing. It only wraps the given value in an GarratroResult.
    /// </summary>
    public class GarratroLogger : ISRXLogger
    {
        public GarratroResult<T> LogMsgTrap<T>(T ex)
        {
            return new GarratroResult<T>(ex);
        }
    }
}
