/*
 * Shows a lesson's logo, name, id and theme images from a LessonResponseData. A video logo gets a
 * preview frame from a VideoPlayer; other logos load through PictureRepository, with a
 * custom-picture fallback. ProcessExtractFirstFrame marks a running frame extraction: SetVideoData
 * waits for it to clear and then sets it, and SetLessonSprite clears it when a sprite arrives.
 * SetHasVideo must run before SetLogo, which branches on hasVideoImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Unity.VectorGraphics;
using Object = UnityEngine.Object;

public class CoreLessonGUI : DataBinded,IExtractFirstFrame
{
    [SerializeField] protected SVGImage lessonLogo;
    [SerializeField] protected Text lessonName;
    [SerializeField] protected Text lessonId;
    [SerializeField] protected List<DeckImage> themes;
    [SerializeField] protected UnityEngine.Video.VideoPlayer videoPlayer;

    public LessonResponseData lessonData { get; protected set; }
    
    protected bool hasVideoImage;
    protected void SetHasVideo()
    {
        // True when the logo file name is a video file.
        hasVideoImage = FileExplorerManager.IsVideoFile(lessonData.content.Logo);
    }
    
    protected virtual void SetLogo()
    {
        if (hasVideoImage)
        {
            SetVideoData();
        }
        else
        {
            PictureRepository.Instance.TryGetAndPut(lessonData.content.Logo,
                PictureRepository.GetFactPicturePath(lessonData.content.Logo),
                async obj =>
                {
                    // A sprite found by the repository is used directly; otherwise the custom
                    // picture is loaded asynchronously.
                    if (obj.sprite != null)
                    {
                        SetLessonSprite(obj.sprite, string.Empty);
                        return;
                    }
                    var sprite = await PictureRepository.Instance.GetCustomPicture(lessonData.content.Logo, lessonLogo);
                    SetLessonSprite(sprite.sprite, string.Empty);
                }, lessonLogo);
        }
    }

    protected void SetLessonSprite(Sprite sprite, string error)
    {
        // Clears the extraction flag whatever the outcome; a null sprite falls back to the default
        // sprite.
        ProcessExtractFirstFrame = false;
        lessonLogo.sprite = sprite == null ? FactRequestManager.Instance.DefaultSprite : sprite;
    }
    
     public bool ProcessExtractFirstFrame { get; protected set; }

    public async UniTask WaitUnBlockedPlayer()
    {
        // Gives WaitExtractFirstFrameExecutor a getter for the flag rather than its current value.
        await WaitExtractFirstFrameExecutor.WaitUnBlockedPlayer(() => ProcessExtractFirstFrame);
    }

    protected async void SetVideoData() 
    {
        var path = PictureRepository.Instance.FoundFullPathToCustomFile(PictureRepository.FilterPictureFilename(lessonData.content.Logo,-1) );
      
        // A path that is only a prefix means the file was not found, so the default sprite is
        // shown.
        if (VideoPlayerUtility.IsOnlyPathPrefix(path))
        {
            SetLessonSprite(null,string.Empty);
            Debug.Log("Impossible get thumbnail. Not found file");
            return;
        }

        await WaitUnBlockedPlayer();
        
        // Set after the wait, marking this extraction as running until SetLessonSprite clears it.
        ProcessExtractFirstFrame = true;
        
        // An inactive object skips the preview and clears ProcessExtractFirstFrame.
        if (gameObject.activeInHierarchy)
        {
            VideoPlayerUtility.CreateVideoPreview(videoPlayer , path , SetLessonSprite);
        }
        else
        {
            ProcessExtractFirstFrame = false;
        }
    }

    protected void SetThemes()
    {
        var themeIds = lessonData.content.Themes.ToList();
        for (int i = 0; i < themes.Count; i++)
        {
            // Slots beyond the number of theme ids are hidden, and ids beyond the slots are not
            // shown. For example, with 5 slots and 3 ids, slots 0 to 2 show images and slots 3 and
            // 4 are hidden.
            var isActive = themeIds.Count > i;
            themes[i].gameObject.SetActive(isActive);
            if (isActive)
            {
                themes[i].SetImage(themeIds[i]);
            }
        }
    }
}
