/*
 * Flexible-size view that shows each Block of a folder's group through a SingleFolder item.
 */
using Assets.Scripts.CL;

namespace CL.UI.CanvasContent
{
    public class MultiFolderView : FlexibleSizeDataView<Block, SingleFolder>
    {
    }
}
