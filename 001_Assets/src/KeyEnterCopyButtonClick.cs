/*
 * Clicks the Button on the same GameObject when Return is pressed and the button is interactable,
 * polling every frame on its own, outside the keyboard listener controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyEnterCopyButtonClick : MonoBehaviour
{
    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        if (button == null)
        {
            enabled = false;
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) && button.interactable)
        {
            button.onClick.Invoke();
        }
    }
}
