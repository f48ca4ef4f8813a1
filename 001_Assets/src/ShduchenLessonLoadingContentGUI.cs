/*
 * Shows a lesson's missing-media indicators and tracks downloads when media is missing.
 * SetUpNotLoadingLessonContent stores the lesson, asks SearchLessonById which pictures and sounds
 * are not loaded, and toggles the indicator objects. If any are missing, it starts a progress
 * display and subscribes to image and speech download events, which UnLinkDownloadSources removes
 * again.
 */
using System;
using UnityEngine;

public class ShduchenLessonLoadingContentGUI : LessonLoadingContentGUI
{
	private MediaLessonResponseData lessonWithMedia;

	public override void LinkDownloadSources()
	{
		PictureRepository.Instance.LessonImageDownloaded += DownloadedCustomContent;
		SoundResourceLoader.Instance.LessonSpeechDownloaded += DownloadedCustomContent;
	}

	public override void UnLinkDownloadSources()
	{
		PictureRepository.Instance.LessonImageDownloaded -= DownloadedCustomContent;
		SoundResourceLoader.Instance.LessonSpeechDownloaded -= DownloadedCustomContent;
	}

	public void SetUpNotLoadingLessonContent(MediaLessonResponseData lessonData, Action successLoading = null)
	{
		lessonWithMedia = lessonData;
		// Reads lessonWithMedia, so it must be set first.
		var (hasUnloadedMedia, unloadedCount) = ShowNotLoadingLessonContent();
		if (hasUnloadedMedia)
		{
			this.successLoading = successLoading;
			// The total counts all media of the lesson; the unloaded count is passed separately.
			customContentCount = lessonData.content.media.GetAllMediaCount();
			loadingCustomImagesGUI.StartLoading(customContentCount);
			loadingCustomImagesGUI.SetLoadingInfo(unloadedCount);
			LinkDownloadSources();
		}
	}

	/// <summary>
	/// No lesson: nothing is shown as missing.
	/// </summary>
	public void SetUpNotLoadingLessonContent()
	{
		lessonWithMedia = null;
		Array.ForEach(lessonNotLoadedObjects, obj => obj.SetActive(false));
	}

	protected override (bool, int) ShowNotLoadingLessonContent()
	{
		var (pictures, sounds) = SearchLessonById.Instance.GetListsUnloadedMedia(lessonWithMedia);
		bool foundUnLoadContent = pictures.Count > 0 || sounds.Count > 0;
		Array.ForEach(lessonNotLoadedObjects, delegate (GameObject obj)
		{
			obj.SetActive(foundUnLoadContent);
		});
		return (foundUnLoadContent, pictures.Count + sounds.Count);
	}
}
