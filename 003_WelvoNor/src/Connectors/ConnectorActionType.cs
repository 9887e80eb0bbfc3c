/*
 * File and directory action kinds numbered implicitly from 0 in declaration order, so inserting a
 * member renumbers every later one.
 */
namespace WelvoNor.Connectors;

public enum ConnectorActionType
{
    FileRenamed,
    FileUploaded,
    FileDeleted,
    FileDownloaded,
    FileAttributesChanged,
    DirectoryCreated,
    DirectoryDeleted,
    FileCheckedOut,
    FileCheckedIn
}
