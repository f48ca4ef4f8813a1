/*
 * Undoable removal of a block: Execute snapshots the block's data, records its ID and destroys it,
 * Undo re-adds a block from the snapshot, and Redo finds that block again by the recorded ID,
 * re-snapshots and destroys it. Instances are only made through the static Execute, which hands
 * them to ExecuteViaController.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL;

namespace Assets.Scripts.CL
{
    public class RemoveBlockByButtonCommand : Command
    {
        private Block firstBlock;
        private BlockData removedBlockData;
        private int blockID;
        private RemoveBlockByButtonCommand(Block firstBlock) : base()
        {
            this.firstBlock= firstBlock;
        }

        public override async Task<bool> Execute()
        {
            await SaveStateBeforeExecution(firstBlock);
            blockID = firstBlock.GetID();
            firstBlock.DestroyBlock();
            return true;
        }

        private async Task SaveStateBeforeExecution(Block block)
        {
            removedBlockData = await block.GetBlockDataAsync();
        }

        public override void Undo()
        {
            Block newBlock = CanvasCL.Instance.AddBlockByData(removedBlockData);
            firstBlock = newBlock;
        }

        public async override Task Redo()
        {
            Block block;
            // Redo needs the block re-added by Undo to carry the recorded ID; otherwise it throws
            // KeyNotFoundException.
            if (!CanvasCL.Instance.CurrentCellField.StudyOnField.TryGetBlockByID(blockID, out block))
                throw new KeyNotFoundException("Block by id was not found");

            await SaveStateBeforeExecution(block);
            UnityEngine.Object.Destroy(block.gameObject);
        }

        public static void Execute(Block block)
        {
            ExecuteViaController(new RemoveBlockByButtonCommand(block));
        }
    }
}
