/*
 * Base for animation controllers: each subclass defines how to stop, and CallBack runs the
 * assigned callback, clearing it afterwards unless a subclass sets nullCallback to false.
 */
using System;
using UnityEngine;

public abstract class AnimationManager : MonoBehaviour
{
    [SerializeField] protected Animator animationObject;
    public Action callback;
    protected bool nullCallback = true;

    public abstract void StopAnimation();

    public virtual void CallBack()
    {
        if (callback == null) return;
        callback();
        // With the default of true, each assigned callback runs at most once.
        if (nullCallback) callback = null;
    }
}
