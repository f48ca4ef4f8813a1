/*
 * Drives the editor and the player for a fact request, which holds one picture or video, a text
 * and an optional speech, saved as SerializablePicturesData. The editor side fills its fields from
 * saved data, offers pictures for selection and blocks closing while unsaved work is present. The
 * player side picks a text or big-picture layout, then chains speech, video and either an
 * auto-hide or a delayed hint through coroutines started by name. The hidden toggle sets the saved
 * label, and that label decides in the player whether the text box appears. A single Instance is
 * kept, chosen in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Unity.VectorGraphics;

public class FactRequestManager : OnePictureRequestManager<SerializablePicturesData>
{
	[Header("FactRequest Editor")]
	[SerializeField] private Toggle hiddenToggle;
	[SerializeField] private GameObject playCurrentVideo;
	
	[Header("FactRequest Player")]
	[SerializeField] private List<SVGImage> factPlayerImages;
	[SerializeField] private GameObject textBox;
	[SerializeField] private GameObject bigPicture;
	[SerializeField] private GameObject smallPicture;
	[SerializeField] private Hint hideHint;
	[SerializeField] private Button closeBigPictureButton;
	[SerializeField] private Button openBigPictureButton;
	
	private const string HIDDEN = "hidden";
	protected const int MIN_QUANTITY_SYMBOLS = 5;
	protected const int MAX_QUANTITY_SYMBOLS = 375;
	private const float MINI_DELAY_BEFORE_HIDE = 1f;
	private const float HIDE_HINT_DELAY = 30;
	
	/// <summary>
	/// Toggle on stores an empty label and shows the text; off stores "hidden", which makes the
	/// player open the big picture instead.
	/// </summary>
	private string currentLabel => hiddenToggle.isOn ? "" : HIDDEN;
	protected override string requestType => "FactRequest";
	protected override int minQuantitySymbols => MIN_QUANTITY_SYMBOLS;
	protected override int maxQuantitySymbols => MAX_QUANTITY_SYMBOLS;
	protected override SerializablePicturesData RequestData => new(createRequestId, requestType, 
		currentLabel, RequestImages, RequestCustomImages, RequestSounds);


	protected override HashSet<string> GetAvailableImages()
	{
		HashSet<string> images = new();

		// Keeps the currently selected picture out of the offered set; UnionWith on the HashSet
		// also drops ids repeated across sources.
		bool NotCurrentPicture(string picture) 
		{
			return imageData.ID != picture;
		}
		
		if (customFilesSettings.ShowMyImages)
		{
			var myPictures = PictureRepository.Instance.GetCustomImagesOnHdd().Where(NotCurrentPicture);
			images.UnionWith(myPictures);
		}
		
		if (customFilesSettings.ShowMyVideos)
		{
			var myVideo = PictureRepository.Instance.GetCustomVideoOnHdd().Where(NotCurrentPicture);
			images.UnionWith(myVideo);
		}
		
		if (customFilesSettings.ShowProgramImages)
		{
			images.UnionWith(FactsController.Instance.AllPicturesInAllFacts.Where(NotCurrentPicture));
			images.UnionWith(TestsRepository.Instance.AllPicturesInTests.Where(NotCurrentPicture));
		}
        
        return images;
	}

	/// <summary>
	/// Empty list when nothing is selected, otherwise exactly the selected id; RequestCustomImages
	/// repeats that id only for custom images.
	/// </summary>
	protected override List<string> RequestImages => !string.IsNullOrEmpty(imageData.ID) ? new() { imageData.ID } : new();
	
	protected override List<string> RequestCustomImages => !imageData.IsCustomImage ? new() : new() { imageData.ID };

	public static FactRequestManager Instance { get; private set; }

	/// <summary>
	/// The first instance wins; a later one replaces it only when PreloaderContent.outOfAccount is
	/// set, otherwise it destroys its own game object.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			if (!PreloaderContent.outOfAccount)
				Destroy(gameObject);
			else
				Instance = this;
		}
	}

	public override void ShowRequestEditor()
	{
		base.ShowRequestEditor();
        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanCreateFact, "norlalin");
	}

	public override void HideRequestPlayer()
	{
		hideHint.Hide();
		base.HideRequestPlayer();
		if(LessonPlayerController.PlayingLesson != null)
			LessonPlayerController.Instance.FinishLessonElement(LessonPlayerController.CompleteElementData.CardAnswer());
		// Stopping by name matches the string form used in StartCoroutine, so a pending auto-hide
		// or hint cannot fire after the player is closed.
		StopCoroutine(nameof(DelayHidePlayerWindow));
		StopCoroutine(nameof(ShowHideHint));
	}

	protected override bool CheckIsSavedRequestAndHide(System.Action onClickHide)
	{
		// With the editor closed there is nothing to save, so closing is allowed at once.
		if (!EditorShowed) return true;
		base.CheckIsSavedRequestAndHide(onClickHide);
		bool wasOpenedFromLesson = CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.CurrentLessonWindow;
		// Outside a lesson, any chosen image, speech id or text counts as unsaved work; inside a
		// lesson, the request is unsaved unless the current lesson already contains RequestData.
		// Either way the warning shows and false keeps the editor open.
		if ((!wasOpenedFromLesson && (!string.IsNullOrEmpty(imageData.ID) || !string.IsNullOrEmpty(createSpeechId) || !string.IsNullOrEmpty(currentRequestText))) || (wasOpenedFromLesson && !CardsAppLessonsController.Instance.CurrentLesson.ContainsLessonElement(RequestData)))
		{
			ShowWarningUnSafeFactRequest(true);
			return false;
		}
		HideRequestEditor();
		return true;
	}

	public override void SetUpEditorWindow(List<Sprite> sprites, SerializablePicturesData data)
	{
		webCamManager.SetUpOutPathFolder(PictureRepository.Instance.externalPathCustomImage);
		var requestId = data == null ? "" : data._id;
		// May rewrite requestId by reference; when it returns true the speech text passed on below
		// is empty.
		bool MicroText = CheckMicroAndFilterRequestId(ref requestId);
		SetEditorTextField(requestId);

		if (data != null)
		{
			// A video path is set only when the first image is a video file, resolved to a full
			// path from its filtered file name.
			SetVideoPath(data.images?.Count > 0 && FileExplorerManager.IsVideoFile(data.images[0])
				? PictureRepository.Instance.FoundFullPathToCustomFile(
					PictureRepository.FilterPictureFilename(data.images[0]))
				: "");
			Sprite image = sprites?.Count > 0 ? sprites[0] : null;
			string imageId = data.images?.Count > 0 ? data.images[0] : null;
			// MISS_VIDEO is reported when there is no video path, no sprite, or the sprite is the
			// broken-video placeholder.
			string videoError = string.IsNullOrEmpty(imageData.VideoPath) || image == null || image == ContentController.Instance.BrokenVideo ? MISS_VIDEO : string.Empty;
            bool isCustomImage = data.customImages.Any();
			SetCreateSpeechId(data.sounds?.Count > 0 ? data.sounds[0] : "", MicroText ? "" : requestId);
			SetNewSelectedImage(image, imageId, isCustomImage, videoError);
			// Any label other than "hidden" turns the toggle on.
			HiddenToggleIsOn(!data.label.Equals(HIDDEN));
            EventProcessor.Instance.AddEvent(UserEventType.EventType.SeenCustomFact, data._id);
		}
		else
		{
			SetCreateSpeechId("", "");
			SetVideoPath("");
			SetNewSelectedImage(null, null, false, MISS_VIDEO);
		}
	}

	public override void SetStateSoundsButs()
	{
		base.SetStateSoundsButs();
		SetInteractHiddenToggle();
	}
	
	public override void ShowPicturesView()
	{
		// Opening the picture list is refused while custom files cannot be changed.
		if (checkCantChangeCustomFiles)
		{
			ShowCantChangeCustomFiles(true);
			return;
		}
		base.ShowPicturesView();
	}

	private void ShowPlayPupilVideo(bool show)
	{
		playCurrentVideo.SetActive(show);
	}

	protected override void SetSelectedImage(Sprite sprite, string videoError)
	{
		base.SetSelectedImage(sprite, videoError);
		// The play-preview button appears only when there is no video error.
		ShowPlayPupilVideo(string.IsNullOrEmpty(videoError));
	}
	
	private void SetFactImageInPlayer(Sprite sprite)
	{
		factPlayerImages.ForEach(image =>
		{
			// A null sprite falls back to defaultSprite on every player image.
			image.sprite = sprite == null ? defaultSprite : sprite;
		});
	}

	public void PlayCurrentFact()
	{
		SetupAndShowPlayerWindow(imageData.ImageSprite, createRequestId, createSpeechId, imageData.VideoPath, currentLabel);
	}

	/// <summary>
	/// Swaps the small picture with text for the big picture alone; OnClickCloseBigPicture reverses
	/// it.
	/// </summary>
	public void OnClickOpenBigPicture()
	{
		smallPicture.SetActive(false);
		bigPicture.SetActive(true);
		textBox.SetActive(false);
	}
	
	public void OnClickCloseBigPicture()
	{
		smallPicture.SetActive(true);
		bigPicture.SetActive(false);
		textBox.SetActive(true);
	}

	private void ActiveScaleFunction(bool active)
	{
		closeBigPictureButton.gameObject.SetActive(active);
		openBigPictureButton.gameObject.SetActive(active);
	}

	private void ChooseFactPlayerFormat(bool textShow)
	{
		textBox.SetActive(textShow);
		bigPicture.SetActive(!textShow);
		smallPicture.SetActive(textShow);
	}

	private void SetInteractHiddenToggle()
	{
		// When the voice button is not interactable, the toggle is locked on, so the text stays
		// visible.
		if (playVoiceRequestText.interactable)
		{
			hiddenToggle.interactable = true;
		}
		else
		{
			hiddenToggle.interactable = false;
			HiddenToggleIsOn(true);
		}
	}

	private void HiddenToggleIsOn(bool isOn)
	{
		hiddenToggle.isOn = isOn;
	}
	
	public void SetupAndShowPlayerWindow(Sprite sprite, string factText,  string speechId, string videoPath, string label)
	{
		ShowRequestPlayer();
		string filteredText = factText;
		bool microId = CheckMicroAndFilterRequestId(ref filteredText);
		SetPlayerText(filteredText);
		SetVideoPath(videoPath);
		SetFactImageInPlayer(sprite);
		SetCreateSpeechId(speechId, microId ? "" : filteredText);
		// The text layout is used only when the label is not hidden and the filtered text is not
		// empty; otherwise the big picture is shown.
		ChooseFactPlayerFormat(!label.Equals(HIDDEN) && !string.IsNullOrEmpty(filteredText));
		bool isBroken = sprite == ContentController.Instance.BrokenVideo;
		ShowPlayVideoButton(!string.IsNullOrEmpty(imageData.VideoPath) && !isBroken);
		// The zoom buttons appear only when there is neither speech nor video.
		bool onlyImage = string.IsNullOrEmpty(speechId) && string.IsNullOrEmpty(videoPath);
		ActiveScaleFunction(onlyImage);
        EventProcessor.Instance.AddEvent(UserEventType.EventType.SeenCustomFact, filteredText);
		// With a playable video, speech plays first and the video starts only if the speech was
		// heard in full.
		if (!string.IsNullOrEmpty(videoPath) && !isBroken)
		{
			PlayCustomSpeech((bool fullListening) =>
			{
				if(fullListening)
					PlayVideoNotFromPlaylist();
			});
		}
		else
		{
			// Without a speech id, the hint appears after HIDE_HINT_DELAY seconds; with one, the
			// player hides shortly after the speech ends, whether or not it was heard in full.
			if (string.IsNullOrEmpty(createSpeechId)) 
			{
				StartCoroutine(nameof(ShowHideHint));
				return;
			}
			else
			{
				PlayCustomSpeech((bool fullListening) =>
				{
					StartCoroutine(nameof(DelayHidePlayerWindow));
				});
			}
		}
	}
	
	public override void PlayVideoNotFromPlaylist()
	{
		// Stops any speech so it does not overlap the video.
		SpeechCashe.speechCashe.Stop();
		InteractAddToLessonVideoBut(imageData.ID);
		PlayBigVideo(imageData.VideoPath, imageData.ID, new List<string>(), () =>
		{
			StopBigVideo();
			// After the video, the same rule as the player applies: auto-hide when a speech id
			// exists, otherwise the delayed hint.
			StartCoroutine(!string.IsNullOrEmpty(createSpeechId) ? nameof(DelayHidePlayerWindow) : nameof(ShowHideHint));
		});
	}

	private IEnumerator DelayHidePlayerWindow()
	{
		yield return new CustomWaitForSecondsRealtime(MINI_DELAY_BEFORE_HIDE);
		HideRequestPlayer();
	}
	private IEnumerator ShowHideHint()
	{
		// Waits in real time, unaffected by Time.timeScale, before showing the hint.
		yield return new WaitForSecondsRealtime(HIDE_HINT_DELAY);
		hideHint.Show();
	}
}
