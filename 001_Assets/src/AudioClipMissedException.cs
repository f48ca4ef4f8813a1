/*
 * Exception type with a message constructor and a parameterless one, adding nothing else.
 */
using System;

public class AudioClipMissedException : Exception
{
    public AudioClipMissedException(string message) : base(message) { }
    public AudioClipMissedException() { }
}
