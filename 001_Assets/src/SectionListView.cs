/*
 * Binds a long data list to pooled view elements, filling only a window of minPullLoadObjects
 * items and giving the rest null data. Assigning data grows the pool when needed, shows the first
 * window and moves the slider to its maximum. The slider is shown only above
 * minCountObjsSliderShow items. Each slider move restarts a 0.1 second delay, after which the
 * window is recomputed from the slider value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SectionListView : ListView
{
    [SerializeField] protected GameObject prefab;
    [SerializeField] protected GameObject parentTransform;
    [SerializeField] protected int minPullLoadObjects = 10;
    [SerializeField] protected int minCountObjsSliderShow = 5;

    public override List<object> DataElements
    {
        get => _dataElements;

        set
        {
            _dataElements = value;

            StopAllCoroutines();

            if (_dataElements.Count > ViewElements.Count)
            {
                for (int i = ViewElements.Count; i < _dataElements.Count; i++)
                {
                    GameObject viewElementObj = Instantiate(prefab, parentTransform.transform);
                    ViewElements.Add(viewElementObj.GetComponent<DataBinded>());
                }
            }

            SetUp(0);
            ToMaxValue();
            ShowSlider();
        }
    
    }

    protected override void SetUp(int num = 0)
    {        
        // Clears every pooled element first, including extras left over from a longer earlier
        // list, which the loops below don't reach.
        foreach (DataBinded data in ViewElements)
        {
            data.SetData(null);
        }

        int pullCount = num + minPullLoadObjects;
        pullCount = pullCount > _dataElements.Count ? _dataElements.Count : pullCount;

        for (int i = 0; i < num; i++)
        {
            ViewElements[i].SetNullData();
        }

        for (int i = num; i < pullCount; i++)
        {
            ViewElements[i].SetData(_dataElements[i]);
        }

        for (int i = pullCount; i < _dataElements.Count; i++)
        {
            ViewElements[i].SetNullData();
        }
    }




    public override void OnSliderMoves()
    {
        StopCoroutine("DelaySetUp");
        if (_slider.gameObject.activeSelf)
        {
            StartCoroutine("DelaySetUp");
        }
    }

    private IEnumerator DelaySetUp()
    {
        yield return new WaitForSecondsRealtime(0.1f);

        //amount of hidden in upper part of list
        float reversPosition = 1 - _slider.value;
        // Equals (1 - value) * (Count - minPullLoadObjects). For example, value 0.25, 50 items and
        // a window of 10 give 0.75 * 40 = 30, so items 30 to 39 are bound.
        int hiddenCount = (int)(reversPosition * _dataElements.Count - minPullLoadObjects * (reversPosition));
        SetUp(hiddenCount >= 0 ? hiddenCount : 0);
    }

    private void ShowSlider()
    {
        _slider.gameObject.SetActive(_dataElements.Count > minCountObjsSliderShow);
    }
}
