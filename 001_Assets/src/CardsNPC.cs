/*
 * NPC for the cards screen that registers itself with QuestController in Awake and turns its
 * start, show, hide and idle behaviour into no-ops, while Appear just runs its callback at once.
 * Pausing records how much of the current clip is left, so ContinueTalking can unpause the audio
 * and restart SayNext with that remaining time.
 */
using UnityEngine;
using System;
using System.Collections;

public class CardsNPC : NPC {
    private float sayTimeRemaining;

    protected override void Start() {
    }

    public override void Show(bool state) {
    }

    protected override void Awake() {
        animatedObject = GetComponent<ITalking>();
        QuestController.Instance.AddNpc(this);
    }

    public override void ShutUp() {
        StopCurrentSaying();
    }

    public override void Appear(Action callback) {
        callback?.Invoke();
    }

    public override void Hide() {
    }

    public override void PauseTalking() {
        if (audioSource.isPlaying) {
            audioSource.Pause();
            // Remaining time is clip length minus playback position, e.g. a 10 s clip paused at
            // 3.5 s leaves 6.5 s.
            sayTimeRemaining = audioSource.clip.length - audioSource.time;
            StopCoroutine(sayNextCoroutine);
        }
    }

    public override void ContinueTalking() {
        audioSource.UnPause();
        sayNextCoroutine = StartCoroutine(SayNext(sayTimeRemaining));
    }

    public override void Ok() {
    }

    public override void UnFreeze() {
    }

    protected override IEnumerator Idle() {
        yield break;
    }
}
