namespace WelvoNor;

public delegate void OnCheckInHandler(CheckInEventArgs args);
/// <summary>
/// The check-out handler reuses CheckInEventArgs, so both events share one argument type.
/// </summary>
public delegate void OnCheckOutHandler(CheckInEventArgs args);

/// <summary>
/// A file checked out or in on the server, with its lock token; also kept in the cache database
/// until the check-in succeeds.
/// </summary>
public class CheckInEventArgs
{
    public string FileSpec { get; set; }
    public string ServerFileId { get; set; }
    public string LockToken { get; set; }
    public DateTime TimeOfCheckIn { get; set; }
    public int CheckInAttempts { get; set; }

    public CheckInEventArgs Clone()
    {
        return (CheckInEventArgs)MemberwiseClone();
    }
}
