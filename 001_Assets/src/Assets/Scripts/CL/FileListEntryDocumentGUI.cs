/*
 * List entry for a document; choosing it sends its file id to FileLibrary, and the id is also
 * shown in an extra label.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FileListEntryDocumentGUI : FileListEntryTypedGUI
    {
        [SerializeField]
        private TMP_Text label;

        public override FileListEntryType CorrespondingType => FileListEntryType.Document;

        public override void OnFileChosen()
        {
            FileLibrary.Instance.OnDocumentChosen(data.fileID);
        }

        public override void Init(FileListEntryData data)
        {
            base.Init(data);
            // Runs after base.Init, which has already filled the name and tag fields from the same
            // data.
            label.text = data.fileID;
        }
    }
}
