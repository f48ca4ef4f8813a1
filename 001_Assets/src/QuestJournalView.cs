/*
 * List view for the quest journal that grows its pool of row objects to fit the data and rebinds
 * every row on each assignment.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestJournalView : ListView
{
    [SerializeField] protected GameObject questInJournal;
    [SerializeField] protected GameObject parentTransform;

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;

			// The pool only grows. With 3 rows and 5 quests, 2 rows are instantiated; if 2 quests
			// are assigned later, rows 2 to 4 get null data.
			if (_dataElements.Count > ViewElements.Count)
            {
	            for (int i = ViewElements.Count; i < _dataElements.Count; i++)
	            {
		            GameObject go = Instantiate(questInJournal, parentTransform.transform);
		            ViewElements.Add(go.GetComponent<DataBinded>());
	            }
            }
            SetUp(0);
			ToMaxValue();
		}
    }

    protected override void SetUp(int num = 0)
    {
        for (int i = 0; i < ViewElements.Count; i++)
        {
	        ViewElements[i].SetData(_dataElements.Count > i ? _dataElements[i] : null);
        }
    }
}
