/*
 * Classifies a single measurement by GetResourceIndex against three borders. Only band 2 succeeds,
 * and the band plus one selects the response.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class MeasureAndDetectZeroTask : AbstractOneMeasurementTask {
        protected readonly int RESOURCE_COUNT = 5;
        private double _currentValue;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                // Electricity and magnet readings are compared by magnitude, so -3 and 3 land in
                // the same band; other sensors keep the sign.
                if (SensorsController.TypedInstance.ActualSensorType == SensorType.Electricity ||
                    SensorsController.TypedInstance.ActualSensorType == SensorType.Magnet) {
                    _currentValue = Math.Abs(CurrentValue);
                } else {
                    _currentValue = CurrentValue;
                }
                var resultRes = GetResourceIndex(_currentValue, 0);
                isSuccessfull = (resultRes == 2);
                _exitType = exitType;
                Resume(resultRes + 1);
            });
        }
        protected override int resourceCount => RESOURCE_COUNT;

        public override int BordersCount {
            get { return 3; }
        }
    }
}
