/*
 * A flexible-size data view of table cell data and cell GUIs that adds no members of its own.
 */
namespace Assets.Scripts.CL.UI
{
    public class TableColumnView<D, M> : FlexibleSizeDataView<CustomRowElementData, CustomRowElementGUI>
    {
    }
}
