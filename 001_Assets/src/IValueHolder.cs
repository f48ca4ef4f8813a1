/*
 * Holds a float value that can be read directly or through a callback, with a flag named
 * IsInstantaneous.
 */
using System;
using System.Collections.Concurrent;

public interface IValueHolder
{
    float Value {  get; }

    void RetrieveValue (Action<float> callback);

    bool IsInstantaneous { get; }
}
