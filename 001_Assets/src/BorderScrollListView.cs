/*
 * Builds one bordered row per data element whenever DataElements is assigned, first destroying the
 * rows built by the previous assignment. The slider is shown only when there are more than four
 * rows. The base class's paging hooks (SetUp, Bind, OnSliderMoves) are empty here, so moving the
 * slider rebinds nothing, and Position only stores the value.
 */
using System.Collections.Generic;
using UnityEngine;

public class BorderScrollListView : ScrollListView
{
    [SerializeField] private GameObject noSoundSelected;
    private readonly List<MeasurementBorderGUI> taskBordersList = new List<MeasurementBorderGUI>();

    public List<MeasurementBorderGUI> TaskBordersList => taskBordersList;

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            // Old rows are destroyed and the list is cleared before the new value is stored, so
            // repeated assignments leave exactly one row per current element.
            if (TaskBordersList.Count != 0)
            {
                foreach (var child in TaskBordersList)
                {
                    Destroy(child.gameObject);
                }
                TaskBordersList.Clear();
            }

            _dataElements = value;

            foreach (var task in _dataElements)
            {
                var obj = Instantiate(taskTypePrefab, transform);
                TaskBordersList.Add(obj.GetComponent<MeasurementBorderGUI>());
                TaskBordersList[TaskBordersList.Count - 1].SetData(task);
            }

            // Five or more rows show the slider and reset its value to 1. Four or fewer hide it
            // and leave its value untouched.
            _slider.gameObject.SetActive(TaskBordersList.Count > 4);

            if (_slider.gameObject.activeSelf)
            {
                _slider.value = 1;
            }
        }
    }

    public void ShowNoSelectedWindow()
    {
        noSoundSelected.SetActive(true);
    }

    protected override void SetUp(int num = 0)
    {
        
    }

    public override void OnSliderMoves()
    {
       
    }

    public override int Position
    {
        get => _position;
        set => _position = value;
    }

    protected override void Bind(int pos)
    {
        
    }
}
