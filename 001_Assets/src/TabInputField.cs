/*
 * When Tab is pressed while this field has focus, focus moves to the field set in nextInput.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TabInputField : MonoBehaviour
{
    InputField thisInput;
    [SerializeField]
    InputField nextInput;
    void Awake()
    {
        thisInput = GetComponent<InputField>();
    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && thisInput.isFocused)
        {
            // The current field is deactivated first, so it stops taking input before the next
            // field is selected.
            thisInput.DeactivateInputField();
            nextInput.Select();
        }
    }
}
