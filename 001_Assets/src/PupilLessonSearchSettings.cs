/*
 * Keeps the pupil lesson search choices (mode, theme, author, label) in a Hashtable that
 * SettingsController writes as JSON through SavableObject and restores through ParseSavableObject.
 * Parsing uses the first saved string that contains the mode key, and missing entries become empty
 * strings. Any parse failure resets to SearchById with empty filters. SetByIdMode and
 * SetWorldSearchMode save at once, while the other setters only change memory.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Linq;

public class PupilLessonSearchSettings : OnlyHddSavable
{
    const string SEARCH_PUPIL_LESSON_MODE = "searchPupilLessonMode";
    const string THEME = "theme";
    const string AUTHOR = "author";
    const string LABEL = "label";

    Hashtable SearchSettings = new Hashtable();

    public SearchLessonsController.SearchingMode SavedSearchingMode {
        // A stored value that is not a SearchingMode name, including an empty string, yields the
        // enum's default. The table starts empty, so this needs ParseSavableObject or
        // SetSearchMode first.
        get => Enum.TryParse(SearchSettings[SEARCH_PUPIL_LESSON_MODE].ToString(), out SearchLessonsController.SearchingMode mode) ? mode : new SearchLessonsController.SearchingMode();
    }

    public string SavedTheme {
        // The Hashtable indexer gives null for an absent key, so these getters return null before
        // parsing.
        get => (string)SearchSettings[THEME];
    }

    public string SavedAuthor {
        get => (string)SearchSettings[AUTHOR];
    }

    public string SavedLabel {
        get => (string)SearchSettings[LABEL];
    }

    public override string SavableObject {
        get => JsonConvert.SerializeObject(SearchSettings);
    }
    public override void ParseSavableObject()
    {
        try
        {
            // The saved string is chosen by containing the mode key's text. First throws when none
            // match, and the catch turns that into defaults.
            var parseResult = JsonConvert.DeserializeObject<Hashtable>(SettingsController.Instance.OnlyHddObjectsAfterParse.First(str => str.Contains(SEARCH_PUPIL_LESSON_MODE)));
            var searchMode = parseResult[SEARCH_PUPIL_LESSON_MODE];
            var theme = parseResult[THEME];
            var author = parseResult[AUTHOR];
            var label = parseResult[LABEL];
            SearchSettings[SEARCH_PUPIL_LESSON_MODE] = searchMode != null ? searchMode : "";
            SearchSettings[THEME] = theme != null ? theme : "";
            SearchSettings[AUTHOR] = author != null ? author : "";
            SearchSettings[LABEL] = label != null ? label : "";
        }
        catch (Exception)
        {
            SearchSettings = new Hashtable
            {
                { SEARCH_PUPIL_LESSON_MODE, SearchLessonsController.SearchingMode.SearchById.ToString() },
                { THEME, "" },
                { AUTHOR, "" },
                { LABEL, "" }
            };
        }
    }

    /// <summary>
    /// Stored as a string and not saved to disk until SaveObject runs.
    /// </summary>
    public void SetSearchMode(string mode)
    {
        SearchSettings[SEARCH_PUPIL_LESSON_MODE] = mode;
    }

    public void SetTheme(string theme)
    {
        SearchSettings[THEME] = theme;
    }

    public void SetLessonLabel(string label)
    {
        SearchSettings[LABEL] = label;
    }

    public void SetAuthor(string author)
    {
        SearchSettings[AUTHOR] = author;
    }

    public void SetByIdMode()
    {
        SetSearchMode(SearchLessonsController.SearchingMode.SearchById.ToString());
        SettingsController.Instance.SaveObject();
    }

    public void SetWorldSearchMode()
    {
        SetSearchMode(SearchLessonsController.SearchingMode.World.ToString());
        SettingsController.Instance.SaveObject();
    }
}
