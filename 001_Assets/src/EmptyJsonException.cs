/*
 * Exception type with message and parameterless constructors and no further members.
 */
using System;

public class EmptyJsonException : Exception
{
    public EmptyJsonException(string message) : base(message) { }
    public EmptyJsonException() { }
}
