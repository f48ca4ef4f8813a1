// Stand-in for SimpleFileBrowser (yasirkula): no dialog is shown; a dialog answers at once with the paths a test put
// in FileBrowser.NextResult (taken once), and cancels when there are none. FileBrowserHelpers does real file IO.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        private static Action onClickSound;

        /// <summary>What the next dialog answers (set by a test); null: the user cancels.</summary>
        public static string[] NextResult { get; set; }
        public static bool IsOpen { get; private set; }
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static void SetOnClickSound(Action sound) => onClickSound = sound;

        public static IEnumerator WaitForSaveDialog(PickMode pickMode, bool allowMultiSelection = false, string initialPath = null,
            string initialFilename = null, string title = "Save", string saveButtonText = "Save")
        {
            IsOpen = true;
            var answer = NextResult;
            NextResult = null;
            if (answer == null) Close(false, null);
            else Close(true, allowMultiSelection || answer.Length < 2 ? answer : new[] { answer[0] });
            yield break;
        }

        public void OnCancelButtonClicked()
        {
            onClickSound?.Invoke();
            if (IsOpen) Close(false, null);
        }

        private static void Close(bool success, string[] result)
        {
            Success = success;
            Result = result;
            IsOpen = false;
        }
    }

    public static class FileBrowserHelpers
    {
        public static byte[] ReadBytesFromFile(string sourcePath) => File.ReadAllBytes(sourcePath);

        public static void WriteBytesToFile(string targetPath, byte[] bytes) => File.WriteAllBytes(targetPath, bytes);
    }
}
