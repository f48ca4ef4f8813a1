/*
 * Enlarges an image slightly while the pointer is over it, and toggles it on click to fill the
 * second task-editor window. The original size and position are captured in Awake and restored on
 * the second click or by ChangeScaleTypeImage. The hover coroutines change localScale, while
 * clicking changes sizeDelta and localPosition.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScaleTypeImage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] GameObject fullScreenImage;
    [Range(1, 100), SerializeField] float sizeScaleTarget = 1.2f;
    [Range(1, 1000), SerializeField] float scaleSpeed = 1;
    public static ScaleTypeImage Instance { get; private set; }
    private void Awake()
    {
        // The static Instance refers to the most recently awakened ScaleTypeImage.
        Instance = this;
        rect = (RectTransform)gameObject.transform;
        startSizeX = rect.sizeDelta.x;
        startSizeY = rect.sizeDelta.y;
        // These start values are the target that every restore returns to.
        startPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, rect.localPosition.z);
    }
    float startSizeX;
    float startSizeY;
    Vector3 startPosition;
    public bool _clicked;
    RectTransform rect;

    public void OnClick()
    {
        if (!_clicked)
        {
            // Scale is reset to 1 so that the enlarged size is not multiplied by any hover growth.
            rect.localScale = new Vector3(1f, 1f);
            rect.localPosition = Vector3.zero;
            // The enlarged size is copied from TaskEditor's second window, and the image is
            // centred at its parent's origin.
            rect.sizeDelta = new Vector2(TaskEditor.Instance.SecondWindowTransform.sizeDelta.x, TaskEditor.Instance.SecondWindowTransform.sizeDelta.y);
            _clicked = true;
        }
        else
        {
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
        // While the x scale is at or below sizeScaleTarget, each step adds deltaTime × scaleSpeed
        // to both axes. For example, at speed 1 and 60 fps that is about 0.017 per step.
        yield return new CustomWaitForBoolean(() => { return rect.localScale.x <= sizeScaleTarget; }, null, () =>
        {
            rect.localScale = new Vector3(rect.localScale.x + Time.deltaTime * scaleSpeed, rect.localScale.y + Time.deltaTime * scaleSpeed);
        });
    }

    IEnumerator OnPointerEx()
    {
        // This shrinks the image back toward a scale of 1 using the same per-step amount.
        yield return new CustomWaitForBoolean(() => { return rect.localScale.x > 1; }, null, () =>
        {
            rect.localScale = new Vector3(rect.localScale.x - Time.deltaTime * scaleSpeed, rect.localScale.y - Time.deltaTime * scaleSpeed);
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Stopping all coroutines first keeps the grow and shrink animations from running
        // together.
        StopAllCoroutines();
        StartCoroutine("OnPointerEnterClick");
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        // A clicked image keeps its current scale after the pointer leaves.
        if (_clicked) return;
        StartCoroutine("OnPointerEx");
    }

    public void ChangeScaleTypeImage()
    {
        // The image is restored only when it is currently wider than its start width.
        if (rect.sizeDelta.x > startSizeX)
        {
            rect.sizeDelta = new Vector2(startSizeX, startSizeY);
            rect.localPosition = startPosition;
            _clicked = false;
        }
    }

 }
