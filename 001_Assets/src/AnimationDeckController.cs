/*
 * Controls a deck animation: stopping clears the hashed shake bool, and a dissolve callback fires
 * at most once per assignment.
 */
using UnityEngine;

public class AnimationDeckController : AnimationManager
{
    private static readonly int Shake = Animator.StringToHash("shake");

    public System.Action dissolveCallback;

    public override void StopAnimation()
    {
        animationObject.SetBool(Shake, false);
    }

    public void DissolveShadowDeck()
    {
        if (dissolveCallback == null) return;
        dissolveCallback();
        // Cleared after firing, so a repeated call does nothing until a new callback is assigned.
        dissolveCallback = null;
    }
}
