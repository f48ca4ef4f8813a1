/*
 * Single-measurement sound task where a reading under borders[4] fails with speech 5. Otherwise it
 * compares the index from GetSoundResourceIndex with the expected index stored in borders[3],
 * rounded, and a match resumes with the default speech.
 */
using System;
using UnityEngine;
using Debug = Debuger;


public class SoundTask : AbstractOneMeasurementTask {
    protected readonly int RESOURCE_COUNT = 5;

    protected override int resourceCount {
        get { return RESOURCE_COUNT; }
    }

    public override int BordersCount { get { return 5; } }

    public override void SetUp () {
        base.SetUp ();

        measurementReactions.Add ((exitType) => {
            int index = GetSoundResourceIndex (); // 3 звука: тихо, норм, громко

            if (CurrentValue < borders[4]) {
                isSuccessfull = false;
                Resume (5);
            } else {
                int ind = (int)Math.Round (borders[3]);
                isSuccessfull = index == ind;

                _exitType = exitType;
                if (isSuccessfull) {
                    Resume ();
                } else if ((index < 3 && ind < 3) || (index >= 3 && ind >= 3)) {
                    Resume (4); //ошибка
                } else if (index % 3 == ind % 3) {
                    Resume (3); //неверно в звуке
                } else {
                    Resume (2);
                }
            }
        });
    }
}
