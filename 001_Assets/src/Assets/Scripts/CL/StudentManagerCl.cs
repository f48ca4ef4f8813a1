/*
 * Student-screen version of the pupil manager. Creating a pupil sends the name, teacher and school
 * fields through CreateNewPupilWithCallback. When the response arrives, it moves the pupil list
 * back a page, re-enables the show-button click action, clears the registration fields and
 * switches the tabs to the student list. It also centres the delete warning before the base class
 * shows it.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudentManagerCl : PupilManagerBase
    {
        [SerializeField] private StudentsTabsManager studentsTabsManager;
        
        private readonly Vector3 CENTER_POSITION = new Vector3(0f, 0f, 0f);
        
        public override void CreateNewPupil()
        {
        	    CreateNewPupilWithCallback(
                pupilNameField.text,
                teacherField.text,
                schoolField.text,
                response =>
                {
                    pupilsView.PrevPage();
                    SetClickActionShowButton(true);
                    ClearAllRegisterFields();
                    studentsTabsManager.ConfigureTabsBy(StudentsTabButtonsType.StudentsList);
                });
        }

        public override void ShowWarningBeforeDelete(string text, System.Action deleteAction)
        {
            warningBeforeDelete.transform.position = CENTER_POSITION;
            base.ShowWarningBeforeDelete(text, deleteAction);
        }

        public void ShowStudentRegistrationPanel()
        {
            studentsTabsManager.ConfigureTabsBy(StudentsTabButtonsType.RegistrationStudent);
        }
    }
}
