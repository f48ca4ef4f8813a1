/*
 * Exception type with message and parameterless constructors, adding no fields or methods.
 */
using System;

public class IllegalModeChangeException : Exception
{
    public IllegalModeChangeException(string message) : base(message) { }
    public IllegalModeChangeException() { }
}
