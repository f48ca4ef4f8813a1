/*
 * Item with inverted visibility: the staged-visibility callback stores the negated flag, and Show
 * displays it only for a false state while the current sensor is connected.
 */
using UnityEngine;

public class AntiItem : Item
{
    protected override void ChekMyVisibility()
    {
        if (string.IsNullOrEmpty(Id))
            return;
        QuestController.Instance.SetStagedObjectVisibilityAsync(this, b =>
        {
            IsOn = !b;
        });
    }

    public override void Show(bool state)
    {
        base.Show(!state && SensorsController.TypedInstance.IsCurrentSensorConnected());
    }
}
