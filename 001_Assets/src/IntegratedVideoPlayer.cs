/*
 * Plays one video at a time in a window, with play/pause/stop, a timeline slider, a time label,
 * seeking while a button is held, and next/previous through a playlist. SetVideo or
 * SetAndShowVideo loads a clip and its playlist, ShowVideoWindow starts playback, and
 * HideVideoWindow stops it and clears the registered callbacks. The player's frameReady event
 * keeps the slider and the "mm:ss | mm:ss" label in step with playback. Its loopPointReached event
 * runs the afterPlayingVideo chain once per registration, so each play has to register it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UniRx.Async;

public class IntegratedVideoPlayer : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.Video.VideoPlayer videoPlayer = default;
    [SerializeField]
    private GameObject videoWindow = default;

    [SerializeField]
    private Button playVideo = default, stopVideo = default, pauseButton = default, nextVideo = default, prevVideo = default;

    [SerializeField]
    private VideoSlider timelineSlider = default;

    [SerializeField]
    private Text time = default;

    private Action<string> startPlayingVideo;
    /// <summary>
    /// Starts as an empty lambda so AfterFinish can call it before any caller adds a callback;
    /// HideVideoWindow sets it to null, and the next += rebuilds it.
    /// </summary>
    private Action afterPlayingVideo = () => { };

    public bool VideoIsPlaying => videoPlayer.isPlaying;
    /// <summary>
    /// frameCount is divided by a float frameRate, so this is a float in seconds: 300 frames at 30
    /// fps gives 10.
    /// </summary>
    public float Duration => videoPlayer.frameCount / videoPlayer.frameRate;
    public double Time => videoPlayer.time;
    /// <summary>
    /// The position as a 0..1 fraction for the slider: 2.5 s into a 10 s clip gives 0.25.
    /// </summary>
    public float NTime => (float)Time / Duration;
    public UnityEngine.Video.VideoPlayer VideoPlayer => videoPlayer;

    private List<string> currentPlayList = new List<string>();

    public string currentVideoFile { get; private set; }

    public string currentVideoPath => videoPlayer.url;
    public const string ABCOLUTE_PATH_PREFIX = "file:///";
    private const string ABCOLUTE_PATH_PREFIX_FOR_CHECK = "file:";


    void Awake()
    {
        // The slider reports a 0..1 value, and RewindToPercent turns it into a frame number.
        timelineSlider.SetData(new Action<float>(RewindToPercent));
        // frameReady fires only when sendFrameReadyEvents is on, and FrameReady is the only thing
        // that updates the slider and the time label.
        videoPlayer.sendFrameReadyEvents = true;
        videoPlayer.frameReady += FrameReady;
        AddAfterPlayVideo(OnVideoEnded);


    }


    public void SetVideo(string path, string fileName, List<string> playList)
    {
        if (path.Contains(ABCOLUTE_PATH_PREFIX_FOR_CHECK))
        {
            videoPlayer.url = path;
        }
        else
        {
            videoPlayer.url = ABCOLUTE_PATH_PREFIX + path;
        }

        currentVideoFile = fileName;
        currentPlayList = playList;
        videoPlayer.enabled = true;

        // Next and previous only make sense when the playlist has at least two entries.
        prevVideo.interactable = currentPlayList.Count > 1;
        nextVideo.interactable = currentPlayList.Count > 1;

        // The started handler is removed before it is added, so one notification is sent per start.
        videoPlayer.started -= OnVideoStarted;
        // The handler is attached only when a start listener is already linked, so
        // LinkToStartPlayingVideo must run before SetVideo for the listener to be notified.
        if (startPlayingVideo != null) videoPlayer.started += OnVideoStarted;
        SetActivePlayingButtons(true);
    }


    public void LinkToStartPlayingVideo(Action<string> action) => startPlayingVideo += action;

    private void OnVideoStarted(UnityEngine.Video.VideoPlayer source)
    {
        startPlayingVideo?.Invoke(currentVideoFile);
    }


    public void ShowVideoWindow()
    {
        videoWindow.SetActive(true);
        OnClickPlay();
    }

    public void SetAndShowVideo(string videoPath, string fileName, List<string> playList, Action afterPlayVideo)
    {
        SetVideo(videoPath, fileName, playList);
        ShowVideoWindow();

        // This runs after ShowVideoWindow, which has already called OnClickPlay and so registered
        // OnVideoEnded, so afterPlayVideo joins the same chain.
        AddAfterPlayVideo(afterPlayVideo);
    }

    /// <summary>
    /// Adds a callback to afterPlayingVideo and makes sure AfterFinish is subscribed to
    /// loopPointReached. AfterFinish runs the whole chain when the clip ends and then unsubscribes
    /// itself. Callbacks stay in the chain until HideVideoWindow clears it.
    /// </summary>
    private void AddAfterPlayVideo(Action afterPlayVideo)
    {
        void AfterFinish(UnityEngine.Video.VideoPlayer videoPlayer)
        {
            afterPlayingVideo();
            videoPlayer.loopPointReached -= AfterFinish;
        }
        afterPlayingVideo += afterPlayVideo;

        // Removing before adding keeps repeated calls from stacking several AfterFinish handlers
        // on the event.
        videoPlayer.loopPointReached -= AfterFinish;
        videoPlayer.loopPointReached += AfterFinish;
    }
    
    public void HideVideoWindow()
    {
        StopVideo();
        videoWindow.SetActive(false);
        // Both callback fields are cleared, so the next SetAndShowVideo and
        // LinkToStartPlayingVideo start from empty.
        startPlayingVideo = null;
        afterPlayingVideo = null;
        videoPlayer.enabled = false;
    }

    public void PlayVideo()
    {
        videoPlayer.Play();
    }

    public void StopVideo()
    {
        videoPlayer.Stop();

        SetActivePlayingButtons(false);

        //Clear texture
        RenderTexture previousTarget = RenderTexture.active;
        RenderTexture.active = videoPlayer.targetTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = previousTarget;
        // Play followed by Pause leaves the player paused rather than stopped, and the play button
        // showing.
        PlayVideo();
        PauseVideo();
    }

    public void PauseVideo()
    {
        videoPlayer.Pause();

        SetActivePlayingButtons(false);
    }

    public void OnClickPlay()
    {
        if (VideoIsPlaying)
        {
            PauseVideo();
            SetActivePlayingButtons(false);
        }
        else
        {
            PlayVideo();
            SetActivePlayingButtons(true);
            // Each play registers OnVideoEnded again, because AfterFinish unsubscribes itself
            // after the clip ends.
            AddAfterPlayVideo(OnVideoEnded);
        }
    }
    private void OnVideoEnded()
    {
        SetActivePlayingButtons(false);
    }

    /// <summary>
    /// true shows the pause button and hides play; false does the opposite.
    /// </summary>
    private void SetActivePlayingButtons(bool play)
    {
        playVideo.gameObject.SetActive(!play);
        pauseButton.gameObject.SetActive(play);
    }

    void FrameReady(UnityEngine.Video.VideoPlayer videoPlayer, long frame)
    {
        // Frames that arrive before preparation finishes are ignored, because length and
        // frameCount are not ready yet.
        if (!videoPlayer.isPrepared)
            return;

        timelineSlider.SetSliderValues(NTime);

        // clockTime is cut down to whole seconds: 125.7 gives 125, that is 2 min 5 s, shown as
        // "02:05".
        ulong secRaw = (ulong)Math.Truncate(videoPlayer.clockTime);

        ulong min = secRaw / 60;
        ulong sec = secRaw % 60;

        string timeRight = "";
        if (string.IsNullOrEmpty(timeRight))
        {
            // The total length is formatted the same way, so 600 s gives "10:00" and the label
            // reads "02:05 | 10:00".
            ulong datLenRaw = (ulong)videoPlayer.length;

            ulong datLenM = datLenRaw / 60;
            ulong datLenS = datLenRaw % 60;

            timeRight = (datLenM < 10 ? "0" : "") + datLenM + ":" + (datLenS < 10 ? "0" : "") + datLenS;
        }

        time.text =
            (min < 10 ? "0" : "") + min + ":" +
            (sec < 10 ? "0" : "") + sec + " | " +
            timeRight;
    }

    void RewindToPercent(float percent)
    {
        // Maps the 0..1 slider value to a frame: 0.5 of 300 frames seeks to frame 150.
        videoPlayer.frame = (long)(videoPlayer.frameCount * percent);
    }

    protected bool buttonRewindClamped = false;

    /// <summary>
    /// Seeks in steps for as long as the button is held and the video plays, one step every 300 ms.
    /// The step is computed once while counter is 0, so each step moves 1 second, forwards or
    /// backwards. OnDropRewind ends the loop by clearing buttonRewindClamped.
    /// </summary>
    private async void Rewind(bool forward)
    {
        buttonRewindClamped = true;
        float counter = 0;

        float direction = 1 + counter / 10;
        Func<float> deltaTime = forward ? () => direction : () => -direction;

        while (buttonRewindClamped && videoPlayer.isPlaying)
        {
            JumpToTime(deltaTime());
            await UniTask.Delay(300);
            counter++;
        }
    }

    private void JumpToTime(float deltaTime)
    {
        double newTime = Time + deltaTime;
        // Only the upper end is capped, at Duration.
        newTime = Math.Min(newTime, Duration);
        Debug.Log(newTime);
        videoPlayer.time = newTime;
    }

    public void ForwardVideo()
    {
        Rewind(true);
    }

    public void BackwardVideo()
    {
        Rewind(false);
    }

    public void OnDropRewind()
    {
        buttonRewindClamped = false;
    }

    /// <summary>
    /// Resolves the file name through PictureRepository and reloads it with the current playlist,
    /// so next and previous keep working.
    /// </summary>
    private void BrowseVideo(string filename)
    {
        StopVideo();
        SetVideo(PictureRepository.Instance.PathToCustomFile(filename), filename, currentPlayList);
        PlayVideo();
    }

    public void NextVideo()
    {
        var index = currentPlayList.FindIndex(video => video == currentVideoFile);
        // Wraps around: in [a, b, c] with c current, the next video is a.
        var next = index == currentPlayList.Count - 1 ? currentPlayList[0] : currentPlayList[index + 1];
        BrowseVideo(next);
    }

    public void PrevVideo()
    {
        var index = currentPlayList.FindIndex(video => video == currentVideoFile);
        // Wraps the other way: with a current, the previous video is c.
        var prev = index == 0 ? currentPlayList[currentPlayList.Count - 1] : currentPlayList[index - 1];
        BrowseVideo(prev);
    }
}
