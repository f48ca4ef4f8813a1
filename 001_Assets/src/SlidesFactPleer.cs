/*
 * Plays a fact as its label, speech and slides together; StopFact halts every coroutine on the
 * fact GUI.
 */
using UnityEngine;

public class SlidesFactPleer : FactPleer
{
    public SlidesFactPleer(FactGUI factGUI) : base(factGUI)
    {
    }

    public override void PlayFact(Fact fact)
    {
        factGUI.SetFactText(GetFactLabel(fact));
        factGUI.PlaySpeech(fact.speech, factGUI.AfterPlayFactSpeech);
        factGUI.StartSlides();
    }

    public override void StopFact()
    {
        factGUI.StopAllCoroutines();
    }
}
