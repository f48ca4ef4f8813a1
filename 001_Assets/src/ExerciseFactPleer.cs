/*
 * Plays a fact as an exercise: it resets colours, shows the filtered label and image, and passes
 * StartExerciseSlides to the speech call.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExerciseFactPleer : FactPleer
{
    public ExerciseFactPleer(FactGUI factGUI) : base(factGUI)
    {
    }

    public override void PlayFact(Fact fact)
    {
        factGUI.ResetColor();
        factGUI.SetFactText(GetFactLabel(fact));
        factGUI.TryGetAndPutImage(fact.image);
        factGUI.PlaySpeech(fact.speech, factGUI.StartExerciseSlides);
    }

    public override void StopFact()
    {
        factGUI.HideExerciseFactProgressBar();
        // This halts every coroutine running on the shared GUI component, not only those this
        // player started.
        factGUI.StopAllCoroutines();
        factGUI.ResetColor();
    }
}
