/*
 * Shows the sprite of the currently chosen graph tool. From Awake onward it forwards every click
 * seen by the button interaction watcher to the popup window's state update.
 */
using Assets.Scripts.CL.UI;
using CL.UI.UIMechanics;
using UnityEngine;
using UnityEngine.UI;

namespace CL.GraphRendering.VisualGraphTools.WindowBackgroundTools
{
    public class GraphChosenToolWindow : MonoBehaviour
    {
        [SerializeField]
        private Image chosenToolImage;
        [SerializeField]
        private PopupWindow popupWindow;
        [SerializeField]
        private ButtonInteractionWatcher buttonInteractionWatcher;

        private void Awake()
        {
            buttonInteractionWatcher.InitClickAction(UpdateStateOfWindow);
        }

        private void UpdateStateOfWindow()
        {
            popupWindow.UpdateStateOfWindow();
        }

        public void UpdateSprite(Sprite sprite)
        {
            chosenToolImage.sprite = sprite;
        }
    }
}
