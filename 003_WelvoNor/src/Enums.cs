using System.Reflection.Emit;

namespace WelvoNor
{
    /// <summary>
    /// FTP SSL modes
    /// </summary>
    public enum FtpSSLMode
    {
        sslNone,
        sslExplicit,
        sslImplicit,
        None = sslNone, ExplicitTls = sslExplicit, ImplicitTls = sslImplicit
    }

    /// <summary>
    /// How to transfer files in a job
    /// </summary>
    public enum JobTransferMode
    {
        /// <summary>
        /// Always copies, CopyIfNewer copies only newer files, and CopyIfDoesntExist copies only
        /// when the target is missing.
        /// </summary>
        Always,
        CopyIfNewer,
        CopyIfDoesntExist,
    }

    /// <summary>
    /// Specifies the type of connector to use in a Job for the source and destination
    /// </summary>
    public enum JobConnectorType
    {
        Local,
        Connection,
    }

    /// <summary>
    /// Specifies how a job runs.
    /// </summary>
    public enum JobScheduleType
    {
        Schedule,
        Onstartup,
        OnLogon,
        AtStartup = Onstartup, AtLogon = OnLogon
    }

    /// <summary>
    /// Specifies the schedule for a job
    /// </summary>
    public enum JobScheduleRun
    {
        Once,
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// The type of monthly schedule
    /// </summary>
    public enum JobScheduleMonthlyType
    {
        Days,
        OnFirstSecond,
        DayOfMonth = Days, NthDayOfWeek = OnFirstSecond
    }
    
    /// <summary>
    /// The interface all DB Reader classes implement. ToObject returns the object for the current 
    /// row. The reader is expected to handle all the necesssary type conversions for the DB object to 
    /// the  concerete object referenced  by the Reader
    /// </summary>
    /// <typeparam name="R">The object type returned by ToObject</typeparam>
    public interface IReaderToObject<out R>
    {
        /// <summary>
        /// Builds one object from the reader's current row. Moving to the next row is left to the
        /// caller.
        /// </summary>
        R ObjectFromRow(System.Data.Common.DbDataReader reader);
    }

    /// <summary>
    /// Specifies what the Expire Time is measured in
    /// </summary>
    public enum ExpireTimeUnits
    {
        /// <summary>
        /// The unit for expire-time values, given as seconds, minutes or hours.
        /// </summary>
        expireSeconds, expireMinutes, expireHours
    };

    /// <summary>
    /// This specifies the type of database connection to use for Jobs
    /// </summary>
    public enum DbConnetionType
    {
        /// <summary>
        /// SQLite is the only kind of job database connection.
        /// </summary>
        Sqlite
    };
}
