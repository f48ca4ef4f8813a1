/*
 * Tracks a name typed into an InputField and enables the OK button only while the name is
 * non-empty. SetName passes the last typed value to QuestGUI.
 */
using UnityEngine;
using UnityEngine.UI;


public class PlayerNameAvatarSelection : MonoBehaviour
{

    [SerializeField] private Button okButton;
    string newName = "";

    public void OnNameChanged(InputField name)
    {
        okButton.interactable = !string.IsNullOrEmpty(name.text);

        newName = name.text;
    }

    public void SetName()
    {
        QuestGUI.Instance.SetPlayerName(newName);
    }
}
