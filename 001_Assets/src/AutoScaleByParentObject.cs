/*
 * Once at startup, rescales this element's RectTransform size by the ratio of a parent object's
 * width to a designed width. The coroutine caches both transforms, then waits for the end of the
 * frame before reading the parent's rect.
 */
using System.Collections;
using UnityEngine;

public class AutoScaleByParentObject : MonoBehaviour
{
    [SerializeField] private float designedParentWidthSize;
    [SerializeField] private float designedParentHeightSize;

    [SerializeField] private GameObject scalableParentObj;
    private RectTransform rectTransform;
    private RectTransform parentRectTransform;

    private void Start()
    {
        StartCoroutine(StartResize());
    }


    private IEnumerator StartResize()
    {
        Init();
        yield return new WaitForEndOfFrame();
        Resize();
    }

    private void Init()
    {
        rectTransform = GetComponent<RectTransform>();
        parentRectTransform = (RectTransform)scalableParentObj.transform;
    }

    private void Resize()
    {
        // Both axes use the width ratio: a parent 540 wide with a designed width of 1080 turns
        // 200×100 into 100×50.
        var widthScaleFactor = parentRectTransform.rect.width / designedParentWidthSize;
        rectTransform.sizeDelta *= widthScaleFactor;   
    }
}
