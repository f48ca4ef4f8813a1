/*
 * Builds one UI instance per data item inside a scroll view and can scroll to a given code line.
 * Assigning DataElements replaces the earlier instances. SnapTo and SnapToError wait for the end
 * of the frame; then SnapToByData rebuilds the layout and finds the matching line. When a snap is
 * due, SnapToElement moves the scroll content to that line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PrefabListView : ListView
{
    [SerializeField] protected GameObject prefab;
    [SerializeField] protected ScrollRect holder;
    protected List<GameObject> prefabList = new List<GameObject>();

    [SerializeField] protected ScrollSliderCodeLinesView codeLineSlider;
    /// <summary>
    /// Number of instances at the last snap. Snapping is skipped while this still equals the list
    /// count and code is not running.
    /// </summary>
    private int previousSnapCount = 0;
    public List<GameObject> PrefabList => prefabList;

    public override List<object> DataElements {
        get
        {
            return _dataElements;
        }
        set
        {
            if (prefabList.Count > 0)
            {
                foreach (GameObject go in prefabList)
                {
                    Destroy(go);
                }
                prefabList.Clear();
            }
            _dataElements = value;

            foreach (object data in _dataElements)
            {
                var tempPrefab = prefab;
                // An item that carries its own non-null prefab overrides the default one. Every
                // instance needs a DataBinded component for the binding below.
                if (data is IPrefabHolder itemPrefab && itemPrefab.Prefab != null)
                {
                    tempPrefab = itemPrefab.Prefab;
                }
                GameObject instance = Instantiate(tempPrefab, holder.content);
                instance.GetComponent<DataBinded>().SetData(data);
                prefabList.Add(instance);
            }
        } }

    public void SnapToError(string methodID)
    {
        StartCoroutine(WaitEndFrame(methodID, true));
    }

    public void SnapTo(string dataID)
    {
        StartCoroutine(WaitEndFrame(dataID));
    }

    IEnumerator WaitEndFrame(string dataID, bool error = false)
    {
        // Waiting lets lines created this frame exist before the search.
        yield return new WaitForEndOfFrame();
        SnapToByData(dataID,error);
    }

    public void SnapToByData(string dataID, bool error = false)
    {
        // The layout is rebuilt even when dataID is null, so positions are current for the search
        // and the scroll math.
        LayoutRebuilder.ForceRebuildLayoutImmediate(holder.content);
        if (dataID == null)
            return;
        // When several lines share the ID, the last one in child order is used.
        var needed = holder.content.GetComponentsInChildren<CodeLineGUI>().Where(child=>child.GetDataID().Equals(dataID)).LastOrDefault();
        if (needed == null)
            return;
        if (error)
        {
            needed.ErrorSelect();
            // Lowering the stored count makes the check below differ, so an error on an unchanged
            // list still scrolls. E.g. with 5 instances, a stored 5 becomes 4; since 4 != 5, the
            // view snaps and the count is set back to 5.
            previousSnapCount--;
        }
        if (previousSnapCount != prefabList.Count || CodeEditor.Instance.IsRunning)
        {
            previousSnapCount = prefabList.Count;
            SnapToElement(needed.GetComponent<RectTransform>());
        }
    }

    public void SnapToElement(RectTransform target)
    {
        // Vertical distance, in the scroll rect's local space, from the content's position down to
        // the target's position.
        float localTargetY = holder.transform.InverseTransformPoint(holder.content.position).y - holder.transform.InverseTransformPoint(new Vector2(holder.content.position.x,target.position.y)).y;
        // E.g. a target 300 units below the content, 40 tall, in a 500-tall viewport gives 300 -
        // 40 + 500 = 760 as the content's new y.
        localTargetY = localTargetY - target.rect.height + holder.viewport.rect.height;
        holder.content.anchoredPosition = new Vector2 (holder.content.anchoredPosition.x, localTargetY);
    }
}
