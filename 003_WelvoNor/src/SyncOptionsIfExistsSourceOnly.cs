using System.Linq;

namespace WelvoNor
{
    /// <summary>
    /// Options for deciding what to do when a file/folder exists in SourceRoot but not in DestinationRoot.
    /// </summary>
    public enum SyncOptionsIfExistsSourceOnly
    {
        /// <summary>
        /// Do nothing.
        /// </summary>
        DoNothing,

        /// <summary>
        /// Copy the file/folder from the SourceRoot to the DestinationRoot.
        /// </summary>
        CopyFromSourceToDest,

        /// <summary>
        /// Delete the file/folder from the SourceRoot.
        /// </summary>
        DeleteFromSource
    }
}
