/*
 * Keeps one scene-wide lesson tag editor. After a wait tied to the lessons container, it loads
 * custom tags from the tag repository and builds suggestion lists for the save view and each
 * search view. Suggestions merge repository tags with tags found in stored lessons and the current
 * lesson, compared without case. Filtering works by assigning predicates built from input field
 * text to the views, and a null predicate lifts the filter. Adding a tag goes through the lessons
 * controller, which decides whether it is a duplicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CardsAppSchoolTagsEditor : MonoBehaviour
{
    public static CardsAppSchoolTagsEditor Instance { get; private set; }

    [SerializeField] private InputField tagsInputFieldInSave;
    [Header("Views"), SerializeField] private CustomTagsView customTagsView;
    [SerializeField] private List<CustomTagsView> customTagsViewInSearch;
    [SerializeField] private UserTagsView userTagsView;
    public List<string> CustomTags { get; private set; }

    private const string LESSONS_TAGS_ID = "lessonsTags";

    //School constants
    private const string MAX_TAG_COUNT_MESSAGE = "interface_label_375";
    private const string HAVE_DUPLICATE_TAG = "interface_label_1042";
    
    /// <summary>
    /// This getter has side effects. Once the user view holds 3 or more tags, it shows the limit
    /// message, plays the negative sound and returns true, so with 3 tags a fourth add is refused.
    /// </summary>
    public bool CheckMaxTagCount
    {
        get
        {
            if (userTagsView.DataElements.Count >= 3)
            {
                LoadingProgress.instance.RedProgramMessageShow(MAX_TAG_COUNT_MESSAGE);
                AudioManager.instance.Play("Negative sound");
                return true;
            }
            return false;
        }
    }

    private void Awake()
    {
        // The first instance becomes Instance; any later one destroys its own game object, so
        // Instance keeps pointing at the first.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Если уже есть экземпляр, уничтожаем новый
            Destroy(gameObject);
        }
    }
    
    private IEnumerator Start()
    {
        // Tags are read only after this wait on whether LessonsContainer is null, because
        // BuildCustomTagsView reads that container's lessons.
        yield return new CustomWaitForBoolean(() => CardsAppLessonsController.Instance.LessonsContainer == null);
        GetCustomTags();
        BuildAllCustomTagsView();
    }

    /// <summary>
    /// Null or empty entries are dropped, and Distinct removes only exact repeats, so tags
    /// differing in case both survive here.
    /// </summary>
    private void GetCustomTags() =>
        CustomTags = new List<string>(TagRepository.Instance.TagById(LESSONS_TAGS_ID).tags.Where(tag => !string.IsNullOrEmpty(tag)).Distinct());

    /// <summary>
    /// Build views for all TagsEditors
    /// </summary>
    public void BuildAllCustomTagsView()
    {
        BuildCustomTagsView(customTagsView);
        customTagsViewInSearch.ForEach(BuildCustomTagsView);
    }

    public void BuildCustomTagsView(CustomTagsView view)
    {
        // Repository tags are turned into display text through LanguageControl.GetbyIndex, while
        // the lesson tags below are added as raw text.
        var allAvailableCustomTags = CustomTags.Select(tag => new TagGUI.TagGUIData(LanguageControl.languagecontrol.GetbyIndex(tag)))
            .ToList();

        // Tags from stored lessons are appended only when no entry already matches them ignoring
        // case; for example, with "Math" listed, a lesson tag "math" adds nothing.
        if (CardsAppLessonsController.Instance.LessonsContainer.Lessons.Count > 0)
        {
            // Находим все уникальные теги из lesson.content.Tags, которых нет в CustomTags
            var newTags = CardsAppLessonsController.Instance.LessonsContainer.Lessons.Values
                .SelectMany(lesson => lesson.content.Tags)
                .Where(tag => !string.IsNullOrEmpty(tag) &&
                              !allAvailableCustomTags.Any(_tag => string.Equals(_tag.Tag, tag, StringComparison.OrdinalIgnoreCase)))
                .Distinct()
                .Select(tag => new TagGUI.TagGUIData(tag));

            allAvailableCustomTags.AddRange(newTags);
        }
        
        // The current lesson's tags get the same case-insensitive check and are appended after the
        // stored lessons' tags.
        if (CardsAppLessonsController.Instance.CurrentLesson != null)
        {
            var newTags = CardsAppLessonsController.Instance.CurrentLesson.Tags
                .Select(tag => new { tag, tagIndex = allAvailableCustomTags.FindIndex(_tag => string.Equals(_tag.Tag, tag, StringComparison.OrdinalIgnoreCase)) })
                .Where(a => a.tagIndex < 0 && !string.IsNullOrEmpty(a.tag))
                .Select(a => a.tag);

            foreach (var newTag in newTags)
                allAvailableCustomTags.Add(new TagGUI.TagGUIData(newTag));
        }

        // Assigning DataElements hands the finished list to the view as plain objects.
        view.DataElements = allAvailableCustomTags.Cast<object>().ToList();
    }

    public void ShowCustomTag(string tag)
    {
        customTagsView.ShowTagGUI(tag);
    }

    public void BuildUserTagsView(IEnumerable<string> tags)
    {
        // Empty tags are skipped, and each entry is created with the extra true argument that
        // suggestion entries lack.
        userTagsView.DataElements = tags
            .Where(tag => !string.IsNullOrEmpty(tag))
            .Select(tag => new TagGUI.TagGUIData(tag, true)).Cast<object>().ToList();
    }

    /// <summary>
    /// Create new TagGUI in LessonTags
    /// </summary>
    public void AddTagToUserTags(string tag) => userTagsView.AddTag(tag);

    /// <summary>
    /// Destroy selected TagGUI in LessonTags
    /// </summary>
    public void RemoveTagFromUserTags(TagGUI.TagGUIData tag) => userTagsView.RemoveTag(tag);

    public void FieldOnValueChanged()
    {
        FilterCustomTags();
    }

    /// <summary>
    /// Skip result with filter
    /// </summary>
    public void FilterCustomTags()
    {
        // A suggestion stays visible when its text contains the field text ignoring case and no
        // user tag has exactly the same text. With "ma" typed and "Math" chosen, "Math" is hidden
        // while "Maths" still shows.
        customTagsView.Predicate = (TagGUI.TagGUIData tagGuiData) =>
        tagGuiData != null &&
        tagGuiData.Tag.ContainsIgnoreCase(tagsInputFieldInSave.text) &&
        userTagsView.viewElementsDownCast.All(element => element.TagGuiData == null || element.TagGuiData.Tag != tagGuiData.Tag);
    }

    /// <summary>
    /// Create tag in user tags
    /// Clear tag field
    /// </summary>
    public void AddFieldTextToTags()
    {
        // The limit check comes first, so at 3 tags the message shows even when the field is
        // empty.
        if (CheckMaxTagCount)
            return;

        if (!string.IsNullOrEmpty(tagsInputFieldInSave.text))
        {
            // Input is trimmed and passed through FirstCharToUpper, so " art " becomes "Art"
            // before the controller checks it.
            var tag = tagsInputFieldInSave.text.Trim().FirstCharToUpper();

            //Add tag in lesson
            if (CardsAppLessonsController.Instance.AddTag(tag))
            {
                AddTagToUserTags(tag);
                ClearTagField();
                // Refiltering hides the just-added tag from the suggestions.
                FilterCustomTags();
            }
            else
            {
                LoadingProgress.instance.RedProgramMessageShow(HAVE_DUPLICATE_TAG);
                AudioManager.instance.Play("Negative sound");
                Debug.Log("Такой тэг уже есть!");
            }
        }
    }

    public void ClearTagField() => SetTextToTagField("");

    private void SetTextToTagField(string newText) =>
        tagsInputFieldInSave.text = newText;

    public void EndEditTagField() => tagsInputFieldInSave.text = tagsInputFieldInSave.text.Trim();

    /// <summary>
    /// Skip result with filter
    /// </summary>
    public void FilterCustomTagsInSearch(int viewIndex)
    {
        // Search filtering runs only while the all-lessons view is showing.
        if (!AllLessonsView.Instance.ViewShowed)
            return;

        var selectedField = SearchLessonsController.Instance.SelectedTagFieldText;
        var nonSelectedFields = SearchLessonsController.Instance.TagsInputFieldTexts
            .Where(str => !string.IsNullOrEmpty(str) && str != selectedField).ToList();
        
        // With an empty selected field, suggestions exclude tags typed in the other fields.
        // Otherwise a suggestion must contain the selected text, differ from it ignoring case and
        // not be typed in another field, so typing "Art" hides "Art" but shows "Artist".
        customTagsViewInSearch[viewIndex].Predicate =
        (TagGUI.TagGUIData tagGuiData) =>
        string.IsNullOrEmpty(selectedField) ? (tagGuiData != null && !nonSelectedFields.ContainsIgnoreCase(tagGuiData.Tag)) :
            (tagGuiData != null && tagGuiData.Tag.ContainsIgnoreCase(selectedField) && 
            !tagGuiData.Tag.Equals(selectedField, StringComparison.OrdinalIgnoreCase) &&
            !nonSelectedFields.ContainsIgnoreCase(tagGuiData.Tag));
    }

    /// <summary>
    /// A null predicate removes the filter from that search view.
    /// </summary>
    public void FinishSearchTags(int viewIndex) => customTagsViewInSearch[viewIndex].Predicate = null;
    
    public void FinishAllSearchTags()
    {
        for (int i = 0; i < customTagsViewInSearch.Count; i++)
        {
            FinishSearchTags(i);
        }
    }
}
