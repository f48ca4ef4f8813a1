using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class DebugExtension
{
    /// <summary>
    /// Show log in android console logcat
    /// </summary>
    public static void LogAndroidLogcat(string message)
    {
    }

    /// <summary>
    /// The colored prefix string is concatenated on every call.
    /// </summary>
    public static void LogWithAllocation(this string message)
    {
        Debug.Log("<color=#39EC1F>Отладка.</color>\n" + message);
    }
}
