/*
 * Once a task has finished, a check-mode request makes TaskManager insert check mode, and the
 * method returns false.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha {
    public class FinishedTaskState : BaseTaskState {
        public override bool CanStartCheckMode(Task task) {
            TaskManager.taskManager.InsertCheckMode();
            return false;
        }
    }
}
