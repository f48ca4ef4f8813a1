/*
 * Keeps a container of vitrine (billboard) entries loaded from JSON and shows the one for
 * currentVitrineID in a billboard window with a store button. After authorization it keeps the
 * current container as the previous one and downloads again. AfterDownload then diffs the two and
 * hands the resulting UpdateList to PictureRepository. In the Taldania build it also listens for
 * picture-link updates and reloads the billboard image when the updated URL is the current
 * vitrine's.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class SpamController : Persistable
{
    [SerializeField] private TextAsset _textAsset;
    [SerializeField] protected GameObject billboardWindow;
    [SerializeField] protected Image billboardImage;
    [SerializeField] private Text goToStoreButtonText;

    private VitrineContainer _persistentData;

    private const string ADS_PATH_WIN = @"\common\ads.json";
    private const string ADS_PATH_LIN = "/common/ads.json";
    private const string DEFAULT = "default";

    public bool SpamWindowShowed => billboardWindow.activeSelf;
    
    private string _externalPath;
    private VitrineContainer previousVitrinesContainer;
    private Vitrine currentVitrine;
    
    private const string FOLLOW_LINK_TEXT = "Перейти по ссылке";
    private const string FOLLOW_LINK_LABEL = "common_caption_68";
    private float DEFAULT_DELAY = 5;
    
    public string UrlPictureById(string idPicture) => _persistentData.GetById(idPicture).pictureUrl;
    
    /// <summary>
    /// Subclasses override this to show a different vitrine; the base shows the "default" entry.
    /// </summary>
    protected virtual string currentVitrineID => DEFAULT;

    public static SpamController Instance { get; private set; }

    private void Start()
    {
        Authorization.AuthorizationController.Instance.AuthorizeCompleted += OnAuth;

        if (VersionController.Instance.Build == Build.Taldania)
        {
            PictureRepository.Instance.UpdateFromLinkCallback += SetVitrineNaurasha;
        }
        
        Load();
    }

    private void OnDisable()
    {
        if (VersionController.Instance.Build == Build.Taldania)
        {
            PictureRepository.Instance.UpdateFromLinkCallback -= SetVitrineNaurasha;
        }
    }

    private void SetVitrineNaurasha(string url)
    {
        // Only a link update for the current vitrine's picture triggers a reload.
        if (url == UrlPictureById(currentVitrineID))
        {
            SetVitrine(currentVitrineID, billboardImage);
        }
    }

    private void SetVitrine(string idPicture, Image image)
    {
        // Stored even when null. The picture callback below reads currentVitrine when it runs, not
        // when the picture was requested.
        currentVitrine = _persistentData.GetById(idPicture);

        if (currentVitrine == null)
        {
            return;
        }

        PictureRepository.Instance.GetFromLink(currentVitrine.pictureUrl, sprite =>
        {
            // A failed fetch keeps the previous sprite and only logs.
            if (sprite == null)
            {
                Debug.LogError($"Error can't get stored image for url: {currentVitrine.pictureUrl}");
                return;
            }

            image.sprite = sprite;
        });
    }

    private void SetStoreButtonText()
    {
        goToStoreButtonText.text = GetStoreButtonText(currentVitrine.description);
    }

    private string GetStoreButtonText(string currentDescription)
    {
        // Checks the current vitrine's description; an empty one falls back to the description of
        // the "default" entry.
        if(string.IsNullOrEmpty(currentVitrine.description))
        {
            return _persistentData.GetById(DEFAULT).description;
        }
        
        // That exact text is swapped for the localized label FOLLOW_LINK_LABEL; any other text is
        // shown as it is.
        if(currentDescription.Equals(FOLLOW_LINK_TEXT))
        {
            return LanguageControl.languagecontrol.GetbyIndex(FOLLOW_LINK_LABEL);
        }

        return currentDescription;
    }

    public void ShowVitrine()
    {
        // With no picture yet, passing the current URL always satisfies the match check. So the
        // picture fetch starts here, and the sprite may arrive after the window opens.
        if (billboardImage.sprite == null)
        {
            SetVitrineNaurasha(UrlPictureById(currentVitrineID));
        }

        SetStoreButtonText();

        billboardWindow.SetActive(true);
        // The seen event uses the vitrine set by the last SetVitrine call.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.BillboardSeen,
            currentVitrine._id);
    }

    public void Hide()
    {
        billboardWindow.SetActive(false);
        GameMainControl.gameMainControl.CatalogClose();
    }

    /// <summary>
    /// /ПЕРЕХОД ПО ФОТКЕ И ЗАКРЫТИЕ КАРТИНКИ
    /// </summary>
    public void OnBillboardClick()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.StoreLinkPressed);
        Application.OpenURL(currentVitrine.storeUrl);
        // Hiding also closes the main catalog.
        Hide();
    }

    public override string Path => _externalPath;

    private void OnAuth()
    {
        // The snapshot must be taken before DownLoad so that AfterDownload can compare the old and
        // new data.
        previousVitrinesContainer = _persistentData;
        DownLoad();
    }

    protected override void AfterDownload()
    {
        UpdateList updateList = _persistentData.GetUpdateList(previousVitrinesContainer);
        PictureRepository.Instance.UpDateLinks(updateList);
    }

    public struct UpdateList
    {
        public HashSet<string> create;
        public HashSet<string> update;
        public HashSet<string> delete;
    }

    #region Persistable

    public override void Parse(string json)
    {
        base.Parse(json);

        try
        {
            // A null parse result becomes an empty container.
            _persistentData = JsonUtility.FromJson<VitrineContainer>(json) ?? VitrineContainer.Empty();
        }
        catch (Exception)
        {
            // On a parse error the previous container is kept. If there is none, both are set
            // empty so later diffs always get two non-null containers.
            if (previousVitrinesContainer != null)
            {
                _persistentData = previousVitrinesContainer;
            }
            else
            {
                _persistentData = VitrineContainer.Empty();
                previousVitrinesContainer = VitrineContainer.Empty();
            }
        }
    }

    public override void SetJson()
    {
        _json = JsonUtility.ToJson(_persistentData);
    }

    public override TextAsset TextAsset => _textAsset;
    public override MongoDbData PersistentData => _persistentData;

    public override string Url => "/game/vitrine/container";

    #endregion

    #region Unity API

    private void Awake()
    {
        // The first instance is kept. A later one destroys itself unless
        // PreloaderContent.outOfAccount is set, in which case it takes over as Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                Instance = this;
            }
        }

        // Path returns this location, which is built with forward slashes on every platform.
        _externalPath = Application.persistentDataPath + ADS_PATH_LIN;
    }

    #endregion
}
