/*
 * Names the authorized window's tab buttons for school, worker and student data.
 */
namespace Assets.Scripts.CL.UI
{
    public enum AuthorizedWindowTabButtonsType { SchoolData, WorkerData, StudentsData }
}
