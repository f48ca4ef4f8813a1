using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// The bar of a HUD indicator: fills its image to the share given, 0 (empty) to 1 (full).
    /// </summary>
    public class IndicatorBar : MonoBehaviour
    {
        [SerializeField]
        private Image bar;

        public void UpdateState(float value)
        {
            bar.fillAmount = Mathf.Clamp01(value);
        }
    }
}
