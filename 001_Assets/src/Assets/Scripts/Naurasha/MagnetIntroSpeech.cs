/*
 * Replaces IntroSpeech's Resume. Each call advances to the next speech while both a speech and a
 * callback exist for that index. After the last one it shows a specific fact to authorized users
 * and otherwise stops the task.
 */
using System;
using UnityEngine;
using Authorization;

namespace Assets.Scripts.Naurasha {
    public class MagnetIntroSpeech : IntroSpeech {
        private const string DLC_FOR_MAGNET_FACT = "2. Naurasha (MPPP)";
        protected override void Resume() {
            currentActionIndex++;
            if (currentActionIndex < _taskData.speeches.Count && currentActionIndex < sayCallbacks.Count) {
                SayOrPlay(_taskData.speeches[currentActionIndex], sayCallbacks[currentActionIndex]);
            } else {
                if (AuthorizationController.Instance.IsAuthorized) {
                    FactGUINaurasha.Instance.SpecificFactShow("", DLC_FOR_MAGNET_FACT, "fact_speech_406");
                } else {
                    StopTask();
                }
            }
        }
    }
}
