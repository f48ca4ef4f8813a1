using UnityEngine;

/// <summary>
/// Represents a view of flexible size that displays S3 images in a scrollable list.
/// </summary>
public class S3ImagesView : FlexibleSizeDataView<S3ImageGUIData, S3ImageGUI>
{
    /// <summary>
    /// This method sets up the view of items in the scroll view and scrolls to the end.
    /// </summary>
    public override void SetUpView()
    {
        base.SetUpView();
        // The scroll moves to the end after the base layout, so the newest items are in view.
        scrollElement.GoToEnd();
    }
}
