/*
 * Generic base for lists of units within a group, limiting data to UnitOfGroupData and rows to
 * UnitOfGroupGUI.
 */
namespace Assets.Scripts.CL.UI
{
    public abstract class UnitsOfGroupListView<D, M> : TabListView<D, M> where M: UnitOfGroupGUI<D> where D: UnitOfGroupData
    {
        
    }

}
