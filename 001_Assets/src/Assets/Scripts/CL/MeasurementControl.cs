/*
 * Starts or stops every switchable item on the current page. It calls TryStart or TryStop on each
 * element returned by the current cell field's GetSwitchablesOnPage.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class MeasurementControl : MonoBehaviour
    {
        public void StopAllOnPage()
        {
            // The foreach casts each element to ISwitchableWithMeasurement.
            foreach (ISwitchableWithMeasurement switchable in CanvasCL.Instance.CurrentCellField.GetSwitchablesOnPage())
            {
                switchable.TryStop();
            }
        }

        public void StartAllOnPage()
        {
            foreach (ISwitchableWithMeasurement switchable in CanvasCL.Instance.CurrentCellField.GetSwitchablesOnPage())
            {
                switchable.TryStart();
            }
        }
    }
}
