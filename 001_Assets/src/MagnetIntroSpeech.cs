/// <summary>
/// Each Resume plays the next speech together with its callback. When either the speech list or the
/// callback list runs out, the fixed fact is shown instead.
/// </summary>
public class MagnetIntroSpeech : IntroSpeech
{
    private const string DLC_FOR_MAGNET_FACT = "2. Naurasha (MPPP)";

    protected override void Resume()
    {
        currentActionIndex++;
        
        if (currentActionIndex < _taskData.speeches.Count && currentActionIndex < sayCallbacks.Count)
        {
            SayOrPlay(_taskData.speeches[currentActionIndex], sayCallbacks[currentActionIndex]);
        }
        else
        {
            FactGUINaurasha.Instance.SpecificFactShow("", DLC_FOR_MAGNET_FACT, "fact_speech_406");
        }
    }
}
