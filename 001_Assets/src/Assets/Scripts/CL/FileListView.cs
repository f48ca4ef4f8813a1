/*
 * Paged data view specialized to file list entry data and GUI.
 */
namespace Assets.Scripts.CL
{
	public class FileListView : PagedDataView<FileListEntryData, FileListEntryGUI>
    {

    }
}
