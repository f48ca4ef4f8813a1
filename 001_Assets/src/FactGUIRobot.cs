/*
 * Registers itself as the shared FactGUI instance. The first wins and later copies are destroyed,
 * unless PreloaderContent.outOfAccount is set, when the newest replaces it. Instance is null for
 * other subclasses.
 */
using UnityEngine;

public class FactGUIRobot : FactGUI
{
    public new static FactGUIRobot Instance
    {
        get { return FactGUI.Instance as FactGUIRobot; }
    }

    protected override void Awake()
    {
        if (FactGUI.Instance == null)
        {
            FactGUI.Instance = this;
        }
        else if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
        }
        else
        {
            FactGUI.Instance = this;
        }
    }
}
