using System;
using UnityEngine;

/// <summary>
/// Loads facts or tests that the device does not know yet from the server by their ids and hands
/// them to the repository; the subclass names the address and sends the request.
/// </summary>
public abstract class ContentLoader<TLoader, TRepository> : MonoBehaviour
    where TLoader : ContentLoader<TLoader, TRepository>
    where TRepository : Component
{
    public static TLoader Instance { get; private set; }

    [SerializeField] protected TRepository repository;

    /// <summary>
    /// Runs once the requested content and what it depends on are loaded.
    /// </summary>
    protected Action onSuccessLoad = () => { };

    protected abstract string PutURL { get; }

    protected abstract void SendRequest(string[] ids);

    protected virtual void Awake()
    {
        if (Instance == null || PreloaderContent.outOfAccount)
        {
            Instance = (TLoader)this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LoadFromServerByIDs(string[] ids, Action onSuccess)
    {
        onSuccessLoad = onSuccess ?? (() => { });
        LoadingProgress.isOn = true;
        SendRequest(ids);
    }
}
