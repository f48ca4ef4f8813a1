/*
 * Drives a Rigidbody2D so it bobs vertically around a target's height and can slide sideways onto
 * or off the screen. Start records the initial position, which supplies Y0 for the InBounds check
 * and the return point for sliding off. Each physics step either runs a pending sideways move or,
 * unless an enabler object is inactive or the game is paused, steps vertical speed toward the
 * target's height. A sideways move runs until its x check fails, then snaps to its destination and
 * clears itself, handing control back to the bobbing.
 */
using UnityEngine;

public class GravityFloat : MonoBehaviour
{
    public float maxGFloat;
    public float maxRange;
    public bool IsHolden;
    private Rigidbody2D _body;
    private float delta;
    [SerializeField] private GameObject enabler;
    [SerializeField] private Transform target;
    [SerializeField] private float speed;
    [SerializeField] private float speedX;
    [SerializeField] private float speedSensitivity;
    [SerializeField] private StartPosition startPosition;
    private float currentSpeed;
    private System.Action leavesAction;
    private Vector3 initializedPosition;

    /// <summary>
    /// Reference height for InBounds; the public setter lets other code move it after Start records
    /// the initial y.
    /// </summary>
    public float Y0 { get; set; }
    public float X0 { get; private set; }

    public StartPosition StartPositionNPC => startPosition;
    
    public enum StartPosition
    {
        Up,
        Down,
        Left,
        Right
    }

    private void Start()
    {
        _body = GetComponent<Rigidbody2D>();
        var thisTransform = transform;
        Y0 = thisTransform.position.y;
        X0 = thisTransform.localPosition.x;
        initializedPosition = thisTransform.position;
    }

    /// <summary>
    /// For a Right start this is true while local x is below X0; for any other start, while it is
    /// above X0.
    /// </summary>
    private bool CheckOffScreen =>  startPosition == StartPosition.Right ? transform.localPosition.x < X0 : transform.localPosition.x > X0;

    private bool CheckOnTarget => startPosition == StartPosition.Right ? transform.localPosition.x > target.localPosition.x : transform.localPosition.x < target.localPosition.x;

    private void FixedUpdate()
    {
        // delta is updated before any early return, so InBounds stays current during sideways
        // moves and pauses.
        delta = transform.position.y - Y0;
        // A pending sideways move takes over the whole step, bypassing the pause and enabler
        // checks.
        if(leavesAction != null)
        {
            leavesAction();
            return;
        }

        if((enabler != null && !enabler.activeSelf) || PauseController.instance.isPaused)
        {
            // Velocity is zeroed but currentSpeed is kept, so motion resumes from that speed
            // afterwards.
            _body.velocity = Vector2.zero;
            return;
        }

        // With speed 2 and sensitivity 0.5, four steps below the target take currentSpeed from 0
        // to 2; above the target it falls back the same way, so the body oscillates around the
        // target height.
        if (transform.position.y < target.position.y)
        {
            if (currentSpeed < speed)
                currentSpeed += speedSensitivity;
        }
        else
        {
            if (currentSpeed > -1.0f*speed)
                currentSpeed -= speedSensitivity;
        }
        _body.velocity = new Vector2(_body.velocity.x, currentSpeed);
    }

    public void LeavesOnSide() {
        leavesAction = () => {
            if (CheckOnTarget) {
                _body.velocity = new Vector2(speedX, 0);
            }
            else {
                ResetMoving(target.position);
            }
        };
    }

    public void LeavesToSide() {
        leavesAction = () => {
            if (CheckOffScreen) {
                _body.velocity = new Vector2(-speedX, 0);
            }
            else {
                ResetMoving(initializedPosition);
            }
        };
    }

    void ResetMoving(Vector3 targetPosition) {
        _body.velocity = new Vector2(0, 0);
        leavesAction = null;
        // Setting position directly puts the object exactly on the destination, wherever the last
        // velocity step left it.
        transform.position = targetPosition;
    }

    /// <summary>
    /// With maxRange 1, true while the last physics step found the object less than 1 unit above or
    /// below Y0.
    /// </summary>
    public bool InBounds => Mathf.Abs(delta) < maxRange;

}
