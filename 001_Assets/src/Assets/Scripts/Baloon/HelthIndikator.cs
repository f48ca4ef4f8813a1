/*
 * Forwards a value to the serialized IndicatorBar, which must be assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Baloon
{
    public class HelthIndikator : MonoBehaviour
    {
        [SerializeField]
        private IndicatorBar bar;
        public void UpdateState(float value)
        {
            bar.UpdateState(value);
        }
    }
}
