using UnityEngine;

/// <summary>
/// Обработчик нажатий клавиатуры при показе окна ввода email-адрес/пароль для ухода в кабинет учителя
/// </summary>
public class AuthTutorKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            actionDone = true;
            TeachersController.Instance.CloseLoginWindow();
        }
        else
        {
            actionDone = false;
        }
    }
}
