/*
 * A one-measurement task with six speeches and one border. Its single measurement reaction decides
 * success from IsAbsLessThen(borders[0]), inverted when reversed, and records the exit type. It
 * then speaks a random speech when the check is false and the next speech in order when it is
 * true.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    /// <summary>
    /// Measure task in which normalization is not performed
    /// </summary>
    public class UndemandingMeasureTask : AbstractOneMeasurementTask {
        protected readonly int RESOURCE_COUNT = 6;

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 1;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(reactions => {
                isSuccessfull = reversed ? IsAbsLessThen(borders[0]) : !IsAbsLessThen(borders[0]);
                _exitType = reactions;
                if (!IsAbsLessThen(borders[0])) {
                    // Random.Range with int arguments excludes the upper bound, so this picks
                    // speech 2, 3, 4 or 5.
                    Resume(Random.Range(2, 6));
                } else {
                    Resume();
                }
            });
        }
    }
}
