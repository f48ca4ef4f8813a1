/*
 * Drives a video window over an AVPro Video MediaPlayer. SetVideo opens a file path or URL and
 * records the playlist. Update swaps the play and pause buttons every frame and refreshes the time
 * text and slider while playing. The buttons seek, hold to rewind, or step through the playlist
 * with wraparound. A static helper opens a video on a given player and extracts its first frame as
 * a sprite.
 */
using System;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using Object = UnityEngine.Object;

public class VideoPlayerGUI : MonoBehaviour
{
    [SerializeField] private GameObject videoWindow;
    [SerializeField] private Button playVideo;
    [SerializeField] private Button stopVideo;
    [SerializeField] private Button nextVideo;
    [SerializeField] private Button prevVideo;
    [SerializeField] private Button pauseButton;
    [SerializeField] private VideoSlider timelineSlider;
    [SerializeField] private Text time;
    [SerializeField] private MediaPlayer videoPlayer;
    /// <summary>
    /// True while a rewind button is held; the rewind loops run until OnDropRewind clears it.
    /// </summary>
    private bool buttonRewindClamped;
    private ulong minuteLength;
    private ulong secLength;
    /// <summary>
    /// Cached formatted duration, cleared by each SetVideo so the next time update recomputes it.
    /// </summary>
    private string videoLength = "";
    private List<string> currentPlayList = new List<string>();

    public bool VideoIsPlaying => videoPlayer.Control.IsPlaying() && !videoPlayer.Control.IsFinished() ;

    public string currentVideoFile { get; private set; }

    public string currentVideoPath => videoPlayer.MediaPath.Path;

    public const string ABCOLUTE_PATH_PREFIX = "file:///";

    private const int RECOMMENDED_LONG_SIDE_SIZE = 512;
    private const int RECOMMENDED_SHORT_SIDE_SIZE = 326;
    /// <summary>
    /// Multicast callback given the file name on each SetVideo; HideVideoWindow drops every
    /// subscriber.
    /// </summary>
    private Action<string> startPlayingVideo;

    private void Awake()
    {
        timelineSlider.SetData(RewindToPercent);
    }

    
    public void SetVideo(string path, string fileName, List<string> playList)
    {
        videoLength = "";
        currentVideoFile = fileName;
        currentPlayList = playList;
        videoPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, path.Contains("file:")
                ? path
                : ABCOLUTE_PATH_PREFIX + path, false);
        startPlayingVideo?.Invoke(fileName);

