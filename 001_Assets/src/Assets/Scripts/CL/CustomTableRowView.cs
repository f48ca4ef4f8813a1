/*
 * Generic table row view specialized to the custom table row types.
 */
namespace Assets.Scripts.CL
{
	public class CustomTableRowView : TableRowViewGeneric<CustomTableRowData, CustomTableRowGUI, CustomTableRowElementInputFieldData>
    {

    }
}
