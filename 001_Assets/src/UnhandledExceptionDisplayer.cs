/*
 * Shows a red on-screen message for exceptions, either automatically for every exception-level log
 * entry while the component is enabled, or on request through ShowExceptionToUser. Both paths pass
 * identical arguments to LoadingProgress.
 */
using UnityEngine;

public class UnhandledExceptionDisplayer : MonoBehaviour
{
    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled or destroyed component
        // stops receiving log callbacks.
        Application.logMessageReceived += LogCallback;
    }

    private void LogCallback(string condition, string stackTrace, LogType type)
    {
        // Only LogType.Exception entries trigger the message, so plain errors and warnings are
        // ignored.
        if (type == LogType.Exception)
        {
            LoadingProgress.instance.RedProgramMessageShow("Исключение, проверьте лог: " + condition, null, 3f, false);
        }
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= LogCallback;
    }

    public static void ShowExceptionToUser(System.Exception exception)
    {
        LoadingProgress.instance.RedProgramMessageShow("Исключение, проверьте лог: " + exception.Message, null, 3f, false);
    }
}
