/*
 * Describes one row in the studies tab: the label and long ID go to the base, and this class adds
 * the author, tab category, draft flag and tags.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class StudiesTabEntryData : UnitOfGroupDataLongID
    {
        public enum StudyTabType
        {
            Authored,
            DLC,
            ForModerator,
            Maquette,
            NewForModerator,
            ForEditor
        }

        public readonly string Author;
        public readonly StudyTabType TabType;
        public readonly bool IsDraft;

        public readonly HashSet<string> Tags;

        public StudiesTabEntryData(string label, long id, string author, StudyTabType tabType, HashSet<string> tags, bool isDraft = false) : base(label, id)
        {
            Author = author;
            TabType = tabType;
            IsDraft = isDraft;
            // The caller's set is stored as is, so later changes to that set show up here.
            this.Tags = tags;
        }
    }
}
