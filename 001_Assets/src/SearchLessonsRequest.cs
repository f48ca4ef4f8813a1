using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lesson search by title, author, themes, tags and options (the player type), one page at a
/// time.
/// </summary>
[Serializable]
public class SearchLessonsRequest : BaseSearchLessonsRequest
{
    [SerializeField]
    internal string label;
    [SerializeField]
    internal string author;
    [SerializeField]
    internal List<string> themes;
    [SerializeField]
    internal List<string> tags;
    [SerializeField]
    internal List<string> options;

    /// <summary>
    /// Null lists are sent as empty ones.
    /// </summary>
    public SearchLessonsRequest(string label, string author, List<string> themes, List<string> tags, List<string> options, long offset, int limit)
        : base(offset, limit)
    {
        this.label = label ?? "";
        this.author = author ?? "";
        this.themes = themes ?? new List<string>();
        this.tags = tags ?? new List<string>();
        this.options = options ?? new List<string>();
    }

    /// <summary>
    /// A page of RECOMMENDED_LIMIT lessons, the page size the paging of the search windows uses.
    /// </summary>
    public static SearchLessonsRequest SearchByRecommendedLimit(string label, string author, List<string> themes, List<string> tags, List<string> options, long offset)
    {
        return new SearchLessonsRequest(label, author, themes, tags, options, offset, RECOMMENDED_LIMIT);
    }
}
