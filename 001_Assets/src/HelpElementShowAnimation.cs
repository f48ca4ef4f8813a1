/*
 * After the base Perform, plays the named Animator state. Update stops the element once playTime
 * has elapsed since its start.
 */
using UnityEngine;


[RequireComponent(typeof(Animator))]
public class HelpElementShowAnimation : HelpElementShowHide
{
    public string animationName;

    protected Animator animator;

    protected override void Prepare()
    {
        base.Prepare();
        animator = GetComponent<Animator>();
    }

    protected override void Perform()
    {
        base.Perform();
        animator.Play(animationName);
    }


    void Update()
    {
        if (isPlaying)
        {
            if (Time.time > startTime + playTime)
            {
                Stop();
            }
        }


    }
}
