/*
 * One-measurement task that ranks the absolute reading against two borders. It succeeds only for
 * the middle band and resumes the resource after that rank.
 */
using System;

namespace Assets.Scripts.Naurasha
{
    public class AbsMeasureTask : AbstractOneMeasurementTask
    {
        protected readonly int RESOURCE_COUNT = 4;
        public override void SetUp()
        {
            base.SetUp();
            measurementReactions.Add(exitType =>
            {
                UnityEngine.Debug.Log("*****AbsMeasureTask*****");
                UnityEngine.Debug.Log(CurrentValue);
                // With borders [10, 20], a reading of -15 becomes 15, which gives rank 1, success
                // and Resume(2); a reading of 25 gives rank 2 and Resume(3).
                var resourceIndex = GetResourceIndex(Math.Abs(CurrentValue), 0);
                UnityEngine.Debug.Log(resourceIndex);
                isSuccessfull = resourceIndex == 1;
                _exitType = exitType;
                Resume(resourceIndex + 1);
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount => 2;
    }
}
