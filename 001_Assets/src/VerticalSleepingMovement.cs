/*
 * Vertical mover that alternates moving and pausing: after waking it moves for half its period,
 * then stays still for sleepTime. fallAsleepTime and wakeUpTime hold the time of the last switch,
 * and NaN marks whichever state is not current. The IsSleeping getter switches state as a side
 * effect. Reset puts it to sleep at once.
 */
using UnityEngine;

public class VerticalSleepingMovement : VerticalMovement
{
    public float sleepTime;
    protected float wakeUpTime;
    protected float fallAsleepTime = float.NaN;

    protected bool IsSleeping
    {
        get
        {
            if (float.IsNaN(fallAsleepTime))
            {
                if (Time.time > wakeUpTime + time * 0.5f)
                {
                    IsSleeping = true;
                    return true;
                }

                return false;
            }

            if (Time.time > fallAsleepTime + sleepTime)
            {
                IsSleeping = false;
                return false;
            }

            return true;
        }
        set
        {
            fallAsleepTime = value ? Time.time : float.NaN;
            wakeUpTime = value ? float.NaN : Time.time;
        }
    }

    public override void Reset()
    {
        base.Reset();
        fallAsleepTime = Time.time;
        wakeUpTime = float.NaN;
    }

    protected override void FixedUpdate()
    {
        if (IsSleeping) return;

        if (Y >= previousY)
        {
            // Steps here use Speed without the K sign factor used in the base class.
            if (Y >= maxY) Y -= Speed;
            else Y += Speed;
        }
        else
        {
            if (Y <= minY) Y += Speed;
            else Y -= Speed;
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void ConfigureSleep(float horizontalPeriod)
    {
        // With a horizontal period of 6 and an own period of 2, the sleep lasts 2 s, so 1 s of
        // moving plus 2 s of sleep fill half the horizontal period.
        sleepTime = (horizontalPeriod - time) * 0.5f;
    }
}
