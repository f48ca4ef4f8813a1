/*
 * Builds a browsable hierarchy of picture themes from a map of picture id to key/value tags. The
 * map comes from persisted JSON via Load/Parse, and in editor versions it is refreshed from an S3
 * bucket reader on a worker thread. SetUpThemes seeds themesData from the configured root tags and
 * must run before FillThemes. FillThemes appends a picture entry under every theme named in that
 * picture's theme tags, then rebuilds the cached FolderTree and raises OnCompletedInit. Navigation
 * keeps a back stack in themeWay: OnClickTheme pushes the current theme and GoToPrevTheme pops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.S3.Model;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using UnityEngine;
using UnityEngine.UI;

public class S3ImagesViewController : EncodedPersistable
{
    [SerializeField] private TextAsset textAsset;
    [SerializeField] private S3ImagesView s3ImagesView;
    [SerializeField] private string[] imagesThemesTags;
    [SerializeField] private GameObject imagesWindow;
    [SerializeField] private GameObject goToPrevTheme;
    [SerializeField] private Text currentThemeText;
    [SerializeField] private GameObject pictureView;
    [SerializeField] private Unity.VectorGraphics.SVGImage picture;

    private const string PATH_WIN = @"\S3ImagesData.json";
    private const string PATH_LIN = "/S3ImagesData.json";
    private const string CHOOSE_THEME = "interface_label_961";
    private const string BASE_THEME = "baseTheme";
    
    /// <summary>
    /// Theme id to the entries shown when that theme is open: sub-theme entries have IsTheme true
    /// and picture entries false. BASE_THEME holds the root themes.
    /// </summary>
    private Dictionary<string, List<S3ImageGUIData>> themesData = new Dictionary<string, List<S3ImageGUIData>>();
    /// <summary>
    /// Picture id to its tags. This is the only state that SetJson persists; themesData is derived
    /// from it again after each load.
    /// </summary>
    private Dictionary<string, List<Tag>> s3ImagesData = new Dictionary<string, List<Tag>>();
    /// <summary>
    /// Themes to return to, most recent on top.
    /// </summary>
    private Stack<string> themeWay = new Stack<string>();
    
    /// <summary>
    /// Cached folder tree; null means it must be rebuilt on the next TryGetFoldersStructure call.
    /// </summary>
    private FolderTree folderStructure = null;

    private const string IMAGE_THEMES_TAG = "imageThemes";
    private const string NAME_LABEL_TAG = "name_label";
    public event Action<FolderTree> OnCompletedInit;
    private string currentTheme;
    private string externalPath;
    
    public override string Path => externalPath;
    public override TextAsset TextAsset => textAsset;
    public override MongoDbData PersistentData => null;
    public override string Url => null;
    
    public override void SetJson()
    {
        // Only the raw tag map is saved, so the derived themes are never written out.
        _json = JsonConvert.SerializeObject(s3ImagesData);
    }

    public override void Load()
    {
        base.Load();
        FillThemes();
    }

    public override void Parse(string json)
    {
        // An empty payload leaves the current tag map in place instead of clearing it.
        if(string.IsNullOrEmpty(json))return;
        base.Parse(json);
        s3ImagesData = JsonConvert.DeserializeObject<Dictionary<string, List<Tag>>>(Json);
    }

    void Awake()
    {
        externalPath = Application.persistentDataPath + PATH_LIN;
    }

    void Start()
    {
        // SetUpThemes must come before Load, because FillThemes needs the BASE_THEME key to build
        // the folder tree.
        s3ImagesView.Init();
        SetUpThemes();
        Load();

        if(VersionController.Instance.EditorVersion)
        {
            DownLoad();
        }
    }

    private S3ImageGUIData[] GetNestedThemes(string theme)
    {
        var tags = TagRepository.Instance.TagById(theme).tags;
        // Each child tag id becomes a theme entry whose click opens it; a tag with a null child
        // list yields no entries.
        return (tags is null) ? new S3ImageGUIData[0] : tags.Select(tg => new S3ImageGUIData(true, tg, () => OnClickTheme(tg))).ToArray();
    }
    
    /// <summary>
    /// Example: imagesThemesTags ["a"] where tag "a" lists ["x","y"] gives entries for x and y with
    /// their nested themes, plus BASE_THEME holding x and y. ToDictionary throws if two configured
    /// tags share a child id.
    /// </summary>
    void SetUpThemes()
    {
        string[] baseThemes = imagesThemesTags
            .SelectMany(tagName => TagRepository.Instance.TagById(tagName).tags)
            .ToArray();

        themesData = baseThemes
            .ToDictionary(theme => theme, theme => new List<S3ImageGUIData>(GetNestedThemes(theme)));
       
        themesData[BASE_THEME] = baseThemes.Select(img => new S3ImageGUIData(true, img, () => OnClickTheme(img))).ToList();
    }

    public override async void DownLoad()
    {
        // The tag fetch runs on the thread pool; the await continuation resumes in the caller's
        // context, so AfterDownload touches Unity objects from the main thread.
        await Task.Run(() =>
        {
            Debug.LogError("Start loading s3 images tags");
            s3ImagesData = S3ImagesBucketReader.GetImagesTags();
            Debug.LogError("Finish loading s3 images tags");
        });
        AfterDownload();
    }

    protected override void AfterDownload()
    {
        // SetUpThemes replaces themesData entirely, which drops the picture entries from the
        // earlier FillThemes so they are not added twice.
        SetUpThemes();
        FillThemes();
        SaveObject();
        IsUpdated = true;
    }

    public bool TryGetFoldersStructure(out FolderTree folderTree)
    {
        // On failure the out value is whatever was cached, which is normally null.
        folderTree = folderStructure;
        if (!themesData.ContainsKey(BASE_THEME))
        {
            Debug.LogError($"{GetType().Name} can't create folder structure because not initialized!");
            return false;
        }
        if (folderStructure != null) return true;
        
        folderStructure = new FolderTree();
        
        foreach (var theme in themesData[BASE_THEME])
        {
            var rootID = theme.ImageID;
            var rootName = GetTranslated(rootID);
            var rootFolder = new FolderEntity(rootID, rootName, FolderTypes.Developers);
            folderStructure.AddRootFolder(rootFolder, FolderTypes.Developers);
            SetUpRoot_Recursive(rootFolder,FolderTypes.Developers);
        }

        folderTree = folderStructure;
        return true;
    }

    /// <summary>
    /// Depth-first: lazily creates the theme's entry, attaches the pictures that exist in
    /// resources, then builds a child folder for each sub-theme and recurses. Theme tags must not
    /// form a cycle, or this never ends.
    /// </summary>
    protected void SetUpRoot_Recursive(FolderEntity root, FolderTypes type)
    {
        CheckContainsAndCreateTheme(root.ID);
        var dataList = themesData.TryGetValue(root.ID, out List<S3ImageGUIData> value) ? value : null;
        
        if (dataList is null) return;
        
        var allRootThemes = dataList
            .Where(data => data.IsTheme)
            .Select(data => data.ImageID)
            .ToList();
        
        var allRootPictures = dataList
            .Where(data => !data.IsTheme &&
                           PictureRepository.Instance.PictureExistsOnResources(data.ImageID))
            .Select(data => data.ImageID)
            .ToArray();
        
        root.AddData(allRootPictures);

        if (allRootThemes is null || allRootThemes.Count == 0) return;

        allRootThemes.ForEach(theme =>
        {
            var child = SetUpChildren(root, theme, type);
            SetUpRoot_Recursive(child,type);
        });
    }

    /// <summary>
    /// Wraps the child in a tree node and links it both ways under the parent found by id. The
    /// parent must already be in the tree, either as a root or from an earlier call.
    /// </summary>
    protected FolderEntity SetUpChildren(FolderEntity parent, string childId, FolderTypes type)
    {
        var child = new ClosureTree.Node<FolderEntity>(
            new FolderEntity(childId,GetTranslated(childId),type)
        );
        var parentInStructure = folderStructure.FindByID(parent.ID);
        parentInStructure.Children.Add(child.Data, child);
        child.SetParent(parentInStructure);
        return child.Data;
    }

    protected string GetTranslated(string id)
    {
        // Ids without a name key in DeckSounds are passed to the localizer unchanged.
        string nameID = TagRepository.Instance.DeckSounds.TryGetValue(id, out string value) ? value : id;
        return LanguageControl.languagecontrol.GetbyIndex(nameID);
    }

    private void FillThemes()
    {
        //drop and invalidate old structure
        folderStructure = null;
        var themesTag = TagRepository.Instance.TagById(IMAGE_THEMES_TAG).tags;

        foreach (var pictureData in s3ImagesData)
        {
            // Keeps tags whose key is one of the imageThemes child ids and whose value is not
            // blank, then splits the value on spaces. Example: a value of "t1 t2" files the
            // picture under both t1 and t2.
            var allPictureThemes = pictureData
                .Value
                .Where(s3Tag => !String.IsNullOrWhiteSpace(s3Tag.Value) && themesTag.Contains(s3Tag.Key))
                .Select(s3Tag => s3Tag.Value.Split(' '))
                .SelectMany(themes => themes);

            foreach (var theme in allPictureThemes)
            {
                CheckContainsAndCreateTheme(theme);

                var pictureNameLabel =
                    pictureData
                        .Value
                        .Find(tag => tag.Key == NAME_LABEL_TAG)
                        .Value;

                themesData[theme].Add(
                    new S3ImageGUIData(false, pictureData.Key, () => ShowPicture(pictureData.Key),pictureNameLabel)
                );
            }
        }

        if (TryGetFoldersStructure(out var tree))
            OnCompletedInit?.Invoke(tree);
    }

    private void CheckContainsAndCreateTheme(string theme)
    {
        if (!themesData.ContainsKey(theme))
            themesData[theme] = new List<S3ImageGUIData>(GetNestedThemes(theme));
    }

    private void SetCurrentTheme(string theme)
    {
        currentTheme = theme;
    }

    private void SetThemeLabel(string theme)
    {
        // Falls back to the CHOOSE_THEME label for ids that have no name key.
        currentThemeText.text = LanguageControl.languagecontrol.GetbyIndex(
            TagRepository.Instance.DeckSounds.TryGetValue(theme, out string themeKey)
                ? themeKey
                : CHOOSE_THEME);
    }

    private void OnClickTheme(string theme)
    {  
        // The theme being left is pushed first, so the first click from the root pushes
        // BASE_THEME.
        themeWay.Push(currentTheme);
        SelectTheme(theme);
    }

    private void SelectTheme(string theme)
    {   
        CheckContainsAndCreateTheme(theme);
        SetCurrentTheme(theme);
        s3ImagesView.DataElements = FilterThemesWithAnyPicture(themesData[theme]);
        SetThemeLabel(theme);
        ShowPrevThemeButton();
    }

    /// <summary>
    /// Pictures are always kept; theme entries are kept only if some picture exists somewhere
    /// beneath them.
    /// </summary>
    private List<S3ImageGUIData> FilterThemesWithAnyPicture(IEnumerable<S3ImageGUIData> data)
    {
        List<S3ImageGUIData> result = new List<S3ImageGUIData>();
        foreach (var element in data)
        {
            if(!element.IsTheme || IsThemeHasAnyPicture(element.ImageID))
                result.Add(element);
        }
        return result;
    }

    private bool IsThemeHasAnyPicture(string theme)
    {
        // Needs an entry for every reachable theme. SetUpRoot_Recursive creates these when
        // FillThemes builds the folder tree.
        var themeValues = themesData[theme];

        var hasNestedImages = themeValues.Any(element => !element.IsTheme);
        
        var hasNestedThemes = themeValues.Where(element => element.IsTheme);

        if (hasNestedImages) return true;

        foreach (var nestedTheme in hasNestedThemes)
        {
            if(IsThemeHasAnyPicture(nestedTheme.ImageID)) return true;
        }
        
        return false;
    }

    public void ShowImagesView()
    {
        SelectTheme(BASE_THEME);
        imagesWindow.SetActive(true);
    }

    public void HideImagesView()
    {
        // Clearing the stack here lets ShowImagesView start with the back button hidden.
        themeWay.Clear();
        imagesWindow.SetActive(false);
    }

    private void ShowPrevThemeButton()
    {
        goToPrevTheme.SetActive(themeWay.Count > 0);
    }

    public void GoToPrevTheme()
    {
        // Pop throws on an empty stack; ShowPrevThemeButton hides the button whenever themeWay is
        // empty.
        SelectTheme(themeWay.Pop());
    }

    public void ShowPicture(string pictureID)
    {
        // The panel opens at once and the sprite is filled in when the repository callback runs.
        pictureView.SetActive(true);
        PictureRepository.Instance.TryGetAndPut(pictureID,
            PictureRepository.GetFactPicturePath(pictureID), cachedPic =>
            {
                picture.sprite = cachedPic.sprite;
            }, picture);
    }

    public void HidePicture()
    {
        pictureView.SetActive(false);
        // Clearing the sprite stops the next ShowPicture from showing the previous image before
        // its own arrives.
        picture.sprite = null;
    }
}
