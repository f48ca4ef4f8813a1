// Stand-in for StandaloneFileBrowser (SFB): no OS dialog is shown; a panel answers at once with the paths a test put in
// StandaloneFileBrowser.NextPaths (taken once), or with none (the user cancelled).
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>What the next panel answers (set by a test); null: cancelled, an empty array.</summary>
        public static string[] NextPaths { get; set; }

        private static string[] Answer(bool multiselect)
        {
            var answer = NextPaths ?? new string[0];
            NextPaths = null;
            return multiselect ? answer : answer.Take(1).ToArray();
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) => Answer(multiselect);

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb) => cb(Answer(multiselect));

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb) => cb(Answer(multiselect));
    }
}
