/*
 * A click skips Toggle's own switching and calls Warning on the parent TaskTypeGUI.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TypeToggle : Toggle
{
    public override void OnPointerClick(PointerEventData eventData)
    {
        GetComponentInParent<TaskTypeGUI>().Warning();
    }
}
