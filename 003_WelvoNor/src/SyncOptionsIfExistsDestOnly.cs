using System.Linq;

namespace WelvoNor
{
    /// <summary>
    /// Options for deciding what to do when a file/folder exists in DestinationRoot but not in SourceRoot.
    /// </summary>
    public enum SyncOptionsIfExistsDestOnly
    {
        /// <summary>
        /// Do nothing.
        /// </summary>
        DoNothing,

        /// <summary>
        /// Copy the file/folder from the DestinationRoot to the SourceRoot.
        /// </summary>
        CopyFromDestToSource,

        /// <summary>
        /// Delete the file/folder from the DestinationRoot.
        /// </summary>
        DeleteFromDest
    }
}
