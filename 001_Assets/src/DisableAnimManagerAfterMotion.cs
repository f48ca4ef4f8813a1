/*
 * Moves in local space toward target and, on arrival, disables only this component while the
 * object stays active. The empty OnDisable keeps the base class from snapping the object back to a
 * default.
 */
using UnityEngine;

public class DisableAnimManagerAfterMotion : AnimationObjects
{
    protected override void FixedUpdate()
    {
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.fixedDeltaTime);
        if (Vector3.Distance(transform.localPosition, target) < MIN_AFTER_TARGET)
        {
            enabled = false;
        }
    }

    protected override void OnDisable()
    {
        
    }
}
