/*
 * Base for graph tools bound to a GraphToolZone. EnableTool does nothing unless the sensor
 * functionality reports an attached graph. Otherwise it stores stream mode, hands the zone the
 * subclass's move and click handlers with the ForXAxis flag, and switches the tool button on.
 * DisableTool only switches the button off and leaves the zone's actions as they were. Subclasses
 * implement updating, display cleanup, counting and resetting.
 */
using UnityEngine;
using Assets.Scripts.CL;

public abstract class GraphTool : MonoBehaviour
{
    [SerializeField] protected GraphComponents graphComponents;
    [SerializeField] protected GraphToolZone toolZone;
    [SerializeField] protected GameObject enableModeButton;
    [SerializeField] protected ButtonWithExtendedGUIUpdate toolButton;
    [SerializeField] protected Transform parentForToolIndicators;
    [SerializeField] protected RectTransform allowedResizingRect;

    protected bool isStream;


    public abstract void UpdateTool();
    public abstract void DestroyAllDisplays();
    public abstract int GetSpawnedToolsCount();
    
    protected abstract void OnClickedWithinZone(float xMaskRatio, float yMaskRatio);

    protected abstract void FindAndShowValuesOnMove(float xMaskRatio, float yMaskRatio);
    
    protected abstract bool ForXAxis { get; }
    
    public abstract void ResetPositions();
    
    protected void SetStreamMode(bool isStream)
    {
        this.isStream = isStream;
    }

    private void SetToolZoneActions()
    {
        toolZone.SetActions(FindAndShowValuesOnMove, OnClickedWithinZone, ForXAxis);
    }

    public Sprite GetSpriteOfTool()
    {
        return toolButton.GetSprite();
    }

    public void EnableTool(bool isStream)
    {
        if (graphComponents.GetSensorFunctionality().AnyGraphAttached() == false)
        {
            return;
        }
        
        SetStreamMode(isStream);
        SetToolZoneActions();
        toolButton.SetStateToButton(true);
    }

    public virtual void DisableTool()
    {
        toolButton.SetStateToButton(false);
    }
}
