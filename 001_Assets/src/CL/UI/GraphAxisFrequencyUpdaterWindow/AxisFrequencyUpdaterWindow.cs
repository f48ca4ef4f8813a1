/*
 * Uses the same hover wiring as the links panel, but with the pinnable popup. Its own
 * pointer-enter handler stops the pending close, so if the pointer reaches the window before the
 * delay ends, the window stays open.
 */
using UnityEngine;

namespace CL.UI.GraphAxisFrequencyUpdaterWindow
{
    /// <summary>
    /// Ось 
    /// <para> Используется канвасом графика</para>
    /// </summary>
    //Навык 2 уровня
    public class AxisFrequencyUpdaterWindow : MonoBehaviour
    {
        [SerializeField] CL.UI.UIMechanics.PopupWindowWithGUIPinning popupWindow;
        [SerializeField] CL.UI.UIMechanics.HoverWatcher hoverButtonWatcher;
        private void Awake()
        {
            hoverButtonWatcher.Init(TurnOnWindow, TurnOffWindow);

            popupWindow.SetLowCountdownTime();
        }

        void TurnOnWindow()
        {
            popupWindow.TurnOnWindow();
        }

        void TurnOffWindow()
        {
            popupWindow.TurnOffWindowWithDelay();
        }
    }
}
