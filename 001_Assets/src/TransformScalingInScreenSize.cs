/*
 * Scales the transform uniformly in x and y by the larger of the width and height ratios between
 * the parent canvas (or the screen) and designedSize, keeping z. Scaling runs at the end of the
 * first frame after Start. It runs again whenever WindowSettings reports a window mode change.
 * Each time it starts from the scale captured in Start, so it never compounds.
 */
using System.Collections;
using UnityEngine;

public class TransformScalingInScreenSize : MonoBehaviour
{
    [SerializeField] protected Vector2 designedSize;
    [SerializeField] protected GameObject parentCanvas;
    [SerializeField] protected bool withMagicCoeff = true;

    private const float MAGIC_COEFFICIENT = 0.75f;

    private float relationSizeX;
    private float relationSizeY;

    private float MaxRelation => (relationSizeY > relationSizeX) ? relationSizeY : relationSizeX ;
    protected float MinRelation => (relationSizeY > relationSizeX) ? relationSizeX : relationSizeY ;

    private Vector3 initialLocalScale;

    protected virtual Transform CurrentTransform => transform;

    private void Awake()
    {
        WindowSettings.OnWindowsModeUpdated += UpdateTransformScalling;
    }

    private void OnDestroy()
    {
        WindowSettings.OnWindowsModeUpdated -= UpdateTransformScalling;
    }

    protected void Start()
    {
        initialLocalScale = CurrentTransform.localScale;
        StartCoroutine(WaitAndUpdateTransformScalling());
    }

    private IEnumerator WaitAndUpdateTransformScalling()
    {
        yield return new WaitForEndOfFrame();
        UpdateTransformScalling();
    }

    private void UpdateTransformScalling()
    {
        // The object is switched off and on around rescaling, so its components get OnDisable and
        // OnEnable calls.
        gameObject.SetActive(false);
        Init();
        ScaleTransform();
        gameObject.SetActive(true);
    }

    protected virtual void Init()
    {
        float width = 0, height = 0;

        if(parentCanvas != null)
        {
            RectTransform rectTransform = (RectTransform)parentCanvas.transform;
            width = rectTransform.sizeDelta.x;
            height = rectTransform.sizeDelta.y;
        }
        else
        {
            width = Screen.width;
            height = Screen.height;   
        }

        // designedSize components must be non-zero. For example, a 1920x1080 design on a 1280x1080
        // screen gives ratios 0.667 and 1, so the scale is multiplied by 1.
        relationSizeX = width / designedSize.x;
        relationSizeY = height / designedSize.y;
    }

    protected void ScaleTransform()
    {
        CurrentTransform.localScale =
            new Vector3(initialLocalScale.x * MaxRelation, initialLocalScale.y * MaxRelation, initialLocalScale.z);
    }
}
