/*
 * Checks both measurements against two magnitude thresholds, borders[0] and borders[1]. A first
 * reading not below borders[1] stops with response 2 and FirstPhaseFail. Otherwise isFirstSpoiled
 * records whether it was also below borders[0].
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class ObjectCompareTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 8;

        /// <summary>
        /// Set by the first reaction and read by the second.
        /// </summary>
        protected bool isFirstSpoiled = false;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                isSuccessfull = IsAbsLessThen(borders[1]);
                if (isSuccessfull) {
                    isFirstSpoiled = IsAbsLessThen(borders[0]);
                    registerFirstPhase();
                    Resume(1);
                } else {
                    _exitType = BaseTaskBreaker.ExitType.FirstPhaseFail;
                    ResumeAndStop(2);
                }
            });

            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                isSuccessfull = IsAbsLessThen(borders[1]);
                _exitType = exitType;
                if (isSuccessfull) {
                    // A first reading below borders[0] always fails: the second gives 3 when it is
                    // also below borders[0] and 5 when it is not.
                    if (isFirstSpoiled) {
                        isSuccessfull = false;
                        Resume(IsAbsLessThen(borders[0]) ? 3 : 5);
                    } else {
                        // Success needs the first reading at or above borders[0] and the second
                        // below it, giving 6; otherwise 4. A second reading not below borders[1]
                        // gives 7.
                        isSuccessfull = IsAbsLessThen(borders[0]);
                        Resume(isSuccessfull ? 6 : 4);
                    }
                } else {
                    Resume(7);
                }
            });
        }

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 2;
    }
}
