/*
 * Tag list that grows to fit its data. Existing slots are reused, and extra TagGUI instances are
 * created under contentForTags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomTagsViewSaveLesson : CustomTagsView
{
    [SerializeField] protected TagGUI tagGUIPrefab;
    [SerializeField] protected Transform contentForTags;
    
    public override List<object> DataElements 
    { 
        get => _dataElements;
        set
        {
            _dataElements = value;
            UpdateViewElements();
        }
    }

    private void UpdateViewElements()
    {
        // Clears every slot first, so slots past the new data stay empty; slots are never removed.
        ViewElements.ForEach(element => element.SetData(null));
        
        for (int i = 0; i < _dataElements.Count; i++)
        {
            if (i < ViewElements.Count)
            {
                ViewElements[i].SetData(_dataElements[i]);
            }
            else
            {
                // For example, 2 slots and 4 items create Tag_3 and Tag_4 from the prefab.
                ViewElements.Add(CreateTag(i, _dataElements[i]));
            }
        }
    }
    private TagGUI CreateTag(int index, object data)
    {
        var tagGUI = Instantiate(tagGUIPrefab, contentForTags);
        tagGUI.SetData(data);
        tagGUI.name = $"Tag_{index+1}";
        return tagGUI;
    }
}
