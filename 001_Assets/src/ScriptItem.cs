/*
 * An Item whose Show toggles the enabled flag of another assigned MonoBehaviour. Without an
 * assigned script, it disables itself in Awake and skips base initialisation.
 */
using UnityEngine;

public class ScriptItem : Item 
{
    [SerializeField]
    MonoBehaviour script = null;

    protected override void Awake()
    {
        if(script == null)
        {
            enabled = false;
            return;
        }

        base.Awake();
    }
    
    public virtual bool IsOn
    {
        get{ return isOn; }
        set{ isOn = value; }
    }

    public override void Show(bool state)
    {
        script.enabled = state;
    }

}
