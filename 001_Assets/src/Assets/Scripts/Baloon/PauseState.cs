using UnityEngine;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Pause state: freezes game time and shows the play, cards and pause buttons; pressing play in
    /// the GUI resumes flight.
    /// </summary>
    public class PauseState : BaseAirBaloonState
    {
        protected void Freeze()
        {
            // Time scale 0 stops all scaled-time motion; Exit restores it to 1, so every path out
            // of this state must go through Exit.
            Time.timeScale = 0;
            PauseController.instance.Pause();
        }

        public override void Enter()
        {
            Freeze();

            BaloonGUIControl.Instance.Show(
                showRestart: true,
                showPlay: !(AirBaloonController.instance.Helth <= 0),
                showCancel: true
            );
        }

        public override void ExecuteInBaloonGUI()
        {
            if (PauseController.instance.isPaused)
            {
                PauseController.instance.UnPause();
            }

            // The rigidbody is re-enabled before switching to MoveState so the balloon is
            // physically active when movement resumes.
            AirBaloonController.instance.ChangeStateRigidbody(true);
            AirBaloonController.instance.ChangeState(new MoveState());
        }

        public override void Exit()
        {

            Time.timeScale = 1;
            PauseController.instance.UnPause();

            // On resume, subtitles come back if an NPC is mid-speech; otherwise IRA repeats the
            // quest, but only when her queue is empty and a scene is loaded.
            if (QuestController.SomeOneNPCTalking())
            {
                ReEnableSubs();
            }
            else if (QuestController.Instance.CurrentScene != null)
            {
                NPC ira = QuestController.GetNPC("IRA");
                if (ira.IsTalkingQueueEmpty)
                    ira.SayQuest(null);
            }
        }

        protected virtual void ReEnableSubs()
        {
            SubtitlesBox.ChangeStateSubs(true);
        }
    }
}
