/*
 * A picture tile in the fact-request picker. After the base binding, SetData looks up the fact
 * linked to a non-video image and sets the re-crop and delete buttons. SetSprite shows the
 * play-video button, or a broken-video sprite and tooltip when loading failed. Clicks hand the
 * chosen image, its video path and its video status to FactRequestManager, which then hides the
 * picture view. The other handlers send re-crop, delete, tag, big-video and fact playback to
 * FactRequestManager or FactGUI.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;

public class PictureFactRequestGUI : CustomMarkupPictureGUI
{
    [SerializeField] private GameObject playFact;
    [SerializeField] private GameObject playVideo;
    [SerializeField] private GameObject reCroppingPicture;
    
    private Fact factByImage;

    /// <summary>
    /// Video playback for this tile comes from the PupilSlideManager's player.
    /// </summary>
    protected override UnityEngine.Video.VideoPlayer videoPlayer => PupilSlideManager.Instance.VideoMediaPlayer;

    public override void SetData(object data)
    {
        base.SetData(data);
        // A null item skips the fact lookup and button setup, so those keep the state from the
        // previous item.
        if(data == null) return;
        GetFactByImage();
        ShowReCropPicture();
        ShowDeletePictureBut();
    }

    protected override void SetVideoData()
    {
        // The tooltip is set before the base class loads the video data.
        SetToolTipText(true);
        base.SetVideoData();
    }

    private void GetFactByImage()
    {
        // Video tiles never carry a fact. The play-fact button shows only when a fact is found for
        // LogoId.
        factByImage = hasVideo ? null : FactsController.Instance.GetFactByImage(LogoId);
        playFact.SetActive(factByImage != null);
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
            SetBrokenVideoTooltip();  
            base.SetSprite(ContentController.Instance.BrokenVideo, id, error);
        }
    }

    private void ShowReCropPicture()
    {
        reCroppingPicture.SetActive(!hasVideo && IsCustomImage);
    }

    public override void OnClick()
    {
        FactRequestManager requestManager = FactRequestManager.Instance;
        // An empty video path is reported as "missVideo". Otherwise the stored videoError is
        // passed on, even when it is empty.
        string videoStatus = string.IsNullOrEmpty(videoPath) ? "missVideo" : videoError;
        
        ClickSound();
        requestManager.SetNewSelectedImage(logoImage.sprite,LogoId, IsCustomImage, videoStatus);
        requestManager.SetVideoPath(videoPath);
        requestManager.SetInteractableLessonBut();
        requestManager.BaseHidePictureView();
    }

    public void PlayFact()
    {
        ClickSound();
        AudioManager.instance.Play("Card open");
        // The request editor is switched off while the fact plays and turned back on by the close
        // callback below.
        FactRequestManager.Instance.RequestEditorSetActive(false);
        
        FactGUI.Instance.Show(factByImage, data =>
        {
            FactRequestManager.Instance.RequestEditorSetActive(true);
        });
    }

    public void OnClickVideo()
    {
        ClickSound();
        FactRequestManager.Instance.PlayBigVideo(videoPath, LogoId, PictureRepository.Instance.GetCustomVideoOnHdd(), () => { });
    }

    public void ReCropPicture()
    {
        ClickSound();
        var path = PictureRepository.Instance.PathToCustomFile(LogoId);
        // Reads the custom file from disk in one call and uploads it again with the flag set to
        // true. File.ReadAllBytes throws if nothing exists at the path.
        FactRequestManager.Instance.UpLoadPicture(path, File.ReadAllBytes(path), true);
    }

    public void DeletePicture()
    {
        ClickSound();
        FactRequestManager.Instance.ShowWarningPictureDeleteMessage(LogoId);
    }

    public override void SetTag()
    {
        ClickSound();
        FactRequestManager.Instance.ShowCreateTagWindow(LogoId);
    }
}
