/*
 * Drives a library dialog made of three sub-windows: a choice window, a folder-creation form and a
 * delete confirmation. openingWindow tracks whichever sub-window is active, so Hide can close it
 * along with the root object. The folder form collects a name, a tag and a chosen logo, and
 * GetFolderSnapshot packages them as a custom folder. Each time the delete window opens, its
 * buttons are rewired to run the deletion passed in, raise onFileDeleted and hide the dialog.
 */
using static LibraryFoldersImageController;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ElementsLibraryPicturesManager : MonoBehaviour, IElementsLibraryPicturesManager
{
    [SerializeField]
    private GameObject explorerTooltip;

    [Header("Windows")]
    [SerializeField]
    private GameObject chooseWindow;
    [SerializeField]
    private GameObject folderWindow;
    [SerializeField]
    private GameObject fileDeleteWindow;

    [Header("Selection Window")]
    [SerializeField]
    private Button folderChooseButton;
    [SerializeField]
    private Button fileChooseButton;
    /// <summary>
    /// ShowSelectionButtons uses this to decide whether the folder choice button is shown; the file
    /// choice button is shown in both cases.
    /// </summary>
    [SerializeField]
    private SelectionTypes selectionType = SelectionTypes.ShowFilesAndFolders;

    [Header("Folder Window")]
    [SerializeField] 
    private Image folderImage;
    [SerializeField]
    private Sprite defaultFolderIcon;
    [SerializeField] 
    private TMP_InputField tagInputField;
    [SerializeField] 
    private TMP_InputField nameInputField;
    [SerializeField]
    private Button createFolderButton;

    [Header("Delete Window")]
    [SerializeField] 
    private TMP_Text fileDeleteTitle;
    [SerializeField] 
    private Button fileDeleteButton;
    [SerializeField] 
    private Button folderFileDeleteButton;
    [SerializeField]
    private TMP_Text fileDeleteText;

    [SerializeField]
    protected UnityEvent onFileDeleted = new UnityEvent();

    protected const string DELETE_FOLDER = "interface_label_1101";
    protected const string DELETE_FILE = "interface_label_778";

    public enum SelectionTypes
    {
        ShowFilesOnly,
        ShowFilesAndFolders
    }

    /// <summary>
    /// File name of the logo chosen for the new folder; SetFolderLogo sets it and ResetFolderWindow
    /// clears it to empty.
    /// </summary>
    private string choosedFolderLogo;
    /// <summary>
    /// The sub-window that is currently open. Hide deactivates it, so one of the show paths must
    /// have set it before Hide runs.
    /// </summary>
    private GameObject openingWindow;

    /// <summary>
    /// Exposes this component through its interface type.
    /// </summary>
    public IElementsLibraryPicturesManager Interface
    {
        get
        {
            return this;
        }
    }

    public void Show()
    {
        chooseWindow.SetActive(true);
        openingWindow = chooseWindow;
        ShowSelectionButtons();
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        openingWindow.SetActive(false);
        gameObject.SetActive(false);
        openingWindow = null;
    }

    public void OnClickAddFolder()
    {
        chooseWindow.SetActive(false);
        // The form is cleared on every opening, which also disables the create button until a name
        // is typed.
        ResetFolderWindow();
        folderWindow.SetActive(true);
        openingWindow = folderWindow;
    }

    public void OnClickHideFolderWindow()
    {
        chooseWindow.SetActive(true);
        openingWindow = chooseWindow;
        folderWindow.SetActive(false);
    }

    public FolderSnapshot GetFolderSnapshot()
    {
        return new FolderSnapshot() { Name = nameInputField.text, Tag = tagInputField.text, LogoID = choosedFolderLogo, Type = FolderTypes.Custom };
    }

    public void OnNameChanges()
    {
        UpdateCreateFolderButton();
    }

    /// <summary>
    /// The logo name is stored at once, but the sprite is applied only after the repository lookup
    /// completes.
    /// </summary>
    public async void SetFolderLogo(string fileName)
    {
        choosedFolderLogo = fileName;
        var cacheObject = await PictureRepository.Instance.GetCustomPicture(fileName, folderImage);
        folderImage.sprite = cacheObject.sprite;
    }

    public void ShowFileDeleteWaringWindow(string id, string folderID, UnityAction deletePicture)
    {
        // Shared setup runs first, so the listeners it clears do not remove the ones added below.
        ShowDeleteWaringWindow();

        string title = DELETE_FILE.GetLocalization();
        // The title holds the localized label and, on the next line, the id in guillemets.
        fileDeleteTitle.text = title + System.Environment.NewLine + "«" + id + "»";
        fileDeleteText.text = title;

        fileDeleteButton.onClick.AddListener(() => 
        {
            deletePicture.Invoke();
            onFileDeleted.Invoke();
            Hide();
        });

        // A second button, which calls DeleteData with both ids, is offered only when the file
        // belongs to a folder; otherwise it stays hidden by ShowDeleteWaringWindow.
        if (!string.IsNullOrEmpty(folderID))
        {
            folderFileDeleteButton.gameObject.SetActive(true);

            folderFileDeleteButton.onClick.AddListener(() =>
            {
                LibraryFoldersImageController.IFolderController.DeleteData(id, folderID);
                onFileDeleted.Invoke();
                Hide();
            });
        }
    }

    public void ShowFolderDeleteWaringWindow(FolderEntity folder)
    {
        ShowDeleteWaringWindow();

        string title = DELETE_FOLDER.GetLocalization();
        fileDeleteTitle.text = title + System.Environment.NewLine + "«" + folder.Name + "»";
        fileDeleteText.text = title;

        fileDeleteButton.onClick.AddListener(() =>
        {
            LibraryFoldersImageController.IFolderController.DeleteFolder(folder.ID);
            onFileDeleted.Invoke();
            Hide();
        });
    }

    private void ShowDeleteWaringWindow()
    {
        folderFileDeleteButton.gameObject.SetActive(false);

        fileDeleteWindow.gameObject.SetActive(true);
        openingWindow = fileDeleteWindow;

        gameObject.SetActive(true);

        // Listeners from the previous opening are removed, so a confirm click runs only the
        // deletion set up for the current item.
        folderFileDeleteButton.onClick.RemoveAllListeners();
        fileDeleteButton.onClick.RemoveAllListeners();
    }

    private void UpdateCreateFolderButton()
    {
        // Create stays disabled while the name is empty; the tag and the logo are not checked.
        createFolderButton.interactable = !string.IsNullOrEmpty(nameInputField.text);
    }

    private void ResetFolderWindow()
    {
        folderImage.sprite = defaultFolderIcon;
        choosedFolderLogo = string.Empty;
        tagInputField.text = string.Empty;
        nameInputField.text = string.Empty;
        createFolderButton.interactable = false;
    }

    private void ShowSelectionButtons()
    {
        switch (selectionType)
        {
            case SelectionTypes.ShowFilesOnly:
                folderChooseButton.gameObject.SetActive(false);
                break;
            case SelectionTypes.ShowFilesAndFolders:
                folderChooseButton.gameObject.SetActive(true);
                break;
            default:
                break;
        }

        fileChooseButton.gameObject.SetActive(true);
    }
}
