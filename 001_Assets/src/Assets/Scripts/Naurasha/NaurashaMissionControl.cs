/*
 * Extends the mission control so a shown fact is closed before pausing, opening help or settings,
 * going home or starting a mission. Save data is applied through SetupThings before either scene
 * change, and free mode handling first hides the intro blocker.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class NaurashaMissionControl : MissionControl
    {
        [SerializeField] protected GameObject freeModeIntroBlocker;
        /// <summary>
        /// Null whenever the shared instance is not of this type.
        /// </summary>
        public static NaurashaMissionControl Instance => missionControl as NaurashaMissionControl;

        protected override void Awake()
        {
            missionControl = this;
        }

        /// <summary>
        /// Repeats the isPaused check so the fact is closed only when a pause will really happen.
        /// </summary>
        public override void PauseGame()
        {
            if (!PauseController.instance.isPaused)
            {
                CloseFact();
                base.PauseGame();
            }
        }

        public override void HelpShow()
        {
            CloseFact();
            base.HelpShow();
        }
        public override void SettingsShow()
        {
            CloseFact();
            base.SettingsShow();
        }
        /// <summary>
        /// SetupThings runs before base.Home leaves the scene; base.Home sets the Main scene again.
        /// </summary>
        public override void Home()
        {
            CloseFact();
            SaveController.Instance.GetGameDataFromSave.SetupThings();
            PlayerSettings.SetCurrentScene(MAIN);

            base.Home();
        }

        /// <summary>
        /// The fact is closed after base.StartMission has started the scene load.
        /// </summary>
        public override void StartMission(MissionBox.Mission mission)
        {
            SaveController.Instance.GetGameDataFromSave.SetupThings();
            base.StartMission(mission);
            CloseFact();
        }
        /// <summary>
        /// Every call, true or false, hides the intro blocker before the base logic.
        /// </summary>
        public override void BlockedFreeMode(bool state)
        {
            UnLockFreeModeAfterIntro();
            base.BlockedFreeMode(state);
        }

        public void UnLockFreeModeAfterIntro()
        {
            freeModeIntroBlocker.SetActive(false);
        }
    }
}
