/*
 * Runs a row of filter buttons that share one popup listing the variants for whichever filter is
 * open. Awake hands the popup a rect provider, has the subclass build the buttons and wires each
 * button's reset, open, close and update events. Opening a filter goes through FilterAndFillList:
 * the subclass loads that type's variants, the search filter narrows them and the subclass pushes
 * them to its view. Choosing a variant marks it opened and the rest closed and sets it on the
 * button of the same type. The popup then either closes or opens the next button in list order.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.UI.Filters;
using CL.UI.UIMechanics;
using UnityEngine;

namespace CL.Tags
{
	/// <summary>
	/// U is the button, T the filter-type enum and D the variant data; a subclass supplies the
	/// buttons and the variants for each type.
	/// </summary>
	public abstract class FilterManager<U, T, D> : MonoBehaviour
		where U : FilterButton<T, D>
		where T : Enum
		where D : DataWithFilterType<T>
	{
		[SerializeField]
		protected SearchFilter<D> searchTagsFilter;
		[SerializeField]
		protected RectTransform filterVariantsWindowRect;
		[SerializeField]
		protected PopupWindow filterVariantsPopWindow;
		/// <summary>
		/// Button list built by the subclass in BuildFiltersList; its order drives
		/// AutoOpenNextFilter.
		/// </summary>
		protected List<U> filters = new List<U>();
		/// <summary>
		/// Variants shown in the popup, refilled for a type and then narrowed by the search filter.
		/// </summary>
		protected List<D> activeFilterVariantsList = new List<D>();
		/// <summary>
		/// Type last filled into the popup; default(T) until the first fill.
		/// </summary>
		private T currentChosenFilterType;
		/// <summary>
		/// Starts as a no-op so OnFilterReset can always invoke it.
		/// </summary>
		private Action onSomeFilterReseted = () => { };

		private const string EVENT_LOCATION = "FilterManager";

		protected abstract void BuildFiltersList();

		protected abstract void UpdateTagsList();

		protected abstract void UpdateActiveFilterVariantsListByFilterType(T filterType);

		protected abstract U GetFilterButtonByFilterType(T filterType);

		protected virtual void Awake()
		{
			// The rect provider is set before the filters list exists; it reads filters only when
			// the popup calls it.
			filterVariantsPopWindow.InitGetExtraWindowParticipantsRectsFunc(GetExtraWindowParticipantsRects);
			BuildFiltersList();
			SubscribeToFilters();
		}

		private void SubscribeToFilters()
		{
			foreach (var filter in filters)
			{
				filter.InitEvents(OnFilterReset, FillListAndTurnOnWindow, TurnOffWindow, UpdateStateOfWindow);
			}
		}

		private void OnDisable()
		{
			filterVariantsPopWindow.TurnOffWindow();
		}

		public void SetOnFilterResetedAction(Action onSomeFilterReseted)
		{
			this.onSomeFilterReseted = onSomeFilterReseted;
		}

		private void UpdateStateOfWindow(T type)
		{
			// Refills the list only when the popup reports true from its own state update.
			if (filterVariantsPopWindow.UpdateStateOfWindow())
			{
				FilterAndFillList(type);
			}
		}

		private void FillListAndTurnOnWindow(T type)
		{
			FilterAndFillList(type);
			filterVariantsPopWindow.TurnOnWindow();
		}

		private void TurnOffWindow()
		{
			filterVariantsPopWindow.TurnOffWindow();
		}

		public void ChooseTagAndOpenNextFilter(D data)
		{
			ChooseTagWithGUIUpdate(data);
			AutoOpenNextFilter(data.Id);
		}

		public void ChooseTagAndCloseFilterWindow(D data)
		{
			ChooseTagWithGUIUpdate(data);
			TurnOffWindow();
		}

		private void ChooseTagWithGUIUpdate(D data)
		{
			ChooseTag(data);
			UpdateTagsList();
		}

		private void ChooseTag(D data)
		{
			SendEvent(UserEventType.EventType.ChooseSearchingFilter,
				$"Choose filter {data.FilterType} with label {data.Label}");
			UpdateTagStatesInActiveTagList(data);
			// Equals is used because == is not defined for a generic T constrained only to Enum;
			// the button of the data's type takes the choice.
			filters.Find(filter => filter.GetTypeOfHolder().Equals(data.FilterType)).ChooseDataAndSetNewName(data);
		}

		private void AutoOpenNextFilter(string currentFilterId)
		{
			// Finds the button whose Id equals the chosen variant's Id and opens the following
			// one: with three filters, index 0 opens index 1, while the last index or -1 opens
			// nothing.
			int currentFilterIndex = filters.FindIndex(filter => filter.Id == currentFilterId);
			if (currentFilterIndex >= 0 && currentFilterIndex < filters.Count - 1)
			{
				currentFilterIndex++;
				U nextFilter = filters[currentFilterIndex];
				// Search text is reset before the next list is built.
				searchTagsFilter.Reset();
				FillListAndTurnOnWindow(nextFilter.GetTypeOfHolder());
			}
		}

		public void UpdateOpenedFilterTagList()
		{
			FilterAndFillList(currentChosenFilterType);
		}

		private void FilterAndFillList(T filterType)
		{
			// Stored first so UpdateOpenedFilterTagList and GetExtraWindowParticipantsRects use
			// this type later.
			currentChosenFilterType = filterType;
			UpdateActiveFilterVariantsListByFilterType(filterType);
			UpdateActiveFilterVariantsListBySearch();
			UpdateTagsList();
		}

		private void UpdateActiveFilterVariantsListBySearch()
		{
			activeFilterVariantsList = searchTagsFilter.GetDataFilteredBySearch(activeFilterVariantsList);
		}

		protected void SetNewParentToFilterVariantsWindow(U filterButton)
		{
			Debug.Log("Set new parent to filter variants window");
			filterVariantsWindowRect.transform.SetParent(filterButton.GetPopupWindowPlaceForSpawn());
			// Zeroes the horizontal offsets against the new parent after reparenting.
			filterVariantsWindowRect.offsetMax = new Vector2(0, filterVariantsWindowRect.offsetMax.y);
			filterVariantsWindowRect.offsetMin = new Vector2(0, filterVariantsWindowRect.offsetMax.y);
		}

		private List<RectTransform> GetExtraWindowParticipantsRects()
		{
			// Passed to the popup in Awake; returns the rect of the button for the type last
			// shown.
			return new List<RectTransform> { GetFilterButtonByFilterType(currentChosenFilterType).GetRectTransform() };
		}

		public virtual void ResetAllFilters()
		{
			SendEvent(UserEventType.EventType.ResetFilter, $"Reset all filters");
			foreach (var filter in filters)
			{
				filter.ResetChosenData();
			}
			UpdateTagsList();
		}

		private void OnFilterReset(FilterButton<T, D> resetedFilterButton)
		{
			// The button's list is rebuilt and its tag closed while the button still holds its Id;
			// ResetChosenData runs only afterwards.
			searchTagsFilter.Reset();
			FillListAndTurnOnWindow(resetedFilterButton.GetTypeOfHolder());
			FindResetedTagAndSetClosedStateInActiveTagList(resetedFilterButton);
			resetedFilterButton.ResetChosenData();
			UpdateTagsList();
			onSomeFilterReseted.Invoke();
		}

		public List<string> GetAllChosenFiltersIDs()
		{
			List<string> chosenIDs = new List<string>();
			foreach (var filter in filters)
			{
				// Only buttons with a chosen value contribute, in list order.
				if (filter.Exist)
				{
					chosenIDs.Add(filter.Id);
				}
			}
			return chosenIDs;
		}

		private void UpdateTagStatesInActiveTagList(D data)
		{
			foreach (var tag in activeFilterVariantsList)
			{
				// Every variant whose Id equals the chosen Id is opened; all others are closed.
				if (tag.Id == data.Id)
				{
					tag.SetOpenedState();
				}
				else
				{
					tag.SetClosedState();
				}
			}
		}

		private void FindResetedTagAndSetClosedStateInActiveTagList(FilterButton<T, D> resetedFilterButton)
		{
			// Skipped when the list is empty.
			if (activeFilterVariantsList.Count > 0)
			{
				activeFilterVariantsList.Find(activeTag => activeTag.Id == resetedFilterButton.Id).SetClosedState();
			}
		}

		private void SendEvent(UserEventType.EventType eventType, string details)
		{
			EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
		}
	}
}
