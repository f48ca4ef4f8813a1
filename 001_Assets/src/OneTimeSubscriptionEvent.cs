#nullable enable
using System;
using System.Collections.Generic;

/// <summary>
/// Each handler runs at most once per Add; Invoke calls all and then unsubscribes them.
/// </summary>
public class OneTimeSubscriptionEvent<THandler> where THandler : Delegate
{
    private readonly HashSet<THandler> handlers = new HashSet<THandler>();

    public void Add(THandler handler)
    {
        // The set ignores a duplicate delegate, so it will not run twice.
        handlers.Add(handler);
    }

    public void Remove(THandler handler)
    {
        handlers.Remove(handler);
    }

    /// <summary>
    /// The caller chooses how to call each handler, allowing any delegate signature.
    /// </summary>
    public void Invoke(Action<THandler> action)
    {
        var snapshot = new List<THandler>(handlers);

        // Cleared before the loop, so handlers added during it wait for the next Invoke.
        handlers.Clear();

        foreach (var handler in snapshot)
        {
            action(handler);
        }
    }
}
