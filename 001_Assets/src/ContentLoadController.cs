/*
 * Decides, once the username check reports back, whether game content must be fetched again from
 * the server, and tracks when that fetch is complete. Start reads the locally known content
 * version. OnAuth, subscribed in Awake, asks the server for its version and, when it is newer,
 * starts downloads in the repositories and containers and adds the ones to wait on to
 * contentLoaders. IsUpdated combines its own flag with every registered loader's IsUpdated; other
 * code can add loaders and OnUpdateActions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class ContentLoadController : MonoBehaviour
{
    public const string VERSION_URL = "/game/quests/version";

    private readonly List<Persistable> contentLoaders = new List<Persistable>();

    public List<Action> OnUpdateActions = new List<Action>();

    private bool _isUpdated;

    private int _contentVersion;

    public static ContentLoadController Instance { get; private set; }

    /// <summary>
    /// Offline always counts as updated. Otherwise the own flag must be set and no loader may still
    /// report false: with _isUpdated true but the tag repository still loading, this returns false.
    /// </summary>
    public bool IsUpdated
    {
        get
        {
            if (Statistics.statistics.isOffline)
                return true;
            if (contentLoaders.Count == 0)
                return _isUpdated;
            return _isUpdated && contentLoaders.FindAll(persistable => !persistable.IsUpdated).Count == 0;
        }
    }

    /// <summary>
    /// The first instance stays and later ones are destroyed, unless PreloaderContent.outOfAccount,
    /// when the newest takes over; destroyed duplicates return before subscribing OnAuth.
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
        Statistics.statistics.OnUsernameChecked += OnAuth;
    }

    private void Start()
    {
        // _contentVersion stays 0 until this callback runs.
        ContentVersionController.GetContentVersion(version =>
        {
            _contentVersion = version;
        });
    }

    private void OnDisable()
    {
        if (Statistics.statistics.OnUsernameChecked != null)
        {
            Statistics.statistics.OnUsernameChecked -= OnAuth;
        }
    }

    public void DownloadContent(Action<string> callback)
    {
        Statistics.statistics.AsyncCall(new Statistics.ApiCall(Statistics.statistics.BASE_URL + VERSION_URL  + VersionController.Instance.ContentTypeUrl, Statistics.HttpMethod.GET, true, callback));
    }

    private void OnAuth(bool isAuthenticated, bool internetConnect)
    {
        // Without a connection or authentication nothing is downloaded and the flag is set at
        // once, so IsUpdated does not wait.
        if (Statistics.statistics.isOffline || !isAuthenticated || !internetConnect)
        {
            _isUpdated = true;
            return;
        }

        if (VersionController.Instance.Version != Version.JapanSchool)
        {
            if (SettingsController.Instance.isNewPlayer || VersionController.Instance.Sync == Sync.Independent)
            {
                SettingsController.Instance.DownloadSettings();
                contentLoaders.Add(SettingsController.Instance);
            }
        }

        DownloadContent((string resp) =>
        {
            var mongoDbData = JsonUtility.FromJson<MongoDbData>(resp);
            // Downloads run only for a strictly higher server version: server 7 against local 5
            // downloads and stores 7; 5 against 5 only sets the flag.
            if (mongoDbData.version > _contentVersion)
            {
                LevelRepository.Instance.DownLoad();
                if (VersionController.Instance.EditorVersion)
                    bok();
                TagRepository.Instance.DownLoad();
                contentLoaders.Add(LevelRepository.Instance);
                contentLoaders.Add(TagRepository.Instance);

                GameStagesControllersContainer.Instance.DownloadControllers();
                SceneControllersContainer.Instance.DownloadControllers();
                ProjectsControllersContainer.Instance.DownloadControllers();
                LevelMapRepositoryContainer.Instance.DownloadControllers();

                foreach (var updateAction in OnUpdateActions)
                {
                    updateAction();
                }
                // The flag is set as soon as downloads are started; IsUpdated stays false until
                // the added loaders report updated.
                _isUpdated = true;
                ContentVersionController.Instance.ContentVersion = mongoDbData.version;
            }
            else
            {
                _isUpdated = true;
            }

            // Descriptions load in both branches but are not added to contentLoaders, so IsUpdated
            // never waits for them.
            if (VersionController.Instance.HasTutorOrLanguageUI)
                DescriptionController.Instance.DownLoad();
        });
    }
    

    public void AddToContentLoaders(Persistable controller)
    {
        contentLoaders.Add(controller);
    }

    private void bok()
    {
        FactsController.Instance.DownLoad();
        TestsRepository.Instance.DownLoad();
        contentLoaders.Add(FactsController.Instance);
        contentLoaders.Add(TestsRepository.Instance);
    }
}
