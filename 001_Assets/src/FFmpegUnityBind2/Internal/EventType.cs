/*
 * Internal event kinds: Unknown as the default, then start, log, warning and error, then the
 * outcomes success, canceled and fail.
 */
using UnityEngine;
using FFmpegUnityBind2.Internal;

namespace FFmpegUnityBind2.Internal {
    internal enum EventType {
        Unknown,

        OnStart,
        OnLog,
        OnWarning,
        OnError,
        
        OnSuccess,
        OnCanceled,
        OnFail,
    }
}
