/*
 * Singleton wrapper around an FFmpeg webcam recorder component. The component's state shows
 * whether a new capture may start or one is running, and start, stop and cancel calls are passed
 * on to it.
 */
using System;
using FFmpegUnityBind2;
using FFmpegUnityBind2.Components;
using UnityEngine;

public class WebcamRecorder : MonoBehaviour
{
    [SerializeField] FFmpegRECforWebcam fFmpegRec;
    private IFFmpegCallbacksHandler[] Handlers { get; set; }
    public static WebcamRecorder Instance { get; private set; }
    public bool CanStartCapturing => fFmpegRec.State == FFmpegRECState.Idle;
    public bool IsCapturingNow => fFmpegRec.State == FFmpegRECState.Capturing;

    private void Awake()
    {
        SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
    }
    
    public void StartCapturing(WebCamTexture webCamTexture, Action onFinish, bool audio = true)
    {
        // Records with the microphone as the audio source, passing on the webcam texture, the
        // finish callback and the Handlers array.
        fFmpegRec.StartREC(FFmpegUnityBind2.Components.RecAudioSource.Mic, webCamTexture, onFinish, Handlers);
    }

    public void StopCapturing(bool audio = true)
    {
        fFmpegRec.StopREC();
    }

    public void CancelCapturing()
    {
        fFmpegRec.Cancel();
    }
}
