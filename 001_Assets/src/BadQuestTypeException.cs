/*
 * Exception type offering message and parameterless constructors, with no extra state or members.
 */
using System;

public class BadQuestTypeException : Exception
{
    public BadQuestTypeException(string message) : base(message) { }
    public BadQuestTypeException() { }
}
