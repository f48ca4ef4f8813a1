/*
 * Switches among four mutually exclusive panels of a teacher screen (the main list, registration,
 * login and auth) by overriding the show/hide hooks of TeachersController. Showing any panel hides
 * the other three, and hiding a secondary panel falls back to the main one. Each time this
 * component is enabled, it reopens the main panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class TeachersControllerCL : TeachersController
    {
        private void OnEnable()
        {
            SetActiveTeachersMainWindow(true);
        }

        /// <summary>
        /// Only the button's interactable flag changes; buttonText is left untouched.
        /// </summary>
        protected override void SetButtonInteractable(Button button, Text buttonText, bool interactable)
        {
            button.interactable = interactable;
        }

        /// <summary>
        /// Showing first refreshes the list through GetTeachers(null); hiding only deactivates
        /// window and leaves the other panels as they are.
        /// </summary>
        protected override void SetActiveTeachersMainWindow(bool show)
        {
            if (show)
            {
                GetTeachers(null);
                regWindow.SetActive(false);
                authWindow.SetActive(false);
                loginWindow.SetActive(false);
            }
            
            window.SetActive(show);
        }

        protected override void SetActiveRegWindow(bool show)
        {
            if (show)
            {
                window.SetActive(false);
                authWindow.SetActive(false);
                loginWindow.SetActive(false);
                regWindow.SetActive(true);
                return;
            }
            SetActiveTeachersMainWindow(true);
        }

        protected override void SetActiveLoginWindow(bool show)
        {
            if (show)
            {
                window.SetActive(false);
                authWindow.SetActive(false);
                regWindow.SetActive(false);
                loginWindow.SetActive(true);
                return;
            }
            SetActiveTeachersMainWindow(true);
        }

        protected override void SetActiveAuthWindow(bool show)
        {
            if (show)
            {
                window.SetActive(false);
                loginWindow.SetActive(false);
                regWindow.SetActive(false);
                authWindow.SetActive(true);
                return;
            }
            SetActiveTeachersMainWindow(true);
        }
    }
}
