/*
 * Blinks the image while playing: it is shown for showOnesTime and hidden for hideOnesTime in
 * turn, each phase timed from startPeriodTime, until playTime has passed. Disabling the component
 * hides the image.
 */
using UnityEngine;

public class HelpElementFlesh : HelpElementShowHide
{
    public float showOnesTime;

    public float hideOnesTime;

    protected float startPeriodTime;

    protected override void Perform()
    {
        base.Perform();
        startPeriodTime = Time.time;
    }

    void Update()
    {
        if (isPlaying)
        {
            if (Time.time > startPeriodTime + showOnesTime  && isImageVisible)
            {
                HideImage();
                // Restarting the period here makes the hidden check just below wait a full
                // hideOnesTime.
                startPeriodTime = Time.time;
            }

            if (Time.time > startPeriodTime + hideOnesTime && !isImageVisible)
            {
                ShowImage();
                startPeriodTime = Time.time;
            }

            if (Time.time > startTime + playTime)
            {
                Stop();
            }
        }
    }

    void OnDisable()
    {
        HideImage();
    }


}
