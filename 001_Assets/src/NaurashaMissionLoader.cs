/*
 * Base for components that show loading progress on mission buttons. At Start a subclass supplies
 * the button boxes, current counters are applied, and the holder's events are followed until
 * destruction. A full check starts bars on missions still waiting. Each increment either moves a
 * bar or finishes it, and may ask the sound loader to fetch speeches again.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class NaurashaMissionLoader : MonoBehaviour
{
    protected List<MissionLoadingGUI> buttonBoxes;

    protected abstract void InitButtonBoxes();

    protected virtual void Start()
    {
        InitButtonBoxes();
        CheckLoadingState();

        Subscribe();
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }

    private void Subscribe()
    {
        MissionLoadingHolder.MissionsChecked += CheckLoadingState;
        MissionLoadingHolder.CountersUpdated += AfterDownload;
    }

    private void Unsubscribe()
    {
        MissionLoadingHolder.MissionsChecked -= CheckLoadingState;
        MissionLoadingHolder.CountersUpdated -= AfterDownload;
    }

    private void CheckLoadingState()
    {
        if (MissionLoadingHolder.DownloadCounters == null)
        {
            return;
        }
        foreach (KeyValuePair<MissionBox.Mission, (int toDownload, int downloaded)> missionLoading in MissionLoadingHolder.DownloadCounters)
        {
            // A mission counts as loading when it waits for at least one speech and not all have
            // arrived. For example, (3, 1) starts a bar at 1 of 3, while (2, 2) is skipped.
            if (missionLoading.Value.toDownload > 0 && missionLoading.Value.toDownload > missionLoading.Value.downloaded)
            {
                buttonBoxes.Find(box => box.CurrentMission.Equals(missionLoading.Key)).StartLoading(missionLoading.Value.toDownload, missionLoading.Value.downloaded);
            }
        }
    }

    private void RecheckDownloaded()
    {
        // Refetches custom speeches only when nothing is waiting and the local check returns
        // false.
        if (SoundResourceLoader.Instance.WaitingForUpdateCustomSpeeches.Count == 0 && !SoundResourceLoader.Instance.CheckLocalCustomSpeeches())
        {
            SoundResourceLoader.Instance.GetMyCustomSpeeches(true, true);
        }
    }

    private void AfterDownload(MissionBox.Mission currentMission, int toDownload, int downloaded)
    {
        if (toDownload > downloaded)
        {
            buttonBoxes.Find(box => box.CurrentMission.Equals(currentMission)).SetBarValue(downloaded);
            return;
        }

        buttonBoxes.Find(box => box.CurrentMission.Equals(currentMission)).FinishLoading();
        RecheckDownloaded();
    }
}
