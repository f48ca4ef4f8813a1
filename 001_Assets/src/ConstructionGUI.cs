/*
 * Base for line views that hold nested operands. Subclasses supply the methods and the layout, and
 * InstantiateGui spawns a child view under an owner and binds it to data. The default SetupOperand
 * only destroys an existing child and returns null.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class ConstructionGUI : CodeLineGUI
{
    protected abstract Method MethodAt(int methodIndex);
    protected abstract void RemoveMethod(Binder binder);
    protected abstract void SetupGui();

    protected virtual GameObject SetupOperand(GameObject owner, GameObject child, int methodIndex)
    {
        if (child != null)
        {
            Destroy(child);
        }
        return null;
    }

    protected GameObject InstantiateGui(GameObject owner, GameObject prefab, Method.Data data)
    {
        GameObject childGui = Instantiate(prefab, owner.transform);
        childGui.GetComponent<DataBinded>().SetData(data);
        return childGui;
    }
}
