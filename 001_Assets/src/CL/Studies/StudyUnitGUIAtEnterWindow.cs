using Assets.Scripts.CL;

namespace CL.Studies
{
    /// <summary>
    /// Study entry of the enter window: a click opens the study to work through it, after the
    /// saved progress check; the opening follows the entry's tab type.
    /// </summary>
    public abstract class StudyUnitGUIAtEnterWindow : StudyUnitGUI
    {
        public override void OnClick()
        {
            // Only the author's own studies can be sent back to editing from play mode.
            var intention = data.TabType == StudiesTabEntryData.StudyTabType.Authored
                ? ModeIntention.Play_PlayAuthored
                : ModeIntention.Play_PlayNonAuthored;
            ProcessData(new PlayMode(intention), true);
        }

        protected virtual void ProcessData(CanvasMode mode, bool withProgressCheck)
        {
            switch (data.TabType)
            {
                case StudiesTabEntryData.StudyTabType.DLC:
                    OpenDLCStudy(mode, withProgressCheck);
                    break;
                case StudiesTabEntryData.StudyTabType.ForEditor:
                    OpenDraft(mode);
                    break;
                default:
                    OpenAuthoredStudy(mode, withProgressCheck);
                    break;
            }
        }
    }
}
