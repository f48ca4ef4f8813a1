/*
 * Exception type with message and parameterless constructors and no added members.
 */
using System;

public class PersistableInitException : Exception
{
    public PersistableInitException(string message) : base(message) { }
    public PersistableInitException() { }
}
