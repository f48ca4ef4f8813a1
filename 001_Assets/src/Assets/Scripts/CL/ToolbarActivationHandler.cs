/*
 * Activation handler for blocks placed on the toolbar. Activating selects the block on the tools
 * tab, and deactivation or destruction of the active handler clears that selection.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public abstract class ToolbarActivationHandler : ActivationHandler
    {
        protected abstract void SelectBlockOnToolbar();

        protected override void UpdateStateOfHighlightImage(bool state)
        {
            base.UpdateStateOfHighlightImage(state);
            // After the highlight changes, the virtual mouse click is replayed.
            VirtualMouse.ReinvokeMouseClick();
        }

        protected override void ActivateBlock()
        {
            // State is reset before the new block is selected, marked active and highlighted.
            ResetState();
            
            SelectBlockOnToolbar();
            widget.SetObjectStatesOnActivation(true);
            SwitchGameObjectState(false);
            activeHandler.SetHandler(this);
            UpdateStateOfHighlightImage(true);
        }

        protected override void OnDestroy()
        {
            // Only the handler currently registered as active clears the shared handler and the
            // tool selection.
            if (activeHandler.Exists)
            {
                if (activeHandler.Handler == this)
                {
                    activeHandler.ResetHandler();
                    ResetChosenBlockOnToolsTab();
                }
            }
        }

        protected override void UnsetHandler(bool recoverHandler)
        {
            base.UnsetHandler(recoverHandler);
            ResetChosenBlockOnToolsTab();
        }

        private void ResetChosenBlockOnToolsTab()
        {
            ToolsTabController.Instance.ResetChosenBlock();
        }
    }
}
