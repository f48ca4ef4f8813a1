// Stand-in for the Unity engine: the engine's exception types.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base is Exception; Unity's is SystemException.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
        public MissingReferenceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
