using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// HUD scale of the balloon's height over its place at the start of the flight, 0 to
    /// maxElevation.
    /// </summary>
    public class BaloonElevetaionIndikator : MonoBehaviour
    {
        [SerializeField]
        private Slider elevation;
        [SerializeField]
        private float maxElevation = 10f;

        public static BaloonElevetaionIndikator Instance { get; private set; }

        private float startHeight;
        private bool initialized;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Takes the balloon's present height as the bottom of the scale.
        /// </summary>
        public void Initial()
        {
            startHeight = AirBaloonController.instance.transform.position.y;
            initialized = true;
        }

        private void Update()
        {
            if (!initialized || AirBaloonController.instance == null)
            {
                return;
            }
            elevation.value = Mathf.Clamp01((AirBaloonController.instance.transform.position.y - startHeight) / maxElevation);
        }
    }
}
