/*
 * Base MonoBehaviour that owns a FolderTree and exposes folder queries and edits to callers,
 * mostly by passing them on to that tree. Awake creates the tree and then runs the subclass Init,
 * and Start runs the subclass InitFolders, so the tree exists before any subclass setup touches
 * it. DeleteFolder and CreateCustomFolder each end by saving a snapshot of the custom branch to
 * PlayerSettings. Icons depend on folder type: read-only developer folders load a picture by a
 * path built from their ID, custom folders load their logo, and both fall back to a default
 * sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public abstract class FolderController : MonoBehaviour, IFolderController
{
    protected const string PREFIX_FOR_DEVELOPERS_FOLDER = "decks/";

    [SerializeField]
    protected FolderUI folderUIPrefab;

    [SerializeField]
    protected Sprite defaultFolderImage;

    [SerializeField]
    protected Sprite customFolderDefaultImage;

    /// <summary>
    /// Created in Awake, but subclasses may swap in a new tree, so members read this field afresh
    /// on each call.
    /// </summary>
    protected FolderTree folderTree;

    protected abstract void Init();

    public abstract FolderUI CreateFolderUI(FolderEntity data, Transform content, 
        UnityAction<FolderEntity> onClickAction, UnityAction<FolderUI> onClickDelete);

    protected abstract void InitFolders();

    protected void Awake()
    {
        folderTree = new FolderTree();
        Init();
    }

    protected void Start()
    {
        InitFolders();
    }

    public void DeleteFolder(string id)
    {
        folderTree.Remove(id);
        // The custom branch is saved after the removal even when the removed folder was a
        // developer folder.
        PlayerSettings.SetCustomFoldersRoot(folderTree.GetCustomFolderNode());
    }

    /// <summary>
    /// Удаление Id дата из указанной папки и сброс логотипа во всех папках, где он использовался
    /// </summary>
    public void DeleteData(string dataID, string folderID)
    {
        // Logos are cleared across the whole tree, not only in folderID, before the ID leaves that
        // folder's data.
        RemoveFoldersLogoForAll(dataID);
        folderTree.DeleteData(dataID, folderID);
    }

    /// <summary>
    /// Удаление Id дата только из пользовательских папок
    /// </summary>
    public void DeleteData(string dataID)
    {
        // Only the data lists are limited to custom folders; logos that reference the ID are
        // cleared in every folder.
        RemoveFoldersLogoForAll(dataID);
        folderTree.DeleteData(dataID);
    }

    /// <summary>
    /// Each folder whose LogoID equals image gets an empty logo, which SetSpriteForCustomFolder
    /// later shows as customFolderDefaultImage.
    /// </summary>
    protected void RemoveFoldersLogoForAll(string image)
    {
        foreach (FolderEntity folder in folderTree.GetFoldersLogoReferencedImage(image))
        {
            if (folder.LogoID == image)
            {
                folder.ChangeLogo(string.Empty);
            }
        }
    }

    public void SetSpriteForFolder(FolderEntity data, FolderUI folderUI)
    {
        if (data.IsReadOnly)
        {
            SetSpriteForDevelopersFolder(data, folderUI);
            return;
        }

        SetSpriteForCustomFolder(data, folderUI);
    }

    public bool FindSomeDataInFolder(FolderEntity folder)
    {
        return folderTree.HasSomeDataInFolder(folder);
    }

    public IReadOnlyList<FolderEntity> GetSubfolders(FolderEntity folder)
    {
        return folderTree.GetSubfolders(folder);
    }

    public IReadOnlyList<string> GetDataFolder(FolderEntity folder, Predicate<string> predicate)
    {
        return folderTree.GetDataFolder(folder, predicate);
    }

    public FolderEntity FindFolderByID(string id, FolderEntity root = null)
    {
        // With a root, the search covers only that folder's descendants; an ID that is not found
        // yields null through the null-conditional.
        if (root != null)
        {
            return folderTree.FindByID(id, root.ID)?.Data;
        }

        return folderTree.FindByID(id)?.Data;
    }

    public FolderEntity GetFolderParent(FolderEntity folder)
    {
        return folderTree.GetParent(folder)?.Data;
    }

    public List<FolderEntity> GetAllRootFolders()
    {
        return folderTree.GetAllRootFolders();
    }

    public List<ClosureTree.Node<FolderEntity>> GetAllRootNodesFolders()
    {
        return folderTree.GetAllRootNodesFolders();
    }

    public IEnumerable<FolderEntity> FindFoldersByPartsOfWord(string partOfWord)
    {
        return folderTree.FindByPartsOfWord(partOfWord);
    }

    public FolderEntity CreateCustomFolder(FolderSnapshot snapshot, FolderEntity root = null)
    {
        // The new folder gets a fresh GUID and the Custom type; with no root it goes straight
        // under the custom branch, otherwise under root, found again by root's ID.
        string ID = GenerateUniqueID();
        var folder = new FolderEntity(ID, snapshot.Name, FolderTypes.Custom, snapshot.LogoID);

        if (root == null)
        {
            folderTree.AddRootFolder(folder, FolderTypes.Custom);
        }
        else
        {
            folderTree.AddChild(root, folder);
        }

        // The tag is stored under the new ID before the updated custom branch is saved.
        CustomMarkup.Instance.SetTag(ID, snapshot.Tag);
        PlayerSettings.SetCustomFoldersRoot(folderTree.GetCustomFolderNode());

        return folder;
    }

    protected string GenerateUniqueID()
    {
        // GUIDs are drawn until one matches no ID already used in the custom branch, so the loop
        // normally runs zero times.
        string[] usedIDs = folderTree.GetIDCustomAll().ToArray();
        string ID = Guid.NewGuid().ToString();

        while (usedIDs.Any((usedID) => usedID == ID))
        {
            ID = Guid.NewGuid().ToString();
        }

        return ID;
    }

    protected string GetSpritePathForDeveloperFolder(FolderEntity data)
    {
        // Example: ID "animals" gives "image/decks/animals.png".
        return "image/decks/" + data.ID + ".png";
    }

    protected string GetLocal(string id)
    {
        // The ID is first mapped through DeckSounds when it has an entry there; otherwise the ID
        // itself is the key for the localized text.
        string soundsID = TagRepository.Instance.DeckSounds.TryGetValue(id, out string keyID) ? keyID : id;
        return LanguageControl.languagecontrol.GetbyIndex(soundsID);
    }

    protected void SetSpriteForDevelopersFolder(FolderEntity data, FolderUI folderUI)
    {
        // The same path is passed twice; the callback uses defaultFolderImage when no sprite was
        // loaded.
        PictureRepository.Instance.TryGetAndPut(GetSpritePathForDeveloperFolder(data), GetSpritePathForDeveloperFolder(data), 
            (PictureRepository.PictureCacheObject cachedPicture) =>
            {
                folderUI.Icon = cachedPicture.sprite ?? defaultFolderImage;
            }
            , folderUI.Maskable);
    }

    /// <summary>
    /// An empty or null LogoID sets the default sprite at once; otherwise the icon is set only
    /// after the load completes, and callers cannot await this async void method.
    /// </summary>
    protected async void SetSpriteForCustomFolder(FolderEntity data, FolderUI folderUI)
    {
        if (string.IsNullOrEmpty(data.LogoID))
        {
            folderUI.Icon = customFolderDefaultImage;
            return;
        }

        var result = await PictureRepository.Instance.GetCustomPicture(data.LogoID, folderUI.Maskable);

        folderUI.Icon = result.sprite ?? customFolderDefaultImage;
    }
}
