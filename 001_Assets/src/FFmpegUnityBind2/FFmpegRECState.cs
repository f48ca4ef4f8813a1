using UnityEngine;


namespace FFmpegUnityBind2
{
    public enum FFmpegRECState {
        Idle,           // No recording in progress.
        Capturing,      // Recording in progress.
        Processing,     // Recording has finished, transcoding in progress.
    }
}
