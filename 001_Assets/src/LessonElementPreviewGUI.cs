/*
 * Animates lesson elements in a preview list by moving their content on a separate
 * AnimationLessonPreviewElement passed in with each call. Add, delete and swap each follow the
 * same steps. They first snap any earlier motion to its finish position, copy the data into the
 * animation object's content GUIs and store the callback for the end of the motion. They then move
 * the animation object from a start position to a target. Delete and swap also clear this
 * element's own data, so during the motion only the animation object shows the content.
 */
using UnityEngine;

using TMPro;

using System;
using Newtonsoft.Json;

public class LessonElementPreviewGUI : LessonElementGUI
{
    [Header("LessonElementPreviewGUI")] [SerializeField]
    private TMP_Text orderText;

    private AnimationLessonPreviewElement animationObject;

    public bool IsInMotion =>
        animationObject != null && animationObject.gameObject.activeSelf;

    private void AnimationObjectSetData(SerializablePicturesData data)
    {
        // elementData is replaced with the result of CopyHiddenDataAndInstantiate, or null.
        // SetContent then renders it into the animation object's GUIs instead of this element's
        // own.
        elementData = (data != null ? CardsAppLessonData.CopyHiddenDataAndInstantiate(data) : null);
        
        SetContent(animationObject.AnimationCardGui,
            animationObject.AnimationTestGui,
            animationObject.AnimationFactRequest,
            animationObject.AnimationTestRequest,
            animationObject.AnimationPupilSlideGUI);
    }

    private void StartAnimation(Vector3 newStartPosition, Vector3 targetPosition)
    {
        animationObject.SetStartPosition(newStartPosition);
        animationObject.SetTarget(targetPosition);
        animationObject.OnStartPosition();
        animationObject.gameObject.SetActive(true);
    }

    private void BaseSetNewAnimation(SerializablePicturesData data, Action callback)
    {
        SetToFinishPosition();
        AnimationObjectSetData(data);
        animationObject.callbackAfterMotion = callback;
    }

    public override void SetData(object data)
    {
        InitElement(data);
    }

    public override void SetPositionElement(int position)
    {
        currentPositionInLesson = position;
    }
    
    /// <summary>
    /// Needs animationObject to be assigned. Add, Delete and Swap each assign it before they get
    /// here.
    /// </summary>
    public void SetToFinishPosition()
    {
        animationObject.OnFinishPosition();
    }

    public void AddElement(AnimationLessonPreviewElement animationObject, SerializablePicturesData data, Action callback, Vector3 targetPosition, Vector3 startPosition)
    {
        this.animationObject = animationObject;

        BaseSetNewAnimation(data, callback);
        StartAnimation(startPosition, targetPosition);
    }

    public void DeleteElement(AnimationLessonPreviewElement animationObject, Action beforeStartAnim, Action callback)
    {
        this.animationObject = animationObject;
        BaseSetNewAnimation(elementData, callback);

        animationObject.callbackAfterMotion = callback;

        // The motion starts at this element's own position and ends at the animation object's
        // outside target.
        StartAnimation(transform.position, animationObject.OutSideTarget);

        SetData(null);

        // beforeStartAnim runs only after this element's data has been cleared and the motion has
        // started.
        beforeStartAnim();
    }

    public void SetOrder(int order)
    {
        orderText.text = order.ToString();
    }

    public void SwapElement(AnimationLessonPreviewElement animationObject, Vector3 newPosition, Action callback)
    {
        // This overload starts the motion from this element's own position.
        SwapElement(animationObject, newPosition, transform.position, callback);
    }

    public void SwapElement(AnimationLessonPreviewElement animationObject, Vector3 newPosition, Vector3 startPosition, Action callback)
    {
        this.animationObject = animationObject;

        BaseSetNewAnimation(elementData, callback);
        StartAnimation(startPosition, newPosition);
        SetNullData();

    }
}
