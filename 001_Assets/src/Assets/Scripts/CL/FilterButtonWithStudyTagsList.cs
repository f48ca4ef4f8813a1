/*
 * Base for study-tag filter buttons. A subclass builds the tag list and CreateListOfFilterTags
 * caches it. GetFilteredListOfTags then marks the tag whose Id matches this button as opened and
 * every other tag as closed, and returns the cached list.
 */
using CL.GraphRendering;
using CL.Tags;
using CL.UI.Filters;
using System.Collections.Generic;
using UnityEngine.UI;
using TALVITOR.Tags;

namespace  Assets.Scripts.CL
{
    public abstract class FilterButtonWithStudyTagsList : FilterButton<StudyTagsFilters, StudyTagData>
    {
        protected override (bool, StudyTagData) GetEmptyData()
        {
            // The false flag marks the pair as holding no real tag.
            return (false, new StudyTagData(string.Empty, string.Empty, StudyTagsFilters.None));
        }

        protected abstract List<StudyTagData> BuildListOfTags();

        public void CreateListOfFilterTags()
        {
            // Until this runs, GetFilteredListOfTags works on the empty initial list.
            listOfAllTags = BuildListOfTags();
        }

        public virtual List<StudyTagData> GetFilteredListOfTags(ChosenTags chosenTags)
        {
            // The base ignores chosenTags and returns the full list; overrides may narrow it.
            SetOpenedStateToStudyTagIfNecessary();
            return listOfAllTags;
        }

        protected void SetOpenedStateToStudyTagIfNecessary()
        {
            foreach (StudyTagData dataOfTag in listOfAllTags)
            {
                // When Exist is false, every tag ends up closed.
                if (Exist && dataOfTag.Id == Id)
                {
                    dataOfTag.SetOpenedState();
                }
                else
                {
                    dataOfTag.SetClosedState();
                }
            }
        }

        public abstract void VisitFilterButton(ref ChosenTags chosenTags);
    
        private List<StudyTagData> listOfAllTags = new List<StudyTagData>();
    }
}
