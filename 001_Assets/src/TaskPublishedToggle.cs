/*
 * A click skips the toggle's own switching and calls PublicationTask on the parent TaskChooseGUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TaskPublishedToggle : Toggle
{
    public override void OnPointerClick(PointerEventData eventData)
    {
        GetComponentInParent<TaskChooseGUI>().PublicationTask();
    }
}
