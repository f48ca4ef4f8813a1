/*
 * A picture tile in the pupil-slide picker. It keeps the base picture behaviour but has no
 * tooltip, and shows the delete button only for custom images. A click passes the video path and
 * then the selected image to PupilSlideManager, which closes the picture view. Re-crop, delete,
 * tag and big-video requests go to PupilSlideManager as well.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

public class PicturePupilSlideGUI : CustomMarkupPictureGUI
{
    [SerializeField] private GameObject reCroppingPicture;
    [SerializeField] private GameObject playVideo;

    /// <summary>
    /// Video playback for this tile comes from FactRequestManager's player.
    /// </summary>
    protected override UnityEngine.Video.VideoPlayer videoPlayer => FactRequestManager.Instance.VideoMediaPlayer;

    public override void SetData(object data)
    {
        base.SetData(data);
        if(data == null) return;
        ShowReCropPicture();
        ShowDeletePictureBut();
    }

    public override void OnClick()
    {
        PupilSlideManager pupilSlideManager = PupilSlideManager.Instance;
        // An empty path becomes "missVideo". Otherwise videoError is passed as it is.
        string videoStatus = string.IsNullOrEmpty(videoPath) ? "missVideo" : videoError;
        
        ClickSound();
        // Here the video path is set before the selected image, which is the reverse of the
        // fact-request tile.
        pupilSlideManager.SetVideoPath(videoPath);
        pupilSlideManager.SetNewSelectedImage(logoImage.sprite,LogoId, IsCustomImage, videoStatus);
        pupilSlideManager.BaseHidePictureView();
    }

    /// <summary>
    /// Left empty so this tile never shows a tooltip.
    /// </summary>
    protected override void SetToolTipText(bool customImage)
    {
    }

    protected override void ShowDeletePictureBut()
    {
        // Only user-uploaded images can be deleted.
        deletePicture.SetActive(IsCustomImage);
    }

    private void ShowReCropPicture()
    {
        // Re-cropping is offered only for a custom still image, never for a video.
        reCroppingPicture.SetActive(!hasVideo && IsCustomImage);
    }

    protected override void SetSprite(Sprite sprite, string id, string error)
    {
        if (string.IsNullOrEmpty(error))
        {
            playVideo.SetActive(hasVideo);
            base.SetSprite(sprite, id, error);  
        }
        else
        {
            playVideo.SetActive(false);
            base.SetSprite(ContentController.Instance.BrokenVideo, id, error);  
        }
    }

    public void ReCropPicture()
    {
        ClickSound();
        var path = PictureRepository.Instance.PathToCustomFile(LogoId);
        // The custom file is read synchronously and uploaded again with the flag set to true. A
        // missing file throws.
        PupilSlideManager.Instance.UpLoadPicture(path, File.ReadAllBytes(path), true);
    }

    public void DeletePicture()
    {
        ClickSound();
        PupilSlideManager.Instance.ShowWarningPictureDeleteMessage(LogoId);
    }

    public void OnClickVideo()
    {
        ClickSound();
        PupilSlideManager.Instance.PlayBigVideo(videoPath, LogoId, PictureRepository.Instance.GetCustomVideoOnHdd(), () => { });
    }

    public override void SetTag()
    {
        ClickSound();
        PupilSlideManager.Instance.ShowCreateTagWindow(LogoId);
    }

}
