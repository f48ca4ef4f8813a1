/*
 * Shows one lesson logo, image or video, in a selectable tile, and applies it to the current
 * lesson on click. SetData records the id, clears the old sprite and branches: video ids get a
 * first-frame preview from the cache or from the shared video player, and other ids go through the
 * picture repository. Loads that need the shared player first await WaitUnBlockedPlayer and then
 * raise ProcessExtractFirstFrame, which SetSprite lowers again when a result arrives. SetSprite
 * applies a result only if it still belongs to the current LogoId.
 */
using UnityEngine;
using Unity.VectorGraphics;
using UnityEngine.Video;
using UnityEngine.Events;
using UniRx.Async;
using System;
using Debug = UnityEngine.Debug;


public class LessonLogoGUI : DataBinded, IExtractFirstFrame
{
    [SerializeField]
    protected SVGImage logoImage = null;
    [SerializeField]
    protected CardToolTipHolder namePicture = null;
    [SerializeField]
    protected GameObject deletePicture = null;

    public string LogoId { get; protected set; }

    protected const string IMPOSSIBLE_PLAY_VIDEO = "interface_label_901";

    protected virtual UnityEngine.Video.VideoPlayer videoPlayer => FactRequestManager.Instance.VideoMediaPlayer;

    protected bool IsCustomImage => PictureRepository.Instance.IsCustomImage(LogoId);

    protected bool hasVideo;
    protected string videoPath;
    protected string videoError;

    public override void SetData(object data)
    {
        LogoId = data as string;

        base.SetData(data);

        // An empty or null id returns before the sprite is cleared, so the previous logo stays
        // visible.
        if (string.IsNullOrEmpty(LogoId))
            return;

        NullifyLogoSprite();

        SetIsVideo();

        if (hasVideo)
        {
            SetVideoData();
            return;
        }

        SetImageLogo();
    }

    public override object GetData() => LogoId;

    protected void SetIsVideo()
    {
        hasVideo = FileExplorerManager.IsVideoFile(LogoId);
        videoError = string.Empty;
    }

    protected virtual async void SetVideoData()
    {
        videoPath = PictureRepository.Instance.FullPathToCustomFile(LogoId);

        var (exist, cachedFrame) = PictureRepository.Instance.GetFromCache(LogoId, logoImage);

        if (exist)
        {
            SetSprite(cachedFrame.sprite, cachedFrame.Id, string.Empty);
            return;
        }

        await WaitUnBlockedPlayer();

        ProcessExtractFirstFrame = true;

        // Captured so the callback reports the id this preview was requested for, even if SetData
        // changes LogoId before the preview finishes.
        var videoId = LogoId;

        VideoPlayerUtility.CreateVideoPreview(
            videoPlayer,
            videoPath, (sprite, error) =>
            {
                videoError = error;

                SetSprite(sprite, videoId, error);

                // The result is cached under the requested id whether or not an error came back.
                PictureRepository.Instance.PutToCache(
                    videoId, 
                    PictureRepository.PictureCacheObject.FromHddPicture(videoId, sprite, logoImage),
                    logoImage);
            });
    }

    protected async void SetImageLogo()
    {
        videoPath = "";

        // Only custom images show their file name in the tooltip and wait for the shared player;
        // built-in images skip both.
        if (!IsCustomImage)
        {
            SetToolTipText(false);
        }
        else
        {
            SetToolTipText(true);

            await WaitUnBlockedPlayer();

            ProcessExtractFirstFrame = true;
        }

        PictureRepository.Instance.TryGetAndPut(
            LogoId, 
            PictureRepository.GetFactPicturePath(LogoId), 
            async (cachedPicture) =>
            {
                // A null sprite from the repository lookup falls back to loading the custom
                // picture file.
                if (cachedPicture.sprite != null)
                {
                    SetSprite(cachedPicture.sprite, cachedPicture.Id, string.Empty);
                    return;
                }

                var picture = 
                    await PictureRepository.Instance.GetCustomPicture(LogoId, logoImage);
                
                SetSprite(picture.sprite, picture.Id, string.Empty);
            }, logoImage);
    }

    protected virtual void SetSprite(Sprite sprite, string id, string error)
    {
        // Cleared on every result, whether or not the sprite is applied below.
        ProcessExtractFirstFrame = false;

        // Stale results are dropped. After SetData("a.mp4") and then SetData("b.png"), the late
        // preview for "a.mp4" matches neither "b.png" nor its filtered file name.
        if (LogoId == id || PictureRepository.FilterPictureFilename(LogoId) == id)
            logoImage.sprite = sprite;
    }

    protected void NullifyLogoSprite()
    {
        logoImage.sprite = null;
    }

    protected virtual void SetToolTipText(bool customImage)
    {
        namePicture.enabled = customImage;
        namePicture.SetCardNameToToolTip(customImage ? OnlyNameLogoId(): "");
    }

    protected string OnlyNameLogoId()
    {
        // For "logos/school/cat.png" the last slash is at 12, so the result is "cat.png". An id
        // with no slash, or with only a leading one, is returned whole.
        var lastIndex = LogoId.LastIndexOfAny(PictureRepository.SLASHES);

        if (lastIndex <= 0)
            return LogoId;

        return LogoId.Substring(lastIndex + 1, LogoId.Length - (lastIndex + 1));
    }

    protected void SetBrokenVideoTooltip() =>
        namePicture.SetCardNameToToolTip(LanguageControl.languagecontrol.GetbyIndex(IMPOSSIBLE_PLAY_VIDEO));

    protected virtual void ShowDeletePictureBut() =>
        deletePicture.SetActive(IsCustomImage);

    public override void OnClick()
    {
        ClickSound();

        CardsAppLessonsController.Instance.SetLogoCurrentLesson(LogoId);
        // The school view gets the sprite currently shown, which may still be null if loading has
        // not finished.
        CardsAppSchoolController.Instance.SetLogoImage(logoImage.sprite, string.Empty);
        CardsAppLessonsController.Instance.LogoViewHide();
    }

    public void ClickSound() => AudioManager.ClickSound();

    public bool ProcessExtractFirstFrame { get; protected set; }

    public async UniTask WaitUnBlockedPlayer() => 
        await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame);
}
