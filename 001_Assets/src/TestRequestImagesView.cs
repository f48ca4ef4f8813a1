/*
 * A list view of test picture slots. Each change to the data list rebinds every view and then
 * renumbers each view's image index to match its position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TestRequestImagesView : ListView
{
    public List<TestImageRequestGUI> ViewElementsDownCast
    {
        // A new list is built on each access; Cast throws if a view is not a TestImageRequestGUI.
        get { return ViewElements.Cast<TestImageRequestGUI>().ToList(); }
    }

    public override List<object> DataElements
    {
        get { return _dataElements; }
        set
        {
            // Remove, Add and Swap assign the same list back to trigger this rebind.
            _dataElements = value;
            SetUp();
        }
    }

    protected override void SetUp(int num = 0)
    {
        for (var i = 0; i < ViewElements.Count; i++)
        {
            // Views past the end of the data receive null, which clears them.
            ViewElements[i].SetData(_dataElements.Count > i ? _dataElements[i] : null);
        }
    }

    public void SetNewTestImage(int elementIndex, Sprite newSprite, string spriteId, bool isCustomImage)
    {
        ViewElementsDownCast[elementIndex].SetNewSprite(newSprite, spriteId, isCustomImage);
    }

    public void RemovePicture(int elementIndex)
    {
        _dataElements.RemoveAt(elementIndex);
        DataElements = _dataElements;
        UpdateElementsIndex();
    }

    public void AddPicture(TestImageRequestGUI.TestImageRequestData newElement)
    {
        _dataElements.Add(newElement);
        DataElements = _dataElements;
        UpdateElementsIndex();
    }

    public void SwapPicture(int firstIndex, int secondIndex)
    {
        _dataElements.SwapElements(firstIndex, secondIndex);
        DataElements = _dataElements;
        UpdateElementsIndex();
    }

    private void UpdateElementsIndex()
    {
        var imageViews = ViewElementsDownCast;
        // This needs at least as many views as data items. For example, removing index 1 of 4
        // leaves 3 items indexed 0, 1 and 2.
        for (var i = 0; i < _dataElements.Count; i++)
        {
            imageViews[i].SetImageIndex(i);
        }
    }

    public void CancleDrag()
    {
        ViewElementsDownCast.ForEach(element => element.ForceEndDrag());
    }
}
