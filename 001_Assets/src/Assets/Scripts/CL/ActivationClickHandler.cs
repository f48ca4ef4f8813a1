/*
 * Keeps one clicked block as the active block. Each click first releases the block that was active
 * before. It then stores the new block's binders and components, gives the binders to the tools
 * tab, makes the block unchoosable and shows its edit-mode objects. Releasing undoes these steps
 * and clears the tools tab selection. A subscription to the block's Unity-destroy event releases
 * the active block if Unity destroys it.
 */
using Assets.Scripts.CL.UI;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ActivationClickHandler : IBlockClickHandler
    {
        /// <summary>
        /// The exist flag means the release steps in UnsetBlock run at most once per activation.
        /// The binders and components stay in the tuple after release but are not used again.
        /// </summary>
        private (bool exist, IBinderRealisator[] binders,  WidgetComponents components) blockHolder;
        
        private void OnBlockDestroyed()
        {
            // Passes false, so the destroyed block is set to unchoosable instead of having its
            // handler made choosable again.
            UnsetBlock(recoveryHandlerObj: false);
        }

        public void OnBlockClicked(BlockRepresenter blockRepresenter, bool reinvokeClick)
        {
            // update last clicked block data
            UnsetBlock(recoveryHandlerObj: true);
            
            // Runs after the unset above, so the previous block has already let go of
            // OnBlockDestroyed and the tools tab before the new block takes them.
            ActivateBlock(blockRepresenter, reinvokeClick);
        }

        /// <summary>
        /// set clicked block as active and unchoosable
        /// </summary>
        /// <param name="reinvokeClick">Indicates whether mouse click needs to be re-emitted</param>
        private void ActivateBlock(BlockRepresenter blockRepresenter, bool reinvokeClick)
        {
            blockHolder = (true, blockRepresenter.blockBinderRealisators, blockRepresenter.widgetComponents);
            // Removed again in UnsetBlock. Because ActivateBlock always runs right after an unset,
            // this handler is attached to at most one block's event at a time.
            blockHolder.components.GetBlock().DestroyedByUnity += OnBlockDestroyed;
            
            ToolsTabController.Instance.SelectBlock(blockHolder.binders);
            
            blockHolder.components.GetBlock().SetBlockToUnchoosableState();
            blockHolder.components.GetBlock().SwitchEditModeObjectsOnActivation();

            if (reinvokeClick)
            {
                // Sends the click again after the block's state has changed, when the caller asks
                // for it.
                VirtualMouse.ReinvokeMouseClick();
            }
        }

        public void UnsetBlock(bool recoveryHandlerObj)
        {
            if (blockHolder.exist)
            { 
                // The event is unsubscribed first, so destroying the block later cannot call back
                // into a handler that has already released it.
                blockHolder.components.GetBlock().DestroyedByUnity -= OnBlockDestroyed;
                blockHolder.components.GetBlock().DisableEditModeObjectsOnActivation();
                blockHolder.components.GetBlock().UpdateBlockChoosableState(recoveryHandlerObj);
                blockHolder.components.OnBlockUnchosen();
                blockHolder.exist = false;
                ResetChosenBlockOnToolsTab();
            }
        }

        private void ResetChosenBlockOnToolsTab()
        {
            ToolsTabController.Instance.ResetChosenBlock();
        }
    }
}
