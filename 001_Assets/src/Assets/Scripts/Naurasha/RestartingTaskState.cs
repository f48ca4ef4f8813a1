/*
 * Entering this state only calls task.Restart, which either restarts the behaviour or reports a
 * disconnected sensor.
 */
namespace Assets.Scripts.Naurasha {
    public class RestartingTaskState : BaseTaskState {
        public override void Enter(Task task) {
            task.Restart();
        }
    }
}