        //интерактивность у кнопок переключения видоса по длине плейлиста
        prevVideo.interactable = currentPlayList.Count > 1;
        // Both switch buttons are disabled when the playlist has one entry or none.
        nextVideo.interactable = currentPlayList.Count > 1;
    }

    public void LinkToStartPlayingVideo(Action<string> action)
    {
        startPlayingVideo += action;
    }

    public void ShowVideoWindow()
    {
        videoWindow.SetActive(true);
    }

    public void SetAndShowVideo(string videoPath, string fileName, List<string> playList)
    {
        ShowVideoWindow();
        SetVideo(videoPath, fileName, playList);
        // The media was just opened without auto-play, so OnClickPlay takes its PlayVideo branch.
        OnClickPlay();
    }

    public void HideVideoWindow()
    {
        videoWindow.SetActive(false);
        StopVideo();
        startPlayingVideo = null;
    }

    public async void PlayVideo()
    {
        // Polls up to 20 times at 300 ms intervals, about six seconds, until the media can play,
        // and gives up without playing after that.
        for (var i=0; i < 20; i++)
        {
            if (!videoPlayer.Control.CanPlay())
            {
                await UniTask.Delay(300);
                continue;
            }

            videoPlayer.Play();
            return;
        }
    }

    public void StopVideo()
    {
        videoPlayer.Stop();
        videoPlayer.Control.SeekFast(0);
        UpdateVideoPanel();
    }

    public void PauseVideo()
    {
        videoPlayer.Pause();
    }

    public void OnClickPlay()
    {
        if (VideoIsPlaying) PauseVideo();
        else PlayVideo();
    }

    private void SetActivePlayingButtons(bool play)
    {
        playVideo.gameObject.SetActive(!play);
        pauseButton.gameObject.SetActive(play);
    }


    public void RewindToPercent(float percent)
    {
        if (videoPlayer && videoPlayer.Control != null)
        {
            var tr = GetTimelineRange();

            // Maps a 0–1 slider value onto the seekable range; for example, start 0, duration 120
            // and 0.25 seek to 30.
            var t = tr.startTime + percent * tr.duration;
            videoPlayer.Control.Seek(t);
        }
    }

    public async void ForwardVideo()
    {
        buttonRewindClamped = true;
        var counter = 0;
        // Each 200 ms step jumps further than the last (1.0, 1.1, 1.2 and so on), so holding
        // longer moves faster.
        while (buttonRewindClamped)
        {
            JumpToTime(1 + counter / 10f);
            await UniTask.Delay(200);
            counter++;
        }
    }

    public async void BackwardVideo()
    {
        buttonRewindClamped = true;
        var counter = 0;
        while (buttonRewindClamped)
        {
            // Mirror of ForwardVideo, with steps of -1.0, -1.1 and onward.
            JumpToTime(-1 - counter / 10f);
            await UniTask.Delay(200);
            counter++;
        }
    }

    public void OnDropRewind()
    {
        buttonRewindClamped = false;
    }

    private void JumpToTime(float deltaTime)
    {
        if (videoPlayer && videoPlayer.Control != null)
        {
            var tr = GetTimelineRange();

            var t = videoPlayer.Control.GetCurrentTime() + deltaTime;
            // Clamps into the seekable range so a held button never seeks before its start or past
            // its end.
            t = Math.Max(t, tr.startTime);
            t = Math.Min(t, tr.startTime + tr.duration);
            videoPlayer.Control.Seek(t);
        }
    }

    private TimeRange GetTimelineRange()
    {
        if (videoPlayer.Info != null)
        {
            return Helper.GetTimelineRange(
                videoPlayer.Info.GetDuration(), // duration
                videoPlayer.Control.GetSeekableTimes()); // seekableRanges
        }
        // With no media info, the default range has zero start and zero duration.
        return default;
    }


    /// <summary>
    /// Stops the current video, reopens the named file through the picture repository path with the
    /// same playlist, then plays it.
    /// </summary>
    private void BrowseVideo(string filename)
    {
        StopVideo();
        SetVideo(PictureRepository.Instance.PathToCustomFile(filename), filename, currentPlayList);
        PlayVideo();
    }

    public void NextVideo()
    {
        int index = currentPlayList.FindIndex(video => video == currentVideoFile);
        // The last entry wraps to the first; in a list of three, index 2 moves to index 0, and
        // PrevVideo wraps the other way.
        var nextFilename = index == currentPlayList.Count - 1 ? currentPlayList[0] : currentPlayList[index + 1];
        BrowseVideo(nextFilename);
    }


    public void PrevVideo()
    {
        int index = currentPlayList.FindIndex(video => video == currentVideoFile);
        var nextFilename = index == 0 ? currentPlayList[currentPlayList.Count - 1] : currentPlayList[index - 1];
        BrowseVideo(nextFilename);
    }

    void Update()
    {
        // While playing, this shows the pause button and refreshes the time and slider; otherwise
        // only the play button shows.
        if (VideoIsPlaying)
        {
            SetActivePlayingButtons(true);
            UpdateVideoPanel();
        }
        else
        {
            //ставим начальную настройку
            SetActivePlayingButtons(false);
        }
    }

    private void UpdateTimeText()
    {
        var timeline = GetTimelineRange();

        if (String.IsNullOrEmpty(videoLength))
        {
            videoLength = Helper.GetTimeString(timeline.duration, false);
        }
        // The text shows the elapsed time since the range start, then " | " and the total.
        time.text = Helper.GetTimeString(videoPlayer.Control.GetCurrentTime() - timeline.startTime, false);
        time.text += @" | " + Helper.GetTimeString(timeline.Duration, false);
    }

    private void UpdateVideoPanel()
    {
        UpdateTimeText();
        // The slider position is elapsed time over duration, clamped to 0..1; for example, 30 of
        // 120 gives 0.25.
        timelineSlider.SetSliderValues(Mathf.Clamp01((float)((videoPlayer.Control.GetCurrentTime()
            - GetTimelineRange().startTime) / GetTimelineRange().duration)));

    }

    /// <summary>Генерируем Sprite с первым кадром для видеплейлиста</summary>
    /// <param name="createdSprite">Ссылка на сгенерированный спрайт</param>
    public static void CreateTextureFromFirstFrame(MediaPlayer videoPlayer, string videoPath, Action<Sprite> createdSprite)
    {
        // A path equal to just the prefix has no file part, so the callback gets null and nothing
        // is opened.
        if (videoPath == ABCOLUTE_PATH_PREFIX)
        {
            //Обработка случая, когда пользователь ввел неверное имя файла.
            Debug.Log("Impossible get thumbnail. Not found file");
            createdSprite?.Invoke(null);
            return;
        }
        videoPlayer.Stop();
        // On an inactive player object it returns without ever calling createdSprite.
        if (!videoPlayer.gameObject.activeSelf) return;

        // Declared before assignment so the lambda can refer to itself and unregister after it
        // fires.
        UnityAction<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> onMediaEvent = null;
        onMediaEvent = (player, eventType, errorCode) =>
        {
            if (eventType == MediaPlayerEvent.EventType.ReadyToPlay)
            {
                Debug.Log("Try generate Video Thumbnail: " + videoPath);
                // The listener is removed only inside this extraction callback, after the sprite
                // or null has been delivered.
                videoPlayer.ExtractFrameAsync(null, texture =>
                {
                    if (texture == null)
                    {
                        Debug.LogError("Failed extract first frame. Texture null");
                        createdSprite?.Invoke(null);
                    }
                    else
                    {
                        Debug.Log("Success extract first frame. Texture width: " +
                                  texture.width +
                                  " Texture height: " + texture.height);
                        // The sprite covers the whole texture, with a centred pivot and 5 pixels
                        // per unit.
                        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                            new Vector2(.5f, .5f), 5f);
                        createdSprite?.Invoke(sprite);
                    }
                    // выполнится, когда будет готова текстура видео    
                    videoPlayer.Events.RemoveListener(onMediaEvent);
                }, -1, true, 1000, 100);
            }
            else if (eventType == MediaPlayerEvent.EventType.Error)
            {
                Debug.LogError("Failed open video for thumbnail: " + videoPath);
                videoPlayer.Events.RemoveListener(onMediaEvent);
                createdSprite?.Invoke(null);
            }
        };
        // The listener is added before OpenMedia so the events from this open are not missed.
        videoPlayer.Events.AddListener(onMediaEvent);

        videoPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, videoPath.Contains("file:")
            ? videoPath
            : ABCOLUTE_PATH_PREFIX + videoPath, false);

    }
}
