/*
 * Full content list that binds BlockOnContentData folder entries to BlockOnContentGUI items.
 */
using Assets.Scripts.CL.ListViews;

namespace CL.UI.CanvasContent
{
    public class ContentView : ListWithViewElementsSetter<BlockOnContentData, BlockOnContentGUI>
    {
    }
}
