using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib
{
    /// <summary>
    /// This exception adapter created for unsupported values.
    /// Basically it turns an ArgumentOutOfRangeException into a StreamDecodingException.
    /// </summary>
    [Serializable]
    public class ValueOutOfRangeException : StreamDecodingException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueOutOfRangeException"/> class.
        /// </summary>
        /// <param name="nameOfValue">Name of the value that is out of range.</param>
        public ValueOutOfRangeException(string nameOfValue)
            : base(nameOfValue + " out of range")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueOutOfRangeException"/> class.
        /// </summary>
        /// <param name="nameOfValue">Name of the value that is out of range.</param>
        /// <param name="value">The value.</param>
        /// <param name="maxValue">Maximum allowed value.</param>
        /// <param name="minValue">Minimum allowed value.</param>
        public ValueOutOfRangeException(string nameOfValue, long value, long maxValue, long minValue = 0)
            : this(nameOfValue, value.ToString(), maxValue.ToString(), minValue.ToString())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueOutOfRangeException"/> class.
        /// </summary>
        /// <param name="nameOfValue">Name of the value that is out of range.</param>
        /// <param name="value">The value.</param>
        /// <param name="maxValue">Maximum allowed value.</param>
        /// <param name="minValue">Minimum allowed value.</param>
        public ValueOutOfRangeException(string nameOfValue, string value, string maxValue, string minValue = "0")
            : base(string.Concat(nameOfValue, " out of range: ", value, ", should be ", minValue, "..", maxValue))
        {
        }

        /// <summary>
        /// Private, so every public construction names the offending value. Example: ("level", 12,
        /// 9, 1) gives "level out of range: 12, should be 1..9". Note that the maximum comes before
        /// the minimum in the arguments. Without a minimum the range reads "0..max".
        /// </summary>
        private ValueOutOfRangeException()
        {
        }

        /// <summary>
        /// Also private, so callers cannot wrap another exception. They can only give a value name,
        /// or a value with its bounds, as longs or as strings.
        /// </summary>
        private ValueOutOfRangeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueOutOfRangeException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo">SerializationInfo</see>
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext">StreamingContext</see>
        /// that contains contextual information about the source or destination.
        /// </param>
        protected ValueOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
