/*
 * Exception type with message and parameterless constructors and no extra state.
 */
using System;

public class TextAssetMissingException : Exception
{
    public TextAssetMissingException(string message) : base(message) { }
    public TextAssetMissingException() { }
}
