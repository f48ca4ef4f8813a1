/*
 * Wraps an Animator for the boy character: it plays named states directly, toggles the IsTalk bool
 * to start or stop talking, and pauses by setting the animator speed to 0.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BoyAnimations : MonoBehaviour, ITalking, IAnimated
{
    private Animator animator;

    public bool CheckIsTalk => animator.GetBool(IsTalk);
    /// <summary>
    /// Hashing the parameter name once avoids a string lookup on every SetBool and GetBool.
    /// </summary>
    private static readonly int IsTalk = Animator.StringToHash("IsTalk");

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void PlayWaitingOut()
    {
        Play("Boy_waiting_out");
    }

    public void PlayWaitingIn()
    {
        Play("Boy_waiting_in");
    }

    public void PlayWaiting()
    {
        Play("Boy_waiting");
    }

    public void Play(string animName)
    {
        if (string.IsNullOrEmpty(animName))
            return;

        animator.Play(animName);
    }

    public void Stop()
    {
        animator.SetBool(IsTalk, false);
    }

    public void Say()
    {
        animator.SetBool(IsTalk, true);
    }

    public void GuaranteedSay()
    {
        // When layer 0 is already in Boy_talk or Boy_talk_in, Boy_waiting_out is played before
        // IsTalk is set; in every other state only the bool is set.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Boy_talk") || animator.GetCurrentAnimatorStateInfo(0).IsName("Boy_talk_in"))
            PlayWaitingOut();
        Say();
    }

    public void Pause()
    {
        animator.speed = 0;
    }

    public void UnPause()
    {
        animator.speed = 1;
    }
}
