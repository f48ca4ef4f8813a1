/*
 * Moves a scrollbar by a step of 20% of its handle size for the up and down buttons; Unity's
 * Scrollbar clamps the value to the 0 to 1 range.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class ScrollbarButtonsHandler : MonoBehaviour
    {
        [SerializeField] Scrollbar scrollbar;
        const float COEFF = 0.2f;
        private float step;

        public void UpScroll()
        {
            UpdateStep();
            scrollbar.value += step;
        }

        public void DownScroll()
        {
            UpdateStep();
            scrollbar.value -= step;
        }

        private void UpdateStep()
        {
            // For example, a handle size of 0.5 gives a step of 0.1 of the scroll range.
            step = COEFF * scrollbar.size; 
        }
    }
}
