/// <summary>
/// Plays the lesson card's fact, then finishes the lesson element with a card answer and logs a
/// full listen when autoHide is true, otherwise a view.
/// </summary>
public class PlayerElementCardGUI : LessonElementCardGUI
{
    public override void OnClickFact()
    {
        factEventDetails = new FactEventDetails(_factCard._id);

        _callbackAfterFact += autoHide =>
        {
            LessonPlayerController.Instance.FinishLessonElement(LessonPlayerController.CompleteElementData.CardAnswer(autoHide));
            if (autoHide) { factEventDetails.FullListenFact(); } else { factEventDetails.SeenFact();}};
        StartPlayFactInQuestGui();
    }
}
