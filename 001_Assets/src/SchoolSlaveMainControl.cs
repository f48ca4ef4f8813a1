/*
 * Slave-side main control for the school scene. After base setup it registers as the shared
 * MainControl. Each frame it runs a timer that downloads settings, with a delay read when settings
 * initialise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class SchoolSlaveMainControl : SchoolMainControl
{
    private float syncDelay;
    private float settingsUpdateTime;

    protected override bool isBlockedByOtherWindow
    {
        get { return SpamController.Instance.SpamWindowShowed || autorsBox.activeSelf || TeachersController.Instance.Showed || SchoolDataController.Instance.Showed; }
    }

    public static SchoolSlaveMainControl instance
    {
        get { return MainControl.maincontrol as SchoolSlaveMainControl; }
    }

    

    protected override void Start()
    {
        base.Start();
        MainControl.maincontrol = this;
    }

    protected override void Update()
    {
        base.Update();
        DownloadSettingsDesktop();
    }

    /// <summary>
    /// Accumulates frame time and downloads once the total exceeds the delay, then restarts from
    /// zero, dropping any excess. With a delay of 5 at 60 fps, the download runs just after 5
    /// seconds.
    /// </summary>
    private void DownloadSettingsDesktop()
    {
        settingsUpdateTime += Time.deltaTime;
        if (settingsUpdateTime > syncDelay)
        {
            SettingsController.Instance.DownLoad();
            settingsUpdateTime = 0;
        }
    }

    public override void InitSettings()
    {
        base.InitSettings();

        syncDelay = PlayerSettings.GetSyncDelay();
    }

}
