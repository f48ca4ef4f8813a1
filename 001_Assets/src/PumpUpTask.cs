/*
 * Pressure pump-up task whose target is worked out from the sensor's correctionNeeded on a fresh
 * start and kept across retries. StartTask buckets correctionNeeded into start speech 0–3 and sets
 * the target to that index plus one. A reading within borders[0] of the target stops with speech
 * 5. Otherwise the reaction sets isRestarting and restarts with speech 4 when the reading is too
 * low or 6 when it is too high.
 */
using System;
using UnityEngine;

public class PumpUpTask : AbstractOneMeasurementTask {
    protected bool isRestarting = false;

    protected readonly int RESOURCE_COUNT = 7;

    protected double _neededValue;

    public override void StartTask (Task nexTask = null, bool isRestart = false) {
        SensorsController.sensorsController.CurrentPowerSensor.pressue.MaxValue = 0;
        // Example: correctionNeeded 2.0 gives start speech 1 and a target of 2. A later reading of
        // 2.3 with borders[0] at 0.5 is then accepted.
        if (!isRestarting) {
            if (SensorsController.sensorsController.CurrentPowerSensor.pressue.correctionNeeded < 1.5)
                StartSpeechIndex = 0;
            else if (SensorsController.sensorsController.CurrentPowerSensor.pressue.correctionNeeded < 2.5)
                StartSpeechIndex = 1;
            else if (SensorsController.sensorsController.CurrentPowerSensor.pressue.correctionNeeded < 3.5)
                StartSpeechIndex = 2;
            else
                StartSpeechIndex = 3;
            _neededValue = StartSpeechIndex + 1;
        }
        // The flag covers a single StartTask call, so it is cleared here whether or not it was
        // set.
        isRestarting = false;
        base.StartTask (nexTask, isRestart);
    }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            double difference = CurrentValue - _neededValue;

            if (Math.Abs (difference) < borders[0]) {
                SensorsController.sensorsController.CurrentPowerSensor.pressue.SetCorrect (-10000);
                isRestarting = false;
                ClearStartState ();
                ResumeAndStop (5);
            } else {
                MissionControl.missionControl.SpeedUpOn ();
                isRestarting = true;
                RestartAt (0, difference < 0 ? 4 : 6); //меньше, больше
            }
        });
    }

    public override int BordersCount { get { return 1; } }

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    protected override int StartSpeechIndex {
        get { return _startSpeechIndex; }
        set { _startSpeechIndex = value; }
    }

    protected override int StartCallbackIndex {
        get { return _startCallbackIndex; }
        set { _startCallbackIndex = value; }
    }
}
