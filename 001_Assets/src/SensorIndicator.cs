/*
 * Shows sensor connection status in the flight GUI with a green background for connected, red and
 * yellow backgrounds, and an icon for each sensor type. Awake records the latest instance and maps
 * icons by sensor type. Start runs Init, which hides every child image under manual control and
 * otherwise shows the current sensor's icon. SetConnected toggles the green background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SensorIndicator : MonoBehaviour
{
    [SerializeField]
    protected GameObject bgGreen;
    [SerializeField]
    protected Image bgRed;
    [SerializeField]
    protected Image bgYellow;
    [SerializeField]
    protected Animator thisAnimator;
    [SerializeField]
    protected SensorIcon[] _sensorIcons;
    protected readonly Hashtable _icons = new Hashtable();

    public static SensorIndicator Instance { get; private set; }

    protected void Awake()
    {
        Instance = this;

        foreach (var sensorPair in _sensorIcons)
        {
            // Hashtable.Add throws if the serialized icon list repeats a type.
            _icons.Add(sensorPair.type, sensorPair.icon);
        }
    }

    public virtual void Init()
    {
        BaloonGUIControl.Instance.IndikatorActiveSelf = ArcadeSensorConnector.Instance.isManualControl || !SensorsController.sensorsController.SensorSimulated;

        if (SceneSensorConnector.instance.isManualControl)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.GetComponent<UnityEngine.UI.Image>().enabled = false;
            }
            thisAnimator.enabled = false;
        }
        else
        {
            thisAnimator.enabled = true;
            bgGreen.SetActive(false);
            (_icons[SensorsController.sensorsController.CurrentSensor.Type] as Image).enabled = true;
            bgRed.enabled = true;
            bgYellow.enabled = true;
        }
    }

    protected virtual void Start()
    {
        Init();
    }

    public void SetConnected(bool value)
    {
        // Ignored under manual control and whenever the scene click state is not OnMove.
        if (SceneSensorConnector.instance.isManualControl || QuestSceneClickController.Instance.SceneClickState != QuestSceneClickController.ButtonClickStates.OnMove )
            return;

        bgGreen.SetActive(value);
        bgGreen.GetComponent<UnityEngine.UI.Image>().enabled = value;
    }
}
