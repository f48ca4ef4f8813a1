using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// Indicates an ICSharpCode.SharpZipLib specific exception occurred.
    /// </summary>
    [Serializable]
    public class SharpZipBaseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SharpZipBaseException"/> class with a default error message.
        /// </summary>
        public SharpZipBaseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharpZipBaseException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        public SharpZipBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharpZipBaseException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="innerException">The inner exception</param>
        public SharpZipBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharpZipBaseException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext">StreamingContext</see>
        /// that contains contextual information about the source or destination.
        /// </param>
        protected SharpZipBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
