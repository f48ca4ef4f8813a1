/// <summary>
/// Passes this item's Info to the shared pupil manager. It either fills the registration form's
/// school or teacher field and hides that search list, or attaches the item to the pupil being
/// edited.
/// </summary>
public class RegPupilSchoolInfoGUI : PupilSchoolInfoGUI
{
    public void AddSchoolToRegistration()
    {
        PupilManagerBase.PupilManager.SetSchoolFieldText(Info);
        PupilManagerBase.PupilManager.HideRegFoundedSchool();
    }

    public void AddTeacherToRegistration()
    {
        PupilManagerBase.PupilManager.SetTeacherFieldText(Info);
        PupilManagerBase.PupilManager.HideRegFoundedTeacher();
    }

    public void AddSchoolToPupil()
    {
        PupilManagerBase.PupilManager.AddSchoolToCurrentPupil(Info);
    }
    
    public void AddTeacherToPupil()
    {
        PupilManagerBase.PupilManager.AddTeacherToCurrentPupil(Info);
    }
}
