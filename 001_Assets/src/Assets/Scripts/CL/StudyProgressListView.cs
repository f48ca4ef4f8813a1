/*
 * Turns progress snapshots into row data keyed by save time and passes that data to the row
 * widgets.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public class StudyProgressListView : FlexibleSizeDataView<StudyProgressEntryData, StudyProgressEntryGUI>
    {
        readonly List<StudyProgressEntryData> studyProgresses = new List<StudyProgressEntryData>();

        /// <summary>
        /// Rows beyond the data count get null, which makes them hide themselves. For example, 5
        /// rows and 2 snapshots leave rows 2 to 4 hidden.
        /// </summary>
        public override void SetUpView()
        {
            for (var i = 0; i < ViewElements.Count; i++)
            {
                ViewElements[i].SetData(dataElements.Count > i ? dataElements[i] : null);
            }
        }

        /// <summary>
        /// The same backing list is cleared and refilled on each call, then assigned to
        /// DataElements.
        /// </summary>
        public void SetData(List<StudyProgress> progresses)
        {
            studyProgresses.Clear();
            foreach (var progress in progresses)
            {
                studyProgresses.Add(new StudyProgressEntryData(progress.SavedAt, progress));
            }
            DataElements = studyProgresses;
        }
    }
}
