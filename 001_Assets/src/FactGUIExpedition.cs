/*
 * Registers itself as the shared FactGUI instance. The first one wins and later copies are
 * destroyed, unless PreloaderContent.outOfAccount is set, when the newest replaces it. Instance is
 * null for other subclasses.
 */
using UnityEngine;

public class FactGUIExpedition : Assets.Scripts.Naurasha.FactGUINaurasha
{
    public new static FactGUIExpedition Instance
    {
        get => FactGUI.Instance as FactGUIExpedition;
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
