/*
 * Names the five tab buttons of the entry window, from laboratory mode to help.
 */
namespace Assets.Scripts.CL.UI
{
    public enum EnterWindowTabButtonsType { LaboratoryMode, ProjectWorkMode, PupilsReports, DemoMode, Help }
}
