/*
 * Shows a fact card in a quest-practice card slot and plays it on click. OnClickFact silences the
 * test NPC and all quest NPCs and hides the test canvas. It adds a callback that restores the
 * canvas, records a full listen or a view, and reports a card answer; the player UI stays visible
 * throughout.
 */
using System;

public class QuestPracticePlayerCardGUI : PlayerElementCardGUI
{
	public override void SetData(object data)
	{
		FactCard factCard = data as FactCard;
		Show(factCard);
		bool hasFactCard = factCard != null;
		ShowDataWindow(hasFactCard);
		string deckName = (hasFactCard ? factCard.tags[0] : string.Empty);
		SetDeckMarker(deckName);
	}

	public override void OnClickFact()
	{
		TestController.Instance.ShutUpNpc();
		QuestController.ShutUpEveryoneNPC();
		TestView.Instance.HideMainCanvas(hide: true);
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
			LessonPlayerController.Instance.FinishLessonElement(LessonPlayerController.CompleteElementData.CardAnswer(complete));
		});
		StartPlayFactInQuestGui();
	}
}
