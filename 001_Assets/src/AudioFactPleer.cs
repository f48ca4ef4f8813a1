/// <summary>
/// Shows the fact's filtered label and plays its speech, showing a progress bar sized from the
/// Length its callback receives; stopping does nothing.
/// </summary>
public class AudioFactPleer : FactPleer
{
    public AudioFactPleer(FactGUI factGUI) : base(factGUI)
    {
    }

    public override void PlayFact(Fact fact)
    {
        factGUI.SetFactText(GetFactLabel(fact));
        factGUI.PlaySpeech(fact.speech, factGUI.AfterPlayFactSpeech, (obj) =>
        {
            factGUI.ShowProgressBar(obj.Length);
        });
    }

    public override void StopFact()
    {
    }
}
