/*
 * Tells a double click from a single click: a second click within 0.3 s calls AddToLesson on the
 * sibling IQuickAddToLesson. A lone click, or leaving the object after one click, calls
 * NotAddToLesson. Without such a sibling the component disables itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class QuickAddToLesson : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerExitHandler
{
	private float clickTime;

	private short clickCount;

	private const float CLICK_DELAY = 0.3f;

	private IQuickAddToLesson quickAddToLesson;

	private void Start()
	{
		GetLessonElement();
	}

	private void GetLessonElement()
	{
		quickAddToLesson = GetComponent<IQuickAddToLesson>();
		if (quickAddToLesson == null)
		{
			base.enabled = false;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		AudioManager.ClickSound();
		clickCount++;
		if (clickCount == 1)
		{
			clickTime = 0f;
			clickTime = Time.time;
			// Started by name so it can be stopped by name; if it finishes its 0.3 s real-time
			// wait, the click counts as single.
			StartCoroutine("DelayClickFact");
		}
		if (clickCount > 1 && Time.time - clickTime < CLICK_DELAY)
		{
			ClearClickedVars();
			// Stops the pending single-click action so that only AddToLesson runs.
			StopCoroutine("DelayClickFact");
			quickAddToLesson.AddToLesson();
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Leaving after one click settles it at once as a single click.
		if (clickCount == 1)
		{
			StopCoroutine("DelayClickFact");
			quickAddToLesson.NotAddToLesson();
		}
		ClearClickedVars();
	}

	private IEnumerator DelayClickFact()
	{
		yield return new CustomWaitForSecondsRealtime(CLICK_DELAY);
		ClearClickedVars();
		quickAddToLesson.NotAddToLesson();
	}

	private void ClearClickedVars()
	{
		clickCount = 0;
		clickTime = 0f;
	}
}
