/// <summary>
/// Plays a fact by showing its label and image and playing its speech, sizing the progress bar from
/// the loaded speech's length; StopFact does nothing.
/// </summary>
public class ImageFactPleer : FactPleer
{
    public ImageFactPleer(FactGUI factGUI) : base(factGUI)
    {

    }

    public override void PlayFact(Fact fact)
    {
        factGUI.SetFactText(GetFactLabel(fact));
        factGUI.TryGetAndPutImage(fact.image);
        factGUI.PlaySpeech(fact.speech, factGUI.AfterPlayFactSpeech,
            (SpeechCashe.SpeechCacheObject obj) =>
            {
                factGUI.ShowProgressBar(obj.Length);
            }
        );
    }

    public override void StopFact()
    {

    }
}
