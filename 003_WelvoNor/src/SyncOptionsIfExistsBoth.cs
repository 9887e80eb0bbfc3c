using System.Linq;

namespace WelvoNor
{
    /// <summary>
    /// Options for deciding what to do when a file/folder exists in both SourceRoot and DestinationRoot.
    /// </summary>
    public enum SyncOptionsIfExistsBoth
    {
        /// <summary>
        /// Do nothing. Leave the file/folder the same in the DestinationRoot as it was originally.
        /// </summary>
        DoNothing,

        /// <summary>
        /// Copy the newer file/folder over the older file/folder, determined by the modified time/date.
        /// </summary>
        CopyNewerOverOlder,

        /// <summary>
        /// Forcibly, copy the file/folder from the SourceRoot over the file/folder in the DestinationRoot.
        /// </summary>
        CopyFromSourceToDest,

        /// <summary>
        /// Forcibly, copy the file/folder from the DestinationRoot over the file/folder in the SourceRoot.
        /// </summary>
        CopyFromDestToSource
    }
}
