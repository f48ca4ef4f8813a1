/*
 * Shows quest-practice facts in pages. SetFacts stores containers that pair each fact with its
 * lesson position and viewed flag, and feeds their data to DataElements, which recomputes the page
 * count and lays out page 0. Each page fills the slots in order, finds the container for each item
 * by id and sets its position and hidden-deck state; slots past the end are cleared. A click on an
 * element marks its container viewed, and paging wraps around in both directions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class QuestPracticePleerLessonView : CardsAppPleerLessonView
{
	/// <summary>
	/// One fact with its lesson index; IsViewed is the only field that changes, set on click.
	/// </summary>
	public class ContentContainer
	{
		public readonly SerializablePicturesData Data;

		public readonly int PositionInLesson;

		public bool IsViewed;

		public ContentContainer(SerializablePicturesData data, int position, bool isViewed = false)
		{
			Data = data;
			PositionInLesson = position;
			IsViewed = isViewed;
		}
	}

	private ContentContainer[] factsContainer;

	public override System.Collections.Generic.List<object> DataElements
	{
		get
		{
			return _dataElements;
		}
		set
		{
			_dataElements = value;
			// Rounds up: 7 items over 3 slots give 3 pages.
			TotalPages = Mathf.CeilToInt((float)value.Count / viewElements.Count);
			SetUp();
		}
	}

	public void SetFacts(ContentContainer[] facts)
	{
		factsContainer = facts;
		DataElements = factsContainer.Select<ContentContainer, object>((ContentContainer container) => container.Data).ToList();
	}

	protected override void Awake()
	{
		base.Awake();
		SubscribeOnClickElement();
	}

	private void SubscribeOnClickElement()
	{
		// Subscribes once in Awake; every view element is expected to be a
		// QuestPracticeLessonElementGUI.
		ViewElements.ForEach(delegate(DataBinded element)
		{
			(element as QuestPracticeLessonElementGUI).OnClickEvent.AddListener(delegate(string id)
			{
				factsContainer.First((ContentContainer container) => container.Data._id == id).IsViewed = true;
			});
		});
	}

	protected override void SetUp(int page = 0)
	{
		SetCurrentPage(page);
		ShowBrowsingButtons();
		// First data index of the page: page 2 with 3 slots starts at item 6.
		int dataIndex = page * viewElements.Count;
		for (int i = 0; i < viewElements.Count; i++)
		{
			QuestPracticeLessonElementGUI questPracticeLessonElementGUI = viewElements[i] as QuestPracticeLessonElementGUI;
			if (_dataElements.Count <= dataIndex)
			{
				questPracticeLessonElementGUI.SetData(null);
			}
			else
			{
				object elementData = _dataElements[dataIndex];
				string elementID = (elementData as SerializablePicturesData)._id;
				ContentContainer contentContainer = factsContainer.First((ContentContainer container) => container.Data._id == elementID);
				questPracticeLessonElementGUI.SetData(elementData);
				questPracticeLessonElementGUI.SetPositionElement(contentContainer.PositionInLesson);
				questPracticeLessonElementGUI.SetHiddenDeckState(contentContainer.IsViewed);
			}
			dataIndex++;
		}
	}

	protected override void ShowBrowsingButtons()
	{
		frameBackground.SetActive(TotalPages > 1);
	}

	protected override void SetCurrentPage(int num = 0)
	{
		// -1 becomes 0, and a page past the end becomes the last page.
		if (num == -1)
		{
			num = 0;
		}
		if (num + 1 > TotalPages)
		{
			num = TotalPages - 1;
		}
		currentPage = num;
		// On page 0 of 3 the labels read "3 <<", "1", "2"; on the last page they read "2", "3",
		// ">> 1", which shows the wrap.
		string numberPageBack = ((currentPage > 0) ? num.ToString() : (TotalPages.ToString() + " <<"));
		string thisPage = (num + 1).ToString();
		string numberPageForward = ((currentPage + 1 != TotalPages) ? (num + 2).ToString() : ">> 1");
		pagesController.ChangePage(numberPageBack, thisPage, numberPageForward);
	}

	public override void NextPage()
	{
		// From the last page this wraps to page 0.
		GoToPage((currentPage + 1 < TotalPages) ? (currentPage + 1) : 0);
	}

	public override void PrevPage()
	{
		// From page 0 this wraps to the last page.
		GoToPage((currentPage - 1 >= 0) ? (currentPage - 1) : (TotalPages - 1));
	}
}
