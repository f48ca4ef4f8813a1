/*
 * Moves the object back and forth along local x between startX and startX+maxDelta on each physics
 * step, unless the config made it static. Init must run first to fix the bounds. The X setter
 * stores the old x in previousX, so comparing against it shows which way the last step went.
 */
using UnityEngine;

public class HorizontalMovement : ObjectMovement
{
    protected float startX, minX, maxX, previousX;

    public override void Init()
    {
        startX = gameObject.transform.localPosition.x;
        // A negative maxDelta puts the range below the start: startX 5 and maxDelta -3 give the
        // range 2..5.
        maxX = maxDelta > 0 ? startX + maxDelta : startX;
        minX = maxDelta > 0 ? startX : startX + maxDelta;
        previousX = startX;
    }

    public override void Reset()
    {
        X = startX;
    }

    protected virtual float X
    {
        get => gameObject.transform.localPosition.x;
        set
        {
            previousX = gameObject.transform.localPosition.x;
            gameObject.transform.localPosition =
                new Vector3(value, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
        }
    }


    protected virtual void FixedUpdate()
    {
        if (isStatic) return;

        if (X >= previousX)
        {
            if (X >= maxX) X -= K * Speed;
            else X += K * Speed;
        }
        else
        {
            if (X <= minX) X += K * Speed;
            else X -= K * Speed;
        }
    }
}
