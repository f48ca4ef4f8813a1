/*
 * Generic base for tab lists, limiting data to TabData and rows to TabElementGUI of that data.
 */
namespace Assets.Scripts.CL.UI
{
    public abstract class TabListView<D, M> : ListViews.ListView<D, M> where M: TabElementGUI<D> where D : TabData
    {
    }
}
