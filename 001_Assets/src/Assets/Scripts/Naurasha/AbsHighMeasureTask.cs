
/*
 * Adds a measurement reaction that ranks the current sensor's absolute reading against the
 * borders. The task succeeds only when that rank is 2, and resource rank+1 is resumed.
 */
namespace Assets.Scripts.Naurasha
{
    public class AbsHighMeasureTask : HighMeasureTask
    {
        public override void SetUp()
        {
            base.SetUp();
            measurementReactions.Add(exitType =>
            {
                var resourceIndex = GetAbsResourceIndex(SensorsController.TypedInstance.CurrentSensor.CurrentValue);
                UnityEngine.Debug.Log(resourceIndex);
                isSuccessfull = resourceIndex == 2;
                _exitType = exitType;
                Resume(resourceIndex + 1);
            });
        }
    }
}
