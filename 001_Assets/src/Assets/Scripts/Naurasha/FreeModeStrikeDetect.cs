/*
 * Free-mode task that always succeeds after one reading. GetResourceIndex with two borders places
 * the value in a band. Band 1 splits into response 1 when the value rose above _lastValue and 2
 * otherwise; band 0 gives response 0 and any other band gives 3.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class FreeModeStrikeDetect : AbstractFreeModeTask {
        protected const int RESOURCE_COUNT = 4;

        protected override void OnStart() {
            SwitchTaskControlButtons();
            base.OnStart();
        }

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                double value = CurrentValue;
                isSuccessfull = true;
                _exitType = exitType;
                int indx = GetResourceIndex(value);
                if (indx == 1) {
                    ResumeAndStop(_lastValue < value ? 1 : 2);
                } else {
                    ResumeAndStop(indx == 0 ? 0 : 3);
                }
            });
        }

        protected override void ResetSensorMaxValue() {
            // Passes true only once the intro has launched and Boy.Instance is not talking.
            SensorsController.TypedInstance.ResetSensorMaxValue(introLaunched && !Boy.Instance.IsTalkingNow);
        }

        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount {
            get { return 2; }
        }
    }
}
