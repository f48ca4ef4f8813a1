using System.Collections.Generic;
using static ClassesManagerWithoutScheduleAndResults;
using UnityEngine;

/// <summary>
/// Add pupil to class button GUI
/// </summary>
public class AddPupilToClassGUI : PupilInClassGUI
{
    [SerializeField] private GameObject addToClassButton;
    [SerializeField] private GameObject pupilInClassMarker;

    public override void SetData(object data)
    {
        base.SetData(data);
        // With no pupil data there is nothing to compare, so the button and the marker are left as
        // they are.
        if (pupilData == null)
        {
            return;
        }

        ShowPupilInClassMarker();
    }

    /// <summary>
    /// The button's method to add a pupil to the class
    /// </summary>
    public void AddPupilToClass()
    {
        AudioManager.ClickSound();
        // Sends a one-item list; the manager decides how it is added.
        ClassesManagerWithoutScheduleAndResults.ClassesManager.AddPupilsToClass(new List<PupilInClassData> { pupilData });
    }

    /// <summary>
    /// Shows pupil in class marker if pupil in current class
    /// </summary>
    private void ShowPupilInClassMarker()
    {
        // Contains uses PupilInClassData equality. The add button and the marker are always shown
        // in opposite states.
        var pupilInClass = ClassesManagerWithoutScheduleAndResults.ClassesManager.PupilsInCurrentClass.Contains(pupilData);
        addToClassButton.SetActive(!pupilInClass);
        pupilInClassMarker.SetActive(pupilInClass);
    }
}
