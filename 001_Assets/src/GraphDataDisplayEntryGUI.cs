/*
 * One clickable row of a graph data display. It shows "caption: value", puts the sensor name and
 * caption in a tooltip with the graph colour swatch, and colours its text by value type. A right
 * click asks the owning display to close once Init has set it; any other button copies the value
 * text to the clipboard and shows the data_copied message. Setting null data hides the row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using CL.UI.UIMechanics;

public class GraphDataDisplayEntryGUI : ClickableDataHolderGUI<GraphDataDisplayEntryData>, IPointerClickHandler
{
    [SerializeField]
    private TMP_Text nameText;
    [SerializeField]
    private TMP_Text valueText;
    [SerializeField]
    private CardToolTipHolder labelTooltip;
    [SerializeField]
    private Image tooltipGraphColor;
    [SerializeField]
    private RectTransform nameRect;
    [SerializeField]
    private RectTransform valueRect;
    [SerializeField]
    private Image background;
    [SerializeField]
    private RectTransform rectTransform;

    private const string DATA_COPIED_LABEL = "data_copied";
    private const float DATA_COPIED_LABEL_SHOWTIME = 0.5f;

    /// <summary>
    /// Per-type text colours shared by all rows; an alpha of 225 leaves them slightly translucent.
    /// </summary>
    private static Color labelColor = new Color32(115, 10, 10, 225);
    private static Color valueColor = new Color32(0, 0, 0, 225);
    private static Color valueRangeColor = new Color32(20, 100, 20, 225);

    private GraphDataDisplay parentDisplay;
    
    /// <summary>
    /// Minimum width handed to PrioritizingEllipsis for the name text.
    /// </summary>
    private const float MIN_WIDTH_FOR_NAME_TEXT = 100;

    private void Start()
    {
        labelTooltip.SetResizeTextStateToHandler(false);
    }

    public void Init(GraphDataDisplay parentDisplay)
    {
        this.parentDisplay = parentDisplay;
    }

    public override void OnClick()
    {
        GUIUtility.systemCopyBuffer = valueText.text;
        LoadingProgress.instance.GreenProgramMessageShow(DATA_COPIED_LABEL, DATA_COPIED_LABEL_SHOWTIME, true);
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // parentDisplay stays null until Init, so a right click before then does nothing.
            if (parentDisplay != null)
            {
                parentDisplay.OnCloseClick();
            }
        }
        else
        {
            OnClick();
        }
    }

    /// <summary>
    /// UpdateGUI reads the inherited data field, so it runs only after base.SetData. Text offsets
    /// are refreshed after the texts are filled.
    /// </summary>
    public override void SetData(GraphDataDisplayEntryData newData)
    {
        base.SetData(newData);
        if (newData != null)
        {
            UpdateGUI();
            UpdateTextOffsets();
            ShowModel(true);
        }
        else
        {
            ShowModel(false);
        }
    }
    
    public void UpdateGUI()
    {
        // The visible name shows only the caption; the sensor name appears only in the tooltip.
        nameText.text = data.SensorCaption + ": ";
        valueText.text = data.Value ?? "";
        var nameLabelText = data.SensorName + ", " + data.SensorCaption;
        labelTooltip.SetCardNameToToolTip(nameLabelText);
        tooltipGraphColor.color = data.RendererColor;
        
        // An unrecognised type falls to default and leaves the previous colours in place.
        switch (data.Type)
        {
            case GraphDataDisplayEntryData.ValueType.Label:
                valueText.color = labelColor;
                nameText.color = labelColor;
                break;
            case GraphDataDisplayEntryData.ValueType.Value:
                valueText.color = valueColor;
                nameText.color = valueColor;
                break;
            case GraphDataDisplayEntryData.ValueType.ValueRange:
                valueText.color = valueRangeColor;
                nameText.color = valueRangeColor;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Refreshes only the tooltip swatch from data.RendererColor, so the data's colour has to be
    /// updated first, for example through UpdateColor.
    /// </summary>
    public void UpdateColorGraph()
    {
        tooltipGraphColor.color = data.RendererColor;
    }

    public void UpdateTextOffsets()
    {
        PrioritizingEllipsis.UpdateTextOffsets(rectTransform,valueText, nameText, valueRect, nameRect,
            MIN_WIDTH_FOR_NAME_TEXT);
    }
}
