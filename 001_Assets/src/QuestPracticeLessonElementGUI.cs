/*
 * Renders one quest-practice lesson element and keeps the bound fact or fact-request GUI as the
 * target for clicks. For fact cards it also fills a hidden-deck overlay from the card's first tag,
 * and hides that overlay once the element is viewed or clicked. The sound and speech buttons share
 * a one-second click cooldown and act only while the test controller is ready for interaction.
 * OnClick forwards the click to the active content, resets the current test and raises
 * OnClickEvent with the element id.
 */
using UniRx.Async;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

public class QuestPracticeLessonElementGUI : LessonElementPlayerGUI
{
	[SerializeField]
	private HiddenDeckQuestPractice hiddenDeckQuestPractice;

	/// <summary>
	/// Set for 1000 ms after an accepted sound or speech click, blocking repeats.
	/// </summary>
	protected bool coolDownClick;

	/// <summary>
	/// Click target; null unless the current content is a fact or fact request.
	/// </summary>
	protected DataBinded activeDataBinded;

	/// <summary>
	/// Raised with the element id on each accepted click; QuestPracticePleerLessonView uses it to
	/// mark facts viewed.
	/// </summary>
	public readonly UnityEvent<string> OnClickEvent = new UnityEvent<string>();

	public override void SetData(object data)
	{
		InitElement(data);
	}

	/// <summary>
	/// Viewed elements hide the deck overlay; unviewed ones show it.
	/// </summary>
	public void SetHiddenDeckState(bool isViewed)
	{
		if (isViewed)
		{
			hiddenDeckQuestPractice.Hide();
		}
		else
		{
			hiddenDeckQuestPractice.Show();
		}
	}

	protected override void InitElement(object data)
	{
		// Null data gives null element data and a hidden window.
		elementData = ((data != null) ? new SerializablePicturesData(data as SerializablePicturesData) : null);
		ShowDataWindow(data != null);
		SetContent(cardGui, testGui, factRequestGui, testRequestGui, pupilSlideGUI);
	}

	protected override void SetContent(LessonElementCardGUI card, CardsAppSchoolTestGUI test, LessonElementFactRequestGUI factRequest, LessonElementTestRequestGUI testRequestGui, LessonElementPupilSlideGUI pupilSlideGUI)
	{
		// Cleared before base.SetContent so that other content types keep no target from an
		// earlier element.
		activeDataBinded = null;
		base.SetContent(card, test, factRequest, testRequestGui, pupilSlideGUI);
	}

	protected override void SetFactContent(LessonElementCardGUI card)
	{
		base.SetFactContent(card);
		activeDataBinded = card;
		// Throws when the fact card has no tags; a null first tag gives an empty deck name.
		hiddenDeckQuestPractice.SetData(card._factCard.tags[0] ?? string.Empty);
	}

	protected override void SetFactRequestContent(LessonElementFactRequestGUI factRequest)
	{
		base.SetFactRequestContent(factRequest);
		activeDataBinded = factRequest;
	}

	protected override void ShowPlayCustomSound(bool show)
	{
		playCustomSound.SetActive(show);
	}

	protected async void CoolDownClick()
	{
		coolDownClick = true;
		// Uses scaled time (ignoreTimeScale false), so the cooldown follows the game's time scale.
		await UniTask.Delay(1000, ignoreTimeScale: false, PlayerLoopTiming.Update, default(CancellationToken));
		coolDownClick = false;
	}

	public async void PlayFactSpeech()
	{
		if (!coolDownClick && TestController.Instance.TestReadyToInteract)
		{
			CoolDownClick();
			// Other audio and the scene click callback are cleared before speaking; the fact's
			// sound plays only when the speech was heard in full.
			SpeechCashe.StopAllAudioSources();
			QuestSceneClickController.Instance.NullifyCallbackAfterClick();
			FactGUI.Instance.PlaySpeech(cardGui._factCard.speech, delegate(bool fullListening)
			{
				if (fullListening)
				{
					SpeechCashe.speechCashe.Play(PictureRepository.RemoveExtension(cardGui._factCard.sound));
				}
			});
			// After 300 ms, any later scene click stops all audio sources.
			await UniTask.Delay(300, ignoreTimeScale: false, PlayerLoopTiming.Update, default(CancellationToken));
			QuestSceneClickController.Instance.SetCallbackAfterClick(SpeechCashe.StopAllAudioSources);
		}
	}

	public override void PlayCustomSound()
	{
		if (!coolDownClick && TestController.Instance.TestReadyToInteract)
		{
			CoolDownClick();
			// Silences NPCs and clears the scene click callback before the base sound plays.
			QuestController.ShutUpEveryoneNPC();
			QuestSceneClickController.Instance.NullifyCallbackAfterClick();
			base.PlayCustomSound();
		}
	}

	public override void OnClick()
	{
		// Order: forward to the active content, reset the test, raise OnClickEvent, hide the
		// overlay, then run the base click.
		if (TestController.Instance.TestReadyToInteract)
		{
			activeDataBinded.OnClick();
			TestController.Instance.FinishAndResetCurrentTest();
			OnClickEvent.Invoke(elementData._id);
			hiddenDeckQuestPractice.Hide();
			base.OnClick();
		}
	}
}
