/*
 * Adds a percentage label that updates with each bar value.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionLoadingTextGUI : MissionLoadingGUI
{
    [SerializeField]
    protected Text progressInfo = default;

    public override void SetBarValue(int valueDownloaded)
    {
        base.SetBarValue(valueDownloaded);
        // loadingCount is a float, so the division is fractional: 25 of 50 gives 0.5, shown as
        // "50%".
        progressInfo.text = $"{Mathf.RoundToInt(valueDownloaded / loadingCount * 100)}%";
    }
}
