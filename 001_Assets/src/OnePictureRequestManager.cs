/*
 * Drives a lesson element request that holds one selected picture, which may stand for a video.
 * The shared state is imageData: picture ID, video path, custom flag and shown sprite. Selection
 * methods write it, then refresh the SVGImage and the clear button. Hiding the pictures view
 * schedules a coroutine that, after the frame ends, either reloads the sprite from
 * PictureRepository or rebuilds a video preview. Videos picked in the player, uploaded from the
 * webcam or chosen in the explorer reach the fact through AddVideoVideoToFact, which builds a
 * preview asynchronously and then commits it with SetNewSelectedImage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Unity.VectorGraphics;

public abstract class OnePictureRequestManager<T> : LessonElementRequestManager<T> where T : SerializablePicturesData
{
    /// <summary>
    /// Класс хранит данные о выбранном на контенте запроса картинке
    /// </summary>
    public class PictureRequestData
    {
        /// <summary>
        /// Файл с картинкой
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Файл с видео
        /// </summary>
        public string VideoPath { get; set; } = "";        
        public bool IsCustomImage { get; set; }
        public Sprite ImageSprite { get; set; }
    }

    /// <summary>
    /// An empty ID means no picture is selected; the clear button and the reload coroutine both
    /// test for that.
    /// </summary>
    protected PictureRequestData imageData = new PictureRequestData(); //данные о текущем выбранном изображении
    public Sprite DefaultSprite => defaultSprite;

    [Header("OnePictureRequest realization")]
    [SerializeField] protected SVGImage selectedImage;
    [SerializeField] protected Button clearImage;
    [SerializeField] protected Button addVideoToLessonElement;
    [SerializeField] protected Text playerText;
    [SerializeField] protected List<GameObject> playVideoButtons;
    /// <summary>
    /// Passed as the videoError argument when no video preview is involved; the base
    /// SetSelectedImage ignores the error, though overrides receive it.
    /// </summary>
    public const string MISS_VIDEO = "missVideo";

    /// <summary>
    /// Задать имя текущего изображения
    /// </summary>
    /// <param name="newPictureId"></param>
    protected void SetCurrentPictureId(string newPictureId)
    {
        imageData.ID = newPictureId;
    }

    public virtual void SetVideoPath(string newVideoPath)
    {
        imageData.VideoPath = newVideoPath;
    }

    protected void SetPlayerText(string factText)
    {
        playerText.text = factText;
    }

    protected override void Start()
    {
        base.Start();

        SetPictureCacheFilter();
        SetWebCamActions();
    }

    protected virtual void SetPictureCacheFilter()
    {

    }

    /// <summary>
    /// В зависимости от того, выбрано ли изображейни, делает активной/неактивной
    /// кнопку удаления изображения
    /// </summary>
    protected void SetActiveClearImageButton()
    {
        // After ClearImage the ID is "", so the button is hidden; any non-empty ID shows it.
        clearImage.gameObject.SetActive(!string.IsNullOrEmpty(imageData.ID));
    }

    protected void SetInteractPlayRequest()
    {
        // For example, with a minimum of 3, the text "ab" and no speech ID, the play button stays
        // disabled; a speech ID alone enables it.
        playRequest.interactable = requestTextField.text.Length >= minQuantitySymbols || !string.IsNullOrEmpty(createSpeechId);
    }

    /// <summary>
    /// Включить/выключить кнопку просмотра выбранного видео
    /// </summary>
    /// <param name="show"></param>
    public void ShowPlayVideoButton(bool show)
    {
        playVideoButtons.ForEach(obj => obj.SetActive(show));
    }

    public override void SetInteractableLessonBut()
    {
        base.SetInteractableLessonBut();
        SetInteractPlayRequest();
    }

    protected virtual void SetSelectedImage(Sprite sprite, string videoError)
    {        
        // A null sprite falls back to defaultSprite, and that fallback is what gets stored in
        // imageData.
        imageData.ImageSprite = sprite == null ? defaultSprite : sprite;
        selectedImage.sprite = imageData.ImageSprite;
    }

    public void ClearImage()
    {
        SetVideoPath("");
        // The video path is cleared first, then an empty ID with a null sprite resets the
        // selection to the default picture.
        SetNewSelectedImage(null, "", false, OnePictureRequestManager<T>.MISS_VIDEO);
    }

    /// <summary>
    /// Установить новое выбранное изображение
    /// </summary>    
    public virtual void SetNewSelectedImage(Sprite sprite, string pictureId, bool isCustomImage, string videoError)
    {
        picturesView.ExitFromFolders();
        imageData.IsCustomImage = isCustomImage;
        SetSelectedImage(sprite, videoError);
        SetCurrentPictureId(pictureId);
        // Runs last so the button reflects the ID just set.
        SetActiveClearImageButton();
    }

    public override void HidePicturesView()
    {
        base.HidePicturesView();

        // The reload runs as a coroutine and waits for the end of the frame before reading
        // imageData.
        StartCoroutine(ReloadRequestImages());
    }

    /// <summary>
    /// Hides the view without scheduling the image reload.
    /// </summary>
    public void BaseHidePictureView()
    {
        base.HidePicturesView();
    }

    protected IEnumerator ReloadRequestImages()
    {
        yield return new WaitForEndOfFrame();
        // No ID: nothing happens. An ID with a video path rebuilds the preview. An ID without a
        // video fetches the cached picture by that ID and applies it with MISS_VIDEO.
        if (!string.IsNullOrEmpty(imageData.ID))
        {
            if (!string.IsNullOrEmpty(imageData.VideoPath))
            {
                // A sprite equal to the BrokenVideo marker is left as is, so a failed preview is
                // not regenerated on every hide.
                if (imageData.ImageSprite != ContentController.Instance.BrokenVideo)
                    CreateImageFromFirstTexture();
            }
            else
                PictureRepository.Instance.TryGetAndPut(imageData.ID, PictureRepository.GetFactPicturePath(imageData.ID), cachedPicture => SetSelectedImage(cachedPicture.sprite, OnePictureRequestManager<T>.MISS_VIDEO), selectedImage);
        }
    }

    public override void ShowWarningLostFactRequest(bool show)
    {
        base.ShowWarningLostFactRequest(show);
        // Showing the warning also hides the cards UI for this request type.
        if (show)
            LessonManageGUIController.Instance.GUIByType(requestType).ShowCardsAppSchoolUI(false);
    }

    /// <summary>
    /// Проиграть текущее видео
    /// </summary>
    public void PlayCurrentVideo()
    {
        // Speech playback is stopped before the video starts.
        SpeechCashe.speechCashe.Stop();        
        PlayBigVideo(imageData.VideoPath, imageData.ID, PictureRepository.Instance.GetCustomVideoOnHdd(), () => { });
    }

    public virtual void PlayVideoNotFromPlaylist()
    {
        SpeechCashe.speechCashe.Stop();
        // The current ID is passed, so the add-to-lesson button is hidden for a video that is
        // already attached.
        InteractAddToLessonVideoBut(imageData.ID);
        base.PlayBigVideo(imageData.VideoPath, imageData.ID, new List<string>(), StopBigVideo);
    }

    protected void InteractAddToLessonVideoBut(string filename)
    {
        // For example, if the player opens a file other than the selected one, the button appears
        // so that file can be attached.
        addVideoToLessonElement.gameObject.SetActive(imageData.ID != filename);
    }

    public override void PlayBigVideo(string videoPath, string fileName, List<string> playList, System.Action afterPlayVideo)
    {
        // The button check is handed to the player GUI before playback begins.
        videoPlayerGUI.LinkToStartPlayingVideo(InteractAddToLessonVideoBut);
        base.PlayBigVideo(videoPath, fileName, playList, afterPlayVideo);
    }

    /// <summary>
    /// Создать картинку по видео, если не задана первая картинка
    /// </summary>
    public void CreateImageFromFirstTexture(Sprite firstFrame=null)
    {
        // Needs both a video path and an ID. A supplied frame is applied directly; otherwise a
        // preview is built from the video and passed to SetSelectedImage together with any error.
        if (!string.IsNullOrEmpty(imageData.VideoPath) && !string.IsNullOrEmpty(imageData.ID))
        {
            if(firstFrame!=null)
            {
                SetSelectedImage(firstFrame, string.Empty);
                return;
            }

            VideoPlayerUtility.CreateVideoPreview(VideoMediaPlayer, imageData.VideoPath, SetSelectedImage);
        }
    }

    protected virtual void AddVideoVideoToFact(string fileName, string filePath)
    {
        SetVideoPath(filePath);
        SetActiveClearImageButton();
        SetInteractableLessonBut();
        base.HidePicturesView();
        // The loading indicator stays on until the preview callback stores the sprite, uses
        // fileName as the ID, marks the picture as custom and passes the error on.
        LoadingProgress.isOn = true;
        VideoPlayerUtility.CreateVideoPreview(VideoMediaPlayer, imageData.VideoPath, (sprite, error) =>
        {
            SetNewSelectedImage(sprite, fileName, true, error);
            LoadingProgress.isOn = false;
        });
    }

    public virtual void AddPlayingVideoToFact()
    {
        // The player window is closed, then the file it was playing is attached.
        videoPlayerGUI.HideVideoWindow();
        AddVideoVideoToFact(videoPlayerGUI.currentVideoFile, videoPlayerGUI.currentVideoPath);
    }

    protected override void AfterUpLoadWebCamVideo(string fileName, string filePath)
    {
        // The webcam UI is torn down before the uploaded file goes through the same attach path as
        // player videos.
        LoadingProgress.isOn = false;
        SetUpPicturesView();
        base.HidePicturesView();
        webCamManager.HideWebcam();
        AddVideoVideoToFact(fileName, filePath);
    }

    public override void ShowExplorer()
    {
        // The explorer offers images and videos; the chosen file's name, bytes and size check go
        // to UpLoadPicture, with true as the last argument.
        FileExplorerManager.Instance.ShowSystemFolderExplorerInDefaultDir((str, bytes, correctSize) => UpLoadPicture(str, bytes, correctSize, true), FileExplorerManager.SystemExplorerSettings.ImageAndVideo);
    }
}
