/*
 * Slides the anchored position linearly over playTime, from where it is at Perform to moveTo, and
 * stops on arrival. Start rescales moveTo once through AutoScaleImage, and each resize re-records
 * initial.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AutoScaleImage))]
[RequireComponent(typeof(RectTransform))]
public class HelpElementMove : HelpElementImage
{
    protected AutoScaleImage scaler;
    public Vector2 moveTo;
    public Vector2 initial;
    protected RectTransform rect;
 
    protected override void Perform()
    {
        initial = rect.anchoredPosition;
        startTime = Time.time;
    }

    public override void Reset()
    {
        base.Reset();
        rect.anchoredPosition = initial;
    }

    void Start()
    {
        moveTo = scaler.ResizeVector(moveTo);
    }

    protected override void Prepare()
    {
        base.Prepare();
      rect = GetComponent<RectTransform>();
        scaler = GetComponent<AutoScaleImage>();
        scaler.OnResize += Resized;
        initial = rect.anchoredPosition;
    }

    void Resized()
    {
        initial = rect.anchoredPosition;
    }

    void Update()
    {
        if (isPlaying  && rect.anchoredPosition != moveTo)
        {
            // t passes 1 after playTime and Lerp clamps it, so the position lands on moveTo. For
            // example, initial (0,0), moveTo (100,0) and playTime 2 give (25,0) at 0.5 s.
            rect.anchoredPosition = Vector2.Lerp(initial, moveTo, (Time.time - startTime)/playTime);
        }

        if (isPlaying && rect.anchoredPosition == moveTo)
        {
            Stop();
        }
    }
}
