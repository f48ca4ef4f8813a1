/*
 * Log handler component that, once awake, takes over Unity's logger. It prefixes every formatted
 * message with the local time to milliseconds, adding an error tag for errors, then passes it to
 * the handler that was active before. Exceptions are forwarded unchanged.
 */
using UnityEngine;
using System;

public class LogTimestamper : MonoBehaviour, ILogHandler
{
    /// <summary>
    /// Captured at construction, which happens before Awake installs this component, so it holds
    /// the earlier handler and forwarding does not loop back here.
    /// </summary>
    private readonly ILogHandler defaultHandler = Debug.unityLogger.logHandler;

    void Awake()
    {
        Debug.unityLogger.logHandler = this;
    }

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        string timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
        switch (logType)
        {
            case LogType.Error:
                defaultHandler.LogFormat(logType, context, $"[{timestamp}] [ERROR] " + format, args);
                break;
            default:
                defaultHandler.LogFormat(logType, context, $"[{timestamp}] " + format, args);
                break;
        }
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        defaultHandler.LogException(exception, context);
    }
}
