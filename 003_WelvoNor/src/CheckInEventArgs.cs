namespace WelvoNor;

public delegate void OnCheckInHandler(CheckInEventArgs args);
/// <summary>
/// The check-out handler reuses CheckInEventArgs, so both events share one argument type.
/// </summary>
public delegate void OnCheckOutHandler(CheckInEventArgs args);
