/*
 * Log levels numbered 1 to 4 from Errors up to Debug, so they can be compared as integers; no
 * member has the value 0.
 */
namespace WelvoNor;

public enum LogLevel
{
    Errors = 1,
    Info = 2,
    Verbose = 3,
    Debug = 4
}
