/*
 * Switches the calendar panel between its normal layout and a wider end-time layout.
 * GetCalendarEnvironmentData must run first: it records the current size, position and font size
 * of the save button, time background and date background. PrepareCalendarPanelByMode in end-time
 * mode then applies fixed target values and shows the endless-time button.
 * PrepareToHideCalendarPanel puts the recorded values back. All the arrays share one index order.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalendarPanelPreparator : MonoBehaviour
{
	[SerializeField]
	GameObject saveEndlessTimeButton;
	[SerializeField]
	GameObject saveTimeButton;
	[SerializeField]
	Text saveTimeButtonText;
	[SerializeField]
	Image setTimeBackImage;
	[SerializeField]
	Image setDateBackImage;

	RectTransform[] rectTransforms;
	/// <summary>
	/// Each entry pairs by index with rectTransforms and targetPositions.
	/// </summary>
	Vector2[] targetSizes = new[]
	{
		new Vector2(1050f, 220f), //saveButton
		new Vector2(600f, 185f),  //setTimeImage
		new Vector2(600f, 185f)   //setDateImage
	};
	Vector2[] targetPositions = new[]
	{
		new Vector2(657f, 198f), //saveButton
		new Vector2(-455f, 200f),  //setTimeImage
		new Vector2(-1110f, 200f)   //setDateImage
	};
	int targetFontSize = 100;

	Vector2[] initialSizes;
	Vector2[] initialPositions;
	int initialFontSize;

	/// <summary>
	/// Calling this again makes whatever layout is current the one later restored.
	/// </summary>
	public void GetCalendarEnvironmentData()
	{
		rectTransforms = new RectTransform[]
		{
			saveTimeButton.GetComponent<RectTransform>(),
			setTimeBackImage.GetComponent<RectTransform>(),
			setDateBackImage.GetComponent<RectTransform>()
		};
		initialSizes = new Vector2[rectTransforms.Length];
		initialPositions = new Vector2[rectTransforms.Length];
		for (int i = 0; i < rectTransforms.Length; i++)
		{
			initialSizes[i] = rectTransforms[i].sizeDelta;
			initialPositions[i] = rectTransforms[i].anchoredPosition;
		}

		initialFontSize = saveTimeButtonText.fontSize;
	}

	public void PrepareCalendarPanelByMode(bool isEndTimeMode)
	{
		// Here isEndTimeMode is false, so the endless button is hidden and the layout is left as
		// it is.
		if (!isEndTimeMode)
		{
			saveEndlessTimeButton.SetActive(isEndTimeMode);
			saveTimeButton.SetActive(true);

			return;
		}

		// For example, the save button becomes 1050 by 220 at position (657, 198).
		for (int i = 0; i < rectTransforms.Length; i++)
		{
			rectTransforms[i].sizeDelta = targetSizes[i];
			rectTransforms[i].anchoredPosition = targetPositions[i];
		}
	
		saveTimeButtonText.fontSize = targetFontSize;

		saveEndlessTimeButton.SetActive(isEndTimeMode);
		saveTimeButton.SetActive(true);
	}

	public void PrepareToHideCalendarPanel()
	{
		// Only layout and font size are restored; which buttons are active is not changed.
		for(int i = 0; i < rectTransforms.Length; i++)
		{
			rectTransforms[i].sizeDelta = initialSizes[i];
			rectTransforms[i].anchoredPosition = initialPositions[i];
		}
		saveTimeButtonText.fontSize = initialFontSize;
	}
}
