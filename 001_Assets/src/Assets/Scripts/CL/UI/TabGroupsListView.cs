/*
 * Generic base for group lists, limiting data to TabGroupData and rows to TabGroupGUI.
 */
namespace Assets.Scripts.CL.UI
{
    public abstract class TabGroupsListView<D, M> : TabListView<D, M> where M: TabGroupGUI<D> where D: TabGroupData
    {
        
    }

}
