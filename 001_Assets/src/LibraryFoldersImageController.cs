/*
 * Builds developer folders from deck IDs and tag data, keeps user folders across rebuilds, and can
 * merge in a folder tree from the S3 image view. Awake registers this object in static properties
 * or destroys a duplicate, and Start builds an empty developer tree and restores saved custom
 * folders. Each ReConfigurateFolders call starts a new tree around the existing custom branch,
 * creates developer folders recursively from tags, fills them with fact and test images, and
 * merges S3 folders when logopedia is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosureTree;
using UnityEngine;
using UnityEngine.Events;

public interface IReconfigurateLibraryFoldersImage
{
    void ReConfigurateFolders(List<string> avaibleDecks, bool avaibleLogopedia);
}

public class LibraryFoldersImageController : FolderController, IReconfigurateLibraryFoldersImage
{
    [SerializeField]
    private S3ImagesViewController s3ImagesViewController;

    public static IFolderController IFolderController { get; protected set; }
    public static IReconfigurateLibraryFoldersImage IReconfigurateImageLibraryFolders { get; protected set; }
    protected static GameObject instance;
    private bool avaibleLogopedia;

    public void ReConfigurateFolders(List<string> avaibleDecks, bool avaibleLogopedia)
    {
        this.avaibleLogopedia = avaibleLogopedia;

        // Only the custom branch node carries over; developer folders from earlier calls are
        // dropped with the old tree.
        var root = folderTree.GetRootNode(FolderTypes.Custom);
        
        folderTree = new FolderTree(root);

        SetUpFolders(avaibleDecks);

        if (avaibleLogopedia)
        {
            JoinS3Images();
        }
    }

    public override FolderUI CreateFolderUI(FolderEntity data, Transform content,
        UnityAction<FolderEntity> onClickAction, UnityAction<FolderUI> onClickDelete)
    {
        var folderGO = Instantiate(folderUIPrefab, content);
        var folder = folderGO.GetComponent<FolderUI>();

        folder.SetUp(data);

        SetSpriteForFolder(data, folder);

        folder.OnClickDeleteButton.AddListener(onClickDelete);
        folder.OnClicked.AddListener(onClickAction);

        return folder;
    }

    protected override void Init()
    {
        // A second instance logs an error and destroys its own GameObject, leaving the first one
        // registered.
        if (instance != null)
        {
            Debug.LogError($"Have duplicate {GetType().Name} on object {gameObject.name}!");
            Destroy(gameObject);
        }
        else
        {
            IReconfigurateImageLibraryFolders = this;
            IFolderController = this;
            instance = gameObject;

            if (s3ImagesViewController != null)
            {
                // The S3 view may finish later; the handler then merges only if logopedia was
                // enabled by then.
                s3ImagesViewController.OnCompletedInit += JoinS3ImagesAfterInit;
            }
        }
    }

    protected override void InitFolders()
    {
        // Builds the tree before restoring, which then replaces the empty custom branch with the
        // saved one.
        ReConfigurateFolders(new List<string>(), false);

        FolderNodeSnapshot customFoldersRoot = PlayerSettings.GetCustomFoldersRoot();

        if (customFoldersRoot != null)
        {
            folderTree.RestoreCustomFolders(customFoldersRoot);
        }
    }

    protected void SetUpRoot_Recursive(FolderEntity root, FolderTypes type)
    {
        // Each tag under this folder's ID becomes a child folder handled the same way, so the tag
        // subtree is built depth first.
        var childs = TagRepository.Instance.TagById(root.ID).tags;

        SetDataDevelopersFolder(root);

        if (childs.Count == 0)
        {
            return;
        }

        childs.ForEach(theme =>
        {
           var child = SetUpChildren(root, theme, type);
            SetUpRoot_Recursive(child, type);
        });
    }

    protected void SetDataDevelopersFolder(FolderEntity folder)
    {
        var facts = FactsController.Instance;
        var tests = TestsRepository.Instance;

        IEnumerable<string> fromFacts = facts.GetFactsByTag(folder.ID).Select((fact) => fact.image);
        // Every image of every test with this tag is flattened into one sequence.
        IEnumerable<string> fromTests = tests.GetTestsByTag(folder.ID).SelectMany((testData) => testData.Images, (testData, image) => image);

        HashSet<string> count = new HashSet<string>();

        foreach (var item in fromTests)
        {
            count.Add(item);
        }

        // Union also removes duplicates. Example: fact images [a, b] and test images [b, c, c]
        // give [a, b, c].
        var newData = fromFacts.Union(count).ToArray();

        folder.AddData(newData);
    }

    protected FolderEntity SetUpChildren(FolderEntity parent, string childId, FolderTypes type)
    {
        var newChildNode = new Node<FolderEntity>(new FolderEntity(childId, GetLocal(childId), type));
        // The parent is looked up by ID in the whole tree, and the child gets its localized name.
        Node<FolderEntity> parentNode = folderTree.FindByID(parent.ID);

        parentNode.Children.Add(newChildNode.Data, newChildNode);
        newChildNode.SetParent(parentNode);

        return newChildNode.Data;
    }

    protected void SetUpFolders(List<String> ids)
    {
        foreach (var deck in ids)
        {
            var itemLocal = GetLocal(deck);
            var folder = new FolderEntity(deck, itemLocal, FolderTypes.Developers);

            folderTree.AddRootFolder(folder, FolderTypes.Developers);
            SetUpRoot_Recursive(folder, FolderTypes.Developers);
        }
    }

    protected void JoinS3Images()
    {
        if(s3ImagesViewController.TryGetFoldersStructure(out FolderTree s3Tree))
        {
            JoinS3ImagesAfterInit(s3Tree);
        }
    }

    protected void JoinS3ImagesAfterInit(FolderTree s3Tree)
    {
        if (!avaibleLogopedia)
        {
            return;
        }

        s3Tree.GetAllRootNodesFolders().ForEach((node) =>
        {
            // An S3 root folder whose ID already exists replaces that folder's data; the others
            // become developer root folders.
            if(!folderTree.UpdateData(node.Data))
            {
                folderTree.AddRootNodeFolder(node, FolderTypes.Developers);
            }
        });
    }
}
