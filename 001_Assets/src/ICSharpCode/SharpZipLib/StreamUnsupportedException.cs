using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// Indicates that an input stream is valid on the first sight, but some later part of it is
    /// structured in a way that is either internally inconsistent or unsupported by the decoder.
    /// </summary>
    [Serializable]
    public class StreamUnsupportedException : StreamDecodingException
    {
        /// <summary>
        /// This is the default text for the parameterless constructor. It goes through the base
        /// message constructor, so StreamDecodingException's own default never appears here. Being
        /// private, it hides the base constant of the same name rather than replacing it, and
        /// editing either text affects only its own class.
        /// </summary>
        private const string GenericMessage = "Input stream is in a unsupported format";

        /// <summary>
        /// Creates a new StreamUnsupportedException with a default description
        /// </summary>
        public StreamUnsupportedException()
            : base(GenericMessage)
        {
        }

        /// <summary>
        /// Creates a new StreamUnsupportedException with its description set to message.
        /// </summary>
        /// <param name="message">The description for this exception</param>
        public StreamUnsupportedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new StreamUnsupportedException with its description set to message
        /// and innerException as its inner exception
        /// </summary>
        /// <param name="message">The description for this exception</param>
        /// <param name="innerException">The inner exception</param>
        public StreamUnsupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamUnsupportedException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext">StreamingContext</see>
        /// that contains contextual information about the source or destination.
        /// </param>
        protected StreamUnsupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
