/*
 * Keeps a pool of teacher views in step with a data list. Assigning DataElements reuses existing
 * views, instantiates the prefab under the scroll content when more are needed, and binds surplus
 * views to null rather than destroying them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeachersListView : ListView
{
    [SerializeField]
    protected GameObject teacherView;
    [SerializeField]
    protected ScrollRect holder;
    [SerializeField]
    protected GameObject viewport;

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;
            SetUp();
        }
    }
    private void SetUp()
    {
        int needCount = _dataElements.Count;
        int elementsCount = viewElements.Count;
        // Runs to the larger count; for example, 2 items and 4 views bind views 0-1 and null views
        // 2-3, while 5 items and 3 views add two views.
        for (int i = 0; i < needCount || i < elementsCount; i++)
        {
            if (i >= elementsCount)
            {
                DataBinded newElement = GameObject.Instantiate(teacherView, holder.content).GetComponent<DataBinded>();
                viewElements.Add(newElement);
            }
            if (i >= needCount)
            {
                viewElements[i].SetData(null);
            }
            else
            {
                viewElements[i].SetData(_dataElements[i]);
            }
        }
    }
    public void RemoveElement(TeacherData teacherData)
    {
        if (_dataElements == null)
        {
            Debug.LogError("_dataElements == null. Remove teacher. Teacher: " + teacherData.Email);
            return;
        }
        // An index found among the views is used on the data list, relying on view i holding item
        // i as SetUp binds them.
        int index = viewElements.FindIndex(teacher => (teacher as TeacherGui).teacherData.Equals(teacherData));
        if (index > -1)
        {
            _dataElements.RemoveAt(index);
        }
        UpdateList();
    }

    public void UpdateList()
    {
        DataElements = _dataElements;
    }
    public void ShowViewport(bool state)
    {
        viewport.SetActive(state);
    }
}
