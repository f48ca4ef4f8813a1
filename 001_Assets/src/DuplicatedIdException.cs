/*
 * Exception type with message and parameterless constructors and no members of its own.
 */
using System;

public class DuplicatedIdException : Exception
{
    public DuplicatedIdException(string message) : base(message) { }
    public DuplicatedIdException() { }
}
