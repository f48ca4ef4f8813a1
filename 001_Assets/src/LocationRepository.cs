/*
 * Singleton repository of location controllers that, once it wakes, hands DownloadControllers to
 * ContentVersionController.
 */
using UnityEngine;

public class LocationRepository : ControllersContainer<LocationController>
{
    public static LocationRepository Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // While PreloaderContent.outOfAccount is set, a newer instance replaces the existing
            // one instead of being destroyed.
            if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }
        }
        SetControllers();
        var updateManager = ContentVersionController.Instance;
        updateManager.AddLinkingDownload(DownloadControllers);
    }

    /// <summary>
    /// Runs Awake again; on the current instance this repeats SetControllers and adds
    /// DownloadControllers to AddLinkingDownload once more.
    /// </summary>
    public void ManualAwake()
    {
        Awake();
    }

    public DataContainer GetLocationData(string location)
    {
        return controllers[location].LocationData;
    }
}
