/*
 * Wraps a Unity log message and its stack trace. Only Log and Warning count as successful, so
 * Error, Assert and Exception set unsuccessful.
 */
using System;
using UnityEngine;

[Serializable]
public class LogDetails : SimpleEventDetails
{
    [SerializeField]
    internal string condition;

    [SerializeField]
    internal string stacktrace;

    public LogDetails(string condition, string stacktrace, LogType type)
    {
        this.condition = condition;
        this.stacktrace = stacktrace;
        unsuccessful = type != LogType.Log && type != LogType.Warning;
    }
}
