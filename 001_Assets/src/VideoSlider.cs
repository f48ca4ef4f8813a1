/*
 * Seek bar for video. A press or drag on the slider image turns the pointer x into a 0..1
 * fraction, updates the fill and handle, and passes the fraction to the callback set by SetData.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VideoSlider : MonoBehaviour, IDragHandler, IPointerDownHandler
{
    [SerializeField]
    private Image slider;
    [SerializeField]
    private Image handle;

    private Action<float> videoRewind;

    public void SetData(Action<float> videoRewind)
    {
        this.videoRewind = videoRewind;
    }

    public void OnDrag(PointerEventData eventData)
    {        
        RewindVideo(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {        
        RewindVideo(eventData);
    }

    private void RewindVideo(PointerEventData eventData)
    {
        Vector2 localPoint;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(slider.rectTransform, eventData.position,
            Camera.main, out localPoint))
        {
            // InverseLerp clamps, so points past either edge give 0 or 1; for example, a rect from
            // -100 to 100 and x 50 give 0.75.
            float value = Mathf.InverseLerp(slider.rectTransform.rect.xMin, slider.rectTransform.rect.xMax, localPoint.x);
            SetSliderValues(value);
            videoRewind(value);
        }
    }

    public void SetSliderValues(float value)
    {
        slider.fillAmount = value;
        // Handle x is the slider width times the value; for example, width 200 and value 0.75 give
        // 150.
        handle.rectTransform.anchoredPosition = new Vector2(slider.rectTransform.rect.width * value, handle.rectTransform.anchoredPosition.y);
    }
}
