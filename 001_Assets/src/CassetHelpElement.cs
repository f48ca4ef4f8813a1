/*
 * Plays all child elements at once and stops only after every child has stopped and its own
 * playTime has run out.
 */
using UnityEngine;

public class CassetHelpElement : MultiHelpElement
{

    protected override void Perform()
    {
        foreach (HelpElement el  in elemets)
        {
            el.Play();
        }
    }

    protected override void ChildStoped(HelpElement element)
    {
        stopedChildCount++;
        if (stopedChildCount >= elemets.Count)
        {
            if (Time.time >= startTime + playTime)
            {
                Stop();
            }
            else
            {
                // With startTime 2, playTime 5 and the time now 4, Stop runs in 3 s.
                Invoke("Stop", (startTime + playTime) - Time.time);
            }
           
        }
    }

    private void Update()
    {
    }
}
