/*
 * List of TagGUI slots filled from TagGUIData. Setting DataElements fills slots in data order.
 * Setting Predicate clears the slots and refills them with matching items only, showing each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomTagsView : FilteredListView<TagGUI.TagGUIData>
{
    /// <summary>
    /// Builds a new list on each access; Cast throws if a slot is not a TagGUI.
    /// </summary>
    public List<TagGUI> viewElementsDownCast => ViewElements.Cast<TagGUI>().ToList();
    
    public override Predicate<TagGUI.TagGUIData> Predicate
    {
        get => _predicate;
        set
        {
            _predicate = value;
            Filter();
        }
    }
    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;
            for (int i = 0; i < ViewElements.Count; i++)
            {
                ViewElements[i]
                    .SetData(i < _dataElements.Count ? _dataElements[i] : null);
            }
        }
    }

    protected override void Filter()
    {
        foreach (var element in ViewElements)
        {
            element.SetData(null);
        }

        // With no data or no predicate every slot stays empty.
        if (_dataElements is null || _predicate is null)
        {
            return;
        }

        // Matches are packed from slot 0 in data order, and the loop stops once every slot is
        // used. For example, with 3 slots and items 1, 2 and 4 of 5 matching, the slots hold items
        // 1, 2 and 4.
        int index = 0;
        for (int i = 0; i < _dataElements.Count; i++)
        {
            if (index >= ViewElements.Count)
            {
                break;
            }
            if (_predicate(_dataElements[i] as TagGUI.TagGUIData))
            {
                ViewElements[index].SetData(_dataElements[i]);
                (ViewElements[index] as TagGUI).ShowTag();
                index++;
            }
        }
    }

    public void ShowTagGUI(string tag)
    {
        var index = viewElementsDownCast.FindIndex((element) => element.TagGuiData?.Tag == tag);
        // Shows the tag only if a slot holds it and not every slot already has its window shown.
        if (index > -1 && viewElementsDownCast.Count(element => element.WindowShowed) < ViewElements.Count)
        {
            viewElementsDownCast[index].ShowTag();
        }
    }
}
