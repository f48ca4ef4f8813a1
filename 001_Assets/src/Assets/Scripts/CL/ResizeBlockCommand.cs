/*
 * Undoable block resize that records every block position on the current cell field before and
 * after the resize. Execute snapshots, runs the resize function, runs the follow-up action on the
 * resizables and scalables it was given, then snapshots again and returns the resize result. Undo
 * and Redo restore a snapshot and rerun the follow-up on the lists from the resizer manager of the
 * block found by ID, as the original lists are only used on Execute.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class ResizeBlockCommand : Command
    {
        private CellField.State stateBeforeMovement;
        private CellField.State stateAfterMovement;
        private Func<bool> resizeBlockFunc;
        private Action<List<IResizing>, List<IScaling>> afterExecutionAction;
        private int blockID;
        List<IResizing> firstResizables;
        List<IScaling> firstScalables;
        private ResizeBlockCommand(Func<bool> resizeBlockFunc, Action<List<IResizing>, List<IScaling>> afterExecutionAction, int blockID, List<IResizing> resizables, List<IScaling> scalables)
        : base()
        {
            this.resizeBlockFunc = resizeBlockFunc;
            this.afterExecutionAction = afterExecutionAction;
            this.blockID = blockID;
            this.firstResizables = resizables;
            this.firstScalables = scalables;
        }

        public override Task<bool> Execute()
        {
            // The before-state is taken ahead of the resize, and it is recorded even when the
            // resize returns false.
            SaveStateBeforeExecution();
            bool resizeResult = resizeBlockFunc();
            afterExecutionAction(firstResizables, firstScalables);
            // Captured after the follow-up action so the after-state includes whatever that action
            // moved.
            SaveStateAfterExecution();
            return Task.FromResult(resizeResult);
        }

        public override void Undo()
        {
            CanvasCL.Instance.CurrentCellField.RestoreLocationsState(stateBeforeMovement, true);
            WidgetResizerManager resizerManager = GetResizerManagerByBlockID();
            afterExecutionAction(resizerManager.CastedResizables, resizerManager.CastedScalables);
        }

        public override Task Redo()
        {
            CanvasCL.Instance.CurrentCellField.RestoreLocationsState(stateAfterMovement, true);
            WidgetResizerManager resizerManager = GetResizerManagerByBlockID();
            afterExecutionAction(resizerManager.CastedResizables, resizerManager.CastedScalables);
            return Task.CompletedTask;
        }

        private WidgetResizerManager GetResizerManagerByBlockID()
        {
            Block block;
            // Throws KeyNotFoundException when no block on the field has the stored ID, for
            // example if it was removed after this command ran.
            if (!CanvasCL.Instance.CurrentCellField.StudyOnField.TryGetBlockByID(blockID, out block))
                throw new KeyNotFoundException("There is no block with the given ID");

            return block.GetResizerManager();
        }

        private void SaveStateBeforeExecution()
        {
            this.stateBeforeMovement = CanvasCL.Instance.CurrentCellField.GetBlockPositions();
        }

        private void SaveStateAfterExecution()
        {
            this.stateAfterMovement = CanvasCL.Instance.CurrentCellField.GetBlockPositions();
        }

        public static void Execute(
            Func<bool> resizeBlockFunc, 
            Action<List<IResizing>, List<IScaling>> afterExecutionAction, 
            int blockID, 
            List<IResizing> resizables,
            List<IScaling> scalables)
        {
            // Creating the command here and passing it to ExecuteViaController is the only way in,
            // since the constructor is private.
            ExecuteViaController(new ResizeBlockCommand(resizeBlockFunc, afterExecutionAction, 
                blockID, resizables, scalables));
        }
    }
}
