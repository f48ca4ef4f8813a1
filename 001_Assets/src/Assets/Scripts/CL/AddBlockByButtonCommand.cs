/*
 * Records a block that a supplied async factory creates, and lets it be undone and redone through
 * the shared command history. Execute and Redo both call the same factory. The ID captured on the
 * first run is stamped onto each recreated block, so Undo, which looks the block up by ID, keeps
 * finding it through any number of cycles.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class AddBlockByButtonCommand : Command
    {
        /// <summary>
        /// Runs on Execute and again on every Redo, so each call has to produce a new block.
        /// </summary>
        private Func<Task<Block>> createBlockFunc;
        private int blockID;

        private AddBlockByButtonCommand(Func<Task<Block>> createBlockFunc)
        {
            this.createBlockFunc = createBlockFunc;
        }

        /// <summary>
        /// Always reports a change, so the controller records every executed add.
        /// </summary>
        public override async Task<bool> Execute()
        {
           Block block =  await createBlockFunc();
           blockID = block.GetID();
            return true;
        }

        public override void Undo()
        {
            // The lookup goes through the current field's study; if the ID is not there, a
            // KeyNotFoundException is thrown rather than silently skipping.
            if (CanvasCL.Instance.CurrentCellField.StudyOnField.TryGetBlockByID(blockID, out Block block))
            {
                UnityEngine.Object.Destroy(block.gameObject);
            }
            else
            {
                throw new KeyNotFoundException("Block not found by id");
            }
        }

        public override async Task Redo()
        {
            Block block = await createBlockFunc();
            // Reusing the first ID lets a later Undo find this new instance.
            block.SetID(blockID);
        }

        /// <summary>
        /// The constructor is private, so commands of this type are only created here and always
        /// routed through the controller.
        /// </summary>
        public static async Task Execute(Func<Task<Block>> createBlockFunc)
        {
            await ExecuteViaController(new AddBlockByButtonCommand(createBlockFunc));
        }
    }
}
