/*
 * List entry for an audio file; choosing it or pressing play passes the entry's file id to the
 * FileLibrary singleton.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FileListEntryAudioGUI : FileListEntryTypedGUI
    {
        public override FileListEntryType CorrespondingType => FileListEntryType.Audio;

        public override void OnFileChosen()
        {
            FileLibrary.Instance.OnAudioChosen(data.fileID);
        }

        /// <summary>
        /// Whether the audio plays or stops is decided by FileLibrary.PlayAudio; this entry only
        /// passes the id.
        /// </summary>
        public void PlayOrStopAudio()
        {
            FileLibrary.Instance.PlayAudio(data.fileID);
        }
    }
}
