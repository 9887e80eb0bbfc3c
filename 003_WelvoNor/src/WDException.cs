using System;

#pragma warning disable CA1032

namespace WelvoNor
{
    /// <summary>
    /// Class representing exceptions thrown by WebDrive API router
    /// </summary>
    [Serializable]
    public class WDException : Exception
    {
        #region Construction

        /// <summary>
        /// Default constructror.
        /// </summary>
        public WDException()
        {
        }

        /// <summary>
        /// Construct from a message string.
        /// </summary>
        /// <param name="message"></param>
        public WDException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Construct from a message string and an existing exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public WDException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Construt from serialization info.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected WDException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
