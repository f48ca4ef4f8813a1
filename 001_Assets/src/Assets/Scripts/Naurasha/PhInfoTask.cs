
namespace Assets.Scripts.Naurasha {
    /// <summary>
    /// Info task that counts as a service task, with no task-mode buttons.
    /// </summary>
    public class PhInfoTask : InfoTask {
        //нельзя использовать этот метод если есть выбор задания
        public override void OnSettingsSavedResetActualTasks() {
            TaskManager.taskManager.SetTaskCaption();
        }

        public override bool IsServiceTask() { return true; }
        public override void EnableTaskModeButtons() { }
    }
}
