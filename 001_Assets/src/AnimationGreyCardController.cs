/*
 * Grey card animation whose stop step runs the shared callback, which is kept after firing because
 * Start turns clearing off.
 */
using UnityEngine;

public class AnimationGreyCardController : AnimationManager
{
    protected void Start()
    {
        nullCallback = false;
    }

    public override void StopAnimation()
    {
        CallBack();
    }
    
    public void ClickMouseSound()
    {
        
    }
}
