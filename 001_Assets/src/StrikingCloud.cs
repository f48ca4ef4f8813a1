/*
 * Makes a black cloud strike every period seconds by having Strike call Blow and then reschedule
 * itself. Disabling the object cancels the chain, and a period of zero or less never starts it.
 */
using UnityEngine;

public class StrikingCloud : BlackCloud
{
    [SerializeField]
    private AudioSource strikingSource;
    public float period;

    private void Strike()
    {
        Blow();
        Invoke("Strike", period);
    }

    private void OnDisable()
    {
        CancelInvoke();
    }

    protected override void Start()
    {
        base.Start();

        if (period > 0) Strike();
    }
}
