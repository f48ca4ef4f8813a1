
/*
 * Single-border task that succeeds when the absolute reading reaches the border or, when reversed,
 * when it stays below it.
 */
namespace Assets.Scripts.Naurasha
{
    public class AbsRightOrWrongTask : AbstractOneMeasurementTask
    {
        protected readonly int RESOURCE_COUNT = 3;
        public override void SetUp()
        {
            base.SetUp();
            measurementReactions.Add(exitType =>
            {
                UnityEngine.Debug.Log("*****AbsRightOrWrongTask*****");
                UnityEngine.Debug.Log(CurrentValue);
                var resourceIndex = GetAbsResourceIndex(CurrentValue);
                UnityEngine.Debug.Log(resourceIndex);
                // Rank 0 means |value| < border and rank 1 means |value| >= border; Resume then
                // picks resource 1 or 2.
                isSuccessfull = reversed ? resourceIndex == 0 : resourceIndex == 1;
                _exitType = exitType;
                Resume(resourceIndex + 1);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 1;
    }
}
