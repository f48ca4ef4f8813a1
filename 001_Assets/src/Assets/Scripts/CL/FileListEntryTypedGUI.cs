/*
 * Base for a file library row: it stores its FileListEntryData and shows the file id and assigned
 * tag, while subclasses supply the entry type and what choosing the file does.
 */
using Assets.Scripts.CL;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class FileListEntryTypedGUI : MonoBehaviour
    {
        [SerializeField]
        protected TMP_Text fileName;
        [SerializeField]
        protected TMP_InputField fileTag;

        protected FileListEntryData data;
        public abstract FileListEntryType CorrespondingType { get; }

        public abstract void OnFileChosen();

        /// <summary>
        /// The data is stored first because SetFileName and SetAssignedTag read the field;
        /// overrides call base before using data.
        /// </summary>
        public virtual void Init(FileListEntryData data)
        {
            SaveGivenData(data);
            SetFileName();
            SetAssignedTag();
        }

        public string GetFileName()
        {
            return fileName.text;
        }

        /// <summary>
        /// Returns the input field's current text, which can differ from data.assignedTag once the
        /// user edits it.
        /// </summary>
        public string GetFileTag()
        {
            return fileTag.text;
        }


        protected void SetFileName()
        {
            fileName.text = data.fileID;
        }

        protected void SetAssignedTag()
        {
            fileTag.text = data.assignedTag;
        }
        private void SaveGivenData(FileListEntryData data)
        {
            this.data = data;
        }
    }
}
