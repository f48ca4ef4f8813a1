/*
 * Button for one mission's sensor. Its SensorType comes from the mission in Awake, it shows a
 * green or red circle for connection state, and it scales and disables itself while its mission is
 * the current one. Click starts the mission on Windows or for small buttons, while on Android a
 * big button instead toggles the small sensors panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SensorButton : MonoBehaviour
{
    [SerializeField] private GameObject smallSensorsPanel;
    [SerializeField] private bool isBigButton = false;
    public MissionBox.Mission mission;
    public Button button;
    public Image colorCircle;
    public Sprite redCircle, greenCircle;

    public EnlargeElement scaler;

    private bool isSmallSensorsPanelActive;

    public SensorType SensorType { get; private set; }

    /// <summary>
    /// False when the main controller's blockedScene list contains this mission.
    /// </summary>
    public bool ActivateButton => !MainControl.maincontrol.blockedScene.Contains(mission);

    private void Awake()
    {
        SetSensorType();
    }

    private void Start()
    {
        // On Android this starts false, so the first big-button click activates the panel.
        isSmallSensorsPanelActive = VersionController.Instance.Platform == Platform.Windows;
    }

    public void SetSensorType()
    {
        SensorType = MissionBox.GetTypeOfMission(mission);
    }

    public void Click()
    {
        if (VersionController.Instance.Platform == Platform.Windows || !isBigButton)
        {
            MissionControl.missionControl.StartMission(mission);
        }

        if (VersionController.Instance.Platform != Platform.Android || !isBigButton)
            return;

        isSmallSensorsPanelActive = !isSmallSensorsPanelActive;
        smallSensorsPanel.SetActive(isSmallSensorsPanelActive);
    }

    public void TurnOff()
    {
        colorCircle.sprite = redCircle;
    }

    public void TurnOn()
    {
        colorCircle.sprite = greenCircle;
    }

    public void UpDateSize()
    {
        scaler.Scale(isCurrent);

        button.interactable = !isCurrent;
    }

    public bool isCurrent
    {
        get
        {
            if (TaskManager.taskManager.mission == mission)
                return true;

            return false;
        }
    }
}
