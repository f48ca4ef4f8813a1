/*
 * Paused reaction state, where a pause switch returns to ReactionTaskState instead of restarting.
 */
namespace Assets.Scripts.Naurasha {
    public class PausedReactionTaskState : PausedTaskState {
        public override ITaskState AfterSwitchPause() {
            return new ReactionTaskState();
        }
    }
}
