/*
 * Shows a level's collectable items as a carousel with one entry visible at a time.
 * SetDataElements turns MongoDbData records into ItemCollectData, taking the collected count from
 * the level's saved progress and the available count from each record's version. Assigning
 * DataElements destroys the old entries, instantiates one prefab per record and shows only the
 * first. NextItem and PrevItem step through the entries by toggling GameObject activity and wrap
 * at both ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Naurasha;

public class CollectItemMapView : ScrollTaskListView
{
    [SerializeField]
    private GameObject prevButton;
    [SerializeField]
    private GameObject nextButton;
    [SerializeField]
    private GameObject emptyItems;
    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            if (viewElements.Count != 0)
            {
                foreach (var item in viewElements)
                {
                    Destroy(item.gameObject);
                }
                viewElements.Clear();
            }

            _dataElements = value;
            foreach (var item in _dataElements)
            {
                ItemCollectMapGUI itemCollectMapGUI = Instantiate(taskPrefab, transform).GetComponent<ItemCollectMapGUI>();
                itemCollectMapGUI.SetData(item);
                viewElements.Add(itemCollectMapGUI);
            }
            SetUpStartItem();
        }
    }

    public void SetDataElements(List<MongoDbData> data,string levelId)
    {
        // The paging buttons appear only for two or more records, so paging only happens on lists
        // with at least two entries.
        prevButton.SetActive(data.Count > 1);
        nextButton.SetActive(data.Count > 1);
        // With no records the empty placeholder is shown, and the existing entries are left as
        // they are.
        if(data.Count == 0)
        {
            emptyItems.SetActive(true);
            return;
        }
        // A record that is missing from the saved progress counts as 0 collected.
        DataElements = data.Select(item => new ItemCollectMapGUI.ItemCollectData
        {
            idImage = item._id,
            collectedCountItem = SaveController.Instance.LevelProgress(levelId).itemsAtLevel.Exists(_item => _item._id == item._id) ? 
                SaveController.Instance.LevelProgress(levelId).itemsAtLevel.Find(_item => _item._id == item._id).version : 0,
            availableCountItem = item.version
        })
            .Cast<object>().ToList();

    }

    private void SetUpStartItem()
    {
        foreach (var item in viewElements)
        {
            item.GetComponent<Window>().Hide();
        }
        viewElements[0].GetComponent<Window>().Show();
    }

    public void NextItem()
    {
        // The current entry is the first active one. At the last index the step wraps to the first
        // inactive entry: with 3 entries and index 2 active, the next is 0.
        int prevIndex = viewElements.FindIndex(element => element.gameObject.activeSelf);
        int nextIndex = (viewElements.FindIndex(element => element.gameObject.activeSelf)) + 1 >= viewElements.Count ?
                              viewElements.FindIndex(element => !element.gameObject.activeSelf) :
                              (viewElements.FindIndex(element => element.gameObject.activeSelf)) + 1;
        viewElements[nextIndex].gameObject.SetActive(true);
        viewElements[prevIndex].gameObject.SetActive(false);
    }

    public void PrevItem()
    {
        int prevIndex = viewElements.FindIndex(element => element.gameObject.activeSelf);
        // Mirror of NextItem: from index 0 it wraps to the last inactive entry, which is index 2
        // of 3.
        int nextIndex = (viewElements.FindIndex(element => element.gameObject.activeSelf)) - 1 < 0 ?
                              viewElements.FindLastIndex(element => !element.gameObject.activeSelf) :
                              (viewElements.FindIndex(element => element.gameObject.activeSelf)) - 1;
        viewElements[nextIndex].gameObject.SetActive(true);
        viewElements[prevIndex].gameObject.SetActive(false);
    }

}
