/*
 * Sizes a tooltip window to its text and slides it horizontally so it stays on screen.
 * InitConfiguration must run first: it records the starting anchored position and finds the camera
 * and CanvasScaler. Setting text, localized by id or raw, resizes the window, applies the best-fit
 * flag and then repositions from that starting position.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTipHandler : WindowPointerHandler
{
    [SerializeField]
    protected int maxSymbolsInLine = DEFAULT_MAX_SYMBOLS_IN_LINE;  /// Выше 120 делать не стоит, сбои форматирования

    [SerializeField]
    protected Text toolTipText;
    [SerializeField]
    protected float offsetX = 30;
    [SerializeField]
    private bool resizeText = true;    /// Нужно для отключения подгонки размера текста всплывающей информации ToolTip
                                       /// (существенно влияет на вычиление координат x и y)

    protected const int DEFAULT_MAX_SYMBOLS_IN_LINE = 100;
    protected Camera mainCamera;
    protected CanvasScaler canvasScaler;
    protected Vector2 initPosition;

    public string CurrentToolTipText => toolTipText.text;

    protected virtual string GetTextToolTip(string textId)
    {
        // An id of two double-quote characters yields an empty tooltip, and an id the dictionary
        // reports as "key not found" is shown as the id itself.
        string resultText = "";
        if (textId != "\"\"")
        {
            resultText = LanguageControl.languagecontrol.GetbyIndex(textId);
            if (resultText == "key not found") { resultText = textId; }
        }

        return resultText;
    }

    /// <summary>
    /// Metod that init configuration.
    /// </summary>
    public void InitConfiguration()
    {
        initPosition = (transform as RectTransform).anchoredPosition;
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        if (canvasScaler == null)
        {
            canvasScaler = GetComponentInParent<CanvasScaler>(true);
        }
    }

    public virtual void SetUpToolTipText(string textId)
    {
        toolTipText.text = GetTextToolTip(textId);
        AdjustTransform();
    }

    public void SetRawToolTipText(string text)
    {
        toolTipText.text = text;
        AdjustTransform();
    }

    public void SetResizeTextState(bool resizeTextState)
    {
        resizeText = resizeTextState;
    }

    protected virtual void AdjustTransform()
    {
        gameObject.transform.ChangeSizeGameObjByTextSize(toolTipText, Vector2.zero, maxSymbolsInLine);
        toolTipText.resizeTextForBestFit = resizeText;
        SetPosition();
    }

    protected void SetPosition()
    {
        RectTransform rectTransform = transform as RectTransform;
        // Resets to the initial position first so each shift is computed fresh instead of adding
        // to the previous one.
        rectTransform.anchoredPosition = initPosition;

        Vector3 leftDisplay = mainCamera.WorldToScreenPoint(rectTransform.position);
        float leftBound = CalculateBounds(rectTransform, true, leftDisplay);
        float rightBound = CalculateBounds(rectTransform, false, leftDisplay);
        float offsetX;
        float scaler = CalculateScaler(false);

        // Only one side is corrected, with the left checked first; for example, a left edge at -20
        // with offsetX 30 moves right by 50 screen pixels, converted to canvas units by the
        // scaler.
        if (leftBound - this.offsetX < 0)
        {
            offsetX = Mathf.Abs(leftBound) + this.offsetX;

            rectTransform.anchoredPosition += new Vector2(offsetX, 0) * scaler;
        }
        else if (rightBound + this.offsetX > Screen.width)
        {
            offsetX = Mathf.Abs(rightBound - Screen.width) + this.offsetX;

            rectTransform.anchoredPosition -= new Vector2(offsetX, 0) * scaler;
        }
    }

    /// <summary>
    /// With ScaleWithScreenSize, true gives screen pixels per reference unit and false the inverse;
    /// for example, reference width 1920 on a 960 screen gives 0.5 and 2. Without that mode the
    /// result is 1.
    /// </summary>
    private float CalculateScaler(bool relativeScreen)
    {
        if (canvasScaler != null && canvasScaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
        {
            if (relativeScreen)
            {
                return (Screen.width / canvasScaler.referenceResolution.x);
            }
            return (canvasScaler.referenceResolution.x / Screen.width);
        }
        return 1;
    }
    private float CalculateBounds(RectTransform target, bool leftSide, Vector3 coordinatesOnScreen)
    {
        float scaler = CalculateScaler(true);
        if (!leftSide)
        {
            // Right edge is x + width·(1 − pivot.x)·scale and left edge is x −
            // width·pivot.x·scale; for example, width 200, pivot 0.5, scale 1 and x 500 give 400
            // and 600.
            return coordinatesOnScreen.x + (target.sizeDelta.x - target.sizeDelta.x * target.pivot.x) * scaler;
        }
        else
        {
            return coordinatesOnScreen.x - target.sizeDelta.x * scaler * target.pivot.x;
        }
    }


}
