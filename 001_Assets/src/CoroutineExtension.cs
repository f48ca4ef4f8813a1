/*
 * Helpers that stop, restart or defer Unity coroutines on a given MonoBehaviour.
 * CancelAndResetLink always returns null, so the caller can clear its stored handle in the same
 * assignment. Restart builds on it by stopping the old coroutine before starting the new one.
 */
using System;
using System.Collections;
using UnityEngine;

public static class CoroutineExtension
{
    /// <summary>
    /// Typical Usage: myCoroutine = myCoroutine.CancelAndResetLink(this);
    /// </summary>
    public static Coroutine CancelAndResetLink(this Coroutine coroutine, MonoBehaviour monoBehaviour)
    {
        if (coroutine == null)
            return null;
        if (monoBehaviour == null)
            throw new ArgumentNullException("Argument monoBehaviour can't be null");

        monoBehaviour.StopCoroutine(coroutine);
        return null;
    }

    /// <summary>
    /// Typical Usage: myCoroutine = myCoroutine.Restart(this, MyCoroutineMethod());
    /// </summary>
    public static Coroutine Restart(this Coroutine coroutine, MonoBehaviour monoBehaviour, IEnumerator enumerator)
    {
        // The null return is discarded here, and a null coroutine just skips the stop.
        coroutine.CancelAndResetLink(monoBehaviour);
        return monoBehaviour.StartCoroutine(enumerator);
    }

    public static Coroutine StartAfterFrame(Action action, MonoBehaviour monoBehaviour)
    {
        if (monoBehaviour == null)
            throw new ArgumentNullException("Argument monoBehaviour can't be null");

        return monoBehaviour.StartCoroutine(new IEnumeratorTemp().Do(action));
    }

    private class IEnumeratorTemp
    {
        public IEnumerator Do(Action action)
        {
            // The action runs once, after the current frame finishes rendering.
            yield return new WaitForEndOfFrame();
            action.Invoke();
        }
    }
}
