/*
 * Shows one school or teacher name in a label and keeps it in Info; the delete methods pass Info
 * to the given PupilInfoGui to remove that entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class PupilSchoolInfoGUI : DataBinded
{
    [SerializeField] private Text info;

    public string Info { get; protected set; }

    public override void SetData(object data)
    {
        base.SetData(data);
        if (data == null) return;
        Info = data as string;
        info.text = Info;
    }

    public void DeleteSchoolInPupil(PupilInfoGui pupil)
    {
        pupil.DeleteSchool(Info);
    }

    public void DeleteTeacherInPupil(PupilInfoGui pupil)
    {
        pupil.DeleteTeacher(Info);
    }
}
