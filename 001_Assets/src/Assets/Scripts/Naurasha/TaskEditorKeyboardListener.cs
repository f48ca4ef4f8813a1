/*
 * Handles Escape in the task editor by closing the innermost open layer. The no-internet window
 * and a shown record message block the key. Otherwise the scale-type image is toggled if present,
 * then speech windows are closed, the exit panel is shown, or the editor is closed, checked in
 * that order.
 */
using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    public class TaskEditorKeyboardListener : KeyboardListener
    {
        public override void HandleKeyboard(out bool actionDone)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (SettingsController.Instance.NoInternetWindow.activeSelf)
                {
                    actionDone = false;
                    return;
                }

                if (LoadingProgress.instance.RecordMessage)
                {
                    actionDone = false;
                    return;
                }

                actionDone = true;
                // Runs on every handled Escape, before the window checks below.
                if (ScaleTypeImage.Instance != null)
                {
                    ScaleTypeImage.Instance.ChangeScaleTypeImage();
                }

                if (TaskEditor.Instance.AddSpeechWindowShowed || TaskEditor.Instance.ChooseSpeechWindowShowed)
                {
                    TaskEditor.Instance.CloseSpeechWindow();
                    return;
                }

                // Leaving from a page other than the first, or while in edit mode, asks for
                // confirmation instead of closing directly.
                if (!TaskEditor.Instance.ShowedEditorWindowByIndex(0) || TaskEditor.Instance.IsEditMode)
                {
                    TaskEditor.Instance.ShowExitEditorPanel(true);
                    return;
                }

                TaskEditor.Instance.CloseTaskEditor();

            }
            else
            {
                actionDone = false;
            }
        }
    }
}
