/*
 * Exception type offering message and parameterless constructors and nothing beyond base
 * Exception.
 */
using System;

public class InvalidTestDataException : Exception
{
    public InvalidTestDataException(string message) : base(message) { }
    public InvalidTestDataException() { }
}
