/*
 * Base for back-and-forth movers whose amplitude comes from config text. Subclasses supply Init,
 * Reset and the stepping, and AfterMove reruns Init. Speed is the per-frame step that covers
 * 2*maxDelta in one period of time seconds.
 */
using System.Globalization;
using UnityEngine;

public class ObjectMovement : MonoBehaviour, IMovable, IConfigurable
{
    [SerializeField] protected float maxDelta, time;
    protected bool isStatic;
    public float Period => time;

    protected const char DELIMITER = ',';
    protected const float BASE_MAX = 20f;
    protected const float BASE_TIME = 3f;

    public virtual void Init()
    {
    }

    protected virtual float Speed => 2 * maxDelta * Time.deltaTime / time;

    protected virtual float K => maxDelta >= 0 ? 1 : -1;

    public virtual void AfterMove()
    {
        Init();
    }

    public virtual void Configure(string config)
    {
        // Configure keeps the earlier amplitude-to-period ratio. A fresh mover (time and maxDelta
        // both 0) given "10" gets a period of |10*3/20| = 1.5 s. "5,15" first picks a random
        // amplitude in that range, and an amplitude of 0 makes the mover static.
        var speed = time > 0 ? time : BASE_TIME;
        var max = maxDelta > 0 ? maxDelta : BASE_MAX;

        var parts = config.Split(DELIMITER);
        if (parts.Length <= 1)
            maxDelta = float.Parse(config, CultureInfo.InvariantCulture);
        else
        {
            float min = float.Parse(parts[0], CultureInfo.InvariantCulture);
            float max1 = float.Parse(parts[1], CultureInfo.InvariantCulture);

            maxDelta = UnityEngine.Random.Range(min, max1);
        }

        if (maxDelta == 0)
        {
            isStatic = true;
            return;
        }

        time = Mathf.Abs(maxDelta * speed / max);
    }

    public virtual void Reset()
    {
    }
}
