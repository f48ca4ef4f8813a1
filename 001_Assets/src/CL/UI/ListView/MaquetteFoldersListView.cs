/*
 * Tab list view that shows TabGroupData entries through MaquetteFolderGUI elements; it adds no
 * members of its own.
 */
using Assets.Scripts.CL.UI;
using CL.Maquettes;

namespace CL.UI.ListView
{
    public class MaquetteFoldersListView : TabClickableGroupsListView<TabGroupData, MaquetteFolderGUI>
    {
    }
}
