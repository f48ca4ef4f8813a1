/*
 * Handles block clicks in linking mode. The clicked block's ID goes to LinkManager, which creates
 * a link in tooltip-creating mode and otherwise modifies the existing link. A block still holding
 * the unset ID -1 first receives the next shared ID, so the link has a target. Unsetting only
 * clears the exist flag.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class LinkerClickHandler : IBlockClickHandler
    {
        (bool exist, WidgetComponents components) block;
        
        public void OnBlockClicked(BlockRepresenter blockRepresenter, bool reinvokeClick)
        {
            block = (true, blockRepresenter.widgetComponents);
            int blockId = block.components.GetBlock().GetID();
            if (blockId == -1)
            {
                Debug.LogError("Linking to block: Block had no ID. Assigning new id");
                // Uses the same shared counter as block creation, so the assigned ID does not
                // clash with IDs handed out later.
                blockId = Block.GetAndIncrementNextID();
                Debug.LogError($"Linking to block: new block id assigned: {blockId}");
                block.components.GetBlock().SetID(blockId);
            }
            
            
            if (LinkManager.Instance.Mode == LinkManager.LinkingMode.CreatingBlockTooltip)
            {
                LinkManager.Instance.CreateLinkToBlock(blockId);
            }
            else
            {
                LinkManager.Instance.ModifyLinkToBlock(blockId);
            }
        }

        public void UnsetBlock(bool recoveryHandlerObj)
        {
            block.exist = false;
        }
        
        /// <summary>
        /// If destroyed, unset block
        /// </summary>
        public void OnBlockDestroyed(Block destroyedBlock)
        {
            block.exist = false;
        }

    }
}
