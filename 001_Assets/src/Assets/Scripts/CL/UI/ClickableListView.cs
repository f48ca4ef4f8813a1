/*
 * List view base that accepts only clickable element GUIs for its data.
 */
namespace Assets.Scripts.CL.UI
{
    using Assets.Scripts.CL.ListViews;

    public abstract class ClickableListView<D, M> : ListWithViewElementsSetter<D, M> where D : class where M : ClickableViewElementGUI<D>
    {
    }
}
