/*
 * Grows the image's sizeDelta linearly over playTime, from its size at Perform to initial ×
 * scaleFactor, then stops. It needs an AutoScaleImage on the object, whose resizes re-record
 * initial.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpElementScale : HelpElementImage
{
    protected AutoScaleImage scaler;
    public float scaleFactor;
    public Vector2 initial;
    protected RectTransform rect;

    protected override void Perform()
    {
        initial = rect.sizeDelta;
        startTime = Time.time;
    }

    public override void Reset()
    {
        base.Reset();
        rect.sizeDelta = initial;
    }

    protected override void Prepare()
    {
        base.Prepare();
        rect = GetComponent<RectTransform>();
        scaler = GetComponent<AutoScaleImage>();
        scaler.OnResize += Resized;
        initial = rect.sizeDelta;
    }

    void Resized()
    {
        initial = rect.sizeDelta;
    }

    void Update()
    {
        if (isPlaying && rect.sizeDelta != initial * scaleFactor)
        {
            // Lerp clamps t at 1, so the size reaches the target and the next check stops the
            // step. For example, initial (100,50) with factor 2 gives (150,75) halfway.
            rect.sizeDelta = Vector2.Lerp(initial, initial*scaleFactor, (Time.time - startTime) / playTime);
        }

        if (isPlaying && rect.sizeDelta == initial * scaleFactor)
        {
            Stop();
        }
    }
}
