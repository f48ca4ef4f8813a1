/*
 * Pause variant for the cards menu. On entry it stashes the subtitles of any talking NPC before
 * freezing, and it restores and hides them when subtitles are re-enabled. On exit it applies the
 * sensor's current connection status to the GUI again.
 */
namespace Assets.Scripts.Baloon
{
    public class CardsMenuState : PauseState
    {
        public override void Enter()
        {
            var (talkingNPC, speaker) = QuestController.GetTalkingNPC();
            if (talkingNPC)
            {
                SubtitlesBox.subtitlesBox.StashSubs(speaker.AudioSource);
            }
            
            this.Freeze();
        }

        protected override void ReEnableSubs()
        {
            SubtitlesBox.subtitlesBox.RestoreSubs();
            SubtitlesBox.subtitlesBox.HideSubsAfterRestoration();
            base.ReEnableSubs();
        }

        public override void Exit()
        {
            base.Exit();

            if (SensorsController.TypedInstance.IsCurrentSensorConnected())
            {
                OnSensorConnect();
            }
            else
            {
                this.OnSensorDisconnect();
            }
        }
    }
}
