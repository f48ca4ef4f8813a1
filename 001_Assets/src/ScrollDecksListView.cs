/*
 * Shows one deck selector per tag that has facts, and rebuilds every selector each time the data
 * list is assigned. The slider and binding overrides are empty, and Position only stores its
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollDecksListView : ListView
{
    [SerializeField] protected GameObject taskPrefab;

    public readonly List<DeckSelector> deckSelectorsList = new List<DeckSelector>();

    public override List<object> DataElements
    { 
        get => _dataElements;
        set 
        {
#region Уничтожение прошлых элементов
            if (deckSelectorsList.Count != 0)
            {
                foreach (DeckSelector deckSelector in deckSelectorsList)
                {
                    Destroy(deckSelector.gameObject);
                }
                deckSelectorsList.Clear();
            }
#endregion

            _dataElements = value;

            // The foreach casts each element to string, so a non-string element throws. Tags
            // without facts get no selector, so there can be fewer selectors than data elements.
            foreach (string targetTag in _dataElements)
            {
                if (FactsController.Instance.HasFactsByTag(targetTag))
                {
                    GameObject taskInstance = Instantiate(taskPrefab, transform);
                    deckSelectorsList.Add(taskInstance.GetComponent<DeckSelector>());
                    deckSelectorsList[deckSelectorsList.Count - 1].SetData(targetTag);
                }
            }
            ToZero();
        }
    }

    protected override void SetUp(int num = 0) { }

    public override void OnSliderMoves() { }

    public override int Position    
    {
        get=> _position; 
        set => _position = value; 
    }

    protected override void Bind(int pos)
    {}

    public void UpdateList()
    {
        // Reassigning the same list runs the setter again, which destroys and recreates every
        // selector.
        DataElements = DataElements;
    }

    public void UnSelectAll()
    {
        foreach (DeckSelector deckSelector in deckSelectorsList)
        {
            deckSelector.Select(false);
        }
    }
}
