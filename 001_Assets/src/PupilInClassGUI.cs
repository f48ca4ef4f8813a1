/*
 * Binds one PupilInClassData to a row that shows the name, and shows the username when it is a
 * valid email or a localized placeholder otherwise. Delete asks for confirmation with a message
 * naming the pupil and the current class, and only the confirmed callback removes the pupil.
 * Showing results passes the pupil's id and name to ClassesManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PupilInClassGUI : DataBinded
{
    [SerializeField]
    private Text pupilName;
    [SerializeField]
    private Text pupilEmail;

    public PupilInClassData pupilData { get; protected set; }
    private const string DELETE_WARNING = "interface_label_650";
    private const string FROM_CLASS = "interface_label_651";
    private const string INVALID_USERNAME = "interface_label_677";
    
    public override void SetData(object data)
    {
        base.SetData(data);

        pupilData = data as PupilInClassData;
        // Data that is not a PupilInClassData sets pupilData to null and leaves both texts as they
        // were.
        if (pupilData == null) { return; }

        SetPupilName();
        SetPupilUserName();
    }

    protected virtual void SetPupilName() =>
        pupilName.text = pupilData.Name;

    private async void SetPupilUserName() =>
        pupilEmail.text = pupilData.Username.IsEmailValid() 
            ? pupilData.Username 
            : LanguageControl.languagecontrol.GetbyIndex(INVALID_USERNAME);
    
    public void DeleteThisPupil()
    {
        AudioManager.ClickSound();
        // The warning reads: the localized delete text, the pupil's name in «», the localized
        // from-class text, then the current class name in «».
        string warning = LanguageControl.languagecontrol.GetbyIndex(DELETE_WARNING) + " «" + pupilData.Name + "» " + LanguageControl.languagecontrol.GetbyIndex(FROM_CLASS) + " «" + ClassesManagerWithoutScheduleAndResults.ClassesManager.CurrentClass.Name + "»";
        ClassesManagerWithoutScheduleAndResults.ClassesManager.ShowWarningBeforeDelete(warning, DeleteCurrentPupil);
    }

    private void DeleteCurrentPupil()
    {
        AudioManager.ClickSound();
        ClassesManagerWithoutScheduleAndResults.ClassesManager.DeletePupilInCurrentClass(pupilData.ID);
    }

    public void ShowPupilResults()
    {
        AudioManager.ClickSound();
        ClassesManager.Instance.GetPupilResults(pupilData.ID, pupilData.Name);
    }
}
