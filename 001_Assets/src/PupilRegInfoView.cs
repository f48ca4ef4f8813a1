/*
 * Shows string search results in fixed view slots inside a window that can be shown or hidden.
 * Assigning DataElements applies the optional filter and refills the slots, giving null to slots
 * beyond the result count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PupilRegInfoView : ListView
{
    [SerializeField] private GameObject window;
    public List<string> CurrentInfos => DataElements?.Cast<string>().ToList();
    public System.Predicate<string> filter;

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;
            SetUp();
        }
    }

    protected override void SetUp(int num = 0)
    {
        Filter();
        for (int i = 0; i < ViewElements.Count; i++)
        {
            ViewElements[i].SetData(_dataElements.Count > i ? _dataElements[i] : null);
        }
    }

    private void Filter()
    {
        if (filter == null) return;
        // Replaces the stored list with the filtered one, so DataElements and CurrentInfos return
        // only the entries that pass the filter.
        _dataElements = _dataElements.Where(element => filter(element as string)).ToList();
    }

    public void ShowRegInfoWindow()
    {
        window.SetActive(true);
    }

    public void HideRegInfoWindow()
    {
        window.SetActive(false);
    }
}
