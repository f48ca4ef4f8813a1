/*
 * List view pairing PupilInClassData with PupilElementGUI rows.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL.UI.ListView
{
    public class PupilsListView : ListView<PupilInClassData, PupilElementGUI>
    {

    }
}
