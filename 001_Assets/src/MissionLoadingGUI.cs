/*
 * A loading bar tied to one mission, which sets the slider's range from the item count before
 * loading starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionLoadingGUI : LoadingBarGUI
{
    [SerializeField]
    protected MissionBox.Mission mission = default;
    public MissionBox.Mission CurrentMission => mission;

    public override void StartLoading(long loadingCount)
    {
        // The range is set first because the one-argument StartLoading path only resets the value
        // to 0 and does not set maxValue.
        bigLoadingBar.maxValue = loadingCount;
        base.StartLoading(loadingCount);
    }
}
