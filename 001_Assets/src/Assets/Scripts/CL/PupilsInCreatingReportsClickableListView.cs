/*
 * Clickable list of pupil-in-class data shown with report pupil elements.
 */
using Assets.Scripts.CL.UI;
using CL.Reports;

namespace Assets.Scripts.CL
{
    public class PupilsInCreatingReportsClickableListView : ClickableListView<PupilInClassData, PupilElementInReportsGUI>
    {

    }
}
