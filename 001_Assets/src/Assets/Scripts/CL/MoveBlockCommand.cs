/*
 * Wraps a block move as an undoable command by snapshotting every block position in the current
 * cell field before and after the move delegate runs. Undo and Redo restore those whole-field
 * snapshots instead of replaying the move, so blocks pushed aside as a side effect return too.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using static Assets.Scripts.CL.CellField;

namespace Assets.Scripts.CL
{
    public class MoveBlockCommand : Command
    {
        private CellField.State stateBeforeMovement;
        private CellField.State stateAfterMovement;

        private Func<bool> moveBlockFunc;

        private MoveBlockCommand(Func<bool> moveBlockFunc)
        {
            this.moveBlockFunc = moveBlockFunc;
        }

        /// <summary>
        /// Both snapshots are taken whether or not the move succeeds. The delegate's result decides
        /// whether the controller records the command.
        /// </summary>
        public override Task<bool> Execute()
        {
            SaveStateBeforeExecution();
            bool result = moveBlockFunc();
            SaveStateAfterExecution();
            return Task.FromResult(result);
        }

        public override void Undo()
        {
            CanvasCL.Instance.CurrentCellField.RestoreLocationsState(stateBeforeMovement, false);
        }

        public override Task Redo()
        {
            CanvasCL.Instance.CurrentCellField.RestoreLocationsState(stateAfterMovement, false);
            return Task.CompletedTask;
        }

        private void SaveStateBeforeExecution()
        {
            stateBeforeMovement = CanvasCL.Instance.CurrentCellField.GetBlockPositions();
        }

        private void SaveStateAfterExecution()
        {
            stateAfterMovement = CanvasCL.Instance.CurrentCellField.GetBlockPositions();
        }


        public static void Execute(Func<bool> moveBlockFunc)
        {
            ExecuteViaController(new MoveBlockCommand(moveBlockFunc));
        }
    }
}
