/*
 * Coordinates the four laboratory tag filters (subject, class, module and topic) for the study
 * search window. Hovering a filter fills the active tag list from it and shows a shared popup of
 * variants. Choosing a tag updates that filter, opens the next filter in order and refreshes the
 * studies list, while resetting one or all filters clears choices and refreshes again. The module
 * list is narrowed by the chosen subject and class and the topic list by the chosen module, and
 * any typed tag search narrows the result further. The separate subject and class views are shown
 * only while no filter has a choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CL;
using CL.Studies;
using CL.UI;
using CL.UI.Filters;
using CL.UI.UIMechanics;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class StudyTagsFilterManager : MonoBehaviour
    {
        [SerializeField] private SubjectFilter subjectFilter;
        [SerializeField] private ClassFilter classFilter;
        [SerializeField] private ModuleFilter moduleFilter;
        [SerializeField] private TopicFilter topicFilter;
        [SerializeField] private Button resetFiltersButton;

        [SerializeField] private SearchTagsFilter searchTagsFilter;
        [SerializeField] private SearchStudiesFilter searchStudiesFilter;

        [SerializeField] private RectTransform filterVariantsWindowRect;
        [SerializeField] private PopWindow filterVariantsPopWindow;

        [SerializeField] private GameObject subjectAndClassSeparateViewObj;
        [SerializeField] private StudyTagClickableAtSearchingPanelView subjectView;
        [SerializeField] private StudyTagClickableAtSearchingPanelView classView;
        [SerializeField] private FilteredTagsViewInSearch filteredTagsViewInSearch;

        /// <summary>
        /// Tags currently offered in the variants popup; FillList replaces this list, and
        /// GetActiveTagList and the state-changing helpers below read it.
        /// </summary>
        private List<StudyTagData> activeTagList = new List<StudyTagData>();

        private List<LaboratoryFilter> laboratoryFilters;
        /// <summary>
        /// Remembered so that UpdateOpenedFilterTagList can rebuild the last shown list.
        /// </summary>
        private StudyTagsFilters currentChosenFilter;

        public static StudyTagsFilterManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A newer manager wins: the earlier instance's GameObject is destroyed and this
                // one becomes Instance.
                Destroy(Instance.gameObject);
                Debug.LogError("Second Instance of StudyTagsFilterManager");
                Instance = this;
            }

            resetFiltersButton.onClick.AddListener(ResetAllFilters);
            // AutoOpenNextFilter steps through the order subject, class, module, topic, so
            // reordering this list changes which filter opens next.
            laboratoryFilters = new List<LaboratoryFilter>
            {
                subjectFilter,
                classFilter,
                moduleFilter,
                topicFilter
            };
            SubscribeToFilters();
            searchStudiesFilter.OnEnterPressedOnField += UpdateSearchWindowResults;
            filterVariantsPopWindow.SetLowCountdownTime();
        }

        private void OnDestroy()
        {
            // Unhooked so a destroyed manager is not called when Enter is pressed in the search
            // field.
            searchStudiesFilter.OnEnterPressedOnField -= UpdateSearchWindowResults;
        }

        private void SetStateToSubjectAndClassViews(bool state)
        {
            subjectAndClassSeparateViewObj.SetActive(state);
            // Tag lists are pushed only when the views are shown, so hidden views keep their last
            // data.
            if (state)
            {
                subjectView.DataElements = subjectFilter.GetListOfTags();
                classView.DataElements = classFilter.GetListOfTags();
            }
        }

        private void SubscribeToFilters()
        {
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                // Hover opens the popup unpinned and leaving starts a delayed close, whereas a
                // reset reopens the popup through the pinned variant.
                filter.InitEvents(OnFilterReset, FillListAndTurnOnPopupWindow, TurnOfPopupWindowWithDelay);
            }
        }

        private void FillListAndTurnOnPopupWindowAndPinned(StudyTagsFilters type)
        {
            FillList(type);
            filterVariantsPopWindow.TurnOnWindow(true);
        }
        private void FillListAndTurnOnPopupWindow(StudyTagsFilters type)
        {
            FillList(type);
            filterVariantsPopWindow.TurnOnWindow(false);
        }
        private void TurnOfPopupWindowWithDelay()
        {
            filterVariantsPopWindow.TurnOffWindowWithDelay();
        }

        private void Start()
        {
            // Tag lists must be built before the search view and the subject and class views read
            // them below.
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                filter.CreateListOfFilterTags();
            }
            filteredTagsViewInSearch.InitTagList(GetAllFiltersListOfTags());
            SetStateToSubjectAndClassViews(true);
        }

        public void ChooseTagAndOpenNextFilter(StudyTagData data)
        {
            ChooseTagWithGUIUpdate(data);
            AutoOpenNextFilter(data.Id);
        }
        private void ChooseTagWithGUIUpdate(StudyTagData data)
        {
            ChooseTag(data);
            StudiesTabControllerAtEnterWindow.Instance.UpdateGroupList();
        }
        public void ChooseTag(StudyTagData data)
        {
            // Within the active list, only the chosen tag is opened and all others are closed.
            ForEachInActiveListAndDoAction
                (element => element.Id == data.Id,
                element => element.SetOpenedState(),
                element => element.SetClosedState());
            // The filter is found by the tag's FilterType, not by its Id.
            LaboratoryFilter filter =
                laboratoryFilters.Find(filter => filter.GetTypeOfHolder() == data.FilterType);
            filter.ChooseDataAndSetNewName(data);
            switch (filter.GetTypeOfHolder())
            {
                // Subject and class refresh the search results only once the other of the pair is
                // chosen; module and topic always refresh.
                case StudyTagsFilters.Subject:
                    if(classFilter.Exist) UpdateSearchWindowResults();
                    break;
                case StudyTagsFilters.Class:
                    if (subjectFilter.Exist) UpdateSearchWindowResults();
                    break;
                case StudyTagsFilters.Module:
                case StudyTagsFilters.Topic:
                    UpdateSearchWindowResults();
                    break;
            }
        }
        private void AutoOpenNextFilter(string currentFilterId)
        {
            // Finds the filter whose Id equals the chosen tag's Id. For subject at index 0, the
            // class filter opens pinned; topic at index 3 (the last) or no match at -1 opens
            // nothing.
            int filterIndex = laboratoryFilters.FindIndex(filter => filter.Id == currentFilterId);
            if (filterIndex >= 0 && filterIndex < (laboratoryFilters.Count - 1))
            {
                filterIndex = filterIndex + 1;
                LaboratoryFilter filter = laboratoryFilters[filterIndex];
                // The tag search is cleared so the next filter's list is not narrowed by the
                // previous text.
                searchTagsFilter.Reset();
                FillListAndTurnOnPopupWindowAndPinned(filter.GetTypeOfHolder());
            }
        }

        private void FillList(StudyTagsFilters filterType)
        {
            currentChosenFilter = filterType;
            switch (filterType)
            {
                case StudyTagsFilters.Subject:
                    activeTagList = subjectFilter.GetListOfTags();
                    SetNewParentToFilterVariantsWindow(subjectFilter);
                    break;
                case StudyTagsFilters.Class:
                    activeTagList = classFilter.GetListOfTags();
                    SetNewParentToFilterVariantsWindow(classFilter);
                    break;
                case StudyTagsFilters.Module:
                    // Modules depend on both the chosen subject and class Ids, while topics depend
                    // only on the chosen module Id.
                    activeTagList = moduleFilter.GetFilteredListOfTags(subjectFilter.Id, classFilter.Id);
                    SetNewParentToFilterVariantsWindow(moduleFilter);
                    break;
                case StudyTagsFilters.Topic:
                    activeTagList = topicFilter.GetFilteredListOfTags(moduleFilter.Id);
                    SetNewParentToFilterVariantsWindow(topicFilter);
                    break;
            }
            // The typed tag search is applied last, on top of the filter's own narrowing.
            activeTagList = searchTagsFilter.GetDataFilteredBySearch(activeTagList);
            StudiesTabControllerAtEnterWindow.Instance.UpdateGroupList();
        }
        private void SetNewParentToFilterVariantsWindow(LaboratoryFilter filter)
        {
            // The shared variants window is moved under the given filter, and its horizontal
            // offsets are zeroed so it spans its anchors across the new parent.
            filterVariantsWindowRect.transform.SetParent(filter.GetVariantsWindowParent());
            filterVariantsWindowRect.offsetMax = new Vector2(0, filterVariantsWindowRect.offsetMax.y);
            filterVariantsWindowRect.offsetMin = new Vector2(0, filterVariantsWindowRect.offsetMax.y);
        }
        public void UpdateOpenedFilterTagList()
        {
            FillList(currentChosenFilter);
        }
        public void ResetTagsSearchView()
        {
            filteredTagsViewInSearch.Reset();
        }
        private void ResetAllFilters()
        {
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                // ResetChosenData also hides each filter's reset button and restores its default
                // name.
                filter.ResetChosenData();
            }
            StudiesTabControllerAtEnterWindow.Instance.UpdateGroupList();
            UpdateStatesOfSubjectAndClassViews();
        }
        private void OnFilterReset(LaboratoryFilter resetedFilter)
        {
            // Steps run in order: clear the search, show the reset filter's full list pinned,
            // close its chosen tag in that list, then clear the filter's data and refresh.
            searchTagsFilter.Reset();
            FillListAndTurnOnPopupWindowAndPinned(resetedFilter.GetTypeOfHolder());
            // When the search leaves no match, no tag is closed.
            FindInTagListAndDoAction(activeTag => activeTag.Id == resetedFilter.Id,
                element => element.SetClosedState());
            resetedFilter.ResetChosenData();
            StudiesTabControllerAtEnterWindow.Instance.UpdateGroupList();
            UpdateStatesOfSubjectAndClassViews();
        }
        private void UpdateStatesOfSubjectAndClassViews()
        {
            // The subject and class views come back only when no filter holds a choice.
            var anyFilterIsActive = laboratoryFilters.Any(filter => filter.Exist);
            SetStateToSubjectAndClassViews(!anyFilterIsActive);
        }
        public void UpdateSearchWindowResults()
        {
            // Showing search results always hides the subject and class views.
            SetStateToSubjectAndClassViews(false);
            StudiesTabControllerAtEnterWindow.Instance.UpdateUnitsOfGroupList();
        }

        public List<string> GetAllChosenFiltersIDs()
        {
            List<string> currentFiltersIDs = new List<string>();
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                // Only filters with a choice contribute, in subject, class, module, topic order.
                if (filter.Exist)
                {
                    currentFiltersIDs.Add(filter.Id);
                }
            }
            return currentFiltersIDs;
        }
        public StudyTagsFilters GetTypeOfFilterByTag(string filterTag)
        {
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                // The first filter whose tag matches wins; no match gives None.
                if (filter.GetFilterTag() == filterTag)
                {
                    return filter.GetTypeOfHolder();
                }
            }
            return StudyTagsFilters.None;
        }
        private List<string> GetAllChosenFiltersValues()
        {
            List<string> currentFiltersValues = new List<string>();
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                if (filter.TryGetChosenData(out StudyTagData data))
                {
                    currentFiltersValues.Add(data.Label);
                }
            }
            return currentFiltersValues;
        }
        public List<StudyTagData> GetAllFiltersListOfTags()
        {
            List<StudyTagData> listOfAllTags = new List<StudyTagData>();
            foreach (LaboratoryFilter filter in laboratoryFilters)
            {
                // Concatenates the lists in filter order; each GetListOfTags call also refreshes
                // that filter's open states.
                listOfAllTags.AddRange(filter.GetListOfTags());
            }
            return listOfAllTags;
        }
        public List<StudyTagData> GetActiveTagList()
        {
            // Returns the live list, not a copy, so changes made by the caller affect the manager.
            return activeTagList;
        }

        private void ForEachInActiveListAndDoAction(Predicate<StudyTagData> condition,
            Action<StudyTagData> success, Action<StudyTagData> fail)
        {
            // Every element gets exactly one of the two actions.
            activeTagList.ForEach(element =>
            {
                if (condition(element))
                {
                    success(element);
                }
                else
                {
                    fail(element);
                }
            });
        }
        /// <summary>
        /// Runs the action only on a match; an empty list or a list with no match does nothing.
        /// </summary>
        private void FindInTagListAndDoAction(Predicate<StudyTagData> condition, Action<StudyTagData> success)
        {
            if (activeTagList.Count > 0)
            {
                var foundTag = activeTagList.Find(condition);
                if (foundTag != null)
                {
                    success(foundTag);
                }
            }
        }
    }
}
