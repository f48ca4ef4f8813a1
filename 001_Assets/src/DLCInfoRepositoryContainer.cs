/*
 * Singleton container of DLC info repositories, filled from the inspector list in Awake.
 */
using Authorization;
using UnityEngine;

public class DLCInfoRepositoryContainer : ControllersContainer<DLCInfoRepository>
{
    public static DLCInfoRepositoryContainer Instance { get; private set; }

    /// <summary>
    /// Looks up the repository whose Id equals the main product id; throws when none matches.
    /// </summary>
    public DLCInfoRepository mainProductController { get => CurrentController(AuthorizationController.Instance.MainProduct.Item1); }

    /// <summary>
    /// A duplicate destroys its object unless PreloaderContent.outOfAccount lets it take over the
    /// instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        SetControllers();
    }

    public void ManualAwake()
    {
        Awake();
    }
}
