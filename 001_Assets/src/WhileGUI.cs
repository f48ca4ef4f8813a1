using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the graphical representation of a <see cref="While"/> code construction instance.
/// </summary>
public class WhileGUI : ConstructionGUI
{
    /// <summary>
    /// The GameObject that serves as the parent for the logical part of the construction.
    /// </summary>
    [SerializeField] protected GameObject logicalLine;
    /// <summary>
    /// The GameObject that serves as the parent for the "while" part of the construction and its body.
    /// </summary>
    [SerializeField] protected GameObject whileLine;
    /// <summary>
    /// By default, the default prefab to represent the body of the construction.
    /// This prefab will be used for instantiate GameObjects for methods in the body of the construction.
    /// </summary>
    [SerializeField] protected GameObject defaultPrefab;
    /// <summary>
    /// By default, the default prefab to represent  "while" logical part.
    /// </summary>
    [SerializeField] protected GameObject logicalPrefab;

    /// <summary>
    /// GameObject representing the logical part.
    /// </summary>
    protected GameObject logicalGui;
    /// <summary>
    /// The instance of "while" construction this GUI represents.
    /// </summary>
    protected While whileObj;

    /// <summary>
    /// List of GameObjects representing the "while" part and its body.
    /// </summary>
    protected List<GameObject> whileGui = new List<GameObject>();

    /// <summary>
    /// Sets the data for this WhileGUI instance.
    /// </summary>
    /// <param name="data">Object representing data to set.</param>
    public override void SetData(object data)
    {
        _data = data as Method.Data;
        base.SetData(data);
        if (_data == null)
        {
            return;
        }
        classImage.sprite = _data.classSprite;
        methodImage.sprite = _data.sprite;
        _text.text = _data.label;
        _data.view = this;
        whileObj = _data.owner as While;
        // In play mode, setup for play code is done before the construction GUI is built.
        if (CodeEditor.Instance.Code.playCode) SetupForPlayCode();
        SetupGui();
    }

    /// <summary>
    /// Sets up the body of this WhileGUI instance.
    /// </summary>
    protected void SetupWhile()
    {
        // Rows from the last build are destroyed before new ones are made, but the list is never
        // cleared, so it keeps growing with destroyed entries.
        RemoveWhileMethod();
        GameObject prefab = defaultPrefab;
        foreach (var method in whileObj.TrueBranch)
        {
            // A null branch entry stops the build there, and later entries get no row.
            if (method == null) return;
            // A method's own prefab is used when it has one; otherwise the default body prefab is
            // used.
            if (method.Prefab != null) prefab = method.Prefab;
            else prefab = defaultPrefab;
            whileGui.Add(InstantiateGui(whileLine, prefab, method.InitAndGetMethodData(whileObj.RemoveMethod)));
        }
    }

    /// <summary>
    /// Returns the method at the given index in the "while" code construction.
    /// </summary>
    /// <param name="methodIndex">The index of the method to return.</param>
    /// <returns>The method at the given index.</returns>
    protected override Method MethodAt(int methodIndex)
    {
        return whileObj.MethodAt(methodIndex);
    }
    /// <summary>
    /// Removes the method with the given binder from the GUI and the underlying "while" construction.
    /// </summary>
    /// <param name="binder">The binder of the method to remove.</param>
    protected override void RemoveMethod(Binder binder)
    {
        Method method = binder.owner as Method;
        // Removal goes through the While construction, and the GUI is then rebuilt from its state.
        whileObj.RemoveMethod(method);
        SetupGui();
    }
    /// <summary>
    /// Removes the game objects representing the methods in the body of the "while" code construction.
    /// </summary>
    protected void RemoveWhileMethod()
    {
        for (int i = 0; i < whileGui.Count; ++i)
        {
            Destroy(whileGui[i]);
        }
    }
    /// <summary>
    /// Sets up the graphical representation of the given "while" code construction.
    /// </summary>
    protected override void SetupGui()
    {
        logicalGui = SetupLogical(logicalGui);
        SetupWhile();
    }
    /// <summary>
    /// Sets up the graphical representation of the given "while" code construction's logical part.
    /// </summary>
    /// <param name="gui">The gameobject representing logical expression of "while" construction.</param>
    /// <returns>The gameobject representing logical expression of "while" construction.</returns>
    private GameObject SetupLogical(GameObject gui)
    {
        // The operand slot is set up before the condition row is made again.
        SetupOperand(logicalLine, gui, 0);
        var logical = whileObj.Logical;
        if (logical == null)
            return null;
        // A placeholder condition uses its own prefab; a real condition uses the logical prefab.
        if (logical is EmptyMethod)
            gui = InstantiateGui(logicalLine, logical.Prefab, logical.InitAndGetMethodData(whileObj.RemoveMethod));
        else gui = InstantiateGui(logicalLine, logicalPrefab, logical.InitAndGetMethodData(whileObj.RemoveMethod));
        return gui;
    }

}
