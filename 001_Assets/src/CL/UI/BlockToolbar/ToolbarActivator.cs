/*
 * Links one block to the shared BlockToolbar. ActivateToolbar always registers the block, but the
 * toolbar is shown, hidden or repositioned only when the canvas is in edit mode and the block is
 * in a choosable state. DeactivateToolbar resets the toolbar without checking either. InitByBlock
 * must run before any condition is checked.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.UI.BlockToolbar
{
    public class ToolbarActivator : MonoBehaviour
    {
        private Block block;

        private bool IsNeededBlockMode => block.IsBlockInChoosableState();

        private bool IsNeededCanvasMode => CanvasCL.Mode.Resolve(ModeCheck.IsEdit);

        private bool IsNeededConditions => IsNeededCanvasMode && IsNeededBlockMode;

        public void InitByBlock(Block block)
        {
            this.block = block;
        }

        public void ActivateToolbar()
        {
            BlockToolbar.Instance.SetNewBlock(block);
            // Showing also repositions, so the toolbar moves to the block that was just
            // registered.
            TryShowAndUpdateToolbarPosition();
        }

        public void DeactivateToolbar()
        {
            BlockToolbar.Instance.Reset();
        }

        public void TryHide()
        {
            if (IsNeededConditions)
            {
                BlockToolbar.Instance.TurnOffToolbar();
            }
        }

        public void TryShowAndUpdateToolbarPosition()
        {
            if (IsNeededConditions)
            {
                BlockToolbar.Instance.TurnOnToolbar();
                TryUpdateToolbarPosition();
            }
        }

        public void TryUpdateToolbarPosition()
        {
            if (IsNeededConditions)
            {
                BlockToolbar.Instance.UpdateToolbarPosition();
            }
        }
    }
}
