using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры для окна обрезки изображений в интересных фактов
/// </summary>
public class FactCropTextureKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            FactRequestManager.Instance.HideSaveCustomImageWarning();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
