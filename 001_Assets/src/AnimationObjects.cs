/*
 * Base mover for animated objects. Each fixed step moves the transform straight toward target at
 * speed units per second, and the object deactivates itself once it is within MIN_AFTER_TARGET of
 * the target. Start captures the transform's position as the start unless SetStartPosition was
 * called first. OnDisable snaps the object back to its default position and makes that the new
 * start. Subclasses replace FixedUpdate with other paths and reuse ObjectActiveSelf for delayed
 * activation changes.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimationObjects : MonoBehaviour
{
    [SerializeField] protected float speed = 17;
    public Vector3 target = new Vector3(-8.7f, 3.5f, 0);
    public Vector3 DefaultStartPosition => defaultStartPosition;

    protected Vector3 startPosition = Vector3.zero;
    protected Vector3 startLocalPosition = Vector3.zero;
    protected Vector3 defaultStartPosition = Vector3.zero;
    protected Vector3 defaultStartLocalPosition = Vector3.zero;
    protected const float MIN_AFTER_TARGET = 0.00001f;
    /// <summary>
    /// Set by SetStartPosition, so a start assigned before Start is not overwritten by the
    /// transform position.
    /// </summary>
    protected bool unDefaultStartPosition;

    public void SetTarget(Vector3 newTarget)
    {
        target = newTarget;
    }

    public void SetStartPosition(Vector3 newStartPosition)
    {
        startPosition = newStartPosition;
        unDefaultStartPosition = true;
    }

    public void SetDefaultStartPosition(Vector3 newDefaultPosition)
    {
        defaultStartPosition = newDefaultPosition;
    }
    
    protected virtual void Start()
    {
        if (unDefaultStartPosition)
        {
            return;
        }
        startPosition = transform.position;
        startLocalPosition = transform.localPosition;
    }

    protected virtual void FixedUpdate()
    {
        // For example, speed 17 with a 0.02 s fixed step moves at most 0.34 units per step.
        // MoveTowards never overshoots, so the distance does reach zero.
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.fixedDeltaTime);
        if (Vector3.Distance(transform.position, target) < MIN_AFTER_TARGET)
        {
            StartCoroutine(ObjectActiveSelf(false, 0));
        }
    }

    protected virtual IEnumerator ObjectActiveSelf(bool active, float delay, Action callback = null)
    {
        // The activation change and the optional callback are handed, together with the delay, to
        // the wait object as one action.
        yield return new CustomWaitForSecondsRealtime(delay,
            () =>
            {
                gameObject.SetActive(active);
                callback?.Invoke();
            });
    }
    
    /// <summary>
    /// The current world and local positions are saved as defaults before the move, so a later
    /// OnDisable returns the object to where it was; the new local position then becomes the start.
    /// </summary>
    public void ChangePosition(Vector3 newPosition)
    {
        SetDefaultStartPosition(transform.position);
        defaultStartLocalPosition = transform.localPosition;
        transform.localPosition = newPosition;
        SetStartPosition(transform.position);
        startLocalPosition = transform.localPosition;
    }

    protected virtual void OnDisable()
    {
        // The local position is assigned last, so it decides where the object ends up.
        // SetStartPosition also marks the start as explicit, so a later Start keeps it.
        transform.position = defaultStartPosition;
        transform.localPosition = defaultStartLocalPosition;
        SetStartPosition(defaultStartPosition);
        startLocalPosition = defaultStartLocalPosition;
    }
}
