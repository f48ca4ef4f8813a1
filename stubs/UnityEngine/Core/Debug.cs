// Stand-in for the Unity engine: Debug and its logger; messages go to the console and to Application.logMessageReceived.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
    }

    // Writes to the console and reports each message to Application's log events.
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, message, new StackTrace(2, true).ToString());
        }

        public void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, string message, string stackTrace)
        {
            if (type == LogType.Log) Console.Out.WriteLine(message);
            else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + message
                                          + (type == LogType.Exception ? Environment.NewLine + stackTrace : ""));
            Application.ReportLog(message, stackTrace, type);
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        // Exceptions always pass; otherwise a type passes when it is as severe as the filter or more (Error is the most severe).
        public bool IsLogTypeAllowed(LogType logType) => logEnabled && (logType == LogType.Exception || logType <= filterLogType);

        private static string Text(object message) => message == null ? "Null" : message.ToString();

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Text(message));
        }

        public void Log(LogType logType, object message, Object context)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", Text(message));
        }

        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag + ": " + Text(message));
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag + ": " + Text(message));
        public void LogError(string tag, object message) => Log(LogType.Error, tag + ": " + Text(message));

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args);
        }

        public void LogFormat(LogType logType, string format, params object[] args) => LogFormat(logType, null, format, args);

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled) logHandler.LogException(exception, context);
        }

        public void LogException(Exception exception) => LogException(exception, null);
    }

    public static class Debug
    {
        private static readonly ILogger s_Logger = new Logger(new ConsoleLogHandler());

        public static ILogger unityLogger => s_Logger;
        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => ((Logger)s_Logger).Log(LogType.Log, message, context);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => ((Logger)s_Logger).Log(LogType.Warning, message, context);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => ((Logger)s_Logger).Log(LogType.Error, message, context);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);

        private static readonly ConcurrentQueue<(string, string, LogType)> s_MainThreadLogs = new ConcurrentQueue<(string, string, LogType)>();

        // Messages logged off the main thread reach Application.logMessageReceived at the next frame.
        internal static void QueueForMainThread(string message, string stackTrace, LogType type) => s_MainThreadLogs.Enqueue((message, stackTrace, type));

        internal static void FlushMainThreadLogs()
        {
            while (s_MainThreadLogs.TryDequeue(out var log)) Application.RaiseLogMessage(log.Item1, log.Item2, log.Item3);
        }
    }
}
