using TMPro;
using UnityEngine;

public class NegativeSignRemover : MonoBehaviour
{
    [SerializeField] private TMP_InputField numberInput;

    /// <summary>
    /// Only a leading minus is stripped; a minus elsewhere in the text stays.
    /// </summary>
    public void OnValueChanged(string text)
    {
        // Убираем минус из строки, если он есть
        if (text.Length > 0 && text[0] == '-')
        {
            // Setting text raises the value-changed event again, with the minus already gone.
            numberInput.text = text.Remove(0, 1);
        }
    }
}
