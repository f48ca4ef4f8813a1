/*
 * Moves an object along a quadratic Bézier curve from its start position, bent toward
 * bezierVector, to the target. The curve parameter count grows by one per second of fixed time.
 * Once the object is within 0.001 of the target, the one-shot callback runs and the object is
 * deactivated after 0.2 seconds, with count reset to 0 for the next flight.
 */
using UnityEngine;

public class AnimationCometOnUI : AnimationObjects
{
    [SerializeField] protected Vector3 bezierVector = new Vector3(2, 3.5f, 0);

    protected float count;
    public System.Action callbackAfterMotion;
    
    protected override void Start()
    {
        base.Start();
        // Recording the start as the default means the base OnDisable returns the object here and
        // makes it the start again.
        defaultStartPosition = startPosition;
        defaultStartLocalPosition = startLocalPosition;
    }

    protected override void FixedUpdate()
    {
        MoveObject(startPosition, target);
        
        if (Vector3.Distance(transform.position, target) < 0.001f)
        {
            CallbackAfterMotionExe();
            StartCoroutine(ObjectActiveSelf(false, 0.2f, () =>
            { 
                count = 0;
            }));
        }
    }

    protected virtual void CallbackAfterMotionExe()
    {
        callbackAfterMotion?.Invoke();
        // Clearing the delegate after invoking it lets a callback run only once per assignment,
        // even though arrival is detected on several fixed steps.
        callbackAfterMotion = null;
    }
    
    protected virtual void MoveObject(Vector3 start, Vector3 targetPosition)
    {
        if (count < 1.0f)
        {
            // With a 0.02 s fixed step, count rises by 0.02 per step and reaches 1 after about 50
            // steps. It can pass 1 slightly (0.99 + 0.02 = 1.01), but Vector3.Lerp clamps t to
            // 0..1, so the object ends exactly on the target.
            count += 1f * Time.fixedDeltaTime;

            var m1 = Vector3.Lerp(start, bezierVector, count);
            var m2 = Vector3.Lerp(bezierVector, targetPosition, count);
            transform.position = Vector3.Lerp(m1, m2, count);
        }
    }

    public virtual void SetNewBezierVector(Vector3 newBezierVector)
    {
        bezierVector = newBezierVector;
    }
}
