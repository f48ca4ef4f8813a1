/*
 * Pages a picture library grid of data items and folders, with navigation through a folder
 * hierarchy. Setting DataElements drops read-only folders that hold no data, moves favourites
 * first and rebuilds page 0. SetUp maps one page's slice of the list onto the view elements and
 * places folders in pooled FolderUI objects. On page 0, when adding is allowed, a null placeholder
 * at the head of the list stands for the add button. OpenFolder and CloseFolder rebuild the list
 * from LibraryFoldersImageController, and openedFolder with IsInsideFolder decides whether adding
 * is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Object = UnityEngine.Object;
using UniRx.Async;


public class LessonElementRequestPicturesView : LessonLogoListView
{
    [SerializeField] protected GameObject viewWindow;

    [SerializeField] protected GameObject elementsGrid;

    [SerializeField] private GameObject addCustomImageButton;

    [SerializeField] private TagWindow tagWindow;

    [SerializeField, Interface(typeof(IElementsLibraryPicturesManager))]
    protected Object elementsLibraryManager;

    /// <summary>
    /// Defaults to accepting every item. OpenFolder uses it to filter a folder's data.
    /// </summary>
    public Predicate<string> DataFoldersFilter { get; set; } = _ => true;

    public bool PicturesViewShowed => viewWindow.activeSelf;

    public bool IsInsideFolder { get; private set; }

    public FolderEntity CurrentFolder => openedFolder;

    private FolderEntity openedFolder;

    private readonly List<FolderUI> folderUIs = new List<FolderUI>();

    protected IElementsLibraryPicturesManager elementsLibraryPicturesManager;

    private void Awake()
    {
        // The serialized field is limited to the interface in the inspector and cast once here.
        // Other methods use this cast reference.
        elementsLibraryPicturesManager = elementsLibraryManager as IElementsLibraryPicturesManager;
    }

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            // RemoveEmptyFolders changes the passed list in place. The sort then produces a new
            // list.
            RemoveEmptyFolders(value);
            _dataElements = OrderByCustomMarkup(value);

            SetUp(0);
            CountCurrentNumPages();
            ShowBrowsingButtons();
        }
    }

    private bool IsNeedActiveAddButton()
    {
        if (currentPage != 0)
        {
            return false;
        }
        // Adding is allowed only on page 0, and there only at top level or inside a folder that is
        // not read-only.
        return !IsInsideFolder || !openedFolder.IsReadOnly;
    }

    protected void RemoveEmptyFolders(List<object> elements)
    {
        // Only read-only folders without data are removed; writable empty folders stay.
        elements.RemoveAll(element =>
        {
            if (element is FolderEntity folder && folder.IsReadOnly && !LibraryFoldersImageController.IFolderController.FindSomeDataInFolder(folder))
            {
                return true;
            }
            return false;
        });
    }

    protected override async void SetUp(int num = 0)
    {
        SetCurrentPage(num);

        addCustomImageButton.SetActive(IsNeedActiveAddButton());
        NullifyAllViewElements();
        // A null at index 0 marks the add button's slot. This check stops repeated SetUp calls
        // from inserting a second one.
        bool toppingNull = (_dataElements.Count > 0) && (_dataElements[0] == null);
        if (IsNeedActiveAddButton() && !toppingNull)
        {
            _dataElements.Insert(0, null);
        }

        // count is the data index of the page's first slot. With 6 view elements, page 2 starts at
        // index 12.
        int count = num * ViewElements.Count;
        for (var i = 0; i < ViewElements.Count; count++, i++)
        {
            // Waits in 100 ms steps while any element is still extracting a first frame. It stops
            // if the page changed or the window or grid was hidden in the meantime.
            while (DownCastViewElements.Any(gui => gui.ProcessExtractFirstFrame))
            {
                await UniTask.Delay(100);
                if (num != CurrentPage || !viewWindow.activeSelf || !elementsGrid.activeSelf)
                {
                    return;
                }
            }
            // Slots past the end of the data are cleared with null.
            if (_dataElements.Count <= count)
            {
                ViewElements[i].SetData(null);
            }
            else
            {
                var data = _dataElements[count];
                if (data is FolderEntity folderData)
                {
                    // A folder is shown in a FolderUI instead of ViewElements[i], at the same
                    // sibling order i + 1 an item would get.
                    SetUpFolder(folderData, i + 1);
                }
                else
                {
                    ViewElements[i].SetData(data);
                    ViewElements[i].transform.SetSiblingIndex(i + 1);
                }
            }
        }
    }

    private void SetUpFolder(FolderEntity folderData, int order)
    {
        // A FolderUI from the pool is reused when it is empty. A new one is created only when none
        // is free, and only new ones get the tag listener, so each FolderUI is subscribed once.
        var folder = folderUIs.Find(folder => folder.IsEmpty);
        if (folder != null)
        {
            folder.SetUp(folderData);
            LibraryFoldersImageController.IFolderController.SetSpriteForFolder(folderData, folder);
        }
        else
        {
            folder = LibraryFoldersImageController.IFolderController.CreateFolderUI(folderData, elementsGrid.transform, OpenFolder, ShowFolderDeleteWaring);
            folderUIs.Add(folder);
            folder.OnClickTagButton.AddListener(ShowTagWindow);
        }
        folder.transform.SetSiblingIndex(order);
    }

    private void ShowFolderDeleteWaring(FolderUI folder)
    {
        elementsLibraryPicturesManager.ShowFolderDeleteWaringWindow(folder.Data);
    }
    
    private void ShowTagWindow(FolderUI folder)
    {
        tagWindow.CreateTagWindow.SetActive(true);

        var (exists, posMarkup) = CustomMarkup.Instance.TryGetData(folder.Data.ID);
        // Prefills the field with the folder's saved tag, or leaves it empty if the folder has
        // none.
        tagWindow.CreateTagField.text = exists ? posMarkup.GetTag() : string.Empty;

        // The save listener captures this folder. HideCreateTagWindow removes all listeners, so a
        // later opening does not also save to this folder.
        tagWindow.SaveCreatedTag.onClick.AddListener(() =>
        {
            AudioManager.ClickSound();
            CustomMarkup.Instance.SetTag(folder.Data.ID, tagWindow.CreateTagField.text);
            HideCreateTagWindow();
        });
    }

    protected void HideCreateTagWindow()
    {
        tagWindow.CreateTagWindow.SetActive(false);
        tagWindow.SaveCreatedTag.onClick.RemoveAllListeners();
    }

    protected override void NullifyAllViewElements()
    {
        base.NullifyAllViewElements();

        // Folders are reset with null together with the base view elements before a page is laid
        // out.
        folderUIs.ForEach(folder =>
        {
            folder.SetUp(null);
        });
    }

    public void RebuildCurrentPage()
    {
        if (viewWindow.activeSelf)
        {
            // Rebuilds only while the window is shown, and keeps the current page.
            SetUp(CurrentPage);
        }
    }

    public void ShowViewWindow(bool show)
    {
        viewWindow.SetActive(show);
        elementsGrid.SetActive(show);

        if (!show)
        {
            // Hiding also unloads assets that Unity no longer references.
            Resources.UnloadUnusedAssets();
        }
    }

    protected List<object> OrderByCustomMarkup(List<object> elements)
    {
        // Favourites sort first. LINQ ordering is stable, so other items keep their relative
        // order. Elements that are neither folders nor strings count as not favourite.
        return elements.OrderByDescending(element =>
        {
            if (element is FolderEntity folder)
            {
                return CustomMarkup.Instance.GetFavourites(folder.ID);
            }
            else if (element is string data)
            {
                return CustomMarkup.Instance.GetFavourites(data);
            }
            return false;
        })
        .ToList();
    }

    public void OpenFolder(FolderEntity folderData)
    {
        openedFolder = folderData;
        IsInsideFolder = true;

        var folderController = LibraryFoldersImageController.IFolderController;

        var datas = folderController.GetDataFolder(folderData, data => DataFoldersFilter(data));
        var subfolders = folderController.GetSubfolders(folderData);

        // Subfolders come before data items, and Union drops duplicate entries.
        DataElements = subfolders.Cast<object>().Union(datas).ToList();

        // A folder without a parent resets the folder state after its content is shown, so the
        // view treats it as top level.
        var parentFolder = folderController.GetFolderParent(openedFolder);
        if (parentFolder == null)
        {
            ExitFromFolders();
        }
    }

    public void CloseFolder(Action openGlobal)
    {
        if (openedFolder != null)
        {
            var parentFolder = LibraryFoldersImageController.IFolderController.GetFolderParent(openedFolder);
            // A parent of type AdminRoot counts as the root, so the caller's global view opens instead.
            if (parentFolder != null && parentFolder.Type != FolderTypes.AdminRoot)
            {
                OpenFolder(parentFolder);
                return;
            }
        }
        openGlobal();
    }

    public void ExitFromFolders()
    {
        openedFolder = null;
        IsInsideFolder = false;
    }

    protected override void ShowBrowsingButtons()
    {
        // The count includes the add button placeholder. With 6 slots, 6 items plus the null make
        // 7 entries, so the browsing buttons appear.
        browsingButtons.SetActive(ViewElements.Count < _dataElements.Count);
    }

    [Serializable]
    private struct TagWindow
    {
        public GameObject CreateTagWindow;
        public InputField CreateTagField;
        public Button SaveCreatedTag;
    }
}
