/*
 * Watches a lesson's custom images and sounds that are still queued for download, and shows
 * not-loaded indicators and progress for them. SetUpNotLoadingLessonContent checks the lesson. If
 * anything is pending, it starts the progress display and subscribes to download events. Each
 * event repeats the check, and once nothing is pending it invokes the callback and unsubscribes.
 * The owner calls UnLinkDownloadSources when the view is reused or disabled.
 */
using System;
using System.Linq;
using UnityEngine;

public class LessonLoadingContentGUI : MonoBehaviour
{
    [SerializeField] protected GameObject[] lessonNotLoadedObjects;
    [SerializeField] protected CustomImagesLoadingGUI loadingCustomImagesGUI;
    
    protected const string IMAGES = "interface_label_918";

    protected int customContentCount;
    protected CardsAppLessonData lessonData;
    protected Action successLoading;

    public virtual void LinkDownloadSources()
    {
        PictureRepository.Instance.CustomImageDownloaded += DownloadedCustomContent;
        SoundResourceLoader.Instance.CustomSpeechDownloaded += DownloadedCustomContent;
    }

    /// <summary>
    /// Removing a handler that was never added leaves the event unchanged, so this can run before
    /// any link.
    /// </summary>
    public virtual void UnLinkDownloadSources()
    {
        PictureRepository.Instance.CustomImageDownloaded -= DownloadedCustomContent;
        SoundResourceLoader.Instance.CustomSpeechDownloaded -= DownloadedCustomContent;
    }
    
    public void SetUpNotLoadingLessonContent(CardsAppLessonData lessonData, Action successLoading)
    {
        this.lessonData = lessonData;
        var (foundUnLoadContent, foundUnloadCount) = ShowNotLoadingLessonContent();

        // When nothing is pending, the callback is not stored and no events are linked, so the
        // callback never runs for this lesson.
        if (foundUnLoadContent)
        {
            this.successLoading = successLoading;

            // The total counts all custom images and sounds, while the loading info gets only the
            // missing ones. For example, 4 images and 2 sounds with 3 missing give a total of 6
            // and info 3.
            customContentCount = lessonData.AllCustomImagesInLesson().Count + lessonData.CustomSoundsInLesson.Count();
            loadingCustomImagesGUI.StartLoading(
                customContentCount,
                LanguageControl.languagecontrol.GetbyIndex(IMAGES));
            loadingCustomImagesGUI.SetLoadingInfo(foundUnloadCount);
            LinkDownloadSources();
        }
    }

    protected virtual (bool foundUnLoadContent, int findUnLoadingCount) ShowNotLoadingLessonContent()
    {
        var unLoadImages = lessonData.GetCustomImagesNotFoundInCustomFolder();
        // Sound names are turned into keys for the current language, so they can be looked up in
        // WaitingForUpdateCustomSpeeches.
        var unLoadSounds = 
            lessonData
                .GetCustomSoundsNotFoundInCustomFolder
            .Select(snd => UpdateResourceKey.CreateKey(snd, LanguageControl.languagecontrol.Language).Item1)
            .ToList();

        // Content counts as pending only when a missing file is also in a download queue. The
        // returned count still includes every missing file, queued or not.
        var foundUnLoadContent = 
            unLoadImages.Count > 0 && unLoadImages.Any(image => PictureRepository.Instance.WaitingForUpdateCustomFiles.ContainsKey(image)) ||
            unLoadSounds.Count > 0 && unLoadSounds.Any(sound => SoundResourceLoader.Instance.WaitingForUpdateCustomSpeeches.ContainsKey(sound));
            
        Array.ForEach(lessonNotLoadedObjects, obj => obj.SetActive(foundUnLoadContent));
        
        return (foundUnLoadContent, unLoadImages.Count + unLoadSounds.Count);
    }

    protected void DownloadedCustomContent(string id, bool success, int downloadsInQueue)
    {
        // The event's arguments are ignored. Each download repeats the full check for this lesson.
        var (foundUnLoadContent, findUnLoadingCount) = ShowNotLoadingLessonContent();

        if (!foundUnLoadContent)
        {
            successLoading?.Invoke();
            UnLinkDownloadSources();
            return;
        }
        
        loadingCustomImagesGUI.SetLoadingInfo(findUnLoadingCount);
    }
}
