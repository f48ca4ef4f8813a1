/*
 * Binds deck data onto a fixed set of view elements and gives null to any slot past the end of the
 * data. Each bound DeckInAllContent is kept in allDecks so that UnSelectAll can clear the
 * selection on all of them at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllDecksView : ListView
{
    #region DataBinded

    public override List<object> DataElements
    {
        get { return _dataElements; }
        // Each assignment rebinds every view element at once by calling SetUp.
        set { _dataElements = value; SetUp(); }
    }

    #endregion

    public List<DeckInAllContent> allDecks = new List<DeckInAllContent>();

    protected override void SetUp(int num = 0)
    {
        for (var i = 0; i < ViewElements.Count; i++)
        {
            // Only slots that have a matching data item are recorded in allDecks, so UnSelectAll
            // never touches the empty ones.
            if (_dataElements.Count > i)
            {
                var deck = ViewElements[i] as DeckInAllContent;
                ViewElements[i].SetData(_dataElements[i]);
                allDecks.Add(deck);
            }
            else
            {
                ViewElements[i].SetData(null);
            }
        }
    }

    public void UnSelectAll()
    {
        foreach (var deck in allDecks)
        {
            deck.Select(false);
        }
    }

    public void SetSliderPosition(float value)
    {
        _slider.value = value;
    }
}
