/*
 * Checks whether a newer build is available and offers it for download. On Start it confirms
 * internet access, lists the update bucket on a worker task, sorts the entries and picks one whose
 * tags match this build. The tags checked are product, master flag, OS and languages, with the
 * package name preferred. The chosen entry's appVersion sets ThereIsUpdate, the captions receive
 * text functions, and UpdateNotification fires. DownLoad opens the bucket URL joined to that
 * entry's key.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx.Async;
using UnityEngine;
using RealTask = System.Threading.Tasks.Task;

public class UpdateNotificationControl : MonoBehaviour
{
    [SerializeField]
    private GameObject window;

    [SerializeField]
    private List<BuildableCaptionTranslate> versionTexts;

    [SerializeField]
    private List<BuildableCaptionTranslate> dateTexts;

    /// <summary>
    /// The chosen bucket entry; it is set only when a match is found, and DownLoad reads its Key.
    /// </summary>
    private S3Object lateUpdateObject;
    public bool ThereIsUpdate { get; private set; }
    public static UpdateNotificationControl Instance { get; private set; } = null;

    private List<S3Object> updates;
    private string targetURL;

    public Action UpdateNotification;

    /// <summary>
    /// True when the presence of the master tag matches the build: a master build needs a non-empty
    /// tag, and any other build needs it missing or empty.
    /// </summary>
    private bool isTheSameSync(string master)
    {
        return VersionController.Instance.IsMaster && !string.IsNullOrEmpty(master) ||
               !VersionController.Instance.IsMaster && string.IsNullOrEmpty(master);
    }

    /// <summary>
    /// Each tag maps to substring checks on SystemInfo.operatingSystem, so "Windows x32" accepts
    /// any Windows string that lacks "64bit". Android checks the platform instead, and a missing or
    /// unknown tag returns false.
    /// </summary>
    private bool isSameArchitecture(string os)
    {
        switch (os)
        {
            case "Windows x32":
                return SystemInfo.operatingSystem.Contains("Windows") &&
                       !SystemInfo.operatingSystem.Contains("64bit");
            case "Windows x64":
                return SystemInfo.operatingSystem.Contains("Windows") &&
                       SystemInfo.operatingSystem.Contains("64bit");
            case "Linux x64":
                return SystemInfo.operatingSystem.Contains("Linux") &&
                       SystemInfo.operatingSystem.Contains("64bit");
            case "Android":
                return VersionController.Instance.Platform == Platform.Android;
            default:
                return false;
        }
    }

    private bool isSameMainLanguage(string mainLanguage)
    {
        return String.Equals(VersionController.Instance.availableLanguages[0].ToStringEnum(), mainLanguage,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The tag is a space-separated list that must match the available languages in count and
    /// order, ignoring case. For example, "a b" matches only when the first language's name is a
    /// and the second's is b. With no tag, only a single-language build matches.
    /// </summary>
    private bool isSameAvailableLanguages(string availableLanguages)
    {
        if (availableLanguages == null)
        {
            return VersionController.Instance.availableLanguages.Length == 1;
        }

        var langs = availableLanguages.Split(' ');
        if (VersionController.Instance.availableLanguages.Length != langs.Length)
        {
            return false;
        }

        for (int i = 0; i < VersionController.Instance.availableLanguages.Length; i++)
        {
            if (!string.Equals(VersionController.Instance.availableLanguages[i].ToStringEnum(), langs[i],
                StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Keeps one instance: a later copy destroys its GameObject unless
    /// PreloaderContent.outOfAccount is set, in which case it takes over.
    /// </summary>
    void Awake()
    {
        if (Instance == null || Instance == this)
        {
            Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    void Start()
    {
        UpdateBucketsInfo();
    }

    /// <summary>
    /// This is async void, so callers cannot await it, and without internet nothing happens. A
    /// WebException is logged and leaves updates unchanged, which on a first run is null, so the
    /// next step returns early.
    /// </summary>
    private async void UpdateBucketsInfo()
    {
        if (await InternetChecker.CheckInternet())
        {
            await RealTask.Run(() =>
            {
                try
                {
                    updates = S3UpdateBucketReader.ListBucketAtRuntime();
                    updates.Sort();
                }
                catch (System.Net.WebException e)
                {
                    Debug.LogError("Update S3 buckets webException: " + e.Message);
                    return;
                }
            });

            OnUpdatesBucketGetList();
        }
    }

    /// <summary>
    /// Returns without notifying when there is no list or no match. A missing appVersion tag leaves
    /// ThereIsUpdate false, and the version caption then shows an empty version.
    /// </summary>
    private void OnUpdatesBucketGetList()
    {
        if (updates == null)
        {
            return;
        }

        var productIndex = GetProductIndex();
        if (productIndex < 0)
        {
            return;
        }

        lateUpdateObject = updates[productIndex];
        ThereIsUpdate = false;

        if (lateUpdateObject.Tags.TryGetValue("appVersion", out var versionString))
        {
            var version = Versions.VersionUtility.GetVersionFromString(versionString);
            ThereIsUpdate = version > Statistics.statistics.AppVersion;
        }
        SetTextsUpdateMethod(versionString, lateUpdateObject.LastModified);

        UpdateNotification?.Invoke();
    }
    
    private void SetTextsUpdateMethod(string version, DateTime lastModified)
    {
        versionTexts.ForEach(caption => caption.SetUpdateTextMethod(versionTitle => $"{versionTitle} {version}"));
        dateTexts.ForEach(caption =>
        {
            caption.SetUpdateTextMethod(dateTitle =>
            {
                // The culture is looked up each time the function runs, not when it is set.
                var culture = System.Globalization.CultureInfo.CreateSpecificCulture(LanguageControl.languagecontrol.Culture);
                return $"{dateTitle} {lastModified.ToString("D", culture)}";
            });
        });
    }

    /// <summary>
    /// Returns the first entry that passes every filter and whose packageName equals
    /// Application.productName. Failing that, it returns the last entry passing the other filters,
    /// or -1 if none does. For example, if entries 2 and 5 pass and only 2's package matches, 2 is
    /// returned; if neither matches, 5 is.
    /// </summary>
    private int GetProductIndex()
    {
        int productIndex = -1;

        for (var i = 0; i < updates.Count; i++)
        {
            if (updates[i].Tags.TryGetValue("product", out var product) &&
                product == Authorization.AuthorizationController.Instance.MainProduct.Item1)
            {
                if (isTheSameSync(updates[i].Tags.TryGetValue("master", out var master) ? master : null))
                {
                    if (isSameArchitecture(updates[i].Tags.TryGetValue("os", out var os) ? os : null))
                    {
                        if (isSameMainLanguage(updates[i].Tags.TryGetValue("language", out var mainLanguage)
                            ? mainLanguage
                            : null))
                        {
                            if (isSameAvailableLanguages(updates[i].Tags.TryGetValue("languages", out var languages)
                                ? languages
                                : null))
                            {
                                if (updates[i].Tags.TryGetValue("packageName", out var packageName) &&
                                    packageName.Equals(Application.productName))
                                {
                                    return i;
                                }
                                else
                                {
                                    productIndex = i;
                                }
                            }
                        }
                    }
                }
            }
        }
        return productIndex;
    }

    public void Show(bool state)
    {
        window.SetActive(state);
    }

    /// <summary>
    /// The bucket URL is re-read on each call and joined directly to the key.
    /// </summary>
    public void DownLoad()
    {
        DetermineTargetURL();
        Application.OpenURL(targetURL + lateUpdateObject.Key);
    }

    private void DetermineTargetURL()
    {
        targetURL = VersionController.Instance.GetBucketURL();
    }

    public void ManualStart() => Start();
    public void ManualAwake() => Awake();
}
