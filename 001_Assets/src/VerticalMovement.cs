/*
 * Moves the object up and down along local y between startY and startY+maxDelta on each physics
 * step, unless the config made it static. Init must run first. The Y setter saves the old y, so
 * comparing with previousY shows the last direction, and reaching a bound flips it.
 */
using UnityEngine;

public class VerticalMovement : ObjectMovement
{
    protected float startY, minY, maxY, previousY;

    public override void Init()
    {
        startY = gameObject.transform.localPosition.y;
        maxY = maxDelta > 0 ? startY + maxDelta : startY;
        minY = maxDelta > 0 ? startY : startY + maxDelta;
        previousY = startY;
    }

    public override void Reset()
    {
        Y = startY;
    }
    
    protected virtual float Y
    {
        get => gameObject.transform.localPosition.y;
        set
        {
            previousY = gameObject.transform.localPosition.y;
            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, value,
                gameObject.transform.localPosition.z);
        }
    }


    protected virtual void FixedUpdate()
    {
        if (isStatic) return;
        if (Y >= previousY)
        {
            if (Y >= maxY) Y -= K * Speed;
            else Y += K * Speed;
        }
        else
        {
            if (Y <= minY) Y += K * Speed;
            else Y -= K * Speed;
        }
    }
}
