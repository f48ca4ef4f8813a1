/*
 * A striking cloud that also drifts left and right in FixedUpdate while its animator is enabled.
 * It stays within randomMove of its starting x and moves at a random speed.
 */
using UnityEngine;

public class StrikingMovingCloud : StrikingCloud
{
    [SerializeField]
    [Tooltip("Случайное перемещение по оси х")]
    [Range(0f, 100f)]
    private float randomMove = 3f;
    [SerializeField]
    [Tooltip("Период перемещения")]
    [Range(0f, 100f)]
    private float movePeriod = 2f;

    private float initialX;
    private float xMin;
    private float xMax;
    private float speed;
    private bool currentDirection;

    protected override void Start()
    {
        base.Start();
        initialX = X;

        // For example, randomMove 3 picking 1.5, with deltaTime 0.02 and movePeriod 2, gives 0.015
        // units per physics step.
        speed = UnityEngine.Random.Range(0f, randomMove) * Time.deltaTime / movePeriod;

        xMin = initialX - randomMove;
        xMax = initialX + randomMove;

        // Integer Range(-1, 1) returns -1 or 0, so each direction is picked about half the time.
        currentDirection = UnityEngine.Random.Range(-1, 1) >= 0;
    }

    private float X
    {
        get { return transform.position.x; }
        set { transform.position = new Vector3(value, transform.position.y, transform.position.z); }
    }

    protected void FixedUpdate()
    {
        if (!animator.enabled) return;

        X = currentDirection ? X + speed : X - speed;

        if (X >= xMax || X <= xMin)
        {
            currentDirection = !currentDirection;
        }
    }

    protected override void LateUpdate()
    {
        MakeVisible();
    }
}
