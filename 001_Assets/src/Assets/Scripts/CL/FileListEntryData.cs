/*
 * Holds one library list entry: a file ID, an optional tag and the file's type, which selects the
 * typed row view. The file ID is also passed to the base constructor.
 */
using Assets.Scripts.CL.UI;
using UnityEngine.UI;
using UnityEngine;
using UniRx.Async;

namespace Assets.Scripts.CL
{
    public class FileListEntryData : UnitOfGroupData
    {
        public string fileID;
        public string assignedTag;
        public FileListEntryType type;

        public FileListEntryData(string fileID, string assignedTag, FileListEntryType type) : base(fileID)
        {
            this.fileID = fileID;
            this.type = type;
            this.assignedTag = assignedTag;
        }

        /// <summary>
        /// Leaves assignedTag null, unlike the three-argument constructor, which is given an empty
        /// string when no markup exists.
        /// </summary>
        public FileListEntryData(string fileID, FileListEntryType type) : base(fileID)
        {
            this.fileID = fileID;
            this.type = type;
        }
    }
}
