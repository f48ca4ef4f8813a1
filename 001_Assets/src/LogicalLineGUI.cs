/*
 * Editor view of a Logical block with two operand slots. Each slot is rebuilt from the block's
 * child at index 0 or 1, with the block's RemoveMethod as the select callback. Removing a child
 * rebuilds both slots.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogicalLineGUI : ConstructionGUI {
    [SerializeField] protected GameObject delButton, first, second, defaultPrefab, numericPrefab;
    protected GameObject firstGUI, secondGUI;
    protected Logical logical;

    protected Logical Logical{
        get{
            return logical;
        }
    }

    public override void SetData(object data)
    {
        _data = data as Method.Data;
        base.SetData (data);
        if (_data == null)
            return;
        classImage.sprite = _data.classSprite;
        methodImage.sprite = _data.sprite;
        _text.text = _data.label;
        _data.view = this;
        logical = _data.owner as Logical;
        SetupGui();
    }

    protected override GameObject SetupOperand (GameObject owner, GameObject child, int methodIndex) {
        base.SetupOperand (owner, child, methodIndex);
        Method method = MethodAt (methodIndex);
        // With no child at this index, the slot field becomes null.
        if (method == null)
            return null;
        // Numeric values use numericPrefab, empty placeholders keep their own prefab, and anything
        // else uses defaultPrefab. The empty check comes last, so it wins.
        GameObject prefab = defaultPrefab;
        if (method as NumericValue != null)
        {
            prefab = numericPrefab;
        }
        if (method is EmptyMethod) {
            prefab = method.Prefab;
        }
        child = InstantiateGui (owner, prefab, method.InitAndGetMethodData (this.Logical.RemoveMethod));
        return child;
    }

    protected override Method MethodAt (int methodIndex) {
        return this.Logical.MethodAt (methodIndex);
    }

    protected override void RemoveMethod (Binder binder) {
        Method method = binder.owner as Method;
        this.Logical.RemoveMethod (method);
        SetupGui ();
    }

    protected override void SetupGui () {
        firstGUI = SetupOperand (first, firstGUI, 0);
        secondGUI = SetupOperand (second, secondGUI, 1);
    }

    public virtual void AddMethod (Method method) {
        this.Logical.AddMethod (method);
        // Adding the first operand (count 1) rebuilds only the first slot; adding the second
        // (count 2) also rebuilds the second slot.
        if (this.Logical.MethodCount == 2) {
            secondGUI = SetupOperand (second, secondGUI, 1);
        }
        firstGUI = SetupOperand (first, firstGUI, 0);
    }

}
