/*
 * Internal audio recorder: start it, then stop it with the path to save to.
 */
using FFmpegUnityBind2.Internal;
using UnityEngine;

namespace FFmpegUnityBind2.Components {
    internal interface IRecAudio {
        void StartRecording();
        void StopRecording(string savePath);
    }
}
