
/*
 * Compares two measurements in which either may be near zero. The first reaction records whether
 * |value| < borders[0] and continues with response 1 or 2. The second combines both zero flags
 * with reversed to set isSuccessfull and to pick a response from 3 to 6.
 */
namespace Assets.Scripts.Naurasha {
    public class CompetitionTask : AbstractTwoMeasurementTask {
        protected readonly int RESOURCE_COUNT = 7;

        /// <summary>
        /// Written by the first reaction on every run and read by the second.
        /// </summary>
        private bool _firstPhaseZero = false;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                _firstPhaseZero = IsAbsLessThen(borders[0]);
                registerFirstPhase();
                Resume(_firstPhaseZero ? 2 : 1);
            });
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                _exitType = exitType;
                var secondPhaseZero = IsAbsLessThen(borders[0]);
                // Unreversed, success needs at least one non-zero phase; reversed, at least one
                // zero phase. The branches below may still force it to false.
                isSuccessfull = reversed ? _firstPhaseZero || secondPhaseZero : !_firstPhaseZero || !secondPhaseZero;
                if (reversed) {
                    if (!_firstPhaseZero) {
                        Resume(secondPhaseZero ? 4 : 6);
                        if (!secondPhaseZero) { isSuccessfull = false; }
                    } else {
                        // Equal magnitudes within borders[1] take precedence over the ordering
                        // given by compareAbsPhasesResult.
                        if (ArePhaseResultsAbsEqual(borders[1])) {
                            Resume(5);//x1 == x2
                        } else {
                            Resume(compareAbsPhasesResult ? 4 : 3);
                        }
                    }
                } else {
                    if (_firstPhaseZero) {
                        Resume(secondPhaseZero ? 6 : 4);
                        if (secondPhaseZero) { isSuccessfull = false; }
                    } else {
                        if (ArePhaseResultsAbsEqual(borders[1])) {
                            Resume(5);//x1 == x2
                        } else {
                            Resume(compareAbsPhasesResult ? 4 : 3);
                        }
                    }
                }

            });
        }

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 2;
    }
}
