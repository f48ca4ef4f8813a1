/*
 * Handles Escape in the task editor. The key is not handled while the no-internet window or a
 * recording message is shown. Otherwise the scale image is toggled, then the innermost open thing
 * is dealt with: speech windows close first, then the exit panel is offered, and only then does
 * the editor itself close.
 */
using System; using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TaskEditorKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SettingsController.Instance.NoInternetWindow.activeSelf || LoadingProgress.instance.RecordMessage)
            {
                // Reports the key as not handled while either blocking message is up.
                actionDone = false;
                return;
            }

            actionDone = true;

            // Toggled on every handled Escape, before any window is closed.
            if (ScaleTypeImage.Instance != null)
                ScaleTypeImage.Instance.ChangeScaleTypeImage();

            if (TaskEditor.Instance.AddSpeechWindowShowed || TaskEditor.Instance.ChooseSpeechWindowShowed)
            {
                TaskEditor.Instance.CloseSpeechWindow();

                return;
            }

            // The exit panel is shown when the first editor window is not showing or edit mode is
            // on.
            if (!TaskEditor.Instance.ShowedEditorWindowByIndex(0) || TaskEditor.Instance.IsEditMode)
            {
                TaskEditor.Instance.ShowExitEditorPanel(true);
                return;
            }

            TaskEditor.Instance.CloseTaskEditor();

            return;
        }

        actionDone = false;
    }
}
