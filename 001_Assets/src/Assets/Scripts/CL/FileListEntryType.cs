/*
 * Kinds of entry in a file list, with None as the first, and therefore default, value.
 */
namespace Assets.Scripts.CL
{
    public enum FileListEntryType
    {
        None,
        Image,
        Audio,
        Video,
        Measurement,
        Folder, 
        Document
    }
}
