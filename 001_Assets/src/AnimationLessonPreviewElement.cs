/*
 * Bézier-moved preview element that exposes its lesson GUI pieces and a busy flag, so callers can
 * reserve it, fly it, and release it. When it reaches the target, it hides itself, resets the
 * curve parameter and fires the one-shot callback, which also clears the motion flag and frees the
 * element. OnStartPosition and OnFinishPosition let callers jump to either end, and the jump to
 * the end counts only while a motion started by OnStartPosition is still running.
 */
using UnityEngine;

public class AnimationLessonPreviewElement : AnimationCometOnUI
{
    [SerializeField] private LessonElementCardGUI animationCardGui;
    [SerializeField] private CardsAppSchoolTestGUI animationTestGui;
    [SerializeField] private LessonElementFactRequestGUI animationFactRequest;
    [SerializeField] private LessonElementTestRequestGUI animationTestRequest;
    [SerializeField] private LessonElementPupilSlideGUI animationPupilSlideGUI;
    
    public LessonElementCardGUI AnimationCardGui => animationCardGui;
    public CardsAppSchoolTestGUI AnimationTestGui => animationTestGui;
    public LessonElementFactRequestGUI AnimationFactRequest => animationFactRequest;
    public LessonElementTestRequestGUI AnimationTestRequest => animationTestRequest;
    public LessonElementPupilSlideGUI AnimationPupilSlideGUI => animationPupilSlideGUI;
    public Vector3 OutSideTarget { get; set; }
    public bool IsBusy { get; protected set; }
    private bool objectInMotion;

    /// <summary>
    /// This empty override skips the base Start, so startPosition and the default positions are not
    /// read from the transform; they stay at zero unless set through the public setters.
    /// </summary>
    protected override void Start()
    {
        
    }

    /// <summary>
    /// This replaces the base OnDisable, so disabling the element does not snap it back to a
    /// default position; it only releases the reservation.
    /// </summary>
    protected override void OnDisable()
    {
        Free();
    }

    protected override void FixedUpdate()
    {
        MoveObject(startPosition, target);
        if (Vector3.Distance(transform.position, target) < 0.001f)
        {
            BaseOnFinishPosition();
        }
    }

    protected override void CallbackAfterMotionExe()
    {
        base.CallbackAfterMotionExe();
        objectInMotion = false;
        Free();
    }
    
    private void BaseOnFinishPosition()
    {
        // The element is deactivated before the callback runs, so the callback sees it inactive,
        // and OnDisable has already freed it. Resetting count makes the next activation start the
        // curve from the beginning.
        gameObject.SetActive(false);
        count = 0;
        CallbackAfterMotionExe();
    }

    public void OnStartPosition()
    {
        transform.position = startPosition;
        objectInMotion = true;
    }
    
    public void OnFinishPosition()
    {
        // This is a no-op unless OnStartPosition ran and the motion has not yet finished, because
        // CallbackAfterMotionExe clears the flag.
        if (!objectInMotion)
        {
            return;
        }

        transform.position = target;
        BaseOnFinishPosition();
    }
    
    public void Reserve()
    {
        // IsBusy is cleared by Free, which runs on disable and after every finished motion.
        IsBusy = true;
    }
    
    public void Free()
    {
        IsBusy = false;
    }
}
