/*
 * A mission button in the sensor panel. Click starts its mission through the shared MissionControl
 * or, for a big button on Android, opens and closes the small sensors panel instead. Its colour
 * circle shows on or off state. Its size and interactability follow whether its mission is the one
 * TaskManager is running. After loading finishes, its colours return to white.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class SensorButton : MissionLoadingGUI
    {
        /// <summary>
        /// Set in Awake from the mission field, through MissionBox.GetTypeOfMission.
        /// </summary>
        public SensorType SensorType { get; private set; }

        [SerializeField] private GameObject smallSensorsPanel;
        [SerializeField] private bool isBigButton;

        public Button button;
        public Image colorCircle;
        public Sprite redCircle;
        public Sprite greenCircle;
        public Image labIcon;
        public EnlargeElement scaler;
        /// <summary>
        /// Starts true only on Windows, set in Start; Click flips it for Android big buttons.
        /// </summary>
        bool isSmallSensorsPanelActive;

        /// <summary>
        /// False while the mission is listed in blockedScene.
        /// </summary>
        public bool ActivateButton
        {
            get => !GameMainControl.gameMainControl.blockedScene.Contains(mission);
        }

        private void Awake()
        {
            SetSensorType();
        }

        private void Start()
        {
            isSmallSensorsPanelActive = VersionController.Instance.Platform == Platform.Windows;
        }

        public void SetSensorType()
        {
            SensorType = MissionBox.GetTypeOfMission(mission);
        }

        /// <summary>
        /// Ignored until scene loading reports Done. On Windows any button starts the mission, and
        /// elsewhere a small button does. An Android big button only toggles the small panel, and a
        /// big button on any other platform does nothing.
        /// </summary>
        public void Click()
        {
            if (SceneLoadController.Instance.Phase != Phase.Done)
            {
                Debug.Log("SensorButton.Click(): SceneLoadController.Instance.Phase != Phase.Done");
                return;
            }

            if (VersionController.Instance.Platform == Platform.Windows || !isBigButton)
            { 
                                                                    //if click it not from big button
                MissionControl.missionControl.StartMission(mission);

            }
            if (VersionController.Instance.Platform != Platform.Android || !isBigButton)
                return;
            //else it was click on big button, enable/disable subpanel
            isSmallSensorsPanelActive = !isSmallSensorsPanelActive;
            smallSensorsPanel.SetActive(isSmallSensorsPanelActive);
        }

        readonly Color blockedColor = new Color(0.4f, 0.4f, 0.4f);
        public void TurnOff()
        {
            colorCircle.sprite = redCircle;
        }

        public void TurnOn()
        {
            colorCircle.sprite = greenCircle;
        }

        /// <summary>
        /// The current mission's button is scaled as current and made non-interactable; the others
        /// are scaled as not current and made interactable again.
        /// </summary>
        public void UpDateSize()
        {
            scaler.Scale(isCurrent);
            button.interactable = !isCurrent;
        }

        /// <summary>
        /// True only when TaskManager's running mission equals this button's mission.
        /// </summary>
        public bool isCurrent
        {
            get
            {
                if (TaskManager.taskManager.Mission == this.mission)
                    return true;

                return false;
            }
        }

        public override void StartLoading(long loadingCount, long loadedAlready)
        {
            base.StartLoading(loadingCount, loadedAlready);
        }

        /// <summary>
        /// Colours return to white after loading; the button is re-enabled unless it belongs to the
        /// current mission.
        /// </summary>
        public override void FinishLoading()
        {
            base.FinishLoading();
            colorCircle.color =  Color.white;
            labIcon.color = Color.white;
            if(!isCurrent)
                button.interactable = true;
        }
    }
}
