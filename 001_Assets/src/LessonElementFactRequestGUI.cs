/*
 * Shows a fact request element's first image, or a preview frame when that file is a video, and
 * opens the editor on click. SetData clears the sprite and video state before binding, so a reused
 * view starts empty. Images load asynchronously through PictureRepository. Each callback captures
 * the id it was started for, and SetFactImageSprite applies a sprite only if that id still matches
 * the current image id, so results arriving for an earlier element are not shown. Video previews
 * first await WaitUnBlockedPlayer, which watches ProcessExtractFirstFrame and whether the shared
 * VideoPlayer is enabled.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using Unity.VectorGraphics;
using UnityEngine.Video;

public class LessonElementFactRequestGUI : DataBinded, IExtractFirstFrame
{
    [SerializeField] protected SVGImage factImage;
    [SerializeField] private CardToolTipHolder toolTipMarker;
    [SerializeField] private RotateSystem loadingLogo;
    
    protected const string FACT_REQUEST_FROM = "interface_label_577";
    
    protected bool hasVideoImage;
    protected string factImageId;
    protected string videoPath;

    /// <summary>
    /// Virtual, so a subclass can supply a different player; by default it is the player owned by
    /// FactRequestManager.
    /// </summary>
    protected virtual UnityEngine.Video.VideoPlayer videoPlayer
        => FactRequestManager.Instance.VideoMediaPlayer;

    public FactRequestGUIData ElementWithPosition { get; protected set; }

    public override void SetData(object data)
    {
        ElementWithPosition = data as FactRequestGUIData;
        // Both resets run before the null check, so binding null clears the image and video state.
        NullifyFactSprite();
        RemoveVideo();
        base.SetData(data);
        if (ElementWithPosition == null)
        {
            return;
        }

        SetFactImage();
        SetMarkerTooltip();
    }

    protected void SetHasVideo()
    {
        hasVideoImage = FileExplorerManager.IsVideoFile(factImageId);
    }

    private void RemoveVideo()
    {
        hasVideoImage = false;
        videoPath = "";
    }

    protected void NullifyFactSprite()
    {
        // Also clears the extraction flag, so a preview still pending for the previous element no
        // longer counts as this view's work.
        ProcessExtractFirstFrame = false;
        factImage.sprite = null;
        factImageId = "";
    }

    public void SetFactImage()
    {
        loadingLogo.gameObject.SetActive(true);
        // A missing list, an empty list or an empty first entry falls back to the default image;
        // its empty id matches the empty factImageId, so the default is always applied.
        if (ElementWithPosition.ElementData.images == null ||
            ElementWithPosition.ElementData.images.Count < 1 ||
            string.IsNullOrEmpty(ElementWithPosition.ElementData.images[0]))
        {
            factImageId = "";
            SetFactImageSprite(FactRequestManager.Instance.DefaultImage, factImageId);
            return;
        }
        factImageId = ElementWithPosition.ElementData.images[0];
        SetHasVideo();
        if (hasVideoImage)
        {
            SetVideoData();
        }
        else
        {
            TryGetPicture();
        }
    }

    protected async void SetVideoData()
    {
        // The full video path is built from the filtered file name, not from the raw image id.
        videoPath = PictureRepository.Instance.FoundFullPathToCustomFile(
            PictureRepository.FilterPictureFilename(factImageId)
        );
        // A cached preview is shown at once, and the video player is not used.
        var (hasCached, cachedPicture) = PictureRepository.Instance.GetFromCache(factImageId, factImage);
        if (hasCached)
        {
            SetFactImageSprite(cachedPicture.sprite, factImageId);
            return;
        }

        await WaitUnBlockedPlayer();
        // The flag is set after the wait so that, while the preview is being made, this view
        // reports that it is extracting.
        ProcessExtractFirstFrame = true;
        // Captured so the callback compares against the id it was started for, even if factImageId
        // changes during the wait.
        string picture = factImageId;
        VideoPlayerUtility.CreateVideoPreview(videoPlayer, videoPath,
            (sprite, error) =>
            {
                // On error the broken-video sprite is shown, but the sprite returned by the
                // callback is still put into the cache.
                SetFactImageSprite(string.IsNullOrEmpty(error) ? sprite : ContentController.Instance.BrokenVideo, picture);
                PictureRepository.Instance.PutToCache(picture, PictureRepository.PictureCacheObject.FromHddPicture(picture, sprite, factImage), factImage);
            }
        );
    }

    protected void SetFactImageSprite(Sprite sprite, string id)
    {
        ProcessExtractFirstFrame = false;
        // The id is accepted if it equals either the raw or the filtered current id; the loading
        // logo is hidden in every case, even when the sprite is discarded.
        if (factImageId == id || PictureRepository.FilterPictureFilename(factImageId) == id)
        {
            factImage.sprite = sprite;
        }
        loadingLogo.gameObject.SetActive(false);
    }

    protected void SetMarkerTooltip()
    {
        if (toolTipMarker != null)
        {
            string content = ElementWithPosition.ElementData._id;
            // The request id is filtered in place before it is shown.
            LessonElementRequestManager<SerializablePicturesData>.CheckMicroAndFilterRequestId(ref content);
            // Ids of up to 11 characters are shown whole; longer ones are cut with SubArray(0, 8),
            // and "..." is appended.
            string id = content.Length <= 11 ? content : new string(content.ToCharArray().SubArray(0, 8)) + "...";
            toolTipMarker.SetCardNameToToolTip(LanguageControl.languagecontrol.GetbyIndex(FACT_REQUEST_FROM) + " «" + id + "»");
        }
    }

    protected virtual void TryGetPicture()
    {
        string picture = factImageId;
        PictureRepository
            .Instance
            .TryGetAndPut(
                factImageId, PictureRepository.GetFactPicturePath(factImageId),
                async cachedPicture =>
                {
                    // If the repository has no sprite, a custom picture is tried first and then a
                    // lesson picture; if both are null, null is passed on, which clears the image.
                    if (cachedPicture.sprite != null)
                    {
                        SetFactImageSprite(cachedPicture.sprite, picture);
                    }
                    else
                    {
                        Sprite image = (await PictureRepository.Instance.GetCustomPicture(picture, factImage)).sprite;
                        if (image == null)
                        {
                            image = (await PictureRepository.Instance.GetLessonPicture(picture, factImage)).sprite;
                        }
                        SetFactImageSprite(image, picture);
                    }
                }
            , factImage);
    }
    
    public override void OnClick()
    {
        // The editor receives the sprite on display right now, which may still be null while
        // loading, along with the element data and its lesson position.
        FactRequestManager.Instance.SetupAndShowEditorWindow(
            new System.Collections.Generic.List<Sprite>() { factImage.sprite },
            ElementWithPosition.ElementData,
            ElementWithPosition.LessonPosition
        );
    }

    public bool ProcessExtractFirstFrame { get; protected set; }

    public async UniTask WaitUnBlockedPlayer()
    {
        // The predicate is true while this view is extracting a frame or while the shared player
        // is enabled.
        await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame || videoPlayer.enabled);
    }
    
    public class FactRequestGUIData
    {
        private SerializablePicturesData elementData;
        private int lessonPosition;
        public SerializablePicturesData ElementData => elementData;
        public int LessonPosition => lessonPosition;
        public FactRequestGUIData(SerializablePicturesData data, int position)
        {
            // A new SerializablePicturesData is built from the argument, so the passed instance
            // itself is not stored.
            elementData = new SerializablePicturesData(data);
            lessonPosition = position;
        }
    }
}
