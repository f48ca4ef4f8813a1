/*
 * Folder hierarchy on a closure tree: a fixed Root holds two admin nodes, one for developer
 * folders and one for custom folders, and real folders sit beneath them. ID lookups scan the
 * descendants of Root and return the first match, so with duplicate IDs the first one found wins.
 * The custom branch can be copied into a FolderNodeSnapshot and later rebuilt from one, which
 * swaps in a new custom admin node. Each node keeps its children in a keyed collection whose keys
 * are FolderEntity values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosureTree;

public class FolderTree : ClosureTree.Tree<FolderEntity>
{
    public const string ROOT = "root";
    public const string ROOT_DEVELOPERS = "rootDevelopers";
    public const string ROOT_CUSTOMS = "rootCustoms";

    private Node<FolderEntity> rootDevelopers;
    private Node<FolderEntity> rootCustoms;

    public FolderTree(Node<FolderEntity> rootCustoms) : this()
    {
        SetCustomFolderNodeRoot(rootCustoms);
    }

    public FolderTree() : base()
    {
        SetRoot();
    }

    private void SetRoot()
    {
        // The admin nodes use their constant names as both ID and name, so they can be found by ID
        // like any folder.
        Root = new Node<FolderEntity>(new FolderEntity(ROOT, ROOT, FolderTypes.AdminRoot));
        rootDevelopers = new Node<FolderEntity>(new FolderEntity(ROOT_DEVELOPERS, ROOT_DEVELOPERS, FolderTypes.AdminRoot));
        rootCustoms = new Node<FolderEntity>(new FolderEntity(ROOT_CUSTOMS, ROOT_CUSTOMS, FolderTypes.AdminRoot));

        GetOrAddNode(Root.Data);

        // Links go both ways: the parent lists the child and the child records its parent, and
        // every later insert repeats this pair of steps.
        Root.Children.Add(rootDevelopers.Data, rootDevelopers);
        Root.Children.Add(rootCustoms.Data, rootCustoms);

        rootCustoms.SetParent(Root);
        rootDevelopers.SetParent(Root);
    }

    #region GetNode

    public Node<FolderEntity> GetRootNode(FolderTypes type)
    {
        switch (type)
        {
            case FolderTypes.AdminRoot:
                return Root;
            case FolderTypes.Developers:
                return rootDevelopers;
            case FolderTypes.Custom:
                return rootCustoms;
            default:
                // Any FolderTypes value other than these three throws.
                throw new NotSupportedException($"Not supported {type} from {nameof(FolderTypes)} " 
                    + $"in {nameof(GetRootNode)} method");
        }
    }

    public FolderNodeSnapshot GetCustomFolderNode()
    {
        var result = new FolderNodeSnapshot(rootCustoms.Data);
        // Only entity references go into the snapshot, so the snapshot and the tree share the same
        // FolderEntity objects.
        result = GenerateSnapshot(result);

        return result;
    }

    private FolderNodeSnapshot GenerateSnapshot(FolderNodeSnapshot root)
    {
        // The snapshot's folder is looked up by ID in the live tree; a missing ID or a leaf ends
        // the recursion. Example: a custom branch with A holding B yields rootCustoms{A{B}}.
        var thisRoot = FindByID(root.Folder.ID);
        if (thisRoot == null)
        {
            return root;
        }

        var children = thisRoot.Children;
        if(children == null || children.Count == 0)
        {
            return root;
        }

        foreach (var child in children)
        {
            var node = new FolderNodeSnapshot(child.Key);
            root.AddChild(node);
            GenerateSnapshot(node);
        }

        return root;
    }

    private Node<FolderEntity> RestoreCustomFolderNodes(FolderNodeSnapshot data, Node<FolderEntity> root)
    {
        // A snapshot with no folder or no children returns root unchanged, which ends the
        // recursion at leaves.
        if(data.Folder == null || !data.Children.Any())
        {
            return root;
        }

        foreach (var node in data.Children)
        {
            // Each level gets its own snapshot from the child's folder and children, which becomes
            // the source for the next level down.
            FolderNodeSnapshot snapshot = new FolderNodeSnapshot(node.Folder, node.Children);
            Node<FolderEntity> newRoot = new Node<FolderEntity>(node.Folder);

            newRoot.SetParent(root);
            root.Children.Add(node.Folder, newRoot);

            RestoreCustomFolderNodes(snapshot, newRoot);
        }

        return root;
    }

    #endregion

    public void RestoreCustomFolders(FolderNodeSnapshot data)
    {
        // A fresh admin node with the ROOT_CUSTOMS ID receives the restored folders; only the
        // snapshot's children are used, not its own top folder.
        Node<FolderEntity> rootSmall = new Node<FolderEntity>(new FolderEntity(FolderTree.ROOT_CUSTOMS, FolderTree.ROOT_CUSTOMS, FolderTypes.AdminRoot));
        SetCustomFolderNodeRoot(RestoreCustomFolderNodes(data, rootSmall));
    }

    public void SetCustomFolderNodeRoot(Node<FolderEntity> folders)
    {
        // The old branch leaves Root first so Root keeps a single custom child; folders under the
        // old node leave the tree with it.
        Root.Children.Remove(rootCustoms.Data);

        rootCustoms = folders;
        rootCustoms.SetParent(Root);

        Root.Children.Add(rootCustoms.Data, rootCustoms);
    }

    public void AddRootFolder(FolderEntity folder, FolderTypes type)
    {
        var node = new Node<FolderEntity>(folder);
        AddRootNodeFolder(node, type);
    }

    public void AddRootNodeFolder(Node<FolderEntity> node, FolderTypes type)
    {
        // Values outside the three cases fall through without adding the node.
        switch (type)
        {
            case FolderTypes.AdminRoot:
                Root.Children.Add(node.Data, node);
                node.SetParent(Root);
                break;
            case FolderTypes.Developers:
                rootDevelopers.Children.Add(node.Data, node);
                node.SetParent(rootDevelopers);
                break;
                
            case FolderTypes.Custom:
                rootCustoms.Children.Add(node.Data, node);
                node.SetParent(rootCustoms);
                break;
        }
    }

    public void AddChild(FolderEntity parent, FolderEntity child)
    {
        // The parent must already be in the tree; the child entity becomes the key under it.
        var parentNode = FindByID(parent.ID);
        var childNode = new Node<FolderEntity>(child);

        parentNode.Children.Add(child, childNode);
        childNode.SetParent(parentNode);
    }

    public Node<FolderEntity> FindByID(string id)
    {
        return Root.GetAllChildren()
            .Find((node) => node.Data.ID == id);
    }

    public Node<FolderEntity> FindByID(string id, string rootID)
    {
        // Searches only below the node whose ID is rootID.
        return FindByID(rootID).GetAllChildren()
           .Find((node) => node.Data.ID == id);
    }

    public IEnumerable<FolderEntity> FindByPartsOfWord(string partsOfWord)
    {
        // Case-insensitive substring match through ToLower, skipping admin nodes; the query is
        // lazy and runs when enumerated.
        return Root.GetAllChildren()
            .Where((folder) => folder.Data.Type != FolderTypes.AdminRoot)
            .Where((folder) => folder.Data.Name.ToLower().Contains(partsOfWord.ToLower()))
            .Select((folder) => folder.Data);
    }

    public Node<FolderEntity> GetParent(FolderEntity target)
    {
        var node = FindByID(target.ID);

        // The admin nodes, as direct children of Root, report no parent, while a top-level folder
        // reports its admin node.
        if (node.Parent == Root)
        {
            return null;
        }

        return node.Parent;
    }

    public void Remove(string id)
    {
        Node<FolderEntity> node = FindByID(id);
        RemoveNode(node);
    }

    public void RemoveNode(Node<FolderEntity> node)
    {
        if(node == null)
        {
            return;
        }

        // The key is found by node identity because the stored key can differ from node.Data, e.g.
        // after UpdateData changes the data; node.Data is the fallback key.
        node.Parent.Children.Remove(node.Parent.Children.Where((pair) => pair.Value == node).Select((pair) => pair.Key).FirstOrDefault() ?? node.Data);
        node.SetParent(null);
    }

    public bool UpdateData(FolderEntity data)
    {
        // Matches by ID only; false lets callers add the folder instead, as JoinS3ImagesAfterInit
        // does.
        var node = FindByID(data.ID);

        if(node == null)
        {
            return false;
        }

        node.ChangeData(data);
        return true;
    }

    public List<FolderEntity> GetAllRootFolders()
    {
        // Union drops entities that are equal, i.e. with the same ID, Name and Type, within or
        // across the branches.
        return new List<FolderEntity>(rootDevelopers.Children.Values.Select((node) => node.Data)
            .Union(rootCustoms.Children.Values.Select((node) => node.Data)));
    }

    public List<Node<FolderEntity>> GetAllRootNodesFolders()
    {
        return new List<Node<FolderEntity>>(rootDevelopers.Children.Values.Union(rootCustoms.Children.Values));
    }

    public bool HasSomeDataInFolder(FolderEntity folder)
    {
        if (folder.HasData)
        {
            return true;
        }

        // Own data is checked first, then every descendant; the folder must be in the tree.
        return FindByID(folder.ID).GetAllChildren().Any((node) => node.Data.HasData);
    }

    public void DeleteData(string dataID, string folderID)
    {
        FindByID(folderID).Data.RemoveData(dataID);
    }

    public void DeleteData(string dataID)
    {
        // Only folders in the custom branch are touched; developer folders keep the ID.
        foreach (var folder in rootCustoms.GetAllChildren().Where((folder) => folder.Data.Data.Contains(dataID)).Select((node) => node.Data))
        {
            folder.RemoveData(dataID);
        }
    }

    public IEnumerable<FolderEntity> GetFoldersLogoReferencedImage(string image)
    {
        return Root.GetAllChildren().Where((folder) => folder.Data.LogoID == image)
            .Select((folder) => folder.Data);
    }

    public IReadOnlyList<FolderEntity> GetSubfolders(FolderEntity folder)
    {
        return FindByID(folder.ID).Children.Values.Select((node) => node.Data).ToList();
    }

    public IReadOnlyList<string> GetDataFolder(FolderEntity folder, Predicate<string> predicate)
    {
        // Filters only this folder's own data list; subfolders and the tree are not consulted.
        return folder.Data.Where((data) => predicate(data)).ToList();
    }

    public IEnumerable<string> GetIDCustomAll()
    {
        // Used by GenerateUniqueID to avoid clashes with existing custom IDs.
        return rootCustoms.GetAllChildren().Select((folder) => folder.Data.ID);
    }
}
