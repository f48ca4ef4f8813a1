/*
 * Dragging raises this object and its parent to the last sibling slot so they draw on top, and
 * SortBack leaves that order.
 */
namespace Assets.Scripts.CL.UI
{
    public class DraggableSortedObject : SimpleDraggableObject
    {
        protected override void SortToTop()
        {
            transform.SetAsLastSibling();
            gameObject.transform.parent.SetAsLastSibling();
        }

        protected override void SortBack()
        {
        }
    }
}
