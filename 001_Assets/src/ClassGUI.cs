/*
 * Binds one OwnerClassData to a row that has an editable name field and a save button, and passes
 * rename, delete, open, schedule and id-display actions on to the class managers. SetData must run
 * first, because every handler reads classData. A rename changes the local record before the
 * manager is asked to save it, and the manager is handed a callback that puts the old name back.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClassGUI : DataBinded
{
    [SerializeField]
    private TMP_InputField classNameText;

    [SerializeField]
    private Button saveButton;

    public OwnerClassData classData { get; private set; }

    private const string DELETE_WARNING = "interface_label_601";

    public override void SetData(object data)
    {
        base.SetData(data);

        classData = data as OwnerClassData;
        // A value that is not an OwnerClassData sets classData to null and leaves the name field
        // as it was.
        if (classData == null) { return; }

        SetClassName();
    }

    private void SetClassName() =>
        classNameText.text = classData.Name;

    public void ValueChangeClassName() => SetInteractSaveButton();

    /// <summary>
    /// Save is enabled only for a name that is not empty, differs from the current name and matches
    /// no name in AllClasses. For example, typing the exact name of another class keeps the button
    /// disabled, since the comparison is exact and case-sensitive.
    /// </summary>
    public void SetInteractSaveButton() =>
        saveButton.interactable = !string.IsNullOrEmpty(classNameText.text)
            && classNameText.text != classData.Name
            && !ClassesManagerWithoutScheduleAndResults.ClassesManager.AllClasses.Any(
                (_class) =>
                {
                    return _class.Name == classNameText.text;
                });

    public void UpdateThisClass()
    {
        AudioManager.ClickSound();
        // The old name is captured before the local rename so that CancelChanges can restore it.
        string oldName = classData.Name;

        void SaveChanges(string name)
        {
            classData.SetNewName(name);
            SetInteractSaveButton();
            ClassesManagerWithoutScheduleAndResults.ClassesManager.UpdateClassAfterChangeName(classData);
        }

        void CancelChanges()
        {
            SaveChanges(oldName);
        }

        // The new name is applied locally first, then UpdateClass is handed CancelChanges, which
        // reapplies oldName and refreshes both the button and the manager's copy.
        SaveChanges(classNameText.text);
        ClassesManagerWithoutScheduleAndResults.ClassesManager.UpdateClass(classData, CancelChanges);
    }

    public void DeleteThisClass()
    {
        string warning = $"{StringExtension.GetLocalization(DELETE_WARNING)} {classData.Name}?";

        void DeleteCurrentClass()
        {
            AudioManager.ClickSound();
            ClassesManagerWithoutScheduleAndResults.ClassesManager.DeleteClass(classData.ID);
            ClassesManagerWithoutScheduleAndResults.ClassesManager.SentEventDeleteClass(classData);
        }

        // Deletion happens only inside the callback given to the warning; this click sound plays
        // when the warning is shown.
        ClassesManagerWithoutScheduleAndResults.ClassesManager.ShowWarningBeforeDelete(warning, DeleteCurrentClass);
        AudioManager.ClickSound();
    }

    public void ShowClass()
    {
        AudioManager.ClickSound();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "Class", new EventDetails(string.Format("Class {0} ('{1}')", classData.ID, classData.Name)));
        ClassesManagerWithoutScheduleAndResults.ClassesManager.GetParticularClass(classData);
    }

    public void ShowClassSchedule()
    {
        AudioManager.ClickSound();
        ClassesManager.Instance.GetSchedule(classData);
    }

    public void ShowClassID()
    {
        LoadingProgress.instance.GreenProgramMessageShow($"ID класса: {classData.ID}", 1.5f, false);
    }
}
