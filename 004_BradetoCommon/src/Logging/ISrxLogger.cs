/*
 * Logger contract: LogMsgTrap accepts a value of any type T and returns SrxResult<T>.
 */
namespace Bradeto.Common.Logging
{
    public interface ISRXLogger
    {
        SrxResult<T> LogMsgTrap<T>(T ex);
    }
}
