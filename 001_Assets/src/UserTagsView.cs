using System.Linq;

/// <summary>
/// The tags of the lesson being saved, with a remove button each.
/// </summary>
public class UserTagsView : CustomTagsView
{
    public void AddTag(string tag)
    {
        var tags = DataElements?.ToList() ?? new System.Collections.Generic.List<object>();
        tags.Add(new TagGUI.TagGUIData(tag, true));
        DataElements = tags;
    }

    /// <summary>
    /// Removes the tag from the view; the caller has taken it off the lesson.
    /// </summary>
    public void RemoveTag(TagGUI.TagGUIData tag)
    {
        DataElements = DataElements.Where(element => (element as TagGUI.TagGUIData)?.Tag != tag.Tag).ToList();
    }
}
