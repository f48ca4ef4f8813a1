/*
 * Drives the settings panel: a hover watcher opens and closes a popup, SwitchPanel toggles the
 * main window, and the slope toggle writes the choice to SettingsNCL and shows a confirmation
 * message.
 */
using CL;
using CL.UI.UIMechanics;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL
{
    public class SettingsPanelNCL : MonoBehaviour
    {
        [SerializeField] private GameObject window;
        [SerializeField] private SlideToggleTwoOptions slopeToggle;
        [FormerlySerializedAs("popupWindow")] 
        [SerializeField] private HoverPopupWindowWithGUIPinning hoverPopupWindow;
        [FormerlySerializedAs("hoverButtonWatcher")] 
        [SerializeField] private ButtonInteractionWatcher buttonInteractionButtonWatcher;

        private const string SLOPING_DISABLED_LABEL = "newcl_label_1604";
        private const string SLOPING_ENABLED_LABEL = "newcl_label_1605";

        ClampingParams clampingParams;

        private void Awake()
        {
            // Hover enter opens the popup at once, while hover exit closes it only after the
            // popup's delay, set here by SetLowCountdownTime.
            buttonInteractionButtonWatcher.InitHoverActions(TurnOnWindow, TurnOffWindow);
            hoverPopupWindow.SetLowCountdownTime();
        }

        void TurnOnWindow()
        {
            hoverPopupWindow.TurnOnWindow();
            SetParameterFields();
        }

        void TurnOffWindow()
        {
            hoverPopupWindow.TurnOffWindowWithDelay();
        }

        public void SwitchPanel()
        {
            // A second call hides the window again; the fields are refreshed only when it opens.
            if (window.activeSelf)
                window.SetActive(false);
            else
            {
                window.SetActive(true);
                SetParameterFields();
            }
        }

        public void ClosePanel()
        {
            window.SetActive(false);
        }

        void SetParameterFields()
        {
        }

        public void OnSlopedToggleChanged(bool isLeft)
        {
            // The toggle's left option means not sloped, so isLeft true turns sloping off.
            bool isSloped = !isLeft;
            SettingsNCL.Instance.SetIsSloped(isSloped);
            // The message key matches the new state: the enabled label when sloping is on, the
            // disabled label otherwise.
            LoadingProgress.instance.GreenProgramMessageShow(isSloped ? SLOPING_ENABLED_LABEL : SLOPING_DISABLED_LABEL, 3f, true);
        }
    }
}
