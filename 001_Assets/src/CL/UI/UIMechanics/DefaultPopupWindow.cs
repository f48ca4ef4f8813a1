using UnityEngine;

namespace CL.UI.UIMechanics
{
    /// <summary>
    /// содержит команды для сворачивания и раскрытия попап-оконо - подсказок/справки
    /// <para>раскрывается при наведении и сворачивается при убирании мыши</para>
    /// </summary>
    //Навык 2 уровня
    public class DefaultPopupWindow : MonoBehaviour
    {
        [SerializeField] HoverPopupWindow popupWindow;
        [SerializeField] HoverWatcher hoverButtonWatcher;
        private void Awake()
        {
            // Hover entry opens the panel, exit closes it after a delay.
            hoverButtonWatcher.Init(TurnOnWindow, TurnOffWindow);

            // Called in Awake so the short delay is set before the first hover.
            popupWindow.SetLowCountdownTime();
        }

        /// <summary>
        /// Открытие панели
        /// </summary>
        void TurnOnWindow()
        {
            popupWindow.TurnOnWindow();
        }

        /// <summary>
        /// Закрытие панели
        /// </summary>
        void TurnOffWindow()
        {
            popupWindow.TurnOffWindowWithDelay();
        }
    }
}
