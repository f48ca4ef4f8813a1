/*
 * Keeps the tags chosen for the current study and the free tags still left to choose. Each change
 * (Init, OnTagChosen, RemoveTag) goes through UpdateData. UpdateData rebuilds the free list from
 * all known tags minus the chosen ones, applies the tag search text to it and then shows the
 * chosen list. The tag GUI elements reach this list through its static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.Tags;
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    public class StudyChosenTagList : ClickableListView<StudyTagData, ChosenStudyTagGUI>
    {
        /// <summary>
        /// Returns the field's list itself, not a copy, so callers see later additions and
        /// removals.
        /// </summary>
        public List<StudyTagData> ChosenTags => chosenTags;
        
        private List<StudyTagData> freeTags = new List<StudyTagData>();
        private List<StudyTagData> chosenTags = new List<StudyTagData>();
        
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private StudyTagList freeTagsList;
        [SerializeField] private SearchTagsFilter searchTagsFilter;
        
        public static StudyChosenTagList Instance { get; private set; }
        
        public const char SEPARATOR = ':';
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A second instance destroys the first one's object and takes over Instance.
                Destroy(Instance.gameObject);
                Debug.LogError("Second Instance of StudyTagList");
                Instance = this;
            }
        }

        public override void Init()
        {
            base.Init();
            
            if (CanvasCL.Instance.IsStudyAvailable)
            {
                chosenTags = CanvasCL.Instance.GetCurrentStudyTags();
            }
            else
            {
                chosenTags = new List<StudyTagData>();
            }

            UpdateData();
        }
        
        public void OnTagChosen(StudyTagData tagData)
        {
            AddTag(tagData);
            UpdateData();
        }

        public void UpdateFreeTagsList()
        {
            // Only re-applies the search text to the current free list; it does not recompute
            // which tags are free.
            List<StudyTagData> freeTagsOnPage = searchTagsFilter.GetDataFilteredBySearch(freeTags);
            freeTagsList.DataElements = freeTagsOnPage;
        }

        private void AddTag(StudyTagData chosenTag)
        {
            chosenTags.Add(chosenTag);
        }

        public void RemoveTag(StudyTagData removingTag)
        {
            // Tags match on both FilterType and Id, so a tag with the same id under another filter
            // type stays chosen.
            chosenTags.RemoveAll(studyTag => 
                studyTag.FilterType == removingTag.FilterType && studyTag.Id == removingTag.Id);
            UpdateData();
        }

        private void UpdateData()
        {
            FillFreeTagsList();
            UpdateFreeTagsList();
            DataElements = chosenTags;
        }

        private void FillFreeTagsList()
        {
            // Copied into a new list so that removals don't touch the holder's list; for example,
            // with all tags (X,a), (X,b), (Y,a) and (X,a) chosen, (X,b) and (Y,a) remain free.
            freeTags = new List<StudyTagData>(StudyTagsHolder.Instance.GetAllFiltersListOfTags());

            foreach (StudyTagData chosenTag in chosenTags)
            {
                freeTags.RemoveAll(t => t.Id == chosenTag.Id && t.FilterType == chosenTag.FilterType);
            }
        }
    }
}
