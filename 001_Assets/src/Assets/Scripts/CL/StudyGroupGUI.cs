/*
 * Non-generic study group GUI base that fixes the group data type to TabGroupData.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public abstract class StudyGroupGUI : TabGroupGUI<TabGroupData>
    {
    }
}
