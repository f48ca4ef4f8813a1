using UnityEngine;

/// <summary>
/// Class used for timers per frame
/// </summary>
public class CountdownTimer
{
    private float _countdown = 0.0f;
    
    public void Reset(float resetVaue)
    {
        _countdown = resetVaue;
    }
    
    public void CountDown()
    {
        // Subtracts the real frame time, so the timer counts seconds, not frames, and must be
        // called once per frame.
        _countdown -= Time.deltaTime;
    }

    public bool Expired()
    {
        return _countdown <= 0;
    }
}
