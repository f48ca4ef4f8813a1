/*
 * Judges a single sound measurement on loudness and pitch together. GetSoundResourceIndex turns
 * the reading into a cell from 0 to 5, and borders[3] rounded gives the expected cell. A reading
 * below borders[4] fails at once with response 5. SetValue captures the equalizer's maxSoundIndex
 * as pitch before the base stores the value, and Clear resets pitch to NaN.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class SoundTask : AbstractOneMeasurementTask {
        protected readonly int RESOURCE_COUNT = 5;
        private double pitchValue = 0;

        public override void SetUp() {
            base.SetUp();
            measurementReactions.Add(delegate (BaseTaskBreaker.ExitType exitType) {
                var measuredIndex = GetSoundResourceIndex();
                if (CurrentValue < borders[4])//быстрый фикс бага 47 
                {
                    isSuccessfull = false;
                    Resume(5);
                }
                else { 
                    int expectedIndex = (int)Math.Round(borders[3]);
                    isSuccessfull = measuredIndex == expectedIndex;
                    _exitType = exitType;
                    if (isSuccessfull) {
                        Resume();
                    } else {
                        // A miss on the same loudness row gives 4, the same pitch column on the
                        // other row gives 3, and both wrong give 2. Example: expected 4 and
                        // measured 1 lie on different rows, but 1 % 3 == 4 % 3, so response 3.
                        if (measuredIndex < 3 && expectedIndex < 3 || measuredIndex >= 3 && expectedIndex >= 3) {
                            // высота не совпала
                            Resume(4);
                        } else if (measuredIndex % 3 == expectedIndex % 3) {
                            Resume(3);
                        } else {
                            Resume(2);
                        }
                    }
                }
            });
        }

        protected override FreeModeBarController.Params GetParams() {
            if (SensorsController.TypedInstance.ActualSensorType.Equals(SensorType.Sound)) {
                return FreeModeBarController.Params.SoundWithPitch(OnBarControollerAnimComplit, CurrentValue, pitchValue);
            } else {
                // Only sound sensors are handled; any other type throws with the sensor type and
                // current callback in the message.
                throw new Exception("unknown sensor for Sound Task: " + SensorsController.TypedInstance.ActualSensorType + " " + _currentCallBack);
            }
        }

        public int GetSoundResourceIndex() {
            // Loudness row times 3 plus pitch column. Example: a loud reading with pitch between
            // borders[1] and borders[2] gives 1*3+1 = 4.
            int x = _value <= borders[0] ? 0 : 1;
            int y;
            if (pitchValue <= borders[1]) {
                y = 0;
            } else if (pitchValue <= borders[2]) {
                y = 1;
            } else {
                y = 2;
            }
            return x * 3 + y;
        }

        protected override int resourceCount => RESOURCE_COUNT;
        public override int BordersCount => 5;
        public override void SetValue() {
            pitchValue = SensorsController.TypedInstance.CurrentSoundSensor.currentEqualizer.maxSoundIndex;
            base.SetValue();
        }

        protected override void Clear() {
            // With pitch NaN every comparison in GetSoundResourceIndex is false, so the pitch
            // column is 2 until SetValue runs.
            pitchValue = double.NaN;
            base.Clear();
        }
    }
}
