using System.Linq;

namespace WelvoNor
{
    /// <summary>
    /// Transfer actions corresponding to a specific file
    /// </summary>
    public enum TransferAction
    {
        /// <summary>
        /// No action is needed for this file.
        /// </summary>
        Nothing,

        /// <summary>
        /// Upload this file from the source to the destination.
        /// </summary>
        Upload,

        /// <summary>
        /// Download this file from the destination to the source.
        /// </summary>
        Download,

        /// <summary>
        /// Create the folder at this path in the destination.
        /// </summary>
        CreateFolder,

        /// <summary>
        /// Delete this path from the source.
        /// </summary>
        DeleteFromSource,

        /// <summary>
        /// Delete this path from the destination.
        /// </summary>
        DeleteFromDestination
    }

    /// <summary>
    /// The zero value is Compare, not None, so an uninitialized ValidationMode means Compare.
    /// </summary>
    public enum ValidationMode
    {
        Compare,
        Expiration,
        /// <summary>
        /// None is 2, so a check against zero will not detect it.
        /// </summary>
        None
    }
}
