/*
 * Turns touch input into swipe events on non-desktop devices. Each touch's start and end positions
 * are stored. If they are more than 300 apart on either axis, OnSwipe receives the direction of
 * the larger movement. The static helpers replace OnSwipe with a handler for one axis. OnSwipe
 * must be set before Start, or the component disables itself.
 */
using System;
using UnityEngine;

public class SwipeDetector : MonoBehaviour
{
    private const float MIN_DISTANCE_DETECT_SWIPE = 300f;

    public Action<SwipeDirection> OnSwipe;

    private Vector2 touchUpPosition;
    private Vector2 touchDownPosition;

    public enum SwipeDirection
    {
        Down = 0,
        Up = 1,
        Right = 2,
        Left = 3,
    }

    private float SwipeVerticalDistance => Mathf.Abs(touchDownPosition.y - touchUpPosition.y);
    private float SwipeHorizontalDistance => Mathf.Abs(touchDownPosition.x - touchUpPosition.x);

    /// <summary>
    /// Touch positions are in pixels, so the threshold is a fixed pixel distance whatever the
    /// screen size.
    /// </summary>
    private bool SwipePassedMinDistance => SwipeVerticalDistance > MIN_DISTANCE_DETECT_SWIPE || SwipeHorizontalDistance > MIN_DISTANCE_DETECT_SWIPE;
    private bool IsVerticalSwipe => SwipeVerticalDistance > SwipeHorizontalDistance;

    public bool AvailableThisDetector => SystemInfo.deviceType != DeviceType.Desktop && OnSwipe != null;

    private void Start()
    {
        if (!AvailableThisDetector)
        {
            enabled = false;
        }
    }

    private void Update()
    {
        // All touches write into the same two fields, so with several fingers the positions of
        // different touches can mix.
        for (int i = 0; i < Input.touches.Length; i++)
        {
            Touch teouch = Input.touches[i];
            if (teouch.phase == TouchPhase.Began)
            {
                touchUpPosition = teouch.position;
                touchDownPosition = teouch.position;
            }
            if (teouch.phase == TouchPhase.Ended)
            {
                touchDownPosition = teouch.position;
                DetectSwipe();
            }
        }
    }

    private void DetectSwipe()
    {
        if (SwipePassedMinDistance)
        {
            SwipeDirection swipeDirection = SwipeDirection.Up;
            // Equal distances count as horizontal. Screen y grows upward, so start (100, 500) and
            // end (150, 900) give 400 vertical against 50 horizontal, which is Up.
            if (IsVerticalSwipe)
            {
                swipeDirection = touchDownPosition.y - touchUpPosition.y > 0 ? SwipeDirection.Up : SwipeDirection.Down;
            }
            else
            {
                swipeDirection =  touchDownPosition.x - touchUpPosition.x > 0 ? SwipeDirection.Right : SwipeDirection.Left;
            }

            OnSwipe.Invoke(swipeDirection);
            touchUpPosition = touchDownPosition;
        }
    }

    public static void SetRightLeftSwipe(SwipeDetector detector, Action rightSwipe, Action leftSwipe)
    {
        // Replaces any earlier handler; up and down swipes are ignored.
        detector.OnSwipe = (direction =>
        {
            if (direction == SwipeDirection.Right)
            {
                rightSwipe.Invoke();
            }
            else if (direction == SwipeDirection.Left)
            {
                leftSwipe.Invoke();
            }
        });
    }

    public static void SetUpDownSwipe(SwipeDetector detector, Action upSwipe, Action downSwipe)
    {
        detector.OnSwipe = (direction =>
        {
            if (direction == SwipeDirection.Up)
            {
                upSwipe.Invoke();
            }
            else if (direction == SwipeDirection.Down)
            {
                downSwipe.Invoke();
            }
        });
    }
}    
