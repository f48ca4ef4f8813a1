/*
 * Shows one teacher entry bound from TeacherData: email, an editable name, and login or exit
 * controls depending on whether this teacher is the offline license's current worker. Name edits
 * enable saving only when the text differs and is non-empty. Saving writes the name into the data,
 * resets the field and sends the JSON to TeachersController. Exit and remove each pass through a
 * confirmation window before TeachersController is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeacherGui : DataBinded
{
    /// <summary>
    /// Full-alpha and half-alpha white tints for the save caption text.
    /// </summary>
    private readonly Color32 ENABLED_COLOR = new Color32(255, 255, 255, 255);
    private readonly Color32 DISABLED_COLOR = new Color32(255, 255, 255, 128);
    [SerializeField]
    private InputField nameField;
    [SerializeField]
    private Text email;
    [SerializeField]
    private Text saveNameText;
    [SerializeField]
    protected Button saveNameButton;
    [SerializeField]
    private Button deleteButton;
    [SerializeField]
    private GameObject loginButton;
    [SerializeField]
    private GameObject exitButton;
    [SerializeField]
    private GameObject workerImage;
    [SerializeField]
    protected GameObject acceptExitWindow;
    [SerializeField]
    protected GameObject acceptRemoveTeacherWindow;

    public TeacherData teacherData { get; private set; }

    public override void SetData(object data)
    {
        // A value that is not TeacherData, including null, still reaches base.SetData and then
        // leaves the view fields unchanged.
        teacherData = data as TeacherData;
        base.SetData(data);
        if (teacherData == null)
        {
            return;
        }

        email.text = teacherData.Email;
        nameField.text = teacherData.Name;
        SetSaveButttonInteractable(false);

        // Ordinal comparison of the license's worker with this email; a match shows the worker
        // image and exit button and hides login.
        bool currentUseThisAccount = string.Equals(Authorization.OfflineLicenseController.Worker, teacherData.Email);

        workerImage.SetActive(currentUseThisAccount);
        exitButton.SetActive(currentUseThisAccount);
        loginButton.SetActive(!currentUseThisAccount);
    }

    public void OnSaveNamePressed()
    {
        AudioManager.ClickSound();

        // The name is set on the data before RollBackName, so the field is refilled with the new
        // name and the button disabled again.
        teacherData.SetName(nameField.text);
        RollBackName();
        TeachersController.Instance.ChangeTeacherName(JsonUtility.ToJson(teacherData));
    }

    public void OnGetLoginPressed()
    {
        AudioManager.ClickSound();
        TeachersController.Instance.ShowLoginWindowIfUserExists(email.text);
    }

    public void OnExitPressed()
    {
        AudioManager.ClickSound();
        ShowAcceptExitWindow();
    }

    public async void OnExitAccepted()
    {
        AudioManager.ClickSound();
        HideAcceptExitWindow();

        // AfterTeacherLoggedOut runs only when the awaited exit reports true.
        if (await TeachersController.Instance.ExitFromTeacherAccount())
        {
            TeachersController.Instance.AfterTeacherLoggedOut();
        }
    }

    public void OnExitDecline()
    {
        AudioManager.ClickSound();
        HideAcceptExitWindow();
    }

    public void OnRemovePressed()
    {
        AudioManager.ClickSound();
        ShowAcceptRemoveTeacherWindow();
    }

    public void OnRemoveAccepted()
    {
        AudioManager.ClickSound();
        HideAcceptRemoveTeacherWindow();
        TeachersController.Instance.RemoveTeacher(teacherData);
    }

    public void OnRemoveDecline()
    {
        AudioManager.ClickSound();
        HideAcceptRemoveTeacherWindow();
    }

    public void OnNameChanged()
    {
        // For example, with teacherData.Name "Ann", a field of "Ann" or "" keeps saving disabled,
        // while "Anna" enables it.
        bool interactable = !nameField.text.Equals(teacherData.Name) && !string.IsNullOrEmpty(nameField.text);
        SetSaveButttonInteractable(interactable);
    }

    protected virtual void SetSaveButttonInteractable(bool state)
    {
        saveNameButton.interactable = state;
        saveNameText.color = state ? ENABLED_COLOR : DISABLED_COLOR;
    }

    private void RollBackName()
    {
        SetSaveButttonInteractable(false);
        nameField.text = teacherData.Name;
    }

    public void OnEndChangeName()
    {
        // Sets the data's name to the email address; the field text is not read.
        teacherData.SetName(teacherData.Email);
    }

    protected virtual void ShowAcceptRemoveTeacherWindow()
    {
        acceptRemoveTeacherWindow.SetActive(true);
    }

    public void HideAcceptRemoveTeacherWindow()
    {
        acceptRemoveTeacherWindow.SetActive(false);
    }

    protected virtual void ShowAcceptExitWindow()
    {
        acceptExitWindow.SetActive(true);
    }

    public void HideAcceptExitWindow()
    {
        acceptExitWindow.SetActive(false);
    }
}
