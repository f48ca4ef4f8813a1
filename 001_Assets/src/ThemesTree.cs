/*
 * Builds a tree of theme ids from TagRepository. A synthetic root holds the top themes taken from
 * the version's fact tag sets. Each theme listed under fact_tags then receives its own child tags
 * as children. GetOrAddNode shares nodes by id, so a theme reached in both passes is a single
 * node.
 */
using System.Collections.Generic;
using System.Linq;

public class ThemesTree : ClosureTree.Tree<string>
{
	private const string ALL_THEMES = "fact_tags";

	private const string ROOT_NAME = "root";

	public ThemesTree()
	{
		InitRoot();
		foreach (string tag in TagRepository.Instance.TagById("fact_tags").tags)
		{
			ClosureTree.Node<string> node = GetOrAddNode(tag);
			TagData tagData = TagRepository.Instance.TagById(tag);
			// A theme whose record has an empty _id gets no children.
			if (!string.IsNullOrEmpty(tagData._id))
			{
				foreach (string childTag in tagData.tags)
				{
					AddChild(node, childTag);
				}
			}
		}
	}

	private void AddChild(ClosureTree.Node<string> parent, string childId)
	{
		ClosureTree.Node<string> child = GetOrAddNode(childId);
		parent.Children.Add(childId, child);
		child.SetParent(parent);
	}

	private void InitRoot()
	{
		base.Root = GetOrAddNode("root");
		foreach (string topTheme in from tagData in TagRepository.Instance.TagsByIds(VersionController.ALL_FACT_TAGS)
			from tag in tagData.tags
			select tag)
		{
			AddChild(base.Root, topTheme);
		}
	}

	public ClosureTree.Node<string> GetRootTheme(string nestedTheme)
	{
		List<ClosureTree.Node<string>> wayToRoot = base.Nodes[nestedTheme].GetWayToRoot();
		// Takes the entry one before the last of GetWayToRoot's list; when the list runs from the
		// theme up to root, a path leaf, mid, top, root yields top.
		return wayToRoot[wayToRoot.Count - 2];
	}

	public List<ClosureTree.Node<string>> GetNestedThemes(string theme)
	{
		return base.Nodes[theme].GetAllChildren();
	}
}
