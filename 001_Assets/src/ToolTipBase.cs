/*
 * Base for components that show a tool tip window on pointer enter. Initialization casts the
 * inherited window to ToolTipHandler and configures it before the base initializes. On pointer
 * enter, a nested handler pushes the subclass's current text into the tool tip handler and, if the
 * handler then holds text, hands the event to the mouse pointer-enter logic. Disabling stops this
 * component's coroutines and deactivates the window.
 */
using UnityEngine.EventSystems;

public abstract class ToolTipBase : ObjectActivateInfo
{
    protected abstract string CurrentToolTipText { get; }
    protected ToolTipHandler toolTip;

    public void SetResizeTextStateToHandler(bool state)
    {
        toolTip.SetResizeTextState(state);
    }
    
    private void InitToolTipEntities()
    {
        toolTip = window as ToolTipHandler;
        toolTip.InitConfiguration();
    }

    protected override void Initialize()
    {
        InitToolTipEntities();
        base.Initialize();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        HideWindow();
    }

    protected override void SetPointerEnterLogic()
    {
        pointerEnterLogic = new InitToolTipLogic(this, toolTip, window);
    }

    protected override void HideWindow()
    {
        StopAllCoroutines();
        window.SetActive(false);
    }

    private class InitToolTipLogic : IPointerLogicHandler
    {
        private ToolTipBase toolTipBase;
        private ToolTipHandler toolTip;
        private Window window;

        public InitToolTipLogic(ToolTipBase toolTipBase, ToolTipHandler toolTip, Window window)
        {
            this.toolTipBase = toolTipBase;
            this.toolTip = toolTip;
            this.window = window;
        }

        public void PointerEnterHandler(PointerEventData eventData)
        {
            // Logs a message and shows nothing when there is no handler or the subclass supplies
            // empty text.
            if (toolTip == null || string.IsNullOrEmpty(toolTipBase.CurrentToolTipText))
            {
                UnityEngine.Debug.Log("ToolTip not initialized");
                return;
            }

            // No tool tip opens while something is being dragged.
            if (eventData.pointerDrag != null) 
                return;
            
            toolTip.SetUpToolTipText(toolTipBase.CurrentToolTipText);

            // Checks the handler's own text after setting it, so the window opens only when the
            // handler holds non-empty text.
            if (!string.IsNullOrEmpty(toolTip.CurrentToolTipText))
                new PointerEnterLogicHaveMouse(window).PointerEnterHandler(eventData);
        }
    }
}
