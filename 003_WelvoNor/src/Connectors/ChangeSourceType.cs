/*
 * Three change source kinds with implicit values 0 to 2, starting with ctUser.
 */
namespace WelvoNor.Connectors;

public enum ChangeSourceType
{
    ctUser,
    ctSharedWithMe,
    ctSharePointOnline
}
