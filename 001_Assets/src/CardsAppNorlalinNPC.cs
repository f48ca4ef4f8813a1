/*
 * NPC whose idle loop waits idleTalkDelay real-time seconds and then, if it is not talking and no
 * lesson plays, says an idle line with 25% chance when any exist, or plays the idle animation.
 */
using UnityEngine;
using System.Collections;

public class CardsAppNorlalinNPC : NPC {
    protected override IEnumerator Idle() {
        yield return new CustomWaitForSecondsRealtime(idleTalkDelay, () => {
            if (!IsTalkingNow && LessonPlayerController.PlayingLesson == null) {
                if (questSpeeches?.idle != null && questSpeeches.idle.Count > 0 && Random.Range(0f, 1f) < 0.25f) {
                    SayIdle();
                    // Returning here skips the restart below, so the idle loop stops after an idle
                    // line.
                    return;
                }
                animations.Idle();
            }
            StartCoroutine(nameof(Idle));
        });
    }
}
