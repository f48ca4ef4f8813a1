/*
 * Lets a button drag a graph data display. Drag events are forwarded only between pointer down and
 * pointer up, and each event's screen position goes to
 * GraphDataDisplay.CalculateRatioAndSetNewContentPosition, which does the positioning.
 */
using CL.UI.Resizers;
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggerByButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    [SerializeField] private RectTransform draggingRectTransform;
    [SerializeField] private GraphDataDisplay graphDataDisplay;
    [SerializeField] private RectTransform buttonRectTransform;

    private bool isDragging;

    public void OnPointerDown(PointerEventData eventData)
    {
        isDragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging) return;
        
        graphDataDisplay.CalculateRatioAndSetNewContentPosition(eventData.position);
    }

    /// <summary>
    /// offsetMax.x is the button's right edge relative to its max anchor, so subtracting half the
    /// width gives the x of the button's centre on that same scale.
    /// </summary>
    public float GetOffsetX()
    {
        return buttonRectTransform.offsetMax.x - buttonRectTransform.sizeDelta.x / 2;
    }
}
