/*
 * Shows a fact card in a quest-practice app-cards slot and plays it on click. OnClickFact silences
 * NPCs and hides the test canvas and the player UI. It adds a callback that restores them, records
 * a full listen or a view, and reports a card answer to the lesson player.
 */
using System;

public class QuestPracticePlayerAppCardsGUI : PupilLessonElementGUI
{
	public override void SetData(object data)
	{
		FactCard factCard = data as FactCard;
		Show(factCard);
		bool hasFactCard = factCard != null;
		ShowDataWindow(hasFactCard);
		// The deck marker comes from the card's first tag; without a card it is empty.
		string deckName = (hasFactCard ? factCard.tags[0] : string.Empty);
		SetDeckMarker(deckName);
	}

	public override void OnClickFact()
	{
		QuestController.ShutUpEveryoneNPC();
		TestView.Instance.HideMainCanvas(hide: true);
		LessonPlayerController.Instance.HidePlayerUI(hide: true);
		factEventDetails = new FactEventDetails(_factCard._id);
		_callbackAfterFact = (Action<bool>)Delegate.Combine(_callbackAfterFact, (Action<bool>)delegate(bool complete)
		{
			TestView.Instance.HideMainCanvas(hide: false);
			if (complete)
			{
				factEventDetails.FullListenFact();
			}
			else
			{
				factEventDetails.SeenFact();
			}
			LessonPlayerController.Instance.HidePlayerUI(hide: false);
			LessonPlayerController.Instance.FinishLessonElement(LessonPlayerController.CompleteElementData.CardAnswer(complete));
		});
		StartPlayFactInQuestGui();
	}
}
