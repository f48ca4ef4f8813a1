/*
 * Pages-only content list that binds PageOnContentData elements to PageOnContentGUI items.
 */
using Assets.Scripts.CL.ListViews;

namespace CL.UI.CanvasContent
{
    public class ContentOnlyPagesView : ListWithViewElementsSetter<PageOnContentData, PageOnContentGUI>
    {
    }
}
