using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// An exception for generic stream format and decoding errors, indicating a not further defined problem with the input stream.
    /// Possible possible subclassing provides hints on what was the real problem. Catching this type is a fallback, if extra
    /// errors should be provided, a subclass may be used.
    /// </summary>
    /// <remarks>
    /// Check if subclasses either have too generic problems as cause such that you cannot do anything extra, and if, then instantiate this instead.
    /// </remarks>
    [Serializable]
    public class StreamDecodingException : SharpZipBaseException
    {
        /// <summary>
        /// This text is used only by the parameterless constructor, so even a bare throw carries a
        /// readable message. It is private and not inherited: each subclass declares its own
        /// default and passes it through the message constructor. Catching this type also catches
        /// StreamUnsupportedException, UnexpectedEndOfStreamException and ValueOutOfRangeException,
        /// which all derive from it.
        /// </summary>
        private const string GenericMessage = "Input stream could not be decoded";

        /// <summary>
        /// Creates a new StreamDecodingException with a default description
        /// </summary>
        public StreamDecodingException()
            : base(GenericMessage)
        {
        }

        /// <summary>
        /// Creates a new StreamDecodingException with its description set to message.
        /// </summary>
        /// <param name="message">The description for this exception</param>
        public StreamDecodingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new StreamDecodingException with its description set to message
        /// and innerException as its inner exception
        /// </summary>
        /// <param name="message">The description for this exception</param>
        /// <param name="innerException">The inner exception</param>
        public StreamDecodingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamDecodingException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext">StreamingContext</see>
        /// that contains contextual information about the source or destination.
        /// </param>
        protected StreamDecodingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
