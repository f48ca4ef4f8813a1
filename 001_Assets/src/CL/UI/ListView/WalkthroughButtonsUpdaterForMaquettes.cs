/*
 * Reports no progress for any study id, so UpdateButtons always hides the continue button.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.ListView
{
    public class WalkthroughButtonsUpdaterForMaquettes : WalkthroughButtonsUpdater
    {
        protected override bool CheckProgress(long studyId)
        {
            return false;
        }
    }
}
