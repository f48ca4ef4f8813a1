/*
 * Fixes one breaker and adds two say callbacks after base setup: the first starts measurement 0
 * and the second stops the task.
 */
namespace Assets.Scripts.Naurasha
{
    public abstract class AbstractOneMeasurementTask : AbstractMeasureTask
    {
        protected readonly int BREAKERS_COUNT = 1;

        public override void SetUp()
        {
            base.SetUp();
            
            sayCallbacks.Add(() => Measure(0));
            sayCallbacks.Add(StopTask);
        }

        protected override int brakerCount => BREAKERS_COUNT;
    }
}
