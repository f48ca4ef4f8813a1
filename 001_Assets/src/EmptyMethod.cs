/*
 * A placeholder for an unfilled slot. It labels itself without a class prefix and, through
 * SelectMethodSlot, asks CodeEditor to target this slot.
 */
using UnityEngine;
using Newtonsoft.Json;


public class EmptyMethod : Method {

    [SerializeField] protected GameObject prefab;

    Construction construction;

    protected override string FullLabel {
        get {
            return Label;
        }
    }

    public void SelectMethodSlot () {
        CodeEditor.Instance.SelectEmptySlot (this);
    }

    public override GameObject Prefab {
        get {
            return prefab;
        }
    }
}
