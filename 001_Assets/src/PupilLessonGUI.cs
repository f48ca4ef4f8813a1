/*
 * Lesson list entry for a pupil. It shows the lesson's logo, texts and markers, and switches
 * between download and start controls according to the lesson's download state. That state comes
 * from PupilsManager's downloaded list when data is set. After that it comes from
 * LessonForPupilEvent, which is subscribed in Awake and removed in OnDestroy. The buttons pass the
 * lesson id to SearchLessonById to download, start or continue the lesson.
 */
using UnityEngine;
using System.Linq;

public class PupilLessonGUI : LessonGUI
{
    [Header("Pupil Lesson GUI")]
    [SerializeField] private Sprite defaultLogo;
    [SerializeField] private DeckImage theme;
    [SerializeField] private ShduchenLessonLoadingContentGUI lessonSchduchenLoadingContentGUI;
    [SerializeField] private GameObject continueLesson;
    [SerializeField] private GameObject viewContainer;
    [SerializeField] private GameObject startLessonContainer;

    private void Awake() => PupilsManager.Instance.LessonForPupilEvent += LessonForPupil;

    private void OnDestroy() => PupilsManager.Instance.LessonForPupilEvent -= LessonForPupil;

    /// <summary>
    /// Overridden with an empty body, so the base OnDisable logic does not run for this entry.
    /// </summary>
    protected override void OnDisable()
    {
     
    }

    public override void SetData(object data)
    {
        lessonData = data as LessonResponseData;
        // Null data hides the window. A non-null object of another type still shows the window,
        // but leaves lessonData null and returns below.
        ShowDataWindow(data != null);
        
        if (lessonData == null) return;
        
        SetLessonGUIContent(); 
        SetUpDownloadGUI();
    }

    private void LessonForPupil(MediaLessonResponseData lessonResData, PupilsManager.LessonForPupilState loadingEvent)
    {
        // Only events for the lesson on display apply. Start controls appear only when the event
        // state is Loaded.
        if (lessonResData.id == lessonData?.id)
        {
            SetUpButtons(lessonData != null && loadingEvent == PupilsManager.LessonForPupilState.Loaded);
            lessonSchduchenLoadingContentGUI.SetUpNotLoadingLessonContent(lessonResData);
        }
    }

    protected override void SetLessonGUIContent()
    {
        SetHasVideo();
        SetLogo();
        SetTexts();
        SetForks();
        ParseUpdatedTime();
        SetNewLessonMarker();
    }

    public void SetUpDownloadGUI()
    {
        var lessonForPupil = PupilsManager.Instance.DownloadedLessons.Find(les => les.Lesson.id == lessonData.id);
        // A lesson missing from the downloaded list gets download controls and loading content
        // with no lesson passed.
        if (lessonForPupil == null)
        {
            SetUpButtons(false);
            lessonSchduchenLoadingContentGUI.SetUpNotLoadingLessonContent();
        }
        else
        {
            SetUpButtons(lessonForPupil.State == PupilsManager.LessonForPupilState.Loaded);
            lessonSchduchenLoadingContentGUI.SetUpNotLoadingLessonContent(lessonForPupil.Lesson);
        }
    }

    private void SetUpButtons(bool loadedLesson)
    {
        // The download view and the start view are mutually exclusive. Continue stays hidden
        // unless the check below turns it on.
        viewContainer.SetActive(!loadedLesson);
        loadLessonButton.SetActive(!loadedLesson);

        startLessonContainer.SetActive(loadedLesson);
        continueLesson.SetActive(false);
        if (loadedLesson)
        {
            var pupils = PupilManagerBase.PupilManager.AvailablePupils;
            // Continue is offered only when exactly one pupil is available and that pupil's latest
            // result for this lesson is partial. With several pupils it stays hidden.
            if(pupils != null && pupils.Count == 1)
            {
                var result = PupilLessonPlayerController.Instance.LessonsResults.FindLast(res => res.lesson == lessonData.id && res.student == PupilManagerBase.PupilManager.AvailablePupils[0].ID);
                continueLesson.SetActive(result != null && result.results.partial);
            }
        }
    }

    protected override void SetTexts() => BaseSetText();

    protected override void SetLogo()
    {
        // A cached logo is shown as is. Otherwise the first theme's image stands in, or the
        // default logo when the lesson has no themes. No download is attempted here.
        PictureRepository.Instance.TryGetAndPut(lessonData.content.Logo, PictureRepository.GetFactPicturePath(lessonData.content.Logo), (cachedPicture) =>
        {
            if(cachedPicture.sprite != null)
            { 
                ShowLogoSprite(cachedPicture.sprite); 
                return;
            }

            if(lessonData.content.Themes.Count < 1)
            {
                ShowLogoSprite(defaultLogo);
                return;
            }
            
            lessonLogo.gameObject.SetActive(false);
            theme.gameObject.SetActive(true);
            theme.SetImage(lessonData.content.Themes.First());
        }, lessonLogo);
    }
    
    public void DownloadLesson() => SearchLessonById.Instance.CheckPupilsAndGetLessonWithMedia(lessonData.id);

    public void GoToLesson() => SearchLessonById.Instance.LookingPupilAndStartLesson(lessonData.id);

    public void ContinueLesson() => SearchLessonById.Instance.LookingPupilAndContinueLesson(lessonData.id);

    /// <summary>
    /// Shows the logo image and hides the theme image, the reverse of the theme fallback in
    /// SetLogo.
    /// </summary>
    private void ShowLogoSprite(Sprite _sprite) 
    {
        lessonLogo.gameObject.SetActive(true);
        theme.gameObject.SetActive(false);
        SetLessonSprite(_sprite, string.Empty);
    }
}
