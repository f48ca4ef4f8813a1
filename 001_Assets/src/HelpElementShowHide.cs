/*
 * Shows its image and, if startHided is set, fades it in. If stopHided is set, it schedules a
 * fade-out about twelve frames' worth of time before playTime ends. Update stops the element once
 * playTime has elapsed since startTime.
 */
using UnityEngine;
using UnityEngine.UI;


public class HelpElementShowHide : HelpElementImage {
    protected override void Perform() {
        ShowImage();
        if (startHided)
            StartCoroutine(FadeIn());
        if (stopHided)
            Invoke(nameof(NeedFade), playTime  - 12 * Time.deltaTime);
    }

    void NeedFade() {
        if(isPlaying)
            StartCoroutine(FadeOut());
    }

    public override void Reset() {
        base.Reset();
    }

    protected override void Prepare() {
        base.Prepare();
    }

    void Update() {
        if (isPlaying && Time.time > startTime + playTime) {
            Stop();
        }
    }

}
