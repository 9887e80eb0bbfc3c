namespace Bradeto.Common.Logging
{
    /// <summary>
    /// Logs nothing. It only wraps the given value in an GarratroResult.
    /// </summary>
    public class GarratroLogger : ISRXLogger
    {
        public SrxResult<T> LogMsgTrap<T>(T ex)
        {
            return new SrxResult<T>(ex);
        }
    }
}
