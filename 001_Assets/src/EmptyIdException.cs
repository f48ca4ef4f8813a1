/*
 * Exception type with message and parameterless constructors, adding no state of its own.
 */
using System;

public class EmptyIdException : Exception
{
    public EmptyIdException(string message) : base(message) { }
    public EmptyIdException() { }
}
