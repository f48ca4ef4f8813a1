/*
 * Base for panels that list GraphDataDisplayEntryGUI rows built from GraphDataDisplayEntryData, on
 * top of FlexibleSizeDataView. Init starts an empty data list and binds each existing row to this
 * panel, and rows created later are bound the same way, so a row can call back OnCloseClick.
 * Subclasses supply closing and content positioning. The base shows or hides the content holder
 * with the maximize button toggled the opposite way, and refits row text when the view is set up.
 */
using Assets.Scripts.CL.GraphRendering;
using CL.UI.Resizers;
using UnityEngine;

public abstract class GraphDataDisplay : FlexibleSizeDataView<GraphDataDisplayEntryData, GraphDataDisplayEntryGUI>
{
    [SerializeField]
    protected RectTransform parentRectTransform;
    
    [SerializeField]
    protected RectTransform rectTransform;

    [SerializeField]
    protected CanvasGroup canvasGroup;

    [SerializeField]
    protected GameObject maximizeButton;

    [SerializeField] protected ResizersHolder resizersHolder;

    public abstract void OnCloseClick();
    
    public abstract void CalculateRatioAndSetNewContentPosition(Vector2 mousePosition);

    public RectTransform GetRectTransform()
    {
        return rectTransform;
    }

    public RectTransform GetContentHolderRectTransform()
    {
        return parentRectTransform;
    }

    public void ShowPanel()
    {
        maximizeButton.gameObject.SetActive(false);
        parentRectTransform.gameObject.SetActive(true);
    }

    public void HidePanel()
    {
        maximizeButton.gameObject.SetActive(true);
        parentRectTransform.gameObject.SetActive(false);
    }

    public override void Init()
    {
        base.Init();
        
        // base.Init runs first, then the data list is replaced with a fresh empty one before the
        // rows are bound.
        dataElements = new System.Collections.Generic.List<GraphDataDisplayEntryData>();
        foreach (GraphDataDisplayEntryGUI entryGUI in viewElements)
        {
            entryGUI.Init(this);
        }
    }

    public override void SetUpView()
    {
        base.SetUpView();

        UpdateTextOffsetsAtViewElements();
    }
    
    /// <summary>
    /// The minimum size is read from the content holder at the moment of this call and captured in
    /// locals. The lambda therefore returns that fixed size rather than re-reading the rect, so the
    /// holder needs its starting layout before this runs. UpdateTextOffsetsAtViewElements is passed
    /// to the resizer as its callback.
    /// </summary>
    protected void InitResizersHolder(RectTransform allowingResizingRect)
    {
        var minWidth = parentRectTransform.rect.width;
        var minHeight = parentRectTransform.rect.height;

        resizersHolder.Init(allowingResizingRect, () => new Vector2(minWidth, minHeight),
             UpdateTextOffsetsAtViewElements);
    }

    protected virtual void UpdateTextOffsetsAtViewElements()
    {
        foreach (var viewElement in ViewElements)
        {
            viewElement.UpdateTextOffsets();
        }
    }

    protected override GraphDataDisplayEntryGUI CreateNewViewElement()
    {
        var viewElement = base.CreateNewViewElement();
        
        viewElement.Init(this);
        return viewElement;
    }

    /// <summary>
    /// Sets alpha to zero only. The GameObject stays active and the other CanvasGroup settings are
    /// left unchanged.
    /// </summary>
    public void Hide()
    {
        canvasGroup.alpha = 0;
    }

    public static string RendererToLabel(GraphRendererBase renderer)
    {
        return renderer.Label;
    }

    public static string RendererToCaption(GraphRendererBase renderer)
    {
        return renderer.Caption;
    }
}
