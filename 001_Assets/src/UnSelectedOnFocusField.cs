/*
 * Input field that puts the caret at the end of its text instead of leaving the text selected.
 * After ActivateFieldWithUnSelect the move happens in the next LateUpdate, once base processing
 * has run. After a deselect it happens on the next pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnSelectedOnFocusField : InputField
{
    private bool focused = false;
    private bool deActivated = false;

    public void ActivateFieldWithUnSelect()
    {
        focused = true;
        ActivateInputField();
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        deActivated = true;
        DeactivateInputField();
        base.OnDeselect(eventData);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (deActivated)
        {
           MoveTextEnd(true);
           deActivated = false;
        }

        base.OnPointerClick(eventData);
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (!focused)
        {
            return;
        }

        MoveTextEnd(true);
        focused = false;
    }
}
