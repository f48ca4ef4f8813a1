/*
 * Names the tab buttons for student registration, the student list and classes.
 */
namespace Assets.Scripts.CL.UI
{
    public enum StudentsTabButtonsType { RegistrationStudent, StudentsList, Classes }
}
