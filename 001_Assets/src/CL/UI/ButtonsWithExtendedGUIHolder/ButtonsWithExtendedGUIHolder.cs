/*
 * Holds a list of buttons with extended GUI and passes either an opened state or an interactivity
 * state to each of them in turn.
 */
using Assets.Scripts.CL;
using System.Collections.Generic;

namespace CL.UI.ButtonsWithExtendedGUIHolder
{
    public class ButtonsWithExtendedGUIHolder
    {
        private List<ButtonWithExtendedGUIUpdate> buttonsWithExtendedGUI = new List<ButtonWithExtendedGUIUpdate>();

        public void InitWithButtons(params ButtonWithExtendedGUIUpdate[] buttons)
        {
            // Clearing first makes each call replace the previous buttons instead of adding to
            // them; a call with no arguments leaves the list empty.
            buttonsWithExtendedGUI.Clear();
            buttonsWithExtendedGUI.AddRange(buttons);
        }

        public void SetStateToButtons(bool isOpened)
        {
            foreach (var button in buttonsWithExtendedGUI)
            {
                button.SetStateToButton(isOpened);
            }
        }

        public void SetInteractivityState(bool state)
        {
            foreach (var button in buttonsWithExtendedGUI)
            {
                button.SetInteractivityState(state);
            }
        }
    }
}
