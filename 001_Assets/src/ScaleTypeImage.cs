/*
 * Makes a UI image grow while hovered and shrink back afterwards, and toggles it on click between
 * its original size and position and filling TaskEditor's second window. Awake records the
 * starting size and position that later restores use. The hover coroutines hand a condition and a
 * per-frame scale step of Time.deltaTime times scaleSpeed to CustomWaitForBoolean.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScaleTypeImage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] GameObject fullScreenImage;
    [Range(1f, 100f), SerializeField] float sizeScaleTarget = 1.2f;
    [Range(1f, 1000f), SerializeField] float scaleSpeed = 1f;
    float startSizeX, startSizeY;

    /// <summary>
    /// Set in Awake, so it points at the most recently awakened image.
    /// </summary>
    public static ScaleTypeImage Instance { get; private set; }
    Vector3 startPosition;

    /// <summary>
    /// True while the image is expanded; it blocks the shrink on pointer exit.
    /// </summary>
    public bool _clicked;

    RectTransform rect;


    void Awake()
    {
        Instance = this;
        rect = (RectTransform)gameObject.transform;
        startSizeX = rect.sizeDelta.x;
        startSizeY = rect.sizeDelta.y;
        startPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, rect.localPosition.z);
    }

    public void OnClick()
    {
        if (!_clicked)
        {
            // Expanding resets scale to 1, centres the image and copies the second window's size,
            // so a hover enlargement doesn't add to it.
            rect.localScale = new Vector3(1f, 1f);
            rect.localPosition = Vector3.zero;
            rect.sizeDelta = new Vector2(((RectTransform)TaskEditor.Instance.SecondWindowTransform).sizeDelta.x, ((RectTransform)TaskEditor.Instance.SecondWindowTransform).sizeDelta.y);
            _clicked = true;
        }
        else
        {
            // Collapsing restores the recorded position and size but leaves the current scale as
            // it is.
            rect.localPosition = startPosition;
            rect.sizeDelta = new Vector2(startSizeX, startSizeY);
            _clicked = false;
        }
    }

    public void ShowFullScreenImage()
    {
        fullScreenImage.SetActive(true);
    }

    public void CloseFullScreenImage()
    {
        fullScreenImage.SetActive(false);
    }

    IEnumerator OnPointerEnterClick()
    {
        yield return new CustomWaitForBoolean(() => rect.localScale.x <= sizeScaleTarget, null,
               () => { rect.localScale = new Vector3(rect.localScale.x + Time.deltaTime * scaleSpeed, rect.localScale.y + Time.deltaTime * scaleSpeed); });
    }

    IEnumerator OnPointerEx()
    {
        yield return new CustomWaitForBoolean(() => rect.localScale.x > 1f, null, 
            () => { rect.localScale = new Vector3(rect.localScale.x - Time.deltaTime * scaleSpeed, rect.localScale.y - Time.deltaTime * scaleSpeed); });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Stopping all coroutines first means the grow and shrink steps never run together.
        StopAllCoroutines();
        StartCoroutine(nameof(OnPointerEnterClick));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        // While expanded, leaving stops any growth but doesn't shrink the image back.
        if(_clicked)
            return;

        StartCoroutine(nameof(OnPointerEx));
    }

    /// <summary>
    /// Restores the original size and position only when the image is wider than at start, as after
    /// an expanding click.
    /// </summary>
    public void ChangeScaleTypeImage()
    {
        if (rect.sizeDelta.x > startSizeX)
        {
            rect.sizeDelta = new Vector2(startSizeX, startSizeY);
            rect.localPosition = startPosition;
            _clicked = false;
        }
    }
}
