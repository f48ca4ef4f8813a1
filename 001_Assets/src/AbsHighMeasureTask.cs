/// <summary>
/// Adds one reaction that bands the absolute sensor reading; it succeeds only at index 2, where
/// |value| is at or above both borders[0] and borders[1].
/// </summary>
public class AbsHighMeasureTask : HighMeasureTask
{
    public override void SetUp()
    {
        base.SetUp();

        measurementReactions.Add((BaseTaskBreaker.ExitType exitType) =>
        {
            int currentRes = GetAbsResourceIndex(SensorsController.sensorsController.CurrentSensor.CurrentValue);
            UnityEngine.Debug.Log(currentRes);

            isSuccessfull = currentRes == 2;
            _exitType = exitType;
            Resume(currentRes + 1);
        });
    }
}
