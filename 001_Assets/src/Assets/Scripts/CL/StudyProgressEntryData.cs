/*
 * Pairs a timestamp with a StudyProgress value; both fields are readonly and fixed at
 * construction.
 */
namespace Assets.Scripts.CL
{
    public class StudyProgressEntryData
    {
        public readonly System.DateTime DateTime;
        public readonly StudyProgress Progress;

        public StudyProgressEntryData(System.DateTime dateTime, StudyProgress progress)
        {
            DateTime = dateTime;
            Progress = progress;
        }
    }
}
