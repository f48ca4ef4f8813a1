/*
 * Immutable pair of a header block and the list of blocks grouped under it, forming one folder
 * entry in the content list.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;

namespace CL.UI.CanvasContent
{
    public class BlockOnContentData
    {
        public Block Block { get; private set; }
        public List<Block> BlocksForSubfolder { get; private set; }

        public BlockOnContentData(Block block, List<Block> blocksForSubfolder)
        {
            Block = block;
            BlocksForSubfolder = blocksForSubfolder;
        }
    }
}
