/*
 * Opens a hover popup when the pointer enters the watched element and closes it after a delay when
 * the pointer leaves. Awake wires both callbacks and calls SetLowCountdownTime on the popup, so
 * both serialized fields must be assigned.
 */
using UnityEngine;

namespace CL.Blocks.Text
{
    /// <summary>
    /// Окно ссылок и коменатриев у текстового блока
    /// </summary>
    //Навык 1 уровня
    public class TextEditorLinksPanel : MonoBehaviour
    {
        [SerializeField] CL.UI.UIMechanics.HoverPopupWindow popupWindow;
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
