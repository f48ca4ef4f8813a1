/*
 * Stops the collect animation by clearing the Animator's Collect bool parameter.
 */
using UnityEngine;

public class AnimationCollectController : AnimationManager
{
    public override void StopAnimation()
    {
        animationObject.SetBool("Collect", false);
    }
}
