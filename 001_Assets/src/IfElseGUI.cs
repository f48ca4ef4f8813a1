/*
 * Editor view of an IfElse block with three rows: the condition, the true branch and the false
 * branch. SetData binds the view to the block, and SetupGui rebuilds each row from the block's
 * current children. Each child row gets the block's RemoveMethod as its select callback.
 * RemoveMethod here takes the bound child out of the block and rebuilds all rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IfElseGUI : ConstructionGUI
{
    [SerializeField] protected GameObject logicalLine, ifLine, elseLine, defaultPrefab, logicalPrefab;
    [SerializeField] protected Image del;
    protected GameObject logicalGui;
    protected IfElse ifElse;
    protected List<GameObject> ifGui = new List<GameObject>();
    protected List<GameObject> elseGui = new List<GameObject>();
    public override void SetData(object data)
    {
        _data = data as Method.Data;
        base.SetData(data);
        // Base binding runs even for null data; only filling in the images, text and rows is
        // skipped.
        if (_data == null)
            return;
        classImage.sprite = _data.classSprite;
        methodImage.sprite = _data.sprite;
        _text.text = _data.label;
        // The data keeps a back-reference to this view for later lookups through Data.CodeLineGui.
        _data.view = this;
        ifElse = _data.owner as IfElse;
        if (CodeEditor.Instance.Code.playCode)
        {
            SetupForPlayCode();
        }
        SetupGui();
    }

    protected void SetupTrue()
    {
        RemoveTrueMethod();
        GameObject prefab = defaultPrefab;
        foreach (Method child in ifElse.TrueBranch)
        {
            // A null child ends the loop, so children after it get no row.
            if (child == null)
                return;
            // Children without their own prefab fall back to defaultPrefab.
            if (child.Prefab != null)
            {
                prefab = child.Prefab;
            }
            else
            {
                prefab = defaultPrefab;
            }
            ifGui.Add(InstantiateGui(ifLine, prefab, child.InitAndGetMethodData(ifElse.RemoveMethod)));
        }
    }
    protected void SetupFalse()
    {
        RemoveFalseMethod();
        GameObject prefab = defaultPrefab;
        foreach (Method child in ifElse.FalseBranch)
        {
            if (child == null)
                return;
            if (child.Prefab != null)
            {
                prefab = child.Prefab;
            }
            else
            {
                prefab = defaultPrefab;
            }
            elseGui.Add(InstantiateGui(elseLine, prefab, child.InitAndGetMethodData(ifElse.RemoveMethod)));
        }            
    }

    protected override Method MethodAt(int methodIndex)
    {
        return ifElse.MethodAt(methodIndex);
    }

    protected override void RemoveMethod(Binder binder)
    {
        Method method = binder.owner as Method;
        ifElse.RemoveMethod(method);
        SetupGui();
    }

    protected void RemoveTrueMethod()
    {
        for (int i = 0; i < ifGui.Count; i++)
        {
            Destroy(ifGui[i]);
        }
    }
    protected void RemoveFalseMethod()
    {
        for (int i = 0; i < elseGui.Count; i++)
        {
            Destroy(elseGui[i]);
        }
    }
    protected override void SetupGui()
    {
        logicalGui = SetupLogical(logicalGui);
        SetupTrue();
        SetupFalse();
    }

    private GameObject SetupLogical(GameObject gui)
    {
        // The base operand setup runs first but its return value is not kept. A missing condition
        // leaves logicalGui null.
        base.SetupOperand(logicalLine, gui, 0);
        Method method = ifElse.Logical;
        if (method == null)
            return null;
        // An empty placeholder keeps its own prefab so it still looks like a slot; any real
        // condition uses logicalPrefab.
        if (method is EmptyMethod)
        {
            gui = InstantiateGui(logicalLine, method.Prefab, method.InitAndGetMethodData(ifElse.RemoveMethod));
        }else
        {
            gui = InstantiateGui(logicalLine, logicalPrefab, method.InitAndGetMethodData(ifElse.RemoveMethod));
        }
        return gui;
    }
}
