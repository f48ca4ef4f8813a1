/*
 * Shows the continue button when the study progress repository reports progress for the given
 * study id.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.ListView
{
    public class WalkthroughButtonsUpdaterForStudy : WalkthroughButtonsUpdater
    {
        protected override bool CheckProgress(long studyId)
        {
            return StudyProgressRepository.Instance.HasProgressesForStudy(studyId);
        }
    }
}
