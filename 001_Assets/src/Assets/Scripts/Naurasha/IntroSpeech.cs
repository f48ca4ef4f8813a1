/*
 * Service task that plays the intro instead of measuring and always reports success. Next and
 * previous only skip or speed up the speech while Boy.Instance is talking. A check-mode start is
 * redirected to TaskManager.InsertCheckMode, and restarts go through TaskManager.RestartBehaviour.
 */
using System;

namespace Assets.Scripts.Naurasha
{
    public class IntroSpeech : Task
    {
        protected override int resourceCount => 2;
        /// <summary>
        /// The empty setter means base code cannot clear success.
        /// </summary>
        public override bool isSuccessfull { get => true; protected set { } }

        public override void SetUp()
        {
            base.SetUp();
            // Two callbacks, matching resourceCount 2, one per intro speech.
            sayCallbacks.Add(new Action(Resume));
            sayCallbacks.Add(new Action(Resume));
        }

        //нельзя использовать этот метод если есть выбор задания
        public override void OnSettingsSavedResetActualTasks()
        {
            TaskManager.taskManager.SetTaskCaption();
        }
        public override bool IsServiceTask() { return true; }

        public override void TryResetTaskBoxes(string id)
        {
            SettingsPanel.settingsPanel.ResetTaskBoxes();
        }

        public override void OnStop()
        {
            // Passes CanChangeMode to BlockedFreeMode before the base stop runs.
            MissionControl.missionControl.BlockedFreeMode(TaskManager.taskManager.CanChangeMode());
            base.OnStop();
        }

        /// <summary>
        /// инсертит проверку и запускает 0 задание вместо стартующего
        /// </summary>
        public override bool CanStartCheckMode()
        {
            TaskManager.taskManager.InsertCheckMode();
            return false;
        }

        public override void ExitReactionAfterSave()
        {
            Restart();
        }

        public override void InitAndGoToNewTask(string taskId)
        {
            TaskManager.taskManager.Init(false);
            TaskManager.taskManager.UpdateCurrentTask();
        }

        public override void RunNextTask()
        {
            if (Boy.Instance.IsTalkingNow)
            {
                // Skipping is followed by SpeedUp; when nothing is being said the call does
                // nothing.
                Boy.Instance.SkipIntroSpeech();
                SpeedUp();
            }
        }
        public override void RunPreviousTask()
        {
            if (Boy.Instance.IsTalkingNow)
            {
                // Here only MissionControl speeds up; the speech is not skipped.
                MissionControl.missionControl.SpeedUp();
            }
        }
        public override void Restart()
        {
            TaskManager.taskManager.RestartBehaviour();
        }

        protected override void OnStart()
        {
            // Starts with speech 0 and callback 0, and hands MissionControl.OnIntroStarted as the
            // extra action.
            Say(_taskData.speeches[0], sayCallbacks[0], () =>
            {
                MissionControl.missionControl.OnIntroStarted();
            });
        }
    }
}
