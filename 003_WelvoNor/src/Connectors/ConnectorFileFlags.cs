/*
 * File flag values are powers of two, so several can be combined with bitwise OR; None is zero.
 */
namespace WelvoNor.Connectors;

public enum ConnectorFileFlags
{
    None = 0,
    IsSubSite = 1,
    IsSharedWithMe = 2,
    IsOneDriveDrive = 4,
    IsGoogleDoc = 8,
    IsSharedDrive = 16
}
