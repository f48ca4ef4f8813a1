/*
 * Drop slot for the vertical sequence test. The dragged button, or on click the active vertical
 * button, is recorded in the active test at placePosition. The answer is then checked with the
 * draggable button, and the drag index is reset to -1.
 */
using UnityEngine.EventSystems;

public class VerticalPlaceForDropTestButton : PlaceForDropTestButton
{
	public override void OnDrop(PointerEventData eventData)
	{
		if (eventData.pointerDrag != null)
		{
			// The id comes from the dragged object's IdDragObject component.
			TestController.Instance.ActiveTest.AddSequenceSelectedImage(eventData.pointerDrag.GetComponent<IdDragObject>().Id, placePosition);
			TestView.Instance.CheckCorrectSequenceAnswer(TestView.Instance.GetDraggableVerticalSequenceTestButton, this, TestController.Instance.UnConditionalCheckAnswers());
			TestView.Instance.SetDraggableElementIndex(-1);
		}
	}

    public override void OnClick()
    {
        var testButton = TestView.Instance.GetActiveVerticalSequenceTestButton;

        if (testButton == null)
        {
            return;
        }
        TestController.Instance.ActiveTest.AddSequenceSelectedImage(testButton.id, placePosition);
        TestView.Instance.CheckCorrectSequenceAnswer(TestView.Instance.GetDraggableVerticalSequenceTestButton, this, TestController.Instance.UnConditionalCheckAnswers());
        TestView.Instance.SetDraggableElementIndex(-1);
    }
}
