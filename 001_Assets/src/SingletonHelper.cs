using System;
using UnityEngine;

public static class SingletonHelper
{
    //Method for helping singleton to set instance properly. Avoiding coroutine usage for waiting of Awake's call
    public static bool TrySetInstance<S, I>(S instanceRef, I callerInstance, Action<I> instanceSetter)
        where I : MonoBehaviour, S
    {
        // The first caller becomes the instance; later callers are destroyed unless
        // PreloaderContent.outOfAccount is set.
        if (instanceRef == null)
        {
            instanceSetter(callerInstance);
            return true;
        }

        Debug.LogError("More than 1 Instance of Singleton!");

        if (!PreloaderContent.outOfAccount)
        {
            UnityEngine.Object.Destroy(callerInstance.gameObject);
            return false;
        }
        // With outOfAccount set, the later instance replaces the earlier one.
        instanceSetter(callerInstance);
        return true;
    }
}
