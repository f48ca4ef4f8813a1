using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// This exception is thrown on unexpected end of stream.
    /// </summary>
    [Serializable]
    public class UnexpectedEndOfStreamException : StreamDecodingException
    {
        /// <summary>
        /// This is the default text for the parameterless constructor, for input that stops before
        /// the decoder is done. It is passed through the base message constructor, so the base
        /// default is not used. Handlers that catch StreamDecodingException also receive this type.
        /// </summary>
        private const string GenericMessage = "Input stream ended unexpectedly";

        /// <summary>
        /// Creates a new UnexpectedEndOfStreamException with a default description. 
        /// </summary>
        public UnexpectedEndOfStreamException()
            : base(GenericMessage)
        {
        }

        /// <summary>
        /// Creates a new UnexpectedEndOfStreamException with the message set to message.
        /// </summary>
        /// <param name="message">The description for this exception.</param>
        public UnexpectedEndOfStreamException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new UnexpectedEndOfStreamException with the message set to message
        /// and innerException as its inner exception.
        /// </summary>
        /// <param name="message">The description for this exception.</param>
        /// <param name="innerException">The inner exception</param>
        public UnexpectedEndOfStreamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnexpectedEndOfStreamException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext">StreamingContext</see>
        /// that contains contextual information about the source or destination.
        /// </param>
        protected UnexpectedEndOfStreamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
