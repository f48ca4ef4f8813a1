/*
 * A tag filter button for the laboratory study search that keeps its own tag list, built by a
 * subclass, and reports reset, hover-in and hover-out to callbacks that a manager supplies through
 * InitEvents. Each time the list is read, every tag is marked opened or closed to match the
 * filter's current choice. Choosing a tag shows the reset button, and resetting hides it and
 * restores the default name.
 */
using System;
using System.Collections.Generic;
using CL.UI.Filters;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public abstract class LaboratoryFilter : Filter<StudyTagsFilters, StudyTagData>, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Transform filterVariantsWindowParent;

        public abstract string GetFilterTag();

        /// <summary>
        /// Empty until CreateListOfFilterTags runs, so reading tags before then yields an empty
        /// list.
        /// </summary>
        private List<StudyTagData> listOfAllTags = new List<StudyTagData>();
        /// <summary>
        /// No-op defaults keep reset and pointer events harmless before InitEvents is called.
        /// </summary>
        private Action<LaboratoryFilter> OnFilterReset = _ => { };
        private Action<StudyTagsFilters> OnButtonEnter = _ => { };
        private Action OnButtonExit = () => { };

        public Transform GetVariantsWindowParent()
        {
            return filterVariantsWindowParent;
        }

        protected override void Awake()
        {
            base.Awake();
            // Existing listeners are removed so that the reset button only routes to the
            // OnFilterReset callback, passing this filter as the argument.
            resetButton.onClick.RemoveAllListeners();
            resetButton.onClick.AddListener(() => { OnFilterReset(this); });
        }

        public void InitEvents(Action<LaboratoryFilter> onFilterReset,
            Action<StudyTagsFilters> onButtonEnter, Action onButtonExit)
        {
            OnFilterReset = onFilterReset;
            OnButtonEnter = onButtonEnter;
            OnButtonExit = onButtonExit;
        }

        protected override void SetChosenData(StudyTagData data)
        {
            chosenData = (true, data);
            resetButton.gameObject.SetActive(true);
        }

        public override void ResetChosenData()
        {
            chosenData = GetEmptyData();
            resetButton.gameObject.SetActive(false);
            SetNewName(GetDefaultName());
        }

        protected override (bool, StudyTagData) GetEmptyData() =>
            (false, new StudyTagData(string.Empty, string.Empty, StudyTagsFilters.None));

        public void CreateListOfFilterTags()
        {
            listOfAllTags = BuildListOfTags();
        }

        protected abstract List<StudyTagData> BuildListOfTags();

        public List<StudyTagData> GetListOfTags()
        {
            // The same list instance is returned on every call, with its open states refreshed
            // first.
            SetOpenedStateToStudyTagIfNecessary();
            return listOfAllTags;
        }

        protected void SetOpenedStateToStudyTagIfNecessary()
        {
            foreach (StudyTagData tag in listOfAllTags)
            {
                // With a choice, only the tag whose Id equals the filter's Id is opened and the
                // rest are closed; with no choice, every tag is closed.
                if (Exist)
                {
                    if (tag.Id == Id)
                    {
                        tag.SetOpenedState();
                    }
                    else
                    {
                        tag.SetClosedState();
                    }
                }
                else
                {
                    tag.SetClosedState();
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Passes this filter's type so the listener knows which tag list to show.
            OnButtonEnter(GetTypeOfHolder());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnButtonExit();
        }
    }
}
