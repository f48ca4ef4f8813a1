/*
 * Shows the sensor connection on the HUD. Awake records the singleton and maps each configured
 * sensor type to its icon, Start calls Init to pick the look, and SetConnected toggles the green
 * background. Under manual control every child image and the animator are turned off, and
 * SetConnected does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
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

        public static SensorIndicator Instance { get; private set; }

        [SerializeField]
        protected SensorIcon[] _sensorIcons;
        protected readonly Hashtable _icons = new Hashtable();

        protected void Awake()
        {
            Instance = this;
            foreach (var sensorIcon in _sensorIcons)
            {
                // Hashtable.Add throws if two entries share a type.
                _icons.Add(sensorIcon.type, sensorIcon.icon);
            }
        }

        public virtual void Init()
        {
            // The indicator is active under manual control or with a real sensor that is not
            // simulated.
            BaloonGUIControl.Instance.IndikatorActiveSelf = ArcadeSensorConnector.Instance.IsManualControl || !SensorsController.TypedInstance.SensorSimulated;
            if (SceneSensorConnector.instance.IsManualControl)
            {
                foreach (Transform child in this.transform)
                {
                    child.gameObject.GetComponent<Image>().enabled = false;
                }

                thisAnimator.enabled = false;
                return;
            }

            thisAnimator.enabled = true;

            // Starts in the disconnected look: green hidden, with red, yellow and the icon for the
            // actual sensor type shown; that type must appear in _sensorIcons.
            bgGreen.SetActive(false);
            (_icons[SensorsController.TypedInstance.ActualSensorType] as Image).enabled = true;
            bgRed.enabled = true;
            bgYellow.enabled = true;
        }

        protected virtual void Start()
        {
            Init();
        }

        public void SetConnected(bool value)
        {
            if (SceneSensorConnector.instance.IsManualControl)
                return;
            bgGreen.SetActive(value);
            // Both the object and its Image are switched.
            bgGreen.GetComponent<Image>().enabled = value;
        }
    }
}
